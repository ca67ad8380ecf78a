/*
 * Shows the current step's sub-parts as a scrolling grid of 98-pixel cells, and creates UI items
 * only for the rows near the visible area. Event handlers mostly raise dirty flags. Update then
 * works through them once per frame in a fixed order: rebuild, then re-sort and re-measure, then
 * redraw. The sorted list, per-index y offsets, cached metas and total height are shared between
 * these stages. The panel clip offset and the vertical scroll bar are kept in step with each other
 * in both directions.
 */
using System.Collections.Generic;
using Script.InstructionMaker.StepEditor;
using UnityEngine;

/// <summary>
/// Part들의 목록을 보여주는 우패널 중 PartList를 담당하는 클래스.
/// </summary>
public class Ins_StepEditor_Viewport_PartList : MonoBehaviour
{
    // 정렬 상태
    SortByT _sortBy = SortByT.ColorSizeAsc;

    // flow layout. UI 요소의 배치 위치를 조정해줌
    UIFlow flowlayout;

    // 전체 모델을 다시 그려야 하는지 체크하는 변수
    bool m_isNeedRebuildAll = false;

    // UI 요소를 처음부터 다시 그려야하는지 체크하는 변수
    bool m_isNeedReDrawAll = false;

    // UI 요소를 다시 인덱싱해야하는지 체크하는 변수
    bool m_isNeedToRecalucateItemIndex = false;

    /// <summary>
    /// When set, Update jumps the list to the bottom once and clears the flag.
    /// </summary>
    bool m_isScrollGotoBottom = false;
    /// <summary>
    /// The step whose onChangedSubPrimitive event is subscribed, kept so the handler can be
    /// detached when the step changes or this component is destroyed.
    /// </summary>
    LDrawStep m_prevStep = null;
    /// <summary>
    /// Widget height at the last redraw; Update compares it with the live height to detect a
    /// resize.
    /// </summary>
    int m_scrollViewHeight = 0;
    Ins_StepEditor_StepItemMeta m_tempStepMetaForUpdate = null;

    // 스크롤뷰 안의 모든 요소의 총 길이
    float m_totalHeight = 0f;
    UIScrollView scrollView;
    UIWidget scrollViewWidget;
    public GameObject StepEditItemPrefab;
    UIPanel uiPanel;
    UIScrollBar verticalScrollBar;

    // UI에서 보이는 PartItem들. 재사용하기 위해 보관
    List<Transform> currentVisibleItem = new List<Transform>();
    /// <summary>
    /// Kept parallel to currentVisibleItem: the same order, one meta per visible transform.
    /// </summary>
    List<Ins_StepEditor_PartItemMeta> currentVisibleMeta = new List<Ins_StepEditor_PartItemMeta>();
    /// <summary>
    /// Caches one meta per part object across redraws; cleared, after calling OnDestroy on each
    /// entry, whenever the list is re-sorted.
    /// </summary>
    Dictionary<LDrawPart, Ins_StepEditor_PartItemMeta> m_indexToMeta = new Dictionary<LDrawPart, Ins_StepEditor_PartItemMeta>();
    /// <summary>
    /// For each sorted index, the y offset recorded by CalculateHeightOfItems; RedrawAll uses it
    /// only to find the first visible item.
    /// </summary>
    List<int> m_indexToYPosDic = new List<int>();
    /// <summary>
    /// Count of sorted parts, replaced by PrepareSubPartsList before the first redraw because
    /// Update runs the re-sort before the redraw.
    /// </summary>
    int m_numOfItems = 3;
    List<LDrawPart> m_subPartsList = new List<LDrawPart>();

    /// <summary>
    /// PartItem의 너비와 높이
    /// </summary>
    public int PartItemImageSize
    {
        get
        {
            // One fixed value serves as the cell width, the cell height and the row height.
            return 98;
        }
    }

    public void HandleOnClickPart(Ins_StepEditor_PartItemMeta partItemMeta)
    {
        LDrawPart part = partItemMeta.Part;
    }

