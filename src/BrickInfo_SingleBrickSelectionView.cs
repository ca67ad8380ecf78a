/*
 * Shows the part number, name, price and stud size of a single selected part, and wires that
 * panel's buttons. changeInfo acts only when exactly one part is selected. getInfo builds the text
 * from the part's model and the selection bounds; for catalog items it adds a price from the
 * meta-info service, converted to the default currency. When no price record exists yet, it
 * subscribes to the model's price-modified event, which only sets a flag, and Update reruns
 * changeInfo on a later frame. Clicking the part number opens a catalog or search link for that
 * part and color.
 */
using System;
using Script;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using UnityEngine;

using Studio.Application.Preferences;
using Script.PriviNex.Analytics;
using Studio.UI.Handler;
using Script.Services;
using Script.Supports;

using Zenject;

public class BrickInfo_SingleBrickSelectionView : MonoBehaviour
{
    private string strBrickName = "";
    private string strBrickPartNo = "";
    private IColorLibrary _colorLibrary;
    private IBrickMetaInfoService _metaInfoManager;
    private IPriceGuidePreferences _priceGuidePreferences;
    private ICurrencyInfoService _currencyInfoService;
    private IStudioAnalyticsService _studioAnalyticsService;
    private ILinkHandler _linkHandler;
    private IExternalLinksService _externalLinksService;
    private IBuildModeCopyNPasteService _buildModeCopyNPasteService;

    public UIButton buttonMirroredCopy;
    public UIButton buttonReplace;

    public UIButton buttonSearchAlternatives;
    public UIButton buttonSearchCompatibles;

    public UIEventListener eventListenerPartNo;
    public UILabel labelBrickName;
    public UILabel labelBrickPartNo;
    private bool m_isNeedToUpdate;

    private void initEventHandler()
	{
		eventListenerPartNo.onClick += OnClickPartNum;
		// Compatible search wraps the first selected model name in quotes inside a compatible(...)
		// query expression.
		EventDelegate.Add(buttonSearchAlternatives.onClick, delegate
		{
			SearchBox.Current.SearchAlternatives();
        });
		EventDelegate.Add(buttonReplace.onClick, delegate
		{
			BuildingPalettePanel.Current.ShowReplaceMode();
		});
		EventDelegate.Add(buttonSearchCompatibles.onClick, delegate
		{
			SearchBox.Current.Search("=compatible(\"" + SelectionManager.Instance.SelectingList[0].Model.ModelName + "\")");
		});
		EventDelegate.Add(buttonMirroredCopy.onClick, delegate
		{
            _buildModeCopyNPasteService.MirroredPaste();
		});
	}

	private void Awake()
	{
		initEventHandler();
    }

    /// <summary>
    /// Injected by zenject
    /// </summary>
    [Inject]
    public void Init(
        IBrickMetaInfoService metaInfoManager,
        IColorLibrary colorLibrary,
        IPriceGuidePreferences priceGuidePreferences,
        ICurrencyInfoService currencyInfoService,
        IStudioAnalyticsService studioAnalyticsService,
        ILinkHandler linkhandler,
        IExternalLinksService externalLinksService,
        IBuildModeCopyNPasteService buildModeCopyNPasteService)
    {
        _metaInfoManager = metaInfoManager;
        _colorLibrary = colorLibrary;
        _priceGuidePreferences = priceGuidePreferences;
        _currencyInfoService = currencyInfoService;
        _studioAnalyticsService = studioAnalyticsService;
        _linkHandler = linkhandler;
        _externalLinksService = externalLinksService;
        _buildModeCopyNPasteService = buildModeCopyNPasteService;

    }

    public void changeInfo()
    {
        if (SelectionManager.Instance.SelectingList.Count != 1)
        {
            return;
        }
        if (strBrickPartNo != null)
        {
            // getInfo fills both strings, so it has to run before the labels are written.
            getInfo();
            labelBrickPartNo.text = strBrickPartNo;
            labelBrickName.text = strBrickName;
        }
    }

    /// <summary>
    /// Called from the model's price event; it only raises a flag so the refresh runs in Update
    /// rather than inside the event.
    /// </summary>
    void handleMetaInfoModified()
    {
        m_isNeedToUpdate = true;
    }

