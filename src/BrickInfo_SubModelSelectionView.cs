/*
 * Fills the panel for a selected submodel with its file name and stud size, and wires buttons to
 * edit, parts-out, unlink and mirrored paste. changeInfo sets whether Unlink is enabled and then
 * rebuilds the text. OnClickUnlink calls changeInfo again so the button reflects the result.
 */
using UnityEngine;
using System.Collections.Generic;
using Script.Services;
using Script.Supports;
using Script;

public class BrickInfo_SubModelSelectionView : MonoBehaviour
{
	public UILabel labelBrickInfo;
	public UIButton btnModifySubmodel;
	public UIButton btnPartsOutSubmodel;
	public UIButton btnUnlinkSubmodel;
	public UIButton btnMirroredCopy;
	private string strBricksInfo = "";

	private void initEventHandler()
	{
		EventDelegate.Add(btnModifySubmodel.onClick, OnClickModifyingSubmodel);
		EventDelegate.Add(btnPartsOutSubmodel.onClick, OnClickPartsOutSubmodel);
		EventDelegate.Add(btnUnlinkSubmodel.onClick, OnClickUnlink);
        EventDelegate.Add(btnMirroredCopy.onClick, delegate 
        {
            IBuildModeCopyNPasteService.Instance.MirroredPaste();
        });
	}

	void Awake()
	{
		initEventHandler();
	}
    
	void Start()
	{
    }

	public void changeInfo()
	{
		LDrawPart header = SelectionManager.Instance.HeaderBrick;
		// A missing header or model leaves Unlink enabled; it is disabled only for a model not
		// assigned to more than one part in the world.
		if (header != null && header.Model != null && !header.Model.IsHaveMoreThanOneAssignedPartInWorld)
		{
			btnUnlinkSubmodel.isEnabled = false;
		}
		else
		{
			btnUnlinkSubmodel.isEnabled = true;
		}

		if (labelBrickInfo != null)
		{
			getInfo();
			labelBrickInfo.text = strBricksInfo;
		}
	}

	private void getInfo()
	{
		// With anything other than one selected item, the previous text is kept and changeInfo
		// shows it again.
		if (SelectionManager.Instance.SelectingList.Count != 1) return;
		strBricksInfo = SelectionManager.Instance.SelectingList[0].Model.FileName;
		Vector3 extents = SelectionManager.Instance.GetBoundsOfSelectingBricks().extents;
		// Same stud-size formula as the single-part view: (extent − 0.1) / 10 per axis, with Z
		// before Y.
		strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extents.x - 0.1f) / 10f, (extents.y - 0.1f) / 10f, (extents.z - 0.1f) / 10f);
	}

	void OnClickPartsOutSubmodel()
	{
		LDrawPart submodel = SelectionManager.Instance.SelectingList[0];
		// Steps are preserved, and whether Shift is held during the click is passed as the third
		// argument.
		BelleMexWrapper.Instance.partsOutSubmodel(submodel, preserveSteps: true, KeyboardShortCutManager.IsShift);
	}

	void OnClickModifyingSubmodel()
	{
		MenuHandler.Current.handleMenuSelection("Edit Submodel");
	}
    
	void OnClickUnlink()
	{
		BelleMexWrapper.Instance.unlinkSubModel(SelectionManager.Instance.HeaderBrick);
		changeInfo(); // update btn unlinkSubmodel status.
    }

	/// <summary>
	/// Counts LDrawPart primitives across all steps and ignores other primitive types.
	/// </summary>
	private int countBrickInSteps(List<LDrawStep> steps)
	{
		int count = 0;
		foreach (LDrawStep s in steps)
		{
			foreach (LDrawPrimitive p in s.SubPrimitives)
			{
				if (p is LDrawPart) count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts only parts whose model is a user-level submodel.
	/// </summary>
	private int countSubModelSteps(List<LDrawStep> steps)
	{
		int count = 0;
		foreach (LDrawStep s in steps)
		{
			foreach (LDrawPrimitive p in s.SubPrimitives)
			{
				if (p is LDrawPart && (p as LDrawPart).Model.IsUserLevelSubModel)
					count++;
			}
		}
		return count;
	}
}
