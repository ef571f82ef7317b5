using System.IO;
using Newtonsoft.Json;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Reads and writes an object as JSON in a file.
    /// </summary>
    internal static class JsonFile
    {
        /// <summary>
        /// The default value when the file doesn't exist.
        /// </summary>
        internal static T Read<T>(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        /// <summary>
        /// Creates the file's folder when it is missing.
        /// </summary>
        internal static void Write(string path, object value)
        {
            // The settings build their paths with backslashes, so the folder ends at the last one.
            var folder = path.Substring(0, path.LastIndexOfAny(new[] { '\\', '/' }));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
