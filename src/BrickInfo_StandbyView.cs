/*
 * Shows the active model's part count from the loaded file, and toggles two navigation buttons
 * according to submodel editing and viewing state. Awake locates the widgets by child name, so
 * children with those names must exist. changeInfo does nothing without a loaded file. The buttons
 * call MenuHandler only when one is present.
 */
using Script;
using Script.Services;
using UnityEngine;

public class BrickInfo_StandbyView : MonoBehaviour
{
	private string strBricksInfo = "";

	private UILabel labelBricksInfo;

	private UIButton btnExitEditing;

	private UIButton btnReturnOneLevelUp;

	private SubModelViewManager _subModelViewManager;

	private void getComponents()
	{
		labelBricksInfo = base.transform.Find("Bricks Info").GetComponent<UILabel>();
		btnExitEditing = base.transform.Find("ReturnToMainModel").GetComponent<UIButton>();
		btnReturnOneLevelUp = base.transform.Find("ReturnOneLevelUp").GetComponent<UIButton>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(btnExitEditing.onClick, this.OnClickExitEditing);
        EventDelegate.Add(btnReturnOneLevelUp.onClick, this.OnClickReturnOneLevel);
    }

	void Awake()
	{        
		getComponents();
		initEventHandler();
        // Cached once here, while changeInfo reads SubModelViewManager.Instance directly for the
        // history count.
        _subModelViewManager = SubModelViewManager.Instance;
    }

	void OnClickExitEditing()
	{
		if (MenuHandler.Current != null)
			MenuHandler.Current.HandleReturnToMainModel(null);
	}

	void OnClickReturnOneLevel()
	{
		if (MenuHandler.Current != null)
			MenuHandler.Current.HandleReturnToUpperModel(null);
	}

	public void changeInfo()
	{
        if(LoadedFileService.Instance.LoadedFile == null) 
        {
            return;
        }
		if (labelBricksInfo != null)
		{
			getInfo();
			labelBricksInfo.text = strBricksInfo;
		}
		
        // Return-to-main is shown whenever a submodel or assembly is being edited or a submodel is
        // being viewed.
        bool isWithSubmodels = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly || _subModelViewManager.IsViewingSubModel;
		btnExitEditing.gameObject.SetActive(isWithSubmodels);
		
        // Because && binds tighter than ||, this is true in three cases: an editing part inside a
        // nested submodel, an editing part while an assembly part is also being edited, or a view
        // history longer than one entry; a history count of 2 shows the button even when nothing
        // is being edited.
        bool isShowReturnOneLevelBtn = ( SubModelEditingManager.Instance.EditingPart != null 
                                        && (SubModelEditingManager.Instance.IsEditingNestedSubmodel) 
                                        || (SubModelEditingManager.Instance.EditingPart != null 
                                           && AssemblyManager.Instance.EditingPart != null) 
                                        || SubModelViewManager.Instance.HistoryCount > 1); 
        
        btnReturnOneLevelUp.gameObject.SetActive(isShowReturnOneLevelBtn);
    }

	/// <summary>
	/// The scene counts as empty exactly when no file is loaded, whatever the part count.
	/// </summary>
	private bool isNobricksInScene()
	{
        if(LoadedFileService.Instance.LoadedFile != null) return false;
        return true;
    }

	private void getInfo()
	{
		if (isNobricksInScene())
		{
			strBricksInfo = "No part(s) are present.";
			return; 
		}
        // A null parts list counts as zero, and the singular wording appears only for exactly one,
        // e.g. "1 total part" but "0 total parts".
        int numberOfItemsInLdrawPartsList;
        if(LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList != null) 
        {
            numberOfItemsInLdrawPartsList = LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;
        } 
        else 
        {
            numberOfItemsInLdrawPartsList = 0;
        }
		if (numberOfItemsInLdrawPartsList == 1)
		{
			strBricksInfo = numberOfItemsInLdrawPartsList.ToString() + " total part"; 
		}
		else
		{
			strBricksInfo = numberOfItemsInLdrawPartsList.ToString() + " total parts";
		}
	}
}
