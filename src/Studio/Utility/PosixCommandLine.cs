using System.Collections.Generic;
using System.Diagnostics;

namespace Studio.Utility
{
    /// <summary>
    /// Quotes command-custody strings for POSIX shells and builds argv-backed
    /// process arguments for platform helpers. Project, executable, and line
    /// strings must be opaque data, never interpolated as command text.
    /// </summary>
    public static class PosixCommandLine
    {
        private const string k_OpenPath = "/usr/bin/open";

        /// <summary>
        /// Quotes one argument as an opaque POSIX shell word. The escape form
        /// represents a single quote without changing the argument value.
        /// </summary>
        public static string Quote(string value)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(nameof(value));
            }

            // Each single quote closes the quoted word, adds an escaped quote, then reopens the
            // word. Example: it's becomes 'it'\''s'.
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Joins already argv-split values using shell-safe quoting.
        /// </summary>
        public static string Join(IEnumerable<string> arguments)
        {
            // Every element passes through Quote, so a null argument throws ArgumentNullException.
            // An empty sequence yields an empty string.
            return string.Join(" ", System.Linq.Enumerable.Select(arguments, Quote));
        }

        /// <summary>
        /// No shell is involved, so the quoted words reach the process unchanged as separate argv
        /// entries.
        /// </summary>
        public static ProcessStartInfo CreateStartInfo(string fileName, params string[] arguments)
        {
            return new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = Join(arguments),
                UseShellExecute = false
            };
        }

        public static ProcessStartInfo CreateOpenStartInfo(string path)
        {
            // The "--" ends option parsing, so a path starting with '-' is taken as a path and not
            // as an option to open.
            return CreateStartInfo(k_OpenPath, "--", path);
        }
    }
}
