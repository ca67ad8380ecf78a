/*
 * Builds and edits one step box on an instruction page: the step number, step preview, parts list,
 * submodel preview, callouts, rotation indicator and arrow items. Change events on the assigned
 * StepItemMeta only raise dirty flags, and each frame Update turns the raised flags into update
 * routines in a fixed order, skipping the frame if the meta, its LDrawStep or that step's parent
 * model is missing. The step number, parts list and submodel preview can be dragged. While one is
 * dragged, UpdateSnapInGuide picks a neighbouring component or one of four corners as the snap
 * target. On drag end, UpdateSnapIn reorders the per-corner lists, restacks the affected corners
 * and sends the whole layout to BelleMexWrapper. Start reads StepItemMeta.CachedStepItemData, so
 * StepItemMeta (and ParentSlot, before the first full update) must be assigned before Unity calls
 * Start.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Script.InstructionMaker.PageDesign;
using System;
using Zenject;

/// <summary>
/// Expects a UIWidget on the same GameObject. Start fetches it as m_MainWidget, and its position
/// and size are the step's rectangle inside the parent slot.
/// </summary>
public class Ins_PageDesign_StepItem : MonoBehaviour {

    /// <summary>
    /// UpdateCalloutAll passes this prefab to the callout factory once per callout returned by the
    /// step data.
    /// </summary>
    [SerializeField]
    [Tooltip("Prefab for Step Item Call Out Item Instruction Page Design")]
    private GameObject _calloutItemPrefab;

    /// <summary>
    /// These three dependencies are assigned only by Init, so any code that creates this component
    /// outside the injection container leaves them null.
    /// </summary>
    private Ins_FontManager _fontManager;
    private Ins_PageDesign_StepItem_Callout_Factory _stepItemCalloutPrefabFactory;
    private Ins_PageDesign_ArrowItem_Factory _arrowItemPrefabFactory;

    /// <summary>
    /// CreateGameObjectForContentItemMeta instantiates this prefab through the arrow factory for
    /// each shown and activated buffer-exchange item.
    /// </summary>
    [SerializeField]
    [Tooltip("Prefab for Arrow Item on Instruction Page Design")]
    private GameObject _arrowItemPrefab;

    /// <summary>
    /// Zenject calls this during injection. The font manager is used when the step number font
    /// changes, and the two factories are used to create callouts and arrows.
    /// </summary>
    [Inject]
    public void Init(
        Ins_FontManager fontManager,
        Ins_PageDesign_StepItem_Callout_Factory stepItemCallOutPrefabFactory,
        Ins_PageDesign_ArrowItem_Factory arrowItemPrefabFactory)
    {
        _fontManager = fontManager;
        _stepItemCalloutPrefabFactory = stepItemCallOutPrefabFactory;
        _arrowItemPrefabFactory = arrowItemPrefabFactory;
    }

    #region proper
    /// <summary>
    /// Links a snappable widget to its last measured bounds in this step item's local space and to
    /// the layout element data built for it in ReloadStepLayoutData. Snapping edits cachedData in
    /// place, and UpdateSnapIn later rebuilds lists from these entries before sending them.
    /// </summary>
    public class ComponentLayoutItem
    {
        public UIWidget widget;
        public Bounds bounds;
        public Ins_StepItem_LayoutElemData cachedData;
    }

    // For snap in layout editor
    Dictionary<Ins_StepItem_ComponentT, UIWidget> m_snappableStepComponentWidgets = new Dictionary<Ins_StepItem_ComponentT, UIWidget>();
    /// <summary>
    /// Rebuilt by ReloadStepLayoutData and keyed by widget. A widget appears here only if the
    /// applying layout data lists its component type. A widget that is not here has no layout,
    /// GetStepItemCorner returns None for it, and _UpdateComponentPositions(UIWidget) ignores it.
    /// </summary>
    Dictionary<UIWidget, ComponentLayoutItem> m_layoutInfoDict = new Dictionary<UIWidget, ComponentLayoutItem>();
    /// <summary>
    /// Ordered stacking lists, one per corner value (None included, which holds freely placed
    /// items). Index 0 sits on the corner itself, and every later item is offset by the bounds
    /// accumulated from the items before it, so list order is the visual order.
    /// </summary>
    Dictionary<Ins_StepItem_CornerT, List<ComponentLayoutItem>> m_layoutInfosPerCorner 
        = new Dictionary<Ins_StepItem_CornerT, List<ComponentLayoutItem>>();

    /// <summary>
    /// The corner chosen by the current drag. None means there is no corner target: drag end then
    /// restores the start position, unless a modifier key forces a free placement.
    /// </summary>
    Ins_StepItem_CornerT m_snapInCorner = Ins_StepItem_CornerT.None;
    /// <summary>
    /// Filled in InitLayoutSnapIn in the order LeftTop, LeftBottom, RightTop, RightBottom. Index i
    /// is cast to and from Ins_StepItem_CornerT throughout, so this order must follow the enum's
    /// numbering.
    /// </summary>
    List<UIWidget> m_snapInCorners = new List<UIWidget>();
    /// <summary>
    /// Union of the bounds of every non-dragged component per corner, computed once at drag start.
    /// A corner that holds no other component has no entry.
    /// </summary>
    Dictionary<Ins_StepItem_CornerT, Bounds> m_accumBoundsPerCorner = new Dictionary<Ins_StepItem_CornerT, Bounds>();
    /// <summary>
    /// Arrow objects are parented under the slot container rather than under this item, so they are
    /// tracked here and destroyed explicitly on every content rebuild.
    /// </summary>
    readonly HashSet<GameObject> _insertedContentItemsGameObjectSet = new HashSet<GameObject>();

    // Potitions
    private bool IsNeedToUpdateContentItems { get; set; }
    /// <summary>
    /// Set by HandleSelectingComponentChanged. Together with the step-number hover state, it drives
    /// the step-number highlight in UpdateSelection.
    /// </summary>
    public bool IsStepNoSelected { get; set; }
    /// <summary>
    /// Supplies the slot size for UpdateAll, for the resize handler and for arrow sizing. It also
    /// supplies the container and page references used for arrows and callouts.
    /// </summary>
    public Ins_PageDesign_SlotItem ParentSlot { get; set; }
    /// <summary>
    /// StepWidth and StepHeight are copied from the main widget in UpdateAll. They scale the
    /// rotation indicator rectangle in both directions and are passed to the preview and the parts
    /// list.
    /// </summary>
    public float StepWidth { get; set; }
    public float StepHeight { get; set; }

    /// <summary>
    /// Integer multiplier for margins, step number size, font size and child components.
    /// SetComponentScale only stores it and raises no flag, so the new value takes effect at the
    /// next update that reads it.
    /// </summary>
    private int m_componentScale = 1;

    // Status
    private bool IsHover { get; set; }
    private bool IsStepNoHover { get; set; }

    #endregion

    #region Signals
    public int ComponentScale { get { return m_componentScale; } }

    /// <summary>
    /// Both flags start true, so the first Update after a meta is available builds everything and
    /// renders the preview.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;
    private bool m_IsNeedUpdateStepPreview = true;

    public bool IsNeedUpdateAll { get { return m_IsNeedUpdateAll; } set { m_IsNeedUpdateAll = value; } }
    public bool IsNeedUpdateStepPreview { get { return m_IsNeedUpdateStepPreview; } set { m_IsNeedUpdateStepPreview = value; } }
    /// <summary>
    /// The flags below are raised by event handlers or by other routines. Each routine that
    /// consumes a flag clears it before doing its work, so a flag raised again during that work
    /// survives to the next frame.
    /// </summary>
    public bool IsNeedUpdateStepLayout { get; set; }
    public bool IsNeedUpdatePartListAll { get; set; }
    public bool IsNeedUpdateStepNumberStyle { get; set; }
    public bool IsNeedUpdatePartListStyle { get; set; }
    public bool IsNeedUpdateSubModelAll { get; set; }
    public bool IsNeedUpdateSubModelStyle { get; set; }
    public bool IsNeedUpdateCalloutAll { get; set; }
    public bool IsNeedUpdateCalloutStyle { get; set; }
    public bool IsNeedUpdateRotationIndicator { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }
    public bool IsNeedUpdateComponentDepth { get; set; }
    #endregion
    //////////////////////////////////////////////////////////////////////////////////
    #region For Render Image Mode
    private bool m_isForRendering = false;
    /// <summary>
    /// Only the step preview receives the new value immediately. The parts list, submodel preview,
    /// callouts and arrows take it the next time their update routine runs. In render mode,
    /// UpdateSelection and HandleSelectingComponentChanged do nothing.
    /// </summary>
    public bool IsForRendering
    {
        get { return m_isForRendering; }
        set
        {
            m_isForRendering = value;
            m_StepPreview.IsForRendering = value;
        }
    }

    #endregion
    //////////////////////////////////////////////////////////////////////////////////
    #region Initializing & Exit
    private Ins_PageDesign_StepItemMeta m_meta = null;
    public Ins_PageDesign_StepItemMeta StepItemMeta
    {
        get { return m_meta; }
        set
        {
            // Assigning the same meta again is ignored, so no duplicate subscriptions are added
            // and no rebuild is requested.
            if (m_meta == value)
            {
                return;
            }
            // Unsubscribing from the old meta before switching keeps its events from raising flags
            // on this item after the swap.
            RemoveEventHandler();
            m_meta = value;
            AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }
    /// <summary>
    /// Each meta event maps to exactly one flag setter. Both the part-list style event and the
    /// part-list event raise the full part-list flag.
    /// </summary>
    private void AddEventHandler()
    {
        if (m_meta == null)
        {
            return;
        }

        m_meta.onChanged += HandleChanged;
        m_meta.onChangedComponentDepth += HandleComponentDepthChanged;
        m_meta.onChangedStepPreview += HandleChangedStepPreview;
        m_meta.onChangedStepLayout += HandleChangedStepLayout;
        m_meta.onChangedStepNumberStyle += HandleChangedStepNumberStyle;
        m_meta.onChangedPartListStyle += HandleChangedPartList;
        m_meta.onChangedPartList += HandleChangedPartList;
        m_meta.onChangedSubModelStyle += HandleChangedSubModelStyle;
        m_meta.onChangedSubModel += HandleChangedSubModelAll;
        m_meta.onSelectionStateChanged += HandleChangedSelectionState;
        // This handler is registered on the cached step data rather than on the meta, so
        // CachedStepItemData must be non-null whenever a meta is assigned.
        m_meta.CachedStepItemData.onBufferExchangeStateChanged += HandleBufferExchangeStateChanged;
    }
    /// <summary>
    /// Must remove exactly what AddEventHandler added. Any handler left on a replaced or destroyed
    /// item's meta would keep raising flags on this component.
    /// </summary>
    private void RemoveEventHandler()
    {
        if (m_meta == null)
        {
            return;
        }

        m_meta.onChanged -= HandleChanged;
        m_meta.onChangedComponentDepth -= HandleComponentDepthChanged;
        m_meta.onChangedStepPreview -= HandleChangedStepPreview;
        m_meta.onChangedStepLayout -= HandleChangedStepLayout;
        m_meta.onChangedStepNumberStyle -= HandleChangedStepNumberStyle;
        m_meta.onChangedPartListStyle -= HandleChangedPartList;
        m_meta.onChangedPartList -= HandleChangedPartList;
        m_meta.onChangedSubModelStyle -= HandleChangedSubModelStyle;
        m_meta.onChangedSubModel -= HandleChangedSubModelAll;
        m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
        m_meta.CachedStepItemData.onBufferExchangeStateChanged -= HandleBufferExchangeStateChanged;
    }

    /// <summary>
    /// A change in buffer-exchange state only marks the arrows. The next Update destroys all of
    /// them and recreates them from the current list.
    /// </summary>
    private void HandleBufferExchangeStateChanged()
    {
        IsNeedToUpdateContentItems = true;
    }

    private void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }
    private void HandleComponentDepthChanged()
    {
        IsNeedUpdateComponentDepth = true;
    }
    private void HandleChangedStepPreview()
    {
        IsNeedUpdateStepPreview = true;
    }
    private void HandleChangedStepLayout()
    {
        IsNeedUpdateStepLayout = true;
    }
    private void HandleChangedStepNumberStyle()
    {
        IsNeedUpdateStepNumberStyle = true;
    }
    private void HandleChangedPartListStyle()
    {
        IsNeedUpdatePartListStyle = true;
    }
    private void HandleChangedPartList()
    {
        IsNeedUpdatePartListAll = true;
    }
    private void HandleChangedSubModelAll()
    {
        IsNeedUpdateSubModelAll = true;
    }
    private void HandleChangedSubModelStyle()
    {
        IsNeedUpdateSubModelStyle = true;
    }
    private void HandleChangedCalloutAll()
    {
        IsNeedUpdateCalloutAll = true;
    }
    private void HandleChangedCalloutStyle()
    {
        IsNeedUpdateCalloutStyle = true;
    }
    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    void HandleChangedRotationIndicator()
    {
        IsNeedUpdateRotationIndicator = true;
    }

    #endregion
    //////////////////////////////////////////////////////////////////////////////////
    public UIWidget SelectedComponent
    {
        get { return m_selectedSnappableStepComponent; }
    }

    /// <summary>
    /// Stores the value only. Children pick it up when UpdateAll or their own update routine runs
    /// next.
    /// </summary>
    public void SetComponentScale(int newScale)
    {
        if (newScale == m_componentScale)
        {
            return;
        }
        m_componentScale = newScale;
    }

    /// <summary>
    /// Hover over the step box changes which controller objects are visible. The flag makes the
    /// next Update refresh them through UpdateSelection.
    /// </summary>
    void OnHover(bool isOver)
    {
        IsNeedUpdateSelectionState = true;
        IsHover = isOver;
    }

    /// <summary>
    /// A click on the step box selects the whole step as the preview component. Unlike the
    /// step-number handlers, this path does not check whether a current page view exists.
    /// </summary>
    void OnClick()
    {
        Ins_PageDesign_PageView.Current.SetSelectedComponent(
            StepItemMeta,
            Ins_PageDesign_PageView.SelectingComponentT.StepPrview);
    }

    #region Initial natural life cycle functions

    /// <summary>
    /// Scene references assigned on the prefab. Start and the update routines dereference them
    /// without null checks.
    /// </summary>
    public GameObject m_GameObject_StepNoHighlight;
    public UIWidget m_StepNoWidget;

    public DepthController m_StepNoDepthContoller;
    public UIEventListener m_StepNoEventListener;
    public UILabel m_StepNoLabel;

    public Ins_PageDesign_StepItem_StepPreview m_StepPreview;
    public Ins_PageDesign_StepItem_PartList m_PartList;

    public UIWidget m_SubmodelPreviewWidget;
    public Ins_PageDesign_StepItem_SubModelPreview m_SubmodelPreview;

    public UIEventListener m_RotationIndicatorDrag;
    public GameObject m_GameObject_Controller;
    public GameObject m_GameObject_ResizeBars;
    /// <summary>
    /// Fetched in Start. UpdateAll sets its rectangle from the normalised offsets, and the resize
    /// handler converts its position and size back into those offsets.
    /// </summary>
    private UIWidget m_MainWidget;

    public UIWidget m_calloutsWidget;

    public SBPopupListRoot m_PopUpListRoot_ContextMenu_StepNumber;

    /// <summary>
    /// The order here matters. The snappable widget map must be filled before InitLayoutSnapIn,
    /// because ReloadStepLayoutData resolves layout entries through it and drag handlers are
    /// attached only to widgets it resolves.
    /// </summary>
    public void Start()
    {
        m_MainWidget = GetComponent<UIWidget>();


        // Only these three component types take part in snapping. The step preview and the
        // callouts are never registered here.
        m_snappableStepComponentWidgets[Ins_StepItem_ComponentT.StepNumber] = m_StepNoWidget;
        m_snappableStepComponentWidgets[Ins_StepItem_ComponentT.PartsList] = m_PartList.m_Widget;
        m_snappableStepComponentWidgets[Ins_StepItem_ComponentT.SubModelPreview] = m_SubmodelPreviewWidget;


        initEventHandelr();

        // Hands the meta to the preview before the first Update, so the preview is bound even if
        // the first full update is delayed by missing model data.
        m_StepPreview.StepItemMeta = StepItemMeta;

        InitLayoutSnapIn();

        // Applies the stored depth of the step number at startup. Later depth changes arrive
        // through IsNeedUpdateComponentDepth.
        m_StepNoDepthContoller.Depth = StepItemMeta.CachedStepItemData.StepNumberDepth;

        // Brings the selection flags in line with the page view's current selection. Outside
        // render mode this reads Ins_PageDesign_PageView.Current without a null check.
        HandleSelectingComponentChanged();
    }

    /// <summary>
    /// Attaches listeners to the step number, the rotation indicator, the resize bars and the
    /// step-number context menu, and subscribes to the page view's static selection event.
    /// </summary>
    void initEventHandelr()
    {
        // Clicking the step number selects it as a separate component of this step. When no page
        // view exists, the click is ignored.
        m_StepNoEventListener.onClick += delegate (GameObject obj)
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.StepNumber, null);
            }
        };

        // Starting a drag on the step number also selects it, so the page view already knows the
        // selection before any snapping feedback appears.
        m_StepNoEventListener.onDragStart += delegate (GameObject obj)
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.StepNumber, null);
            }
        };

        // Only the hover state and a flag are updated here. The highlight object is switched on or
        // off in UpdateSelection.
        m_StepNoEventListener.onHover += delegate (GameObject obj, bool isOver)
        {
            IsStepNoHover = isOver;
            IsNeedUpdateSelectionState = true;
        };

        // After the rotation indicator is dragged, the step becomes the selected step, and the
        // indicator's new rectangle is written back as a fraction of the step size.
        m_RotationIndicatorDrag.onDragEnd += delegate (GameObject obj)
        {
            if (Ins_PageDesign_PageView.Current != null)
            {
                Ins_PageDesign_PageView.Current.SelectingStepItemMeta = this.StepItemMeta;
            }

            HandleUpdateRotationIndicatorLayout();
        };


        // This is a static event, so OnDestroy must remove the handler. Otherwise a destroyed item
        // would stay referenced and keep reacting to selection changes.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;

        // Every UIEventListener under the resize bars gets the same handler, so dragging any bar
        // recomputes all four offsets from the widget's final rectangle.
        foreach (UIEventListener eventListener in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>())
        {

            eventListener.onDragEnd += delegate (GameObject obj)
            {
                Rect resizedRect = new Rect();
                // The offsets are fractions of the slot. For example, a slot 1000 wide with the
                // widget at x=100 and width 600 gives xMin=0.1 and xMax=-(100+600-1000)/1000=0.3.
                // UpdateAll reverses this: 1000*(1-0.1-0.3)=600. Negative results are clamped to
                // 0.
                resizedRect.xMin = Mathf.Max(0f, m_MainWidget.transform.localPosition.x / ParentSlot.SlotWidth);
                resizedRect.xMax = Mathf.Max(0f, -(m_MainWidget.transform.localPosition.x + m_MainWidget.width - ParentSlot.SlotWidth) / ParentSlot.SlotWidth);
                resizedRect.yMin = Mathf.Max(0f, m_MainWidget.transform.localPosition.y / ParentSlot.SlotHeight);
                resizedRect.yMax = Mathf.Max(0f, -(m_MainWidget.transform.localPosition.y + m_MainWidget.height - ParentSlot.SlotHeight) / ParentSlot.SlotHeight);

                // If the offsets did not change, no resize command is issued. Only the parent page
                // data is notified of a slot size change.
                if (resizedRect == StepItemMeta.CachedStepItemData.ContentRectOffset)
                {
                    StepItemMeta.CachedStepItemData.ParentSlotItemData.ParentPageItemData.NotifySlotSizeChanged();
                    return;
                }
                // Sends the new fractional offsets as a resize command for the cached step data.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_Resize(
                    StepItemMeta.CachedStepItemData,
                    resizedRect, true);
            };
        }
        // The menu item's text is handed to the step number's DepthController. The depth values
        // read before and after that call decide the order of the range passed on. For example,
        // old 3 and new 5 send (2, 6), while old 5 and new 3 send (6, 2).
        m_PopUpListRoot_ContextMenu_StepNumber.onSelectMenuItem += delegate (SBMenuItem item)
        {
            int oldDepth = StepItemMeta.CachedStepItemData.StepNumberDepth;
            m_StepNoWidget.GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
            int newDepth = StepItemMeta.CachedStepItemData.StepNumberDepth;
            if (newDepth > oldDepth)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepNumber, oldDepth - 1, newDepth + 1, true);
            }
            else
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepNumber, oldDepth + 1, newDepth - 1, true);
            }
        };
    }

    /// <summary>
    /// Undoes the static selection subscription and the meta subscriptions made in Start and in the
    /// StepItemMeta setter.
    /// </summary>
    void OnDestroy()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
        RemoveEventHandler();
    }

    #endregion
    #region Layout SnapIn management 

    /// <summary>
    /// Looks up the guide sprite and four corner widgets by fixed child names under the overlay
    /// panel, so a renamed child fails here. It then hides all of them, clears the drag selection,
    /// creates an empty list for every corner value, loads the layout and attaches drag handlers.
    /// </summary>
    void InitLayoutSnapIn()
    {
        m_snapInCorners.Clear();

        m_snapInGuide = m_GameObject_OverlayPanelForSnapInGuide.transform.Find("SnapInGuide").GetComponent<UISprite>();
        m_snapInGuide.gameObject.SetActive(false);

        Transform cornersTransform = m_GameObject_OverlayPanelForSnapInGuide.transform.Find("Corners");

        m_snapInCorners.Add(cornersTransform.Find("LeftTop").GetComponent<UIWidget>());
        m_snapInCorners.Add(cornersTransform.Find("LeftBottom").GetComponent<UIWidget>());
        m_snapInCorners.Add(cornersTransform.Find("RightTop").GetComponent<UIWidget>());
        m_snapInCorners.Add(cornersTransform.Find("RightBottom").GetComponent<UIWidget>());
        // The Corners parent stays active while each corner widget is hidden, so ShowSnapInCorner
        // can show them one at a time.
        cornersTransform.gameObject.SetActive(true);
        foreach (UIWidget widget in m_snapInCorners)
        {
            widget.gameObject.SetActive(false);
        }

        m_selectedSnappableStepComponent = null;

        // Initialize component layout widget list structure
        foreach (Ins_StepItem_CornerT cornerT in System.Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            // Creating a list for every enum value, None included, lets UpdateSnapIn and
            // _UpdateComponentPositions index m_layoutInfosPerCorner with any corner without a
            // missing-key check.
            m_layoutInfosPerCorner[cornerT] = new List<ComponentLayoutItem>();
        }
        ReloadStepLayoutData();

        // Handlers are attached only once, here, and only to widgets that the layout loaded at
        // Start resolved. Each closure captures that moment's layout item, but
        // SetSelectedSnappableComponent reads only its widget, and later lookups go through
        // m_layoutInfoDict, so entries rebuilt by ReloadStepLayoutData are still found.
        foreach (KeyValuePair<Ins_StepItem_ComponentT, UIWidget> pair in m_snappableStepComponentWidgets)
        {
            UIWidget widget = pair.Value;
            UIEventListener eventListener = widget.GetComponent<UIEventListener>();
            ComponentLayoutItem layout;


            if (m_layoutInfoDict.TryGetValue(widget, out layout))
            {

                eventListener.onClick += delegate (GameObject obj)
                {
                    SetSelectedSnappableComponent(layout);
                };

                // On drag start the component is selected and its start position saved. Then the
                // bounds of every other component are measured once, while they are still in
                // place.
                eventListener.onDragStart += delegate (GameObject obj)
                {
                    UIWidget comp = obj.GetComponent<UIWidget>();
                    SetSelectedSnappableComponent(layout);
                    UpdateSnapInBounds(comp);
                };
                // Each drag movement recomputes the snap target and its guide from the dragged
                // widget's current bounds.
                eventListener.onDrag += delegate (GameObject obj, Vector2 state)
                {
                    UpdateSnapInGuide();
                };
                // The snap is committed first, because OnDragEndComponent reads the target fields.
                // The visuals are hidden afterwards.
                eventListener.onDragEnd += delegate (GameObject obj)
                {
                    OnDragEndComponent();
                    HideSnapInCorner();
                    HideSnapInGuide();
                };
            }

        }
    }

    /// <summary>
    /// Clears both lookup structures and rebuilds them from the step data's applying layout,
    /// keeping each corner's element order. Element types with no registered widget are skipped. A
    /// component type listed twice would make Dictionary.Add throw.
    /// </summary>
    void ReloadStepLayoutData()
    {
        m_layoutInfoDict.Clear();
        foreach (Ins_StepItem_CornerT snapInCorner in m_layoutInfosPerCorner.Keys)
        {
            m_layoutInfosPerCorner[snapInCorner].Clear();
        }

        if (StepItemMeta == null)
        {
            return;
        }

        // The contents data must be an Ins_StepItemData. Otherwise the `as` cast yields null and
        // the next line throws.
        Ins_StepItemData stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;
        Ins_StepItem_LayoutData layoutData = stepItemData.GetApplyingStepLayoutData();

        foreach (Ins_StepItem_CornerT snapIn in Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            var m_layoutElementDatas = layoutData.GetElemList(snapIn);
            for (var i = 0; i < m_layoutElementDatas.Count; i++)
            {
                var ield = m_layoutElementDatas[i];
                var type = ield.stepComponentType;
                UIWidget widget;
                if (m_snappableStepComponentWidgets.TryGetValue(type, out widget))
                {
                    // The submodel preview takes part in layout only for steps flagged for it. In
                    // other steps, its layout entry is dropped, and it neither occupies nor
                    // reserves space in its corner.
                    if (type == Ins_StepItem_ComponentT.SubModelPreview && !stepItemData.IsStepForSubmodelPreview)
                    {
                        continue;
                    }
                    // Each entry is given its own Ins_StepItem_LayoutElemData built from the
                    // source element. Snapping then edits that object rather than the list
                    // returned by the layout data.
                    var li = new ComponentLayoutItem
                    {
                        cachedData = new Ins_StepItem_LayoutElemData(m_layoutElementDatas[i]),
                        widget = m_snappableStepComponentWidgets[m_layoutElementDatas[i].stepComponentType],
                        bounds = widget.CalculateBounds(transform)
                    };
                    m_layoutInfosPerCorner[snapIn].Add(li);
                    m_layoutInfoDict.Add(widget, li);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the bounds of every non-dragged component and merges them per corner. For example,
    /// two LeftTop components spanning x 0..100 and x 0..60 with y 250..300 and y 200..245 give
    /// LeftTop accumulated bounds of x 0..100, y 200..300. The dragged component is excluded, so
    /// its own corner is measured without it.
    /// </summary>
    void UpdateSnapInBounds(UIWidget selectedComponent)
    {
        m_accumBoundsPerCorner.Clear();
        foreach (KeyValuePair<UIWidget, ComponentLayoutItem> pair in m_layoutInfoDict)
        {
            if (pair.Key == selectedComponent) { continue; }
            Bounds compBounds = pair.Key.CalculateBounds(transform);
            ComponentLayoutItem item = pair.Value;
            item.bounds = compBounds;
            Ins_StepItem_CornerT snapInCorner = item.cachedData.snapIn;
            Bounds accumBounds;
            if (m_accumBoundsPerCorner.TryGetValue(snapInCorner, out accumBounds))
            {
                accumBounds.Encapsulate(compBounds);
                m_accumBoundsPerCorner[snapInCorner] = accumBounds;
            }
            else
            {
                m_accumBoundsPerCorner[snapInCorner] = compBounds;
            }

        }
    }

    private Vector3 m_dragStartPosition;
    private UIWidget m_selectedSnappableStepComponent;
    private UIWidget m_snapInTarget;
    private Ins_StepItem_DirectionT m_snapInDirection;

    /// <summary>
    /// Clears the previous drag's target and corner so that a stale result cannot be committed. It
    /// also saves the start position, which a cancelled or unchanged snap restores.
    /// </summary>
    private void SetSelectedSnappableComponent(ComponentLayoutItem layout)
    {
        UIWidget widget = layout.widget;

        m_selectedSnappableStepComponent = widget;
        m_snapInTarget = null;
        m_snapInCorner = Ins_StepItem_CornerT.None;

        if (widget != null)
        {
            m_dragStartPosition = widget.transform.localPosition;
        }
    }

    /// <summary>
    /// Returns the corner recorded in the item's layout data. None covers both freely placed items
    /// and widgets that are not in the layout.
    /// </summary>
    public Ins_StepItem_CornerT GetStepItemCorner(UIWidget widget)
    {
        ComponentLayoutItem item;
        if (m_layoutInfoDict.TryGetValue(widget, out item))
        {
            return item.cachedData.snapIn;
        }
        return Ins_StepItem_CornerT.None;
    }

    /// <summary>
    /// For None or any unmatched corner, the result is the far-off point (-10000, -10000). The y
    /// axis points up here, so LeftTop is (min.x, max.y) and LeftBottom is bounds.min.
    /// </summary>
    Vector2 GetBoundsCornerPosition(Bounds bounds, Ins_StepItem_CornerT cornerType)
    {
        Vector2 cornerPosition = new Vector2(-10000.0f, -10000.0f);
        switch (cornerType)
        {
            case Ins_StepItem_CornerT.LeftTop:
                {
                    cornerPosition = new Vector2(bounds.min.x, bounds.max.y);
                }
                break;
            case Ins_StepItem_CornerT.LeftBottom:
                {
                    cornerPosition = bounds.min;
                }
                break;
            case Ins_StepItem_CornerT.RightTop:
                {
                    cornerPosition = new Vector2(bounds.max.x, bounds.max.y);
                }
                break;
            case Ins_StepItem_CornerT.RightBottom:
                {
                    cornerPosition = new Vector2(bounds.max.x, bounds.min.y);
                }
                break;
            default:
                {
                }
                break;
        }
        return cornerPosition;
    }

    /// <summary>
    /// Tests the corners in enum order and returns the first whose test region overlaps the dragged
    /// bounds. Each region is one third of the step's size, placed inside its corner. For a step
    /// spanning 0..300 on both axes, LeftTop tests x 0..100, y 200..300. When nothing overlaps and
    /// forced is false, the result is None.
    /// </summary>
    Ins_StepItem_CornerT GetSnapInTargetCorner(Bounds bounds, bool forced)
    {
        Rect overlappableRect = new Rect(bounds.min, bounds.size);

        for (int idx = 0; idx < m_snapInCorners.Count; ++idx)
        {
            Ins_StepItem_CornerT cornerType = (Ins_StepItem_CornerT)idx;
            // The step bounds are measured again on every iteration. They come from this item's
            // own widget, which is the space the dragged bounds are measured in.
            Bounds stepItemBounds = GetComponent<UIWidget>().CalculateBounds(); // in local space
            Vector2 cornerPos = GetBoundsCornerPosition(stepItemBounds, cornerType);

            Vector2 testBoundsSize = stepItemBounds.size / 3;
            Rect testCorner = new Rect();
            switch ((Ins_StepItem_CornerT)idx)
            {
                case Ins_StepItem_CornerT.LeftTop:
                    {
                        // Each case shifts the rectangle's origin so that the region extends from
                        // the corner into the step. For example, RightTop subtracts the full
                        // region size from the (max.x, max.y) point.
                        testCorner = new Rect(cornerPos - new Vector2(0.0f, testBoundsSize.y), testBoundsSize);
                    }
                    break;
                case Ins_StepItem_CornerT.LeftBottom:
                    {
                        testCorner = new Rect(cornerPos, testBoundsSize);
                    }
                    break;
                case Ins_StepItem_CornerT.RightTop:
                    {
                        testCorner = new Rect(cornerPos - testBoundsSize, testBoundsSize);
                    }
                    break;
                case Ins_StepItem_CornerT.RightBottom:
                    {
                        testCorner = new Rect(cornerPos - new Vector2(testBoundsSize.x, 0.0f), testBoundsSize);
                    }
                    break;
                default:
                    {
                    }
                    break;
            }

            // The dragged bounds become a rectangle at min with size, so overlap uses the same
            // y-up convention as the test regions.
            if (testCorner.Overlaps(overlappableRect))
            {
                return (Ins_StepItem_CornerT)idx;
            }
        }

        // In forced mode, the result is the corner whose step-corner point lies closest to the
        // same-named corner point of the dragged bounds. For example, a component whose
        // bottom-right corner is 10 units from the step's bottom-right gives RightBottom. The
        // first minimum found is kept when distances tie.
        if (forced)
        {
            float minDistance = -1.0f;
            Ins_StepItem_CornerT minCorner = Ins_StepItem_CornerT.LeftTop;

            for (int idx = 0; idx < m_snapInCorners.Count; ++idx)
            {
                Ins_StepItem_CornerT cornerType = (Ins_StepItem_CornerT)idx;
                Bounds stepItemBounds = GetComponent<UIWidget>().CalculateBounds(); // in local space
                Vector2 cornerPos1 = GetBoundsCornerPosition(stepItemBounds, cornerType);
                Vector2 cornerPos2 = GetBoundsCornerPosition(bounds, cornerType);
                float distance = Vector2.Distance(cornerPos1, cornerPos2);
                if (minDistance < 0)
                {
                    minDistance = distance;
                    minCorner = cornerType;
                }
                else if (minDistance > distance)
                {
                    minDistance = distance;
                    minCorner = cornerType;
                }
            }
            Debug.Log("forced " + minCorner.ToString());
            return minCorner;
        }

        return Ins_StepItem_CornerT.None;
    }

    /// <summary>
    /// Describes where bounds2 lies relative to bounds1. The distance is signed: positive means
    /// right or above, negative means left or below. If either axis is separated by more than
    /// threshold, the result is false. A negative threshold disables both threshold checks.
    /// </summary>
    bool GetBoundsRelation(Bounds bounds1, Bounds bounds2, float threshold,
        out Ins_StepItem_DirectionT direction, out float distance, out bool overlapped)
    {
        direction = Ins_StepItem_DirectionT.Left;
        distance = 0f;

        float distY = 0f;
        float distX = 0f;
        bool overlapY = false;
        bool overlapX = false;

        // The y gap is measured between facing edges. For example, b1 spanning y 0..50 and b2
        // spanning y 70..90 gives distY=20. Any intersection, including touching edges, counts as
        // overlap on that axis.
        if (bounds2.min.y > bounds1.max.y)
        {
            distY = bounds2.min.y - bounds1.max.y;
        }
        else if (bounds2.max.y < bounds1.min.y)
        {
            distY = bounds2.max.y - bounds1.min.y;
        }
        else
        {
            overlapY = true;
        }

        if (bounds2.min.x > bounds1.max.x)
        {
            distX = bounds2.min.x - bounds1.max.x;
        }
        else if (bounds2.max.x < bounds1.min.x)
        {
            distX = bounds2.max.x - bounds1.min.x;
        }
        else
        {
            overlapX = true;
        }

        overlapped = overlapX && overlapY;
        if (threshold >= 0)
        {
            if (!overlapX && Mathf.Abs(distX) > threshold || !overlapY && Mathf.Abs(distY) > threshold)
            {
                return false;
            }
        }

        // If the boxes overlap only on y, they sit side by side. For example, b1 at x 0..100 and
        // b2 at x 130..200 gives Right with distance 30.
        if (overlapY && !overlapX)
        {
            direction = distX > 0 ? Ins_StepItem_DirectionT.Right : Ins_StepItem_DirectionT.Left;
            distance = distX;
            return true; //true if overlapY
        }
        else if (!overlapY && overlapX)
        {
            direction = distY > 0 ? Ins_StepItem_DirectionT.Top : Ins_StepItem_DirectionT.Bottom;
            distance = distY;
            return true; //true if overlapX
        }
        else if (!overlapY && !overlapX)
        {
            if (Mathf.Abs(distY) < Mathf.Abs(distX))
            {
                direction = distX > 0 ? Ins_StepItem_DirectionT.Right : Ins_StepItem_DirectionT.Left;
                distance = distX;
            }
            else
            {
                direction = distY > 0 ? Ins_StepItem_DirectionT.Top : Ins_StepItem_DirectionT.Bottom;
                distance = distY;
            }

            return true;
        }

        // overlapX && overlapY

        Vector3 b1Min = bounds1.min;
        Vector3 b1Max = bounds1.max;
        Vector3 b2Min = bounds2.min;
        Vector3 b2Max = bounds2.max;

        // When the boxes overlap, the smallest of eight edge-to-edge differences picks the side,
        // with y edges checked before x edges. On a tie, the earlier candidate wins because each
        // later one must be strictly smaller.
        float minOverlap = Mathf.Abs(b2Max.y - b1Max.y);
        Ins_StepItem_DirectionT direction2 = Ins_StepItem_DirectionT.Top;

        float overlap = Mathf.Abs(b2Max.y - b1Min.y);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Bottom;
        }

        overlap = Mathf.Abs(b2Min.y - b1Max.y);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Top;
        }

        overlap = Mathf.Abs(b2Min.y - b1Min.y);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Bottom;
        }

        overlap = Mathf.Abs(b2Max.x - b1Max.x);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Right;
        }

        overlap = Mathf.Abs(b2Max.x - b1Min.x);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Left;
        }

        overlap = Mathf.Abs(b2Min.x - b1Max.x);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Right;
        }

        overlap = Mathf.Abs(b2Min.x - b1Min.x);
        if (overlap < minOverlap)
        {
            minOverlap = overlap;
            direction2 = Ins_StepItem_DirectionT.Left;
        }

        direction = direction2;
        distance = minOverlap;

        // A left or right snap is rejected when the two widths together exceed the step width. For
        // example, extents.x values of 120 and 100 need 440, which is more than a width of 400.
        // Top and bottom snaps apply the same test to heights.
        if (direction == Ins_StepItem_DirectionT.Right || direction == Ins_StepItem_DirectionT.Left)
        {
            float totalWidth = m_MainWidget.width;
            if (totalWidth < (bounds1.extents.x + bounds2.extents.x) * 2)
            {
                // over width limit
                return false;
            }
        }
        else if (direction == Ins_StepItem_DirectionT.Top || direction == Ins_StepItem_DirectionT.Bottom)
        {
            float totalHeight = (bounds1.extents.y + bounds2.extents.y) * 2;
            if (totalHeight > m_MainWidget.height)
            {
                // over height limit
                return false;
            }
        }

        // For overlapping boxes, the threshold applies to the chosen edge difference instead of to
        // axis gaps.
        if (threshold >= 0)
        {
            if (minOverlap > threshold)
            {
                // too far away from
                return false;
            }
        }

        return true; //true on fallback
    }

    /// <summary>
    /// Decides the snap target for the current drag position. The options are, in order: the
    /// nearest valid neighbour within reach, then cancellation if the dragged box overlaps
    /// anything, then a corner. It stores the target, direction and corner in the fields that
    /// OnDragEndComponent commits, and shows the matching guide.
    /// </summary>
    void UpdateSnapInGuide(bool forced = false)
    {
        // Throws if no snappable component is selected or if it is not in the layout. The
        // drag-start handler sets the selection before the first call.
        ComponentLayoutItem draggedStepComponentInfo = m_layoutInfoDict[m_selectedSnappableStepComponent];
        Bounds draggedComponentBounds = m_selectedSnappableStepComponent.CalculateBounds(transform);
        draggedStepComponentInfo.bounds = draggedComponentBounds;

        // The 64-unit limit does two things: it is the reach passed to GetBoundsRelation, and it
        // is the starting minimum, so only neighbours with a distance below 64 can be chosen.
        float maxSpaceThreshold = 64.0f;
        float minDistance = maxSpaceThreshold;
        ComponentLayoutItem nearestComponentInfo = null;
        Ins_StepItem_DirectionT nearestDirection = Ins_StepItem_DirectionT.Left;
        bool existOverlaps = false;
        bool existValidSnapTarget = false;
        bool goodEnoughCandidate = false;
        // This stays false, so the Debug.Log branches below never run unless it is changed here.
        bool HoverDebugMode = false;
        foreach (KeyValuePair<UIWidget, ComponentLayoutItem> pair in m_layoutInfoDict)
        {
            if (pair.Key == m_selectedSnappableStepComponent)
            {
                continue;
            }

            ComponentLayoutItem comp = pair.Value;

            bool isOverlapped = false;
            Ins_StepItem_DirectionT direction;
            float distance;
            // The neighbour's bounds were refreshed at drag start, so they reflect positions
            // before the drag. Only the dragged bounds are current.
            bool valid = GetBoundsRelation(comp.bounds, draggedComponentBounds, maxSpaceThreshold, out direction, out distance, out isOverlapped);
            if (isOverlapped)
            {
                existOverlaps = isOverlapped;
            }

            // The comparison uses the signed distance. A neighbour to the left or below (-30)
            // therefore beats one to the right or above at a smaller gap (+20). Equal distances
            // keep the first neighbour found.
            if (valid && distance < minDistance)
            {
                existValidSnapTarget = true;
                minDistance = distance;
                nearestDirection = direction;
                nearestComponentInfo = comp;
            }
        }

        if (existValidSnapTarget)
        {
            // Checks whether the row would still fit. It sums twice the truncated extents of the
            // target corner's first item and its horizontal items. For example, widths 100 and 80
            // plus a vertical 60 give 180. A dragged item 90 wide from another corner makes 270,
            // which is rejected for a step 250 wide.
            var thresholdInMeter = 0;
            if (nearestDirection == Ins_StepItem_DirectionT.Left || nearestDirection == Ins_StepItem_DirectionT.Right)
            {
                for (var i = 0; i < m_layoutInfosPerCorner[nearestComponentInfo.cachedData.snapIn].Count; i++)
                {
                    ComponentLayoutItem layoutCell = m_layoutInfosPerCorner[nearestComponentInfo.cachedData.snapIn][i];
                    if (i == 0 || !layoutCell.cachedData.isVertical)
                    {
                        thresholdInMeter += (int)layoutCell.bounds.extents.x * 2;
                    }
                }
                // The dragged width is counted only if it is not already part of the row: either
                // it comes from another corner, or it is currently stacked vertically.
                if (nearestComponentInfo.cachedData.snapIn !=
                    m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.snapIn || m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.isVertical)
                {
                    thresholdInMeter += (int)draggedComponentBounds.extents.x * 2;
                }

                var maxSnapInThreshold = m_MainWidget.width;
                if (thresholdInMeter > maxSnapInThreshold)
                {
                    existValidSnapTarget = false;
                }
            }
            else
            {
                // The vertical check mirrors the row check. It sums the heights of the first item
                // and the vertical items, and adds the dragged height unless the item is already
                // vertical in the same corner.
                for (var i = 0; i < m_layoutInfosPerCorner[nearestComponentInfo.cachedData.snapIn].Count; i++)
                {
                    ComponentLayoutItem layoutCell = m_layoutInfosPerCorner[nearestComponentInfo.cachedData.snapIn][i];
                    if (i == 0 || layoutCell.cachedData.isVertical)
                    {
                        thresholdInMeter += (int)layoutCell.bounds.extents.y * 2;
                    }
                }
                if (nearestComponentInfo.cachedData.snapIn !=
                    m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.snapIn || !m_layoutInfoDict[m_selectedSnappableStepComponent].cachedData.isVertical)
                {
                    thresholdInMeter += (int)draggedComponentBounds.extents.y * 2;
                }

                var maxSnapInThreshold = m_MainWidget.height;
                if (thresholdInMeter > maxSnapInThreshold)
                {
                    existValidSnapTarget = false;
                }
            }
        }

        // A neighbour target records the neighbour's corner as the snap corner, and the guide is
        // drawn along the neighbour's side facing the drag.
        if (existValidSnapTarget)
        {
            m_snapInTarget = nearestComponentInfo.widget;
            m_snapInDirection = nearestDirection;
            m_snapInCorner = nearestComponentInfo.cachedData.snapIn;

            if (HoverDebugMode)
            {
                Debug.Log("[SNAP-IN] 1 target comp " + nearestComponentInfo.cachedData.stepComponentType.ToString() + " " + nearestComponentInfo.bounds.ToString());
            }
            ShowSnapInGuide(nearestDirection, nearestComponentInfo.bounds);
        }
        else if (existOverlaps)
        {
            if (HoverDebugMode)
            {
                Debug.Log("[SNAP-IN] 2 existOverlaps but all of them are invalid");
            }
            goodEnoughCandidate = true;
        }
        else
        {
            // With no neighbour and no overlap, the drag falls back to the corner regions. With
            // forced false, this can yield None, which cancels.
            Ins_StepItem_CornerT candiCorner = GetSnapInTargetCorner(draggedComponentBounds, forced);
            if (candiCorner == Ins_StepItem_CornerT.None)
            {
                if (HoverDebugMode)
                {
                    Debug.Log("[SNAP-IN] 3 not snappable to any corner");
                }
                goodEnoughCandidate = true;
            }
            else if (candiCorner == draggedStepComponentInfo.cachedData.snapIn && m_layoutInfosPerCorner[candiCorner].Count == 1)
            {
                if (HoverDebugMode)
                {
                    Debug.Log("[SNAP-IN] 4 snap in to the orig corner and itself was the only component on the corner");
                }
                m_snapInTarget = null;
                m_snapInCorner = candiCorner;
                ShowSnapInCorner(candiCorner);
            }
            else
            {
                if (HoverDebugMode)
                {
                    Debug.Log("[SNAP-IN] 5 target corner" + candiCorner.ToString());
                }
                // An empty target corner needs no reference widget either. The item becomes that
                // corner's first element.
                if (m_layoutInfosPerCorner[candiCorner].Count == 0)
                {
                    if (HoverDebugMode)
                    {
                        Debug.Log("[SNAP-IN] 5-1 target corner" + candiCorner.ToString());
                    }
                    m_snapInTarget = null;
                    m_snapInCorner = candiCorner;
                    ShowSnapInCorner(candiCorner);
                }
                else
                {
                    // The drag is compared with everything already in the corner. Each side test
                    // keeps a gap only when its sign shows the drag lies outside that side, and
                    // the smallest absolute gap wins. The integer codes are cast to
                    // Ins_StepItem_DirectionT below.
                    Bounds accumBounds = m_accumBoundsPerCorner[candiCorner];
                    int direction = -1;
                    float distance = 0.0f;
                    bool valid = false;

                    // Left-side test. For example, dragged x 10..60 against accumulated x 100..300
                    // gives 60-100=-40, which is accepted with distance 40. The right-side test
                    // then gives 60-300=-240, which fails its sign check.
                    float newDistanceX = draggedComponentBounds.max.x <= accumBounds.min.x ? draggedComponentBounds.max.x - accumBounds.min.x : draggedComponentBounds.min.x - accumBounds.min.x;
                    if (newDistanceX <= 0)
                    {
                        direction = 0;
                        distance = Mathf.Abs(newDistanceX);
                        valid = true;
                    }
                    newDistanceX = draggedComponentBounds.min.x >= accumBounds.max.x ? draggedComponentBounds.min.x - accumBounds.max.x : draggedComponentBounds.max.x - accumBounds.max.x;
                    if (newDistanceX >= 0)
                    {
                        if (direction < 0 || Mathf.Abs(newDistanceX) < distance)
                        {
                            direction = 1;
                            distance = Mathf.Abs(newDistanceX);
                            valid = true;
                        }
                    }

                    var newDistanceY = draggedComponentBounds.min.y >= accumBounds.max.y ? draggedComponentBounds.min.y - accumBounds.max.y : draggedComponentBounds.max.y - accumBounds.max.y;
                    if (newDistanceY >= 0)
                    {
                        if (direction < 0 || Mathf.Abs(newDistanceY) < distance)
                        {
                            direction = 3;
                            distance = Mathf.Abs(newDistanceY);
                            valid = true;
                        }
                    }

                    newDistanceY = draggedComponentBounds.max.y <= accumBounds.min.y ? draggedComponentBounds.max.y - accumBounds.min.y : draggedComponentBounds.min.y - accumBounds.min.y;
                    if (newDistanceY <= 0)
                    {
                        if (direction < 0 || Mathf.Abs(newDistanceY) < distance)
                        {
                            direction = 2;
                            distance = Mathf.Abs(newDistanceY);
                            valid = true;
                        }
                    }

                    if (valid)
                    {
                        if (HoverDebugMode)
                        {
                            Debug.Log("[SNAP-IN] 5-2-1 direction to accum: " + (Ins_StepItem_DirectionT)direction);
                        }
                        Ins_StepItem_DirectionT prevDirection = (Ins_StepItem_DirectionT)direction;
                        // A direction that points toward the corner's own edges (for LeftTop, that
                        // is Left or Top) means the item goes in front. In that case the first
                        // other component is the reference and the corner is highlighted.
                        // Otherwise the last other component is the reference and a guide is drawn
                        // beside it.
                        bool isBackProv = IsLayoutPrevDirection(candiCorner, prevDirection);
                        if (HoverDebugMode)
                        {
                            Debug.Log("corner back?" + (!isBackProv).ToString() + " corner_bounds=" + accumBounds.ToString() + " " + candiCorner + " " + prevDirection);
                        }
                        m_snapInDirection = prevDirection;
                        m_snapInCorner = candiCorner;
                        if (isBackProv)
                        {
                            foreach (ComponentLayoutItem test in m_layoutInfosPerCorner[candiCorner])
                            {
                                if (test.widget != m_selectedSnappableStepComponent)
                                {
                                    m_snapInTarget = test.widget;
                                    ShowSnapInCorner(candiCorner);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (ComponentLayoutItem test in m_layoutInfosPerCorner[candiCorner].AsEnumerable().Reverse())
                            {
                                if (test.widget != m_selectedSnappableStepComponent)
                                {
                                    m_snapInTarget = test.widget;
                                    if (HoverDebugMode)
                                    {
                                        Debug.Log("ShowSnapInGuide for " + test.cachedData.stepComponentType.ToString() + " " + test.bounds.ToString());
                                    }
                                    ShowSnapInGuide(prevDirection, test.bounds);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (HoverDebugMode)
                        {
                            Debug.Log("[SNAP-IN] 5-2-2 canceled because failed to snapin to accum");
                        }
                        goodEnoughCandidate = true;
                    }
                }
            }
        }

        // Cancelling clears the target and the corner. With no modifier held, OnDragEndComponent
        // then restores the start position. The hide call runs before the corner is cleared
        // because HideSnapInCorner reads the current corner.
        if (goodEnoughCandidate)
        {
            HideSnapInGuideAndCorner();
            m_snapInTarget = null;
            m_snapInCorner = Ins_StepItem_CornerT.None;
        }
    }

    /// <summary>
    /// Draws a bar 2 units thick, offset 6 units from the chosen side of the target bounds and as
    /// long as that side. While Command or Ctrl is held, the corner is hidden and nothing is shown.
    /// </summary>
    void ShowSnapInGuide(Ins_StepItem_DirectionT direction, Bounds bounds)
    {
        HideSnapInCorner();

        if (Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl)
        {
            return;
        }

        m_snapInGuide.gameObject.SetActive(true);
        int offset = 6;
        float len = 2.0f;
        switch (direction)
        {
            case Ins_StepItem_DirectionT.Left:
                {
                    m_snapInGuide.SetRect(bounds.min.x - offset, bounds.min.y, len, bounds.size.y);
                }
                break;
            case Ins_StepItem_DirectionT.Right:
                {
                    m_snapInGuide.SetRect(bounds.max.x - len + offset, bounds.min.y, len, bounds.size.y);
                }
                break;
            case Ins_StepItem_DirectionT.Bottom:
                {
                    m_snapInGuide.SetRect(bounds.min.x, bounds.min.y - offset, bounds.size.x, len);
                }
                break;
            case Ins_StepItem_DirectionT.Top:
                {
                    m_snapInGuide.SetRect(bounds.min.x, bounds.max.y - len + offset, bounds.size.x, len);
                }
                break;
        }
        m_GameObject_OverlayPanelForSnapInGuide.SetActive(true);
    }

    /// <summary>
    /// Shows only the corner widget whose list index equals the corner's enum value. Command or
    /// Ctrl suppresses it, as with the guide.
    /// </summary>
    void ShowSnapInCorner(Ins_StepItem_CornerT snapInCorner)
    {
        HideSnapInGuide();

        if (Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl)
        {
            return;
        }

        for (int idx = 0; idx < m_snapInCorners.Count; ++idx)
        {
            m_snapInCorners[idx].gameObject.SetActive((int)snapInCorner == idx);
        }
        m_GameObject_OverlayPanelForSnapInGuide.SetActive(true);
    }

    /// <summary>
    /// Both hide methods also switch off the whole overlay panel. The show methods switch it back
    /// on after hiding the other kind of marker.
    /// </summary>
    void HideSnapInGuide()
    {
        m_snapInGuide.gameObject.SetActive(false);
        m_GameObject_OverlayPanelForSnapInGuide.SetActive(false);
    }

    /// <summary>
    /// Hides the marker of the currently stored corner. It must run before m_snapInCorner changes,
    /// or the old corner widget stays visible.
    /// </summary>
    void HideSnapInCorner()
    {
        if (m_snapInCorner != Ins_StepItem_CornerT.None)
        {
            m_snapInCorners[(int)m_snapInCorner].gameObject.SetActive(false);
        }
        m_GameObject_OverlayPanelForSnapInGuide.SetActive(false);
    }

    void HideSnapInGuideAndCorner()
    {
        HideSnapInGuide();
        HideSnapInCorner();
    }

    /// <summary>
    /// Matches GetBoundsCornerPosition for the four real corners, but None and any other value fall
    /// through to the bottom-right point instead of the far-off point.
    /// </summary>
    public Vector2 GetLayoutSnapInPosition(Bounds bounds, Ins_StepItem_CornerT snapInCorner)
    {
        if (snapInCorner == Ins_StepItem_CornerT.LeftTop)
            return new Vector2(bounds.min.x, bounds.max.y);
        if (snapInCorner == Ins_StepItem_CornerT.RightTop)
            return new Vector2(bounds.max.x, bounds.max.y);
        if (snapInCorner == Ins_StepItem_CornerT.LeftBottom)
            return new Vector2(bounds.min.x, bounds.min.y);
        return new Vector2(bounds.max.x, bounds.min.y);
    }

    /// <summary>
    /// True when the direction faces one of the corner's own edges. For example, RightBottom with
    /// Right or Bottom is true, and with Left it is false. UpdateSnapIn uses this to insert before
    /// the reference instead of after it.
    /// </summary>
    bool IsLayoutPrevDirection(Ins_StepItem_CornerT snapInCorner, Ins_StepItem_DirectionT direction)
    {
        bool isPrevDirection = false;
        if (snapInCorner == Ins_StepItem_CornerT.LeftTop)
            isPrevDirection = (direction == Ins_StepItem_DirectionT.Left || direction == Ins_StepItem_DirectionT.Top);
        else if (snapInCorner == Ins_StepItem_CornerT.LeftBottom)
            isPrevDirection = (direction == Ins_StepItem_DirectionT.Left || direction == Ins_StepItem_DirectionT.Bottom);
        else if (snapInCorner == Ins_StepItem_CornerT.RightTop)
            isPrevDirection = (direction == Ins_StepItem_DirectionT.Right || direction == Ins_StepItem_DirectionT.Top);
        else if (snapInCorner == Ins_StepItem_CornerT.RightBottom)
            isPrevDirection = (direction == Ins_StepItem_DirectionT.Right || direction == Ins_StepItem_DirectionT.Bottom);
        return isPrevDirection;
    }

    /// <summary>
    /// This commits a snap. It moves the item between the corner lists, recomputes positions for
    /// the affected corners, and sends a copy of the whole layout to BelleMexWrapper.
    /// </summary>
    void UpdateSnapIn(UIWidget widgetToSnapIn, Ins_StepItem_CornerT snapInCorner, UIWidget refWidget, Ins_StepItem_DirectionT snapInDirection)
    {
        // Guards the case where no component was selected for the drag that just ended.
        if (widgetToSnapIn == null)
        {
            return;
        }

        // Throws if the widget has no layout entry. origSnapInCorner is read before the lists
        // change so that the old corner can be restacked.
        ComponentLayoutItem layoutItem = m_layoutInfoDict[widgetToSnapIn];
        Ins_StepItem_CornerT origSnapInCorner = layoutItem.cachedData.snapIn;

        Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> newDatas = new Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>>();

        // A free placement moves the item into the None list, restacks the corner it left, and
        // stores its centre as a fraction of the step. An item that was already free only gets its
        // new offset.
        if (snapInCorner == Ins_StepItem_CornerT.None)
        {
            if (origSnapInCorner != Ins_StepItem_CornerT.None)
            {
                m_layoutInfosPerCorner[origSnapInCorner].Remove(layoutItem);
                m_layoutInfosPerCorner[snapInCorner].Add(layoutItem);
                layoutItem.cachedData.snapIn = snapInCorner;

                _UpdateComponentPositions(origSnapInCorner);
            }

            layoutItem.cachedData.freeOffset = CalculateCustomOffset(layoutItem.widget);
        }
        else
        {
            // A missing reference gives null. IndexOf(null) then returns -1, which the increment
            // below turns into index 0.
            ComponentLayoutItem refLayoutItem = refWidget == null ? null : m_layoutInfoDict[refWidget];
            bool isVertical = snapInDirection == Ins_StepItem_DirectionT.Top || snapInDirection == Ins_StepItem_DirectionT.Bottom;
            bool isBackProv = false;
            if (refWidget != null)
            {
                isBackProv = IsLayoutPrevDirection(snapInCorner, snapInDirection);
            }

            // The old index is recorded before removal. It is used only to detect a drop back into
            // the same slot.
            int prevLayoutIndex = m_layoutInfosPerCorner[origSnapInCorner].IndexOf(layoutItem);
            m_layoutInfosPerCorner[origSnapInCorner].Remove(layoutItem);

            List<ComponentLayoutItem> newLayouts = m_layoutInfosPerCorner[snapInCorner];
            int newLayoutIndex;
            if (newLayouts.Count == 0)
            {
                newLayouts.Add(layoutItem);
                newLayoutIndex = 0;
            }
            else
            {
                // Insert position: a forward drop goes right after the reference, and a backward
                // drop takes the reference's place. For example, in [A, B] with reference B
                // forward the index is 2, which appends; with reference A backward it is 0, which
                // goes in front.
                newLayoutIndex = newLayouts.IndexOf(refLayoutItem);
                if (!isBackProv)
                    newLayoutIndex++;

                // When the new item becomes first, the current first item, which will be second,
                // takes the new orientation flag. The first item's flag has no effect on where it
                // is placed.
                if (newLayoutIndex == 0 && newLayouts.Count > 0)
                {
                    newLayouts[0].cachedData.isVertical = isVertical;
                }

                newLayouts.Insert(newLayoutIndex, layoutItem);
            }

            // The same corner, orientation and index means nothing changed. The widget goes back
            // to its start position and no layout command is sent. At this point the stored corner
            // still holds the original corner, because it is updated only after this check.
            if (layoutItem.cachedData.snapIn != Ins_StepItem_CornerT.None &&
                layoutItem.cachedData.snapIn == snapInCorner &&
                layoutItem.cachedData.isVertical == isVertical &&
                prevLayoutIndex == newLayoutIndex)
            {
                widgetToSnapIn.transform.localPosition = m_dragStartPosition;
                return;
            }

            layoutItem.cachedData.snapIn = snapInCorner;
            layoutItem.cachedData.isVertical = isVertical;

            // The corner that was left always needs restacking. The target corner is restacked
            // separately only when it differs.
            _UpdateComponentPositions(origSnapInCorner);
            if (snapInCorner != origSnapInCorner)
            {
                _UpdateComponentPositions(snapInCorner);
            }
        }

        // Rebuilds every corner's list in its current order, each element passed through the
        // Ins_StepItem_LayoutElemData constructor, and sends all corners to BelleMexWrapper
        // together with the parent slot data. A single move therefore resends the complete layout.
        newDatas = new Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>>();
        foreach (KeyValuePair<Ins_StepItem_CornerT, List<ComponentLayoutItem>> layoutItemPair in m_layoutInfosPerCorner)
        {
            // Make a copy list
            var layoutElements = new List<Ins_StepItem_LayoutElemData>();
            newDatas[layoutItemPair.Key] = layoutElements;

            for (int j = 0; j < layoutItemPair.Value.Count; j++)
            {
                var newLed = new Ins_StepItem_LayoutElemData(layoutItemPair.Value[j].cachedData);
                layoutElements.Add(newLed);
            }
        }

        BelleMexWrapper.Instance.Ins_PageDesign_SlotItem_UpdateStepCompLayout(
            StepItemMeta.CachedStepItemData.ParentSlotItemData,
            newDatas, true);
    }

    /// <summary>
    /// Holding Shift, Ctrl or Command commits a free placement at the drop point. Without a
    /// modifier and without a corner, the component returns to where the drag started. In every
    /// other case the stored target is committed.
    /// </summary>
    void OnDragEndComponent()
    {
        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCtrl
            || KeyboardShortCutManager.IsCommand)
        {
            m_snapInCorner = Ins_StepItem_CornerT.None;
        }
        else if (m_snapInCorner == Ins_StepItem_CornerT.None)
        {
            m_selectedSnappableStepComponent.transform.localPosition = m_dragStartPosition;
            return;
        }

        UpdateSnapIn(m_selectedSnappableStepComponent, m_snapInCorner, m_snapInTarget, m_snapInDirection);
    }

    // 讓UIWidget在StepItem內部位置（custom offset）不會因為step本身的縮放或是UIWidget本身大小改變而變動。
    private Vector2 CalculateCustomOffset(UIWidget widget)
    {
        Vector3 widgetCenter = widget.CalculateBounds(transform).center;
        UIWidget step = GetComponent<UIWidget>();
        Bounds stepBounds = step.CalculateBounds(transform);
        Vector3 stepBoundsMin = stepBounds.min;

        Vector2 ret = widgetCenter - stepBoundsMin;
        ret.x = ret.x / step.localSize.x;
        ret.y = ret.y / step.localSize.y;
        return ret;
    }

    /// <summary>
    /// The inverse of CalculateCustomOffset, plus a pivot correction so that the stored centre is
    /// what lands at the offset. For example, a 60x20 widget with a left-top pivot (0,1) is moved
    /// by -30 on x and +10 on y from the centre point.
    /// </summary>
    private Vector2 CalculateLocalPositionFromCustomOffset(UIWidget widget, Vector2 customOffset)
    {
        UIWidget step = GetComponent<UIWidget>();
        Bounds stepBounds = step.CalculateBounds(transform);
        Vector2 ret = stepBounds.min;
        ret.x = ret.x + customOffset.x * step.localSize.x;
        ret.y = ret.y + customOffset.y * step.localSize.y;
        Vector2 pivotOffset = ret;
        pivotOffset.x += (widget.pivotOffset.x - 0.5f) * widget.localSize.x;
        pivotOffset.y += (widget.pivotOffset.y - 0.5f) * widget.localSize.y;

        return pivotOffset;
    }

    /// <summary>
    /// Restacks the corner that holds the widget. Widgets without a layout entry are ignored, so
    /// callers can pass any component.
    /// </summary>
    private void _UpdateComponentPositions(UIWidget widget)
    {
        ComponentLayoutItem comp;
        if (m_layoutInfoDict.TryGetValue(widget, out comp))
        {
            _UpdateComponentPositions(comp.cachedData.snapIn);
        }
    }

    /// <summary>
    /// Stacks one corner's items in list order. Each item starts at the corner point and moves
    /// along x, or along y when its isVertical flag is set, by the size accumulated so far.
    /// Inactive widgets are skipped and take no space. The None corner instead places every item
    /// from its stored free offset.
    /// </summary>
    private void _UpdateComponentPositions(Ins_StepItem_CornerT snapInCorner)
    {
        List<ComponentLayoutItem> comps = m_layoutInfosPerCorner[snapInCorner];
        if (comps.Count == 0) { return; }
        // A fixed 4 mm gap, converted to pixels and multiplied by the component scale, is added to
        // each item's measured size before it is merged. This gap separates neighbouring items.
        var marginSide = Ins_StyleHelper.LengthUnit.ConvertUnits(4.0f, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        Bounds stepItemBounds = GetComponent<UIWidget>().CalculateBounds(transform); // in local space
        int compIdx;

        if (snapInCorner == Ins_StepItem_CornerT.None)
        {
            //custom
            for (compIdx = 0; compIdx < comps.Count; ++compIdx)
            {
                ComponentLayoutItem comp = comps[compIdx];

                if (!comp.widget.gameObject.activeSelf)
                {
                    continue;
                }

                Vector2 layoutSnapInPosition = CalculateLocalPositionFromCustomOffset(comp.widget, comp.cachedData.freeOffset);
                comp.widget.transform.localPosition = layoutSnapInPosition;
            }
            return;
        }

        Vector2 snapInPosition = GetLayoutSnapInPosition(stepItemBounds, snapInCorner);
        // Left corners grow to the right (+1), and top corners grow downward (-1 on y). For
        // example, in LeftTop at (0, 300), a first horizontal item 100 wide with gap m puts the
        // next horizontal item at x=100+m.
        int xDirectionSign = (snapInCorner == Ins_StepItem_CornerT.LeftTop || snapInCorner == Ins_StepItem_CornerT.LeftBottom) ? 1 : -1;
        int yDirectionSign = (snapInCorner == Ins_StepItem_CornerT.LeftTop || snapInCorner == Ins_StepItem_CornerT.RightTop) ? -1 : 1;

        // The pivot terms line up each widget's near edge with the layout point. A left corner
        // with a centre pivot (0.5) shifts by +0.5*width, and a right corner with a right pivot
        // (1) shifts by 0.
        float pivotSignX = xDirectionSign > 0 ? 0 : -1;
        float pivotSignY = yDirectionSign > 0 ? 0 : -1;

        Bounds accumBounds = new Bounds(snapInPosition, Vector3.zero);
        for (compIdx = 0; compIdx < comps.Count; ++compIdx)
        {
            ComponentLayoutItem comp = comps[compIdx];

            if (!comp.widget.gameObject.activeSelf)
            {
                continue;
            }

            Vector2 layoutSnapInPosition = snapInPosition;

            if (comp.cachedData.isVertical)
            {
                layoutSnapInPosition.y += yDirectionSign * accumBounds.size.y;
            }
            else
            {
                layoutSnapInPosition.x += xDirectionSign * accumBounds.size.x;
            }

            Vector2 pivotOffset = new Vector2(
                (comp.widget.pivotOffset.x + pivotSignX) * comp.widget.localSize.x,
                (comp.widget.pivotOffset.y + pivotSignY) * comp.widget.localSize.y);

            // Each element's own margins push it away from the corner in the growth direction,
            // scaled by ComponentScale.
            Vector2 marginOffset = new Vector2(
                xDirectionSign * comp.cachedData.marginX,
                yDirectionSign * comp.cachedData.marginY) * ComponentScale;

            comp.widget.transform.localPosition = layoutSnapInPosition + pivotOffset + marginOffset;
            // The item's footprint is rebuilt from its layout point and size, without the pivot
            // term, so accumulation does not depend on the pivot.
            Bounds currCompBounds = new Bounds(
                layoutSnapInPosition + marginOffset + new Vector2(
                xDirectionSign * comp.widget.localSize.x / 2,
                yDirectionSign * comp.widget.localSize.y / 2),
                comp.widget.localSize);
            currCompBounds.size = new Vector3(currCompBounds.size.x + marginSide, currCompBounds.size.y + marginSide, currCompBounds.size.z);

            accumBounds.Encapsulate(currCompBounds);
        }
    }

    #endregion
    //////////////////////////////////////////////////////////////////////////////////
    #region OnEventUIWidget
    private void HandleUpdateRotationIndicatorLayout()
    {
        Ins_StepItemData stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;

        BelleMexWrapper.Instance.Ins_PageDesign_ChangeRotationIndicatorRect(
            stepItemData,
            new Rect(m_RotationIndicatorDrag.transform.localPosition.x / StepWidth,
                m_RotationIndicatorDrag.transform.localPosition.y / StepHeight,
                m_RotationIndicatorDrag.GetComponent<UIWidget>().width / StepWidth,
                m_RotationIndicatorDrag.GetComponent<UIWidget>().height / StepHeight), true);
    }

    #endregion
    //////////////////////////////////////////////////////////////////////////////////
    #region 
    private void UpdateContentItems()
    {
        IsNeedToUpdateContentItems = false;

        DestroyContentItems();

        List<Ins_PageDesign_IContentItemMetaNew> contentItemList = new List<Ins_PageDesign_IContentItemMetaNew>();

        foreach (var bufferExchangeItemData in StepItemMeta.CachedStepItemData.BufferExchangeItemDataList)
        {
            if (!bufferExchangeItemData.IsShowArrow
                || !bufferExchangeItemData.IsActivated)
                continue;

            var arrowItemMeta = new Ins_PageDesign_ArrowItemMeta(bufferExchangeItemData.ArrowItemData);
            contentItemList.Add(arrowItemMeta);
        }

        foreach (var itemMeta in contentItemList)
        {
            CreateGameObjectForContentItemMeta(itemMeta);
        }
    }

    private GameObject CreateGameObjectForContentItemMeta(Ins_PageDesign_IContentItemMetaNew meta)
    {
        GameObject itemInstanceGameObject = null;
        // Only arrow metas produce an object. Any other meta type returns null and is not tracked.
        if (meta is Ins_PageDesign_ArrowItemMeta arrowItemMeta)
        {
            itemInstanceGameObject
                = _arrowItemPrefabFactory.Create(_arrowItemPrefab).gameObject;
            // The arrow is parented to the slot container and stretched over the whole slot, so
            // its coordinates are slot coordinates rather than step coordinates.
            itemInstanceGameObject.transform.SetParent(ParentSlot.m_Container.transform);
            itemInstanceGameObject.transform.localScale = Vector3.one;
            itemInstanceGameObject.SetActive(true);

            var widget = itemInstanceGameObject.GetComponent<UIWidget>();
            widget.SetRect(0, 0, ParentSlot.SlotWidth, ParentSlot.SlotHeight);

            var itemComponent = itemInstanceGameObject.GetComponent<Ins_PageDesign_ArrowItem>();
            itemComponent.ItemMeta = arrowItemMeta;
            itemComponent.IsForRendering = IsForRendering;
            itemComponent.ComponentScale = ComponentScale;
            _insertedContentItemsGameObjectSet.Add(itemInstanceGameObject);

            arrowItemMeta.ParentPageMeta = ParentSlot.ParentPageItem.ItemMeta;

            // 避免Item被刪除會導致GameObject無法reset depth
            itemInstanceGameObject.GetComponent<DepthController>().DepthControlRoot = ParentSlot.ParentPageItem.DepthRoot;
        }

        return itemInstanceGameObject;
    }

    /// <summary>
    /// 刪除step放入的arrow gameObject
    /// </summary>
    private void DestroyContentItems()
    {
        foreach (var contentItemObject in _insertedContentItemsGameObjectSet)
        {
            Destroy(contentItemObject);
        }
        _insertedContentItemsGameObjectSet.Clear();
    }
    #endregion
    #region Update
    /// <summary>
    /// Raised flags wait until the meta, its LDrawStep and that step's parent model all exist. Full
    /// updates run before style updates, and each style update runs only when its matching full
    /// flag is clear, because the full update already covers style. Layout and depth come last so
    /// they see the final sizes.
    /// </summary>
    private void Update()
    {
        if (StepItemMeta == null || StepItemMeta.LDrawStep == null || StepItemMeta.LDrawStep.ParentModel == null)
        {
            return;
        }

        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }

        if (IsNeedUpdateStepPreview)
        {
            UpdateStepPreview();
        }

        if (IsNeedToUpdateContentItems)
        {
            UpdateContentItems();
        }

        if (IsNeedUpdatePartListAll)
        {
            UpdatePartListAll();
        }
        else if (IsNeedUpdatePartListStyle)
        {
            UpdatePartListStyle();
        }
        if (IsNeedUpdateStepNumberStyle)
        {
            UpdateStepNumber();
        }
        if (IsNeedUpdateSubModelAll)
        {
            UpdateSubModelPreviewAll();
        }
        else if (IsNeedUpdateSubModelStyle)
        {
            UpdateSubModelPreviewStyle();
        }
        if (IsNeedUpdateCalloutAll)
        {
            UpdateCalloutAll();
        }
        else if (IsNeedUpdateCalloutStyle)
        {
            UpdateCalloutStyle();
        }
        if (IsNeedUpdateRotationIndicator)
        {
            UpdateRotationIndicator();
        }
        if (IsNeedUpdateSelectionState)
        {
            UpdateSelection();
        }
        if (IsNeedUpdateStepLayout)
        {
            // Reloads the layout, restacks every corner, then runs the full parts list update,
            // which raises this flag again. The flag is cleared only after that call, so the same
            // request does not repeat next frame.
            ReloadStepLayoutData();
            UpdateStepLayout();
            UpdatePartListAll();
            IsNeedUpdateStepLayout = false;
            m_StepNoDepthContoller.RecalculateDepth();
        }
        if (IsNeedUpdateComponentDepth)
        {
            IsNeedUpdateComponentDepth = false;
            // Copies the stored depth of each component onto its DepthController. The step
            // number's depth is then recalculated.
            m_StepPreview.GetComponent<DepthController>().Depth = StepItemMeta.CachedStepItemData.StepPreviewDepth;
            m_StepNoDepthContoller.Depth = StepItemMeta.CachedStepItemData.StepNumberDepth;
            m_PartList.GetComponent<DepthController>().Depth = StepItemMeta.CachedStepItemData.PartsListDepth;
            m_SubmodelPreview.GetComponent<DepthController>().Depth = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
            m_StepNoDepthContoller.RecalculateDepth();
        }
    }
    /// <summary>
    /// Sets the step rectangle from the slot size and the stored fractional offsets. For example, a
    /// 1000x800 slot with offsets xMin 0.1, xMax 0.3, yMin 0.05, yMax 0.05 gives x=100, y=40, a
    /// width of 600 and a height of 720. StepWidth and StepHeight are set before any child update
    /// reads them.
    /// </summary>
    public void UpdateAll(bool forRendering = false)
    {
        IsNeedUpdateAll = false;

        var stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;

        m_MainWidget.SetRect(
            stepItemData.m_rectOffset.xMin * ParentSlot.SlotWidth,
            stepItemData.m_rectOffset.yMin * ParentSlot.SlotHeight,
            ParentSlot.SlotWidth * (1 - stepItemData.m_rectOffset.xMin - stepItemData.m_rectOffset.xMax),
            ParentSlot.SlotHeight * (1 - stepItemData.m_rectOffset.yMin - stepItemData.m_rectOffset.yMax));
        StepWidth = m_MainWidget.width;
        StepHeight = m_MainWidget.height;

        // The preview is also asked to recompute its screen rectangle, because the step size may
        // have changed.
        UpdateStepPreview(true);
        UpdateSubModelPreviewAll();
        UpdateCalloutAll();
        UpdateRotationIndicator();

        UpdateStepNumber();

        UpdateStepLayout();

		UpdateSelection();
        #region UpdatePartList
        UpdatePartListAll();
        #endregion

        UpdateStepLayout();
        
        UpdateContentItems();
    }


    /// <summary>
    /// Refreshes the step number, the parts list style and the submodel style first, so their sizes
    /// are current. Then it restacks every corner value, including the free None list.
    /// </summary>
    void UpdateStepLayout()
    {
        UpdateStepNumber();
        UpdatePartListStyle();
        UpdateSubModelPreviewStyle();

        foreach (Ins_StepItem_CornerT cornerT in System.Enum.GetValues(typeof(Ins_StepItem_CornerT)))
        {
            _UpdateComponentPositions(cornerT);
        }
    }

    /// <summary>
    /// The controller shows on selection or hover. The resize bars show only when the step is
    /// selected. The step-number highlight follows its own selection and hover. In render mode the
    /// flag is cleared but no object is changed.
    /// </summary>
    public void UpdateSelection()
    {
        IsNeedUpdateSelectionState = false;
        if(!IsForRendering){
            if (IsSelected || IsHover)
            {
                m_GameObject_Controller.SetActive(true);
                m_GameObject_ResizeBars.SetActive(IsSelected);
            }
            else
            {
                m_GameObject_Controller.SetActive(false);
            }
            m_GameObject_StepNoHighlight.SetActive(IsStepNoSelected || IsStepNoHover);
        }
    }
    public bool IsSelected { get; set; }

    /// <summary>
    /// Runs the style pass first, so visibility and style are settled before the full parts list
    /// update. It then copies the step state into the parts list and updates it fully only if
    /// visible. Finally it raises the layout flag, so the next layout pass places the list at its
    /// new size.
    /// </summary>
    void UpdatePartListAll()
    {
        IsNeedUpdatePartListAll = false;

        //****Should update PartListStyle first to deal with the feature "the positon of PartListNo is shown at left or bottom"
        UpdatePartListStyle();

        m_PartList.ParentStepItem = this;
        m_PartList.StepItemMeta = StepItemMeta;
        m_PartList.StepWidth = StepWidth;
        m_PartList.StepHeight = StepHeight;
        m_PartList.ComponentScale = m_componentScale;
        m_PartList.IsForRendering = IsForRendering;


        var bActive = m_PartList.gameObject.activeSelf;
        m_PartList.gameObject.SetActive(bActive);
        if (bActive)
        {
            m_PartList.UpdateAll();
        }
        //PartList的dragger高度不一定，但都需要更新它的位置使它相連
        IsNeedUpdateStepLayout = true;
    }



    /// <summary>
    /// The parts list is visible only if the step data shows it and the list does not hide itself
    /// for being empty. SetActive runs only on a real change, and the style update runs only while
    /// visible.
    /// </summary>
    void UpdatePartListStyle()
    {
        IsNeedUpdatePartListStyle = false;
        var visible = false;
        {
            m_PartList.CheckIsHidedByEmtpy();
            visible = StepItemMeta.CachedStepItemData.IsShow_PartList && !m_PartList.IsHidedByEmptyPartsList;
        }

        if (m_PartList.gameObject.activeSelf != visible)
        {
            m_PartList.gameObject.SetActive(visible);
        }
        if (visible)
        {
            m_PartList.UpdateStyle();
        }
    }

    /// <summary>
    /// Copies the meta, render mode, step size and scale into the preview before asking it for a
    /// new texture. Only UpdateAll passes true, which also requests a recalculation of the
    /// preview's screen rectangle.
    /// </summary>
    void UpdateStepPreview(bool calculateRect = false)
    {
        IsNeedUpdateStepPreview = false;

        m_StepPreview.StepItemMeta = StepItemMeta;
        m_StepPreview.IsForRendering = IsForRendering;
        m_StepPreview.UpdateSlotSize(StepWidth, StepHeight);
        m_StepPreview.SetComponentScale(m_componentScale);
        if (calculateRect)
        {
            //需要計算 Rect camera動態生成image用
            m_StepPreview.IsNeedToUpdateScreenRectForStep = true;
        }
        m_StepPreview.UpdateTexture();
    }
    private bool IsVisibleSubmodelPreview()
    {
        var stepData = (StepItemMeta.ContentsItemData as Ins_StepItemData);
        return stepData.HasSubmodelPreview();
    }
    private bool IsVisibleCallout()
    {
        var stepData = (StepItemMeta.ContentsItemData as Ins_StepItemData);
        return stepData.HasCalloutSteps();
    }

    /// <summary>
    /// Pushes the state to the submodel preview, matches its visibility to the step data, and
    /// restacks its corner. Its corner position can change when it appears, disappears or changes
    /// size.
    /// </summary>
    private void UpdateSubModelPreviewAll()
    {
        IsNeedUpdateSubModelAll = false;

        m_SubmodelPreview.StepItemMeta = StepItemMeta;
        m_SubmodelPreview.ComponentScale = m_componentScale;
        m_SubmodelPreview.IsForRendering = IsForRendering;

        var visible = IsVisibleSubmodelPreview();

        if (m_SubmodelPreviewWidget.gameObject.activeSelf != visible)
        {
            m_SubmodelPreviewWidget.gameObject.SetActive(visible);
        }
        if (visible)
        {
            m_SubmodelPreview.UpdateAll();
        }

        _UpdateComponentPositions(m_SubmodelPreviewWidget); //以防SubModel位置需要變動，故重新計算一次
    }

    /// <summary>
    /// The lighter path: visibility and style only, then the same restack of the corner that holds
    /// the submodel preview.
    /// </summary>
    private void UpdateSubModelPreviewStyle()
    {
        IsNeedUpdateSubModelStyle = false;
        var visible = IsVisibleSubmodelPreview();
        if (m_SubmodelPreviewWidget.gameObject.activeSelf != visible)
        {
            m_SubmodelPreviewWidget.gameObject.SetActive(visible);
        }
        if (visible)
        {
            m_SubmodelPreview.UpdateStyle();
        }
        _UpdateComponentPositions(m_SubmodelPreviewWidget); //以防SubModel位置需要變動，故重新計算一次
    }

    /// <summary>
    /// Destroys every callout child and recreates one per callout in the step data. Each new
    /// callout meta is linked to this step and this slot, and is added to the slot's contents. The
    /// container is active only while it has children.
    /// </summary>
    private void UpdateCalloutAll()
    {
        IsNeedUpdateCalloutAll = false;

        var stepData = (StepItemMeta.ContentsItemData as Ins_StepItemData);

        // Destroy all callout items
        NGUITools.DestroyChildren(m_calloutsWidget.transform);

        // Re-create all callout items
        foreach (var callOutItemData in stepData.GetCallouts())
        {

            var newCallOutItem = _stepItemCalloutPrefabFactory.Create(_calloutItemPrefab);
            var go = newCallOutItem.gameObject;
            go.transform.SetParent(this.m_calloutsWidget.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            newCallOutItem.ParentStepItem = this;
            newCallOutItem.IsForRendering = IsForRendering;

            newCallOutItem.CallOutItemMeta = new Ins_PageDesign_CallOutItemMeta(callOutItemData);
            newCallOutItem.CallOutItemMeta.ParentStepMeta = StepItemMeta;
            newCallOutItem.CallOutItemMeta.ParentSlotMeta = ParentSlot.SlotMeta;
            newCallOutItem.CallOutItemMeta.ParentSlotMeta.Contents.AddContent(
                newCallOutItem.CallOutItemMeta);

            newCallOutItem.UpdateAll();
        }
        this.m_calloutsWidget.gameObject.SetActive(this.m_calloutsWidget.transform.childCount != 0);
    }

    /// <summary>
    /// Refreshes the style of the existing callouts without recreating them. Every child of the
    /// container must carry an Ins_PageDesign_StepItem_Callout.
    /// </summary>
    private void UpdateCalloutStyle()
    {
        IsNeedUpdateCalloutStyle = false;

        var childCC = m_calloutsWidget.transform.childCount;
        for (int i = 0; i < childCC; i++)
        {
            m_calloutsWidget.transform.GetChild(i).GetComponent<Ins_PageDesign_StepItem_Callout>().UpdateStyle();
        }
    }

    /// <summary>
    /// A stored rectangle with a width or height within 0.001 of zero gets a default 64x64 box,
    /// placed 96 from the left-hand end of the step width and vertically centred. For example, a
    /// 600x400 step puts it at (504, 168). Otherwise the stored fractions are multiplied by the
    /// step size.
    /// </summary>
    private void UpdateRotationIndicator()
    {
        var stepItemData = StepItemMeta.CachedStepItemData;

        IsNeedUpdateRotationIndicator = false;

        //SET POSITION
        m_RotationIndicatorDrag.gameObject.SetActive(stepItemData.IsShowRotationIndicator);
        if (stepItemData.IsShowRotationIndicator)
        {
            if (Vertex.FastApproximately(stepItemData.RotationIndicationRect.width, 0.0f, 0.001f) ||
                Vertex.FastApproximately(stepItemData.RotationIndicationRect.height, 0.0f, 0.001f))
            {
                // SYSNOTE: No initial rotation indicator rect has been given, so we'll try to calculate on the fly.
                m_RotationIndicatorDrag.GetComponent<UIWidget>().SetRect(
                    StepWidth - 96.0f,
                    StepHeight / 2.0f - 32.0f,
                    64.0f,
                    64.0f);
                return;
            }
            m_RotationIndicatorDrag.GetComponent<UIWidget>().SetRect(
                stepItemData.RotationIndicationRect.x * StepWidth,
                stepItemData.RotationIndicationRect.y * StepHeight,
                stepItemData.RotationIndicationRect.width * StepWidth,
                stepItemData.RotationIndicationRect.height * StepHeight);
        }
    }


    /// <summary>
    /// Shows StepNumber + 1, with an empty label for negative numbers. The size is always measured
    /// from the StepNumber + 1 text. The widget size is the text size plus the padding on both
    /// sides, times the scale. For example, text 14x20 with padding 3, 3, 2, 2 at scale 2 gives a
    /// widget of 40x48 and a label of 28x40.
    /// </summary>
    void _UpdateStepNoSize(Ins_StepItemData stepData)
    {
        int stepNumber = stepData.StepNumber;

        m_StepNoLabel.Update();
        if (stepNumber < 0)
        {
            // A negative step number shows an empty label, but the size below is still measured
            // from stepNumber + 1.
            m_StepNoLabel.text = "";
        }
        else
        {
            m_StepNoLabel.text = (stepNumber + 1).ToString();
        }

        m_StepNoLabel.UpdateNGUIText();
        // A very wide region keeps NGUIText from wrapping the number while its printed size is
        // measured.
        NGUIText.regionWidth = 1000000;
        Vector2 numberSize = 
            NGUIText.CalculatePrintedSize((stepNumber + 1).ToString());

        //if textsize is odd number it cant be directly use as widget sizse else it will make the suffle
        //so need to check whether the size is odd number and add 1
        var x = numberSize.x;
        var y = numberSize.y;

        // Only whole odd values are bumped, because a fractional size such as 13.5 fails the `% 2
        // == 1` test. For example, 13 becomes 14, and 13.5 stays unchanged.
        if (x % 2 == 1)
            x = x + 1;

        if (y % 2 == 1)
            y = y + 1;

        numberSize = new Vector2(x, y);

        Vector4 margin = Ins_StyleHelper.LengthUnit.ConvertUnits(
            stepData.StepNumberPaddingInMili,
            Ins_StyleHelper.LengthUnitT.Millimeters,
            Ins_StyleHelper.LengthUnitT.Pixels,
            3);
        m_StepNoWidget.width = Mathf.CeilToInt(numberSize.x + (margin.x + margin.y)) * ComponentScale;
        m_StepNoWidget.height = Mathf.CeilToInt(numberSize.y + (margin.z + margin.w)) * ComponentScale;

        m_StepNoLabel.width = Mathf.CeilToInt(numberSize.x) * ComponentScale;
        m_StepNoLabel.height = Mathf.CeilToInt(numberSize.y) * ComponentScale;

        // The label sits at the left padding and below the padding taken from the fourth margin
        // component, scaled like the widget.
        m_StepNoLabel.transform.localPosition = new Vector2(margin.x, -margin.w) * ComponentScale;
    }
    /// <summary>
    /// Visibility follows the step data. The font is replaced only when its family, style or point
    /// size differs. Colour and size are reapplied on every call, but the corner is restacked only
    /// when visibility, font or the scaled size changed.
    /// </summary>
    void UpdateStepNumber()
    {
        IsNeedUpdateStepNumberStyle = false;

        if (StepItemMeta == null)
        {
            return;
        }

        var stepData = (StepItemMeta.ContentsItemData as Ins_StepItemData);

        bool visible = stepData.IsShowStepNumber;

        bool localDirty = visible != m_StepNoWidget.gameObject.activeSelf;
        m_StepNoWidget.gameObject.SetActive(visible);

        if (visible)
        {
            var expectedFontSize = Ins_FontManager.ConvertFontSizePointsToPixels(stepData.StepNumberFontSize);
            if (!m_StepNoLabel.ambigiousFont.name.Equals(stepData.StepNumberFontFamily) ||
                m_StepNoLabel.fontStyle != stepData.StepNumberFontStyle ||
                m_StepNoLabel.fontSize != expectedFontSize)
            {
                _fontManager.ChangeFontForLabel(
                    m_StepNoLabel,
                    stepData.StepNumberFontFamily,
                    stepData.StepNumberFontStyle,
                    expectedFontSize);
                localDirty = true;
            }

            m_StepNoLabel.color = stepData.StepNumberFontColor;

            _UpdateStepNoSize(stepData);

            // With a scale other than 1, the collider is resized and the font size is multiplied
            // by the scale. For example, a 24-pixel font at scale 2 becomes 48 pixels.
            if (ComponentScale != 1)
            {
                m_StepNoWidget.ResizeCollider();
                if (m_StepNoLabel.fontSize != expectedFontSize * ComponentScale)
                {
                    m_StepNoLabel.fontSize = expectedFontSize * ComponentScale;
                    localDirty = true;
                }
            }
        }

        if (localDirty)
        {
            _UpdateComponentPositions(m_StepNoWidget);
        }

    }

    /// <summary>
    /// Derives both selection flags from the page view's current meta and component type. While the
    /// step number is selected, its depth controller is registered with the page view. If the
    /// selection moves away, the registration is withdrawn only when it still points at this step's
    /// controller. Render mode leaves everything unchanged.
    /// </summary>
    void HandleSelectingComponentChanged()
    {
        if (!IsForRendering)
        {
            IsStepNoSelected = Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta &&
                                Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.StepNumber;
            IsSelected = Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta &&
                                Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.StepPrview;

            if (IsStepNoSelected)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = m_StepNoDepthContoller;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == m_StepNoDepthContoller)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }

            IsNeedUpdateSelectionState = true;
        }
    }
    #endregion
    #region For api test only or unused

    /// <summary>
    /// Assigned in InitLayoutSnapIn from the SnapInGuide child of the overlay panel.
    /// ShowSnapInGuide resizes it for each guide.
    /// </summary>
    private UISprite m_snapInGuide;

    /// <summary>
    /// Holds the guide sprite and the corner widgets. The show and hide methods toggle it as a
    /// whole, and it must contain the children that InitLayoutSnapIn looks up by name.
    /// </summary>
    public GameObject m_GameObject_OverlayPanelForSnapInGuide;

    #endregion

}