    void getInfo()
    {
        // Removing the price handler first means it remains attached only while the branch below
        // is still waiting for a price record.
        LDrawPart selectedPart = SelectionManager.Instance.SelectingList[0];

        //remove the event at first
        EventDelegate.Remove(selectedPart.Model.onPriceInfoModified, this.handleMetaInfoModified);
        
        strBrickPartNo = selectedPart.Model.ModelName;
        // A model without PartInfo shows its custom catalog number in place of the model name when
        // one is set.
        if (selectedPart.Model.PartInfo == null && !string.IsNullOrEmpty(selectedPart.Model.CustomBLItemNo))
        {
            strBrickPartNo = selectedPart.Model.CustomBLItemNo;
        }

        strBrickName = selectedPart.Model.Description;
        Vector3 extents = SelectionManager.Instance.GetBoundsOfSelectingBricks().extents;
        if (!selectedPart.Model.IsBLItem)
        {
            // Each bounds extent minus 0.1, divided by 10, with Z placed second and Y last;
            // extents (20.1, 12.1, 40.1) give "2 x 4 x 1.2". Non-catalog items stop here with no
            // price.
            strBrickName += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extents.x - 0.1f) / 10f, (extents.y - 0.1f) / 10f, (extents.z - 0.1f) / 10f);
            return;
        }

        int blColorId = _colorLibrary.GetBLColorIdFromLDrawId(selectedPart.ColorCode);
        var blBrickPriceInfo = _metaInfoManager.GetBLBrickPriceInfo(selectedPart.Model.ModelName, blColorId);
        // Stays 0 when there is no price record; a negative configured price suppresses the price
        // text below.
        double blPriceInSelected = 0;
        if (blBrickPriceInfo != null)
        {
            blPriceInSelected = blBrickPriceInfo.GetPriceWithConfig(_priceGuidePreferences);
        }

        var blUserCurrency = _currencyInfoService.DefaultCurrency;
        if (blBrickPriceInfo != null)
        {
            if (blPriceInSelected >= 0)
            {
                // The price is multiplied by the default currency's exchange rate, so 0.1 at rate
                // 1.5 shows 0.15 followed by the currency code.
                strBrickName += "    Price: " + string.Format("{0:0.###}", blPriceInSelected * blUserCurrency.ExRate) + " " + blUserCurrency.Code;
            }
        }
        else
        {
            // Without a price record, "Updating..." appears only if color info exists for this
            // part and color, but the handler is attached either way so the panel refreshes when
            // new price data arrives.
            if (_metaInfoManager.GetColorInfo(selectedPart.Model.ModelName, blColorId) != null)
            {
                strBrickName += "    Price: Updating...";
            }
            EventDelegate.Add(selectedPart.Model.onPriceInfoModified, this.handleMetaInfoModified);
        }
		strBrickName += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extents.x - 0.1f) / 10f, (extents.y - 0.1f) / 10f, (extents.z - 0.1f) / 10f);
    }

    void OnClickPartNum(GameObject obj)
    {
        LDrawPart selectedPart = SelectionManager.Instance.SelectingList[0];

        // The catalog link is built by default, but if the selected part's name equals the
        // displayed number and a search link exists, the search link replaces it; the color
        // parameter is added only when color info exists for this part and color.
        string strPartName = strBrickPartNo.Replace(".dat", "");
        int blColorId = _colorLibrary.GetBLColorIdFromLDrawId(selectedPart.ColorCode);
        string colorParam = _metaInfoManager.GetColorInfo(strBrickPartNo, blColorId) != null ? string.Format("&C={0}", blColorId) : "";
        
        string url = null;
        if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BL_CATALOG, out var blCatalogLink))
        {
            url = $"{blCatalogLink}?P={strPartName}{colorParam}";
        }
        if (selectedPart.PartName == strBrickPartNo && _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BL_SEARCH, out var blSearchLink))
        {
            url = $"{blSearchLink}?q={strPartName}{colorParam}";
        }

        // No link opens if neither link key is configured.
        if (!string.IsNullOrEmpty(url))
        {
            _linkHandler.OpenLink(url);
        }
    }
    void Update()
    {
        // Reruns changeInfo at most once per frame after a price event; changeInfo returns early
        // if the selection is no longer a single part.
        if (m_isNeedToUpdate)
        {
            m_isNeedToUpdate = false;
            changeInfo();
        }
    }
}
