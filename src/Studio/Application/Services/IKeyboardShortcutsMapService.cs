using Studio.DataModel.Preferences.DataTypes;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Application.Services
{
    /// <summary>
    /// Translates between key combinations and shortcut items.
    /// </summary>
    public interface IKeyboardShortcutsMapService
    {
        /// <summary>
        /// This ReadOnlyDictionary only contains mapping relationship that are defined in the json configuration file.
        /// Dynamic key is not included
        /// </summary>
        IReadOnlyDictionary<string, KeyboardShortcut> StaticKeyStringToShortcutItemDic { get; }

        /// <summary>
        /// Returns false when the shortcut has no string mapping.
        /// </summary>
        bool TryGetShortcutString(KeyboardShortcut item, out string shortcutString);

        /// <summary>
        /// The same key and modifier combination always yields the same string, which is used as a
        /// lookup key.
        /// </summary>
        string GetShortcutString(
            KeyCode keycode,
            bool isCommandKeyPressed,
            bool isShiftKeyPressed,
            bool isAltKeyPressed,
            bool isCtrlKeyPressed);

        /// <summary>
        /// Returns false when no shortcut matches the given key and modifiers.
        /// </summary>
        bool TryGetKeyboardShortcutItem(out KeyboardShortcut item,
            KeyCode keycode,
            bool isCommandKeyPressed,
            bool isShiftKeyPressed,
            bool isAltKeyPressed,
            bool isCtrlKeyPressed);
    }
}
