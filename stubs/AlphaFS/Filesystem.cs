// Stand-in for AlphaFS (Alphaleonis.Win32.Filesystem): its Win32 calls fail on Linux, so these
// classes hand on to System.IO with only the members that 006 and 011 call.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alphaleonis.Win32.Filesystem
{
	public static class File
	{
		public static bool Exists(string path) => System.IO.File.Exists(path);
		public static void Copy(string source, string destination, bool overwrite) => System.IO.File.Copy(source, destination, overwrite);
		public static byte[] ReadAllBytes(string path) => System.IO.File.ReadAllBytes(path);
		public static void WriteAllBytes(string path, byte[] bytes) => System.IO.File.WriteAllBytes(path, bytes);
		public static System.DateTime GetLastWriteTime(string path) => System.IO.File.GetLastWriteTime(path);
		public static FileStream Create(string path, int bufferSize, FileOptions options) => System.IO.File.Create(path, bufferSize, options);
		public static void Delete(string path) => System.IO.File.Delete(path);
	}

	public static class Directory
	{
		public static bool Exists(string path) => System.IO.Directory.Exists(path);
		public static string[] GetFiles(string path, string pattern, SearchOption option) => System.IO.Directory.GetFiles(path, pattern, option);
		public static void Delete(string path, bool recursive) => System.IO.Directory.Delete(path, recursive);
		public static void CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);
	}

	public static class Path
	{
		public static string GetDirectoryName(string path) => System.IO.Path.GetDirectoryName(path);
		public static string GetExtension(string path) => System.IO.Path.GetExtension(path);
		/// <summary>
		/// Answers with backslash separators, as AlphaFS does on Windows, since its callers compare the
		/// result with paths they build with backslashes.
		/// </summary>
		public static string GetFullPath(string path) => System.IO.Path.GetFullPath(path).Replace('/', '\\');
	}

	public class FileInfo
	{
		private readonly System.IO.FileInfo _info;

		public FileInfo(string path) : this(new System.IO.FileInfo(path)) { }

		internal FileInfo(System.IO.FileInfo info) { _info = info; }

		public bool IsReadOnly { get => _info.IsReadOnly; set => _info.IsReadOnly = value; }

		public void Delete() => _info.Delete();
	}

	public class DirectoryInfo
	{
		private readonly System.IO.DirectoryInfo _info;

		public DirectoryInfo(string path) { _info = new System.IO.DirectoryInfo(path); }

		public string FullName => _info.FullName;

		public IEnumerable<FileInfo> GetFiles() => _info.GetFiles().Select(f => new FileInfo(f));

		public IEnumerable<DirectoryInfo> GetDirectories() => _info.GetDirectories().Select(d => new DirectoryInfo(d.FullName));
	}
}
