// Stand-in for UnityStandaloneFileBrowser's static StandaloneFileBrowser (namespace SFB): the entry point
// the program calls. As the real one hands each call to the platform's dialog, this hands it to
// SFB.Windows.StandaloneFileBrowserWindows, which answers from environment variables. The filter
// arrays are of the program's own SFB.ExtensionFilter type, so they are taken as any array type.
using System;
using SFB.Windows;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        private static readonly StandaloneFileBrowserWindows _platformWrapper = new StandaloneFileBrowserWindows();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return _platformWrapper.OpenFilePanel(title, directory, multiselect);
        }

        public static void OpenFilePanelAsync<TFilter>(string title, string directory, TFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb(_platformWrapper.OpenFilePanel(title, directory, multiselect));
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb(_platformWrapper.OpenFolderPanel(title, directory, multiselect));
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return _platformWrapper.SaveFilePanel(title, directory, defaultName);
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            cb(_platformWrapper.SaveFilePanel(title, directory, defaultName));
        }

        public static void SaveFilePanelAsync<TFilter>(string title, string directory, string defaultName, TFilter[] extensions, Action<string> cb)
        {
            cb(_platformWrapper.SaveFilePanel(title, directory, defaultName));
        }
    }
}
