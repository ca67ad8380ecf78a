/*
 * A Unity cell for one item of the recent palette. It shows a pin toggle that appears on hover, a
 * tooltip with the part's price, and a popup menu that copies this item, or every pinned recent
 * item, into a custom palette, with the option of creating a new palette first. Zenject supplies
 * the services through Init, and Start wires the pin button and the popup menu. Setting BucketItem
 * flags a redraw and refreshes the pin button. Whether the pin button is visible depends on both
 * the hover state and the item's IsPin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Services;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;
using Zenject;

public class BrickTexture_Recent : MonoBehaviour
{
    public static bool ShowPartId;

    private IBrickMetaInfoService _brickMetaInfoManager;
    private IColorLibrary _colorLibrary;
    private IBuildingPaletteService _buildingPaletteService;
    private PaletteDataBase _paletteDataBase;
    private IPriceGuidePreferences _priceGuidePreferences;
    private ICurrencyInfoService _currencyInfoService;
    private IPartInfoService _partInfoService;
    /// <summary>
    /// Popup menu whose two-level selections are handled by OnSelectMenuItemWithHistory.
    /// </summary>
    [SerializeField] private SBPopupListRoot _popUpListRoot;
    private Preferences _preferences;
    private ITooltipService _tooltipService;

    private BucketItem bucketItem;

    /// <summary>
    /// Remembered so that UpdatePinState does not hide the pin button while the pointer is over the
    /// cell.
    /// </summary>
    private bool isHover;

    private UISprite m_backgroundSprite;

    public SBButton m_PinButton;

    /// <summary>
    /// Set on every BucketItem assignment; nothing in this class clears it.
    /// </summary>
    public bool IsNeedReDraw { get; set; }

    public BucketItem BucketItem
    {
        get => bucketItem;
        // Any assignment, including the same item or null, flags a redraw and re-syncs the pin
        // button.
        set
        {
            bucketItem = value;
            IsNeedReDraw = true;
            UpdatePinState();
        }
    }

    /// <summary>
    /// A price is shown only when the item is not a group representative, has an LDraw mapping, and
    /// either the hide-unavailable-colour preference is on or the item carries its own colour.
    /// Every other case gets the plain "name: description" text. Example: a price of 1.25 with
    /// ExRate 1.1 shows "Price: 1.375" followed by the currency code.
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow && bucketItem != null)
        {
            PartInfo firstMappingInfoFromLDraw
                = _partInfoService.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            if (!bucketItem.IsGroupRepresentative && firstMappingInfoFromLDraw != null)
            {
                if (_preferences.BelleMexConfig.IsHideUnavailableColorInBuildingPalette ||
                    !bucketItem.IsUsingCurrentColor)
                {
                    // Items using the current colour are priced with the palette colour code from
                    // preferences, otherwise with their own code; either one is converted from an
                    // LDraw id to a BL colour id.
                    BrickPriceInfo brickPriceInfo = _brickMetaInfoManager.GetBLBrickPriceInfo(
                        firstMappingInfoFromLDraw.BLItemNo,
                        _colorLibrary.GetBLColorIdFromLDrawId(
                            bucketItem.IsUsingCurrentColor
                                ? _preferences.BelleMexConfig.PaletteColorCode
                                : bucketItem.ColorCode));
                    if (brickPriceInfo != null)
                    {
                        double price = brickPriceInfo?.GetPriceWithConfig(_priceGuidePreferences) ?? -1.0;
                        // A negative price falls through to the plain tooltip below.
                        if (price >= 0.0)
                        {
                            CurrencyInfo defaultCurrency = _currencyInfoService.DefaultCurrency;
                            _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description + ", " +
                                                        $"Price: {price * defaultCurrency.ExRate:0.###}" + " " +
                                                        defaultCurrency.Code);
                            return;
                        }
                    }

                    // Reached when there is no price info or the price is negative.
                    _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
                    return;
                }
            }

            _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
        }
    }

    /// <summary>
    /// A null item hides the button. A pinned item always shows it. An unpinned item hides it only
    /// when the cell is not hovered. The toggle's checked state mirrors IsPin.
    /// </summary>
    private void UpdatePinState()
    {
        if (bucketItem == null)
        {
            m_PinButton.gameObject.SetActive(false);
            return;
        }

        if (bucketItem.IsPin)
        {
            m_PinButton.gameObject.SetActive(true);
        }
        else if (!isHover)
        {
            m_PinButton.gameObject.SetActive(false);
        }

        m_PinButton.IsChecked = bucketItem.IsPin;
    }

    /// <summary>
    /// Publishes the recent palette and this item through static fields on PopUpForBrickTexture.
    /// </summary>
    private void OnClick()
    {
        PopUpForBrickTexture.CurrentPalette = _paletteDataBase.Recent;
        PopUpForBrickTexture.CurrentItem = bucketItem;
    }

    /// <summary>
    /// Also fed by the pin button's own hover events. Entering shows the button when an item is
    /// set.
    /// </summary>
    private void OnHover(bool isOver)
    {
        isHover = isOver;
        if (isOver)
        {
            if (bucketItem != null)
            {
                m_PinButton.gameObject.SetActive(true);
            }

            return;
        }

        // On exit, the button stays visible if the item is pinned, or if the current touch is over
        // this cell or the pin button; otherwise it is hidden.
        if ((bucketItem == null || UICamera.currentTouch == null ||
             (UICamera.currentTouch.current != this && UICamera.currentTouch.current != m_PinButton.gameObject)) &&
            (bucketItem == null || !bucketItem.IsPin))
        {
            m_PinButton.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        // Toggling the pin writes IsPin on the item and then tells the Recent palette to update
        // its pin info.
        EventDelegate.Add(m_PinButton.onClick, delegate
        {
            bucketItem.IsPin = !bucketItem.IsPin;
            _paletteDataBase.Recent.UpdatePinInfo(bucketItem);
        });
        // Hover on the pin button is forwarded here, so moving from the cell onto the button goes
        // through the same visibility logic.
        m_PinButton.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
        {
            OnHover(isOver);
        };
        _popUpListRoot.onSelectMenuItemWithHistory +=
            new SBPopupListRoot.SBMenuItemListDelegate(OnSelectMenuItemWithHistory);
    }

    /// <summary>
    /// Only two-entry histories are handled: the last entry is the top-level command and the first
    /// is the chosen palette. Example: ["New Palette...", "Add to palette"] creates a palette and
    /// then adds this item to it.
    /// </summary>
    private void OnSelectMenuItemWithHistory(List<SBMenuItem> itemHistory)
    {
        if (itemHistory.Count != 2)
        {
            return;
        }

        SBMenuItem sBMenuItem = itemHistory.Last();
        SBMenuItem itemShouldHandle = itemHistory.First();
        string originalText = sBMenuItem.OriginalText;
        string originalText2 = itemShouldHandle.OriginalText;
        // Commands other than the two add commands are ignored.
        if (!(originalText =="Add to palette"))
        {
            if (!(originalText =="Add all pinned to palette"))
            {
                return;
            }
        }
        else
        {
            if (originalText2 =="New Palette...")
            {
                HandleCreateNewCustomPalette(HandleAddToPalette);
            }
            else
            {
                HandleAddToPalette(itemShouldHandle.OriginalText);
            }

            return;
        }
        if (originalText2 =="New Palette...")
        {
            HandleCreateNewCustomPalette(HandleAddAllPinnedToPalette);
        }
        else
        {
            HandleAddAllPinnedToPalette(itemShouldHandle.OriginalText);
        }
    }

    /// <summary>
    /// Finds the first unused default name by counting up from "Custom Palette 1"; if names 1 and 2
    /// are taken, the loop stops at "Custom Palette 3". Then it opens the create window with that
    /// name and validates typed names against the palette database.
    /// </summary>
    private void HandleCreateNewCustomPalette(NewCustomPaletteCreatedCallback callback)
    {
        string name = "Custom Palette 1";
        int paletteNumber;
        for (paletteNumber = 2; !_paletteDataBase.IsNewPaletteName(name); paletteNumber++)
        {
            name = "Custom Palette " + paletteNumber;
        }

        CreateNewPaletteWindow createNewPaletteWindow =
            CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", name);
        createNewPaletteWindow.textChecker = _paletteDataBase.IsNewPaletteName;
        createNewPaletteWindow.onSubmit = (CreateNewPaletteWindow.StringPaletteTypeTDelegate)(object)Delegate.Combine(
            createNewPaletteWindow.onSubmit,
            new CreateNewPaletteWindow.StringPaletteTypeTDelegate(
                delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type)
                {
                    // The palette is created on submit. A submodel palette is marked as holding no
                    // coloured bricks, and listeners are notified of that change.
                    BrickPalette brickPalette = _paletteDataBase.CreateNewPalette(newName);
                    if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                    {
                        brickPalette.IsASubmodelPalette = true;
                        brickPalette.IsHavingColoredBricks = false;
                        _paletteDataBase.NotifyPaletteDataBaseChanged();
                    }

                    // The callback gets the final name, which may differ from the suggested one,
                    // so the add handlers look the palette up by that name.
                    callback(newName);
                }));
    }

    private void HandleAddToPalette(string paletteName)
    {
        // An unknown palette name is ignored.
        BrickPalette palette = _paletteDataBase.GetPalette(paletteName);
        if (palette != null)
        {
            AddItemToCustomPalette(palette, bucketItem);
        }
    }

    /// <summary>
    /// Adds a copy built with BucketItem's copy constructor. An item that uses the current colour
    /// gets the building palette's LDraw colour at the time it is added.
    /// </summary>
    private void AddItemToCustomPalette(BrickPalette palette, BucketItem item)
    {
        BucketItem bucketItem = new BucketItem(item);
        if (bucketItem.IsUsingCurrentColor)
        {
            bucketItem.ColorCode = _buildingPaletteService.BuildingPaletteColor.Value.LDrawColorCode;
        }

        palette.AddItem(bucketItem);
    }

    private void HandleAddAllPinnedToPalette(string paletteName)
    {
        BrickPalette palette = _paletteDataBase.GetPalette(paletteName);
        if (palette != null)
        {
            // Reads the pinned items from the Recent palette of the static
            // PaletteDataBase.Instance; each is copied as in AddItemToCustomPalette.
            foreach (BucketItem item in PaletteDataBase.Instance.Recent.AllBucketItemList.Where((BucketItem x) => x.IsPin))
            {
                AddItemToCustomPalette(palette, item);
            }
        }
    }

    /// <summary>
    /// Zenject injection point. Start, OnTooltip and the menu handlers all use these fields.
    /// </summary>
    [Inject]
    public void Init(
        PaletteDataBase paletteDataBase,
        IBrickMetaInfoService brickMetaInfoManager,
        IColorLibrary colorLibrary,
        IBuildingPaletteService buildingPaletteService,
        Preferences preferences,
        IPriceGuidePreferences priceGuidePreferences,
        ICurrencyInfoService currencyInfoService,
        IPartInfoService partInfoService,
        ITooltipService tooltipService)
    {
        _paletteDataBase = paletteDataBase;
        _brickMetaInfoManager = brickMetaInfoManager;
        _colorLibrary = colorLibrary;
        _buildingPaletteService = buildingPaletteService;
        _preferences = preferences;
        _priceGuidePreferences = priceGuidePreferences;
        _currencyInfoService = currencyInfoService;
        _partInfoService = partInfoService;
        _tooltipService = tooltipService;
    }

    /// <summary>
    /// Signature of the follow-up called with the new palette's name.
    /// </summary>
    private delegate void NewCustomPaletteCreatedCallback(string paletteName);
}
