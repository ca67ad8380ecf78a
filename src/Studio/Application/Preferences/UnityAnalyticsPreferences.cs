/*
 * Keeps three analytics consent flags, each in its own serialized boolean preference: whether the
 * user opted in, whether the opt-in dialog was shown, and whether data was tracked before. Data
 * reads or writes all three at once through UnityAnalyticsPreferencesData. DefaultData gives their
 * per-preference defaults.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "UnityAnalyticsPreferences", menuName = "Studio/Preferences/UnityAnalyticsPreferences")]
    public class UnityAnalyticsPreferences : ScriptableObject, IUnityAnalyticsPreferences
    {
        private const string k_AssetSaveLocation = "/Data/Preferences/UnityAnalyticsPreferences";

        [SerializeField]
        [Expandable(false, "/Data/Preferences/UnityAnalyticsPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _isOptedIn;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/UnityAnalyticsPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _hasDisplayedOptInDialog;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/UnityAnalyticsPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _hasPreviouslyTrackedData;

        public IPreference<bool> IsOptedIn => (IPreference<bool>)_isOptedIn;

        public IPreference<bool> HasDisplayedOptInDialog => (IPreference<bool>)_hasDisplayedOptInDialog;

        public IPreference<bool> HasPreviouslyTrackedData => (IPreference<bool>)_hasPreviouslyTrackedData;

        public UnityAnalyticsPreferencesData Data
        {
            get
            {
                // Each read returns a new snapshot. The three flags are independent here, so a
                // state such as IsOptedIn false with HasPreviouslyTrackedData true is passed
                // through as stored.
                return new UnityAnalyticsPreferencesData
                {
                    IsOptedIn = IsOptedIn.Value,
                    HasDisplayedOptInDialog = HasDisplayedOptInDialog.Value,
                    HasPreviouslyTrackedData = HasPreviouslyTrackedData.Value
                };
            }
            set
            {
                // IsOptedIn is written first, so if a later write throws, the opt-in change stays
                // applied while the dialog and tracking flags keep their old values.
                IsOptedIn.Value = value.IsOptedIn;
                HasDisplayedOptInDialog.Value = value.HasDisplayedOptInDialog;
                HasPreviouslyTrackedData.Value = value.HasPreviouslyTrackedData;
            }
        }

        public UnityAnalyticsPreferencesData DefaultData
        {
            get
            {
                return new UnityAnalyticsPreferencesData
                {
                    IsOptedIn = IsOptedIn.DefaultValue,
                    HasDisplayedOptInDialog = HasDisplayedOptInDialog.DefaultValue,
                    HasPreviouslyTrackedData = HasPreviouslyTrackedData.DefaultValue
                };
            }
        }

        /// <summary>
        /// Key is a fixed literal and does not follow the asset's file name.
        /// </summary>
        public string Key => "Script.Preference.UnityAnalyticsPreferences";
    }
}
