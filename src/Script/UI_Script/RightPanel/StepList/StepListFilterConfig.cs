/*
 * Keeps the step list filter switches in a ScriptableObject and saves them as a JSON object under
 * one PlayerPrefs key. Initialize loads them back and logs any load error instead of throwing.
 * Listeners subscribe to OnChanged and are called through NotifyChanged. Unlike the colour palette
 * filter, there is no fallback to an older setting.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RightPanel.StepList
{
    [CreateAssetMenu(fileName = "StepListFilterConfig", menuName = "Studio/Config/StepListFilterConfig")]
    public class StepListFilterConfig : ScriptableObject, IInitializable
    {
        private const string PlayerPrefKeyName = "StepListFilterConfig";
        private const string IsOnString = "isOn";
        private const string AvailablePartsInBLString = "availablePartsInBL";
        private const string WithinTheSelectedBuildingPaletteString = "withinTheSelectedBuildingPalette";

        public bool AvailablePartsInBL;
        public bool IsOn;
        public Action OnChanged;
        public bool WithinTheSelectedBuildingPalette;

        public void NotifyChanged()
        {
            OnChanged?.Invoke();
        }

        public void Initialize()
        {
            try
            {
                // A parse error or a failed bool conversion is logged, and the fields keep
                // whatever values were already applied.
                LoadFromPlayerPrefs();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public void SaveToPlayerPrefs()
        {
            var jsonObject = new JObject();
            jsonObject[IsOnString] = IsOn;
            jsonObject[AvailablePartsInBLString] = AvailablePartsInBL;
            jsonObject[WithinTheSelectedBuildingPaletteString] = WithinTheSelectedBuildingPalette;
            // Uses the same keys that LoadFromPlayerPrefs reads.
            PlayerPrefs.SetString(PlayerPrefKeyName, jsonObject.ToString());
        }

        public void LoadFromPlayerPrefs()
        {
            var loadedString = PlayerPrefs.GetString(PlayerPrefKeyName);
            // When nothing is stored, the fields keep their asset values.
            if (string.IsNullOrEmpty(loadedString)) return;

            var jsonObject = JObject.Parse(loadedString);
            // Each key is applied on its own, so a missing key leaves its field unchanged.
            if (jsonObject.TryGetValue(IsOnString, out var isOnJToken)) IsOn = (bool) isOnJToken;
            if (jsonObject.TryGetValue(AvailablePartsInBLString, out var availablePartsInBLToken))
                AvailablePartsInBL = (bool) availablePartsInBLToken;
            if (jsonObject.TryGetValue(WithinTheSelectedBuildingPaletteString, out var withinTheSelectedBuildingPaletteToken))
                WithinTheSelectedBuildingPalette = (bool) withinTheSelectedBuildingPaletteToken;
        }
    }
}
