/*
 * Renders a page-design size guide: for each part in the bound item data it renders an
 * orthographic preview texture, stacks the previews in a column with optional circular length
 * badges, places a label beside them and sizes a rounded background to fit. Assigning ItemMeta
 * moves its event subscriptions to the new meta, and those events only raise dirty flags. Update
 * then runs at most one of the full rebuild, style pass or selection pass per frame, and applies
 * any pending depth change separately. Selection follows the page view's static event, while
 * clicks, drags and context-menu commands are forwarded to the page view, the menu handler and the
 * wrapper.
 */
using Studio.DataModel;
using Studio.DataModel.Camera;
using UnityEngine;
using UnityEngine.Serialization;
using LengthUnit = Ins_StyleHelper.LengthUnit;
using LengthUnitT = Ins_StyleHelper.LengthUnitT;
using Zenject;
using Object = UnityEngine.Object;

public class Ins_PageDesign_SizeGuideItem : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{
    /// <summary>
    /// Raised by depth events and by Start, and consumed in Update independently of the other three
    /// flags.
    /// </summary>
    private bool _needToUpdateDepth;
    private bool _needToUpdateSelectionState;
    private float _prevFloatValue;
    private string _prevStringValue;

    private InstructionMaker.PageDesign.SizeGuideItemMeta _itemMeta;

    private Ins_FontManager _insFontManager;
    private BelleMexWrapper _belleMexWrapper;

    [FormerlySerializedAs("m_Background")]
    public SBRoundedRect _background;

    [FormerlySerializedAs("m_Container")]
    public UIWidget _container;

    [FormerlySerializedAs("m_EventListener")]
    public UIEventListener _eventListener;

    [FormerlySerializedAs("m_GameObject_OverlayPanel")]
    public GameObject _overlayPanel;

    [FormerlySerializedAs("m_ItemPrefab")]
    public GameObject _itemPrefab;

    [FormerlySerializedAs("m_Label")]
    public UILabel _label;

    [FormerlySerializedAs("m_MainWidget")]
    public UIWidget _mainWidget;

    [FormerlySerializedAs("m_PopUpListRoot_ContextMenu")]
    public SBPopupListRoot _contextMenuPopupRoot;

    [FormerlySerializedAs("m_Rect")]
    public UIWidget _rect;

    /// <summary>
    /// Zenject method injection supplies the font manager used by the font and length-badge passes,
    /// and the wrapper that records depth and layout changes.
    /// </summary>
    [Inject]
    public void Init(Ins_FontManager insFontManager, BelleMexWrapper belleMexWrapper)
    {
        _insFontManager = insFontManager;
        _belleMexWrapper = belleMexWrapper;
    }

    /// <summary>
    /// Assigning the same instance does nothing. Otherwise the handlers are removed from the old
    /// meta, so it can no longer flag this view, and are then added to the new one. A full rebuild
    /// is scheduled, which re-renders the textures. Null is accepted: both handler methods and
    /// Update return early on it.
    /// </summary>
    public InstructionMaker.PageDesign.SizeGuideItemMeta ItemMeta
    {
        get => _itemMeta;
        set
        {
            if (_itemMeta == value)
            {
                return;
            }

            RemoveEventHandler();
            _itemMeta = value;
            AddEventHandler();

            _needToUpdateAll = true;
        }
    }

    public Ins_PageDesign_SlotItem ParentSlot { get; set; }
    private bool IsHover { get; set; }
    public bool IsForRendering { get; set; }

    /// <summary>
    /// Reads and writes the item data's depth directly, so ItemMeta must be assigned before this is
    /// used.
    /// </summary>
    public int Depth
    {
        get => ItemMeta.ItemData.Depth;
        set => ItemMeta.ItemData.Depth = value;
    }

    private void AddEventHandler()
    {
        if (_itemMeta == null)
        {
            return;
        }

        // Both Changed and StyleChanged only schedule the style pass, so preview textures are
        // re-rendered only when a different meta is assigned.
        _itemMeta.Changed += HandleChangedStyle;
        _itemMeta.StyleChanged += HandleChangedStyle;
        _itemMeta.DepthChanged += HandleDepthChanged;
        _itemMeta.SelectionStateChanged += HandleChangedSelectionState;
    }

