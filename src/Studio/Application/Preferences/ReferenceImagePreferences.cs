/*
 * Holds two reference-image settings, the size unit and whether the lock explanation is shown, as
 * serialized preference assets cast to IPreference<T> on access. Data and DefaultData convert
 * between these preferences and a ReferenceImagePreferencesData snapshot of current or default
 * values.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.DataModel.Preferences.DataTypes;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "ReferenceImagePreferences", menuName = "Studio/Preferences/ReferenceImagePreferences")]
    public class ReferenceImagePreferences : ScriptableObject, IReferenceImagePreferences, IPreferences<ReferenceImagePreferencesData>
    {
        private const string k_AssetSaveLocation = "/Data/Preferences/ReferenceImage";

        /// <summary>
        /// Must reference an asset implementing IPreference&lt;ReferenceImageSizeUnit&gt; for the
        /// SizeUnit cast to succeed.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/ReferenceImage", true, false, new[] { typeof(IPreference<ReferenceImageSizeUnit>) })]
        private ScriptableObject _sizeUnitPreference;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/ReferenceImage", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _showLockExplanationPreference;

        public IPreference<ReferenceImageSizeUnit> SizeUnit => (IPreference<ReferenceImageSizeUnit>)_sizeUnitPreference;

        public IPreference<bool> ShowLockExplanation => (IPreference<bool>)_showLockExplanationPreference;

        public ReferenceImagePreferencesData Data
        {
            get
            {
                // Builds a new snapshot from the live values on each call. The field order differs
                // from DefaultData, but each field is set by name, so the result is the same.
                return new ReferenceImagePreferencesData
                {
                    ShowLockExplanation = ShowLockExplanation.Value,
                    SizeUnit = SizeUnit.Value
                };
            }
            set
            {
                // ShowLockExplanation is written before SizeUnit, so if the first write throws,
                // SizeUnit keeps its old value.
                ShowLockExplanation.Value = value.ShowLockExplanation;
                SizeUnit.Value = value.SizeUnit;
            }
        }

        public ReferenceImagePreferencesData DefaultData
        {
            get
            {
                return new ReferenceImagePreferencesData
                {
                    SizeUnit = SizeUnit.DefaultValue,
                    ShowLockExplanation = ShowLockExplanation.DefaultValue
                };
            }
        }

        public string Key => "Script.Preference.ReferenceImagePreferences";
    }
}
