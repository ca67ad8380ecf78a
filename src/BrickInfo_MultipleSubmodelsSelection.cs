/*
 * For a selection of several submodels, shows the count and stud size and handles buttons to
 * create a submodel, release submodel parts, link the submodels and do a mirrored paste.
 * changeInfo also disables the link button when every selected item already uses the same model,
 * and enables it otherwise. The button state is only changed when it differs from what is wanted.
 * After linking, changeInfo runs again so the button reflects the new shared model.
 */
using UnityEngine;
using System.Linq;
using Studio.Application.Services;
using Script.Supports;

public class BrickInfo_MultipleSubmodelsSelection : MonoBehaviour {

	public UILabel labelBricksInfo;
	public UIButton btnCreateIntoSubmodel;
	public UIButton btnReleaseSubmodels;
	public UIButton btnLinkSubmodels;
    public UIButton btnMirroredCopy;

	private string strBricksInfo = "";
	private string strStepCount = "";

	void initEventHandler(){
		EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel);
		EventDelegate.Add(btnReleaseSubmodels.onClick, OnClickReleaseSubmodel);
		EventDelegate.Add (btnLinkSubmodels.onClick, OnClickLinkSubmodel);
        EventDelegate.Add(btnMirroredCopy.onClick, delegate
		{
			IBuildModeCopyNPasteService.Instance.MirroredPaste();
		});
	}
	
	// Use this for initialization
	void Awake () {
		initEventHandler();
	}

	public void changeInfo()
	{
		if (labelBricksInfo != null) {
			getInfo();
			strBricksInfo += " Submodels selected";
			Vector3 v = SelectionManager.Instance.GetBoundsOfSelectingBricks ().extents;
			strBricksInfo += string.Format ("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",(v.x - 0.1f) / 10, (v.y - 0.1f) / 10, (v.z - 0.1f) / 10);
			labelBricksInfo.text = strBricksInfo;
		}

		// The current state is read first so SetState is only called on a real change.
		bool isActive = btnLinkSubmodels.enabled;
		bool isAllLinked = true;

		// Each item is compared with the first. With zero or one item the loop is skipped and
		// isAllLinked stays true, which disables linking.
		for(int i = 1 ; i < SelectionManager.Instance.SelectingCount; ++i)
		{
			if(SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model)
			{
				isAllLinked = false;
				break;
			}
		}

		if(isAllLinked)
		{
			if(isActive)
			{
				btnLinkSubmodels.enabled = false;
				btnLinkSubmodels.SetState(UIButtonColor.State.Disabled, false);
			}
		}
		else
		{
			if(!isActive)
			{
				btnLinkSubmodels.enabled = true;
				btnLinkSubmodels.SetState(UIButtonColor.State.Normal, false);
			}
		}
	}

	void getInfo(){
		if (SelectionManager.Instance.SelectingList.Count <= 1) {
			return;
		}
		// The count becomes the label prefix, such as "3 Submodels selected".
		strBricksInfo = SelectionManager.Instance.SelectingList.Count+"";

		var listStep = new System.Collections.Generic.List<LDrawStep>();
		foreach (LDrawPart p in SelectionManager.Instance.SelectingList)
		{
			if(!listStep.Contains(p.ParentStep))
			{
				listStep.Add (p.ParentStep);
			}
		}
		strStepCount = listStep.Count + "";
	}
	void OnClickReleaseSubmodel()
	{
		// Releases all selected submodels in sorted selection order, and passes the Shift key
		// state along.
		BelleMexWrapper.Instance.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, true, KeyboardShortCutManager.IsShift, true);
	}
	void OnClickLinkSubmodel()
	{
		BelleMexWrapper.Instance.linkSelectingSubModels (true);
		changeInfo ();
	}
	void OnClickSubmodel()
	{
		Debug.Log ("MAKE a Submodel from selected bricks!!");
		BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
	}
}
