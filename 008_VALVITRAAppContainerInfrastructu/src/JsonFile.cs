using System.IO;
using Newtonsoft.Json;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Writes an object as JSON, creating the file's folder when it is missing.
    /// </summary>
    internal static class JsonFile
    {
        internal static void Write(string path, object value)
        {
            // The settings build their paths with backslashes, so the folder ends at the last one.
            var folder = path.Substring(0, path.LastIndexOfAny(new[] { '\\', '/' }));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
