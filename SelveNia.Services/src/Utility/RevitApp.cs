using System;
using System.Linq;

namespace SelveNia.Services.Utility
{
    /// <summary>
    /// What the add-in passed this program on its command line.
    /// </summary>
    public static class RevitApp
    {
        private const string ProcessIdArgument = "pid=";

        /// <summary>
        /// The Revit process id from the "pid=" argument; empty when there is none.
        /// </summary>
        public static string RevitProcessId =>
            Environment.GetCommandLineArgs()
                .Where(a => a.StartsWith(ProcessIdArgument, StringComparison.OrdinalIgnoreCase))
                .Select(a => a.Substring(ProcessIdArgument.Length))
                .FirstOrDefault() ?? string.Empty;
    }
}
