/*
 * Builds a submenu of palette entries when the component starts, then initializes it. It fills the
 * item list of the SBMenuItem_Style4 on the same object. If every selected part is a user-level
 * submodel, qualifying submodel palettes come first, followed by a separator. Ordinary user
 * palettes follow, with a separator if any were added. Next comes the collection palette with its
 * own separator, when one exists. A final "New Palette..." entry is always added, and init runs
 * only after the list is complete.
 */
using UI_Script;
using UnityEngine;

public class AddToFolderWithCurrentBucket : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        SBMenuItem_Style4 style4 = GetComponent<SBMenuItem_Style4>();

        // show the submodel palettes when all selected parts are submodels
        SBMenuItemInfo menuInfo;
        // Starts true, so an empty selection also counts as all submodels and the submodel
        // palettes are listed.
        bool allPartsSubmodels = true;
        foreach (LDrawPart modelMapValue in SelectionManager.Instance.SelectingList)
        {
            if (!modelMapValue.Model.IsUserLevelSubModel)
            {
                allPartsSubmodels = false;
                break;
            }
        }

        int createdMenuCount = 0;
        if (allPartsSubmodels)
        {
            foreach (BrickPalette item in PaletteDataBase.Instance.Palettes)
            {
                // Only submodel palettes qualify here; the main, recent, new-parts, category and
                // contest palettes are excluded in both loops.
                if (item != PaletteDataBase.Instance.MainPalette
                    && item != PaletteDataBase.Instance.Recent
                    && item != PaletteDataBase.Instance.NewParts
                    && !item.IsCategory
                    && !item.IsAContestPalette
                    && item.IsASubmodelPalette)
                {
                    menuInfo = new SBMenuItemInfo(item.Name, false, false);
                    style4.subItems.Add(menuInfo);
                    createdMenuCount++;
                }
            }
            if (createdMenuCount > 0)
            {
                menuInfo = new SBMenuItemInfo("", true, false);
                style4.subItems.Add(menuInfo);
            }
            // The counter is reset so the next separator depends only on how many ordinary
            // palettes are added below.
            createdMenuCount = 0;
        }

        // add the user's palettes
        foreach (BrickPalette item in PaletteDataBase.Instance.Palettes)
        {
            // Submodel palettes are excluded so none of them is listed twice. The collection
            // palette is excluded because it gets its own entry further down.
            if (item != PaletteDataBase.Instance.MainPalette
                && item != PaletteDataBase.Instance.Recent
                && item != PaletteDataBase.Instance.NewParts
                && !item.IsCategory
                && !item.IsAContestPalette
                && !item.IsASubmodelPalette
                && !item.IsMyCollectionPalette)
            {
                menuInfo = new SBMenuItemInfo(item.Name, false, false);
                style4.subItems.Add(menuInfo);
                createdMenuCount++;
            }
        }

        // if more than 0 palettes created, add a separator
        if (createdMenuCount > 0 )
        {
            menuInfo = new SBMenuItemInfo("", true, false);
            style4.subItems.Add(menuInfo);
        }
        if (PaletteDataBase.Instance.MyCollection != null)
        {
            menuInfo = new SBMenuItemInfo(PaletteDataBase.Instance.MyCollection.Name, false, false, true);
            style4.subItems.Add(menuInfo);
            menuInfo = new SBMenuItemInfo("", true, false);
            style4.subItems.Add(menuInfo);
        }
        menuInfo = new SBMenuItemInfo("New Palette...", false, true);
        // Unlike the palette entries, this one gets an explicit Value as well as its label.
        menuInfo.Value = "New Palette...";
        style4.subItems.Add(menuInfo);
        // Runs after every subItems entry is in place, so the menu is built from the finished
        // list.
        style4.init();
    }

}
