/*
 * Builds and refreshes the on-page view of one slot of an instruction page design from its meta
 * model. Ins_PageDesign_SlotItemMeta wraps the slot data, listens to its change and layout events,
 * reconciles its list of content metas, and raises onChanged, onStepLayoutChanged and
 * onSelectionStateChanged. The Ins_PageDesign_SlotItem view subscribes to those events when its
 * SlotMeta is assigned. Its handlers only set dirty flags, and Update then rebuilds every child or
 * forwards a step layout notice. Children come from Zenject-injected factories: step and arrow
 * items go under m_Container, while color guide and BOM items go under the parent page's slot
 * container and are tracked separately so they can be destroyed too.
 */
using Script.InstructionMaker;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_SlotItem : MonoBehaviour
{
    /// <summary>
    /// Shared by every slot: the slot whose highlight was last turned on through Highlight, or null
    /// when none is tracked.
    /// </summary>
    static Ins_PageDesign_SlotItem  LastHighlightSlot;

    /// <summary>
    /// Copied onto every item AddContents creates, and used by the center-align menu action.
    /// </summary>
    public int ComponentScale { get; set; }

    public bool IsForRendering { get; set; }

    #region Prefabs
    [SerializeField]
    [Tooltip("Prefab for Step Item on Instruction Page Design")]
    GameObject _stepItemPrefab;
    

    [SerializeField]
    [Tooltip("Prefab for Color Guide Item on Instruction Page Design")]
    GameObject _colorGuideItemPrefab;

    [SerializeField]
    [Tooltip("Prefab for Size Guide Item on Instruction Page Design")]
    GameObject _sizeGuideItemPrefab;

    [SerializeField]
    [Tooltip("Prefab for BOM Item on Instruction Page Design")]
    GameObject _bomItemPrefab;
    
    [SerializeField]
    [Tooltip("Prefab for Image Item on Instruction Page Design")]
    GameObject _imageItemPrefab;

    [SerializeField]
    [Tooltip("Prefab for Arrow Item on Instruction Page Design")]
    GameObject _arrowItemPrefab;

    #endregion

    public Ins_PageDesign_PageItem ParentPageItem { get; set; }

    [SerializeField]
    public SBPopupListRoot _slotAreaPopUpListRoot;

    /// <summary>
    /// Parent of step and arrow items; UpdateContents destroys all of its children before
    /// rebuilding.
    /// </summary>
    public GameObject m_Container;

    public GameObject m_HighlightGO;

    /// <summary>
    /// The setter moves the three event subscriptions from the old meta to the new one and then
    /// marks a full rebuild; assigning the same instance returns early, so handlers are never added
    /// twice.
    /// </summary>
    public Ins_PageDesign_SlotItemMeta SlotMeta
    {
        get
        {
            return m_slotMeta;
        }

        set
        {
            if (m_slotMeta == value)
            {
                return;
            }

            this.RemoveEventHandler();

            m_slotMeta = value;

            this.AddEventHandler();

            this.IsNeedUpdateAll = true;
        }
    }

    public bool IsNeedUpdateAll
    {
        get
        {
            return m_IsNeedUpdateAll;
        }
        set
        {
            m_IsNeedUpdateAll = value;
        }
    }

    public bool IsNeedUpdateStepLayout
    {
        get
        {
            return m_IsNeedUpdateStepLayout;
        }
        set
        {
            m_IsNeedUpdateStepLayout = value;
        }
    }

    /// <summary>
    /// Maps each activated buffer exchange that shows an arrow to the arrow object built for it;
    /// cleared on each rebuild, and Dictionary.Add throws if the same data is reached twice in one
    /// rebuild.
    /// </summary>
    Dictionary<BufferExchangeItemData, GameObject> m_BufferExchangeDataToGameObjectDic = new Dictionary<BufferExchangeItemData, GameObject>();

    /// <summary>
    /// Starts true so the first Start or Update with a meta builds the children.
    /// </summary>
    bool m_IsNeedUpdateAll = true;

    bool m_IsNeedUpdateBufferExchangeArrows;

    bool m_IsNeedUpdateStepLayout;

    Ins_PageDesign_SlotItemMeta m_slotMeta;

    /// <summary>
    /// The step meta from the most recent step item built by AddContents; read by Update and by the
    /// popup menu actions, and not reset by a rebuild.
    /// </summary>
    private Ins_PageDesign_StepItemMeta StepItemMeta { get; set; }

    /// <summary>
    /// Color guide and BOM objects live under the page's slot container, not m_Container, so
    /// DestroyChildren does not reach them and they are destroyed from this set instead.
    /// </summary>
    HashSet<GameObject> m_insertedItemSet = new HashSet<GameObject>();

    public bool IsNeedUpdateSelectionState { get; set; }

    /// <summary>
    /// Read from the slot's UIWidget on every access, so the step and arrow rects always use the
    /// current slot size.
    /// </summary>
    public int SlotWidth
    {
        get
        {
            return this.GetComponent<UIWidget>().width;
        }
    }

    public int SlotHeight
    {
        get
        {
            return this.GetComponent<UIWidget>().height;
        }
    }

    /// <summary>
    /// Example: with slot A highlighted, setting B.Highlight = true first sets A.Highlight = false,
    /// which hides A's highlight and clears the static field, and then B shows its highlight and
    /// becomes LastHighlightSlot.
    /// </summary>
    public bool Highlight
    {
        set
        {
            if (value)
            {
                // already set.
                if (LastHighlightSlot == this)
                {
                    return;
                }

                // change LastHighlight
                if (LastHighlightSlot != null)
                {
                    LastHighlightSlot.Highlight = false;
                }

                m_HighlightGO.SetActive(value);

                LastHighlightSlot = this;
            }
            else
            {
                // Turning any slot off also turns off whichever other slot holds the highlight,
                // and the static field is cleared either way.
                if (LastHighlightSlot != null && LastHighlightSlot != this)
                {
                    LastHighlightSlot.Highlight = false;
                }

                m_HighlightGO.SetActive(value);

                LastHighlightSlot = null;
            }
        }
    }

    /// <summary>
    /// Null-safe, and paired with RemoveEventHandler in the SlotMeta setter and in OnDestroy so a
    /// replaced or destroyed view stops receiving events.
    /// </summary>
    private void AddEventHandler()
    {
        if (m_slotMeta == null)
        {
            return;
        }

        m_slotMeta.onChanged += this.HandleChanged;

        m_slotMeta.onStepLayoutChanged += this.HandleStepLayoutChanged;

        m_slotMeta.onSelectionStateChanged += this.HandleChangedSelectionState;
    }

    private void RemoveEventHandler()
    {
        if (m_slotMeta == null)
        {
            return;
        }

        m_slotMeta.onChanged -= this.HandleChanged;

        m_slotMeta.onStepLayoutChanged -= this.HandleStepLayoutChanged;

        m_slotMeta.onSelectionStateChanged -= this.HandleChangedSelectionState;
    }

    /// <summary>
    /// Handlers only set flags; the work waits for Update, so several events in one frame lead to a
    /// single rebuild.
    /// </summary>
    private void HandleChanged()
    {
        this.IsNeedUpdateAll = true;
    }

    private void HandleStepLayoutChanged()
    {
        this.IsNeedUpdateStepLayout = true;
    }

    private void HandleChangedSelectionState()
    {
        this.IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// Clears the flags first, removes both kinds of children, then rebuilds in ContentsList order;
    /// it needs a non-null SlotMeta, which both callers check.
    /// </summary>
    public void UpdateContents()
    {
        this.IsNeedUpdateAll = false;
        this.IsNeedUpdateSelectionState = false;

        // destroy children
        NGUITools.DestroyChildren(m_Container.transform);
        this.DestroyInsertedItems();
        m_BufferExchangeDataToGameObjectDic.Clear();
        // create child
        foreach (var item in this.SlotMeta.Contents.ContentsList)
        {
            this.AddContents(item);
        }
    }

    void DestroyInsertedItems()
    {
        foreach (var item in m_insertedItemSet)
        {
            Destroy(item);
        }
    }

    /// <summary>
    /// Called by NGUI when the slot is clicked: it makes this slot's meta the page view's current
    /// selection and clears any selected component.
    /// </summary>
    void OnClick()
    {
        Ins_PageDesign_PageView.Current.SelectingSlotMeta = this.SlotMeta;
        Ins_PageDesign_PageView.Current.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }

    /// <summary>
    /// Builds one child for the meta's type and returns it, or returns null for a type not handled
    /// here.
    /// </summary>
    public GameObject AddContents(Ins_IPageDesign_ContentItemMeta meta)
    {
        GameObject ret = null;

        if (meta is Ins_PageDesign_StepItemMeta)
        {
            var item =_stepItemPrefabFactory.Create(_stepItemPrefab);
            ret = item.gameObject;
            ret.transform.SetParent(m_Container.transform);
            ret.transform.localScale = Vector3.one;
            ret.SetActive(true);

            var stepItem = item;
            stepItem.ParentSlot = this;
            stepItem.StepItemMeta = meta as Ins_PageDesign_StepItemMeta;
            stepItem.IsForRendering = this.IsForRendering;

            stepItem.SetComponentScale(this.ComponentScale);
            StepItemMeta = meta as Ins_PageDesign_StepItemMeta;

            (ret.GetComponent<UIWidget>()).SetRect(StepItemMeta.CachedStepItemData.m_rectOffset.xMin * SlotWidth,
                                                    StepItemMeta.CachedStepItemData.m_rectOffset.yMin * SlotHeight,
                                                    SlotWidth * (1 - StepItemMeta.CachedStepItemData.m_rectOffset.xMin - StepItemMeta.CachedStepItemData.m_rectOffset.xMax),
                                                    SlotHeight * (1 - StepItemMeta.CachedStepItemData.m_rectOffset.yMin - StepItemMeta.CachedStepItemData.m_rectOffset.yMax));


            // Each activated buffer exchange with a shown arrow, in any step of any callout, gets
            // an arrow item through a recursive call, created after the step and under the same
            // container.
            foreach (var calloutItemData in (meta as Ins_PageDesign_StepItemMeta).CachedStepItemData.GetCallouts())
            {
                foreach (var calloutStepData in calloutItemData.GetCalloutStepDataList())
                {
                    foreach (var bufferExchangeItemData in calloutStepData.StepItemData.BufferExchangeItemDataList)
                    {
                        if (bufferExchangeItemData.IsActivated && bufferExchangeItemData.IsShowArrow)
                        {
                            m_BufferExchangeDataToGameObjectDic.Add(bufferExchangeItemData, this.AddContents(new Ins_PageDesign_ArrowItemMeta(bufferExchangeItemData.ArrowItemData)));
                        }
                    }
                }
            }
        }
        else if (meta is Ins_PageDesign_ColorGuideItemMeta )
        {
            var colorGuideItemMeta = meta as Ins_PageDesign_ColorGuideItemMeta;
            ret = this._colorGuideItemPrefabFactory.Create(_colorGuideItemPrefab).gameObject;
            // Color guides sit on the page rather than inside the slot and are sized to the whole
            // page canvas.
            ret.transform.SetParent(this.ParentPageItem.SlotContainer);
            ret.transform.localScale = Vector3.one;
            ret.SetActive(true);
            (ret.GetComponent<UIWidget>()).SetRect(0, 0,
                                                   this.ParentPageItem.PageCanvasWidth,
                                                   this.ParentPageItem.PageCanvasHeight);

            var colorGuideItem = ret.GetComponent<Ins_PageDesign_ColorGuideItem>();
            colorGuideItem.ParentSlot = this;
            colorGuideItem.ItemMeta = colorGuideItemMeta;
            colorGuideItem.IsForRendering = this.IsForRendering;
            colorGuideItem.ComponentScale = this.ComponentScale;
            m_insertedItemSet.Add(ret);
            // Depth is controlled from the parent page's root because the object is not under this
            // slot.
            ret.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }
        else if (meta is Ins_PageDesign_BOMItemMeta) 
        {
            ret = this._bomItemPrefabFactory.Create(_bomItemPrefab).gameObject;
            ret.transform.SetParent(this.ParentPageItem.SlotContainer);
            ret.transform.localScale = Vector3.one;
            ret.SetActive(true);

            var bomItem = ret.GetComponent<Ins_PageDesign_BOMItem>();
            bomItem.ItemMeta = meta as Ins_PageDesign_BOMItemMeta;
            bomItem.IsForRendering = this.IsForRendering;
            bomItem.ParentPageItem = this.ParentPageItem;
            bomItem.ComponentScale = this.ComponentScale;
            // Clears the drag bounds on NGUI's UIDragObject.
            ret.GetComponent<UIDragObject>().contentRect = null;
            

            m_insertedItemSet.Add(ret);
            ret.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }
        else if (meta is Ins_PageDesign_ArrowItemMeta)
        {
            // A callout step's buffer-exchange arrow, made as a step makes its own: it covers the
            // whole slot, so it can reach outside the callout.
            var arrowItemMeta = meta as Ins_PageDesign_ArrowItemMeta;
            ret = this._arrowItemPrefabFactory.Create(_arrowItemPrefab).gameObject;
            ret.transform.SetParent(m_Container.transform);
            ret.transform.localScale = Vector3.one;
            ret.SetActive(true);
            (ret.GetComponent<UIWidget>()).SetRect(0, 0, SlotWidth, SlotHeight);

            var arrowItem = ret.GetComponent<Ins_PageDesign_ArrowItem>();
            arrowItem.ItemMeta = arrowItemMeta;
            arrowItem.IsForRendering = this.IsForRendering;
            arrowItem.ComponentScale = this.ComponentScale;
            // Gives the arrow meta the page it belongs to, taken from the parent page view.
            arrowItemMeta.ParentPageMeta = this.ParentPageItem.ItemMeta;
            ret.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }

        return ret;
    }

    /// <summary>
    /// Builds the contents if a meta was assigned before Start, then hooks the slot area popup
    /// menu. The menu cases match OriginalText against literal labels, so renaming a menu entry
    /// needs the same change here, and both actions rely on StepItemMeta having been set by a step
    /// item.
    /// </summary>
    void Start()
    {
        if (this.SlotMeta != null && this.IsNeedUpdateAll)
        {
            this.UpdateContents();
        }


        _slotAreaPopUpListRoot.onSelectMenuItem += (item) =>
        {
            switch (item.OriginalText)
            {
                case "Align to Previous Step Image":
                    _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview(StepItemMeta.CachedStepItemData, Ins_PageDesign_StepPreviewUtility.GetSnapToPrevStepTargetPosOffset(StepItemMeta, null), true, true);
                    break;
                case "Align to Current Step Center":
                    _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview(StepItemMeta.CachedStepItemData, Ins_PageDesign_StepPreviewUtility.GetSnapToCenterTargetPosOffset(StepItemMeta, ComponentScale, null), true, true);
                    break;
            }
        };
    }

    /// <summary>
    /// Unsubscribes from the meta and destroys the page-level objects, which are not children of
    /// this object.
    /// </summary>
    void OnDestroy()
    {
        this.RemoveEventHandler();

        this.DestroyInsertedItems();
    }

    /// <summary>
    /// Polls the dirty flags once per frame; nothing happens while no meta is assigned.
    /// </summary>
    void Update()
    {
        if (null == this.SlotMeta)
        {
            return;
        }

        if (this.IsNeedUpdateAll)
        {
            // A full rebuild makes a pending layout notice redundant, so that flag is cleared
            // before rebuilding.
            this.IsNeedUpdateStepLayout = false;
            this.UpdateContents();
        }

        if (this.IsNeedUpdateStepLayout)
        {
            this.IsNeedUpdateStepLayout = false;

            // The layout notice is passed to the step meta from the last build, if any.
            if (this.StepItemMeta != null)
            {
                this.StepItemMeta.NotifyChangedStepLayout();
            }
        }
    }

    #region Utility

    /// <summary>
    /// Turns the widget's local position into the position of its top-left corner, as a fraction of
    /// the slot size. Example: a 200x100 widget with a centered pivot at (300, -50) in a 1000x500
    /// slot gives corner (200, 0) and returns (0.2, 0).
    /// </summary>
    public Vector2 GetComponentSlotPosition(UIWidget widget)
    {
        Vector3 pos = widget.transform.localPosition + new Vector3(-widget.width * widget.pivotOffset.x,
                                                                    widget.height * (1 - widget.pivotOffset.y));
        return new Vector2(pos.x / SlotWidth, pos.y / SlotHeight);
    }

    /// <summary>
    /// Inverse of GetComponentSlotPosition: slot position (0.2, 0) for the same 200x100 centered
    /// widget in a 1000x500 slot gives local position (300, -50).
    /// </summary>
    public Vector2 GetComponentLocalPosition(UIWidget widget, Vector2 slotPosition)
    {
        Vector2 pivotOffset = widget.pivotOffset;
        return new Vector2(slotPosition.x * SlotWidth + widget.width * pivotOffset.x,
                            slotPosition.y * SlotHeight - widget.height * (1 - pivotOffset.y));
    }
    #endregion
    #region Zenject
    Ins_PageDesign_StepItem_Factory _stepItemPrefabFactory;
    Ins_PageDesign_ColorGuideItem_Factory _colorGuideItemPrefabFactory;
    Ins_PageDesign_BOMItem_Factory _bomItemPrefabFactory;
    Ins_PageDesign_ArrowItem_Factory _arrowItemPrefabFactory;
    BelleMexWrapper _belleMexWrapper;

    /// <summary>
    /// Zenject calls this with the factories and the wrapper used by AddContents and by the popup
    /// menu actions.
    /// </summary>
    [Inject]
    public void Init(Ins_PageDesign_StepItem_Factory stepItemPrefabFactory, 
        Ins_PageDesign_ColorGuideItem_Factory colorGuideItemPrefabFactory, 
        Ins_PageDesign_BOMItem_Factory bomItemPrefabFactory, 
        Ins_PageDesign_ArrowItem_Factory arrowItemPrefabFactory, 
        BelleMexWrapper belleMexWrapper)

    {
        _stepItemPrefabFactory = stepItemPrefabFactory;
        _colorGuideItemPrefabFactory = colorGuideItemPrefabFactory;
        _bomItemPrefabFactory = bomItemPrefabFactory;
        _arrowItemPrefabFactory = arrowItemPrefabFactory;
        _belleMexWrapper = belleMexWrapper;
    }

    #endregion
}



/// <summary>
/// Model side of a slot: it owns the content metas for one slot's data and turns data events into
/// the events the slot view listens to.
/// </summary>
public class Ins_PageDesign_SlotItemMeta
{
    public delegate void VoidDelegate();
    public VoidDelegate onChanged;

    public VoidDelegate onStepLayoutChanged;

    public VoidDelegate onSelectionStateChanged;

    Ins_SlotItemData m_slotData;

    Ins_PageDesign_ContentMetas m_contents;

    /// <summary>
    /// Created on first access with a back reference to this meta, so the getter does not return
    /// null; replacing the list with another instance calls NotifyChanged.
    /// </summary>
    public Ins_PageDesign_ContentMetas Contents
    {
        get
        {
            if (m_contents == null)
            {
                m_contents = new Ins_PageDesign_ContentMetas();
                m_contents.ParentSlotMeta = this;
            }

            return m_contents;
        }
        set
        {
            if (m_contents == value)
            {
                return;
            }
            m_contents = value;
            this.NotifyChanged();
        }
    }

    /// <summary>
    /// Moves the data subscriptions from the old data to the new one without raising a change.
    /// </summary>
    public Ins_SlotItemData SlotData
    {
        get
        {
            return m_slotData;
        }
        set
        {
            if (m_slotData == value)
            {
                return;
            }

            if (m_slotData != null)
            {
                this.RemoveEventHandler();
            }

            m_slotData = value;

            if (m_slotData != null)
            {
                this.AddEventHandler();
            }
        }
    }

    bool m_IsSelected;

    /// <summary>
    /// Raises the selection event on every set, even if the value is unchanged.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return m_IsSelected;
        }
        set
        {
            m_IsSelected = value;
            this.NotifyChangedSelectionState();
        }
    }

    /// <summary>
    /// Reads and writes go straight through to the content list.
    /// </summary>
    public bool IsForStep
    {
        get
        {
            if (null == this.Contents)
            {
                return false;
            }
            return this.Contents.IsForStep;
        }
        set
        {
            if (null == this.Contents)
            {
                return;
            }
            this.Contents.IsForStep = value;
        }
    }

    Ins_PageDesign_PageItemMeta m_parentPageMeta;

    public Ins_PageDesign_PageItemMeta ParentPageMeta
    {
        get
        {
            return m_parentPageMeta;
        }
        set
        {
            this.m_parentPageMeta = value;
        }
    }

    private void AddEventHandler()
    {
        m_slotData.onDataChanged += this.NotifyChanged;

        m_slotData.onStepLayoutChanged += this.NotifyStepLayoutChanged;
    }

    private void RemoveEventHandler()
    {
        m_slotData.onDataChanged -= this.NotifyChanged;

        m_slotData.onStepLayoutChanged -= this.NotifyStepLayoutChanged;
    }

    /// <summary>
    /// Reconciles the content metas with the data list and then notifies. Example: with data [A, B,
    /// C] and metas for [A, D], RemoveAll drops D, the loop removes A from the copy, and metas for
    /// B and C are appended. It needs SlotData to be set.
    /// </summary>
    public void NotifyChanged()
    {
        // Copied so that removing the items already present does not change the data list itself.
        var removeContentDataList = new List<Ins_IContentItemData>(m_slotData.ContentDataList);
        if (null != m_contents)
        {
            m_contents.ContentsList.RemoveAll(obj => false == m_slotData.ContentDataList.Contains(obj.ContentsItemData));

            // get removed items
            foreach (var item in m_contents.ContentsList)
            {
                removeContentDataList.Remove(item.ContentsItemData);
            }
        }

        foreach (var item in removeContentDataList)
        {
            this.Contents.AddContent(item);
        }

        // Raised after the reconciliation, so a slot view rebuilding on the next frame sees the
        // updated list.
        this.onChanged?.Invoke();

        this.ParentPageMeta?.NotifyChildStateChanged();
    }

    public void NotifyStepLayoutChanged()
    {
        if (this.onStepLayoutChanged != null)
        {
            this.onStepLayoutChanged();
        }
    }

    public void NotifyChangedSelectionState()
    {

        if (this.onSelectionStateChanged != null)
        {
            this.onSelectionStateChanged();
        }

    }

    /// <summary>
    /// Subscribes to the data through the SlotData setter, then creates a meta for each content
    /// data item in list order.
    /// </summary>
    public Ins_PageDesign_SlotItemMeta(Ins_SlotItemData slotData)
    {
        this.SlotData = slotData;

        for (int i = 0; i < slotData.ContentDataList.Count; i++)
        {
            this.Contents.AddContent(slotData.ContentDataList[i]);
        }
    }

    /// <summary>
    /// Adds the meta locally first, then records the content in the slot data through the wrapper
    /// with the given undo and user-action flags; returns the new meta.
    /// </summary>
    public Ins_IPageDesign_ContentItemMeta AddContent(Ins_IContentItemData contentData, bool useUndo = true, bool isUserAction = true)
    {
        var ret = this.Contents.AddContent(contentData);

        BelleMexWrapper.Instance.Ins_PageDesign_AddContentItem(m_slotData, contentData, useUndo, isUserAction);

        return ret;
    }

    /// <summary>
    /// Removes the meta, deletes its data through the wrapper with the given flags, then tells the
    /// parent page that a child changed.
    /// </summary>
    public void RemoveContent(Ins_IPageDesign_ContentItemMeta contentMeta, bool notifyChange = true, bool useUndo = true)
    {
        this.m_contents.RemoveContent(contentMeta);

        BelleMexWrapper.Instance.Ins_PageDesign_DeleteContentItem(m_slotData, contentMeta.ContentsItemData, notifyChange, useUndo);

        if (this.ParentPageMeta != null)
        {
            this.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Stops listening to the slot data and destroys each content meta; the list itself is not
    /// cleared.
    /// </summary>
    public void Destroy()
    {
        this.RemoveEventHandler();

        // remove subContents too
        foreach (var ContentMeta in this.Contents.ContentsList)
        {
            ContentMeta.Destroy();
        }
    }
}

/// <summary>
/// Zenject factory that creates a slot view from the prefab passed to Create.
/// </summary>
public class Ins_PageDesign_SlotItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_SlotItem>
{
}
