/*
 * Shows the part number, description, price and stud size of a single selected part, and wires
 * buttons that release a submodel, search for alternatives or compatible parts, and do a mirrored
 * paste. Zenject calls Init to supply the color library and the copy-paste service. The link
 * handler and the external-links service are resolved in Start, so a part-number click only works
 * after Start has run. changeInfo has getInfo rebuild the two strings and then pushes them into
 * the labels. When a price is not yet known, getInfo subscribes to the model's price event; that
 * handler only raises a flag, and Update turns the flag into a changeInfo call on a later frame.
 */
using UnityEngine;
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
using Studio.UI.Handler;
using Script.Supports;

public class BrickInfo_AssemblySelectionView : MonoBehaviour
{
	public UILabel labelPartNo;
	public UILabel labelBrickInfo;
	public UIButton btnPartsOutSubmodel;
	public UIButton buttonSearchAlternatives;
	public UIButton buttonSearchCompatibles;
    public UIButton btnMirroredCopy;

    private string strBricksInfo = "";
	private string strBrickPartNo = "";
	/// <summary>
	/// Set by handleMetaInfoModified and cleared in Update, so a price change only causes a single
	/// refresh on the next frame.
	/// </summary>
	private bool m_isNeedToUpdate = false;

    private ILinkHandler _linkHandler;
    private IExternalLinksService _externalLinksService;
    private IColorLibrary _colorLibrary;
    private IBuildModeCopyNPasteService _buildModeCopyNPasteService;

	[Inject]
    public void Init(
        IColorLibrary colorLibrary,
        IBuildModeCopyNPasteService buildModeCopyNPasteService)
    {
	    _colorLibrary = colorLibrary;
	    _buildModeCopyNPasteService = buildModeCopyNPasteService;
    }

	void initEventHandler(){
		EventDelegate.Add(btnPartsOutSubmodel.onClick, OnClickPartsOutSubmodel);
		if (labelPartNo != null) {
			// The part-number label is expected to carry a UIEventListener, because its onClick is
			// used here instead of a UIButton.
			labelPartNo.GetComponent<UIEventListener>().onClick += OnClickPartNum;
		}
		EventDelegate.Add(buttonSearchAlternatives.onClick, () =>
		{
			if(SearchBox.Current!=null){
				SearchBox.Current.SearchAlternatives();
            }			
        });
		EventDelegate.Add(buttonSearchCompatibles.onClick, () =>
		{
            // Builds a query such as =compatible("3001.dat") from the model name of the first
            // selected part, so it needs a non-empty selection and an active SearchBox.
            SearchBox.Current.Search("=compatible(\"" + (SelectionManager.Instance.SelectingList[0].Model.ModelName) + "\")");
		});


        EventDelegate.Add(btnMirroredCopy.onClick, () =>
		{
			_buildModeCopyNPasteService.MirroredPaste();
		});
	}
	
	void OnClickPartNum(GameObject obj){
		if (labelPartNo == null) {
			return;
		}

		// The label text is the part number written by changeInfo, which is the model file name
		// including ".dat".
		strBrickPartNo = labelPartNo.text;
        string url = null;
        string tempUrl;
        if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BLCalaogPartView, out tempUrl))
        {
            // Removes ".dat", so "3001.dat" becomes the URL suffix ?P=3001#T=A.
            url = tempUrl + "?P=" + strBrickPartNo.Replace(".dat", "") + "#T=A";
        }
        // When the label still matches the first selected part's name, the stock-check link
        // replaces the catalog link. If that key cannot be resolved, the catalog URL is kept.
        if (SelectionManager.Instance.SelectingList[0].PartName == strBrickPartNo)
        {
            string tempUrl2;
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNexStoreStockCheck, out tempUrl2))
            {
                url = tempUrl2 + "?q=" + strBrickPartNo.Replace(".dat", "") + "#T=A";
            }
        }
        // If neither link key resolves, url stays null and nothing opens.
        if (!string.IsNullOrEmpty(url))
        {
            _linkHandler.OpenLink(url);
        }
            
    }

	// Use this for initialization
	void Awake () {
		initEventHandler();
    }

	void Start(){
        // These are read from the project container in Start rather than injected, so they stay
        // null until Start runs.
        _linkHandler = ProjectContext.Instance.Container.Resolve<ILinkHandler>();
        _externalLinksService = ProjectContext.Instance.Container.Resolve<IExternalLinksService>();
	}

	public void changeInfo()
	{
		var part = SelectionManager.Instance.HeaderBrick;
		if (labelBrickInfo != null) {
			getInfo ();
			if (labelPartNo != null) labelPartNo.text = strBrickPartNo;
			if (labelBrickInfo != null) labelBrickInfo.text = strBricksInfo;
		}
	}

	void getInfo(){
		// With no part or several parts selected, both strings keep their previous values, and
		// changeInfo shows those again.
		if (SelectionManager.Instance.SelectingList.Count != 1) {
			return;
		}
		LDrawPart part = SelectionManager.Instance.SelectingList [0];
		strBrickPartNo = part.Model.ModelName;
		strBricksInfo = part.Model.Description ;
		Vector3 v = SelectionManager.Instance.GetBoundsOfSelectingBricks ().extents;

        if (!part.Model.IsBLItem)
        {
            // The format order {0},{2},{1} prints x, then z, then y, so the vertical axis comes
            // last. For example, extents (10.1, 12.1, 20.1) give 1, 1.2 and 2, printed as "1 x 2 x
            // 1.2".
            strBricksInfo += string.Format ("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",(v.x - 0.1f) / 10, (v.y - 0.1f) / 10, (v.z - 0.1f) / 10);
        }
		else
		{
			// Price data is keyed by the BL color id, so the part's LDraw color code is converted
			// first.
			int blId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
            BrickPriceInfo priceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(part.Model.ModelName, blId);
			// -1 stands for "no price", and the price text is only added when the value is 0 or
			// more.
			double price = -1;
            if (priceInfo != null)
                price = priceInfo.GetPriceWithConfig(IPriceGuidePreferences.Instance);
            CurrencyInfo currencyInfo = ICurrencyInfoService.Instance.DefaultCurrency;

            if (priceInfo != null)
			{
				if(price >= 0)
					strBricksInfo += "    Price: " + string.Format("{0:0.###}",price*currencyInfo.ExRate)+" "+currencyInfo.Code;
			}
			else
			{
                // "Updating..." only appears when color info exists for this model and color.
                // Either way, the handler below requests a refresh once price info arrives.
                if (IBrickMetaInfoService.Instance.GetColorInfo(part.Model.ModelName, blId) != null)
					strBricksInfo += "    Price: Updating...";
				EventDelegate.Add(part.Model.onPriceInfoModified, handleMetaInfoModified);
			}

            strBricksInfo += string.Format ("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",(v.x - 0.1f) / 10, (v.y - 0.1f) / 10, (v.z - 0.1f) / 10);
        }
    }

	private void handleMetaInfoModified()
	{
		m_isNeedToUpdate = true;
	}

	void OnClickPartsOutSubmodel()
	{
		LDrawPart part = SelectionManager.Instance.SelectingList [0];
		// The Shift key state is passed along with the part, so holding Shift changes how the
		// release is done.
		BelleMexWrapper.Instance.partsOutSubmodel(part, true, KeyboardShortCutManager.IsShift, true);
	}
	
	// Update is called once per frame
	void Update () {
		// The flag is cleared before changeInfo runs, so a price event raised during the refresh
		// schedules another one.
		if (m_isNeedToUpdate) {
			m_isNeedToUpdate = false;
			changeInfo ();
		}
	}
}
