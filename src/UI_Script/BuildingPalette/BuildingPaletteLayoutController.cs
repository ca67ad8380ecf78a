/*
 * Shows either the horizontal or the vertical building palette, depending on the layout
 * preference. It switches whenever that preference's style-changed event fires. Init subscribes to
 * the event and applies the current style at once, and OnDestroy unsubscribes.
 */
using UnityEngine;
using Zenject;

namespace UI_Script.BuildingPalette
{
    public class BuildingPaletteLayoutController : MonoBehaviour
    {
        [SerializeField] GameObject _paletteHorizontal;
        [SerializeField] GameObject _paletteVertical;

        private Preferences _preferences;

        [Inject]
        public void Init(Preferences preferences)
        {
            _preferences = preferences;
            _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged += HandleBuildingPaletteStyleChanged;
            HandleBuildingPaletteStyleChanged();
        }

        private void OnDestroy()
        {
            // _preferences is null if injection never ran, and then there is nothing to
            // unsubscribe.
            if (_preferences != null)
            {
                _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged -= HandleBuildingPaletteStyleChanged;
            }
        }

        private void HandleBuildingPaletteStyleChanged()
        {            
            // Search keywords on the insert and replace panels are cleared whenever the style
            // changes, for whichever panels currently exist.
            if (BuildingPalettePanel_Insert.Current != null)
            {
                BuildingPalettePanel_Insert.Current.SearchKeyword = "";
            }
            if (BuildingPalettePanel_Replace.Current != null)
            {
                BuildingPalettePanel_Replace.Current.SearchKeyword = "";
            }
            
            if (_preferences.LayoutInfo.IsUseVerticalBuildingPalette)
            {
                // One palette is deactivated before the other is activated, so both are never
                // active together.
                _paletteHorizontal.SetActive(false);
                _paletteVertical.SetActive(true);
                return;
            }

            _paletteVertical.SetActive(false);
            _paletteHorizontal.SetActive(true);
        }
    }
}
