/*
 * Shows a model's parts list with totals for parts, lots and price. updateContents(model) flattens
 * the model into a part-to-quantity dictionary through the part-out service, fills the labels and
 * table, and raises a flag. Update then recomputes the totals each frame while the flag is set,
 * and clears it once no priced part lacks metadata. Parts whose data is missing register a handler
 * that raises the flag again when that data changes. The wanted-list button converts the
 * dictionary into a wanted list and uploads it through an interactive dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Studio.UI.Handler;
using Studio.Application.Services.Backend;
using Studio.Presentation.Services;
using Script.Services.WantedLists;
using Studio.Application.Services;
using Zenject;
using Studio.Application.Preferences;
using Studio.Application.Utility;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

public class ModelInfo_PartsList : MonoBehaviour
{
    IWantedListConverter _wantedListConverter;
    IWantedListUploadDialogService _wantedListDialogService;
    IColorLibrary _colorLibrary;
    ILinkHandler _linkHandler;
    IExternalLinksService _externalLinksService;
    IPartOutService _partOutService;
    IPriceGuidePreferences _priceGuidePreferences;

    public UIButton buttonAddToWantedList;
    public UIButton buttonClose;
    LDrawModel currentModel;
    Dictionary<LDrawPart, int> dictForPartQty;
    public UIEventListener eventListenerTotal;

    public UILabel labelTotalBricks;

    public UILabel labelTotalLots;

    public UILabel labelTotalPrice;
    bool m_isNeedUpdateContents;
    public VoidDelegate onClickAddToWantedList;
    public VoidDelegate onClickClose;
    public ModelInfo_PartsList_Table partsListTable;

    /// <summary>
    /// Zenject method injection; each service is kept for the pricing, wanted-list and link
    /// handlers below.
    /// </summary>
    [Inject]
    public void Init(
        IWantedListUploadDialogService wantedListDialogService,
        IWantedListConverter wantedListConverter,
        IColorLibrary colorLibrary,
        ILinkHandler linkhandler,
        IExternalLinksService externalLinksService,
        IPartOutService partOutService,
        IPriceGuidePreferences priceGuidePreferences)

    {
        _wantedListDialogService = wantedListDialogService;
        _wantedListConverter = wantedListConverter;
        _colorLibrary = colorLibrary;
        _linkHandler = linkhandler;
        _externalLinksService = externalLinksService;
        _partOutService = partOutService;
        _priceGuidePreferences = priceGuidePreferences;
    }

    public void updateContents(LDrawModel model)
    {
        // Reference comparison: choosing the same model again does nothing, and any pending
        // refresh flag is left as it is.
        if (currentModel == model)
        {
            return;
        }
        currentModel = model;
        prepareContents();
        // The labels are already filled; the flag makes Update recompute next frame to pick up
        // price data that arrived in the meantime.
        m_isNeedUpdateContents = true;
    }

    void prepareContents()
    {
        if (currentModel == null)
        {
            return;
        }

        int qty = 0;
        int lots = 0;
        double price = 0.0;

        // dictForPartQty is replaced here and reused by the per-frame recompute and the
        // wanted-list button; only the dictionary output is kept.
        _partOutService.FlattenToListAndDictionary(currentModel, out _, out dictForPartQty);

        foreach ( LDrawPart part in dictForPartQty.Keys )
        {
            // Only parts whose model is IsBLItem add to the price; other parts count toward
            // quantity and lots only.
            if (part.Model.IsBLItem)
            {
                int BLID = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                BrickPriceInfo brickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(part.Model.ModelName, BLID);
                if( brickPriceInfo != null)
                {
                    double priceWithConfig = brickPriceInfo.GetPriceWithConfig(_priceGuidePreferences);
					if (priceWithConfig >= 0)
					{
						// A part's configured price is multiplied by its quantity, e.g. 0.10 with
						// quantity 12 adds 1.2. A negative configured price adds nothing.
						price += priceWithConfig * dictForPartQty[part];
					}
				} 
                else
                {
                    // Without price info, the handler subscribes to the model's metadata event.
                    // The price becomes -1 so the label reads Updating..., and the remaining parts
                    // are not priced.
                    EventDelegate.Add(part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                    price = -1.0;
                    break;
                }
            }
        }
        foreach ( int quantity in dictForPartQty.Values )
        {
            qty += quantity;
        }
        // Lots is the number of distinct dictionary keys, while qty sums their quantities.
        lots = dictForPartQty.Count;
        updateBricksInfo(qty, lots, price);

        partsListTable.updateTable(currentModel, dictForPartQty);
    }
    
    /// <summary>
    /// Recomputes over the existing dictionary without flattening again. It returns false while a
    /// priced part lacks metadata, so Update keeps retrying. It returns true otherwise, including
    /// when no model is set.
    /// </summary>
    bool updateContents()
    {
        if (currentModel == null)
        {
            return true;
        }

        int qty = 0;
        int lots = 0;
        double price = 0.0;

        foreach (LDrawPart part in dictForPartQty.Keys)
        {
            if (part.Model.IsBLItem)
            {
                int BLID = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                // Missing metadata stops the sum with -1. A part that has metadata but no price
                // info only subscribes for updates and is left out, so the total can be a partial
                // sum.
                if (IBrickMetaInfoService.Instance.GetMetaInfo(part.Model.ModelName) == null)
                {
                    EventDelegate.Add(part.Model.onPriceInfoModified, OnHandleMetaInfoModified);
                    price = -1.0;
                    break;
                }

                BrickPriceInfo brickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(part.Model.ModelName, BLID);
                if (brickPriceInfo != null)
                {
                    double priceWithConfig = brickPriceInfo.GetPriceWithConfig(_priceGuidePreferences);
					if (priceWithConfig >= 0)
					{
						price += priceWithConfig * dictForPartQty[part];
					}
				}
				else
                {
                    EventDelegate.Add(part.Model.onPriceInfoModified, OnHandleMetaInfoModified);
				}
            }
        }
        foreach (int quantity in dictForPartQty.Values)
        {
            qty += quantity;
        }
        lots = dictForPartQty.Count;
        updateBricksInfo(qty, lots, price);

        partsListTable.updateTable(currentModel, dictForPartQty);

        // A negative price is the only case that keeps the refresh flag raised.
        if (price < 0)
        {
            return false;
        }
        return true;
    }

    void OnHandleMetaInfoModified()
    {
        m_isNeedUpdateContents = true;
    }
    
    void updateBricksInfo(int bricks, int lots, double price)
    {
        labelTotalBricks.text = "Total Parts: " + bricks;
        labelTotalLots.text = "Total Lots: " + lots;

        // A negative price marks the total as not yet known.
        if (price < 0)
        {
            labelTotalPrice.text = "Total Price: Updating...";
        }
        else
        {
            CurrencyInfo currency = ICurrencyInfoService.Instance.DefaultCurrency;
            // The price is converted for display only, e.g. 12.5 with ExRate 0.9 shows 11.250 (f3
            // gives three decimals) followed by the currency code.
            labelTotalPrice.text = "Total Price: " + string.Format("{0:f3}", price * currency.ExRate) + " " + currency.Code;
        }
    }

    void OnClickClose()
    {
        if (onClickClose != null)
        {
            onClickClose();
        }
    }

    void OnClickAddToWantedList()
    {
        // The external callback runs first, even when there turn out to be no items to add.
        if (onClickAddToWantedList != null)
        {
            onClickAddToWantedList();
        }

        // currentModel must be non-null here, since ModelName is read without a check.
        string modelName = currentModel.ModelName;
        if (string.IsNullOrEmpty(modelName))
        {
			modelName = "Untitled Model";
		}

		if (dictForPartQty.Count == 0)
		{
			OkayWindow.Instantiate("There is no item to add.", "Notification");
			return;
		}
		// Forget starts the upload without awaiting it, so the click handler returns at once.
		AddToWantedListAsync(modelName, dictForPartQty).Forget();
    }

    private async UniTask AddToWantedListAsync(string modelName, Dictionary<LDrawPart, int> partQtyDict)
    {
        WantedList wantedList = _wantedListConverter.ConvertToWantedList(partQtyDict, modelName);
        await _wantedListDialogService.UploadInteractivelyAsync(wantedList, AddToWantedListMode.AllParts);
    }

    void initEventHandler()
    {
        EventDelegate.Add(buttonClose.onClick, OnClickClose);
        EventDelegate.Add(buttonAddToWantedList.onClick, OnClickAddToWantedList);
        // Clicking the total opens an external link when the service returns one for this key;
        // otherwise nothing happens.
        eventListenerTotal.onClick += delegate (GameObject obj)
        {
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.ModelInfo_AddToWantedListWithModelNameAndPartAndColor, out string url))
            {
                _linkHandler.OpenLink(url);
            }
        };
    }

    // Update is called once per frame
    void Update()
    {
        // The flag stays raised until a recompute succeeds, so a pending price is retried every
        // frame.
        if (m_isNeedUpdateContents)
        {
            m_isNeedUpdateContents = !updateContents();
        }
    }

    void Start()
    {
        initEventHandler();
    }

    public delegate void VoidDelegate();
}
