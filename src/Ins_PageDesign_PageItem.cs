/*
 * Renders one page of the instruction page designer from an Ins_PageDesign_PageItemMeta:
 * background color, border and image, a grid of slot widgets bounded by draggable resize bars,
 * free content items (text, image, arrow, size guide), lock buttons and stacked-card sprites.
 * Setting ItemMeta subscribes to the meta's change events, whose handlers only raise dirty flags.
 * Update then redraws the flagged parts once Start has run and the meta is valid, and a full
 * redraw rebuilds slots and resize bars before the rest. Slot and bar positions are stored in the
 * meta as fractions of the canvas, which is the page minus its margins. While DraggingComponents
 * is set, each frame moves the dragged widget with the mouse, snaps its edges and centre to nearby
 * slot rectangles and shows guide lines.
 */
using System;
using System.Collections.Generic;
using PriviNex.Studio.Common;
using InstructionMaker.PageDesign;
using Script.InstructionMaker.PageDesign;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

/// <summary>
/// Dependencies arrive through Zenject method injection in Init, and the prefab and widget
/// references are set in the Inspector. FormerlySerializedAs keeps values that were saved under the
/// older m_ field names.
/// </summary>
public class Ins_PageDesign_PageItem : MonoBehaviour
{
    /// <summary>
    /// Each prefab here is the template handed to its matching factory in
    /// CreateGameObjectForContentItemMeta; the factory builds the copy from it.
    /// </summary>
    [SerializeField, Tooltip("Prefab for Text Item on Instruction Page Design")]
    private GameObject _textItemPrefab;

    [SerializeField, Tooltip("Prefab for Image Item on Instruction Page Design")]
    private GameObject _imageItemPrefab;

    [SerializeField, Tooltip("Prefab for Arrow Item on Instruction Page Design")]
    private GameObject _arrowItemPrefab;

    [SerializeField, Tooltip("Prefab for Size Guide Item on Instruction Page Design")]
    private GameObject _sizeGuideItemPrefab;

    /// <summary>
    /// Injected factories that build slot and content item objects from the serialized prefabs.
    /// </summary>
    private Ins_PageDesign_TextItem_Factory _textItemPrefabFactory;
    private Ins_PageDesign_ImageItem_Factory _imageItemPrefabFactory;
    private Ins_PageDesign_ArrowItem_Factory _arrowItemPrefabFactory;
    private Ins_PageDesign_SlotItem_Factory _slotItemPrefabFactory;
    private Ins_PageDesign_SizeGuideItem_Factory _sizeGuideItemPrefabFactory;

    private BelleMexWrapper _belleMexWrapper;

    /// <summary>
    /// Zenject calls this with the bound factories and wrapper, which are only stored here. They
    /// must be in place before slots are generated, content items are created or a resize bar drag
    /// ends.
    /// </summary>
    [Inject]
    public void Init(
        Ins_PageDesign_SlotItem_Factory slotItemPrefabFactory,
        Ins_PageDesign_TextItem_Factory textItemPrefabFactory,
        Ins_PageDesign_ImageItem_Factory imageItemPrefabFactory,
        Ins_PageDesign_ArrowItem_Factory arrowItemPrefabFactory,
        Ins_PageDesign_SizeGuideItem_Factory sizeGuideItemPrefabFactory,
        BelleMexWrapper belleMexWrapper
    )
    {
        _slotItemPrefabFactory = slotItemPrefabFactory;
        _textItemPrefabFactory = textItemPrefabFactory;
        _imageItemPrefabFactory = imageItemPrefabFactory;
        _arrowItemPrefabFactory = arrowItemPrefabFactory;
        _sizeGuideItemPrefabFactory = sizeGuideItemPrefabFactory;
        _belleMexWrapper = belleMexWrapper;
    }

    /// <summary>
    /// Template for every slot widget that GenerateSlots creates through _slotItemPrefabFactory.
    /// </summary>
    [SerializeField, Tooltip("Prefab for Slot Item on Instruction Page Design")]
    private GameObject _slotItemPrefab;

    [SerializeField] private UISprite _stackedEffect1;
    [SerializeField] private UISprite _stackedEffect2;

    /// <summary>
    /// Filled in Start by GetComponents with whichever of the two effect sprites are assigned.
    /// UpdatePageStackedEffects indexes entries 0 and 1, so both sprites must be assigned before it
    /// runs.
    /// </summary>
    private readonly List<UISprite> _pageStackedEffects = new List<UISprite>();

    /// <summary>
    /// Root widget of the page; AdjustPageSize sizes it to the full page and Resize scales its
    /// transform.
    /// </summary>
    [SerializeField] private UIWidget _uiWidget;

    /// <summary>
    /// Optional; when present AdjustPageSize sizes it to the full page.
    /// </summary>
    [SerializeField] private BoxCollider _collider;

    [FormerlySerializedAs("ResizeBarPrefab")] [SerializeField]
    private GameObject _resizeBarPrefab;

    [FormerlySerializedAs("m_page")] [SerializeField]
    private UISprite _page;
    [FormerlySerializedAs("m_backgroundTexture")] [SerializeField]
    private UITexture _backgroundTexture;
    [SerializeField]
    private  SBRoundedRect _roundedRect_Border;

    /// <summary>
    /// Current page model. It is replaced only through ItemMeta, so the event subscriptions always
    /// follow it.
    /// </summary>
    private Ins_PageDesign_PageItemMeta _meta;

    /// <summary>
    /// Parent of the slot widgets and the coordinate space for slots, snap rectangles and dragging.
    /// Its bottom-left corner is the canvas origin.
    /// </summary>
    [FormerlySerializedAs("m_slotContainer")] [SerializeField]
    private UIWidget _slotContainer;

    /// <summary>
    /// Parent of the content item objects created by CreateGameObjectForContentItemMeta.
    /// </summary>
    [SerializeField]
    private Transform _contentItemsContainer;

    /// <summary>
    /// Parent of the resize bar objects; it is given the same canvas rectangle as _slotContainer,
    /// so bar and slot coordinates line up.
    /// </summary>
    [FormerlySerializedAs("m_resizeBarContainer")] [SerializeField]
    private UIWidget _resizeBarContainer;

    /// <summary>
    /// Integer multiplier applied to border thickness and radius, slot spacing, separator width,
    /// bar gap and tile scale. It starts at 1 and changes only in SetComponentScale.
    /// </summary>
    private int _componentScale = 1;

    [FormerlySerializedAs("m_pageNumber")] [SerializeField]
    private UILabel _pageNumber;
    [FormerlySerializedAs("m_locked")] [SerializeField]
    private SBButton _locked;
    [FormerlySerializedAs("m_unlocked")] [SerializeField]
    private SBButton _unlocked;

    /// <summary>
    /// Set at the end of Start. Update and UpdateAll do nothing until then, so a meta assigned
    /// earlier is drawn on the first Update after Start.
    /// </summary>
    private bool _isStarted = false;

    /// <summary>
    /// Full page size in pixels, set by AdjustPageSize.
    /// </summary>
    private Vector2 _pageSize;
    /// <summary>
    /// Margins packed as x top, y bottom, z left, w right, as AdjustPageSize and the canvas
    /// properties read them.
    /// </summary>
    private Vector4 _pageMargins;

    /// <summary>
    /// Depth root assigned to every content item's DepthController when the item is created.
    /// </summary>
    [FormerlySerializedAs("m_depthRoot")] [SerializeField]
    private DepthControlRoot _depthRoot;

