/*
 * Keeps two-way lookups between keyboard shortcut items and normalized key strings such as
 * "shift+ctrl+s". Fixed shortcuts come from a scriptable asset and user-defined ones come from
 * preferences. Initialize loads the fixed set first, builds the merged maps, and then rebuilds
 * them whenever KeyboardShortcutsUpdatedSignal fires. Key presses are turned into the same string
 * form by GetShortcutString, which is how TryGetKeyboardShortcutItem finds a match.
 */
using System;
using System.Collections.Generic;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services
{
    public class KeyboardShortcutsMapService : IKeyboardShortcutsMapService, IInitializable, IDisposable
    {        
        /// <summary>
        /// Maps each shortcut item to its key string. This and the reverse map are rebuilt together
        /// in UpdateShortcutsMap.
        /// </summary>
        private readonly Dictionary<KeyboardShortcut, string> _shortcutItemToKeyStringDic = new();
        private readonly Dictionary<string, KeyboardShortcut> _keyStringToShortcutItemDic = new();
        /// <summary>
        /// Holds only the fixed shortcuts from the asset, with keys trimmed and lowercased. It is
        /// filled once in Initialize.
        /// </summary>
        private readonly Dictionary<string, KeyboardShortcut> _staticKeyStringToShortcutItemDic = new();
        public IReadOnlyDictionary<string, KeyboardShortcut> StaticKeyStringToShortcutItemDic => _staticKeyStringToShortcutItemDic;
        private readonly KeyboardShortcutPreferences _preferences;
        private readonly StaticKeyboardShortcutsScriptableObject _keyboardShortcutsScriptable;
        private readonly SignalBus _signalBus;

        public static KeyboardShortcutsMapService Instance { get; private set; }
        
        public KeyboardShortcutsMapService(KeyboardShortcutPreferences preferences, StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsScriptableObject, SignalBus signalBus)
        {
            _preferences = preferences;
            _keyboardShortcutsScriptable = staticKeyboardShortcutsScriptableObject;
            _signalBus = signalBus;
            
            Instance = this;
        }

        /// <summary>
        /// The fixed shortcuts must be loaded before UpdateShortcutsMap, because the merge reads
        /// them.
        /// </summary>
        public void Initialize()
        {
            InitializeStaticShortcuts();

            UpdateShortcutsMap();

            _signalBus.Subscribe<KeyboardShortcutsUpdatedSignal>(UpdateShortcutsMap);
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<KeyboardShortcutsUpdatedSignal>(UpdateShortcutsMap);

            Instance = null;
        }

        /// <summary>
        /// Gives string.Empty and false when the item has no binding.
        /// </summary>
        public bool TryGetShortcutString(KeyboardShortcut item, out string shortcutString)
        {
            if (_shortcutItemToKeyStringDic.TryGetValue(item, out var shortcutKeyString))
            {
                shortcutString = shortcutKeyString;
                return true;
            }

            shortcutString = string.Empty;
            return false;
        }

        /// <summary>
        /// Modifiers always appear in the order Shift, Cmd, Ctrl, Alt, followed by the KeyCode
        /// name, and the whole string is lowercased. For example, Ctrl and Shift with KeyCode.S
        /// give "shift+ctrl+s".
        /// </summary>
        public string GetShortcutString(KeyCode keycode, bool isCommandKeyPressed, bool isShiftKeyPressed, bool isAltKeyPressed, bool isCtrlKeyPressed)
        {
            #region String Creation
            
            //Probably can be done dynamically via reflection but it works.
            var stringBuilder = $"{(isShiftKeyPressed ? "Shift+" : "")}{(isCommandKeyPressed ? "Cmd+" : "")}{(isCtrlKeyPressed ? "Ctrl+" : "")}{(isAltKeyPressed ? "Alt+" : "")}{keycode}".ToLower().Trim();
           
            #endregion
            
            return stringBuilder;
        }

        public bool TryGetKeyboardShortcutItem(out KeyboardShortcut item, KeyCode keycode, bool isCommandKeyPressed, bool isShiftKeyPressed, bool isAltKeyPressed, bool isCtrlKeyPressed)
        {
            var shortcutString = GetShortcutString(keycode, isCommandKeyPressed, isShiftKeyPressed, isAltKeyPressed, isCtrlKeyPressed);

            return _keyStringToShortcutItemDic.TryGetValue(shortcutString, out item);
        }

        private void UpdateShortcutsMap()
        {
            _shortcutItemToKeyStringDic.Clear();
            _keyStringToShortcutItemDic.Clear();

            // The fixed shortcuts go in first and TryAdd ignores duplicates, so a fixed entry wins
            // over a preference entry with the same key string or the same item.
            foreach (var item in _staticKeyStringToShortcutItemDic)
            {
                _shortcutItemToKeyStringDic.TryAdd(item.Value, item.Key);
                _keyStringToShortcutItemDic.TryAdd(item.Key, item.Value);
            }

            // Preference key strings are used as stored, without the trim and lowercase applied to
            // the fixed ones.
            foreach (var item in _preferences.KeyStringToShortcutItemDic)
            {
                _shortcutItemToKeyStringDic.TryAdd(item.Value, item.Key);
                _keyStringToShortcutItemDic.TryAdd(item.Key, item.Value);
            }
        }

        private void InitializeStaticShortcuts()
        {
            _staticKeyStringToShortcutItemDic.Clear();

            foreach (var staticKeyboardShortcutItem in _keyboardShortcutsScriptable.KeyboardShortcutsList)
            {
                // Add throws ArgumentException if the asset lists the same normalized key string
                // twice.
                _staticKeyStringToShortcutItemDic.Add(staticKeyboardShortcutItem.KeyString.Trim().ToLower(), staticKeyboardShortcutItem.KeyboardShortcutItem);
            }
        }
    }
}
