/*
 * Keeps two filter checkboxes in step with the building palette preferences: at Start and on every
 * option-change event until OnDestroy unsubscribes.
 */
using UnityEngine;

public class PopUpForBuildingPaletteFilter : MonoBehaviour {
    private void Start() {
        UpdateCheckMenuItems();

        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += UpdateCheckMenuItems;
    }

    private void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= UpdateCheckMenuItems;
    }

    private void UpdateCheckMenuItems() {
        // Relies on child order, with the decorated checkbox first and the unavailable-colour
        // checkbox second; checked means shown, so each is the negation of its hide flag.
        SBMenuItem_Style_TextWithCheckBox[] styleCheckBoxTypes =
            transform.Find("FlowLayout").GetComponentsInChildren<SBMenuItem_Style_TextWithCheckBox>();
        styleCheckBoxTypes[0].IsChecked = !Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        styleCheckBoxTypes[1].IsChecked = !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }
}
