/*
 * Builds the names of new preference assets from the editing object's name and a fixed property
 * name.
 */
using System.Reflection;
using Beltarel.Core;
using UnityEngine;

namespace Studio.PreferencesFramework
{
    public class PreferenceAssetNameAttribute : NewObjectNameAttribute
    {
        public string PropertyName { get; }
        
        const string k_PreferencesSuffix = "Preferences";
        
        public PreferenceAssetNameAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public override string GetNewObjectName(Object editingObject, FieldInfo fieldInfo, System.Type objectType)
        {
            var contents = editingObject.name;

            if (contents.EndsWith(k_PreferencesSuffix))
            {
                // Strips a trailing "Preferences". For example, an object named "AudioPreferences"
                // with PropertyName "Volume" yields "Pref_Audio_Volume". A name without the suffix
                // is used whole.
                contents = contents[..^k_PreferencesSuffix.Length];
            }

            return $"Pref_{contents}_{PropertyName}";
        }
    }
}