    /// <summary>
    /// When true, UpdateBgColor makes the page sprite fully clear and hides the border.
    /// </summary>
    public bool IsTransBgForExport = false;

    public DepthControlRoot DepthRoot => _depthRoot;
    public Transform SlotContainer => _slotContainer.transform;

    /// <summary>
    /// Taken from the page sprite's current height, not from _pageSize.
    /// </summary>
    public int PageHeight => _page.height;

    [FormerlySerializedAs("m_GameObject_SnapInGuide")]
    [SerializeField]
    private GameObject _snapInGuide;

    [FormerlySerializedAs("m_SnapInGuideLeft")]
    [SerializeField]
    private UISprite _snapInGuideLeft;

    [FormerlySerializedAs("m_SnapInGuideRight")]
    [SerializeField]
    private UISprite _snapInGuideRight;

    [FormerlySerializedAs("m_SnapInGuideBottom")]
    [SerializeField]
    private UISprite _snapInGuideBottom;

    [FormerlySerializedAs("m_SnapInGuideTop")]
    [SerializeField]
    private UISprite _snapInGuideTop;

    [FormerlySerializedAs("m_SnapInGuideCenterHorizontal")]
    [SerializeField]
    private UISprite _snapInGuideCenterHorizontal;

    [FormerlySerializedAs("m_SnapInGuideCenterVertical")]
    [SerializeField]
    private UISprite _snapInGuideCenterVertical;

    /// <summary>
    /// Snap targets in slot-container local space. They are rebuilt each time DraggingComponents is
    /// set to a widget: one inset rectangle per eligible slot plus, when there are at least two,
    /// the inset canvas.
    /// </summary>
    private List<Rect> _draggingSnappableRectList = new List<Rect>();

    /// <summary>
    /// Bounds and mouse position at drag start, both in slot-container space. UpdateSnapInGuide
    /// adds the mouse movement since then to these start bounds rather than reading the widget's
    /// current position, so repeated snapping does not accumulate drift.
    /// </summary>
    private Bounds _draggingStartBounds;

    private Vector3 _draggingStartMousePosition;

    /// <summary>
    /// Widget currently being dragged, or null when no drag is in progress.
    /// </summary>
    private UIWidget _draggingComponents;

