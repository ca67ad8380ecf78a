/*
 * Summarizes a selection of several parts: the count, the summed price and the stud size, and
 * handles buttons to create a submodel, replace all, mirrored paste, and merge the parts into a
 * submodel. Services arrive through Zenject's Init. The mirrored-paste button uses the static
 * service instance instead. changeInfo rebuilds the label text and decides whether the merge
 * button is visible.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using Studio;
using Studio.Application;
using Studio.Application.Utility;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Preferences;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Script.Supports;
using Services;

public class BrickInfo_MultipleBricksSelection : MonoBehaviour 
{ 
    [SerializeField]
    private UIButton _mergeButton;

	public UIButton btnCreateIntoSubmodel;
    public UIButton btnMirroredCopy;
    public UIButton btnReplaceAll;
	public UILabel labelBricksInfo;

	private string strBricksInfo = "";
	private string strStepCount = "";

    private ISubmodelInteractionService _submodelInteractionService;
    private IColorLibrary _colorLibrary;
    private IPriceGuidePreferences _priceGuidePreferences;
    private ICurrencyInfoService _currencyInfoService;

    [Inject]
    public void Init(
        IColorLibrary colorLibrary,
        ISubmodelInteractionService submodelInteractionService,
        IPriceGuidePreferences priceGuidePreferences,
        ICurrencyInfoService currencyInfoService)
    {
        _colorLibrary = colorLibrary;
        _submodelInteractionService = submodelInteractionService;
        _priceGuidePreferences = priceGuidePreferences;
        _currencyInfoService = currencyInfoService;
    }

	void initEventHandler(){
		EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel);
		EventDelegate.Add(btnReplaceAll.onClick, () =>
		{
			BuildingPalettePanel.Current.ShowReplaceMode();
		});
        EventDelegate.Add(btnMirroredCopy.onClick, () =>
		{
			IBuildModeCopyNPasteService.Instance.MirroredPaste();
		});
        EventDelegate.Add(_mergeButton.onClick, OnClickMerge);

    }
	
	// Use this for initialization
	void Awake () {
		initEventHandler();
	}

	public void changeInfo()
	{
		if (labelBricksInfo != null) {
			// getInfo resets the text to the selection count, such as "5", so the label reads "5
			// Parts selected ...".
			getInfo();
			strBricksInfo += " Parts selected";
			BrickPriceInfo priceInfo;
			double sumPrice = 0;
			double price = -1;
			// The total is only shown if every part has a positive price. Any user-level submodel
			// or non-BL item has no price info, which ends the loop with price -1.
			foreach(LDrawPart part in SelectionManager.Instance.SelectingList)
			{
				priceInfo = null;
				int blId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);

                if (!part.Model.IsUserLevelSubModel && part.Model.IsBLItem)
                {
                    priceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(part.Model.ModelName, blId);
                }

                if (priceInfo == null)
				{
					price = -1;
					break;
				}

                price = priceInfo.GetPriceWithConfig(_priceGuidePreferences);
                // Zero is treated like a missing price. For example, prices 0.10, 0.20 and 0.05
                // add up to 0.35, but a single 0 hides the whole total.
                if (price <= 0)
				{
					price = -1;
					break;
				}
				sumPrice += price;
			}
            CurrencyInfo currencyInfo = _currencyInfoService.DefaultCurrency;
            // With an empty selection the loop never runs and price stays -1, so no price is
            // shown.
            if(price >= 0)
				strBricksInfo += "    Price: " + string.Format("{0:0.###}",sumPrice*currencyInfo.ExRate)+" "+currencyInfo.Code;
			Vector3 v = SelectionManager.Instance.GetBoundsOfSelectingBricks ().extents;
			strBricksInfo += string.Format ("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",(v.x - 0.1f) / 10, (v.y - 0.1f) / 10, (v.z - 0.1f) / 10);
			labelBricksInfo.text = strBricksInfo;
		}
        // The merge button is visible only when exactly one user-level submodel is selected. This
        // runs even when the label is missing.
        this._mergeButton.gameObject.SetActive(SelectionManager.Instance.SelectingList.Count(p => p.Model.IsUserLevelSubModel) == 1);
	}
	
	void getInfo(){
		if (SelectionManager.Instance.SelectingList.Count <= 1) {
			return;
		}
		strBricksInfo = SelectionManager.Instance.SelectingList.Count+"";
		List<LDrawStep> listStep = new List<LDrawStep>();
		foreach (LDrawPart p in SelectionManager.Instance.SelectingList)
		{
			if(!listStep.Contains(p.ParentStep))
			{
				listStep.Add (p.ParentStep);
			}
		}
		strStepCount = listStep.Count + "";
	}
	void OnClickSubmodel()
	{
		Debug.Log ("MAKE a Submodel from selected bricks!!");
		BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
	}

    void OnClickMerge()
    {
        // The first user-level submodel becomes the merge target. It is taken out of the selection
        // first, so it is not moved into itself.
        var submodel = SelectionManager.Instance.SelectingList.FirstOrDefault(p => p.Model.IsUserLevelSubModel);
        if (submodel == null) return;
        SelectionManager.Instance.removeFromSelection(submodel, false);
        // The remaining selected parts are passed as a new list. Afterward the selection is
        // reduced to the target submodel alone.
        this._submodelInteractionService.MovePartsIntoSubmodelWithDialog(new List<LDrawPart>(SelectionManager.Instance.SelectingList), submodel, UndoType.StepAction);
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(submodel, false);
    }
}
