/*
 * Shows the pages of the loaded instruction document as a vertically scrolling list of page cards
 * and keeps card selection in step with it. Page data from the loaded file is wrapped in page
 * metas, and those in card metas; both are reused across rebuilds through dictionaries keyed on
 * the layer below, so per-page state survives edits. Handlers and public calls mostly set flags,
 * and Update works them off in a fixed order: rebuild, height recalculation, redraw, then scroll
 * to the current card. Only a small pool of card objects around the visible range is created, and
 * these are recycled as the view scrolls. Selection changes are broadcast through static delegates
 * so other panels can follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex.Studio;
using InstructionMaker;
using Script.LDrawFiles;
using Script.Services;
using UndoRedo;
using UnityEngine;
using Zenject;


public class Ins_PageDesign_PageCardList : MonoBehaviour
{
    /// <summary>
    /// Page data to make current on the next scroll-to-current pass in Update; it is cleared there
    /// whether or not a matching card is found.
    /// </summary>
    public Ins_PageItemData PostCurrentPageItemData { get; set; }
    public static VoidDelegate onChangedPageCardList;
    public static VoidDelegate onChangedCurrentPageCard;
    /// <summary>
    /// Listeners get the selection list by ref. It is raised from the CurrentPageCardMeta setter
    /// and again by the click handlers, so one click can reach a listener twice.
    /// </summary>
    public static MultipleSelectionDelegate onChangedMultipleSelection;
    public static VoidDelegate onScroll;
    /// <summary>
    /// Run by ClearSelection before any card is deselected, so listeners still see the old
    /// selection.
    /// </summary>
    public static List<EventDelegate> onPrepareClearSelection = new List<EventDelegate>();
    /// <summary>
    /// Assigned in Start, so it is null until an instance has started, and a later instance
    /// replaces it.
    /// </summary>
    public static Ins_PageDesign_PageCardList Current;
    /// <summary>
    /// Texture size in pixels for a card's page preview, written by SetSize and shared by all
    /// instances through these statics.
    /// </summary>
    public static int s_TextureWidth;
    public static int s_TextureHeight;
    [Tooltip("Prefab for Page Card on the Page Design")]
    [SerializeField] private GameObject _pageCardItemPrefab;
    public UIFlow flowlayout;
    public UIWidget info;
    private LDrawModel m_activeModel;
    /// <summary>
    /// Setting a different model drops the current card reference and schedules a full rebuild;
    /// assigning the same model does nothing.
    /// </summary>
    public LDrawModel ActiveModel
    {
        get { return m_activeModel; }
        set
        {
            if (m_activeModel == value) return;
            m_activeModel = value;
            m_CurrentPageCardMeta = null;
            m_isNeedRebuildAll = true;
        }
    }
    /// <summary>
    /// This list and currentVisiblePageCardItemList are filled in parallel by RedrawAll, one entry
    /// per card object placed in that pass.
    /// </summary>
    private List<Ins_PageDesign_PageCardItemMeta> currentVisibleMetaList = new List<Ins_PageDesign_PageCardItemMeta>();

    private List<Transform> currentVisiblePageCardItemList = new List<Transform>();

    private Ins_PageDesign_PageCardItemMeta m_CurrentPageCardMeta;
    public Ins_PageDesign_PageCardItemMeta CurrentPageCardMeta
    {
        get { return m_CurrentPageCardMeta; }
        // The setter only adds to the selection and never clears it, so callers such as
        // HandleOnClick clear first. A null value leaves the selection as is but still raises both
        // events.
        set
        {
            m_CurrentPageCardMeta = value;
            if (m_CurrentPageCardMeta != null)
            {
                m_selectedPageCardMetaList.Add(value);
                m_CurrentPageCardMeta.IsSelected = true;
                m_isNeedReDrawAll = true;
            }

            if (onChangedCurrentPageCard != null)
            {
                onChangedCurrentPageCard();
            }

            if (onChangedMultipleSelection != null)
            {
                onChangedMultipleSelection(ref m_selectedPageCardMetaList);
            }

            //Cleanup resource
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Card count used by the redraw and scroll math; it starts at 3 and is replaced by the real
    /// count in CalculateHeightOfItems.
    /// </summary>
    private int m_numOfItems = 3;
    /// <summary>
    /// These flags are consumed by Update, each at most once per frame, so setting one several
    /// times before Update runs still causes a single pass of that work.
    /// </summary>
    private bool m_isNeedRebuildAll;
    private bool m_isNeedReDrawAll;
    private bool m_isNeedToRecalucateItemsHeight;
    private bool m_isNeedToScrollToCurrentPage;
    /// <summary>
    /// Card metas in page order. After UpdatePageCardMetaList runs, index i here and in
    /// m_pageMetaList refers to the same page.
    /// </summary>
    public List<Ins_PageDesign_PageCardItemMeta> m_pageCardMetaList = new List<Ins_PageDesign_PageCardItemMeta>();
    private List<Ins_PageDesign_PageItemMeta> m_pageMetaList = new List<Ins_PageDesign_PageItemMeta>();
    /// <summary>
    /// Rebuilt after each RebuildPageMetaList so a meta is reused whenever the same page data
    /// object appears again.
    /// </summary>
    private Dictionary<Ins_PageItemData, Ins_PageDesign_PageItemMeta> pageItemDataToPageItemMetaDic = new Dictionary<Ins_PageItemData, Ins_PageDesign_PageItemMeta>();
    /// <summary>
    /// The same reuse for card metas, keyed on page meta and rebuilt in UpdatePageCardMetaList.
    /// </summary>
    private Dictionary<Ins_PageDesign_PageItemMeta, Ins_PageDesign_PageCardItemMeta> pageItemMetaToCardItemDic = new Dictionary<Ins_PageDesign_PageItemMeta, Ins_PageDesign_PageCardItemMeta>();
    public List<Ins_PageDesign_PageCardItemMeta> m_selectedPageCardMetaList = new List<Ins_PageDesign_PageCardItemMeta>();
    /// <summary>
    /// Anchor for shift-click ranges; it is kept across shift-clicks and reset by a plain click.
    /// </summary>
    private Ins_PageDesign_PageCardItemMeta m_shiftSelectionStartedFrom;
    /// <summary>
    /// Set true to RedrawAll on the next RebuildAll
    /// </summary>
    private bool RedrawAllOnReBuild { get; set; }

    /// <summary>
    /// Viewport height seen by the last RedrawAll; Update compares it with the widget height to
    /// notice a resize.
    /// </summary>
    private int m_scrollViewHeight;
    public List<Ins_PageDesign_PageCardItemMeta> SelectedPageCardMetaList { get { return this.m_selectedPageCardMetaList; } }
    /// <summary>
    /// Builds a new list on every read, in selection order, so the result is a snapshot.
    /// </summary>
    public List<Ins_PageItemData> SelectedPageDataList
    {
        get
        {
            List<Ins_PageItemData> pageItemDataList = new List<Ins_PageItemData>();
            foreach (Ins_PageDesign_PageCardItemMeta pageItemMeta in m_selectedPageCardMetaList)
            {
                pageItemDataList.Add(pageItemMeta.PageItemMeta.PageItemData);
            }
            return pageItemDataList;
        }
    }
    public List<Ins_PageDesign_PageItemMeta> PageItemMetaList { get { return this.m_pageMetaList; } }

/// <summary>
    /// Set true to Rebuild all item next frame
    /// </summary>
    /// <param name="redrawall">True to Redraw all item as well</param>
    public void SetIsNeedRebuildAll(bool redrawall = false)
    {
        // The redraw request is stored, not combined, so a later call with false before the next
        // rebuild cancels an earlier true.
        RedrawAllOnReBuild = redrawall;
        m_isNeedRebuildAll = true;
    }

    public UIScrollView scrollView;
    public UIWidget scrollViewWidget;
    public UIPanel uiPanel;
    public UIScrollBar verticalScrollBar;
    /// <summary>
    /// Height of one card in pixels, set by SetSize. While it is 0, Update skips RedrawAll and
    /// AdjustScrollBarPositionForItemMeta returns early.
    /// </summary>
    private int m_itemHeight;
    /// <summary>
    /// Card count times m_itemHeight, the full scrollable content height.
    /// </summary>
    private int m_totalHeight;
    private Ins_PageDesign_PageCardItem_Factory _pageCardItemPrefabFactory;
    private BelleMexWrapper _belleMexWrapper;
    private BelleMex _belleMex;
    private ILoadedFileService _loadedFileService;
    private SignalBus _signalBus;
    private Ins_InsData.Factory _insDataFactory;
    private IActionTrackingService _actionTrackingService;

    /// <summary>
    /// Uses _signalBus, so Init must have run first. The info widget needs a child named Trash with
    /// an SBButton, whose click list is replaced rather than appended to.
    /// </summary>
    private void initEventHandler()
    {
        scrollView.onMomentumMove += OnScrollViewMove;
        EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);
        onChangedMultipleSelection += UpdateInfo;
        Preferences.Instance.onScreenSizeChanged += SetIsNeedToRecalucateItemIndexTrue;

        // The loading signal detaches from the old file's instruction data; the fully loaded
        // signal sets the active model and attaches to the new file.
        _signalBus.Subscribe<Studio.Application.Signals.FileState.FileLoadingSignal>(HandleOnPrepareOpenLDrawFile);
        _signalBus.Subscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(HandleOnCompleteOpenModel);
        
        EventDelegate.Set(info.transform.Find("Trash").GetComponent<SBButton>().onClick, DeleteSelectingPages);
    }

    private void OnDestroy()
    {
        onChangedMultipleSelection -= UpdateInfo;
        Preferences.Instance.onScreenSizeChanged -= SetIsNeedToRecalucateItemIndexTrue;
        _signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileLoadingSignal>(HandleOnPrepareOpenLDrawFile);
        _signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(HandleOnCompleteOpenModel);
        RemoveEventHandlerForInsData();
    }

    /// <summary>
    /// Clears the global selection, wires the handlers, then publishes this instance as Current.
    /// </summary>
    private void Start()
    {
        SelectionManager.Instance.clearSelection();
        initEventHandler();
        Current = this;
    }

    /// <summary>
    /// Fits a card to the scroll view width: the prefab's non-texture margins are kept, and the
    /// texture gets the remaining width at the paper's aspect ratio. For example, width 200,
    /// margins of 20 by 40 and paper of 800 by 1000 give a 180 by 225 texture and a card height of
    /// 265.
    /// </summary>
    public void SetSize(Vector2 paperSize)
    {
        int sclWidth = scrollViewWidget.width;
        
        var itemPrefab = _pageCardItemPrefab.GetComponent<Ins_PageDesign_PageCardItem>();
        var textureWidget = itemPrefab.m_texture;
        Vector2 base_size = itemPrefab.GetComponent<UIWidget>().localSize - textureWidget.localSize;
        float fixedWidth = sclWidth - base_size.x;
        float fixedHeight = (fixedWidth / (float)paperSize.x) * (float)paperSize.y;
        float totalHeight = fixedHeight + base_size.y;
        
        m_itemHeight = (int)totalHeight;
        s_TextureWidth = Mathf.FloorToInt(fixedWidth);
        s_TextureHeight = Mathf.FloorToInt(fixedHeight);
    }

    private bool m_isStarted;

    /// <summary>
    /// Zenject calls this with the injected services; initEventHandler in Start depends on these
    /// fields.
    /// </summary>
    [Inject]
    public void Init(
        Ins_PageDesign_PageCardItem_Factory pageCardItemPrefabFactory,
        BelleMexWrapper belleMexWrapper,
        BelleMex belleMex,
        ILoadedFileService loadedFileService,
        SignalBus signalBus,
        Ins_InsData.Factory insDataFactory,
        IActionTrackingService actionTrackingService)
    {
        _pageCardItemPrefabFactory = pageCardItemPrefabFactory;
        _belleMexWrapper = belleMexWrapper;
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _insDataFactory = insDataFactory;
        _actionTrackingService = actionTrackingService;
    }
    

    /// <summary>
    /// The first frame only checks whether a file was loaded before this object existed and, if so,
    /// runs the load handler. Everything else waits for the next frame.
    /// </summary>
    void Update()
    {
        if (!m_isStarted)
        {
            m_isStarted = true;
            if (_loadedFileService.LoadedFile != null)
            {
                HandleOnCompleteOpenModel();
            }
            return;
        }

        // Nothing is built or drawn while no model is active.
        if (ActiveModel == null) return;

        if (m_scrollViewHeight != scrollViewWidget.height)
        {
            m_isNeedReDrawAll = true;
        }

        // Rebuilding comes first because it changes the card count that the height calculation and
        // the redraw read.
        if (m_isNeedRebuildAll)
        {
            m_isNeedRebuildAll = false;
            RebuildAll();
            m_isNeedReDrawAll = true;
        }

        if (m_isNeedToRecalucateItemsHeight)
        {
            m_isNeedToRecalucateItemsHeight = false;
            CalculateHeightOfItems();
        }

        // RedrawAll divides by m_itemHeight, so it waits until CalculateHeightOfItems has produced
        // a positive height.
        if (m_itemHeight > 0 && m_isNeedReDrawAll)
        {
            m_isNeedReDrawAll = false;
            RedrawAll();
        }

        if (m_isNeedToScrollToCurrentPage)
        {
            m_isNeedToScrollToCurrentPage = false;

            // A requested page is clicked only if a card for it exists; the request is dropped
            // either way.
            if(PostCurrentPageItemData != null)
            {
                foreach (var cardItemMeta in m_pageCardMetaList)
                {
                    if (cardItemMeta.PageItemMeta.PageItemData == PostCurrentPageItemData)
                    {
                        PostCurrentPageItemData = null;
                        HandleOnClick(cardItemMeta);
                        break;
                    }                   
                }
                PostCurrentPageItemData = null;
            }
            // Scrolling is skipped when no current card exists.
            if (m_CurrentPageCardMeta != null) AdjustScrollBarPositionForItemMeta(m_CurrentPageCardMeta.PageItemMeta);
        }
    }

    /// <summary>
    /// Clears only the IsSelected flags and the list. The current card reference stays set, and no
    /// selection event is raised here.
    /// </summary>
    public void ClearSelection()
    {
        EventDelegate.Execute(onPrepareClearSelection);
        if (m_selectedPageCardMetaList.Count > 0)
        {
            foreach (Ins_PageDesign_PageCardItemMeta meta in m_selectedPageCardMetaList)
            {
                meta.IsSelected = false;
            }
            m_selectedPageCardMetaList.Clear();
        }
    }

    /// <summary>
    /// Makes the card the single selection and the current card, ends any shift range, and asks
    /// Update to scroll it into view.
    /// </summary>
    public void HandleOnClick(Ins_PageDesign_PageCardItemMeta meta)
    {
        ClearSelection();
        CurrentPageCardMeta = meta;
        m_shiftSelectionStartedFrom = null;

        if (onChangedMultipleSelection != null)
        {
            onChangedMultipleSelection(ref m_selectedPageCardMetaList);
        }

        m_isNeedToScrollToCurrentPage = true;       
    }

    /// <summary>
    /// The range runs by list index from the anchor to the clicked card, in either direction. With
    /// the anchor at index 2, clicking 5 selects 2 to 5; clicking 0 next selects 0 to 2, because
    /// the anchor stays at 2.
    /// </summary>
    public void HandleOnClickWithShift(Ins_PageDesign_PageCardItemMeta meta)
    {
        if (m_shiftSelectionStartedFrom == null)
        {
            m_shiftSelectionStartedFrom = m_CurrentPageCardMeta;
        }

        int start = m_pageCardMetaList.IndexOf(m_shiftSelectionStartedFrom);
        int end = m_pageCardMetaList.IndexOf(meta);

        if (start > end)
        {
            int buffer = start;
            start = end;
            end = buffer;
        }

        // The lower end becomes current. Its setter adds it to the selection, ClearSelection then
        // empties the list, and the loop adds the whole range.
        if (CurrentPageCardMeta != m_pageCardMetaList[start]) CurrentPageCardMeta = m_pageCardMetaList[start];
        ClearSelection();

        for (int i = start; i <= end; i++)
        {
            m_selectedPageCardMetaList.Add(m_pageCardMetaList[i]);
            m_pageCardMetaList[i].IsSelected = true;
        }

        if (onChangedMultipleSelection != null)
        {
            onChangedMultipleSelection(ref m_selectedPageCardMetaList);
        }
    }

    /// <summary>
    /// Regenerates page data from the steps, then the cards, and consumes the one-shot redraw
    /// request.
    /// </summary>
    private void RebuildAll()
    {
        UpdatePageMetaList(true);
        UpdatePageCardMetaList(RedrawAllOnReBuild);
        RedrawAllOnReBuild = false;  // Reset this flag for next time
        m_isNeedToScrollToCurrentPage = true;
    }

    /// <summary>
    /// Removes all card objects and rebuilds the card meta list from m_pageMetaList. Card metas are
    /// reused for pages still present, and those whose page is gone are destroyed. The current card
    /// is restored by its old list index, not by identity, so removing pages before it can make
    /// another card current.
    /// </summary>
    public void UpdatePageCardMetaList(bool redrawAll = false)
    {
        int selectedIndex = 0;
        if (m_CurrentPageCardMeta != null)
        {
            selectedIndex = m_pageCardMetaList.IndexOf(m_CurrentPageCardMeta);
        }

        DestroyAllVisibleItem();

        //Update PageCardMetaList
        foreach (Ins_PageDesign_PageCardItemMeta cardMeta in m_pageCardMetaList)
        {
            if (!m_pageMetaList.Contains(cardMeta.PageItemMeta))
            {
                cardMeta.Destroy();
            }
        }
        m_pageCardMetaList.Clear();

        foreach (Ins_PageDesign_PageItemMeta pageMeta in m_pageMetaList)
        {
            Ins_PageDesign_PageCardItemMeta cardMeta;
            if (pageItemMetaToCardItemDic.TryGetValue(pageMeta, out cardMeta))
            {
                cardMeta.PageItemMeta = pageMeta;
                m_pageCardMetaList.Add(cardMeta);
            }
            else
            {
                m_pageCardMetaList.Add(new Ins_PageDesign_PageCardItemMeta(pageMeta));
            }
        }

        pageItemMetaToCardItemDic.Clear();
        foreach (Ins_PageDesign_PageCardItemMeta cardMeta in m_pageCardMetaList)
        {
            pageItemMetaToCardItemDic.Add(cardMeta.PageItemMeta, cardMeta);
            // NotifyChanged is sent only when a full redraw was requested; otherwise reused cards
            // keep their state.
            if (redrawAll)
            {
                cardMeta.NotifyChanged();
            }
        }

        if (m_pageCardMetaList.Count > 0)
        {
            // An index outside the new list falls back to the first card. For example, if the
            // current card was at index 4 and three pages remain, index 0 is clicked. If the card
            // at that index is already current, no click or events happen.
            if (selectedIndex < 0 || selectedIndex >= m_pageMetaList.Count) selectedIndex = 0;
            if (m_CurrentPageCardMeta != m_pageCardMetaList[selectedIndex])
            {
                HandleOnClick(m_pageCardMetaList[selectedIndex]);
            }
        }

        m_isNeedToRecalucateItemsHeight = true;

        if (onChangedPageCardList != null)
        {
            onChangedPageCardList();
        }
    }

    private void UpdateInfo(ref List<Ins_PageDesign_PageCardItemMeta> selectedList)
    {
    }

    /// <summary>
    /// Returns -1, by List.IndexOf, for a meta that is not in the list.
    /// </summary>
    public int GetPageIndex(Ins_PageDesign_PageItemMeta itemMeta)
    {
        return m_pageMetaList.IndexOf(itemMeta);
    }

    public int GetTotalNumPages()
    {
        return m_pageMetaList.Count;
    }

    /// <summary>
    /// First marks every meta from the last pass invalid. Each one matched again through its page
    /// data is marked valid, and those left invalid are destroyed. Because the dictionary is
    /// refilled with Dictionary.Add, each page data object may appear only once in PageDataList; a
    /// repeated key throws.
    /// </summary>
    private void RebuildPageMetaList()
    {
        Ins_InsData insData;
        if (_loadedFileService.LoadedFile.TryGetInsData(out insData) == false)
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        List<Ins_PageDesign_PageItemMeta> buffer = m_pageMetaList;
        foreach (Ins_PageDesign_PageItemMeta meta in buffer)
        {
            meta.IsValid = false;
        }

        m_pageMetaList = new List<Ins_PageDesign_PageItemMeta>();
        for (int i = 0; i < insData.PageDataList.Count; i++)
        {
            Ins_PageItemData pageItemData = insData.PageDataList[i];
            Ins_PageDesign_PageItemMeta pageItemMeta;
            if (!pageItemDataToPageItemMetaDic.TryGetValue(pageItemData, out pageItemMeta))
            {
                pageItemMeta = new Ins_PageDesign_PageItemMeta(pageItemData);
            }
            else
            {
                if (!pageItemMeta.IsValid)
                {
                    pageItemMeta.PageItemData = pageItemData;
                }
            }

            pageItemMeta.IsValid = true;
            m_pageMetaList.Add(pageItemMeta);
        }

        foreach (Ins_PageDesign_PageItemMeta meta in buffer)
        {
            if (meta.IsValid == false)
            {
                meta.Destroy();
            }
        }

        pageItemDataToPageItemMetaDic.Clear();
        foreach (Ins_PageDesign_PageItemMeta meta in m_pageMetaList)
        {
            pageItemDataToPageItemMetaDic.Add(meta.PageItemData, meta);
        }
    }

    /// <summary>
    /// Without fromStepEdit, step data for the whole file is rebuilt through the step data service;
    /// with it, only the instruction data is refreshed from the LDraw steps. Both paths then
    /// rebuild the page meta list.
    /// </summary>
    public void UpdatePageMetaList(bool fromStepEdit = false)
    {
        if (!fromStepEdit)
        {
            InstructionMaker.IStepItemDataService.Instance.Rebuild(_loadedFileService.LoadedFile, null);
        }
        else
        {
            Ins_InsData insData;
            if (_loadedFileService.LoadedFile.TryGetInsData(out insData))
            {
                insData.UpdateFromLDrawStep(null);
            }
            else
            {
                Debug.LogError("No instruction data found in the loaded file.");
            }
        }

        RebuildPageMetaList();
    }

    /// <summary>
    /// Creates the page through the wrapper, then inserts its meta into m_pageMetaList directly,
    /// without RebuildPageMetaList, and rebuilds the cards. An index at or past the end appends.
    /// </summary>
    public Ins_PageDesign_PageItemMeta AddEmptyPage(int index, bool focusOnNewPage = true, bool isAutogenerated = false)
    {
        //Update data
        Ins_PageDesign_PageItemMeta ret = new Ins_PageDesign_PageItemMeta(_belleMexWrapper.Ins_PageDesign_AddEmptyPage(index, true, !isAutogenerated));

        if (index >= m_pageMetaList.Count)
        {
            m_pageMetaList.Add(ret);
        }
        else
        {
            m_pageMetaList.Insert(index, ret);
        }
        UpdatePageCardMetaList();

        //Set selection
        if (focusOnNewPage)
        {
            // For an index up to the old page count, the card list now mirrors m_pageMetaList, so
            // the card at index belongs to the new page.
            HandleOnClick(m_pageCardMetaList[index]);
        }
        return ret;
    }

    public void AddEmptyPageBefore(Ins_PageDesign_PageItemMeta itemMeta)
    {
        // A null page appends the new page at the end.
        int index = itemMeta == null ? m_pageMetaList.Count : m_pageMetaList.IndexOf(itemMeta);
        AddEmptyPage(index, true);
    }

    public Ins_PageDesign_PageItemMeta AddEmptyPageAfter(Ins_PageDesign_PageItemMeta itemMeta, bool focusOnNewPage = true, bool isAutogenerated = false)
    {
        // A null page inserts the new page at the front; otherwise it goes right after the given
        // page.
        int index = itemMeta == null ? 0 : m_pageMetaList.IndexOf(itemMeta) + 1;
        return AddEmptyPage(index, focusOnNewPage, isAutogenerated);
    }

    /// <summary>
    /// Deleting only empty pages skips the confirmation. If any selected page has content, the user
    /// is asked first. With nothing selected, DeletePages gets an empty list and does nothing.
    /// </summary>
    public void DeleteSelectingPages()
    {
        List<Ins_PageDesign_PageItemMeta> toDelete = new List<Ins_PageDesign_PageItemMeta>();

        bool allPagesAreEmpty = true;

        foreach (var pageCardItemMeta in m_selectedPageCardMetaList)
        {
            toDelete.Add(pageCardItemMeta.PageItemMeta);
            allPagesAreEmpty &= pageCardItemMeta.PageItemMeta.IsEmptyPage();
        }

        if (allPagesAreEmpty == true)
        {
            DeletePages(toDelete);
        }
        else
        {
            // The callback captures toDelete, so the pages deleted are those that were selected
            // when the dialog opened.
            YesNoWindow.Instantiate("Are you sure you want to delete this page? Any placed content inside will be discarded.", "Delete Page", "Delete", "Cancel", false).OnSubmit =
                (bool ret) => { if (ret) DeletePages(toDelete); };
        }
    }

    /// <summary>
    /// Records one undoable action, holding the page data and the lowest page's position, before
    /// removing each page from the instruction data and from m_pageMetaList.
    /// </summary>
    void DeletePages(List<Ins_PageDesign_PageItemMeta> pageMetaList)
    {
        if (pageMetaList.Count == 0) return;
        // Sorting by PageNum puts the lowest page first; its position is where selection lands
        // after the deletion.
        pageMetaList.Sort((x, y) => { return (x.PageNum - y.PageNum); });
        //PageMeta keeps one.
        Ins_PageDesign_PageItemMeta indexPageMeta = pageMetaList.First();
        int firstIndex = m_pageMetaList.IndexOf(indexPageMeta);

        //Target model update
        List<Ins_PageItemData> listForUndo = new List<Ins_PageItemData>();

        foreach (Ins_PageDesign_PageItemMeta pageMeta in pageMetaList)
        {
            listForUndo.Add(pageMeta.PageItemData);
        }

        Ins_InsData insData;
        if (_loadedFileService.LoadedFile.TryGetInsData(out insData) == false)
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }
        Ins_PageDesign_DeletePagesAction action = new Ins_PageDesign_DeletePagesAction(insData, listForUndo, firstIndex);
        _actionTrackingService.AddAction(action);

        foreach (Ins_PageDesign_PageItemMeta pageMeta in pageMetaList)
        {
            insData.RemovePage(pageMeta.PageItemData, true);
            m_pageMetaList.Remove(pageMeta);
        }

        UpdatePageCardMetaList();

        //Set selection
        if (firstIndex >= m_pageMetaList.Count) firstIndex = m_pageMetaList.Count - 1;
        // Example: deleting indexes 3 and 4 of five pages leaves three, so firstIndex 3 is clamped
        // to 2. Deleting every page gives -1, which just clears the selection.
        if (firstIndex >= 0)
        {
            HandleOnClick(m_pageCardMetaList[firstIndex]);
        }
        else
        {
            ClearSelection();
        }
    }

    /// <summary>
    /// Schedules CalculateHeightOfItems for the next Update; initEventHandler hooks it to screen
    /// size changes.
    /// </summary>
    public void SetIsNeedToRecalucateItemIndexTrue()
    {
        m_isNeedToRecalucateItemsHeight = true;
    }

    /// <summary>
    /// Derives the card height from the paper size in pixels, then the content height and the
    /// scroll bar thumb size. With a 600 pixel viewport and ten 265 pixel cards, the thumb is 600 /
    /// 2650, about 0.23. It never goes below 0.05 and is 1 when there are no cards.
    /// </summary>
    private void CalculateHeightOfItems()
    {
        Ins_InsData insData;
        if (_loadedFileService.LoadedFile.TryGetInsData(out insData) == false)
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        SetSize(
            insData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels)
        );
        
        
        m_numOfItems = m_pageCardMetaList.Count;
        m_totalHeight = m_numOfItems * m_itemHeight;
        if (m_totalHeight != 0)
        {
            verticalScrollBar.barSize = Mathf.Max((float)scrollViewWidget.height / m_totalHeight, 0.05f);
        }
        else
        {
            verticalScrollBar.barSize = 1f;
        }

        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// DestroyImmediate removes the children at once, so a later GetChildList in the same frame no
    /// longer returns them; Unity's deferred Destroy would leave them in place until the end of the
    /// frame.
    /// </summary>
    private void DestroyAllVisibleItem()
    {
        var childList = flowlayout.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            DestroyImmediate(childList[i].gameObject);
        }
        currentVisiblePageCardItemList.Clear();
        currentVisibleMetaList.Clear();
    }

    /// <summary>
    /// Places a fixed pool of card objects over the visible range. The pool size is the number of
    /// viewport slots rounded up, plus two. Each slot i shows a page whose index matches i modulo
    /// the pool size, so a card keeps its slot while scrolling.
    /// </summary>
    private void RedrawAll()
    {
        currentVisibleMetaList.Clear();
        currentVisiblePageCardItemList.Clear();

        m_scrollViewHeight = scrollViewWidget.height;

        int onContainerRealNum = Mathf.FloorToInt((m_scrollViewHeight * 1f) / m_itemHeight);
        int onContainerNum = Mathf.CeilToInt((m_scrollViewHeight * 1f) / m_itemHeight);
        if (onContainerNum < 1)
        {
            onContainerNum = 1;
        }

        //Add more items for smoothness
        onContainerNum += 2;

        int start = 0;
        int end = 0;

        // Example: with a 600 pixel viewport, 265 pixel cards, ten pages and clipOffset.y of -800,
        // the pool is 3 + 2 = 5. Start is 800 / 265 - 1 = 2, end is min(11, 9, 6) = 6, fixedStart
        // is 0, and slots 0 to 4 show pages 5, 6, 2, 3 and 4.
        start = (int)(-uiPanel.clipOffset.y) / m_itemHeight - 1;
        if (start < 0)
        {
            start = 0;
        }

        end = start + m_numOfItems - 1;
        end = Mathf.Min(new Int32[] { end, m_numOfItems - 1, start + onContainerNum - 1 });

        int fixedStart = (start / onContainerNum) * onContainerNum;
        int scrollCenter = m_scrollViewHeight / 2;
        
        List<Transform> usableChildList = flowlayout.GetChildList();
        Transform buffer = null;
        for (int i = 0; i <= onContainerNum - 1; i++)
        {
            int dataIndex = fixedStart + i;

            //Offset
            if (dataIndex < start && dataIndex + onContainerNum < m_numOfItems)
            {
                dataIndex += onContainerNum;
            }
            else if (dataIndex > end && dataIndex - onContainerNum >= 0)
            {
                dataIndex -= onContainerNum;
            }

            // Existing children are reused by position. A missing child is made from the prefab
            // only when the slot has a page.
            if ((usableChildList.Count) <= i)
            {
                buffer = null;
            }
            else
            {
                buffer = usableChildList[i];
                buffer.gameObject.SetActive(true);
            }

            Ins_PageDesign_PageCardItemMeta curMeta = null;
            if (m_pageCardMetaList.Count > dataIndex)
            {
                curMeta = m_pageCardMetaList[dataIndex];
                if (buffer == null)
                {
                    buffer = _pageCardItemPrefabFactory.Create(_pageCardItemPrefab).transform;
                    buffer.gameObject.SetActive(true);
                    buffer.SetParent(flowlayout.transform);
                    buffer.localScale = Vector3.one;
                }
                Ins_PageDesign_PageCardItem item = buffer.GetComponent<Ins_PageDesign_PageCardItem>();
                item.ItemMeta = curMeta;
                item.Resize(scrollViewWidget.width, m_itemHeight);
                item.PageNumber(dataIndex + 1);

                buffer.SetSiblingIndex(i);
                currentVisibleMetaList.Add(curMeta);
                currentVisiblePageCardItemList.Add(buffer);

                int offsetY = 0;
                // Position comes from the page index, not the slot, so sibling order does not
                // affect where a card appears; offsetY is always 0.
                buffer.GetComponent<UIWidget>().transform.localPosition = new Vector3(-scrollViewWidget.width / 2, -dataIndex * m_itemHeight + scrollCenter + offsetY, 0);
            }

            //Destroy the not using game obejct
            if (curMeta == null && buffer != null)
            {
                DestroyImmediate(buffer.gameObject);
                buffer = null;
            }
        }//for

        // Children beyond the pool are hidden rather than destroyed.
        for (int i = onContainerNum; i < usableChildList.Count; i++)
        {
            usableChildList[i].gameObject.SetActive(false);
        }

        scrollView.InvalidateBounds();
        // Converts the clip offset back to a 0 to 1 bar value, the inverse of
        // OnHandleVerticalScrollBarValueChanged.
        verticalScrollBar.value = -uiPanel.clipOffset.y / (m_totalHeight - scrollViewWidget.height);
        // A thumb at nearly full size means all content fits, so the bar is hidden.
        if (verticalScrollBar.barSize > 0.999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }


        // When there are fewer pages than fully visible slots, the view snaps back to the top.
        if (m_numOfItems < onContainerRealNum)
        {
            //Reset scroll position
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1f;
            verticalScrollBar.value = 0f;
        }
    }

    /// <summary>
    /// Moves the bar just enough to bring a page fully into view, measured in card units and
    /// divided by the number of scrollable steps. With a 600 pixel viewport, 200 pixel cards, ten
    /// pages and the view at the top, page 5 lies past the last fully visible index 2. The value
    /// then grows by (5 - 2) / 7, which OnHandleVerticalScrollBarValueChanged maps to a clip offset
    /// of -600, showing pages 3 to 5.
    /// </summary>
    public void AdjustScrollBarPositionForItemMeta(Ins_PageDesign_PageItemMeta itemMeta)
    {
        if (m_itemHeight == 0 || m_totalHeight == 0)
        {
            return;
        }

        int index = m_pageMetaList.IndexOf(itemMeta);
        int onContainerNum = Mathf.CeilToInt((m_scrollViewHeight * 1f) / m_itemHeight);
        if (onContainerNum < 1)
        {
            onContainerNum = 1;
        }

        float realScrollChance = m_numOfItems - onContainerNum;
        float startIndex = (-uiPanel.clipOffset.y) / m_itemHeight;
        float endIndex = startIndex + ((m_scrollViewHeight * 1f) / m_itemHeight) - 1;

        int restrictedStart = Mathf.CeilToInt(startIndex);
        int restrictedEnd = Mathf.FloorToInt(endIndex);

        if (index < restrictedStart)
        {
            verticalScrollBar.value += (index - startIndex) / realScrollChance;
        }
        else if (index > restrictedEnd)
        {
            verticalScrollBar.value += (index - endIndex) / realScrollChance;
        }

        // With a full-size thumb there is nothing to scroll, so the value is forced to 0.
        if (verticalScrollBar.barSize == 1f) verticalScrollBar.value = 0f;
    }

    /// <summary>
    /// If the panel is taller than the content, a momentum move snaps back to the top; every move
    /// also schedules a redraw.
    /// </summary>
    private void OnScrollViewMove()
    {
        if (scrollView.GetComponent<UIPanel>().height > m_totalHeight)
        {
            //Reset scroll position
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1f;
            verticalScrollBar.value = 0f;
        }

        if (onScroll != null)
        {
            onScroll();
        }
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Maps the bar value from 0 to 1 onto clip offsets from 0 to minus the content height less the
    /// viewport, and moves the panel transform the opposite way. RedrawAll later reads clipOffset.y
    /// to find the first visible page.
    /// </summary>
    private void OnHandleVerticalScrollBarValueChanged()
    {
        uiPanel.clipOffset = new Vector2(0f, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0f, -uiPanel.clipOffset.y, 0);

        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// A page data change in the instruction data only schedules a rebuild.
    /// </summary>
    private void OnHandlePageDataListModified()
    {
        m_isNeedRebuildAll = true;
    }

    private void HandleOnPrepareOpenLDrawFile()
    {
        RemoveEventHandlerForInsData();
    }
    
    /// <summary>
    /// Both subscription helpers return without doing anything when no file is loaded or it has no
    /// instruction data.
    /// </summary>
    private void AddEventHandlerForInsData()
    {
        Ins_InsData insData;
        if (_loadedFileService.LoadedFile == null || _loadedFileService.LoadedFile.TryGetInsData(out insData) == false)
        {
            return;
        }
        insData.onPageDataChanged += OnHandlePageDataListModified;
    }
    
    private void RemoveEventHandlerForInsData()
    {
        Ins_InsData insData;
        if (_loadedFileService.LoadedFile == null || _loadedFileService.LoadedFile.TryGetInsData(out insData) == false)
        {
            return;
        }
        insData.onPageDataChanged -= OnHandlePageDataListModified;
    }
    

    /// <summary>
    /// Takes the first submodel as the active model, which schedules a rebuild. It then creates and
    /// initialises instruction data if the file has none, and subscribes to its page changes.
    /// </summary>
    private void HandleOnCompleteOpenModel()
    {
        ActiveModel = _loadedFileService.LoadedFile.SubModels[0];

        LDrawFile file = _loadedFileService.LoadedFile;
        Ins_InsData insData;
        if (file.TryGetInsData(out insData) == false)
        {
            insData = _insDataFactory.Create();
            file.SetInsData(insData);
            insData.InitWithLDrawFile(file);
        }

        AddEventHandlerForInsData();
    }

    /// <summary>
    /// Refreshes only the card objects placed by the last RedrawAll.
    /// </summary>
    private void HandleOnUpdateStyle()
    {
        foreach (var item in currentVisiblePageCardItemList)
        {
            item.GetComponent<Ins_PageDesign_PageCardItem>().UpdateAll();
        }
    }

    /// <summary>
    /// This function only update "local note", but not for next action. But it doesn't make any problem.
    /// </summary>
    public void OnUpdateLocalStyleForSelectedPages()
    {
        foreach (var item in currentVisiblePageCardItemList)
        {
            var itemComp = item.GetComponent<Ins_PageDesign_PageCardItem>();
            if (itemComp.ItemMeta.IsSelected)
                itemComp.UpdateAll();
        }
    }
    

    /// <summary>
    /// Because the list is passed by ref, a listener could replace the selection list field itself.
    /// </summary>
    public delegate void MultipleSelectionDelegate(ref List<Ins_PageDesign_PageCardItemMeta> selectedList);
    public delegate void VoidDelegate();
}//class
