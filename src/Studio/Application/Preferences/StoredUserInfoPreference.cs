/*
 * Keeps one string identifier in a serialized preference asset and converts it to and from
 * StoredUserInfoPreferenceData.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using System;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "StoredUserInfoPreference", menuName = "Studio/Preferences/StoredUserInfoPreference")]
    public class StoredUserInfoPreference : ScriptableObject, IStoredUserInfoPreference, IPreferences<StoredUserInfoPreferenceData>
    {
        [SerializeField]
        [Expandable(false, "/Data/Preferences/StoredUserPreference", true, false, new[] { typeof(IPreference<string>) })]
        private ScriptableObject _id;

        public StoredUserInfoPreferenceData Data
        {
            get
            {
                return new StoredUserInfoPreferenceData
                {
                    Id = Id.Value
                };
            }
            set
            {
                Id.Value = value.Id;
            }
        }

        public StoredUserInfoPreferenceData DefaultData
        {
            get
            {
                // The default is not taken from the Id preference's DefaultValue. Every access
                // produces a new random GUID string in the 36-character hyphenated form, so two
                // reads of DefaultData differ, and resetting to defaults assigns a fresh Id.
                return new StoredUserInfoPreferenceData
                {
                    Id = Guid.NewGuid().ToString()
                };
            }
        }

        public string Key => "Preferences/StoredUserInfoPreference";

        public IPreference<string> Id => (IPreference<string>)_id;
    }
}
