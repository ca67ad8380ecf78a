/*
 * A Unity asset that groups five "don't show again" flags for yes/no dialogs. Each flag is a
 * separate bool preference asset assigned in the inspector. Data packs their current values into
 * one data object, and its setter writes each value back to its preference. DefaultData builds the
 * same kind of object from the preferences' default values, and Key returns a fixed string built
 * from the class name.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.PreferencesFramework.PreferenceTypes;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(
        fileName = "YesNoDialogDontShowAgainPreferences",
        menuName = "Studio/Preferences/" + nameof(YesNoDialogDontShowAgainPreferences))]
    public class YesNoDialogDontShowAgainPreferences : ScriptableObject, IYesNoDialogDontShowAgainPreferences, IPreferences<YesNoDialogDontShowAgainPreferencesData>
    {
        [SerializeField] private BoolPreference _dontShowInstGeneratingSteps;
        [SerializeField] private BoolPreference _dontShowInstReorderSortByOption;
        /// <summary>
        /// This field is typed as ScriptableObject rather than BoolPreference. The Expandable
        /// attribute limits inspector choices to objects implementing IPreference&lt;bool&gt;, and
        /// the matching property below casts to that interface.
        /// </summary>
        [SerializeField, Expandable(includeFieldSearch: false,
            interfaceTypes: typeof(IPreference<bool>))]
        private ScriptableObject _dontShowLEGOSetPaletteMessage;
        [SerializeField, Expandable(includeFieldSearch: false,
            interfaceTypes: typeof(IPreference<bool>))]
        private ScriptableObject _dontShowFirstTimeSignInMessage;
        [SerializeField, Expandable(includeFieldSearch: false,
            interfaceTypes: typeof(IPreference<bool>))]
        private ScriptableObject _dontShowAcceptNewSoftwareLicense218;
        
        public IPreference<bool> DontShowInstGeneratingSteps => _dontShowInstGeneratingSteps;

        public IPreference<bool> DontShowInstReorderSortByOption => _dontShowInstReorderSortByOption;
        
        /// <summary>
        /// The cast throws InvalidCastException if the assigned asset does not implement
        /// IPreference&lt;bool&gt;; the same holds for the next two properties.
        /// </summary>
        public IPreference<bool> DontShowLEGOSetPaletteMessage => (IPreference<bool>) _dontShowLEGOSetPaletteMessage;

        public IPreference<bool> DontShowFirstTimeSignInMessage => (IPreference<bool>) _dontShowFirstTimeSignInMessage;
        
        public IPreference<bool> DontShowAcceptNewSoftwareLicense218 => (IPreference<bool>) _dontShowAcceptNewSoftwareLicense218;
        
        /// <summary>
        /// Each read of the getter builds a fresh snapshot. Changing the returned object does not
        /// affect the preferences until it is assigned back through the setter.
        /// </summary>
        public YesNoDialogDontShowAgainPreferencesData Data
        {
            get => new YesNoDialogDontShowAgainPreferencesData
            {
                DontShowInstGeneratingSteps = DontShowInstGeneratingSteps.Value,
                DontShowInstReorderSortByOption = DontShowInstReorderSortByOption.Value,
                DontShowLEGOSetPaletteMessage = DontShowLEGOSetPaletteMessage.Value,
                DontShowFirstTimeSignInMessage = DontShowFirstTimeSignInMessage.Value,
                DontShowAcceptNewSoftwareLicense218 = DontShowAcceptNewSoftwareLicense218.Value
            };
            // Writes each of the five values to its own preference in field order, so every
            // preference must be assigned before this runs.
            set
            {
                DontShowInstGeneratingSteps.Value = value.DontShowInstGeneratingSteps;
                DontShowInstReorderSortByOption.Value = value.DontShowInstReorderSortByOption;
                DontShowLEGOSetPaletteMessage.Value = value.DontShowLEGOSetPaletteMessage;
                DontShowFirstTimeSignInMessage.Value = value.DontShowFirstTimeSignInMessage;
                DontShowAcceptNewSoftwareLicense218.Value = value.DontShowAcceptNewSoftwareLicense218;
            }
        }
        /// <summary>
        /// Reads DefaultValue rather than Value, so the result does not depend on what the user has
        /// chosen.
        /// </summary>
        public YesNoDialogDontShowAgainPreferencesData DefaultData => 
            new YesNoDialogDontShowAgainPreferencesData
            {
                DontShowInstGeneratingSteps = DontShowInstGeneratingSteps.DefaultValue,
                DontShowInstReorderSortByOption = DontShowInstReorderSortByOption.DefaultValue,
                DontShowLEGOSetPaletteMessage = DontShowLEGOSetPaletteMessage.DefaultValue,
                DontShowFirstTimeSignInMessage = DontShowFirstTimeSignInMessage.DefaultValue,
                DontShowAcceptNewSoftwareLicense218 = DontShowAcceptNewSoftwareLicense218.DefaultValue
            };

        /// <summary>
        /// The key is built from the class name with nameof, so renaming the class changes the key.
        /// </summary>
        public string Key => "Script.Preference." + nameof(YesNoDialogDontShowAgainPreferences);

    }
}
