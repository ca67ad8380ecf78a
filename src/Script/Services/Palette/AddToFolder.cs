/*
 * When its component starts, fills a menu item's submenu with the palettes a part can be added to,
 * then initialises the menu. Palette names come first, then a separator if any were listed. Next
 * comes the collection palette with its own separator when it exists, and finally a New Palette
 * entry.
 */
using UnityEngine;

namespace Script.Services.Palette
{
    public class AddToFolder : MonoBehaviour
    {
        private void Start()
        {
            SBMenuItem_Style4 SBMenuItem_Style4 = GetComponent<SBMenuItem_Style4>();

            SBMenuItemInfo info;
            int paletteCount = 0;

            foreach (BrickPalette palette in PaletteDataBase.Instance.Palettes)
            {
                // Skipped are the main, recent and new-parts palettes, category, contest and
                // collection palettes, and any palette whose submodel flag differs from the active
                // building palette's.
                if (palette == PaletteDataBase.Instance.MainPalette || 
                    palette == PaletteDataBase.Instance.Recent ||
                    palette == PaletteDataBase.Instance.NewParts || 
                    palette.IsASubmodelPalette != PaletteDataBase.Instance.ActiveBuildingPalette.IsASubmodelPalette ||
                    palette.IsCategory ||
                    palette.IsAContestPalette ||
                    palette.IsMyCollectionPalette)
                {
                    continue;
                }

                info = new SBMenuItemInfo(palette.Name, false, false);
                SBMenuItem_Style4.subItems.Add(info);
                paletteCount++;
            }

            if (paletteCount > 0)
            {
                // add separator
                info = new SBMenuItemInfo("", true, false);
                SBMenuItem_Style4.subItems.Add(info);
            }

            if (PaletteDataBase.Instance.MyCollection != null)
            {
                info = new SBMenuItemInfo(PaletteDataBase.Instance.MyCollection.Name, false, false, true);
                SBMenuItem_Style4.subItems.Add(info);

                // add separator
                info = new SBMenuItemInfo("", true, false);
                SBMenuItem_Style4.subItems.Add(info);
            }
            
            info = new SBMenuItemInfo("New Palette...", false, true);
            // Only this entry gets a Value, and it is set to its own label.
            info.Value = "New Palette...";
            SBMenuItem_Style4.subItems.Add(info);

            SBMenuItem_Style4.init();
        }
    }
}
