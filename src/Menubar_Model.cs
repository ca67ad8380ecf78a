/*
 * Refreshes the Model menu every frame from four sources: the selection manager, the step list,
 * the hidden-part count and the loaded reference images. Start finds seven items under FlowLayout
 * and disables all of them except Show All. Update then enables each item by its own rule and
 * calls updateHideOrShowState to choose the Hide or Show label.
 */
using UnityEngine;
using Script.Services;

public class Menubar_Model : MonoBehaviour 
{
	SBMenuItem_Style6 createSubModelMenu, partsOutSubModelMenu, editSubModelMenu, removeStepMenu, hideOrShowMenu, showAllMenu, showOnlySelectedMenu;

	void getComponents()
	{
		var flowItems = transform.Find("FlowLayout");
		createSubModelMenu = flowItems.Find("Create Submodel").GetComponent<SBMenuItem_Style6>();
		partsOutSubModelMenu = flowItems.Find("Parts Out Submodel").GetComponent<SBMenuItem_Style6>();
		editSubModelMenu = flowItems.Find("Edit Submodel").GetComponent<SBMenuItem_Style6>();
		removeStepMenu  = flowItems.Find("Remove Steps").GetComponent<SBMenuItem_Style6>();
		hideOrShowMenu = flowItems.Find("Hide").GetComponent<SBMenuItem_Style6>();
		showAllMenu  = flowItems.Find("Show All").GetComponent<SBMenuItem_Style6>();
		showOnlySelectedMenu = flowItems.Find("Show Only Selected Bricks").GetComponent<SBMenuItem_Style6>();
	}

	void Start()
	{
		getComponents();

		createSubModelMenu.IsDisable = true;
		partsOutSubModelMenu.IsDisable = true;
		editSubModelMenu.IsDisable = true;
		removeStepMenu.IsDisable = true;
		hideOrShowMenu.IsDisable = true;
		showOnlySelectedMenu.IsDisable = true;
	}

	/// <summary>
	/// Labels the item Show only when every selected part and every selected selectable is hidden;
	/// a single visible element gives Hide.
	/// </summary>
	void updateHideOrShowState()
	{
		// When nothing is selected, as when Update enables the item for selected steps alone, the
		// label keeps its previous text.
		if (SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingListSelectables.Count == 0)
		{
			return;
		}
		
		bool isShow = true;
		foreach (LDrawPart element in SelectionManager.Instance.SelectingList)
		{
			if (!element.IsHided)
			{
				isShow = false;
				break;
			}
		}
		
		foreach (var element in SelectionManager.Instance.SelectingListSelectables)
		{
			if (!element.IsHidden)
			{
				isShow = false;
				break;
			}
		}
		
		if (isShow)
		{
			hideOrShowMenu.OriginalText = "Show";
		}
		else
		{
			hideOrShowMenu.OriginalText = "Hide";
		}
	}

	void Update()
	{
		bool isRefImageHidden = false;
		foreach (var element in ReferenceImageService.Instance.GetLoadedFileReferenceImages())
		{
			if (element.IsHidden)
			{
				isRefImageHidden = true;
				break;
			}
		}
		// Show All is enabled while getNumberOfHiddenParts is nonzero or any reference image of
		// the loaded file is hidden.
		if(TabbarManager.Instance.getNumberOfHiddenParts() != 0 || isRefImageHidden)
		{
			showAllMenu.enable();
		}
		else
		{
			showAllMenu.disable();
		}
		
		if(StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0)
		{
			removeStepMenu.disable();
		}
		else
		{
			removeStepMenu.enable();
		}
		
		// Hide and Show Only Selected need selected bricks or selectables, or failing that, at
		// least one selected step set.
		if(SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingListSelectables.Count == 0)
		{
			if(StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0)
			{
				hideOrShowMenu.disable();
				showOnlySelectedMenu.disable();
			}
			else
			{
				hideOrShowMenu.enable();
				updateHideOrShowState();
				showOnlySelectedMenu.enable();
			}
		}
		else
		{
			hideOrShowMenu.enable();
			updateHideOrShowState();
			showOnlySelectedMenu.enable();
		}
		
		// Exactly one selection whose header brick is a user-level submodel or assembly enables
		// Parts Out. Edit also needs it to be a user-level submodel, so an assembly enables Parts
		// Out only.
		if(SelectionManager.Instance.SelectingCount == 1)
		{
			if(SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly())
			{
				partsOutSubModelMenu.enable ();
				
				if(SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModel)
					editSubModelMenu.enable ();
				else
					editSubModelMenu.disable ();
			}
			else
			{
				partsOutSubModelMenu.disable ();
				editSubModelMenu.disable ();
			}
		}
		else
		{
			partsOutSubModelMenu.disable ();
			editSubModelMenu.disable ();
		}
		
		// Create Submodel needs two or more selected bricks.
		if(SelectionManager.Instance.SelectingCount > 1)
		{
			createSubModelMenu.enable();
		}
		else
		{
			createSubModelMenu.disable();
		}
	}
}
