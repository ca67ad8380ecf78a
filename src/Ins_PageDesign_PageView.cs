/*
 * Hosts the single on-screen page of a page-design editor, keeps the selection state for the
 * current page, slot, step and content item, and adds new content items to the current page.
 * Selection moves upward: choosing a callout arrow or callout step selects its callout, a callout
 * selects its step, a step selects its slot, and a slot makes its page current. Making a page
 * current resets the slot and content selection. Every change is announced through static events.
 * Redraws and screen-size changes only set flags, and Update acts on them from the second frame
 * onward. Zenject supplies services through Init before Start builds the page item and subscribes
 * to events, and OnDestroy removes those subscriptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Script.InstructionMaker;
using Script.InstructionMaker.DataV2;
using Zenject;
using Script;
using Script.LDrawFiles;
using Script.InstructionMaker.PageDesign;
using Script.Services;
using InstructionMaker.PageDesign;
using InstructionMaker.DataV2;

/// <summary>
/// A MonoBehaviour that owns one Ins_PageDesign_PageItem, created at Start, and rebinds it to
/// whichever page meta is current instead of creating one view per page.
/// </summary>
public class Ins_PageDesign_PageView : MonoBehaviour
{
    /// <summary>
    /// Assigned as the last step of Start, so it stays null until the first instance has started,
    /// and a later instance that starts replaces it.
    /// </summary>
    public static Ins_PageDesign_PageView Current;

    [SerializeField] Camera _camera;
    /// <summary>
    /// Its drag target is set to the created page item in getComponents. After every zoom and
    /// scroll it is asked to keep the page inside the visible region.
    /// </summary>
    [SerializeField] UIDragObject _dragObjectForPanningFromPageViewArea;
    /// <summary>
    /// Not serialized: getComponents takes it from the page item prefab instance, so it is null
    /// before Start.
    /// </summary>
    OverlayPanelForPanning _overlayPanelForPanningFromPageItem;
    [SerializeField] OverlayPanelForPanning _overlayPanelForPanningFromPageViewArea;

    #region Pages

    [SerializeField, Tooltip("UI Prefab for items to be displayed on page view")]
    GameObject _pageItemPrefab;

    /// <summary>
    /// Multiplies the scroll delta in HandleMouseScroll. For example, a delta of 0.1 raises the
    /// zoom value by 0.02.
    /// </summary>
    [SerializeField]
    private float ZoomFactor = 0.2f;

    [SerializeField] GameObject _panelForPageItem;
    /// <summary>
    /// The content meta most recently passed to SetSelectedComponent. Its guard compares against
    /// this value to skip repeated selection of the same item.
    /// </summary>
    public Ins_IPageDesign_ContentItemMeta m_currentContentMeta;
    public Ins_PageDesign_PageItemMeta m_currentPageMeta;
    public GameObject m_GameObject_Shadow;
    /// <summary>
    /// Set by HandleScreenSizeChanged and cleared in Update only once instruction data is
    /// available.
    /// </summary>
    private bool m_isNeedHandleScreenSizeChange;
    /// <summary>
    /// Set when a page becomes current or the panel anchors change, and consumed on the next Update
    /// by RedrawAll.
    /// </summary>
    private bool m_isNeedReDrawAll;
    /// <summary>
    /// Makes Update do nothing on its first frame.
    /// </summary>
    private bool m_isStarted;
    [SerializeField] UIWidget m_mainWidget;
    public Ins_PageDesign_ArrowItemMeta m_selectedArrowItemMeta;
    public Ins_PageDesign_BOMItemMeta m_selectedBOMItemMeta;
    public Ins_PageDesign_CalloutArrowItemMeta m_selectedCalloutArrowItemMeta;
    public Ins_PageDesign_CallOutItemMeta m_selectedCallOutItemMeta;
    public Ins_PageDesign_CalloutStepItemMeta m_selectedCalloutStepItemMeta;
    public Ins_PageDesign_ColorGuideItemMeta m_selectedColorGuideItemMeta;

    /// <summary>
    /// Exposed through a getter only and never reassigned, so other code edits this list in place
    /// and then calls NotifySelectingBufferExchangeItemData.
    /// </summary>
    public List<BufferExchangeItemData> m_selectedBufferExchangeItemDataList = new List<BufferExchangeItemData>();
    public Ins_PageDesign_ImageItemMeta m_selectedImageItemMeta;
    public SizeGuideItemMeta m_selectedSizeGuideItemMeta;
    public Ins_PageDesign_SlotItemMeta m_selectedSlotMeta;
    public Ins_PageDesign_StepItemMeta m_selectedStepItemMeta;
    public Ins_PageDesign_TextItemMeta m_selectedTextItemMeta;
    /// <summary>
    /// Written through SelectingComponentType, whose setter may replace the value with Lock.
    /// </summary>
    private SelectingComponentT m_SelectingComponentType;
    public Ins_PageDesign_PageItem PageItem;
    private Ins_PageDesign_PageItem_Factory _pageItemPrefabFactory;
    private IIns_PageDesign_ImageLibrary _imageLibrary;
    private BOMManager _bomManager;

    private ILoadedFileService _loadedFileService;
    
    /// <summary>
    /// Static events outlive any instance, so listeners must unsubscribe themselves. All six are
    /// raised even when the new value is null.
    /// </summary>
    public static event Action OnSelectingCalloutStepChanged;
    public static event Action OnSelectingBufferExchangeChanged;
    public static event Action OnSelectingStepChanged;
    public static event Action OnSelectingSlotChanged;
    public static event Action OnCurrentPageChanged;
    public static event Action OnSelectingComponentChanged;

    #endregion

    #region Handle Selecting Components

    /// <summary>
    /// Whatever value is assigned becomes Lock while the current page's data is locked. Assigning
    /// None on a locked page therefore leaves Lock.
    /// </summary>
    public SelectingComponentT SelectingComponentType
    {
        get { return m_SelectingComponentType; }
        set
        {
            m_SelectingComponentType = value;

            // Handle if the current page is locked or not.
            if (CurrentPageMeta != null && CurrentPageMeta.PageItemData.IsLocked)
            {
                m_SelectingComponentType = SelectingComponentT.Lock;
            }
        }
    }

    public DepthController SelectingComponentDepthController
    {
        get;
        set;
    }

    /// <summary>
    /// Assigning the same value does nothing. A non-null step also selects its parent slot, which
    /// in turn makes that slot's page current, before OnSelectingStepChanged fires.
    /// </summary>
    public Ins_PageDesign_StepItemMeta SelectingStepItemMeta
    {
        get { return m_selectedStepItemMeta; }
        set
        {
            if (m_selectedStepItemMeta == value)
                return;

            m_selectedStepItemMeta = value;

            if (m_selectedStepItemMeta != null)
                SelectingSlotMeta = m_selectedStepItemMeta.ParentSlotMeta;

            OnSelectingStepChanged?.Invoke();
        }
    }

    /// <summary>
    /// A non-null callout pulls its parent step into the selection, and the step carries it up to
    /// the slot and page. This setter raises no event of its own.
    /// </summary>
    public Ins_PageDesign_CallOutItemMeta SelectingCallOutItemMeta
    {
        get { return m_selectedCallOutItemMeta; }
        set
        {
            if (m_selectedCallOutItemMeta == value)
                return;

            m_selectedCallOutItemMeta = value;

            if (m_selectedCallOutItemMeta != null)
                SelectingStepItemMeta = m_selectedCallOutItemMeta.ParentStepMeta;
        }
    }

    /// <summary>
    /// A non-null callout arrow selects its parent callout, which continues up the chain through
    /// step, slot and page.
    /// </summary>
    public Ins_PageDesign_CalloutArrowItemMeta SelectingCalloutArrowItemMeta
    {
        get { return m_selectedCalloutArrowItemMeta; }
        set
        {
            if (m_selectedCalloutArrowItemMeta == value)
                return;

            m_selectedCalloutArrowItemMeta = value;

            if (m_selectedCalloutArrowItemMeta != null)
                SelectingCallOutItemMeta = m_selectedCalloutArrowItemMeta.ParentCalloutMeta;
        }
    }

    /// <summary>
    /// A non-null callout step selects its parent callout first. OnSelectingCalloutStepChanged
    /// fires after the whole upward chain has run.
    /// </summary>
    public Ins_PageDesign_CalloutStepItemMeta SelectingCalloutStepItemMeta
    {
        get { return m_selectedCalloutStepItemMeta; }
        set
        {
            if (m_selectedCalloutStepItemMeta == value)
                return;

            m_selectedCalloutStepItemMeta = value;

            if (m_selectedCalloutStepItemMeta != null)
                SelectingCallOutItemMeta = m_selectedCalloutStepItemMeta.ParentCalloutMeta;

            OnSelectingCalloutStepChanged?.Invoke();
        }
    }

    public List<BufferExchangeItemData> SelectingBufferExchangeItemDataList
    {
        get { return m_selectedBufferExchangeItemDataList; }
    }

    public Ins_PageDesign_ImageItemMeta SelectingImageItemMeta
    {
        get { return m_selectedImageItemMeta; }
        set
        {
            if (m_selectedImageItemMeta == value)
                return;

            m_selectedImageItemMeta = value;
        }
    }

    /// <summary>
    /// The setter is private, so only SetSelectedComponent changes the text selection. Unlike its
    /// neighbours, it has no same-value guard.
    /// </summary>
    public Ins_PageDesign_TextItemMeta SelectingTextItemMeta
    {
        get { return m_selectedTextItemMeta; }
        private set { m_selectedTextItemMeta = value; }
    }

    public Ins_PageDesign_ArrowItemMeta SelectingArrowItemMeta
    {
        get { return m_selectedArrowItemMeta; }
        set
        {
            if (m_selectedArrowItemMeta == value)
                return;

            m_selectedArrowItemMeta = value;
        }
    }

    public SizeGuideItemMeta SelectingSizeGuideItemMeta
    {
        get { return m_selectedSizeGuideItemMeta; }
        set
        {
            if (m_selectedSizeGuideItemMeta == value)
                return;

            m_selectedSizeGuideItemMeta = value;
        }
    }

    public Ins_PageDesign_ColorGuideItemMeta SelectingColorGuideItemMeta
    {
        get { return m_selectedColorGuideItemMeta; }
        set
        {
            if (m_selectedColorGuideItemMeta == value)
                return;

            m_selectedColorGuideItemMeta = value;
        }
    }

    /// <summary>
    /// Selecting a BOM also sets the component type to BOM through SelectingComponentType. On a
    /// locked page that type becomes Lock.
    /// </summary>
    public Ins_PageDesign_BOMItemMeta SelectingBOMItemMeta
    {
        get { return m_selectedBOMItemMeta; }
        set
        {
            if (m_selectedBOMItemMeta == value)
                return;

            m_selectedBOMItemMeta = value;

            if (m_selectedBOMItemMeta != null)
                SelectingComponentType = SelectingComponentT.BOM;
        }
    }

    #endregion

    #region User served

    /// <summary>
    /// Reading is not free of side effects. With nothing selected and a current page that has
    /// slots, the getter selects slot 0, which marks it selected and raises OnSelectingSlotChanged.
    /// It returns null only when there is no current page or that page has no slots.
    /// </summary>
    public Ins_PageDesign_SlotItemMeta SelectingSlotMeta
    {
        get
        {
            if (m_selectedSlotMeta == null)
            {
                if (this.CurrentPageMeta != null && this.CurrentPageMeta.SlotMetaList.Count > 0)
                {
                    SelectingSlotMeta = this.CurrentPageMeta.SlotMetaList[0];
                }
            }

            return m_selectedSlotMeta;
        }
        set
        {
            // Keeps the slot IsSelected flags consistent: only the slot held here is flagged.
            // Setting null unflags the old slot and leaves the current page unchanged.
            if (m_selectedSlotMeta == value)
                return;

            // Dim out previously selected slot
            if (m_selectedSlotMeta != null)
            {
                m_selectedSlotMeta.IsSelected = false;
            }

            m_selectedSlotMeta = value;

            // Highlight currently selected slot
            if (m_selectedSlotMeta != null)
            {
                m_selectedSlotMeta.IsSelected = true;
            }


            // When a slog meta is selected, its parent page also changes to be selected.
            if (m_selectedSlotMeta != null)
            {
                CurrentPageMeta = m_selectedSlotMeta.ParentPageMeta;
            }

            OnSelectingSlotChanged?.Invoke();
        }
    }

    /// <summary>
    /// Assigning the same page does nothing. A different page is unflagged and the new one flagged,
    /// the slot and content selection are reset, and a non-null page schedules a redraw for the
    /// next Update.
    /// </summary>
    public Ins_PageDesign_PageItemMeta CurrentPageMeta
    {
        get { return m_currentPageMeta; }
        set
        {
            if (m_currentPageMeta == value)
                return;
            if (m_currentPageMeta != null)
                m_currentPageMeta.IsSelected = false;
            m_currentPageMeta = value;
            // Clearing the slot here lets the SelectingSlotMeta getter later fall back to the
            // first slot of the new page.
            SelectingSlotMeta = null;
            SetSelectedComponent(null, SelectingComponentT.None);
            if (m_currentPageMeta != null)
            {
                m_currentPageMeta.IsSelected = true;
                m_isNeedReDrawAll = true;
            }

            OnCurrentPageChanged?.Invoke();
        }
    }

    #endregion

    /// <summary>
    /// Only call this after user clicked open file successfully or started a new document
    /// </summary>
    public void SetPanelVisibility(bool isShowNavigator, bool isShowInspector)
    {
        // Falls back to the widget on this GameObject when none was assigned in the inspector.
        if (m_mainWidget == null)
            m_mainWidget = GetComponent<UIWidget>();

        // Left anchor is calculated based on preset width of Navigator, which is 300
        m_mainWidget.leftAnchor.absolute = isShowNavigator ? 300 : 0;
        // Right anchor value is NEGATIVE!
        m_mainWidget.rightAnchor.absolute = isShowInspector ? -300 : 0;

        // The anchors change the area the page fits in, so the page size is recomputed on the next
        // Update.
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Keeps the current content meta and changes only the type. Because the meta is unchanged, the
    /// guard below returns early for non-step content unless the type is currently Lock or None.
    /// </summary>
    public void SetSelectedComponent(SelectingComponentT componentType)
    {
        SetSelectedComponent(m_currentContentMeta, componentType);
    }

    /// <summary>
    /// Central selection routine. The depthController argument is accepted but not read here.
    /// </summary>
    public void SetSelectedComponent(Ins_IPageDesign_ContentItemMeta meta, SelectingComponentT componentType = SelectingComponentT.None, DepthController depthController = null)
    {
        // Only send re-select command while the selection of specific component type.
        if (m_currentContentMeta == meta)
        {
            // Same meta again: a step is ignored only if the type also matches, so callers can
            // move between step sub-types. Any other meta, including null, is ignored while a real
            // type is selected. For example, with an image selected, calling again with that image
            // returns at once, but after a switch to Lock the same call goes through.
            if (meta is Ins_PageDesign_StepItemMeta)
            {
                if (m_SelectingComponentType == componentType)
                {
                    return;
                }
            }
            else
            {
                if (m_SelectingComponentType != SelectingComponentT.Lock && m_SelectingComponentType != SelectingComponentT.None)
                {
                    return;
                }
            }
        }

        // Full clear path: every per-type selection is nulled, including the callout chain, while
        // the slot and page stay. On a locked page the type ends as Lock.
        if (meta == null && componentType == SelectingComponentT.None)
        {
            SelectingStepItemMeta = null;
            SelectingImageItemMeta = null;
            SelectingTextItemMeta = null;
            SelectingArrowItemMeta = null;
            SelectingSizeGuideItemMeta = null;
            SelectingColorGuideItemMeta = null;
            SelectingBOMItemMeta = null;
            SelectingCallOutItemMeta = null;
            SelectingCalloutArrowItemMeta = null;
            SelectingCalloutStepItemMeta = null;
            m_currentContentMeta = null;
            SelectingComponentType = SelectingComponentT.None;
            OnSelectingComponentChanged?.Invoke();
            return;
        }

        // Dispatch by runtime type on a new meta. Every branch except step overrides the caller's
        // componentType, so a step keeps the caller's sub-type, such as StepPrview or StepNumber.
        if (m_currentContentMeta != meta)
        {
            m_currentContentMeta = meta;

            if (meta is Ins_PageDesign_StepItemMeta)
            {
                SelectingStepItemMeta = meta as Ins_PageDesign_StepItemMeta;
            }
            else if (meta is Ins_PageDesign_CallOutItemMeta)
            {
                SelectingCallOutItemMeta = meta as Ins_PageDesign_CallOutItemMeta;
                componentType = SelectingComponentT.CallOut;
            }
            else if (meta is Ins_PageDesign_CalloutStepItemMeta)
            {
                SelectingCalloutStepItemMeta = meta as Ins_PageDesign_CalloutStepItemMeta;
                componentType = SelectingComponentT.CallOutStep;
            }
            else if (meta is Ins_PageDesign_CalloutArrowItemMeta)
            {
                SelectingCalloutArrowItemMeta = meta as Ins_PageDesign_CalloutArrowItemMeta;
                componentType = SelectingComponentT.CallOutArrow;
            }
            else if (meta is Ins_PageDesign_ImageItemMeta)
            {
                SelectingImageItemMeta = meta as Ins_PageDesign_ImageItemMeta;
                componentType = SelectingComponentT.Image;
            }
            else if (meta is Ins_PageDesign_TextItemMeta)
            {
                SelectingTextItemMeta = meta as Ins_PageDesign_TextItemMeta;
                componentType = SelectingComponentT.Text;
            }
            else if (meta is Ins_PageDesign_ArrowItemMeta)
            {
                SelectingArrowItemMeta = meta as Ins_PageDesign_ArrowItemMeta;
                componentType = SelectingComponentT.Arrow;
            }
            else if (meta is SizeGuideItemMeta)
            {
                SelectingSizeGuideItemMeta = meta as SizeGuideItemMeta;
                componentType = SelectingComponentT.SizeGuide;
            }
            else if (meta is Ins_PageDesign_ColorGuideItemMeta)
            {
                SelectingColorGuideItemMeta = meta as Ins_PageDesign_ColorGuideItemMeta;
                componentType = SelectingComponentT.ColorGuide;
            }
            else if (meta is Ins_PageDesign_BOMItemMeta)
            {
                SelectingBOMItemMeta = meta as Ins_PageDesign_BOMItemMeta;
                componentType = SelectingComponentT.BOM;
            }
        }

        // Applied after the dispatch so that the upward selection chain has run first. The setter
        // may turn the value into Lock.
        SelectingComponentType = componentType;

        // Drops every single-type selection that does not match the final type, so at most one of
        // them survives. A callout is kept for all three callout types. The step selection is
        // never cleared here, so a step stays selected alongside image or text content.
        if (m_SelectingComponentType != SelectingComponentT.CallOut &&
            m_SelectingComponentType != SelectingComponentT.CallOutArrow &&
            m_SelectingComponentType != SelectingComponentT.CallOutStep)
        {
            SelectingCallOutItemMeta = null;
        }

        if (m_SelectingComponentType != SelectingComponentT.Image)
            SelectingImageItemMeta = null;

        if (m_SelectingComponentType != SelectingComponentT.Text)
            SelectingTextItemMeta = null;

        if (m_SelectingComponentType != SelectingComponentT.Arrow)
            SelectingArrowItemMeta = null;

        if (m_SelectingComponentType != SelectingComponentT.SizeGuide)
            SelectingSizeGuideItemMeta = null;

        if (m_SelectingComponentType != SelectingComponentT.ColorGuide)
            SelectingColorGuideItemMeta = null;

        if (m_SelectingComponentType != SelectingComponentT.BOM)
            SelectingBOMItemMeta = null;

        OnSelectingComponentChanged?.Invoke();
    }

    /// <summary>
    /// Lets code that edits SelectingBufferExchangeItemDataList in place raise the static event.
    /// </summary>
    public void NotifySelectingBufferExchangeItemData()
    {
        OnSelectingBufferExchangeChanged?.Invoke();
    }

    /// <summary>
    /// Raises OnSelectingStepChanged without changing the selection, for example after other code
    /// edits the selected step's data.
    /// </summary>
    public void NotifySelectingStepChanged()
    {
        OnSelectingStepChanged?.Invoke();
    }

    void ClearSelection()
    {
        SelectingStepItemMeta = null;
    }

    /// <summary>
    /// Applies the zoom value as a uniform x/y scale. The page is then constrained so that zooming
    /// out of view cannot lose it.
    /// </summary>
    void HandleZoomScaleChanged()
    {
        float scale = _insPageDesignZoomController.ZoomValue;
        PageItem.transform.localScale = new Vector3(scale, scale, 0);

        _dragObjectForPanningFromPageViewArea.ConstrainInVisibleRegion(true, true);
    }

    /// <summary>
    /// getComponents leaves the page item inactive, so this is the point where the page first
    /// becomes visible.
    /// </summary>
    public void SetPageSize(Vector2 pageSize, Vector4 pageMargins)
    {
        PageItem.AdjustPageSize(pageSize, pageMargins);
        PageItem.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only flags the change. Update recomputes the page size once instruction data is available.
    /// </summary>
    void HandleScreenSizeChanged()
    {
        m_isNeedHandleScreenSizeChange = true;
    }

    /// <summary>
    /// Add an image to the current page meta at currently selected Slot. 
    /// </summary>
    /// <param name="filePath"></param>
    public void AddImageToSelectingSlot(string filePath, bool selectAfterInsert = true)
    {
        // A missing file is ignored silently. Otherwise the whole file is read into memory, and
        // the item keeps the default ContentRect.
        if (!System.IO.File.Exists(filePath))
            return;

        byte[] cachedImageData = System.IO.File.ReadAllBytes(filePath);

        var newImageData = new Ins_ImageItemData();
        newImageData.CachedImageData = cachedImageData;
        AddImageToSelectingSlot(newImageData, selectAfterInsert);
    }

    /// <summary>
    /// Add an image from library folder to the current page meta at currently selected Slot. 
    /// </summary>
    /// <param name="imageName"></param>
    /// <param name="scale"></param>
    /// <param name="selectAfterInsert"></param>
    public void AddImageFromLibraryToSelectingSlot(string imageName, float scale = 1, bool selectAfterInsert = true,
        float initialPosX = 0.5f, float initialPosY = 0.5f)
    {
        // The size comes from the texture's pixel size times scale, converted by
        // ConvertUnitsFromPixelToMili. For example, a 400 px wide texture at scale 0.5 gives the
        // converted value of 200 px. The position defaults to 0.5, 0.5.
        Texture2D texture = _imageLibrary.LoadTexture(imageName);
        byte[] cachedImageData = _imageLibrary.GetLibraryImageBytes(imageName);
        Ins_ImageItemData imageData = new Ins_ImageItemData();
        imageData.CachedImageData = cachedImageData;
        imageData.ContentRect = new Rect(initialPosX, initialPosY
            , Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(texture.width * scale)
            , Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(texture.height * scale));

        AddImageToSelectingSlot(imageData, selectAfterInsert);
    }


    /// <summary>
    /// Add an image to the current page meta at currently selected Slot. 
    /// This works based on the imageData param.
    /// </summary>
    /// <param name="imageData"></param>
    public void AddImageToSelectingSlot(Ins_ImageItemData imageData = null, bool selectAfterInsert = true)
    {
        // Requires a current page with at least one slot, because SelectingSlotMeta is
        // dereferenced and may first auto-select slot 0.
        if (imageData == null)
        {
            imageData = new Ins_ImageItemData();
        }

        var slotMeta = SelectingSlotMeta;
        // Content in a step slot is parented to that step's GUID, and anything else to the page's
        // GUID. PageItem.ItemMeta matches CurrentPageMeta only after the next Update has run
        // RedrawAll.
        imageData.ParentGUID = slotMeta.IsForStep ? slotMeta.SlotData.StepItemData.GUID : PageItem.ItemMeta.PageItemData.GUID;

        // The data is registered with the wrapper before the page meta builds a view meta for it.
        // The cast assumes AddContent returns an image meta for image data.
        _belleMexWrapper.Ins_PageDesign_AddContentItem(PageItem.ItemMeta.PageItemData.ParentInsData, imageData);

        var meta = (Ins_PageDesign_ImageItemMeta)CurrentPageMeta.AddContent(imageData);
        meta.IsSelected = true;

        // Assigned after AddContent, so the scan already includes the new item.
        imageData.Depth = GetDepthForNewContent();

        if (selectAfterInsert)
        {
            SetSelectedComponent(meta, SelectingComponentT.Image);
        }

        // Raised after selection so that listeners see the new item already selected.
        CurrentPageMeta.NotifyContentItemsChanged();
    }

    /// <summary>
    /// Add a TextItemData to the page content list of current selecting page.
    /// </summary>
    /// <param name="textData"></param>
    public void AddTextItem(Ins_TextItemData textData = null)
    {
        // Follows the same parent, registration and depth sequence as images. The new text starts
        // in editing mode and is always selected.
        if (textData == null)
        {
            textData = new Ins_TextItemData();
        }

        var slotMeta = SelectingSlotMeta;
        textData.ParentGUID = slotMeta.IsForStep ? slotMeta.SlotData.StepItemData.GUID : PageItem.ItemMeta.PageItemData.GUID;

        _belleMexWrapper.Ins_PageDesign_AddContentItem(PageItem.ItemMeta.PageItemData.ParentInsData, textData);

        var meta = (Ins_PageDesign_TextItemMeta)CurrentPageMeta.AddContent(textData);
        meta.IsEditing = true;

        textData.Depth = GetDepthForNewContent();
        SetSelectedComponent(meta, SelectingComponentT.Text);

        CurrentPageMeta.NotifyContentItemsChanged();
    }

    /// <summary>
    /// Add an arrow to the page content list of current selecting page.
    /// </summary>
    /// <param name="arrowData"></param>
    public void AddArrow(Ins_ArrowItemData arrowData = null)
    {
        // Follows the same sequence as images, but the arrow is always selected after insertion.
        if (arrowData == null)
        {
            arrowData = new Ins_ArrowItemData();
        }

        var slotMeta = SelectingSlotMeta;
        arrowData.ParentGUID = slotMeta.IsForStep ? slotMeta.SlotData.StepItemData.GUID : PageItem.ItemMeta.PageItemData.GUID;

        _belleMexWrapper.Ins_PageDesign_AddContentItem(PageItem.ItemMeta.PageItemData.ParentInsData , arrowData);

        var meta = (Ins_PageDesign_ArrowItemMeta)CurrentPageMeta.AddContent(arrowData);
        meta.IsSelected = true;
        arrowData.Depth = GetDepthForNewContent();

        SetSelectedComponent(meta, SelectingComponentT.Arrow);

        CurrentPageMeta.NotifyContentItemsChanged();
    }

    /// <summary>
    /// Adding SizeGuide to page content list of current selecting page.
    /// </summary>
    public void AddSizeGuideToSelectingPage()
    {
        // The dialog answers asynchronously. A null or empty part list means the user cancelled,
        // and nothing is added. Otherwise the item is built from the parts and
        // Ins_InsData.Current.
        var dialog = Ins_PageDesign_SizeGuideSelectionDialog.Instantiate();
        dialog.Closed += (List<LDrawPart> ret) =>
        {
            if (ret == null || ret.Count <= 0)
            {
                return;
            }

            var itemData = new SizeGuideItemData(ret, Ins_InsData.Current);
            AddSizeGuideToSelectingPage(itemData: itemData);
        };
    }

    /// <summary>
    /// Unlike images and text, listeners are notified before the new item is selected.
    /// </summary>
    public void AddSizeGuideToSelectingPage(SizeGuideItemData itemData)
    {
        var slotMeta = SelectingSlotMeta;
        itemData.ParentGUID = slotMeta.IsForStep ? slotMeta.SlotData.StepItemData.GUID : PageItem.ItemMeta.PageItemData.GUID;

        _belleMexWrapper.Ins_PageDesign_AddContentItem(PageItem.ItemMeta.PageItemData.ParentInsData, itemData);

        var meta = (SizeGuideItemMeta)CurrentPageMeta.AddContent(itemData);

        meta.IsSelected = true;

        itemData.Depth = GetDepthForNewContent();
        CurrentPageMeta.NotifyContentItemsChanged();
        SetSelectedComponent(meta, SelectingComponentT.SizeGuide);
    }

    /// <summary>
    /// Adding ColorGuide to page content list of current selecting page.
    /// </summary>
    public void AddColorGuideToSelectingPage()
    {
        var dialog = Ins_PageDesign_ColorGuideSelectionDialog.Instantiate();
        dialog.onClose = (List<ColorGuidePartInfo> partInfoList) =>
        {
            if (partInfoList != null && partInfoList.Count > 0)
            {
                var itemData = new Ins_ColorGuideItemData(partInfoList);

                AddColorGuideToSelectingPage(itemData);
            }
        };
    }

    /// <summary>
    /// Adds through the selected slot's AddContent rather than the page's. This path does not set
    /// ParentGUID, call the wrapper or raise NotifyContentItemsChanged.
    /// </summary>
    public void AddColorGuideToSelectingPage(Ins_ColorGuideItemData itemData)
    {
        var meta = (Ins_PageDesign_ColorGuideItemMeta)SelectingSlotMeta.AddContent(itemData);

        meta.IsSelected = true;

        itemData.Depth = GetDepthForNewContent();
        SetSelectedComponent(meta, SelectingComponentT.ColorGuide);
    }

    /// <summary>
    /// Adding BOM to page content list of current selecting page.
    /// </summary>
    public void AddBOMToSelectingPage()
    {
        // The ID is taken from the manager and the data is registered before the meta exists. The
        // parts list is filled only after AddContent.
        var itemData = new Ins_BOMItemData();
        itemData.ID =_bomManager.GenerateID;
        _bomManager.Register(itemData);
        var meta = (Ins_PageDesign_BOMItemMeta)SelectingSlotMeta.AddContent(itemData);


        _bomManager.GetPartsList(itemData);

        meta.IsSelected = true;

        itemData.Depth = GetDepthForNewContent();
        SetSelectedComponent(meta, SelectingComponentT.BOM);
    }

    /// <summary>
    /// Returns one more than the largest depth found across every slot of the current page. For
    /// example, depths 2, 5 and 3 give 6. An empty page, or one whose depths are all 0 or below,
    /// gives 1. Types not listed leave newDepth at the previous item's value, which cannot raise
    /// the maximum.
    /// </summary>
    int GetDepthForNewContent()
    {
        int newDepth = 0;
        int maxDepth = 0;

        foreach (Ins_PageDesign_SlotItemMeta meta in CurrentPageMeta.SlotMetaList)
        {
            foreach (var contentItemMeta in meta.Contents.ContentsList)
            {
                if (contentItemMeta is Ins_PageDesign_CallOutItemMeta)
                {
                    newDepth = ((Ins_PageDesign_CallOutItemMeta)contentItemMeta).ItemData.Depth;
                }
                else if (contentItemMeta is Ins_PageDesign_ImageItemMeta)
                {
                    newDepth = ((Ins_PageDesign_ImageItemMeta)contentItemMeta).ItemData.Depth;
                }
                else if (contentItemMeta is Ins_PageDesign_TextItemMeta)
                {
                    newDepth = ((Ins_PageDesign_TextItemMeta)contentItemMeta).ItemData.Depth;
                }
                else if (contentItemMeta is Ins_PageDesign_ArrowItemMeta)
                {
                    newDepth = ((Ins_PageDesign_ArrowItemMeta)contentItemMeta).ItemData.Depth;
                }
                else if (contentItemMeta is SizeGuideItemMeta)
                {
                    newDepth = ((SizeGuideItemMeta)contentItemMeta).ItemData.Depth;
                }
                else if (contentItemMeta is Ins_PageDesign_ColorGuideItemMeta)
                {
                    newDepth = ((Ins_PageDesign_ColorGuideItemMeta)contentItemMeta).ItemData.Depth;
                }
                else if (contentItemMeta is Ins_PageDesign_BOMItemMeta)
                {
                    newDepth = ((Ins_PageDesign_BOMItemMeta)contentItemMeta).ItemData.Depth;
                }

                if (newDepth > maxDepth)
                {
                    maxDepth = newDepth;
                }
            }
        }

        maxDepth++;

        return maxDepth;
    }

    /// <summary>
    /// Without a current page there is nothing to draw. The page size and margins are read in
    /// pixels, and SetPageSize also shows the page item before it is bound to the page meta and its
    /// page number.
    /// </summary>
    void RedrawAll()
    {
        if (m_currentPageMeta == null)
            return; // We don't have a loaded document

        Ins_InsData insData;
        if (!_loadedFileService.LoadedFile.TryGetInsData(out insData))
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        var pageSetupData = insData.PageSetupData;
        SetPageSize(pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels),
            pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels));


        PageItem.ItemMeta = m_currentPageMeta;
        PageItem.PageNumber(m_currentPageMeta.PageNum);
    }

    /// <summary>
    /// Driven by the page card list. The lock handler is detached from the old page before the page
    /// changes so that it never stays attached to two pages. The lock state is then applied at
    /// once.
    /// </summary>
    void HandleCurrentPageChanged()
    {
        if (CurrentPageMeta != null)
            CurrentPageMeta.OnLockChanged -= HandlePageLockStateChanged;

        // Assigning here resets the slot and content selection through the CurrentPageMeta setter.
        CurrentPageMeta = Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta.PageItemMeta;
        SelectingStepItemMeta = null;

        if (CurrentPageMeta != null)
            CurrentPageMeta.OnLockChanged += HandlePageLockStateChanged;

        HandlePageLockStateChanged();
    }

    /// <summary>
    /// Runs on every page change and every lock toggle. A locked page forces the Lock type and
    /// shows the shadow object. An unlocked page hides the shadow and clears the whole content
    /// selection.
    /// </summary>
    private void HandlePageLockStateChanged()
    {
        if (CurrentPageMeta != null && CurrentPageMeta.PageItemData.IsLocked)
        {
            SetSelectedComponent(null, SelectingComponentT.Lock);
            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_GameObject_Shadow.SetActive(false);
            SetSelectedComponent(null, SelectingComponentT.None);
        }
    }

    /// <summary>
    /// Lock is forced by SelectingComponentType while a page is locked. StepPrview, PartList,
    /// StepNumber and SubmodelPreview reach the state only as caller-supplied types for step metas.
    /// </summary>
    public enum SelectingComponentT
    {
        None,
        StepPrview,
        PartList,
        StepNumber,
        SubmodelPreview,
        CallOut,
        CallOutArrow,
        CallOutStep,
        Image,
        Text,
        Arrow,
        SizeGuide,
        ColorGuide,
        BOM,
        Lock,
        BufferExchange
    }

    private BelleMexWrapper _belleMexWrapper;

    #region Component setting

    /// <summary>
    /// Needs the factory from Init. The page item is centred on this widget, given unit scale and
    /// kept inactive until SetPageSize. Both overlay panels share the same hover, press and menu
    /// handlers.
    /// </summary>
    void getComponents()
    {
        var pageItemObject = _pageItemPrefabFactory.Create(_pageItemPrefab).gameObject;
        pageItemObject.transform.SetParent(_panelForPageItem.transform);
        pageItemObject.transform.localPosition = GetComponent<UIWidget>().localCenter;
        pageItemObject.transform.localScale = Vector3.one;

        PageItem = pageItemObject.GetComponent<Ins_PageDesign_PageItem>();
        _overlayPanelForPanningFromPageItem = PageItem.GetComponent<OverlayPanelForPanning>();
        PageItem.gameObject.SetActive(false);

        _dragObjectForPanningFromPageViewArea.target = pageItemObject.transform;

        _overlayPanelForPanningFromPageItem.onHover += HandleHoverOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageItem.onPress += HandlePressOnOverlayPanelsForPanning;

        _overlayPanelForPanningFromPageViewArea.onHover += HandleHoverOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageViewArea.onPress += HandlePressOnOverlayPanelsForPanning;

        _overlayPanelForPanningFromPageItem.PopupListRoot.onSelectMenuItem += HandleSelectMenuItemForPanning;
        _overlayPanelForPanningFromPageViewArea.PopupListRoot.onSelectMenuItem += HandleSelectMenuItemForPanning;
    }

    void HandleSelectMenuItemForPanning(SBMenuItem item)
    {
        // Matches the menu item's OriginalText exactly, so a change to that text stops this reset
        // to zoom 1.
        if (item.OriginalText == "Zoom to 100%")
        {
            _insPageDesignZoomController.TrySetZoomValue(1);
        }
    }

    void HandleChangeToolMode(ToolModeT changedToolMode)
    {
        // Both panning overlays are active only in the Hand tool mode.
        _overlayPanelForPanningFromPageItem.SetActive(changedToolMode == ToolModeT.Hand);
        _overlayPanelForPanningFromPageViewArea.SetActive(changedToolMode == ToolModeT.Hand);
    }

    void initEventHandler()
    {
        _preferences.onScreenSizeChanged += HandleScreenSizeChanged;
        _preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
        Ins_PageDesign_PageCardList.onChangedCurrentPageCard += HandleCurrentPageChanged;
        Ins_PageDesign_PageCardList.onChangedMultipleSelection += UpdatePageStackedEffects;
        _insPageDesignZoomController.ZoomValueChanged += HandleZoomScaleChanged;
        UICamera.onScroll += HandleMouseScroll;
    }

    /// <summary>
    /// Zooms around the cursor. The vector from the mouse to the page centre is scaled by new zoom
    /// over old zoom, so the point under the cursor stays put. For example, a centre 100 px right
    /// of the mouse at zoom 1 lands 150 px right at zoom 1.5.
    /// </summary>
    void HandleMouseScroll(GameObject obj, float delta)
    {
        if (_camera == null)
            return;

        var originPageCenter = _camera.WorldToScreenPoint(PageItem.transform.position);
        var mousePos = Input.mousePosition;
        var pageCenter2Mouse = originPageCenter - mousePos;

        var previousScale = _insPageDesignZoomController.ZoomValue;
        // The zoom changes only when the scrolled object lies under this transform. For other
        // objects the ratio is 1 and the page is only re-placed and constrained.
        var parent = obj.transform;
        while (parent.parent != null)
        {
            if (parent == transform)
            {
                _insPageDesignZoomController.TrySetZoomValue(_insPageDesignZoomController.ZoomValue + delta * ZoomFactor);
                break;
            }

            parent = parent.parent;
        }

        var newScale = _insPageDesignZoomController.ZoomValue;
        var newCenter2Mouse = pageCenter2Mouse * newScale / previousScale;
        var newPageCenter = _camera.ScreenToWorldPoint(newCenter2Mouse + Input.mousePosition);

        if (PageItem != null)
            PageItem.transform.position = newPageCenter;

        _dragObjectForPanningFromPageViewArea.ConstrainInVisibleRegion(true, true);
    }

    void HandleHoverOnOverlayPanelsForPanning(bool isOver)
    {
        // The request is keyed by this instance, so OnDestroy can release it with the same key.
        MouseCursorManager.Current.SubscribeToUseDedicatedCursor(isOver, this);
    }

    void HandlePressOnOverlayPanelsForPanning(bool isOver)
    {
        // Shows the grab cursor while pressed and returns to the open hand on release.
        MouseCursorManager.Current.UpdateState(
            isOver ? MouseCursorManager.MouseState.Hand_Grab : MouseCursorManager.MouseState.Hand_Default);
    }

    void OnClick()
    {
        // Clear Inspector UI (including input editboxes and labels.)
        SetSelectedComponent(null);
    }

    #endregion

    /// <summary>
    /// Mirrors the subscriptions made in initEventHandler and getComponents. It also releases the
    /// dedicated cursor and detaches the lock handler from the current page.
    /// </summary>
    void OnDestroy()
    {
        _preferences.onScreenSizeChanged -= HandleScreenSizeChanged;
        _preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
        Ins_PageDesign_PageCardList.onChangedCurrentPageCard -= HandleCurrentPageChanged;
        Ins_PageDesign_PageCardList.onChangedMultipleSelection -= UpdatePageStackedEffects;
        _insPageDesignZoomController.ZoomValueChanged -= HandleZoomScaleChanged;

        if (_overlayPanelForPanningFromPageItem != null)
        {
            _overlayPanelForPanningFromPageItem.PopupListRoot.onSelectMenuItem -= HandleSelectMenuItemForPanning;
            _overlayPanelForPanningFromPageItem.onHover -= HandleHoverOnOverlayPanelsForPanning;
            _overlayPanelForPanningFromPageItem.onPress -= HandlePressOnOverlayPanelsForPanning;
        }

        if (_overlayPanelForPanningFromPageViewArea != null)
        {
            _overlayPanelForPanningFromPageViewArea.onHover -= HandleHoverOnOverlayPanelsForPanning;
            _overlayPanelForPanningFromPageViewArea.onPress -= HandlePressOnOverlayPanelsForPanning;
        }

        if (MouseCursorManager.Current != null)
            MouseCursorManager.Current.SubscribeToUseDedicatedCursor(false, this);

        UICamera.onScroll -= HandleMouseScroll;

        if (CurrentPageMeta != null)
            CurrentPageMeta.OnLockChanged -= HandlePageLockStateChanged;
    }

    /// <summary>
    /// Clears any selection before the page item exists, while CurrentPageMeta is still unset. The
    /// page item is built before handlers are attached, and Current is published last.
    /// </summary>
    void Start()
    {
        SetSelectedComponent(null);
        SelectionManager.Instance.clearSelection();
        getComponents();
        initEventHandler();
        Current = this;
    }

    /// <summary>
    /// Skips the first frame entirely.
    /// </summary>
    void Update()
    {
        if (!m_isStarted)
        {
            // First time started!
            m_isStarted = true;
            return;
        }

        if (m_isNeedReDrawAll)
        {
            // The flag is cleared before drawing, so a page change made during RedrawAll schedules
            // another pass.
            m_isNeedReDrawAll = false;
            RedrawAll();
        }

        if (m_isNeedHandleScreenSizeChange)
        {
            Ins_InsData insData;
            // The screen-size flag stays set when no instruction data is loaded, so this check and
            // its error repeat on every frame until data exists.
            if (!_loadedFileService.LoadedFile.TryGetInsData(out insData))
            {
                Debug.LogError("No instruction data found in the loaded file.");
                return;
            }

            m_isNeedHandleScreenSizeChange = false;

            var pageSetupData = insData.PageSetupData;
            SetPageSize(pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels),
                pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels));
        }
    }

    /// <summary>
    /// Forwarded only after SetPageSize has activated the page item. The list is passed on by
    /// reference unchanged.
    /// </summary>
    public void UpdatePageStackedEffects(ref List<Ins_PageDesign_PageCardItemMeta> selectedPageCardItemMetas)
    {
        if (PageItem.gameObject.activeSelf)
        {
            PageItem.UpdatePageStackedEffects(ref selectedPageCardItemMetas);
        }
    }

    /// <summary>
    /// Zenject method injection. It has to run before Start, because getComponents uses the
    /// injected factory.
    /// </summary>
    [Inject]
    public void Init(Ins_PageDesign_PageItem_Factory pageItemFactory,
        BOMManager bomManager,
        BelleMex belleMex,
        Ins_PageDesignZoomController insPageDesignZoomController,
        Preferences preferences,
        ILoadedFileService loadedFileService,
        BelleMexWrapper belleMexWrapper,
        IIns_PageDesign_ImageLibrary imageLibrary)
    {
        _pageItemPrefabFactory = pageItemFactory;
        _bomManager = bomManager;
        _loadedFileService = loadedFileService;
        _insPageDesignZoomController = insPageDesignZoomController;
        _preferences = preferences;
        _belleMexWrapper = belleMexWrapper;
        _imageLibrary = imageLibrary;
    }

    /// <summary>
    /// Assigned in Init and used for zoom scale, the zoom menu item and scroll zooming.
    /// </summary>
    private Ins_PageDesignZoomController _insPageDesignZoomController;
    private Preferences _preferences;
}
