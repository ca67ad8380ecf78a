/*
 * Renders one BucketItem as a tile in the replace palette and starts a replacement when the tile
 * is clicked. The tile shows a description or id label, a remaining-quantity badge, a
 * flexible-part marker, a price-based label color and, for group representatives, an
 * expand/collapse toggle. Assigning BucketItem drives almost all of the drawing. Start finds the
 * optional child sprites by name and wires the toggle. Zenject's Init supplies the services for
 * pricing, tooltips and replacement. The tooltip repeats the setter's price lookup but shows the
 * price converted into the default currency.
 */
using Script.PriviNex.Analytics;
using Script.Supports;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Presentation.Services;
using UnityEngine;
using Zenject;

public class BrickTexture_Replace : MonoBehaviour, IBrickTexture
{
    /// <summary>
    /// Static, so it is shared by every tile. It is only read when an item is assigned, so changing
    /// it does not relabel existing tiles until they get a new item.
    /// </summary>
    public static bool ShowPartId = false;
    public UISprite blinkSprite;
    private BucketItem bucketItem;
    /// <summary>
    /// These child sprites are looked up by name in Start and stay null when the child is missing.
    /// Every use null-checks them except m_CollapsingBGSprite, which is assumed to exist whenever
    /// m_CollapsingSprite does.
    /// </summary>
    private UISprite m_backgroundSprite;
    private UISprite m_CollapsingBGSprite;
    private UISprite m_CollapsingSprite;
    public UISprite m_flexibleIndicatorSprite;
    private UISprite m_labelBackgroundSprite;
    public UILabel m_labelDesc;
    public UILabel m_Label_Qty;

