/*
 * Fills this item's submenu at Start with the names of palettes holding colored bricks, skipping
 * the main, recent and new-parts palettes and category, contest, submodel and my-collection
 * palettes, then calls init.
 */
using UnityEngine;

public class PopUpMenuItem_ColoredCustomPaletteList : MonoBehaviour {
    void Start() {
        var menuItemStyle = GetComponent<SBMenuItem_Style4>();
        var paletteDataBase = PaletteDataBase.Instance;
        foreach (var palette in paletteDataBase.Palettes)
        {
            if (palette != paletteDataBase.MainPalette && palette != paletteDataBase.Recent && palette != paletteDataBase.NewParts && !palette.IsCategory && !palette.IsAContestPalette && palette.IsHavingColoredBricks && !palette.IsASubmodelPalette && !palette.IsMyCollectionPalette)
            {
                var info = new SBMenuItemInfo(palette.Name, false, false);
                menuItemStyle.subItems.Add(info);
            }
        }
        menuItemStyle.init();
    }
}
