/*
 * Main viewport context menu. Its items are enabled or disabled once, in Start, from the current
 * selection and tool state. getChildComponents must run first: it finds the items by child name,
 * leaving any missing one null, and removes Orientation in the root submodel. Start then adds the
 * pointed brick or selectable to the selection and applies the rules item by item.
 */
using System.Linq;
using Studio.DataModel.Model;
using UnityEngine;
using Script.Services;

public class PopUpForViewport : MonoBehaviour
{
	#region NGUI Components
	[SerializeField]
	SBMenuItem_Style4 _lockMenuItem;
	[SerializeField]
	SBMenuItem_Style4 _overlayMenuItem;
	[SerializeField]
    SBMenuItem_Style4 _translateMenuItem;
    [SerializeField]
    SBMenuItem_Style4 _referenceImage;

    #endregion

    #region Static functions

    #endregion

    #region NGUI Components

    #endregion

    #region Properties

    /// <summary>
    /// Uses Unity's object truth test, so it is false before the item is found, when the child is
    /// missing, and after the item's object is destroyed.
    /// </summary>
    public bool IsShowingSubmodelMenu
    {
        get
        {
            return !!this.submodelMenu;
        }
    }
    #endregion

    #region Fields

    #endregion

    #region Private functions

    void getChildComponents()
    {
        Transform t = transform.Find("FlowLayout");

        // Any lookup may return null, so later code checks these items before use.
        copyMenu = GetChildComponent<SBMenuItem_Style4>(t, "Copy");
        cutMenu = GetChildComponent<SBMenuItem_Style4>(t, "Cut");
        pasteMenu = GetChildComponent<SBMenuItem_Style4>(t, "Paste");
        deleteMenu = GetChildComponent<SBMenuItem_Style4>(t, "Delete");
        mergeMenu = GetChildComponent<SBMenuItem_Style4>(t, "Merge");
        splitMenu = GetChildComponent<SBMenuItem_Style4>(t, "Split");
        replaceMenu = GetChildComponent<SBMenuItem_Style4>(t, "Replace");
        hideMenu = GetChildComponent<SBMenuItem_Style4>(t, "Hide");
        alignMenu = GetChildComponent<SBMenuItem_Style4>(t, "Align");
        submodelMenu = GetChildComponent<SBMenuItem_Style4>(t, "SubModel");
        orientationMenu = GetChildComponent<SBMenuItem_Style4>(t, "Orientation");
        addToFolderMenu = GetChildComponent<SBMenuItem_Style4>(t, "AddToFolder");
        setAsOriginMenu = GetChildComponent<SBMenuItem_Style4>(t, "Pan to cursor");

        // Same removal as the instruction menu, keyed on the loaded file's active model. The
        // border, background and shadow heights drop by 24 each.
        if (LoadedFileService.Instance.LoadedFile.ActiveModel == LoadedFileService.Instance.LoadedFile.SubModels[0] && orientationMenu != null)
        {
            DestroyImmediate(orientationMenu.gameObject);
            t.GetComponent<UIFlow>().Reposition();

            transform.Find("border").GetComponent<UIWidget>().height -= 24;
            transform.Find("background").GetComponent<UIWidget>().height -= 24;
            transform.Find("shadow").GetComponent<UIWidget>().height -= 24;
        }
    }

    /// <summary>
    /// Returns null for a missing child; otherwise returns whatever GetComponent gives for that
    /// child.
    /// </summary>
    T GetChildComponent<T>(Transform parent, string childName) where T: class
    {
        var child = parent.Find(childName);
        if (!child)
        {
            return null;
        }
        return (child.GetComponent<T>());
    }

    #endregion

    #region Unity functions

    void Start()
    {
        getChildComponents();

        #region Child item control
        // A pointed brick takes priority over a pointed selectable. Without Ctrl or Command, an
        // unselected target replaces the selection; otherwise it is added.
        if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null)
        {
            if (KeyboardShortCutManager.IsCommand == false && KeyboardShortCutManager.IsCtrl == false)
            {
                if (!SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.PointingBrickInfo.PointingBrick))
                {
                    SelectionManager.Instance.clearSelection();
                }
            }

            SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrickInfo.PointingBrick);
        }
        else if(SelectionManager.Instance.PointingBrickInfo.PointingSelectable != null)
	    {
            if (KeyboardShortCutManager.IsCommand == false && KeyboardShortCutManager.IsCtrl == false)
            {
                if (!SelectionManager.Instance.PointingBrickInfo.PointingSelectable.IsSelected)
                {
                    SelectionManager.Instance.clearSelection();
                }
            }

            SelectionManager.Instance.AddToSelection(SelectionManager.Instance.PointingBrickInfo.PointingSelectable);
	    }


        if (_overlayMenuItem)
        {
            // Overlay looks only at the first ReferenceImage among the selectables and mirrors its
            // overlay state in the check mark.
            var refImage = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>().FirstOrDefault();
            SBButton sbButton = _overlayMenuItem.GetComponent <SBButton>();
            if (refImage == null)
            {
                _overlayMenuItem.disable();
                sbButton.IsChecked = false;
            }
            else
            {
                sbButton.IsChecked = refImage.IsOverlay;
            }
        }

        if (_lockMenuItem)
        {
            // Lock and the reference-image item look at the first selectable of any type, so any
            // selected selectable enables them.
            var refImage = SelectionManager.Instance.SelectingListSelectables.FirstOrDefault();
            SBButton sbButton = _lockMenuItem.GetComponent<SBButton>();
            if (refImage == null)
            {
                _lockMenuItem.disable();
                sbButton.IsChecked = false;
            }
            else
            {
                sbButton.IsChecked = refImage.IsLocked;
            }
        }

        if (_referenceImage)
        {
            var refImage = SelectionManager.Instance.SelectingListSelectables.FirstOrDefault();
            if (refImage == null)
            {
                _referenceImage.disable();
            }
        }

        // Translate needs at least one brick or selectable.
        if (SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingListSelectables.Count == 0)
	    {
            _translateMenuItem.disable();
	    }
        
		// Delete and Hide need some selection and no active flexible brick.
		if(
			(SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingListSelectables.Count == 0) ||
			FlexibleBrickManager.Instance.ActiveFlexibleBrick != null
		)
		{
			if (deleteMenu) deleteMenu.disable();
			if (hideMenu) hideMenu.disable();
		}
        
        // These need at least one selected brick, since selectables alone do not count, and no
        // active flexible brick. Align further needs two or more bricks.
        if(SelectionManager.Instance.SelectingCount == 0 || FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
		{
			if (copyMenu) copyMenu.disable();
			if (cutMenu) cutMenu.disable();
			if (replaceMenu) replaceMenu.disable();
			if (addToFolderMenu) addToFolderMenu.disable();
			if (submodelMenu) submodelMenu.disable();
			if (alignMenu) alignMenu.disable();
		}
		else if(SelectionManager.Instance.SelectingCount == 1)
		{
			if (alignMenu) alignMenu.disable();
		}

        #endregion

        // Split and Merge follow the split/merge manager. Paste is disabled while the build-mode
        // copy service is empty.
        if (PriviNex.PartUtils.SplitMergeManager.Instance.CanSplit() == false && splitMenu != null)
        {
            splitMenu.disable();
        }
        if (PriviNex.PartUtils.SplitMergeManager.Instance.CanMerge() == false && mergeMenu != null)
        {
            mergeMenu.disable();
        }
		if (Script.Supports.IBuildModeCopyNPasteService.Instance.IsEmpty && pasteMenu != null)
        {
            pasteMenu.disable();
        }

        // Outside the root submodel, Orientation stays enabled only when nothing is selected.
        if (LoadedFileService.Instance.LoadedFile.ActiveModel != LoadedFileService.Instance.LoadedFile.SubModels[0] && SelectionManager.Instance.SelectingCount != 0 && orientationMenu != null)
        {
            orientationMenu.disable();
        }
    }
    #endregion

    #region MenuItems
    /// <summary>
    /// Found by name in getChildComponents; any of them may be null when that child does not exist.
    /// </summary>
    SBMenuItem_Style4 addToFolderMenu;
    SBMenuItem_Style4 alignMenu;
    
    SBMenuItem_Style4 copyMenu;
    SBMenuItem_Style4 cutMenu;
    SBMenuItem_Style4 deleteMenu;
    SBMenuItem_Style4 hideMenu;

    SBMenuItem_Style4 mergeMenu;
    SBMenuItem_Style4 orientationMenu;

    SBMenuItem_Style4 pasteMenu;
    SBMenuItem_Style4 replaceMenu;
    SBMenuItem_Style4 setAsOriginMenu;
    SBMenuItem_Style4 splitMenu;
    SBMenuItem_Style4 submodelMenu;
    #endregion
}