    /// <summary>
    /// The group colors are lighter than the default ones. The label variants reuse the same RGB
    /// values with 0.5 alpha, so the description backdrop is half transparent.
    /// </summary>
    private static readonly Color defaultBackgroundColor = new Color(33f / 255f, 35f / 255f, 40f / 255f);
    private static readonly Color defaultLabelBackgroundColor = new Color(33f / 255f, 35f / 255f, 40f / 255f, 0.5f);
    private static readonly Color groupBackgroundColor = new Color(46f / 255f, 49f / 255f, 56f / 255f);
    private static readonly Color groupLabelBackgroundColor = new Color(46f / 255f, 49f / 255f, 56f / 255f, 0.5f);
    public bool IsBlinking
    {
        set
        {
            blinkSprite.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Set to true at the end of each change of item. This class never clears it.
    /// </summary>
    public bool IsNeedReDraw { get; set; }
    public bool IsNeedResetPreviewAngle { get; set; }

    public BrickPalette CurrentPalette { get; set; }

    public BucketItem BucketItem
    {
        get
        {
            return bucketItem;
        }

        set
        {
            // This runs before the field is replaced, so it reflects the previous item. On a
            // change, it runs again once the new item is stored.
            UpdateCollapsingSprite();
            // Reassigning the same item only refreshes the quantity badge. The label text, label
            // color, flexible marker and IsNeedReDraw are left as they are.
            if (bucketItem == value)
            {
                UpdateQtyInfo();
                return;
            }
            bucketItem = value;
            UpdateCollapsingSprite();
            // A null item clears the text and the flexible marker. The quantity badge and label
            // color keep their last values, because UpdateQtyInfo also returns early on null.
            if (bucketItem == null)
            {
                m_labelDesc.text = "";
                m_flexibleIndicatorSprite.gameObject.SetActive(false);
                return;
            }
            if (ShowPartId)
            {
                // In the macOS editor the model file name is shown instead of the model name.
                if (Application.platform == RuntimePlatform.OSXEditor)
                {
                    m_labelDesc.text = bucketItem.ModelFileName;
                }
                else
                {
                    m_labelDesc.text = bucketItem.ModelName;
                }
            }
            else
            {
                m_labelDesc.text = bucketItem.Description;
            }
            // This one mapping lookup feeds both the flexible marker and the price lookup below.
            // When it returns null, the marker is hidden and the label turns grey.
            var mappingInfoFromLDraw = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            if (mappingInfoFromLDraw != null && mappingInfoFromLDraw.IsFlexible)
            {
                m_flexibleIndicatorSprite.gameObject.SetActive(true);
            }
            else
            {
                m_flexibleIndicatorSprite.gameObject.SetActive(false);
            }
            UpdateQtyInfo();

            if (!bucketItem.IsGroupRepresentative)
            {
                if (mappingInfoFromLDraw != null)
                {
                    // The price is looked up only when the hide-unavailable option is on or the
                    // color code is not 16. A code of 16 is priced under the configured
                    // PaletteColorCode instead. For example, ColorCode 16 with the option on and
                    // PaletteColorCode 4 queries the price for code 4, converted through
                    // _colorLibrary.
                    if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette ||
                        bucketItem.ColorCode != 16)
                    {
                        BrickPriceInfo brickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(
                            mappingInfoFromLDraw.BLItemNo,
                            _colorLibrary.GetBLColorIdFromLDrawId(
                                bucketItem.ColorCode == 16
                                    ? Preferences.Instance.BelleMexConfig.PaletteColorCode
                                    : bucketItem.ColorCode));
                        if (brickPriceInfo != null)
                        {
                            // The price comes adjusted by the price-guide preferences, and
                            // ColorUtils maps it to a label tint.
                            m_labelDesc.color =
                                ColorUtils.GetColorForPrice((float)brickPriceInfo.GetPriceWithConfig(_priceGuidePreferences));
                        }
                        else
                        {
                            // This same light grey (210/255 on each channel) is the fallback for
                            // every case without a price: no price info, color 16 with the option
                            // off, no mapping, and group representatives.
                            m_labelDesc.color = new Color(210 / 255f, 210 / 255f, 210 / 255f);
                        }
                    }
                    else
                    {
                        m_labelDesc.color = new Color(210 / 255f, 210 / 255f, 210 / 255f);
                    }
                }
                else
                {
                    m_labelDesc.color = new Color(210 / 255f, 210 / 255f, 210 / 255f);
                }
            }
            else
            {
                m_labelDesc.color = new Color(210 / 255f, 210 / 255f, 210 / 255f);
            }
            IsNeedReDraw = true;
        }
    }

    /// <summary>
    /// Re-evaluates the NGUI anchors after a size change. The "border" and "background" children
    /// must exist, because Find's result is used without a check.
    /// </summary>
    public void UpdateSize()
    {
        transform.Find("border").GetComponent<UIWidget>().UpdateAnchors();
        transform.Find("background").GetComponent<UIWidget>().UpdateAnchors();
        if (m_labelDesc != null)
            m_labelDesc.UpdateAnchors();
        if (m_CollapsingSprite != null)
            m_CollapsingSprite.UpdateAnchors();
        if (m_CollapsingBGSprite != null)
            m_CollapsingBGSprite.UpdateAnchors();
    }

    /// <summary>
    /// Matches the toggle icon and the background tints to the current item. With no item, the
    /// toggle is hidden and the default colors are restored. With an item, nothing changes unless a
    /// CollapsingSprite child exists, so tiles without one keep whatever background colors they
    /// already had.
    /// </summary>
    private void UpdateCollapsingSprite()
    {
        if (bucketItem == null)
        {
            if (m_CollapsingSprite != null)
            {
                m_CollapsingSprite.gameObject.SetActive(false);
                m_CollapsingBGSprite.gameObject.SetActive(false);
            }

            if (m_backgroundSprite != null)
            {
                m_backgroundSprite.color = defaultBackgroundColor;
            }

            if (m_labelBackgroundSprite != null)
            {
                m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
            }
        }
        else
        {
            if (m_CollapsingSprite != null)
            {
                if (bucketItem.IsGroupRepresentative)
                {
                    // An expanded group shows the minus icon with its backdrop. A collapsed group
                    // shows the plus icon without it.
                    if (bucketItem.IsExpanding)
                    {
                        m_CollapsingSprite.spriteName = "collapse-minus-14px";
                        m_CollapsingBGSprite.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_CollapsingSprite.spriteName = "expand-plus-14px";
                        m_CollapsingBGSprite.gameObject.SetActive(false);
                    }

                    m_CollapsingSprite.gameObject.SetActive(true);

                    if (m_backgroundSprite != null)
                    {
                        m_backgroundSprite.color = groupBackgroundColor;
                    }

                    if (m_labelBackgroundSprite != null)
                    {
                        m_labelBackgroundSprite.color = groupLabelBackgroundColor;
                    }
                }
                else
                {
                    m_CollapsingSprite.gameObject.SetActive(false);
                    m_CollapsingBGSprite.gameObject.SetActive(false);
                    if (m_backgroundSprite != null)
                    {
                        m_backgroundSprite.color = defaultBackgroundColor;
                    }

                    if (m_labelBackgroundSprite != null)
                    {
                        m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the show call is handled, so hiding the tooltip is left to the service. Group
    /// representatives, unmapped parts and parts without a usable price get just "model name:
    /// description".
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            if (bucketItem != null)
            {
                var mappingInfoFromLDraw = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
                if (!bucketItem.IsGroupRepresentative && mappingInfoFromLDraw != null)
                {
                    if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette ||
                        bucketItem.ColorCode != 16)
                    {
                        BrickPriceInfo brickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(
                            mappingInfoFromLDraw.BLItemNo,
                            _colorLibrary.GetBLColorIdFromLDrawId(
                                bucketItem.ColorCode == 16
                                    ? Preferences.Instance.BelleMexConfig.PaletteColorCode
                                    : bucketItem.ColorCode));
                        // A missing price info becomes -1, and any negative value suppresses the
                        // price. Example: price 2.5 with ExRate 1.1 gives 2.75, which is formatted
                        // as "Price: 2.75 " followed by the currency code.
                        double price = brickPriceInfo != null
                            ? brickPriceInfo.GetPriceWithConfig(_priceGuidePreferences)
                            : -1d;
                        if (brickPriceInfo != null && price >= 0d)
                        {
                            CurrencyInfo currency = ICurrencyInfoService.Instance.DefaultCurrency;

                            _tooltipService.ShowTooltip(
                                bucketItem.ModelName + ": " + bucketItem.Description + ", " +
                                string.Format("Price: {0:0.###} ", price * currency.ExRate) + currency.Code);
                        }
                        else
                        {
                            _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
                        }
                    }
                    else
                    {
                        _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
                    }
                }
                else
                {
                    _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
                }
            }
        }
    }

    /// <summary>
    /// Requires an assigned item, since its ModelFileName is read without a null check.
    /// </summary>
    private void OnClick()
    {
        _replaceManager.DoReplace(bucketItem.ModelFileName);
    }

    private void Start()
    {
        // Falls back to the ReplaceManager singleton when injection has not supplied one.
        if (_replaceManager == null)
        {
            _replaceManager = ReplaceManager.Instance;
        }

        var tr = transform.Find("CollapsingSprite");
        if (tr != null)
        {
            m_CollapsingSprite = tr.GetComponent<UISprite>();
            // The toggle flips the item's expanded flag and redraws the icon. With no item, it
            // only redraws.
            m_CollapsingSprite.GetComponent<UIEventListener>().onClick += (obj) =>
            {
                if (BucketItem != null)
                {
                    BucketItem.IsExpanding = !BucketItem.IsExpanding;
                }

                UpdateCollapsingSprite();
            };
        }

        tr = transform.Find("CollapsingBackground");
        if (tr != null)
        {
            m_CollapsingBGSprite = tr.GetComponent<UISprite>();
        }

        tr = transform.Find("background");
        if (tr != null)
        {
            m_backgroundSprite = tr.GetComponent<UISprite>();
        }

        // The "Desc" child must exist. Only its "Sprite" child is optional.
        tr = transform.Find("Desc").Find("Sprite");
        if (tr != null)
        {
            m_labelBackgroundSprite = tr.GetComponent<UISprite>();
        }

        // Runs once here because BucketItem may have been assigned before Start, while the sprites
        // were still null and so were skipped.
        UpdateCollapsingSprite();
    }

    /// <summary>
    /// The badge shows qty minus usedQty whenever it is nonzero, including negative values. For
    /// example, 5 and 2 show "3x", 4 and 4 hide the badge, and 2 and 3 show "-1x".
    /// </summary>
    public void UpdateQtyInfo()
    {
        if (bucketItem == null)
        {
            return;
        }
        if (bucketItem.qty - bucketItem.usedQty != 0)
        {
            m_Label_Qty.text = (bucketItem.qty - bucketItem.usedQty).ToString() + "x";
            m_Label_Qty.gameObject.SetActive(true);
        }
        else
        {
            m_Label_Qty.gameObject.SetActive(false);
        }
    }
    
    private IStudioAnalyticsService _studioAnalyticsService;
    private ReplaceManager _replaceManager;
    private ITooltipService _tooltipService;
    private IColorLibrary _colorLibrary;
    private IPriceGuidePreferences _priceGuidePreferences;
    
    /// <summary>
    /// Called by Zenject with the container's bindings. Assigning _replaceManager here is what lets
    /// Start skip its singleton fallback.
    /// </summary>
    [Inject]
    public void Init(
        IStudioAnalyticsService studioAnalyticsService,
        ReplaceManager replaceManager,
        ITooltipService tooltipService,
        IColorLibrary colorLibrary, IPriceGuidePreferences priceGuidePreferences)
    {
        _studioAnalyticsService = studioAnalyticsService;
        _replaceManager = replaceManager;
        _tooltipService = tooltipService;
        _colorLibrary = colorLibrary;
        _priceGuidePreferences = priceGuidePreferences;
    }
}
