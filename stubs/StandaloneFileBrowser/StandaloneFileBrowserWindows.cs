// Stand-in for UnityStandaloneFileBrowser's desktop dialog (namespace SFB.Windows). A file dialog is a
// desktop device: here the person at the dialog is the start, which gives the chosen paths through
// environment variables. With no path given the dialog answers as on cancel.
//   STUDIO_OPEN_FILE    file(s) to open; several are separated by the path-list separator (':' or ';')
//   STUDIO_SAVE_FILE    file to save to; a relative path is taken inside the dialog's start directory
//   STUDIO_OPEN_FOLDER  folder(s) to choose, separated like STUDIO_OPEN_FILE
using System;
using System.Collections.Generic;
using System.IO;

namespace SFB.Windows
{
    public class StandaloneFileBrowserWindows
    {
        public const string OpenFileVariable = "STUDIO_OPEN_FILE";
        public const string SaveFileVariable = "STUDIO_SAVE_FILE";
        public const string OpenFolderVariable = "STUDIO_OPEN_FOLDER";

        // Only existing files can be picked in an open dialog; none picked is a cancel (empty array).
        public string[] OpenFilePanel(string title, string directory, bool multiselect)
        {
            return Pick(OpenFileVariable, title, multiselect, File.Exists);
        }

        public string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return Pick(OpenFolderVariable, title, multiselect, Directory.Exists);
        }

        // The chosen path in full, or an empty string on cancel.
        public string SaveFilePanel(string title, string directory, string defaultName)
        {
            var value = Environment.GetEnvironmentVariable(SaveFileVariable);
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }
            var baseDirectory = string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory;
            return Path.GetFullPath(Path.Combine(baseDirectory, value.Trim()));
        }

        private static string[] Pick(string variable, string title, bool multiselect, Func<string, bool> exists)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(value))
            {
                return result.ToArray();
            }
            foreach (var entry in value.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var path = Path.GetFullPath(entry);
                if (!exists(path))
                {
                    Console.Error.WriteLine(title + ": " + variable + " names " + path + ", which does not exist; skipped.");
                    continue;
                }
                result.Add(path);
                if (!multiselect)
                {
                    break;
                }
            }
            return result.ToArray();
        }
    }
}
