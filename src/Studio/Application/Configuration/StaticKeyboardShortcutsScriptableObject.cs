/*
 * A Unity asset holding a list of string-keyed keyboard shortcut pairs, edited in the Inspector
 * and exposed read-only; the list is not a dictionary, so duplicate key strings are kept and
 * lookups are left to callers.
 */
using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

namespace Studio.Application.Configuration
{
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/StaticKeyboardShortcutsScriptableObject", order = 1)]
    public class StaticKeyboardShortcutsScriptableObject : ScriptableObject
    {
        [SerializeField] private List<StringToKeyboardShortcutItemTPair> _keyboardShortcutsList= new List<StringToKeyboardShortcutItemTPair>();
        
        public IReadOnlyList<StringToKeyboardShortcutItemTPair> KeyboardShortcutsList => _keyboardShortcutsList;

        [System.Serializable]
        public struct StringToKeyboardShortcutItemTPair
        {
            public string KeyString;
            public KeyboardShortcut KeyboardShortcutItem;
        } 
    }
}