    private void RemoveEventHandler()
    {
        if (_itemMeta == null)
        {
            return;
        }

        _itemMeta.Changed -= HandleChangedStyle;
        _itemMeta.StyleChanged -= HandleChangedStyle;
        _itemMeta.DepthChanged -= HandleDepthChanged;
        _itemMeta.SelectionStateChanged -= HandleChangedSelectionState;
    }

    private void HandleChangedStyle()
    {
        _needToUpdateStyle = true;
    }

    private void HandleDepthChanged()
    {
        _needToUpdateDepth = true;
    }

    private void HandleChangedSelectionState()
    {
        _needToUpdateSelectionState = true;
    }

    /// <summary>
    /// ItemMeta must be assigned before Start. The depth is pushed to the DepthController at once,
    /// and recalculation is deferred to the first Update through the flag. Selection is then synced
    /// with the page view's current selection.
    /// </summary>
    private void Start()
    {
        InitEventListner();

        // Apply Depth
        GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
        _needToUpdateDepth = true;

        HandleSelectingComponentChanged();
    }

    /// <summary>
    /// Frees the textures created in UpdateTextures and detaches from the meta. It also leaves the
    /// static page-view event, which would otherwise keep calling into this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        DestroyPreviewTextures();
        RemoveEventHandler();
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
    }

    private void InitEventListner()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;

        // Bind Event
        _eventListener.onClick += delegate
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
        };

        // Dragging selects the item and publishes _rect as the widget being dragged. Drag end
        // writes the final position back through HandleUpdateLayout before clearing it.
        _eventListener.onDragStart += delegate
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = _rect;
        };

        _eventListener.onDragEnd += delegate
        {
            HandleUpdateLayout();
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
        };

        // Hover only records state and raises a flag; the overlay itself is switched in
        // UpdateSelectionState.
        _eventListener.onHover += delegate(GameObject _, bool isOver)
        {
            IsHover = isOver;
            _needToUpdateSelectionState = true;
        };

        // Bind Popup-list menu events
        _contextMenuPopupRoot.onSelectMenuItem += delegate(SBMenuItem item)
        {
            // Commands are matched on OriginalText, and any text other than the four clipboard
            // commands is passed on as a depth command.
            switch (item.OriginalText)
            {
                case "Copy":
                    if (Ins_MenuHandler.Current != null)
                    {
                        Ins_MenuHandler.Current.HandleCopy();
                    }

                    break;
                case "Cut":
                    if (Ins_MenuHandler.Current != null)
                    {
                        Ins_MenuHandler.Current.HandleCut();
                    }

                    break;
                case "Paste":
                    if (Ins_MenuHandler.Current != null)
                    {
                        Ins_MenuHandler.Current.HandlePaste();
                    }

                    break;
                case "Delete":
                    if (Ins_MenuHandler.Current != null)
                    {
                        Ins_MenuHandler.Current.HandleDelete();
                    }

                    break;
                default:
                    // Depth is read before and after the DepthController applies the command, and
                    // the range is widened by one on each side. Example: depth 5 raised to 7 sends
                    // 4 and 8, while 5 lowered to 3 sends 6 and 2. An unchanged depth takes the
                    // else branch, so 5 staying 5 sends 6 and 4.
                    int prevDepth = _itemMeta.ItemData.Depth;
                    GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                    int postDepth = _itemMeta.ItemData.Depth;

                    if (postDepth > prevDepth)
                    {
                        // Add by 2. One for the real depth difference, one more for the element taking the place of this one.
                        _belleMexWrapper.Ins_PageDesign_SizeGuide_ChangeDepth(_itemMeta.ItemData, prevDepth - 1,
                            postDepth + 1);
                    }
                    else
                    {
                        // Subtract by 2 (see above for reason).
                        _belleMexWrapper.Ins_PageDesign_SizeGuide_ChangeDepth(_itemMeta.ItemData, prevDepth + 1,
                            postDepth - 1);
                    }

                    break;
            }
        };
    }

    /// <summary>
    /// The passes nest: UpdateAll calls UpdateStyle, which calls UpdateSelectionState, and each
    /// clears its own flag. One branch of the else-if chain therefore clears every lower flag too.
    /// Depth is checked outside the chain, so it can run in the same frame.
    /// </summary>
    private void Update()
    {
        if (_itemMeta == null)
        {
            return;
        }

        if (_needToUpdateAll)
        {
            UpdateAll();
        }
        else if (_needToUpdateStyle)
        {
            UpdateStyle();
        }
        else if (_needToUpdateSelectionState)
        {
            UpdateSelectionState();
        }

        if (_needToUpdateDepth)
        {
            _needToUpdateDepth = false;
            GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecalculateDepth();
        }
    }

    /// <summary>
    /// Copies made for rendering ignore selection. The item that matches the page view's selected
    /// meta registers its DepthController with the page view. A deselected item clears that
    /// registration only when it holds it, so it cannot wipe another item's controller.
    /// </summary>
    private void HandleSelectingComponentChanged()
    {
        if (IsForRendering)
        {
            return;
        }

        ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta;

        if (ItemMeta.IsSelected)
        {
            Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
        }
        else
        {
            // Reset selected component depth if this one hold it.
            if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }
        }

        _needToUpdateSelectionState = true;
    }

    /// <summary>
    /// The overlay is shown while the item is selected or hovered, and is always hidden on
    /// rendering copies.
    /// </summary>
    private void UpdateSelectionState()
    {
        _needToUpdateSelectionState = false;

        if (IsForRendering)
        {
            _overlayPanel.SetActive(false);
        }
        else
        {
            if (ItemMeta.IsSelected || IsHover)
            {
                _overlayPanel.SetActive(true);
            }
            else
            {
                _overlayPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// After a drag, the content rect is recomputed from the widget's current position and sent
    /// with every current style value unchanged, so only the placement differs.
    /// </summary>
    private void HandleUpdateLayout()
    {
        var metaData = ItemMeta.ItemData;
        Rect contentRect = CalculateContentRect();
        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(metaData, metaData.IsPartSizeGuideUseGlobalStyle,
            contentRect,
            metaData.IsPartSizeGuideUseBackground, metaData.PartSizeGuideBgColor, metaData.IsPartSizeGuideUseBorder,
            metaData.PartSizeGuideBorderColor,
            metaData.PartSizeGuideBorderThickness, metaData.PartSizeGuideBorderRadius, metaData.PartSizeGuideFontFamily,
            metaData.PartSizeGuideFontStyle, metaData.PartSizeGuideFontSize, metaData.PartSizeGuideFontColor,
            metaData.PartSizeGuidePaddingInMm, metaData.PartSizeGuideAssemblyMarginInMm, metaData.PaddingUnit,
            metaData.IsPartSizeGuideUseLengthIndicator, metaData.IsPartSizeGuideUseLengthBackground,
            metaData.PartSizeGuideLengthBgColor, metaData.IsPartSizeGuideUseLengthBorder,
            metaData.PartSizeGuideLengthBorderColor,
            metaData.PartSizeGuideLengthBorderThickness, metaData.PartSizeGuideLengthFontFamily,
            metaData.PartSizeGuideLengthFontStyle, metaData.PartSizeGuideLengthFontSize,
            metaData.PartSizeGuideLengthFontColor, true);
    }

    /// <summary>
    /// Multiplies every pixel size drawn here. Sizes stored back into item data (content rect size,
    /// TextureSizeList, LabelSizeCached) are divided by it, so they stay independent of the scale.
    /// </summary>
    public int ComponentScale { get; set; } = 1;

    /// <summary>
    /// Both flags start true, so the first Update with a meta runs the full build.
    /// </summary>
    private bool _needToUpdateAll = true;
    private bool _needToUpdateStyle = true;

    /// <summary>
    /// Textures must exist before the style pass, because the length-badge and size passes iterate
    /// the container's children.
    /// </summary>
    private void UpdateAll()
    {
        _needToUpdateAll = false;

        UpdateTextures();
        UpdateStyle();
    }

    /// <summary>
    /// Order matters. UpdateLengthIndicator refreshes TextureSizeList, which UpdateSize then reads,
    /// and the font is set before UpdateSize reads the label's size.
    /// </summary>
    private void UpdateStyle()
    {
        _needToUpdateStyle = false;

        UpdateFont();
        UpdateLengthIndicator();
        UpdateSize();
        UpdateSelectionState();

        var metaData = _itemMeta.ItemData;

        // A content rect with zero width or height has never been placed. The widget is parked
        // with its right edge on the main widget's right edge and its bottom at 0, and that
        // position is converted back into the stored rect.
        if (Vertex.FastApproximately(metaData.ContentRect.height, 0f) ||
            Vertex.FastApproximately(metaData.ContentRect.width, 0f))
        {
            _rect.transform.localPosition = new Vector2(
                _mainWidget.width - _rect.width * (1f - _rect.pivotOffset.x),
                _rect.height * _rect.pivotOffset.y);
            metaData.ContentRect = CalculateContentRect();
        }

        // This is the inverse of the position part of CalculateContentRect. Example: x 0.25, main
        // width 800, rect width 200 and pivot x 0.5 give 0.25*800 + 100 = 300.
        _rect.transform.localPosition = new Vector2(
            metaData.ContentRect.x * _mainWidget.width + _rect.width * _rect.pivotOffset.x,
            metaData.ContentRect.y * _mainWidget.height + _rect.height * _rect.pivotOffset.y);

        GetComponent<DepthController>().Refresh();
    }

    /// <summary>
    /// X and y are the rect's lower-left corner as fractions of the main widget. Width and height
    /// are millimetres divided by ComponentScale. Example: local x 300, width 200, pivot 0.5 and
    /// main width 800 give (300 - 100) / 800 = 0.25.
    /// </summary>
    private Rect CalculateContentRect()
    {
        return new Rect(
            (_rect.transform.localPosition.x - _rect.width * _rect.pivotOffset.x) / _mainWidget.width,
            (_rect.transform.localPosition.y - _rect.height * _rect.pivotOffset.y) / _mainWidget.height,
            LengthUnit.ConvertUnitsFromPixelToMili(_rect.width) / ComponentScale,
            LengthUnit.ConvertUnitsFromPixelToMili(_rect.height) / ComponentScale);
    }

    /// <summary>
    /// Old textures and children are destroyed before the null check, so a null meta leaves the
    /// container empty.
    /// </summary>
    private void UpdateTextures()
    {
        DestroyPreviewTextures();
        NGUITools.DestroyChildren(_container.transform);

        if (_itemMeta == null)
        {
            return;
        }

        var itemMetaData = _itemMeta.ItemData;

        CameraControlInfo cameraInfo = new CameraControlInfo
        {
            IsOrthographicMode = true
        };

        // The padding is 4 pixels per unit of ComponentScale, and half of it is passed as the
        // margin correction.
        var paddingInPixel = 4f * ComponentScale;

        foreach (var partData in itemMetaData.Parts)
        {
            var bounds = partData.Model.Bounds;
            var size = bounds.size;
            cameraInfo.RotationForModelZ = 0f;

            // The longest axis is turned to lie horizontally, with ties going to x before z, and
            // size is reordered so that size.x is that longest extent. Example: size (2, 5, 3) has
            // y longest, so the third branch rotates the model about Z and size becomes (5, 3, 2).
            if (size.x >= Mathf.Max(size.y, size.z))
            {
                cameraInfo.Fai = -Mathf.PI / 2;
                cameraInfo.Theta = 0;
                cameraInfo.RotationForModelY = 0;
                cameraInfo.RotationForModelZ = 0;
            }
            else if (size.z >= Mathf.Max(size.x, size.y))
            {
                cameraInfo.Fai = -Mathf.PI / 2;
                cameraInfo.Theta = 0;
                cameraInfo.RotationForModelY = -Mathf.PI / 2;
                cameraInfo.RotationForModelZ = 0;
                size = new Vector3(size.z, size.y, size.x);
            }
            else
            {
                cameraInfo.Fai = 0;
                cameraInfo.Theta = 0;
                cameraInfo.RotationForModelY = 0;
                cameraInfo.RotationForModelZ = -Mathf.PI / 2;
                size = new Vector3(size.y, size.z, size.x);
            }

            var widthAndHeight = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(size, paddingInPixel);
            var previewTexture = RenderTextureGenerator.makeTexture(
                partData,
                (int)widthAndHeight.x,
                (int)widthAndHeight.y,
                false, // isTransparent = false
                true, // correctWidthAndHeight = true
                paddingInPixel / 2, // marginCorrectionInPixel
                cameraInfo,
                false); // useDefaultColor

            Vector2 outputOffsetInPixel;
            // The untrimmed render is destroyed immediately once the trimmed copy exists, and only
            // the trimmed copy is kept.
            Texture texture =
                RenderTextureGenerator.TrimTexture((Texture2D)previewTexture, out outputOffsetInPixel);
            Object.DestroyImmediate(previewTexture, true);
            previewTexture = texture;

            // The shown width is 40% of the longest extent, taken as millimetres and converted to
            // pixels, times ComponentScale, divided by the trimmed width. Example: at scale 1, if
            // 8 mm converts to 30 pixels and the trimmed width is 60, the scale is 0.5.
            var textureScale = LengthUnit.ConvertUnits(size.x * 0.4f,
                                   LengthUnitT.Millimeters, LengthUnitT.Pixels) *
                               ComponentScale / previewTexture.width;

            // One child is created per part, in Parts order; TextureSizeList indexes rely on this
            // order.
            GameObject itemObject = Object.Instantiate(_itemPrefab);
            itemObject.SetActive(true);

            Transform itemTransform = itemObject.transform;
            itemTransform.SetParent(_container.transform);
            itemTransform.localScale = Vector3.one;
            itemTransform.localPosition = Vector3.zero;

            UITexture itemTexture = itemTransform.Find("Texture").GetComponent<UITexture>();
            itemTexture.mainTexture = previewTexture;
            itemTexture.width = previewTexture.width;
            itemTexture.height = previewTexture.height;
            itemTexture.transform.localScale = new Vector2(textureScale, textureScale);
        }
    }

    /// <summary>
    /// Preview textures are created per item and must be destroyed explicitly. Children without a
    /// Texture child or a main texture are skipped, and the null check on _container lets this run
    /// from OnDestroy.
    /// </summary>
    private void DestroyPreviewTextures()
    {
        if (_container == null)
        {
            return;
        }

        foreach (Transform child in _container.transform)
        {
            Transform textureTransform = child.Find("Texture");
            UITexture itemTexture = textureTransform != null ? textureTransform.GetComponent<UITexture>() : null;
            if (itemTexture != null && itemTexture.mainTexture != null)
            {
                Object.Destroy(itemTexture.mainTexture);
                itemTexture.mainTexture = null;
            }
        }
    }

    /// <summary>
    /// A disabled background gives a clear colour, and a disabled border gives zero thickness and a
    /// clear colour. The radius is still scaled.
    /// </summary>
    private void UpdateBackground()
    {
        if (_itemMeta == null)
        {
            return;
        }

        var itemMetaData = _itemMeta.ItemData;

        _background.UpdateTexture(
            _rect.width,
            _rect.height,
            itemMetaData.IsPartSizeGuideUseBackground ? itemMetaData.PartSizeGuideBgColor : Color.clear,
            itemMetaData.IsPartSizeGuideUseBorder ? itemMetaData.PartSizeGuideBorderThickness * ComponentScale : 0,
            itemMetaData.IsPartSizeGuideUseBorder ? itemMetaData.PartSizeGuideBorderColor : Color.clear,
            itemMetaData.PartSizeGuideBorderRadius * ComponentScale,
            false,
            0);

        // Hide when it dose not need to be shown.
        if (!itemMetaData.IsPartSizeGuideUseBackground && !itemMetaData.IsPartSizeGuideUseBorder)
        {
            _background.gameObject.SetActive(false);
        }
        else
        {
            _background.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The font is switched only when its family, style or pixel size differs. The size is then
    /// enforced separately, so the label ends at the scaled size whichever branch ran.
    /// </summary>
    private void UpdateFont()
    {
        if (_itemMeta == null)
        {
            return;
        }

        var itemMetaData = _itemMeta.ItemData;
        var fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(itemMetaData.PartSizeGuideFontSize) *
                       ComponentScale;

        if (!_label.ambigiousFont.name.Equals(itemMetaData.PartSizeGuideFontFamily) ||
            _label.fontStyle != itemMetaData.PartSizeGuideFontStyle || _label.fontSize != fontSize)
        {
            _insFontManager.ChangeFontForLabel(_label, itemMetaData.PartSizeGuideFontFamily,
                itemMetaData.PartSizeGuideFontStyle, fontSize);
        }

        if (_label.fontSize != fontSize)
        {
            _label.fontSize = fontSize;
        }

        _label.color = itemMetaData.PartSizeGuideFontColor;
    }

    /// <summary>
    /// Each container child must have a Texture child and a LengthIndicator with a Label child.
    /// TextureSizeList is padded so the index exists, and it is always overwritten here with the
    /// unscaled, rounded-up displayed size.
    /// </summary>
    private void UpdateLengthIndicator()
    {
        var itemMetaData = _itemMeta.ItemData;
        var childCount = _container.transform.childCount;

        for (var index = 0; index < childCount; index++)
        {
            var child = _container.transform.GetChild(index);

            if (_itemMeta.TextureSizeList.Count <= index)
            {
                _itemMeta.TextureSizeList.Add(Vector2.zero);
            }

            UITexture itemTexture = child.Find("Texture").GetComponent<UITexture>();

            var itemTextureSize = new Vector2(Mathf.CeilToInt(itemTexture.width * itemTexture.transform.localScale.x),
                Mathf.CeilToInt(itemTexture.height * itemTexture.transform.localScale.y));

            _itemMeta.TextureSizeList[index] = itemTextureSize / ComponentScale;

            var lengthIndicatorGameObject = child.Find("LengthIndicator").gameObject;
            lengthIndicatorGameObject.SetActive(itemMetaData.IsPartSizeGuideUseLengthIndicator);

            var lengthIndicatorWidget = lengthIndicatorGameObject.GetComponent<UIWidget>();
            // The badge is a square with sides of the length font size plus 8, scaled. Example:
            // font 10 at scale 2 gives 36 pixels.
            lengthIndicatorWidget.width = (itemMetaData.PartSizeGuideLengthFontSize + 8) * ComponentScale;
            lengthIndicatorWidget.height = (itemMetaData.PartSizeGuideLengthFontSize + 8) * ComponentScale;

            lengthIndicatorGameObject.GetComponent<SBCircle>().UpdateTexture(
                lengthIndicatorWidget.width,
                lengthIndicatorWidget.height,
                itemMetaData.IsPartSizeGuideUseLengthBackground
                    ? itemMetaData.PartSizeGuideLengthBgColor
                    : Color.clear,
                itemMetaData.PartSizeGuideLengthBorderThickness * ComponentScale,
                itemMetaData.IsPartSizeGuideUseLengthBorder ? itemMetaData.PartSizeGuideLengthBorderColor : Color.clear,
                0);

            UILabel lengthIndicatorLabel = lengthIndicatorGameObject.transform.Find("Label").GetComponent<UILabel>();

            // The displayed pixel width is converted to millimetres, divided by 8 and by
            // ComponentScale, and rounded. Example: 64 mm at scale 1 shows 8.
            const int kMillimetersPerStud = 8;
            var widthInPixel = itemTexture.transform.localScale.x * itemTexture.width;
            var widthInMillimeters = LengthUnit.ConvertUnits(
                widthInPixel,
                LengthUnitT.Pixels,
                LengthUnitT.Millimeters);
            lengthIndicatorLabel.text =
                Mathf.RoundToInt(widthInMillimeters / kMillimetersPerStud / ComponentScale).ToString();

            var fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(itemMetaData.PartSizeGuideLengthFontSize) *
                           ComponentScale;
            if (!lengthIndicatorLabel.ambigiousFont.name.Equals(itemMetaData.PartSizeGuideLengthFontFamily) ||
                lengthIndicatorLabel.fontStyle != itemMetaData.PartSizeGuideLengthFontStyle ||
                lengthIndicatorLabel.fontSize != fontSize)
            {
                _insFontManager.ChangeFontForLabel(lengthIndicatorLabel, itemMetaData.PartSizeGuideLengthFontFamily,
                    itemMetaData.PartSizeGuideLengthFontStyle, fontSize);
            }

            if (lengthIndicatorLabel.fontSize != fontSize)
            {
                lengthIndicatorLabel.fontSize = fontSize;
            }

            lengthIndicatorLabel.color = itemMetaData.PartSizeGuideLengthFontColor;

            const float kOffsetFontAdaption = 0.2f;
            // Only Arial moves the label's bottom anchor, down by 20% of the pixel font size;
            // other fonts keep their existing anchor.
            if (itemMetaData.PartSizeGuideLengthFontFamily == "Arial")
            {
                lengthIndicatorLabel.bottomAnchor.absolute = -(int)(fontSize * kOffsetFontAdaption);
            }

            lengthIndicatorGameObject.transform.localScale = Vector3.one;
            // The badge is centred just right of the texture, with a gap of 8 scaled pixels.
            lengthIndicatorGameObject.transform.localPosition = new Vector2(
                widthInPixel + lengthIndicatorWidget.width / 2 +
                8 * ComponentScale, // 8 pixels for Margin-Right in screen
                0);
        }
    }

    /// <summary>
    /// Children are stacked top-down from y = 0, with totalHeight running negative and totalWidth
    /// taking the widest child. The label is placed right of the column, the container is inset by
    /// the padding, and _rect is sized to content plus padding. Finally the background is redrawn
    /// at the new size.
    /// </summary>
    private void UpdateSize()
    {
        if (_itemMeta == null)
        {
            return;
        }

        var itemMetaData = _itemMeta.ItemData;
        var childCount = _container.transform.childCount;

        // The components of the padding vector are read as x = left, y = right, w = top and z =
        // bottom.
        var paddingInPixels = LengthUnit.ConvertUnits(itemMetaData.PartSizeGuidePaddingInMm,
                                  LengthUnitT.Millimeters,
                                  LengthUnitT.Pixels, 3) *
                              ComponentScale;
        var paddingLeft = paddingInPixels.x;
        var paddingRight = paddingInPixels.y;
        var paddingTop = paddingInPixels.w;
        var paddingBottom = paddingInPixels.z;

        var marginPixels = LengthUnit.ConvertUnits(itemMetaData.PartSizeGuideAssemblyMarginInMm,
                               LengthUnitT.Millimeters,
                               LengthUnitT.Pixels, 3) *
                           ComponentScale;

        var totalWidth = 0f;
        var totalHeight = 0f;

        for (var index = 0; index < childCount; index++)
        {
            var child = _container.transform.GetChild(index);
            var childWidget = child.GetComponent<UIWidget>();

            if (_itemMeta.TextureSizeList.Count <= index)
            {
                _itemMeta.TextureSizeList.Add(Vector2.zero);
            }

            // A size is measured only when its entry is still zero. Otherwise the stored, unscaled
            // value is reused and rescaled.
            if (_itemMeta.TextureSizeList[index].Equals(Vector2.zero))
            {
                UITexture itemTexture = child.Find("Texture").GetComponent<UITexture>();

                var itemTextureSize = new Vector2(Mathf.CeilToInt(itemTexture.width * itemTexture.transform.localScale.x),
                    Mathf.CeilToInt(itemTexture.height * itemTexture.transform.localScale.y));

                _itemMeta.TextureSizeList[index] = itemTextureSize / ComponentScale;
            }

            var itemSize = _itemMeta.TextureSizeList[index] * ComponentScale;

            const int kMarginWidth = 10;
            const int kMarginRight = 8;
            // With a length badge, a row is widened by the length font size plus 10 plus 8,
            // scaled. Its height becomes at least the font size, plus 4 when the badge has a
            // border.
            if (itemMetaData.IsPartSizeGuideUseLengthIndicator)
            {
                itemSize += new Vector2(
                    (itemMetaData.PartSizeGuideLengthFontSize + kMarginWidth + kMarginRight) * ComponentScale,
                    0);
            }

            var itemHeight = (int)itemSize.y;

            if (itemMetaData.IsPartSizeGuideUseLengthIndicator)
            {
                itemHeight =
                    Mathf.Max(itemHeight,
                        (itemMetaData.PartSizeGuideLengthFontSize + (itemMetaData.IsPartSizeGuideUseLengthBorder ? 4 : 0)) * ComponentScale);
            }

            childWidget.width = (int)itemSize.x;
            childWidget.height = itemHeight;
            // Each child is centred half its height below the running offset. Example: heights 40
            // and 30 with a y margin of 10 put the first child at -20 and the second at -65, and
            // totalHeight ends at -80.
            childWidget.transform.localPosition = new Vector2(0, totalHeight - Mathf.CeilToInt(itemHeight / 2f));
            totalHeight -= itemHeight;

            // The margin is added only between rows, not after the last one.
            if (index < childCount - 1)
            {
                totalHeight -= marginPixels.y;
            }

            totalWidth = Mathf.Max(totalWidth, childWidget.width);
        }

        // With a single child, the label is right-pivoted and vertically centred with it, and the
        // taller of the two sets the centre line. If the label is taller, the child is moved down
        // to the label's middle. With several children, the label's bottom-right sits at the
        // bottom of the column.
        if (childCount == 1)
        {
            _label.pivot = UIWidget.Pivot.Right;
            UIWidget childWidget = _container.transform.GetChild(0).GetComponent<UIWidget>();
            float labelHalfHeight = _label.height / 2.0f;
            float childHalfHeight = childWidget.height / 2.0f;
            if (childWidget.height > _label.height)
            {
                _label.transform.localPosition = new Vector2(paddingLeft + totalWidth + marginPixels.x + _label.width,
                    -paddingTop - childHalfHeight);
            }
            else
            {
                childWidget.transform.localPosition = new Vector2(0, -labelHalfHeight);
                _label.transform.localPosition = new Vector2(paddingLeft + totalWidth + marginPixels.x + _label.width,
                    -paddingTop - labelHalfHeight);
            }
        }
        else
        {
            _label.pivot = UIWidget.Pivot.BottomRight;
            _label.transform.localPosition = new Vector2(paddingLeft + totalWidth + marginPixels.x + _label.width,
                -paddingTop + totalHeight);
        }

        // The label size is cached in item data only while the cache is zero, unscaled and rounded
        // up with one extra pixel. Later font changes do not update it.
        if(_itemMeta.ItemData.LabelSizeCached.Equals(Vector2.zero))
            _itemMeta.ItemData.LabelSizeCached = new Vector2(Mathf.CeilToInt(_label.localSize.x / ComponentScale + 1f),
                Mathf.CeilToInt(_label.localSize.y / ComponentScale + 1f));

        totalWidth += marginPixels.x + _itemMeta.ItemData.LabelSizeCached.x * ComponentScale;
        // The content is kept at least as tall as the label.
        totalHeight = Mathf.Min(totalHeight, -_label.height);

        // Rounding up keeps the padding and content from being cut off by a fraction of a pixel.
        _container.leftAnchor.absolute = Mathf.CeilToInt(paddingLeft);
        _container.rightAnchor.absolute = Mathf.CeilToInt(-paddingRight);
        _container.bottomAnchor.absolute = Mathf.CeilToInt(paddingBottom);
        _container.topAnchor.absolute = Mathf.CeilToInt(-paddingTop);
        _rect.width = Mathf.CeilToInt(totalWidth + paddingLeft + paddingRight);
        _rect.height = Mathf.CeilToInt(-totalHeight + paddingBottom + paddingTop);

        UpdateBackground();
    }
}
