using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SFB
{
    /// <summary>
    /// Represents an extension filter used in the native file browser.
    /// For the file browser to be useful, you should always add at least one extension filter.
    /// </summary>
    /// <example>
    /// // A filter which allows only ".jpg" and ".png" files to be selected
    /// var filter = new ExtensionFilter ("Image Files", "jpg", "png");
    /// </example>
    public struct ExtensionFilter
    {
        /// <summary>
        /// The name of the filter as displayed in the extension selection dropdown
        /// </summary>
        public string Name;

        /// <summary>
        /// The list of extensions which are accepted by this filter.
        /// Extensions should not include the period.
        /// The special extension "*" represents all file types, and may be used on its own to disable filtering.
        /// </summary>
        public string[] Extensions;

        /// <summary>
        /// Represents an extension filter used in the native file browser.
        /// For the file browser to be useful, you should always add at least one extension filter.
        /// </summary>
        /// <param name="filterName">The name of the filter as displayed in the extension selection dropdown</param>
        /// <param name="filterExtensions">The extensions to allow selection for, not including the period.
        /// The "*" symbol represents all file types, and may be used to disable filtering.</param>
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowserMac : IStandaloneFileBrowser
    {
        #region DLLImport

        // the integration with the macOS api is implemented in the StandaloneFileBrowserMac.mm file
        [DllImport("StandaloneFileBrowser", EntryPoint = "DialogOpenFilePanel")]
        private static extern IntPtr DialogOpenFilePanel(string title, string directory, string extension, bool multiselect);
        [DllImport("StandaloneFileBrowser", EntryPoint = "DialogOpenFilePanelAsync")]
        private static extern void DialogOpenFilePanelAsync(string title, string directory, string extension, bool multiselect, AsyncCallback callback);

        [DllImport("StandaloneFileBrowser", EntryPoint = "DialogOpenFolderPanel")]
        private static extern IntPtr DialogOpenFolderPanel(string title, string directory, bool multiselect);
        [DllImport("StandaloneFileBrowser", EntryPoint = "DialogOpenFolderPanelAsync")]
        private static extern void DialogOpenFolderPanelAsync(string title, string directory, bool multiselect, AsyncCallback callback);

        [DllImport("StandaloneFileBrowser", EntryPoint = "DialogSaveFilePanel")]
        private static extern IntPtr DialogSaveFilePanel(string title, string directory, string defaultName, string extension);
        [DllImport("StandaloneFileBrowser", EntryPoint = "DialogSaveFilePanelAsync")]
        private static extern void DialogSaveFilePanelAsync(string title, string directory, string defaultName, string extension, AsyncCallback callback);

        /// <summary>
        /// Cdecl must match the native callback signature. The string is marshalled before the
        /// handler runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AsyncCallback(string path);

        #endregion

        /// <summary>
        /// There is one stored callback per dialog kind. A second async call of the same kind
        /// replaces the first, so only the latest caller is notified.
        /// </summary>
        static Action<string[]> _openFileCb = null;
        static Action<string[]> _openFolderCb = null;
        static Action<string> _saveFileCb = null;
              
        public string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var filterMask = GetFilterFromFileExtensionList(extensions);
            var panel = DialogOpenFilePanel(title, directory, filterMask, multiselect);
            var result = Marshal.PtrToStringAnsi(panel);
            // The native side joins multiple paths with '\x1c'. An empty result still splits into
            // one empty string, not an empty array.
            return result.Split('\x1c');
        }

        public void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            _openFileCb = cb;
            var filterMask = GetFilterFromFileExtensionList(extensions);
            DialogOpenFilePanelAsync(title, directory, filterMask, multiselect, (string result) =>
            {
                _openFileCb(result.Split('\x1c'));
            });
        }

        public string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            var panel = DialogOpenFolderPanel(title, directory, multiselect);
            var result = Marshal.PtrToStringAnsi(panel);
            return result.Split('\x1c');
        }

        public void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            _openFolderCb = cb;
            DialogOpenFolderPanelAsync(title, directory, multiselect, (string result) =>
            {
                _openFolderCb(result.Split('\x1c'));
            });
        }

        public string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var filterMask = GetFilterFromFileExtensionList(extensions);
            var panel = DialogSaveFilePanel(title, directory, defaultName, filterMask);
            // Unlike the open panels, this is returned unsplit, as a single path.
            return Marshal.PtrToStringAnsi(panel);
        }

        public void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            _saveFileCb = cb;
            var filterMask = GetFilterFromFileExtensionList(extensions);
            DialogSaveFilePanelAsync(title, directory, defaultName, filterMask, (string result) =>
            {
                _saveFileCb(result);
            });
        }

        /// <summary>
        /// Converts an array of filter objects into a string understood by the native file browser library.
        /// It is specially formatted with magic characters.
        /// </summary>
        /// <param name="extensions">The filters to add to each file browser instance</param>
        /// <returns>The specially formatted filter string</returns>
        private static string GetFilterFromFileExtensionList(ExtensionFilter[] extensions)
        {
            if (extensions == null || extensions.Length == 0) return "";
            var filterMask = "";
            foreach (var filter in extensions)
            {
               filterMask += filter.Name + ";";
               foreach (var ext in filter.Extensions) {
                  filterMask += ext + ",";
               }
               // This drops the trailing comma. If a filter has no extensions, it drops the ';'
               // after the name instead.
               filterMask = filterMask.Remove(filterMask.Length - 1);
               filterMask += "|";
            }
            // This drops the trailing '|' after the last filter.
            filterMask = filterMask.Remove(filterMask.Length - 1);
            return filterMask;
        }
    }
}
