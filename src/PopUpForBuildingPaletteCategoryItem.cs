/*
 * Labels a category popup's delete entry from the palette of the IBucketLibraryInstance found
 * above the popup list's parent: Hide all for the main palette, Restore all for hidden parts,
 * disabled for category, contest or collection palettes, and Delete all otherwise.
 */
using UnityEngine;

public class PopUpForBuildingPaletteCategoryItem : MonoBehaviour
{
    #region --- Public variables ---
    public SBMenuItem_Style4 deleteMenuItem;
    #endregion

    #region --- Mono methods ---
    void Start()
    {
       // The popup must sit under an SBPopUpList whose Parent has an IBucketLibraryInstance on
       // itself or an ancestor.
       IBucketLibraryInstance curBucketLibraryInstance = transform.GetComponentInParent<SBPopUpList>().Parent.GetComponentInParent<IBucketLibraryInstance>();
       deleteMenuItem.MainText = "Delete all";
       if (curBucketLibraryInstance.BrickPaletteInstance == PaletteDataBase.Instance.MainPalette)
       {
           deleteMenuItem.MainText = "Hide all";
           return;
       }
       if (curBucketLibraryInstance.BrickPaletteInstance == PaletteDataBase.Instance.HiddenParts)
       {
           deleteMenuItem.MainText = "Restore all";
           return;
       }
       if (curBucketLibraryInstance.BrickPaletteInstance.IsCategory || curBucketLibraryInstance.BrickPaletteInstance.IsAContestPalette || curBucketLibraryInstance.BrickPaletteInstance.IsMyCollectionPalette)
       {
           deleteMenuItem.disable();
       }
    }
    #endregion
}