    /// <summary>
    /// Assigning a widget starts a drag session and assigning null ends it; in both cases the snap
    /// guide root is shown or hidden to match. Update calls UpdateSnapInGuide every frame while
    /// this is non-null.
    /// </summary>
    public UIWidget DraggingComponents
    {
        get
        {
            return _draggingComponents;
        }
        set
        {
            _draggingComponents = value;

            if (_draggingComponents != null)
            {
                // Bounds are taken relative to the slot container so they share one space with the
                // snap rectangles and the mouse position below.
                _draggingStartBounds =
                    _draggingComponents.CalculateBounds(_slotContainer.transform);
                _draggingStartMousePosition =
                    _slotContainer.transform.worldToLocalMatrix.MultiplyPoint3x4(
                        UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));
                _draggingSnappableRectList.Clear();

                // Every slot is a candidate unless the view is selecting a CallOut. In that case
                // only the slot whose meta is the selected slot meta is kept.
                foreach (Ins_PageDesign_SlotItem slotItem in
                    _slotContainer.GetComponentsInChildren<Ins_PageDesign_SlotItem>())
                {
                    UIWidget widget = slotItem.GetComponent<UIWidget>();
                    if (Ins_PageDesign_PageView.Current.SelectingComponentType !=
                        Ins_PageDesign_PageView.SelectingComponentT.CallOut
                        || widget.GetComponent<Ins_PageDesign_SlotItem>().SlotMeta ==
                        Ins_PageDesign_PageView.Current.SelectingSlotMeta)
                    {
                        // Each rectangle is inset 8 pixels on every side: a slot whose min is
                        // (0,0) and whose size is 200x100 yields Rect(8, 8, 184, 84).
                        Bounds bounds = widget.CalculateBounds(_slotContainer.transform);
                        _draggingSnappableRectList.Add(new Rect(
                            bounds.min.x + 8f,
                            bounds.min.y + 8f,
                            widget.width - 16,
                            widget.height - 16));
                    }
                }

                // The canvas rectangle, inset the same way, is added only when more than one slot
                // qualified, so a single slot offers only its own edges.
                if (_draggingSnappableRectList.Count > 1)
                {
                    _draggingSnappableRectList.Add(new Rect(8f,
                        8f,
                        _slotContainer.localSize.x - 16f,
                        _slotContainer.localSize.y - 16f));
                }
            }

            // The guide root stays visible for the whole drag; UpdateSnapInGuide switches the
            // individual lines on and off.
            if (_snapInGuide != null)
            {
                _snapInGuide.gameObject.SetActive((value != null));
            }
        }
    }

    /// <summary>
    /// Copied to every slot and content item created afterwards, and when true GenerateSlots also
    /// fills slot contents at once. Changing it does not redraw existing children.
    /// </summary>
    private bool m_isForRendering = false;

    public bool IsForRendering
    {
        get { return m_isForRendering; }
        set { m_isForRendering = value; }
    }

    public Vector2 PageSize => _pageSize;

    /// <summary>
    /// Setting this alone does not move the containers; AdjustPageSize applies margins to the
    /// layout.
    /// </summary>
    public Vector4 PageMargins { get { return _pageMargins; } set { _pageMargins = value; } }

    /// <summary>
    /// Canvas size is the page minus the margins, with the fraction truncated. A 600x800 page with
    /// margins (10,20,30,40) gives width 600-(30+40)=530 and height 800-(10+20)=770.
    /// </summary>
    public int PageCanvasWidth => (int)(_pageSize.x - (_pageMargins.z + _pageMargins.w));
    public int PageCanvasHeight => (int)(_pageSize.y - (_pageMargins.x + _pageMargins.y));

    /// <summary>
    /// Swapping the meta moves the event subscriptions to the new one and flags a full redraw.
    /// Assigning the same reference does nothing, which avoids double subscription.
    /// </summary>
    public Ins_PageDesign_PageItemMeta ItemMeta
    {
        get { return _meta; }
        set
        {
            if (_meta == value) { return; }

            // Unsubscribe from the old meta before replacing it, so its events no longer reach
            // this component.
            RemoveEventHandler();
            _meta = value;
            AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }

    /// <summary>
    /// Dirty flags raised by the meta event handlers and cleared by the methods that redraw each
    /// part. Update checks them in a fixed order.
    /// </summary>
    private bool IsNeedUpdateAll { get; set; } = false;
    private bool IsNeedUpdateBg { get; set; } = false;
    private bool IsNeedUpdateLock { get; set; } = false;
    private bool IsNeedUpdateSelectionState { get; set; } = false;
    private bool IsNeedToUpdateContentItems { get; set; } = false;

    #region Page Meta Event Handler

    /// <summary>
    /// Layout and slot-size changes both map to a full redraw because either one moves slots and
    /// bars. The other events each mark only their own part.
    /// </summary>
    private void AddEventHandler()
    {
        if (_meta == null) { return; }

        _meta.OnLayoutChanged += HandleLayoutChanged;
        _meta.OnSlotSizeChanged += HandleLayoutChanged;
        _meta.OnBgChanged += HandleChangedBackground;
        _meta.OnLockChanged += HandleChangedLock;
        _meta.OnSelectionStateChanged += HandleChangedSelectionState;
        _meta.OnContentItemsChanged += HandleContentItemsChanged;
    }

    /// <summary>
    /// Must mirror AddEventHandler handler for handler. It runs before the meta is swapped and on
    /// destroy, so no meta keeps a handler that points at this component.
    /// </summary>
    private void RemoveEventHandler()
    {
        if (_meta == null) { return; }

        _meta.OnLayoutChanged -= HandleLayoutChanged;
        _meta.OnSlotSizeChanged -= HandleLayoutChanged;
        _meta.OnSelectionStateChanged -= HandleChangedSelectionState;
        _meta.OnBgChanged -= HandleChangedBackground;
        _meta.OnLockChanged -= HandleChangedLock;
        _meta.OnContentItemsChanged -= HandleContentItemsChanged;
    }

    private void HandleLayoutChanged()
    {
        IsNeedUpdateAll = true;
    }

    private void HandleChangedBackground()
    {
        IsNeedUpdateBg = true;
    }

    private void HandleChangedLock()
    {
        IsNeedUpdateLock = true;
    }

    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    #endregion

    /// <summary>
    /// Collects the stacked-effect sprites and enables Update. The snap guide starts hidden until a
    /// drag begins.
    /// </summary>
    public void Start()
    {
        GetComponents();
        _isStarted = true;

        if (_snapInGuide != null)
        {
            _snapInGuide.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        RemoveEventHandler();
    }

    /// <summary>
    /// Nothing happens until Start has run and a valid meta is attached. The snap guide step runs
    /// first, so a dragged widget follows the mouse even on frames that also redraw.
    /// </summary>
    private void Update()
    {
        if (_isStarted == false || ItemMeta == null) { return; }

        if (ItemMeta.IsValid == false) {return;}

        if (_draggingComponents != null)
        {
            UpdateSnapInGuide();
        }

        // UpdateAll clears every flag it covers, so on a frame with a full redraw the checks below
        // find nothing left to do.
        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }

        // A background change also re-lays the resize bars, which re-reads separator visibility,
        // color and thickness from the page data.
        if (IsNeedUpdateBg)
        {
            UpdateBgColor();
            UpdateBgImage();
            UpdateResizeBars();
        }
        
        if (IsNeedToUpdateContentItems)
        {
            UpdateContentItems();
        }
            
        if (IsNeedUpdateLock)
        {
            UpdateLock();
        }
      
        if (IsNeedUpdateSelectionState)
        {
            UpdateSelection();
        }
    }

    /// <summary>
    /// Turns on up to two stacked-effect sprites and tints each with the background color of card 1
    /// or card 2, or clear when that card uses no background color; card 0 is never read. With
    /// three or more selected cards both sprites show, the first in card 1's color and the second
    /// in card 2's. The list is only read.
    /// </summary>
    public void UpdatePageStackedEffects(ref List<Ins_PageDesign_PageCardItemMeta> selectedPageCardItemMetas)
    {
        if (selectedPageCardItemMetas.Count <= 1)
        {
            _pageStackedEffects[0].gameObject.SetActive(false);
            _pageStackedEffects[1].gameObject.SetActive(false);
        }
        else if (selectedPageCardItemMetas.Count == 2)
        {
            _pageStackedEffects[0].gameObject.SetActive(true);
            _pageStackedEffects[0].color = selectedPageCardItemMetas[1].PageItemMeta.PageItemData.IsPageUseBgColor ? selectedPageCardItemMetas[1].PageItemMeta.PageItemData.PageBgColor : Color.clear;
            _pageStackedEffects[1].gameObject.SetActive(false);
        }
        else
        {
            _pageStackedEffects[0].gameObject.SetActive(true);
            _pageStackedEffects[0].color = selectedPageCardItemMetas[1].PageItemMeta.PageItemData.IsPageUseBgColor ? selectedPageCardItemMetas[1].PageItemMeta.PageItemData.PageBgColor : Color.clear;

            _pageStackedEffects[1].gameObject.SetActive(true);
            _pageStackedEffects[1].color = selectedPageCardItemMetas[2].PageItemMeta.PageItemData.IsPageUseBgColor ? selectedPageCardItemMetas[2].PageItemMeta.PageItemData.PageBgColor : Color.clear;
        }
    }

    /// <summary>
    /// Adds the effect sprites in order, so _stackedEffect1 becomes index 0 when both are assigned,
    /// and hides them until UpdatePageStackedEffects shows them.
    /// </summary>
    private void GetComponents()
    {
        if (_stackedEffect1 != null)
        {
            _pageStackedEffects.Add(_stackedEffect1);
            _stackedEffect1.gameObject.SetActive(false);
        }
        if (_stackedEffect2 != null)
        {
            _pageStackedEffects.Add(_stackedEffect2);
            _stackedEffect2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the page view's selection by passing no component, type None and no slot meta.
    /// </summary>
    private void OnClick()
    {
        Ins_PageDesign_PageView.Current.SetSelectedComponent(null,
            Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }

    #region Public Methods

    /// <summary>
    /// Sizes the page widget to the full page and places the slot and resize-bar containers over
    /// the canvas, with their bottom-left corner at minus half the page plus the left and bottom
    /// margins. With a 600x800 page and margins (10,20,30,40), both containers span 530x770
    /// starting at (-270,-380). A full redraw is flagged because slot and bar pixel positions
    /// depend on the canvas size.
    /// </summary>
    public void AdjustPageSize(Vector2 pageSize, Vector4 pageMargins)
    {
        _pageSize = pageSize;
        _pageMargins = pageMargins;

        _uiWidget.width = (int)_pageSize.x;
        _uiWidget.height = (int)_pageSize.y;

        _slotContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y,
            PageCanvasWidth, PageCanvasHeight);
        _resizeBarContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y,
            PageCanvasWidth, PageCanvasHeight);

        if (_collider != null)
        {
            // The Vector2 page size widens to a Vector3 with z set to 0.
            _collider.size = _pageSize;
        }

        IsNeedUpdateAll = true;
    }

    /// <summary>
    /// Stores the multiplier and re-applies the container rectangles. It does not flag a redraw, so
    /// the new scale appears at the next full, background or content redraw. Passing the current
    /// value returns at once.
    /// </summary>
    public void SetComponentScale(int scale)
    {
        if (_componentScale == scale)
        {
            return;
        }

        _componentScale = scale;

        _slotContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y,
            PageCanvasWidth, PageCanvasHeight);

        _resizeBarContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y,
            PageCanvasWidth, PageCanvasHeight);
    }

    /// <summary>
    /// Scales the page widget uniformly by ratio in x and y, with the z scale set to 0.
    /// </summary>
    public void Resize(float ratio)
    {
        _uiWidget.transform.localScale = new Vector3(ratio, ratio, 0);

        SetComponentScale(_componentScale);
    }

    /// <summary>
    /// Writes the number to the meta first, so ItemMeta must be set; the label is optional.
    /// </summary>
    public void PageNumber(int value)
    {
        ItemMeta.PageNum = value;
        if (_pageNumber != null)
        {
            _pageNumber.text = value.ToString();
        }
    }

    /// <summary>
    /// The background flag is cleared first, so a page without a border object still counts as
    /// handled.
    /// </summary>
    public void UpdateBgColor()
    {
        IsNeedUpdateBg = false;
        if (_roundedRect_Border != null)
        {
            var w = _uiWidget.width;
            var h = _uiWidget.height;
            // For export with a transparent background, the page sprite becomes fully clear and
            // the rounded border is hidden.
            if (IsTransBgForExport)
            {
                _page.color = Color.clear;
                _roundedRect_Border.gameObject.SetActive(false);
            }
            else
            {
                _page.color = Color.white;
                // Border thickness and radius are multiplied by _componentScale, so thickness 2
                // and radius 6 at scale 2 draw as 4 and 12. A border that is switched on with zero
                // thickness takes the else branch and is drawn with zero thickness and zero
                // radius.
                if (ItemMeta.PageItemData.IsPageUseBorder &&
                    ItemMeta.PageItemData.PageBorderThickness > 0)
                {
                    _roundedRect_Border.UpdateTexture(w, h,
                        ItemMeta.PageItemData.IsPageUseBgColor
                            ? ItemMeta.PageItemData.PageBgColor
                            : Color.clear, ItemMeta.PageItemData.PageBorderThickness * _componentScale,
                        ItemMeta.PageItemData.IsPageUseBorder
                            ? ItemMeta.PageItemData.PageBorderColor
                            : Color.clear, (ItemMeta.PageItemData.PageBorderRadius) * _componentScale,
                        true);
                }
                else
                {
                    _roundedRect_Border.UpdateTexture(w, h,
                        ItemMeta.PageItemData.IsPageUseBgColor
                            ? ItemMeta.PageItemData.PageBgColor
                            : Color.clear,
                        0,
                        ItemMeta.PageItemData.IsPageUseBorder
                            ? ItemMeta.PageItemData.PageBorderColor
                            : Color.clear, 0,
                        false);
                }
                // With neither a background color nor a border, the rounded rect is hidden and the
                // white page sprite shows through.
                if (!ItemMeta.PageItemData.IsPageUseBgColor &&
                    !ItemMeta.PageItemData.IsPageUseBorder)
                {
                    _roundedRect_Border.gameObject.SetActive(false);
                }
                else
                {
                    _roundedRect_Border.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Decodes the background image from the bytes in the page data on every call and sizes it by
    /// the display type. When there are no bytes, the texture object is hidden. Any exception,
    /// including the one thrown for an unknown display type, leaves mainTexture null without
    /// changing whether the object is active.
    /// </summary>
    public void UpdateBgImage()
    {
        IsNeedUpdateBg = false;

        if (_backgroundTexture == null)
        {
            return;
        }

        if (ItemMeta.PageItemData.PageBgImageData == null)
        {
            _backgroundTexture.mainTexture = null;

            _backgroundTexture.gameObject.SetActive(false);
            return;
        }

        try
        {
            // The widget starts page-sized and centred. The display types below change only the
            // transform scale or, for Tile, the widget size.
            _backgroundTexture.width = (int)_pageSize.x;
            _backgroundTexture.height = (int)_pageSize.y;
            
            _backgroundTexture.transform.localPosition = Vector3.zero;

            var data = ItemMeta.PageItemData.PageBgImageData;
            // LoadImage replaces the 1x1 placeholder's size with the decoded image's size.
            var texture = new Texture2D(1, 1);
            texture.LoadImage(data);

            // The previous texture is destroyed before the new one is assigned; passing true lets
            // DestroyImmediate remove it even when it is an asset.
            if (_backgroundTexture.mainTexture != null)
            {
                DestroyImmediate(_backgroundTexture.mainTexture, true);
            }

            _backgroundTexture.mainTexture = texture;

            switch (ItemMeta.PageItemData.PageBgImageDisplayType)
            {
                case Ins_ImageDisplayT.Fill:
                    _backgroundTexture.type = UIBasicSprite.Type.Sliced;
                    float fillY;
                    float fillX;
                    // Compares aspect ratios without dividing: the condition holds when texture
                    // width/height is less than page width/height, meaning the image is relatively
                    // taller than the page.
                    if ((float)texture.width * _pageSize.y < (float)texture.height * _pageSize.x)
                    {
                        // Fill: the widget stays page-sized and the image axis that is long relative
                        // to the page is stretched until the aspect ratio matches, so the image covers the page. On a
                        // 600x800 page, a 300x600 image gives fillY = 0.75 * 2 = 1.5, so it is
                        // drawn 600x1200.
                        fillY = _pageSize.x / _pageSize.y *(float)texture.height/ texture.width;
                        _backgroundTexture.transform.localScale = new Vector3(1, fillY, 1);
                    }
                    else
                    {
                        // A relatively wider image widens x instead. A 600x400 image on a 600x800
                        // page gives fillX = 800/600 * 600/400 = 2, so it is drawn 1200x800 and
                        // overflows on the left and right.
                        fillX = _pageSize.y / _pageSize.x *(float)texture.width/ texture.height;
                        _backgroundTexture.transform.localScale = new Vector3(fillX, 1, 1);
                    }

                    break;
                case Ins_ImageDisplayT.Fit:
                    _backgroundTexture.type = UIBasicSprite.Type.Sliced;
                    float fitY;
                    float fitX;
                    // True when the image is relatively wider than the page.
                    if ((float)texture.width * _pageSize.y > (float)texture.height * _pageSize.x)
                    {
                        // Fit: the image axis that is short relative to the page is shrunk instead,
                        // so the whole image stays inside the page. On a 600x800 page, an 800x400 image gives fitY = 0.75 *
                        // 0.5 = 0.375, so it is drawn 600x300.
                        fitY = _pageSize.x / _pageSize.y *(float)texture.height/ texture.width;
                        _backgroundTexture.transform.localScale = new Vector3(1, fitY, 1);
                    }
                    else
                    {
                        // A relatively taller image shrinks x instead. A 300x600 image on a
                        // 600x800 page gives fitX = 800/600 * 300/600 ≈ 0.667, so it is drawn
                        // 400x800.
                        fitX = _pageSize.y / _pageSize.x *(float)texture.width/ texture.height;
                        _backgroundTexture.transform.localScale = new Vector3(fitX, 1, 1);
                    }
                    break;
                // Stretch fills the page-sized widget at scale 1 and ignores the image's aspect
                // ratio.
                case Ins_ImageDisplayT.Stretch:
                    _backgroundTexture.type = UIBasicSprite.Type.Sliced;
                    _backgroundTexture.transform.localScale = Vector3.one;
                    break;
                case Ins_ImageDisplayT.Center:
                    _backgroundTexture.type = UIBasicSprite.Type.Sliced;
                    // The scale maps the page-sized widget to the texture's pixel size times
                    // PageBgImageScale. A 300x200 texture on a 600x800 page at scale 1 gives (0.5,
                    // 0.25) and is drawn 300x200.
                    var centerX = texture.width / _pageSize.x;
                    var centerY = texture.height / _pageSize.y;
                    var referenceScale = ItemMeta.PageItemData.PageBgImageScale;
                    _backgroundTexture.transform.localScale = new Vector3(centerX * referenceScale, centerY * referenceScale, 1);
                    break;
                case Ins_ImageDisplayT.Tile:
                    // The transform is scaled by PageBgImageScale times _componentScale. The
                    // widget width and height are then set in unscaled units to a whole number of
                    // tiles that covers the page.
                    _backgroundTexture.type = UIBasicSprite.Type.Tiled;
                    float x = 1;
                    float y = 1;

                    var tileReferenceScale= ItemMeta.PageItemData.PageBgImageScale;
                    _backgroundTexture.transform.localScale = new Vector3(tileReferenceScale* _componentScale,tileReferenceScale* _componentScale, 1);

                    var tileTextureWidth = texture.width * tileReferenceScale;
                    var tileTextureHeight = texture.height * tileReferenceScale;
                    var pageWidth = _pageSize.x / _componentScale;
                    var pageHeight = _pageSize.y / _componentScale;

                    // Take a 100-pixel-wide texture at reference and component scale 1 on a
                    // 400-pixel page: 4 tiles are needed, that is bumped to 5, and the widget
                    // becomes 500 wide. A tile as wide as the page or wider keeps x at 1.
                    if (tileTextureWidth < pageWidth)
                    {
                        x = Mathf.CeilToInt(pageWidth / tileTextureWidth);
                        if (x % 2 == 0)
                        {
                            //to prevent repeat tile has missing part on next page
                            x++;
                        }
                    }

                    if (tileTextureHeight < pageHeight)
                    {
                        y = Mathf.CeilToInt(pageHeight / tileTextureHeight);
                        if (y % 2 == 0)
                        {
                            //to prevent repeat tile has missing part on next page
                            y++;
                        }
                    }

                    // Dividing by the reference scale removes it again because the transform
                    // already applies it, so the width works out to texture.width * x.
                    _backgroundTexture.width = Mathf.CeilToInt(tileTextureWidth * x/tileReferenceScale);
                    _backgroundTexture.height = Mathf.CeilToInt(tileTextureHeight * y/tileReferenceScale);
                    break;
                // An unknown display type throws here and is caught below, which leaves no
                // texture.
                default :
                    throw new ArgumentOutOfRangeException();
            }

            _backgroundTexture.gameObject.SetActive(true);
        }
        catch
        {
            _backgroundTexture.mainTexture = null;
        }
    }

    /// <summary>
    /// Shows exactly one of the two buttons to match IsLocked; either button may be missing.
    /// </summary>
    public void UpdateLock()
    {
        IsNeedUpdateLock = false;
        if (_locked != null)
        {
            _locked.gameObject.SetActive(ItemMeta.PageItemData.IsLocked);
        }

        if (_unlocked != null)
        {
            _unlocked.gameObject.SetActive(!ItemMeta.PageItemData.IsLocked);
        }
    }

    /// <summary>
    /// Runs a full redraw at once instead of waiting for Update. Like Update it does nothing before
    /// Start, it needs ItemMeta set, and it does not check IsValid.
    /// </summary>
    public void ForceToDraw()
    {
        UpdateAll();
    }

    #endregion

    #region Draw Slot

    /// <summary>
    /// Rebuilds slots and resize bars first, then background color and image, content items and
    /// lock state, and finally clears the full-redraw flag; each step clears its own flag as well.
    /// </summary>
    private void UpdateAll()
    {
        if (!_isStarted)
        {
            return;
        }

        GenerateSlots();
        UpdateSelection();
        UpdateBgColor();
        UpdateBgImage();
        UpdateContentItems();
        UpdateLock();

        IsNeedUpdateAll = false;
    }

    /// <summary>
    /// Selection changes only clear their flag; this class draws nothing for them.
    /// </summary>
    private void UpdateSelection()
    {
        IsNeedUpdateSelectionState = false;
    }

    /// <summary>
    /// Destroys every slot and resize bar and rebuilds them from the meta. Each slot edge is either
    /// a canvas edge (index -1) or a resize bar's offset, a 0..1 fraction of the canvas, moved
    /// inward by half the slot spacing, so two slots that share a bar end up a full spacing apart.
    /// </summary>
    private void GenerateSlots()
    {
        NGUITools.DestroyChildren(_slotContainer.transform);
        NGUITools.DestroyChildren(_resizeBarContainer.transform);

        // Half the slot spacing converted from millimetres to pixels and multiplied by the
        // component scale, with separate x and y parts; for example, 10 pixels of spacing at scale
        // 1 moves each inner edge by 5.
        var offsetPixel = Ins_StyleHelper.LengthUnit
            .ConvertUnits(ItemMeta.PageItemData.PageSlotSpacingInMili,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels)
            * _componentScale / 2.0f;

        for (int i = 0; i < ItemMeta.SlotMetaList.Count; i++)
        {
            var slotMeta = ItemMeta.SlotMetaList[i];
            // Each slot meta is pointed back at this page's meta before its view is built.
            slotMeta.ParentPageMeta = ItemMeta;

            var slotItemData = slotMeta.SlotData;

            var slotItem = _slotItemPrefabFactory.Create(_slotItemPrefab.gameObject);
            var go = slotItem.gameObject;
            go.transform.SetParent(_slotContainer.transform);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);

            Rect rect = new Rect();
            // With a canvas 500 wide, a left bar offset of 0.4 and offsetPixel.x of 5, this slot's
            // xMin is 205, while the slot on the other side of the bar ends at 195.
            rect.xMin = slotItemData.RefResizebarIndex_Left == -1
                ? 0
                : (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Left].offset *
                   PageCanvasWidth + offsetPixel.x);
            rect.xMax = slotItemData.RefResizebarIndex_Right == -1
                ? PageCanvasWidth
                : (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Right].offset *
                   PageCanvasWidth - offsetPixel.x);
            rect.yMin = slotItemData.RefResizebarIndex_Bottom == -1
                ? 0
                : (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Bottom].offset *
                   PageCanvasHeight + offsetPixel.y);
            rect.yMax = slotItemData.RefResizebarIndex_Top == -1
                ? PageCanvasHeight
                : (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Top].offset *
                   PageCanvasHeight - offsetPixel.y);

            go.GetComponent<UIWidget>().SetRect(rect.x, rect.y, rect.width, rect.height);

            slotItem.ComponentScale = _componentScale;
            slotItem.SlotMeta = slotMeta;
            slotItem.ParentPageItem = this;
            slotItem.IsForRendering = IsForRendering;

            // For rendering, slot contents are filled right away instead of later.
            if (IsForRendering)
            {
                slotItem.UpdateContents();
            }
        }

        // Bars are numbered in list order. The index becomes the bar's name and Resizebar.Index,
        // and UpdateResizeBars and the drag-end handler use it to find the bar's entry in
        // ResizebarList.
        var resizeBarIndex = 0;
        foreach (var resizebar in ItemMeta.PageItemData.ResizebarList)
        {
            // A vertical bar sits at x = offset * canvas width and spans between the offsets of
            // the bars at refIndex1 and refIndex2, or between the canvas bottom and top when an
            // index is negative. The width of 4 used here is replaced by UpdateResizeBars.
            if (resizebar.isVertical)
            {
                var posX = resizebar.offset;
                var posYMin = resizebar.refIndex1 < 0
                    ? (float)0
                    : ItemMeta.PageItemData.ResizebarList[resizebar.refIndex1].offset;
                var posYMax = resizebar.refIndex2 < 0
                    ? (float)1
                    : ItemMeta.PageItemData.ResizebarList[resizebar.refIndex2].offset;

                AddResizeBar(true, (int)(posX * PageCanvasWidth), (int)(posYMin * PageCanvasHeight), 4,
                    (int)((posYMax - posYMin) * PageCanvasHeight), resizeBarIndex++);
            }
            else
            {
                var posY = resizebar.offset;
                var posXMin = resizebar.refIndex1 < 0
                    ? (float)0
                    : ItemMeta.PageItemData.ResizebarList[resizebar.refIndex1].offset;
                var posXMax = resizebar.refIndex2 < 0
                    ? (float)1
                    : ItemMeta.PageItemData.ResizebarList[resizebar.refIndex2].offset;

                AddResizeBar(false, (int)(posXMin * PageCanvasWidth), (int)(posY * PageCanvasHeight),
                    (int)((posXMax - posXMin) * PageCanvasWidth), 4, resizeBarIndex++);
            }
        }

        // Slots are placed again through UpdateSlotItem without notifying their metas, and then
        // the bars get their final thickness, gap and style.
        UpdateSlotItem(true);
        UpdateResizeBars();
    }

    #endregion

    #region ResizeBar

    /// <summary>
    /// Instantiates one bar under the resize-bar container, sets its rectangle, depth, drag axis,
    /// index and style, and hooks its drag start and end to highlight it and report its new offset.
    /// </summary>
    private void AddResizeBar(bool isVertical, int x, int y, int width, int height, int resizeBarIndex)
    {
        GameObject attachObj = Instantiate(_resizeBarPrefab);
        Transform attachTransform = attachObj.transform;
        attachTransform.SetParent(_resizeBarContainer.transform);
        attachTransform.localScale = Vector3.one;

        UIWidget attachWidget = attachTransform.GetComponent<UIWidget>();

        if (isVertical)
        {
            // A vertical bar is centred on x.
            attachWidget.SetRect(x - width / 2, y, width, height);
        }
        else
        {
            attachWidget.SetRect(x, y, width, height - width / 2);
        }

        // Depths of 20000 and 20001 keep the bar and its sprites above the slot and content
        // widgets.
        attachWidget.depth = 20000;
        attachTransform.GetComponent<Resizebar>().m_GameObject_HorizontalSprite.GetComponent<UIWidget>().depth = 20001;
        attachTransform.GetComponent<Resizebar>().m_GameObject_VerticalSprite.GetComponent<UIWidget>().depth = 20001;

       // Dragging is limited to the axis the bar moves along: x for vertical bars and y for
       // horizontal ones.
       attachTransform.GetComponent<UIDragObject>().dragMovement =
            new Vector3(isVertical ? 1 : 0, isVertical ? 0 : 1, 0);

        attachObj.name = resizeBarIndex.ToString();

        attachTransform.GetComponent<Resizebar>().isResizeTopBottom = isVertical;
        attachTransform.GetComponent<Resizebar>().Index = resizeBarIndex;
        attachTransform.GetComponent<Resizebar>().UpdateStyle(
            ItemMeta.PageItemData.IsPageUseLineSeparator_Columns,
            ItemMeta.PageItemData.IsPageUseLineSeparator_Rows,
            ItemMeta.PageItemData.PageLineSeparatorColor,
            ItemMeta.PageItemData.PageLineSeparatorThickness * _componentScale);

        var listener = attachTransform.GetComponent<UIEventListener>();
        listener.onDragStart += (obj) => { obj.GetComponent<Resizebar>().SetColor(true); };

        // On release, the bar's local position along its axis is divided by the canvas size to get
        // the same 0..1 fraction form as offset. That fraction is passed with the bar's index,
        // captured per bar, to _belleMexWrapper.Ins_PageDesign_PageItem_ResizeSlots, and then the
        // highlight is turned off.
        listener.onDragEnd += delegate(GameObject obj)
        {
            // resize corresponding slot item meta
            if (ItemMeta.PageItemData.ResizebarList[resizeBarIndex].isVertical)
            {
                _belleMexWrapper.Ins_PageDesign_PageItem_ResizeSlots(ItemMeta.PageItemData, resizeBarIndex,
                    obj.transform.localPosition.x / PageCanvasWidth);
            }
            else
            {
                _belleMexWrapper.Ins_PageDesign_PageItem_ResizeSlots(ItemMeta.PageItemData, resizeBarIndex,
                    obj.transform.localPosition.y / PageCanvasHeight);
            }


            obj.GetComponent<Resizebar>().SetColor(false);
        };
    }

    /// <summary>
    /// Re-lays every existing bar from its meta entry. A non-zero separator thickness is raised to
    /// at least 2, and then both the width and an 8-pixel end gap are multiplied by
    /// _componentScale. Thickness 1 at scale 2 gives width 4 and gap 16, so a vertical bar at
    /// offset 0.5 spanning a 500x700 canvas becomes Rect(248, 16, 4, 668).
    /// </summary>
    private void UpdateResizeBars()
    {
        int width = ItemMeta.PageItemData.PageLineSeparatorThickness;
        if (width != 0)
        {
            width = Mathf.Max(width, 2);
        }

        width *= _componentScale;
        int gap = 8 * _componentScale;

        for (int i = 0; i < _resizeBarContainer.transform.childCount; i++)
        {
            Resizebar resizeBar =
                _resizeBarContainer.transform.GetChild(i).GetComponent<Resizebar>();
            UIWidget widget = resizeBar.GetComponent<UIWidget>();

            // Every child of the container must carry a Resizebar whose Index lies inside
            // ResizebarList.
            var resizebarMeta = ItemMeta.PageItemData.ResizebarList[resizeBar.Index];
            if (resizebarMeta.isVertical)
            {
                var posX = resizebarMeta.offset;
                var posYMin = resizebarMeta.refIndex1 < 0
                    ? (float)0
                    : ItemMeta.PageItemData.ResizebarList[resizebarMeta.refIndex1].offset;
                var posYMax = resizebarMeta.refIndex2 < 0
                    ? (float)1
                    : ItemMeta.PageItemData.ResizebarList[resizebarMeta.refIndex2].offset;

                widget.SetRect((int)(posX * PageCanvasWidth) - width / 2, (int)(posYMin * PageCanvasHeight) + gap,
                    width, (int)((posYMax - posYMin) * PageCanvasHeight) - gap * 2);
            }
            else
            {
                var posY = resizebarMeta.offset;
                var posXMin = resizebarMeta.refIndex1 < 0
                    ? (float)0
                    : ItemMeta.PageItemData.ResizebarList[resizebarMeta.refIndex1].offset;
                var posXMax = resizebarMeta.refIndex2 < 0
                    ? (float)1
                    : ItemMeta.PageItemData.ResizebarList[resizebarMeta.refIndex2].offset;

                widget.SetRect((int)(posXMin * PageCanvasWidth) + gap, (int)(posY * PageCanvasHeight) - width / 2,
                    (int)((posXMax - posXMin) * PageCanvasWidth) - gap * 2, width);
            }

            resizeBar.UpdateStyle(ItemMeta.PageItemData.IsPageUseLineSeparator_Columns,
                ItemMeta.PageItemData.IsPageUseLineSeparator_Rows, ItemMeta.PageItemData.PageLineSeparatorColor,
                width);
            // Re-applies anchors so the widget picks up the new rectangle at once.
            widget.UpdateAnchors();
        }
    }

    #endregion

    /// <summary>
    /// Re-applies the GenerateSlots edge formula to the existing slot widgets, so the two must stay
    /// in step. Children without an Ins_PageDesign_SlotItem are skipped, and when isInitialize is
    /// false each slot meta is also notified of the change.
    /// </summary>
    private void UpdateSlotItem(bool isInitialize = false)
    {
        Rect rect;

        var offsetPixel = Ins_StyleHelper.LengthUnit
                              .ConvertUnits(ItemMeta.PageItemData.PageSlotSpacingInMili,
                                  Ins_StyleHelper.LengthUnitT.Millimeters,
                                  Ins_StyleHelper.LengthUnitT.Pixels)
                          * _componentScale / 2.0f;

        for (int i = 0; i < _slotContainer.transform.childCount; i++)
        {
            UIWidget widget = _slotContainer.transform.GetChild(i).GetComponent<UIWidget>();

            Ins_PageDesign_SlotItem slotItem = widget.GetComponent<Ins_PageDesign_SlotItem>();
            if (slotItem == null)
            {
                continue;
            }

            Ins_PageDesign_SlotItemMeta slotMeta = slotItem.SlotMeta;
            Ins_SlotItemData slotItemData = slotMeta.SlotData;

            rect = new Rect();

            if (slotItemData.RefResizebarIndex_Left == -1)
            {
                rect.xMin = 0;
            }
            else
            {
                rect.xMin = (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Left].offset *
                             PageCanvasWidth + offsetPixel.x);
            }

            if (slotItemData.RefResizebarIndex_Right == -1)
            {
                rect.xMax = PageCanvasWidth;
            }
            else
            {
                rect.xMax = (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Right].offset *
                             PageCanvasWidth - offsetPixel.x);
            }

            if (slotItemData.RefResizebarIndex_Bottom == -1)
            {
                rect.yMin = 0;
            }
            else
            {
                rect.yMin = (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Bottom].offset *
                             PageCanvasHeight + offsetPixel.y);
            }

            if (slotItemData.RefResizebarIndex_Top == -1)
            {
                rect.yMax = PageCanvasHeight;
            }
            else
            {
                rect.yMax = (ItemMeta.PageItemData.ResizebarList[slotItemData.RefResizebarIndex_Top].offset *
                             PageCanvasHeight - offsetPixel.y);
            }

            widget.SetRect(rect.x, rect.y, rect.width, rect.height);

            if (isInitialize == false)
            {
                slotMeta.NotifyChanged();
            }
        }
    }

    /// <summary>
    /// Content objects created by CreateGameObjectForContentItemMeta, kept so DestroyContentItems
    /// can remove them.
    /// </summary>
    private readonly HashSet<GameObject> _insertedContentItemsGameObjectSet = new HashSet<GameObject>();

    /// <summary>
    /// Holding Command, Shift or Ctrl turns off snapping and the snap guides for the current frame,
    /// while the page-edge clamp still applies.
    /// </summary>
    private bool IsCombinationKeyPressed()
    {
        return Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsShift || Ins_KeyboardShortCutManager.IsCtrl;
    }

    /// <summary>
    /// All guides are hidden first and shown again only for edges that match this frame. The
    /// dragged box is the start bounds moved by the mouse movement since the drag began, both in
    /// slot-container space.
    /// </summary>
    private void UpdateSnapInGuide()
    {
        _snapInGuideLeft.gameObject.SetActive(false);
        _snapInGuideRight.gameObject.SetActive(false);
        _snapInGuideBottom.gameObject.SetActive(false);
        _snapInGuideTop.gameObject.SetActive(false);
        _snapInGuideCenterHorizontal.gameObject.SetActive(false);
        _snapInGuideCenterVertical.gameObject.SetActive(false);

        var worldToLocalMatrix4X4 = _slotContainer.transform.worldToLocalMatrix;
        Vector3 worldSpaceMouseDelta = worldToLocalMatrix4X4.MultiplyPoint3x4(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition))
                          - _draggingStartMousePosition;
        Bounds newBounds = new Bounds(_draggingStartBounds.center + worldSpaceMouseDelta,
            _draggingStartBounds.size);

        Bounds draggingBoundCenter = new Bounds(newBounds.center, newBounds.size);

        if (!IsCombinationKeyPressed())
        {
            // On each axis, the closest of min-edge, max-edge and centre alignment to any snap
            // rectangle wins if it is less than 20 pixels away. A box whose left edge is at 103
            // near a rectangle with xMin 100 gives deltaMinX = -3, which beats 20, so the box
            // moves 3 pixels left.
            float threshold = 20;
            float deltaX = threshold;
            float deltaY = threshold;
            for (int j = 0; j < _draggingSnappableRectList.Count; j++)
            {
                Rect r = _draggingSnappableRectList[j];

                float deltaMinX = r.xMin - newBounds.min.x;
                float deltaMaxX = r.xMax - newBounds.max.x;
                float deltaMinY = r.yMin - newBounds.min.y;
                float deltaMaxY = r.yMax - newBounds.max.y;

                if (Mathf.Abs(deltaMinX) < Mathf.Abs(deltaX))
                {
                    deltaX = deltaMinX;
                }

                if (Mathf.Abs(deltaMaxX) < Mathf.Abs(deltaX))
                {
                    deltaX = deltaMaxX;
                }

                if (Mathf.Abs(deltaMinY) < Mathf.Abs(deltaY))
                {
                    deltaY = deltaMinY;
                }

                if (Mathf.Abs(deltaMaxY) < Mathf.Abs(deltaY))
                {
                    deltaY = deltaMaxY;
                }

                var deltaCenterX = r.center.x - newBounds.center.x;
                var deltaCenterY = r.center.y - newBounds.center.y;

                if (Mathf.Abs(deltaCenterX) < Mathf.Abs(deltaX))
                {
                    deltaX = deltaCenterX;
                }
                if (Mathf.Abs(deltaCenterY) < Mathf.Abs(deltaY))
                {
                    deltaY = deltaCenterY;
                }
            }

            Vector3 delta = Vector3.zero;
            // deltaX still equal to 20 means nothing was close enough; any value that replaced it
            // lies strictly between -20 and 20.
            if (deltaX < threshold)
            {
                delta += new Vector3(deltaX, 0, 0);
            }

            if (deltaY < threshold)
            {
                delta += new Vector3(0, deltaY, 0);
            }

            draggingBoundCenter.center += delta;
        }

        // Keeps at least an 8-pixel strip of the box on the page. A box whose right edge is at or
        // left of the page's left edge plus 8 is pushed right until it sits exactly there, and the
        // other three sides work the same way.
        Bounds pageBound =
            _page.CalculateBounds(_slotContainer.transform);
        int padding = 8;
        if (draggingBoundCenter.max.x <= pageBound.min.x + padding)
        {
            draggingBoundCenter.center += new Vector3(pageBound.min.x + padding - draggingBoundCenter.max.x, 0, 0);
        }
        else if (draggingBoundCenter.min.x >= pageBound.max.x - padding)
        {
            draggingBoundCenter.center += new Vector3(pageBound.max.x - padding - draggingBoundCenter.min.x, 0, 0);
        }

        if (draggingBoundCenter.max.y <= pageBound.min.y + padding)
        {
            draggingBoundCenter.center += new Vector3(0, pageBound.min.y + padding - draggingBoundCenter.max.y, 0);
        }
        else if (draggingBoundCenter.min.y >= pageBound.max.y - padding)
        {
            draggingBoundCenter.center += new Vector3(0, pageBound.max.y - padding - draggingBoundCenter.min.y, 0);
        }

        // Turns the box back into a position: the min corner plus pivotOffset times size gives the
        // pivot point. A centre pivot (0.5, 0.5) on a 100x40 box with min (10, 20) gives (60, 40),
        // which is then mapped from slot-container space through world space into the dragged
        // widget's parent space.
        Vector3 localTranslate = draggingBoundCenter.min + new Vector3(
                                     _draggingComponents.pivotOffset.x * draggingBoundCenter.size.x,
                                     _draggingComponents.pivotOffset.y * draggingBoundCenter.size.y);
        _draggingComponents.transform.localPosition = _draggingComponents.transform.parent.transform.worldToLocalMatrix
            .MultiplyPoint3x4(_slotContainer.transform.localToWorldMatrix.MultiplyPoint3x4(localTranslate));

        // A guide is shown for each edge or centre of the final box that FastApproximately
        // matches, within 0.001, to a snap rectangle. Each guide is drawn at the matched
        // coordinate and spans the container minus 16 pixels.
        if (!IsCombinationKeyPressed())
        {
            for (int j = 0; j < _draggingSnappableRectList.Count; j++)
            {
                Rect r = _draggingSnappableRectList[j];
                const float precision = 0.001f;
                if (Vertex.FastApproximately(draggingBoundCenter.min.x, r.xMin, precision))
                {
                    _snapInGuideLeft.transform.localPosition = new Vector3(r.xMin, _slotContainer.localSize.y / 2f, 0);
                    _snapInGuideLeft.height = _slotContainer.height - 16;
                    _snapInGuideLeft.gameObject.SetActive(true);
                }

                if (Vertex.FastApproximately(draggingBoundCenter.max.x, r.xMax, precision))
                {
                    _snapInGuideRight.transform.localPosition = new Vector3(r.xMax, _slotContainer.localSize.y / 2f, 0);
                    _snapInGuideRight.height = _slotContainer.height - 16;
                    _snapInGuideRight.gameObject.SetActive(true);
                }

                if (Vertex.FastApproximately(draggingBoundCenter.min.y, r.yMin, precision))
                {
                    _snapInGuideBottom.transform.localPosition = new Vector3(_slotContainer.localSize.x / 2f, r.yMin, 0);
                    _snapInGuideBottom.width = _slotContainer.width - 16;
                    _snapInGuideBottom.gameObject.SetActive(true);
                }

                if (Vertex.FastApproximately(draggingBoundCenter.max.y, r.yMax, precision))
                {
                    _snapInGuideTop.transform.localPosition = new Vector3(_slotContainer.localSize.x / 2f, r.yMax, 0);
                    _snapInGuideTop.width = _slotContainer.width - 16;
                    _snapInGuideTop.gameObject.SetActive(true);
                }

                if (Vertex.FastApproximately(draggingBoundCenter.center.x, r.center.x, precision))
                {
                    _snapInGuideCenterVertical.transform.localPosition =
                        new Vector3(r.center.x, _slotContainer.localSize.y / 2f, 0);
                    _snapInGuideCenterVertical.height = _slotContainer.height - 16;
                    _snapInGuideCenterVertical.gameObject.SetActive(true);
                }

                if (Vertex.FastApproximately(draggingBoundCenter.center.y, r.center.y, precision))
                {
                    _snapInGuideCenterHorizontal.transform.localPosition =
                        new Vector3(_slotContainer.localSize.x / 2f, r.center.y, 0);
                    _snapInGuideCenterHorizontal.width = _slotContainer.width - 16;
                    _snapInGuideCenterHorizontal.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Builds the view object for one content meta, chosen by its runtime type. Each object is
    /// parented to the content container, sized to the whole canvas, given the rendering flag and
    /// component scale, recorded for later destruction and attached to the page's depth root. A
    /// meta of any other type creates nothing and returns null.
    /// </summary>
    private GameObject CreateGameObjectForContentItemMeta(Ins_PageDesign_IContentItemMetaNew meta)
    {
        var go = (GameObject)null;

        if (meta is Ins_PageDesign_TextItemMeta textItemMeta)
        {
            go = _textItemPrefabFactory.Create(_textItemPrefab).gameObject;
            go.transform.SetParent(_contentItemsContainer);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            go.GetComponent<UIWidget>().SetRect(0, 0, PageCanvasWidth, PageCanvasHeight);

            // Only the text item gets a reference to this page and is drawn at once through
            // UpdateAll.
            var item = go.GetComponent<Ins_PageDesign_TextItem>();
            item.ParentPage = this;
            item.ItemMeta = textItemMeta;
            item.IsForRendering = IsForRendering;
            item.ComponentScale = _componentScale;

            item.UpdateAll();

            _insertedContentItemsGameObjectSet.Add(go);
            go.GetComponent<DepthController>().DepthControlRoot = DepthRoot;
        }
        else if (meta is Ins_PageDesign_ImageItemMeta imageItemMeta)
        {
            go = _imageItemPrefabFactory.Create(_imageItemPrefab).gameObject;
            go.transform.SetParent(_contentItemsContainer);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            go.GetComponent<UIWidget>().SetRect(0, 0, PageCanvasWidth, PageCanvasHeight);

            var item = go.GetComponent<Ins_PageDesign_ImageItem>();
            item.ItemMeta = imageItemMeta;
            item.IsForRendering = IsForRendering;
            item.ComponentScale = _componentScale;

            _insertedContentItemsGameObjectSet.Add(go);
            go.GetComponent<DepthController>().DepthControlRoot = DepthRoot;
        }
        else if (meta is Ins_PageDesign_ArrowItemMeta arrowItemMeta)
        {
            go = _arrowItemPrefabFactory.Create(_arrowItemPrefab).gameObject;
            go.transform.SetParent(_contentItemsContainer);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            go.GetComponent<UIWidget>().SetRect(0, 0, PageCanvasWidth, PageCanvasHeight);

            var item = go.GetComponent<Ins_PageDesign_ArrowItem>();
            item.ItemMeta = arrowItemMeta;
            item.IsForRendering = IsForRendering;
            item.ComponentScale = _componentScale;

            _insertedContentItemsGameObjectSet.Add(go);
            // Arrow and size guide metas are pointed back at this page's meta.
            arrowItemMeta.ParentPageMeta = ItemMeta;
            go.GetComponent<DepthController>().DepthControlRoot = DepthRoot;
        }
        else if (meta is SizeGuideItemMeta guideItemMeta)
        {
            go = _sizeGuideItemPrefabFactory.Create(_sizeGuideItemPrefab).gameObject;
            go.transform.SetParent(_contentItemsContainer);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            go.GetComponent<UIWidget>().SetRect(0, 0, PageCanvasWidth, PageCanvasHeight);

            var item = go.GetComponent<Ins_PageDesign_SizeGuideItem>();
            item.ItemMeta = guideItemMeta;
            item.IsForRendering = IsForRendering;
            item.ComponentScale = _componentScale;

            _insertedContentItemsGameObjectSet.Add(go);
            guideItemMeta.ParentPageMeta = ItemMeta;
            go.GetComponent<DepthController>().DepthControlRoot = DepthRoot;
        }

        return go;
    }

    private void HandleContentItemsChanged()
    {
        IsNeedToUpdateContentItems = true;
    }

    /// <summary>
    /// Rebuilds all content objects instead of comparing old and new: the previous objects are
    /// destroyed, then one object is created per meta in ContentsList order.
    /// </summary>
    private void UpdateContentItems()
    {
        IsNeedToUpdateContentItems = false;

        DestroyContentItems();

        foreach (var itemMeta in ItemMeta.Contents.ContentsList)
        {
            CreateGameObjectForContentItemMeta(itemMeta);
        }
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the old objects exist alongside the
    /// new ones until then.
    /// </summary>
    private void DestroyContentItems()
    {
        foreach (var go in _insertedContentItemsGameObjectSet)
        {
            Destroy(go);
        }
    }
}