    /// <summary>
    /// The y value is recorded before the row step, and y grows by one cell at each index i&gt;0
    /// with i % perLine == 0. Example: with 10 parts and 4 per line, y steps at indices 4 and 8,
    /// giving 196 + 98 = 294, three rows. An empty list still returns 98. The widget must be at
    /// least 98 wide, or the per-line count is zero and the modulo throws once there are two or
    /// more parts.
    /// </summary>
    int CalculateHeightOfItems()
    {
        // 한줄에 몇개의 아이템이 표시될 수 있는가
        int numOfPartItemsOneLine = scrollViewWidget.width / PartItemImageSize;

        m_indexToYPosDic.Clear();

        int y = 0;
        for (int index = 0; index < m_subPartsList.Count; index ++)
        {
            m_indexToYPosDic.Add(y);

            if (index != 0 && (index % numOfPartItemsOneLine == 0))
            {
                y += PartItemImageSize;
            }
        }

        y += PartItemImageSize;

        return y;
    }

    /// <summary>
    /// Runs only from Update, after a rebuild request. Cached metas are disposed first because the
    /// new sort may drop parts.
    /// </summary>
    void CalculateIndexOfItems()
    {
        foreach(Ins_StepEditor_PartItemMeta meta in m_indexToMeta.Values)
        {
            meta.OnDestroy();
        }

        m_indexToMeta.Clear();
        m_subPartsList.Clear();
        m_numOfItems = PrepareSubPartsList();
        m_totalHeight = CalculateHeightOfItems();

        // Thumb size is the visible fraction, e.g. 300 / 980 ≈ 0.31, with a 0.05 floor.
        // m_totalHeight is never zero because CalculateHeightOfItems returns at least 98.
        verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / m_totalHeight, 0.05f);

