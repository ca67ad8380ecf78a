/*
 * Stores a single boolean preference asset that records whether the floating tooltip shown while
 * grabbing a part has been dismissed. It exposes that value through HasDismissedTooltip and as
 * FloatingTooltipForGrabbingPartPreferencesData snapshots. The serialized asset is cast to
 * IPreference<bool> on every access, and DefaultData reads the asset's DefaultValue.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "FloatingTooltipForGrabbingPartPreferences", menuName = "Studio/Preferences/FloatingTooltipForGrabbingPartPreferences")]
    public class FloatingTooltipForGrabbingPartPreferences : ScriptableObject, IFloatingTooltipForGrabbingPartPreferences
    {
        const string k_AssetSaveLocation = "/Data/Preferences/FloatingTooltipForGrabbingPartPreferences";

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _hasDismissedTooltip;

        public IPreference<bool> HasDismissedTooltip => (IPreference<bool>)_hasDismissedTooltip;

        public FloatingTooltipForGrabbingPartPreferencesData Data
        {
            get => new()
            {
                HasDismissedTooltip = HasDismissedTooltip.Value,
            };
            // Writing through Value sends the loaded flag through the same preference object that
            // other code reads from HasDismissedTooltip.
            set
            {
                HasDismissedTooltip.Value = value.HasDismissedTooltip;
            }
        }

        public FloatingTooltipForGrabbingPartPreferencesData DefaultData => new()
        {
            HasDismissedTooltip = HasDismissedTooltip.DefaultValue,
        };

        public string Key => "Script.Preference.FloatingTooltipForGrabbingPartPreferences";
    }
}
