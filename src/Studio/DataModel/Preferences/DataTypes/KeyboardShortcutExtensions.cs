using System.Collections.Generic;

namespace Studio.DataModel.Preferences.DataTypes
{
    public static class KeyboardShortcutExtensions
    {
        /// <summary>
        /// Shortcuts bound to fixed keys (cancel, nudging and turning with the arrow and page
        /// keys, the mouse side buttons). The user cannot rebind them and they are not saved.
        /// </summary>
        private static readonly HashSet<KeyboardShortcut> s_StaticShortcuts = new HashSet<KeyboardShortcut>
        {
            KeyboardShortcut.Escape,
            KeyboardShortcut.CancelKey,
            KeyboardShortcut.Up,
            KeyboardShortcut.Down,
            KeyboardShortcut.Left,
            KeyboardShortcut.Right,
            KeyboardShortcut.Forward,
            KeyboardShortcut.Back,
            KeyboardShortcut.FineControlUp,
            KeyboardShortcut.FineControlDown,
            KeyboardShortcut.FineControlLeft,
            KeyboardShortcut.FineControlRight,
            KeyboardShortcut.CoarseControlUp,
            KeyboardShortcut.CoarseControlDown,
            KeyboardShortcut.CoarseControlLeft,
            KeyboardShortcut.CoarseControlRight,
            KeyboardShortcut.MouseBack,
            KeyboardShortcut.MouseForward,
        };

        /// <summary>
        /// Shortcuts of the application menu; on macOS the system menu bar receives their keys
        /// itself, so the key handler must not run them a second time.
        /// </summary>
        private static readonly HashSet<KeyboardShortcut> s_MenubarShortcuts = new HashSet<KeyboardShortcut>
        {
            KeyboardShortcut.NewModel,
            KeyboardShortcut.Open,
            KeyboardShortcut.OpenFile,
            KeyboardShortcut.Save,
            KeyboardShortcut.SaveAs,
            KeyboardShortcut.SaveModel,
            KeyboardShortcut.SaveAsModel,
            KeyboardShortcut.CloseModel,
            KeyboardShortcut.Import,
            KeyboardShortcut.Export,
            KeyboardShortcut.Exit,
            KeyboardShortcut.Undo,
            KeyboardShortcut.Redo,
            KeyboardShortcut.Cut,
            KeyboardShortcut.Copy,
            KeyboardShortcut.Paste,
            KeyboardShortcut.ShowPreferences,
            KeyboardShortcut.FullScreen,
            KeyboardShortcut.ToggleFullscreen,
        };

        public static bool IsStaticShortcut(this KeyboardShortcut shortcut)
        {
            return s_StaticShortcuts.Contains(shortcut);
        }

        public static bool IsHandledBySystemMenubar(this KeyboardShortcut shortcut)
        {
            return s_MenubarShortcuts.Contains(shortcut);
        }
    }
}