        SetIsNeedReDrawAll();
    }

    /// <summary>
    /// Appends to m_subPartsList, so the caller must clear it first. With no current step the list
    /// stays empty and 0 is returned. Chronological leaves the step's own order.
    /// </summary>
    int PrepareSubPartsList()
    {
        if(Ins_StepEditor.Current.CurrentStep == null)
        {
            return 0;
        }

        List<LDrawPart> subParts = Ins_StepEditor.Current.CurrentStep.SubParts;

        m_subPartsList.AddRange(subParts);

        if (_sortBy == SortByT.ColorSizeAsc)
        {
            m_subPartsList.Sort(CompareByColorSizeAsc);
        }
        else if (_sortBy == SortByT.ColorSizeDesc)
        {
            m_subPartsList.Sort(CompareByColorSizeDesc);
        }
        else if(_sortBy == SortByT.PartSizeAsc)
        {
            m_subPartsList.Sort(CompareByPartSizeAsc);
        }
        else if(_sortBy == SortByT.PartSizeDesc)
        {
            m_subPartsList.Sort(CompareByPartSizeDesc);
        }
        else if(_sortBy == SortByT.Chronological)
        {
        }

        return m_subPartsList.Count;
    }

    /// <summary>
    /// Order of keys: user-level submodels first, then colour code, then volume. Parts with
    /// different names are then ordered with non-pattern before pattern, descriptions not starting
    /// with "~" before those that do, then lowercase description. Parts with the same name and
    /// equal earlier keys compare equal.
    /// </summary>
    int CompareByColorSizeAsc(LDrawPart x, LDrawPart y)
    {
        int ret = x.Model.IsUserLevelSubModel ? (y.Model.IsUserLevelSubModel ? 0 : -1) : (y.Model.IsUserLevelSubModel ? 1 : 0);

        if (ret != 0)
        {
            return ret;
        }

        ret = x.ColorCode - y.ColorCode;

        if (ret != 0)
        {
            return ret;
        }

        ret = x.Model.Volume.CompareTo(y.Model.Volume);

        if (ret != 0)
        {
            return ret;
        }

        if (!x.PartName.Equals(y.PartName))
        {
            bool isPatternLeft = x.Model.DescriptionLowerCase.Contains("pattern");
            bool isPatternRight = y.Model.DescriptionLowerCase.Contains("pattern");

            if (!isPatternLeft && isPatternRight)
            {
                return -1;
            }
            else if(isPatternLeft && !isPatternRight)
            {
                return 1;
            }

            bool ghostnameLeft = x.Model.DescriptionLowerCase.StartsWith("~"); 
            bool ghostnameRight = y.Model.DescriptionLowerCase.StartsWith("~");

            if (!ghostnameLeft && ghostnameRight)
            {
                return -1;
            }
            else if (ghostnameLeft && !ghostnameRight)
            {
                return 1;
            }

            ret = x.Model.DescriptionLowerCase.CompareTo(y.Model.DescriptionLowerCase);

            if (ret != 0)
            {
                return ret;
            }
        }

        return 0;
    }

    /// <summary>
    /// Negates the whole ascending result, so user-level submodels also move to the end.
    /// </summary>
    int CompareByColorSizeDesc(LDrawPart x, LDrawPart y)
    {
        return -CompareByColorSizeAsc(x, y);
    }

    /// <summary>
    /// Order of keys: user-level submodels first, then category index, with parts that have
    /// PartInfo before those without, then volume, then colour code.
    /// </summary>
    int CompareByPartSizeAsc(LDrawPart x, LDrawPart y)
    {
        int ret = x.Model.IsUserLevelSubModel ? (y.Model.IsUserLevelSubModel ? 0 : -1) : (y.Model.IsUserLevelSubModel ? 1 : 0);

        if (ret != 0)
        {
            return ret;
        }

        if (x.Model.PartInfo != null && y.Model.PartInfo != null)
        {
            ret = x.Model.PartInfo.BLCategoryIndex.CompareTo(y.Model.PartInfo.BLCategoryIndex);
        }
        else if (x.Model.PartInfo != null)
        {
            ret = -1;
        }
        else if (y.Model.PartInfo != null)
        {
            ret = 1;
        }

        if (ret != 0)
        {
            return ret;
        }

        ret = x.Model.Volume.CompareTo(y.Model.Volume);

        if (ret != 0)
        {
            return ret;
        }

        ret = x.ColorCode - y.ColorCode;

        if (ret != 0)
        {
            return ret;
        }

        return 0;
    }

    int CompareByPartSizeDesc(LDrawPart x, LDrawPart y)
    {
        return -CompareByPartSizeAsc(x, y);
    }

    /// <summary>
    /// Destroys every child of the flow immediately, so the next redraw instantiates all items
    /// again.
    /// </summary>
    void DestroyAllVisibleItem()
    {
        List<Transform> childList = flowlayout.GetChildList();

        for (int i = 0; i < childList.Count; i++)
        {
            UnityEngine.Object.DestroyImmediate(childList[i].gameObject);
        }

        currentVisibleItem.Clear();
        currentVisibleMeta.Clear();
    }

    /// <summary>
    /// 모델을 다시 조사하고 그림.
    /// </summary>
    void ReBuildAll()
    {
        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// 다시 그림
    /// </summary>
    void RedrawAll()
    {
        currentVisibleMeta.Clear();
        currentVisibleItem.Clear();

        m_scrollViewHeight = scrollViewWidget.height;

        // 스크롤뷰에서 보여야 하는 아이템의 인덱스 중 최소값
        int minVisibleItemIndex = -1;

        // 스크롤뷰에서 보여야 하는 아이템의 인덱스 중 최대값
        int maxVisibleItemIndex = -1;

        // 스크롤뷰 중 보여야 하는 첫번째 PartItem의 Index를 정함(아이템의 배치에 따라 보이지 않는 애들은 빼야 됨)
        for (int index = 0; index < m_numOfItems; index++)
        {
            // clipOffset.y is set to minus the scrolled distance, so -clipOffset.y is how far the
            // content has scrolled.
            if ((m_indexToYPosDic[index] + PartItemImageSize) > -uiPanel.clipOffset.y)
            {
                minVisibleItemIndex = index;
                break;
            }
        }

        int numOfItemsOneLine = scrollViewWidget.width / PartItemImageSize;
        int numOfVisibleItemLines = (int)(Mathf.Ceil(m_scrollViewHeight * 1f / (PartItemImageSize)) + 2);

        // If no item was found the index stays -1 and the clamp below turns it into 0.
        if (minVisibleItemIndex > 0)
        {
            minVisibleItemIndex -= numOfItemsOneLine;
        }

        if (minVisibleItemIndex < 0)
        {
            minVisibleItemIndex = 0;
        }

        // 스크롤뷰 중 보여야 하는 마지막 요소의 Index를 구함
        maxVisibleItemIndex = Mathf.Min(m_numOfItems, minVisibleItemIndex + (numOfItemsOneLine * numOfVisibleItemLines));

        // Places the first row's cell at the top edge: half the visible height minus one cell.
        int base_y = m_scrollViewHeight / 2 - PartItemImageSize;
        int base_x = (int)(scrollViewWidget.width * 0.5f);

        List<Transform> childList = flowlayout.GetChildList();
        Transform itemTransform = null;

        // 모델이 표시되면 안되는 것들은 먼저 인스턴스 없앰
        for(int index = maxVisibleItemIndex - minVisibleItemIndex; index < childList.Count; index ++)
        {
            UnityEngine.Object.DestroyImmediate(childList[index].gameObject);
        }

        for (int index = minVisibleItemIndex; index < maxVisibleItemIndex; index ++)
        {
            itemTransform = null;

            int x_pos = 0;
            int y_pos = 0;

            // Slot i of the existing children is reused for the i-th visible item before any new
            // instance is made.
            if ((index - minVisibleItemIndex) < childList.Count)
            {
                itemTransform = childList[index - minVisibleItemIndex];
            }

            // Row and column come straight from the index here, not from m_indexToYPosDic.
            y_pos = index / numOfItemsOneLine;
            x_pos = index % numOfItemsOneLine;

            Ins_StepEditor_PartItemMeta meta = null;

            if (m_subPartsList.Count > index)
            {
                if (!m_indexToMeta.TryGetValue(m_subPartsList[index], out meta))
                {
                    meta = new Ins_StepEditor_PartItemMeta(m_subPartsList[index]);
                    m_indexToMeta[m_subPartsList[index]] = meta;
                }

                int y = m_indexToYPosDic[index];
                if (meta.MetaType == MetaTypeT.PartItem)
                {
                    if (itemTransform == null)
                    {
                        itemTransform = GameObject.Instantiate(StepEditItemPrefab).transform;
                        itemTransform.gameObject.SetActive(true);
                        itemTransform.SetParent(flowlayout.transform);
                        itemTransform.localScale = Vector3.one;
                    }

                    itemTransform.GetComponent<Ins_StepEditor_PartItem>().PartItemMeta = meta;
                    // Selection is re-read on every redraw, which is why selection changes only
                    // need to request a redraw.
                    itemTransform.GetComponent<Ins_StepEditor_PartItem>().IsSelected = SelectionManager.Instance.isAlreadySelecting(meta.Part);
                }

                if (itemTransform != null)
                {
                    itemTransform.SetSiblingIndex(index);

                    currentVisibleMeta.Add(meta);
                    currentVisibleItem.Add(itemTransform);

                    // base_x가 scrollViewWidget.width * 0.5 인 이유는 numOfItemsOneLine * PartItemImageSize가 scrollViewWidget.width보다 항상 큰데,
                    // 아이템의 개수에 따라 아이템이 왼쪽 정렬이 될수도, 오른쪽 정렬이 될수도 있기 때문.
                    itemTransform.GetComponent<UIWidget>().SetRect(((PartItemImageSize * x_pos) - base_x), ((-y_pos) * PartItemImageSize) + base_y, PartItemImageSize, PartItemImageSize);
                }
            }

            // Indices past the sorted list leave meta null, so any reused transform in that slot
            // is removed.
            if (meta == null && itemTransform != null)
            {
                UnityEngine.Object.DestroyImmediate(itemTransform.gameObject);
                itemTransform = null;
            }
        }

        // Scroll fraction = scrolled distance / (total - visible), the inverse of
        // OnHandleScrollBarValueChanged.
        verticalScrollBar.Set((float)(-uiPanel.clipOffset.y / (m_totalHeight - m_scrollViewHeight)), false);

        // Hides the bar when the thumb would fill the whole track.
        if (verticalScrollBar.barSize > 0.999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }

        // Content that fits resets the panel to the top and the bar to full size, overriding the
        // value set above, including the case where total equals visible and the division has no
        // finite result.
        if (m_totalHeight <= m_scrollViewHeight)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1f;
            verticalScrollBar.value = 0f;
        }
    }

    /// <summary>
    /// Snaps back to the top if the panel is taller than the content, then requests a redraw for
    /// the new offset.
    /// </summary>
    void OnScrollViewMove()
    {
        if (scrollView.GetComponent<UIPanel>().height > m_totalHeight)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1f;
            verticalScrollBar.value = 0f;
        }

        SetIsNeedReDrawAll();
    }

    /// <summary>
    /// Example: value 0.5, total 980, height 300 gives clipOffset.y = -340 and panel y = 340.
    /// Moving the panel and the clip in opposite directions keeps the visible window fixed on
    /// screen while the content shifts.
    /// </summary>
    void OnHandleScrollBarValueChanged()
    {
        uiPanel.clipOffset = new Vector2(0f, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0f, -uiPanel.clipOffset.y, 0f);

        SetIsNeedReDrawAll();
    }

    /// <summary>
    /// Always requests a rebuild, but moves the content-change subscription only when the step
    /// object differs, so only edits to the current step trigger rebuilds.
    /// </summary>
    void HandleOnCurrentStepChanged()
    {
        m_isNeedRebuildAll = true;

        if (m_prevStep != Ins_StepEditor.Current.CurrentStep)
        {
            if (m_prevStep != null)
            {
                m_prevStep.onChangedSubPrimitive -= HandleStepContentsChanged;
            }

            m_prevStep = Ins_StepEditor.Current.CurrentStep;

            if (m_prevStep != null)
            {
                m_prevStep.onChangedSubPrimitive += HandleStepContentsChanged;
            }
        }
    }

    void HandleStepContentsChanged(LDrawPrimitive primitive)
    {
        m_isNeedRebuildAll = true;
    }

    /// <summary>
    /// The stored preference is cast directly to SortByT, so its numbering must match the enum.
    /// </summary>
    void HandlePartListSortBy()
    {
        _sortBy = (SortByT)Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy;
        m_isNeedRebuildAll = true;
    }

    /// <summary>
    /// HandlePartListSortBy is called once directly so the saved sort applies before any change
    /// event arrives.
    /// </summary>
    void initEventHandler()
    {
        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleOnCurrentStepChanged);
        scrollView.onMomentumMove += (OnScrollViewMove);
        EventDelegate.Add(verticalScrollBar.onChange, OnHandleScrollBarValueChanged);
        Preferences.Instance.onScreenSizeChanged += SetIsNeedReDrawAll;
        EventDelegate.Add(SelectionManager.Instance.onChanged, SetIsNeedReDrawAll);

        HandlePartListSortBy();
        Preferences.Instance.InstructionMakerPref.onStepEditorPartListSortBy += HandlePartListSortBy;
    }

    /// <summary>
    /// Detaches handlers from the singletons and the subscribed step so they do not call into a
    /// destroyed object.
    /// </summary>
    void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= SetIsNeedReDrawAll;
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleOnCurrentStepChanged);
        EventDelegate.Remove(SelectionManager.Instance.onChanged, SetIsNeedReDrawAll);
        Preferences.Instance.InstructionMakerPref.onStepEditorPartListSortBy -= HandlePartListSortBy;

        if (m_prevStep != null)
        {
            m_prevStep.onChangedSubPrimitive -= HandleStepContentsChanged;
        }
    }

    void SetIsNeedReDrawAll()
    {
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Requires the hierarchy "Scroll View/Flow" under this object and
    /// "OverlayPanelForScrollBar/Scrollbar" beside the scroll view; a missing node makes Find
    /// return null and the chained call throws.
    /// </summary>
    void getComponents()
    {
        scrollView = transform.Find("Scroll View").GetComponent<UIScrollView>();
        scrollViewWidget = scrollView.transform.parent.GetComponent<UIWidget>();

        flowlayout = scrollView.transform.Find("Flow").GetComponent<UIFlow>();
        verticalScrollBar = scrollView.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
        uiPanel = scrollView.GetComponent<UIPanel>();
    }

    /// <summary>
    /// Components are looked up only if they have not already been resolved.
    /// </summary>
    void Start()
    {
        if (scrollView == null)
        {
            getComponents();
        }

        initEventHandler();
        m_isNeedRebuildAll = true;
    }

    /// <summary>
    /// Does nothing until an editor is current. The order matters: the resize check and the rebuild
    /// come before the redraw so it sees the new list and measurements.
    /// </summary>
    void Update()
    {
        if (Ins_StepEditor.Current == null)
        {
            return;
        }

        // A height change alters how many lines fit, so every item is discarded and redrawn.
        if(m_scrollViewHeight != scrollViewWidget.height)
        {
            DestroyAllVisibleItem();
            SetIsNeedReDrawAll();
        }

        if (m_isNeedRebuildAll)
        {
            m_isNeedRebuildAll = false;
            ReBuildAll();
            SetIsNeedReDrawAll();
        }

        if (m_isNeedToRecalucateItemIndex)
        {
            m_isNeedToRecalucateItemIndex = false;
            CalculateIndexOfItems();
        }

        if (m_isNeedReDrawAll)
        {
            m_isNeedReDrawAll = false;
            RedrawAll();
        }

        // Sets the bar to its end and applies the value-to-offset mapping directly rather than
        // waiting for the bar's change event.
        if (m_isScrollGotoBottom)
        {
            m_isScrollGotoBottom = false;

            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.value = 1f;
            OnHandleScrollBarValueChanged();
        }
    }
}
