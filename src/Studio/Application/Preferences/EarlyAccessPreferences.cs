/*
 * Wraps a single boolean preference asset that controls whether the feedback banner is shown. It
 * exposes the preference through ShowFeedbackBanner and as snapshots in
 * EarlyAccessPreferencesData. The serialized field is cast to IPreference<bool> on each access, so
 * the assigned asset must implement that interface.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "EarlyAccessPreferences", menuName = "Studio/Preferences/EarlyAccessPreferences")]
    public class EarlyAccessPreferences : ScriptableObject, IEarlyAccessPreferences
    {
        const string k_AssetSaveLocation = "/Data/Preferences/EarlyAccessPreferences";

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _showFeedbackBanner;

        public IPreference<bool> ShowFeedbackBanner => (IPreference<bool>)_showFeedbackBanner;

        public EarlyAccessPreferencesData Data
        {
            get => new ()
            {
                ShowFeedbackBanner = ShowFeedbackBanner.Value
            };
            set
            {
                ShowFeedbackBanner.Value = value.ShowFeedbackBanner;
            }
        }

        /// <summary>
        /// Read from the asset's DefaultValue on each access, so it throws if no asset is assigned.
        /// </summary>
        public EarlyAccessPreferencesData DefaultData => new ()
        {
            ShowFeedbackBanner = ShowFeedbackBanner.DefaultValue
        };

        public string Key => "Script.Preference.EarlyAccessPreferences";
    }
}
