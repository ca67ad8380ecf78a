/*
 * Keeps the colour palette filter switches in a ScriptableObject and saves them as a JSON object
 * under one PlayerPrefs key. Zenject injects Preferences through Init, then Initialize loads the
 * saved JSON. Only when that JSON has no isOn value does it fall back to the older BelleMexConfig
 * setting. Listeners subscribe to OnChanged and are called through NotifyChanged.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RightPanel.ColorPalette
{
    [CreateAssetMenu(fileName = "Data", menuName = "Studio/Config/ColorPaletteFilterConfig")]
    public class ColorPaletteFilterConfig : ScriptableObject, IInitializable
    {
        private const string PlayerPrefKeyName = "ColorPaletteFilterConfig";
        private const string IsOnString = "isOn";
        private const string AvailableColorsInBLString = "availableColorsInBL";
        private const string WithinTheSelectedBuildingPaletteString = "withinTheSelectedBuildingPalette";
        private const string k_NullPreferenceErrorMessage = "Preferences has not be bound before binding this ColorPaletteFilterConfig.";

        public bool AvailableColorsInBL;

        public bool IsOn;
        /// <summary>
        /// True only when the saved JSON contained an isOn value.
        /// </summary>
        public bool IsLoadedFromPlayerPrefs { get; set; }
        public Action OnChanged;
        public bool WithinTheSelectedBuildingPalette;
        private Preferences _preferences;
        public void NotifyChanged()
        {
            OnChanged?.Invoke();
        }

        public void SaveToPlayerPrefs()
        {
            var jsonObject = new JObject();
            jsonObject[IsOnString] = IsOn;
            jsonObject[AvailableColorsInBLString] = AvailableColorsInBL;
            jsonObject[WithinTheSelectedBuildingPaletteString] = WithinTheSelectedBuildingPalette;
            // Uses the same keys that LoadFromPlayerPrefs reads.
            PlayerPrefs.SetString(PlayerPrefKeyName, jsonObject.ToString());
        }

        private void LoadFromPlayerPrefs()
        {
            var loadedString = PlayerPrefs.GetString(PlayerPrefKeyName);
            // When nothing is stored, the fields keep their asset values.
            if (string.IsNullOrEmpty(loadedString)) return;

            // Malformed JSON, or a value that cannot convert to bool, throws here, and Initialize
            // logs the exception.
            var jsonObject = JObject.Parse(loadedString);
            if (jsonObject.TryGetValue(IsOnString, out var isOnJToken))
            {
                IsOn = (bool) isOnJToken;
                IsLoadedFromPlayerPrefs = true;
            }

            if (jsonObject.TryGetValue(AvailableColorsInBLString, out var availableColorsInBLToken))
                AvailableColorsInBL = (bool) availableColorsInBLToken;
            if (jsonObject.TryGetValue(WithinTheSelectedBuildingPaletteString, out var withinTheSelectedBuildingPaletteToken))
                WithinTheSelectedBuildingPalette = (bool) withinTheSelectedBuildingPaletteToken;
        }

        private void LoadDeprecatedColorPalettePreferenceSetting(Preferences preferences)
        {
            // Initialize catches this exception and logs it.
            if (preferences == null)
                throw new ZenjectException(k_NullPreferenceErrorMessage);

            // Only when IsHideUnAvailableColor is set does the old setting switch on IsOn and
            // AvailableColorsInBL. Otherwise the fields are left unchanged.
            if (!preferences.BelleMexConfig.IsHideUnAvailableColor)
                return;
            IsOn = true;
            AvailableColorsInBL = true;
        }

        [Inject]
        public void Init(Preferences preferences)
        {
            _preferences = preferences;
        }

        public void Initialize()
        {
            // Uses _preferences, so Init must run before this.
            try
            {
                LoadFromPlayerPrefs();

                // A stored isOn value takes precedence over the older setting.
                if (IsLoadedFromPlayerPrefs)
                    return;
                LoadDeprecatedColorPalettePreferenceSetting(_preferences);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
