/*
 * Sets the delete entry of a brick tile's popup menu from the static CurrentPalette and
 * CurrentItem, which Start reads, so they must be set before it runs: Hide for the main palette,
 * Restore for hidden parts, disabled for category, meta-category, contest or collection cases, and
 * Delete for custom parts.
 */
using UnityEngine;

public class PopUpForBrickTexture : MonoBehaviour
{
    public static BucketItem CurrentItem
    {
        set; get;
    }

    public static BrickPalette CurrentPalette { set; get; }

    private void OnDestroy()
    {
        // Clearing the item when the popup closes stops it carrying over into the next popup.
        CurrentItem = null;
    }
    private void Start()
    {
        SBMenuItem_Style4 deleteItemMenu = transform.Find("FlowLayout").Find("Delete").GetComponent<SBMenuItem_Style4>();
        deleteItemMenu.mValue = "Delete"; 
        if (CurrentPalette != PaletteDataBase.Instance.CustomParts)
        { 
            if (CurrentPalette == PaletteDataBase.Instance.MainPalette)
            {
                deleteItemMenu.MainText = "Hide";
                return;
            }
            if (CurrentPalette == PaletteDataBase.Instance.HiddenParts)
            {
                deleteItemMenu.MainText = "Restore";
                return;
            }
            if (CurrentPalette.IsCategory || (CurrentItem != null && CurrentItem.ParentCategory != null && CurrentItem.ParentCategory.IsMetaCategory) || CurrentPalette.IsAContestPalette || CurrentPalette.IsMyCollectionPalette)
            {
                deleteItemMenu.disable();
            }            
        }

    }
}
