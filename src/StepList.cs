/*
 * Shows the loaded file's active model as a scrolling list of fixed-height rows: reference images
 * first, then steps, their parts and any expanded nested submodels, then an add-step row at the
 * end. Clicks on these rows become step or part selections. Event and signal handlers mostly set
 * dirty flags, and Update does the work in a fixed order: rebuild the root meta tree, flatten the
 * expanded tree into m_originalAllMetaList, filter that into m_allMetaList by search keyword and
 * filter config, then redraw. Redrawing reuses a small pool of row objects sized to the viewport
 * and places each one at its list index times ItemHeight, so only the visible slice exists as
 * GameObjects. Selected steps live in m_selectedStepItemSet and selected parts in
 * SelectionManager; modifier keys are read per platform to toggle, range-select or replace. The
 * drag-drop helpers reorder parts and steps through BelleMexWrapper and then request reindexing.
 */
using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals.FileState;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Zenject;
using MetaType = MetaTypeT;

public class StepList : MonoBehaviour
{
    /// <summary>
    /// Subscribers receive the change in scroll-view y position since the last report, computed in
    /// OnScrollViewMove as previous minus current localPosition.y.
    /// </summary>
    public delegate void FloatInpuDelegate(float y);

    /// <summary>
    /// Each value except None is also the index of its sprite in dragDropHighlightItemList. None
    /// (-1) means no highlight is shown and must never be used as an index.
    /// </summary>
    public enum DragDropHighlightType
    {
        None = -1,
        Box, // 0
        LineStep, // 1
        LineItem, // 2
    }

    /// <summary>
    /// Kind of search chosen in HandleFilterChanged. None means a plain text search; the other
    /// values come from the "=name()" patterns matched there.
    /// </summary>
    private enum SpecialKeywordT
    {
        ID,
        Warning,
        None,
        NotInTheSelectedBuildingPalette,
        EmptySteps,
        SubmodelParts
    }

    private Studio.Application.Services.IColorLibrary _colorLibrary;
    private Script.UI_Script.RightPanel.StepList.StepListFilterConfig _stepListFilterConfig;
    private Preferences _preferences;
    private TabbarManager _tabbarManager;
    private Script.UI_Script.RightPanel.StepList.StepList_ReferenceImageItem_Factory _referenceImageItemFactory;
    private ViewportsManager _viewportsManager;
    private Studio.Application.Services.IReferenceImageService _referenceImageService;
    private SignalBus _signalBus;
    /// <summary>
    /// Height of every row, used throughout for row positions, the total content height and
    /// index-to-offset conversion. Changing it moves every row and the scroll mapping together.
    /// </summary>
    private const int ItemHeight = 22;
    /// <summary>
    /// A single add-step row object, reused on every reindex and appended as the last entry of
    /// m_originalAllMetaList.
    /// </summary>
    private readonly StepList_ItemMeta m_addStepMeta = new StepList_ItemMeta(MetaType.AddStep);

    public GameObject AddStepItemPreFab;
    public GameObject BrickItemPreFab;
    public GameObject EmptyStepItemPreFab;
    private UIFlow flowlayout;
    /// <summary>
    /// Optional override for the model whose tree is shown. While null, the ActiveModelMeta getter
    /// falls back to m_modelMetaForFile.
    /// </summary>
    private StepList_SubModelItemMeta m_activeModelMeta;
    public GameObject m_AddStepItem;
    /// <summary>
    /// Auto-scroll state set by CheckAutoScrollMove: 1 scrolls one way, -1 the other, 0 stops.
    /// Update acts on it each frame until an end of the content is reached.
    /// </summary>
    private int m_autoScrollDirection;


    private LDrawStep m_CurrentStep;

    //StepList Control Info
    private bool m_isExpandingLastStep;
    private bool m_isNeedAdjustScrollingToShowSelectingBrick;

    private bool m_isNeedAdjustScrollingToShowSelectingStep;
    /// <summary>
    /// While set, HandleFilterChanged expands collapsed steps and submodels that match the filter.
    /// It is cleared only after a pass that expands nothing new.
    /// </summary>
    private bool m_isNeedExpandFilteredResult;
    private bool m_isNeedRebuildAll;
    private bool m_isNeedReDrawAll;
    private bool m_isNeedToRecalucateItemIndex;
    private bool m_isNeedUpdateFilteredResult;
    private bool _isOpen = true;
    /// <summary>
    /// Set by ReBuildAll so the next Update jumps the view to the end of the content, if the
    /// content is taller than the panel.
    /// </summary>
    private bool m_isScrollGotoBottom;
    public List<StepList_ReferenceImageItemMeta> _referenceImageMetaList = new List<StepList_ReferenceImageItemMeta>();
    /// <summary>
    /// The metas bound to row objects during the last RedrawAll. Update polls only these for
    /// IsNeedUpdateState, so off-screen rows are never refreshed.
    /// </summary>
    private List<IStepList_ItemMeta> currentVisibleMeta = new List<IStepList_ItemMeta>();

    /// <summary>
    /// The three highlight sprites, filled by getComponents in DragDropHighlightType order, so
    /// (int)type picks the matching sprite.
    /// </summary>
    private List<UISprite> dragDropHighlightItemList = new List<UISprite>();
    private DragDropHighlightType dragDropHighlightType = DragDropHighlightType.None;
    private SpecialKeywordT lastSepcialKeyword = SpecialKeywordT.None;
    /// <summary>
    /// The rows actually displayed after filtering. Scroll math, RedrawAll and range selection
    /// index into this list.
    /// </summary>
    private List<IStepList_ItemMeta> m_allMetaList = new List<IStepList_ItemMeta>();
    /// <summary>
    /// Root of the meta tree for the active model, recreated by ReBuildAll. Its collapsingHistory
    /// is exposed through CollapsingHistoryForFile.
    /// </summary>
    private StepList_SubModelItemMeta m_modelMetaForFile = new StepList_SubModelItemMeta();
    /// <summary>
    /// Row count of m_allMetaList, refreshed in HandleFilterChanged. Both the total height and the
    /// visible index window derive from it.
    /// </summary>
    private int m_numOfItems = 3;
    /// <summary>
    /// Flattened rows in display order before filtering: reference images, then a depth-first walk
    /// of expanded steps and submodels, then the add-step row. Each meta's Index is its position in
    /// this list.
    /// </summary>
    private List<IStepList_ItemMeta> m_originalAllMetaList = new List<IStepList_ItemMeta>();

    /// <summary>
    /// Selected step rows. The set and each meta's IsSelected flag are kept in step by every method
    /// that changes the selection.
    /// </summary>
    private HashSet<StepList_StepItemMeta> m_selectedStepItemSet = new HashSet<StepList_StepItemMeta>();
    /// <summary>
    /// Baseline y position of the scroll view. OnScrollViewMove reports movement relative to it and
    /// then updates it.
    /// </summary>
    private float m_scrollPosition;
    /// <summary>
    /// Viewport height seen at the last redraw or scroll adjustment. Update compares it with the
    /// widget's current height to detect a resize.
    /// </summary>
    private int m_scrollViewHeight;
    private IStepList_ItemMeta m_tempItemMetaForUpdate;
    /// <summary>
    /// m_numOfItems * ItemHeight; for example, 50 rows give 1100. The scroll bar value maps onto
    /// the range m_totalHeight minus the viewport height.
    /// </summary>
    private float m_totalHeight;
    private UIScrollView scrollView;

    private UIWidget scrollViewWidget;
    public GameObject StepItemPreFab;
    public GameObject SubModelItemPreFab;
    private UIPanel uiPanel;

    private UIScrollBar verticalScrollBar;

    /// <summary>
    /// Set in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static StepList current;

    public LDrawStep CurrentStep
    {
        get => m_CurrentStep;
        set
        {
            // Assigning the same step again is a no-op.
            if (m_CurrentStep == value)
            {
                return;
            }

            m_CurrentStep = value;
        }
    }


    public LDrawStep LastVisibleStepInStepView { get; private set; }

    public CollapsingInfoSet CollapsingHistoryForFile => m_modelMetaForFile.collapsingHistory;

    /// <summary>
    /// Lazily falls back to the file's root meta, so after ReBuildAll sets it to null the new root
    /// is used without further wiring.
    /// </summary>
    public StepList_SubModelItemMeta ActiveModelMeta
    {
        get
        {
            if (m_activeModelMeta == null)
            {
                m_activeModelMeta = m_modelMetaForFile;
            }

            return m_activeModelMeta;
        }
        set => m_activeModelMeta = value;
    }

    /// <summary>
    /// Builds a fresh set of the underlying LDrawStep objects on each call. Changing the returned
    /// set does not change the selection.
    /// </summary>
    public HashSet<LDrawStep> SelectedStepItemSet
    {
        get
        {
            var resultStepSet = new HashSet<LDrawStep>();
            foreach (var tempMeta in m_selectedStepItemSet)
            {
                resultStepSet.Add(tempMeta.Step);
            }

            return resultStepSet;
        }
    }

    /// <summary>
    /// Invoked from OnScrollViewMove with the scroll delta. Subscribers are managed through
    /// AddOnAutoScrollMoveEvent and RemoveOnAutoScrollMoveEvent.
    /// </summary>
    private event FloatInpuDelegate onAutoScrollMove;

    /// <summary>
    /// Injected dependencies are stored for later use. Event wiring that needs scene components is
    /// done in Start instead.
    /// </summary>
    [Inject]
    public void Init(
        Script.UI_Script.RightPanel.StepList.StepListFilterConfig filterConfig,
        TabbarManager tabbarManager,
        Preferences preferences,
        Studio.Application.Services.IColorLibrary colorLibrary,
        Studio.Application.Services.IReferenceImageService referenceImageService,
        Script.UI_Script.RightPanel.StepList.StepList_ReferenceImageItem_Factory referenceImageItemFactory,
        ViewportsManager viewportsManager,
        SignalBus signalBus)
    {
        _stepListFilterConfig = filterConfig;
        // Any filter-config change refreshes the filtered rows, but matching rows are
        // auto-expanded only when the filter is being switched on or is still on.
        _stepListFilterConfig.OnChanged += () =>
        {
            m_isNeedUpdateFilteredResult = true;
            if (_stepListFilterConfig.IsOn == false)
                return;

            m_isNeedExpandFilteredResult = true;
        };
        _tabbarManager = tabbarManager;
        _referenceImageService = referenceImageService;
        _preferences = preferences;
        _colorLibrary = colorLibrary;
        _referenceImageItemFactory = referenceImageItemFactory;
        _viewportsManager = viewportsManager;
        _signalBus = signalBus;
    }

    /// <summary>
    /// Clears both the set and each row's IsSelected flag, then resets CurrentStep, because that is
    /// only meaningful for a single selected step.
    /// </summary>
    public void clearSelctingStepList()
    {
        foreach (var tempStepItemMeta in m_selectedStepItemSet)
        {
            tempStepItemMeta.IsSelected = false;
        }

        m_selectedStepItemSet.Clear();
        CurrentStep = null;
    }

    /// <summary>
    /// After collapsing everything, if no step is selected, the row for
    /// BelleMex.Instance.CurrentStep is selected. That step must be a key of
    /// ActiveModelMeta.m_stepToStepItemMap or the dictionary indexer throws.
    /// </summary>
    public void collapseAll()
    {
        collapseAll(ActiveModelMeta);
        verticalScrollBar.value = 0.0f;
        scrollView.UpdatePosition();
        if (m_selectedStepItemSet.Count == 0)
        {
            AddStepItemMetaToSelectedStepItemSet(ActiveModelMeta.m_stepToStepItemMap[
                BelleMex.Instance.CurrentStep]);
        }

        // Deferred to Update, which scrolls so the current step's row is visible once the
        // collapsed rows have been reindexed.
        m_isNeedAdjustScrollingToShowSelectingStep = true;
    }

    /// <summary>
    /// Recurses through every nested submodel reachable from this model's part map, collapsing each
    /// submodel row and every step row beneath it.
    /// </summary>
    private void collapseAll(StepList_SubModelItemMeta modelItemMeta)
    {
        foreach (var tempStepItemMeta in modelItemMeta.m_stepToStepItemMap.Values)
        {
            tempStepItemMeta.IsCollapsed = true;
        }

        foreach (var tempPartItemMeta in modelItemMeta.m_partToItemMap.Values)
        {
            // The part map mixes plain part metas and submodel metas; only submodel metas have
            // children to collapse.
            if (tempPartItemMeta is StepList_SubModelItemMeta)
            {
                (tempPartItemMeta as StepList_SubModelItemMeta).IsCollapsed = true;
                collapseAll(tempPartItemMeta as StepList_SubModelItemMeta);
            }
        }
    }

    /// <summary>
    /// Walks the submodel-editing history down from ActiveModelMeta, opening each submodel row and
    /// its parent step on the way, then expands every step of the deepest model reached. Nested
    /// submodels inside those steps stay as they are.
    /// </summary>
    public void expandAll()
    {
        var targetItemMetaToExpend = ActiveModelMeta;

        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            targetItemMetaToExpend = ActiveModelMeta;
            int i = 0;
            // The walk stops at the first history entry missing from the current map, leaving the
            // deepest model found so far as the target.
            for (; i < SubModelEditingManager.Instance.EditingPartHistoryList.Count; ++i)
            {
                if (!targetItemMetaToExpend.m_partToItemMap.TryGetValue(
                        SubModelEditingManager.Instance.EditingPartHistoryList[i],
                        out var partItemMeta))
                {
                    break;
                }

                targetItemMetaToExpend = partItemMeta as StepList_SubModelItemMeta;
                if (targetItemMetaToExpend.IsCollapsed)
                {
                    targetItemMetaToExpend.IsCollapsed = false;
                }

                if (targetItemMetaToExpend.ParentStepItemMeta.IsCollapsed)
                {
                    targetItemMetaToExpend.ParentStepItemMeta.IsCollapsed = false;
                }
            }
        }

        if (targetItemMetaToExpend == null)
        {
            return;
        }

        // Only the target model's own steps are opened; submodel rows inside them keep their
        // collapsed state.
        foreach (var tempStepItemMeta in targetItemMetaToExpend.m_stepToStepItemMap.Values)
        {
            tempStepItemMeta.IsCollapsed = false;
        }

        verticalScrollBar.value = 0.0f;
        scrollView.UpdatePosition();
        m_isNeedAdjustScrollingToShowSelectingStep = true;
    }

    /// <summary>
    /// Moves the selection to the next (delta &gt; 0) or previous (delta &lt; 0) step row, and only
    /// in show-by-step mode; otherwise it returns false without doing anything. Returns true once a
    /// step has been chosen and scrolled into view.
    /// </summary>
    public bool MoveCurrentStep(int delta)
    {
        if (_preferences.BelleMexConfig.IsShowByStep == false)
        {
            return false;
        }

        StepList_StepItemMeta itemMetaAtTarget;
        // With nothing selected, a backward move starts from the last step and any other delta
        // starts from the first step.
        if (SelectedStepItemSetCount() == 0)
        {
            if (delta < 0)
            {
                itemMetaAtTarget = ActiveModelMeta.StepMetaList[ActiveModelMeta.StepMetaList.Count - 1];
            }
            else
            {
                itemMetaAtTarget = ActiveModelMeta.StepMetaList[0];
            }
        }
        else
        {
            StepList_StepItemMeta currentItemMeta = null;
            // With several steps selected, the one with the smallest Index is the starting point.
            foreach (var tempMeta in m_selectedStepItemSet)
            {
                if (currentItemMeta == null || currentItemMeta.Index > tempMeta.Index)
                {
                    currentItemMeta = tempMeta;
                }
            }

            if (currentItemMeta == null)
            {
                return false;
            }

            var newIndex = currentItemMeta.Index + delta;
            itemMetaAtTarget = currentItemMeta;

            // Scans from Index + delta toward the move direction for the first step row, skipping
            // part, submodel and empty-step rows. Example: rows [image 0, step 1, part 2, part 3,
            // step 4] with step 1 current and delta 1 scan from 2 and stop at step 4. If no step
            // is found, the current step stays the target.
            if (delta > 0)
            {
                for (var i = newIndex; i < m_allMetaList.Count; ++i)
                {
                    if (m_allMetaList[i].MetaType == MetaType.StepItem)
                    {
                        itemMetaAtTarget = m_allMetaList[i] as StepList_StepItemMeta;
                        break;
                    }
                }
            }
            else if (delta < 0)
            {
                // The backward scan mirrors the forward one; a start index below 0 skips the loop,
                // so the current step stays the target.
                for (var i = newIndex;
                    i >= 0; --i)
                {
                    if (m_allMetaList[i].MetaType == MetaType.StepItem)
                    {
                        itemMetaAtTarget = m_allMetaList[i] as StepList_StepItemMeta;
                        break;
                    }
                }
            }
        }

        HandleOnClickStep(itemMetaAtTarget, true);
        AdjustScrollBarPositionForItemMeta(itemMetaAtTarget);
        return true;
    }


    /// <summary>
    /// Scrolls just enough to bring a row near the top or bottom edge of the viewport. Rows already
    /// comfortably inside the view leave the scroll bar value unchanged, though the panel offset is
    /// still reapplied.
    /// </summary>
    private void AdjustScrollBarPositionForItemMeta(IStepList_ItemMeta itemMeta)
    {
        m_scrollViewHeight = scrollViewWidget.height;

        // Example: a 220-high viewport gives 220 / 22 = 10 rows in view; at least 1 is used so
        // range never goes negative from this term.
        var numberOfItemInView = Mathf.CeilToInt(m_scrollViewHeight * 1.0f / ItemHeight);
        if (numberOfItemInView < 1)
        {
            numberOfItemInView = 1;
        }

        // Scrollable range in rows; with 50 rows and 10 in view, range is 40, so one row of
        // movement is 1/40 of the scroll bar.
        float range = m_numOfItems - numberOfItemInView;

        var startIndex = 0;
        var endIndex = 0;
        // The cast applies to -clipOffset.y before the integer division. Example: clipOffset.y
        // -440 gives 440 / 22 - 1 = 19 as the first tracked row, and endIndex becomes min(19 + 49,
        // 49, 28) = 28.
        startIndex = (int) -uiPanel.clipOffset.y / ItemHeight - 1;
        startIndex = Mathf.Max(startIndex, 0);
        endIndex = startIndex + m_numOfItems - 1;
        endIndex = Mathf.Min(new[] {endIndex, m_numOfItems - 1, startIndex + numberOfItemInView - 1});

        // A row at or above startIndex + 1 is placed two rows below the top: with index 15 and
        // range 40 the value becomes 13 / 40 = 0.325.
        if (itemMeta.Index <= startIndex + 1)
        {
            verticalScrollBar.value = (itemMeta.Index - 2) / range;
        }
        else if (itemMeta.Index >= endIndex)
        {
            // A row at or past endIndex is placed two rows above the bottom edge: index 30 with 10
            // rows in view gives (30 - 10 + 2) / 40 = 0.55.
            verticalScrollBar.value = (itemMeta.Index - numberOfItemInView + 2) / range;
        }

        // A full-size bar means everything fits, so the view is kept at the top.
        if (verticalScrollBar.barSize == 1.0f)
        {
            verticalScrollBar.value = 0.0f;
        }

        OnHandleVerticalScrollBarValueChanged();
    }

    /// <summary>
    /// In show-by-step mode this reveals parts up to the clicked step and replaces the step
    /// selection, returning before the modifier keys are looked at. Otherwise the modifiers choose
    /// toggle, range or single selection. HandleOnClickPart calls it with both flags false to show
    /// the part's step without disturbing selection.
    /// </summary>
    public void HandleOnClickStep(StepList_StepItemMeta stepItemMeta, bool clearPartSelection = true, bool selectStep = true)
    {
        bool isCommand = KeyboardShortCutManager.IsCommand;
        bool isShift = KeyboardShortCutManager.IsShift;
        bool isAlt = KeyboardShortCutManager.IsAlt;
        bool isCtrl = KeyboardShortCutManager.IsCtrl;

        if (_preferences.BelleMexConfig.IsShowByStep)
        {
            LastVisibleStepInStepView = stepItemMeta.Step;

            var partList = new List<LDrawPart>();
            {
                // The parts are gathered in step order from the active model up to and including
                // the clicked step. While a submodel is being edited the list stays empty.
                if (SubModelEditingManager.Instance.EditingPart == null)
                {
                    foreach (var step in Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.Steps)
                    {
                        foreach (var part in step.SubPrimitives)
                        {
                            partList.Add(part as LDrawPart);
                        }


                        // The break comes after the clicked step's parts are added, so that step's
                        // own parts are included.
                        if (step == stepItemMeta.Step)
                        {
                            break;
                        }
                    }
                }
            }


            // Hides everything first, then shows only the collected parts, so parts of later steps
            // disappear.
            BelleMexWrapper.Instance.showAllBricks(false);
            BelleMexWrapper.Instance.showOnlySelectedBricks(partList);

            if (stepItemMeta.Step.CameraControlInfo != null)
            {
                // The step's stored camera is applied to the current viewport except when
                // UICamera.currentTouchID is -2.
                if (UICamera.currentTouchID == -2)
                {
                    //skip from keyboard shortcut
                }
                else
                {
                    _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.apply(
                        stepItemMeta.Step.CameraControlInfo, true, false
                    );
                }
            }

            // Step selection is replaced rather than extended in show-by-step mode, whatever
            // modifier keys are held.
            clearSelctingStepList();
            if (clearPartSelection)
            {
                SelectionManager.Instance.clearSelection();
            }

            if (selectStep)
            {
                AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
            }

            return;
        }

        // On macOS, Command alone toggles and Shift alone selects a range; any other combination
        // replaces the selection. Ctrl plays no toggle role here.
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (isCommand && !isShift && !isAlt && !isCtrl)
            {
                HandleOnClickStepWithCtrlOfCommand(stepItemMeta);
            }
            else if (!isCommand && isShift && !isAlt && !isCtrl)
            {
                HandleOnClickStepWithShift(stepItemMeta);
            }
            else
            {
                HandleOnClickStepWithNoOptionKey(stepItemMeta);
            }
        }
        else
        {
            // On other platforms, Ctrl without Shift or Alt toggles and Shift without Alt or Ctrl
            // selects a range; the Command state is not consulted.
            if (!isShift && !isAlt && isCtrl)
            {
                HandleOnClickStepWithCtrlOfCommand(stepItemMeta);
            }
            else if (isShift && !isAlt && !isCtrl)
            {
                HandleOnClickStepWithShift(stepItemMeta);
            }
            else
            {
                HandleOnClickStepWithNoOptionKey(stepItemMeta);
            }
        }

        // In the -2 touch-id case the clicked step ends up selected even if the toggle branch had
        // just removed it.
        if (UICamera.currentTouchID == -2)
        {
            //skip from keyboard shortcut
            AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
        }
    }

    public bool IsStepItemMetaContainedInSelectedStepItemSet(StepList_StepItemMeta stepItemMeta)
    {
        return m_selectedStepItemSet.Contains(stepItemMeta);
    }

    public int SelectedStepItemSetCount()
    {
        return m_selectedStepItemSet.Count;
    }

    /// <summary>
    /// Every path that adds a step goes through here, so the row flag, the set and CurrentStep stay
    /// consistent.
    /// </summary>
    public void AddStepItemMetaToSelectedStepItemSet(StepList_StepItemMeta stepItemMeta)
    {
        stepItemMeta.IsSelected = true;
        m_selectedStepItemSet.Add(stepItemMeta);
        handleAssignCurrentStep();
    }

    /// <summary>
    /// CurrentStep names a step only while exactly one is selected; zero or several selected steps
    /// leave it null.
    /// </summary>
    private void handleAssignCurrentStep()
    {
        if (m_selectedStepItemSet.Count == 1)
        {
            foreach (var tempStepItemMeta in m_selectedStepItemSet)
            {
                CurrentStep = tempStepItemMeta.Step;
            }
        }
        else
        {
            CurrentStep = null;
        }
    }

    /// <summary>
    /// Toggles the clicked step in or out of the selection.
    /// </summary>
    private void HandleOnClickStepWithCtrlOfCommand(StepList_StepItemMeta stepItemMeta)
    {
        if (m_selectedStepItemSet.Contains(stepItemMeta))
        {
            m_selectedStepItemSet.Remove(stepItemMeta);
            stepItemMeta.IsSelected = false;
        }
        else
        {
            AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
        }

        handleAssignCurrentStep();
    }

    /// <summary>
    /// Range selection between an anchor and the clicked row, using each meta's Index into
    /// m_allMetaList. The anchor is the first element the HashSet enumerates, which is not
    /// necessarily the step clicked first.
    /// </summary>
    private void HandleOnClickStepWithShift(StepList_StepItemMeta stepItemMeta)
    {
        int startIndex = -1;
        int endIndex = -1;

        if (m_selectedStepItemSet.Count > 0)
        {
            // Only the first enumerated element is read.
            foreach (var temp in m_selectedStepItemSet)
            {
                startIndex = temp.Index;
                break;
            }

            endIndex = stepItemMeta.Index;
            if (startIndex == endIndex)
            {
                return;
            }

            // Example: anchor Index 8 and a click on Index 3 swap to 3..8, so the same rows are
            // covered in either direction.
            if (startIndex > endIndex)
            {
                var temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }

            StepList_StepItemMeta itemMetaToKeepSelection = null;
            foreach (var temp in m_selectedStepItemSet)
            {
                if (itemMetaToKeepSelection == null)
                {
                    itemMetaToKeepSelection = temp;
                }

                temp.IsSelected = false;
            }

            // The whole selection is dropped and rebuilt, keeping only the anchor plus the range;
            // earlier selections outside the range are lost.
            m_selectedStepItemSet.Clear();

            AddStepItemMetaToSelectedStepItemSet(itemMetaToKeepSelection);
            // Part, submodel and empty-step rows inside the range are skipped; only step rows are
            // added, and re-adding the anchor has no effect on the set.
            for (var i = startIndex; i <= endIndex; ++i)
            {
                var temp = m_allMetaList[i];
                if (temp.MetaType == MetaType.StepItem)
                {
                    AddStepItemMetaToSelectedStepItemSet(temp as StepList_StepItemMeta);
                }
            }
        }
        else
        {
            AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
        }

        handleAssignCurrentStep();
    }


    /// <summary>
    /// Plain click: replaces the step selection with this step and also clears the part selection
    /// in SelectionManager.
    /// </summary>
    private void HandleOnClickStepWithNoOptionKey(StepList_StepItemMeta stepItemMeta)
    {
        foreach (var temp in m_selectedStepItemSet)
        {
            temp.IsSelected = false;
        }

        m_selectedStepItemSet.Clear();
        SelectionManager.Instance.clearSelection();
        AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
    }

    /// <summary>
    /// Plain click on a part selects only that part and deselects all steps, which also leaves
    /// CurrentStep null.
    /// </summary>
    private void HandleOnClickPartWithNoOptionKey(StepList_PartItemMeta partItemMeta)
    {
        LDrawPart partAtIndex = partItemMeta.Part;

        // In the -2 touch-id case, when the part is already selected, existing part and step
        // selections are kept and the part is simply added again.
        if (UICamera.currentTouchID != -2 || !partAtIndex.IsSelected)
        {
            //skip from keyborad shortcut
            SelectionManager.Instance.clearSelection();

            foreach (var temp in m_selectedStepItemSet)
            {
                temp.IsSelected = false;
            }

            m_selectedStepItemSet.Clear();
        }

        SelectionManager.Instance.addToSelection(partAtIndex, false);
        handleAssignCurrentStep();
    }

    /// <summary>
    /// Same rule as HandleOnClickPartWithNoOptionKey, applied to a generic ISelectable through the
    /// SelectionManager's ISelectable API.
    /// </summary>
    private void HandleOnClickSelectableWithNoOptionKey(Studio.DataModel.Model.ISelectable selectable)
    {
        if (UICamera.currentTouchID != -2 || !selectable.IsSelected)
        {
            //skip from keyborad shortcut
            SelectionManager.Instance.clearSelection();
        }

        SelectionManager.Instance.AddToSelection(selectable);
    }

    /// <summary>
    /// Toggles the part in the SelectionManager selection; step selection is not touched.
    /// </summary>
    private void HandleOnClickPartWithCtrlOfCommand(StepList_PartItemMeta partItemMeta)
    {
        var part = partItemMeta.Part;
        if (SelectionManager.Instance.isAlreadySelecting(part))
        {
            SelectionManager.Instance.removeFromSelection(part, false);
        }
        else
        {
            SelectionManager.Instance.addToSelection(part, false);
        }
    }

    private void HandleOnClickSelectableWithCtrlOfCommand(Studio.DataModel.Model.ISelectable selectable)
    {
        if (selectable.IsSelected)
        {
            SelectionManager.Instance.RemoveFromSelection(selectable);
        }
        else
        {
            SelectionManager.Instance.AddToSelection(selectable);
        }
    }

    /// <summary>
    /// Range selection over displayed rows between the first selected part and the clicked part.
    /// Positions come from IndexOf on m_allMetaList rather than from meta.Index.
    /// </summary>
    private void HandleOnClickPartWithShift(StepList_PartItemMeta partItemMeta)
    {
        var part = partItemMeta.Part;
        var startIndex = -1;
        var endIndex = -1;
        if (SelectionManager.Instance.SelectingCount > 0)
        {
            StepList_SubModelItemMeta modelItemMeta;
            // The anchor is looked up in the clicked part's own model meta when that model is the
            // one being edited, and in ActiveModelMeta otherwise. If the anchor is not in that
            // map, nothing changes.
            if (SubModelEditingManager.Instance.EditingPart != null &&
                SubModelEditingManager.Instance.EditingPart.Model == partItemMeta.ParentStepItemMeta.ParentModelItemMeta.Model)
            {
                modelItemMeta = partItemMeta.ParentStepItemMeta.ParentModelItemMeta;
            }
            else
            {
                modelItemMeta = ActiveModelMeta;
            }

            StepList_PartItemMeta itemMetaToKeepSelection = null;
            // TryGetValue can fill a StepList_PartItemMeta from this map, which works because
            // submodel metas are also part metas, as the cast below relies on.
            if (!modelItemMeta.m_partToItemMap.TryGetValue(SelectionManager.Instance.SelectingList[0], out itemMetaToKeepSelection))
            {
                return;
            }

            // If the clicked part is not in the displayed list, IndexOf returns -1 and the loop
            // below begins at index -1.
            startIndex = m_allMetaList.IndexOf(itemMetaToKeepSelection);
            endIndex = m_allMetaList.IndexOf(partItemMeta);
            if (startIndex == endIndex)
            {
                return;
            }

            if (startIndex > endIndex)
            {
                var temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }

            SelectionManager.Instance.clearSelection();

            SelectionManager.Instance.addToSelection(itemMetaToKeepSelection.Part, false);
            for (var i = startIndex; i <= endIndex; ++i)
            {
                var temp = m_allMetaList[i];
                // Submodel rows are selected by their Part just like plain parts, while step and
                // empty-step rows in the range are ignored.
                if (temp.MetaType == MetaType.PartItem || temp.MetaType == MetaType.SubModelItem)
                {
                    SelectionManager.Instance.addToSelection(((StepList_PartItemMeta) temp).Part, false);
                }
            }
        }
        else
        {
            SelectionManager.Instance.addToSelection(part, false);
        }
    }

    /// <summary>
    /// Dispatches a click on a generic selectable by modifier keys. Both the toggle-key and Shift
    /// combinations go to the toggle handler; every other combination replaces the selection.
    /// </summary>
    public void HandleOnClickSelectable(Studio.DataModel.Model.ISelectable selectable)
    {
        bool isCommand = KeyboardShortCutManager.IsCommand;
        bool isShift = KeyboardShortCutManager.IsShift;
        bool isAlt = KeyboardShortCutManager.IsAlt;
        bool isCtrl = KeyboardShortCutManager.IsCtrl;
        var runtimePlatform = Application.platform;
        if (runtimePlatform == RuntimePlatform.OSXPlayer || runtimePlatform == RuntimePlatform.OSXEditor)
        {
            if (isCommand && !isShift && !isAlt && !isCtrl)
            {
                HandleOnClickSelectableWithCtrlOfCommand(selectable);
            }
            else if (!isCommand && isShift && !isAlt && !isCtrl)
            {
                HandleOnClickSelectableWithCtrlOfCommand(selectable);
            }
            else
            {
                HandleOnClickSelectableWithNoOptionKey(selectable);
            }
        }
        else
        {
            if (!isShift && !isAlt && isCtrl)
            {
                HandleOnClickSelectableWithCtrlOfCommand(selectable);
            }
            else if (isShift && !isAlt && !isCtrl)
            {
                HandleOnClickSelectableWithCtrlOfCommand(selectable);
            }
            else
            {
                HandleOnClickSelectableWithNoOptionKey(selectable);
            }
        }
    }

    /// <summary>
    /// Handles a part row click. In show-by-step mode the part's step is revealed first, without
    /// clearing parts or selecting the step, and then normal part selection runs.
    /// </summary>
    public void HandleOnClickPart(StepList_PartItemMeta partItemMeta)
    {
        LDrawPart part = partItemMeta.Part;
        bool isCommand = KeyboardShortCutManager.IsCommand;
        bool isShift = KeyboardShortCutManager.IsShift;
        bool isAlt = KeyboardShortCutManager.IsAlt;
        bool isCtrl = KeyboardShortCutManager.IsCtrl;

        // Passing false twice keeps the part selection and leaves the step unselected, so the part
        // handlers below decide the final selection.
        if (_preferences.BelleMexConfig.IsShowByStep)
        {
            HandleOnClickStep(partItemMeta.ParentStepItemMeta, false, false);
        }

        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (isCommand && !isShift && !isAlt && !isCtrl)
            {
                HandleOnClickPartWithCtrlOfCommand(partItemMeta);
            }
            else if (!isCommand && isShift && !isAlt && !isCtrl)
            {
                HandleOnClickPartWithShift(partItemMeta);
            }
            else
            {
                HandleOnClickPartWithNoOptionKey(partItemMeta);
            }
        }
        else
        {
            if (!isShift && !isAlt && isCtrl)
            {
                HandleOnClickPartWithCtrlOfCommand(partItemMeta);
            }
            else if (isShift && !isAlt && !isCtrl)
            {
                HandleOnClickPartWithShift(partItemMeta);
            }
            else
            {
                HandleOnClickPartWithNoOptionKey(partItemMeta);
            }
        }

        // As in HandleOnClickStep, the -2 touch-id case makes sure the part ends up selected after
        // any toggle.
        if (UICamera.currentTouchID == -2)
        {
            //skip from keyboard shortcut
            SelectionManager.Instance.addToSelection(part, false);
        }
    }

    /// <summary>
    /// Moves the requested sprite to y + 3 in the scroll view's local space and shows it after
    /// hiding any previous highlight, so at most one highlight is visible. The type must not be
    /// None, since -1 is not a list index.
    /// </summary>
    public void highlightItem(DragDropHighlightType type, float y)
    {
        // The list is filled by getComponents; calling this before Start has run would index an
        // empty list.
        var trans = dragDropHighlightItemList[(int) type];
        if (trans == null)
        {
            return;
        }

        unhighlightItem();

        dragDropHighlightType = type;

        var transPosition = trans.transform.localPosition;
        transPosition.y = y + 3f;
        trans.transform.localPosition = transPosition;

        trans.transform.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the sprite recorded by the last highlightItem call and resets the type, so a second
    /// call does nothing.
    /// </summary>
    public void unhighlightItem()
    {
        if (dragDropHighlightType == DragDropHighlightType.None)
        {
            return;
        }

        dragDropHighlightItemList[(int) dragDropHighlightType].transform.gameObject.SetActive(false);

        dragDropHighlightType = DragDropHighlightType.None;
    }

    public void SetIsNeedRebuildAllTrue()
    {
        m_isNeedRebuildAll = true;
    }

    private void OnHandleChildCollapsingStateChanged()
    {
        m_isNeedToRecalucateItemIndex = true;
    }

    private void OnHandleCollapsingStateChanged(IStepList_ItemMeta meta)
    {
        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// Recreates the root meta tree for the active model, restoring expand/collapse state from the
    /// tab bar manager, and resets selection and reference-image rows. Reindexing and scrolling to
    /// the end are deferred to Update through flags.
    /// </summary>
    private void ReBuildAll()
    {
        if (m_modelMetaForFile != null)
        {
            // Handlers on the previous root are removed before it is replaced, so the discarded
            // tree no longer triggers reindexing.
            m_modelMetaForFile.onCollasingStateChanged -= OnHandleCollapsingStateChanged;
            m_modelMetaForFile.onChildCollapsingStateChanged -= OnHandleChildCollapsingStateChanged;
        }

        // A missing history becomes an empty set, which also triggers the default of expanding
        // only the last step below.
        var collapsingInfoSetToRestore = _tabbarManager.StepListCollapsingHistory;

        if (collapsingInfoSetToRestore == null)
        {
            collapsingInfoSetToRestore = new CollapsingInfoSet();
        }

        m_modelMetaForFile = new StepList_SubModelItemMeta(Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel, collapsingInfoSetToRestore);
        m_modelMetaForFile.onCollasingStateChanged += OnHandleCollapsingStateChanged;
        m_modelMetaForFile.onChildCollapsingStateChanged += OnHandleChildCollapsingStateChanged;
        // Clearing the override makes ActiveModelMeta resolve to the new root.
        ActiveModelMeta = null;

        //If StepList doesn't have history,
        //Only the last step is expanded by default.
        if (collapsingInfoSetToRestore.ExpandingSet.Count == 0)
        {
            // Expects the model to have at least one step; with an empty StepMetaList the index
            // Count - 1 would be -1.
            m_modelMetaForFile.StepMetaList[m_modelMetaForFile.StepMetaList.Count - 1].IsCollapsed = false;
        }

        // Reference-image rows are rebuilt from the loaded file, so additions and removals handled
        // by the service callbacks since the last rebuild are replaced by the file's current list.
        _referenceImageMetaList.Clear();

        foreach (var img in Script.Services.LoadedFileService.Instance.LoadedFile.ReferenceImages)
        {
            _referenceImageMetaList.Add(new StepList_ReferenceImageItemMeta(img));
        }


        // The flattened list and the scroll position are recomputed on the next Update rather than
        // here.
        m_isNeedToRecalucateItemIndex = true;
        m_isScrollGotoBottom = true;
        CurrentStep = null;

        clearSelctingStepList();
    }

    /// <summary>
    /// Looks up a row in the displayed, filtered list and returns null past the end. A negative
    /// index is not handled and would throw.
    /// </summary>
    public IStepList_ItemMeta GetItemMetaForIndex(int index)
    {
        if (m_allMetaList.Count > index)
        {
            return m_allMetaList[index];
        }

        return null;
    }

    /// <summary>
    /// Rebuilds m_originalAllMetaList from scratch and stamps each meta's Index with its position,
    /// then filters immediately. Order is reference images, the active model's tree, then the
    /// add-step row.
    /// </summary>
    private void CalculateIndexingOfItems()
    {
        m_originalAllMetaList.Clear();
        foreach (var itemMeta in _referenceImageMetaList)
        {
            itemMeta.Index = m_originalAllMetaList.Count;
            m_originalAllMetaList.Add(itemMeta);
        }

        // Only expanded steps and submodels contribute child rows, so collapsing a step shrinks
        // this list.
        CalculateIndexingOfItems(ActiveModelMeta);

        m_addStepMeta.Index = m_originalAllMetaList.Count;
        m_originalAllMetaList.Add(m_addStepMeta);

        // Filtering runs after every reindex, so m_allMetaList never shows rows from an older
        // tree. It also clears m_isNeedUpdateFilteredResult, so Update does not filter twice in
        // the same frame.
        HandleFilterChanged();
    }

    /// <summary>
    /// Called when the search box text changes: refreshes the filtered rows and expands whatever
    /// matches.
    /// </summary>
    private void OnFilterChanged()
    {
        m_isNeedUpdateFilteredResult = true;
        m_isNeedExpandFilteredResult = true;
    }

    /// <summary>
    /// A building-palette change only matters while the filter config is on.
    /// </summary>
    private void OnFilterChanged_CurrentBucket()
    {
        if (_stepListFilterConfig.IsOn == false)
            return;

        m_isNeedUpdateFilteredResult = true;
        m_isNeedExpandFilteredResult = true;
    }

    /// <summary>
    /// A color change can change color-name matches, so the filter is rerun only while a keyword or
    /// the filter config is active.
    /// </summary>
    private void HandlePrimitivesColorChanged()
    {
        if (string.IsNullOrEmpty(StepList_SearchBox.SearchKeyword) && _stepListFilterConfig.IsOn == false)
            return;

        m_isNeedUpdateFilteredResult = true;
        m_isNeedExpandFilteredResult = true;
    }

    /// <summary>
    /// Produces m_allMetaList from m_originalAllMetaList. With no keyword and the filter config off
    /// every row is copied; otherwise each row is tested against the parsed keyword. Afterwards it
    /// updates the row count, total height and scroll bar size, and asks for a redraw.
    /// </summary>
    private void HandleFilterChanged()
    {
        m_isNeedUpdateFilteredResult = false;
        var newFilterResultWithHiddenStep = false;
        m_allMetaList.Clear();
        // Both conditions must hold for the unfiltered copy: an empty keyword with the filter
        // config on still goes through per-row filtering.
        if (string.IsNullOrEmpty(StepList_SearchBox.SearchKeyword) && _stepListFilterConfig.IsOn == false)
        {
            m_allMetaList.AddRange(m_originalAllMetaList);
        }
        else
        {
            var keyword = StepList_SearchBox.SearchKeyword;
            var keywordType = SpecialKeywordT.None;
            string[] keywordSetSplitBySpace = null;
            // When the filter config is on but no keyword is typed, keywordType stays None and the
            // token list stays null, so parts are judged by the config alone.
            if (!string.IsNullOrEmpty(StepList_SearchBox.SearchKeyword))
            {
                keyword = keyword.ToLower();

                //Strip out the double spaces
                keyword = keyword.Replace("  ", " ");
                //Strip out beginning and trailing spaces
                keyword = keyword.Trim();
                // Double quotes are removed only for special-keyword detection. Example:
                // =id("abc") and =id(abc) both match the ID pattern.
                var strippedKeyword = keyword.Replace("\"", "");

                // The patterns are anchored and lowercased input is tested, so at most one special
                // form matches, and =ID(abc) is recognised too.
                if (Regex.Matches(strippedKeyword, "^=id\\(\\w+\\)$").Count >= 1)
                {
                    keywordType = SpecialKeywordT.ID;
                    // Drops the leading "=id(" and the trailing ")": for "=id(abc)", length 8
                    // gives Substring(4, 3), which is "abc".
                    keyword = strippedKeyword.Substring(4, strippedKeyword.Length - 5);
                }

                if (Regex.Matches(strippedKeyword, "^=warning\\(\\)$").Count >= 1)
                {
                    keywordType = SpecialKeywordT.Warning;
                }

                if (Regex.Matches(strippedKeyword, "^=!currentbuildingpalette\\(\\)$").Count >= 1)
                {
                    keywordType = SpecialKeywordT.NotInTheSelectedBuildingPalette;
                }


                if (Regex.Matches(strippedKeyword, "^=emptysteps\\(\\)$").Count >= 1)
                {
                    keywordType = SpecialKeywordT.EmptySteps;
                }

                if (Regex.Matches(strippedKeyword, "^=submodelparts\\(\\)$").Count >= 1)
                {
                    keywordType = SpecialKeywordT.SubmodelParts;
                }


                // Only recorded here; filtering uses the local keywordType.
                lastSepcialKeyword = keywordType;

                if (keywordType == SpecialKeywordT.None)
                {
                    // Normalises "3x2" and "3 x 2" to the same tokens. Example: "3x2 red" splits
                    // into ["3x2","red"]; the digit-x match turns "3x2" into "3 x 2", and "3 x 2
                    // red" results either way.
                    keywordSetSplitBySpace = keyword.Split(' ');

                    //join "3 x" to "3x"
                    keyword = "";
                    for (var i = 0; i < keywordSetSplitBySpace.Length; ++i)
                    {
                        foreach (Match m in Regex.Matches(keywordSetSplitBySpace[i], "[0-9][x]"))
                        {
                            keywordSetSplitBySpace[i] = keywordSetSplitBySpace[i].Replace(m.Value,
                                m.Value.Replace("x", " x "));
                        }

                        keyword += keywordSetSplitBySpace[i];
                        if (i + 1 != keywordSetSplitBySpace.Length)
                        {
                            keyword += " ";
                        }
                    }

                    // The " x " pairs are protected while splitting on spaces: "3 x 2 red" becomes
                    // "3_x_2 red", which splits into ["3_x_2","red"] and is then restored to the
                    // tokens ["3 x 2","red"], while keyword itself becomes "3x2 red".
                    keyword = keyword.Replace(" x ", "_x_");
                    keywordSetSplitBySpace = keyword.Split(' ');
                    keyword = keyword.Replace("_x_", "x");
                    for (var i = 0; i < keywordSetSplitBySpace.Length; ++i)
                    {
                        keywordSetSplitBySpace[i] = keywordSetSplitBySpace[i].Replace("_x_", " x ");
                    }
                }
            }

            // Rows are kept in their original order; a row that fails is skipped with continue, so
            // m_allMetaList is an ordered subset.
            foreach (var itemMeta in m_originalAllMetaList)
            {
                // A failing step row is dropped, but its part rows are still tested one by one on
                // their own.
                if (itemMeta is StepList_StepItemMeta)
                {
                    if (IsPassFilter((itemMeta as StepList_StepItemMeta).Step, keywordType, keyword,
                        keywordSetSplitBySpace))
                    {
                        // A matching collapsed step is opened only while expansion is requested.
                        // Its children appear only after the next CalculateIndexingOfItems, and
                        // recording the expansion keeps the request alive for that pass.
                        if ((itemMeta as StepList_StepItemMeta).IsCollapsed && m_isNeedExpandFilteredResult)
                        {
                            (itemMeta as StepList_StepItemMeta).IsCollapsed = false;
                            newFilterResultWithHiddenStep = true;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (itemMeta is StepList_SubModelItemMeta)
                {
                    // This test must come before the part-item test, because submodel metas are
                    // also part metas and would otherwise be judged as plain parts.
                    if (IsPassFilter((itemMeta as StepList_SubModelItemMeta).Part.Model, keywordType, keyword,
                        keywordSetSplitBySpace))
                    {
                        if (m_isNeedExpandFilteredResult && (itemMeta as StepList_SubModelItemMeta).IsCollapsed)
                        {
                            (itemMeta as StepList_SubModelItemMeta).IsCollapsed = false;
                            newFilterResultWithHiddenStep = true;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (itemMeta is StepList_PartItemMeta)
                {
                    // Empty-step placeholder rows carry no Part and so fail here, which hides them
                    // whenever filtering is active.
                    if (!IsPassFilter((itemMeta as StepList_PartItemMeta).Part, keywordType, keyword,
                        keywordSetSplitBySpace))
                        continue;
                }
                else if (itemMeta.MetaType == MetaType.AddStep && _stepListFilterConfig.IsOn == true)
                {
                    // The add-step row is hidden only while the filter config is on; a keyword
                    // search alone keeps it. Rows of any other kind, such as reference images, are
                    // kept.
                    continue;
                }

                m_allMetaList.Add(itemMeta);
            }
        }

        // Example: 50 displayed rows give a total height of 1100; in a 220-high viewport the bar
        // size is 0.2, and it is never set below 0.05.
        m_numOfItems = m_allMetaList.Count;
        m_totalHeight = m_numOfItems * ItemHeight;
        verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / m_totalHeight, 0.05f);

        m_isNeedReDrawAll = true;

        // The expand request is dropped once a pass expands nothing new, so later filter refreshes
        // keep the user's collapse state.
        if (newFilterResultWithHiddenStep == false)
        {
            m_isNeedExpandFilteredResult = false;
        }
    }

    /// <summary>
    /// A step passes if it is empty under =emptysteps(), or if any of its parts passes, or if any
    /// user-level submodel used by one of its parts passes, which searches recursively through
    /// nested steps.
    /// </summary>
    private bool IsPassFilter(LDrawStep step,
        SpecialKeywordT keywordType, string keyword, string[] keywords)
    {
        if (keywordType == SpecialKeywordT.EmptySteps)
        {
            if (step.SubPrimitives.Count == 0)
            {
                return true;
            }
        }

        // Returns at the first matching part, so a step with one matching part among many still
        // shows.
        foreach (var temp in step.SubParts)
        {
            if (IsPassFilter(temp, keywordType, keyword, keywords))
            {
                return true;
            }

            if (temp.Model.IsUserLevelSubModel)
            {
                if (IsPassFilter(temp.Model, keywordType, keyword, keywords))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A submodel passes if its description contains the whole keyword (plain search, filter config
    /// off), if it is a user-level submodel under =submodelparts(), or if any of its steps passes.
    /// </summary>
    private bool IsPassFilter(LDrawModel submodel,
        SpecialKeywordT keywordType, string keyword, string[] keywords)
    {
        // In a plain search the description test uses the full normalised keyword, for example
        // "3x2 red", not the separate tokens.
        if (keywordType == SpecialKeywordT.None)
        {
            if (_stepListFilterConfig.IsOn == false)
            {
                if (string.IsNullOrEmpty(keyword) == false)
                {
                    if (submodel.DescriptionLowerCase.Contains(keyword))
                    {
                        return true;
                    }
                }
            }
        }
        else if (keywordType == SpecialKeywordT.SubmodelParts)
        {
            // Any other keyword type falls through to the recursive step check below.
            if (submodel.IsUserLevelSubModel)
            {
                return true;
            }
        }

        // Mutual recursion with the step overload walks the whole nested model tree until a match
        // is found.
        foreach (var temp in submodel.Steps)
        {
            if (IsPassFilter(temp, keywordType, keyword, keywords))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Decides whether a single part row matches. In a plain search the filter config first
    /// excludes parts, then every token must appear in one of the fields checked below. Special
    /// keywords each apply their own test.
    /// </summary>
    private bool IsPassFilter(LDrawPart part,
        SpecialKeywordT keywordType, string keyword, string[] keywords)
    {
        if (part == null)
            return false;

        if (keywordType == SpecialKeywordT.None)
        {
            // With the filter config on, user-level submodel parts are always excluded from plain
            // results.
            if (_stepListFilterConfig.IsOn)
            {
                if (part.Model.IsUserLevelSubModel)
                    return false;
                // With this option, parts for which GetColorInfo returns an entry are excluded, so
                // only parts without one remain.
                if (_stepListFilterConfig.AvailablePartsInBL)
                {
                    if (Studio.Application.Services.Backend.IBrickMetaInfoService.Instance.GetColorInfo(
                            part.Model.ModelName, _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode)) != null)
                    {
                        return false;
                    }
                }
                else if (_stepListFilterConfig.WithinTheSelectedBuildingPalette)
                {
                    // For the main palette, parts that have PartInfo and a color-info entry are
                    // excluded.
                    if (PaletteDataBase.Instance.ActiveBuildingPalette.IsTheMainPalette)
                    {
                        if (part.Model.PartInfo != null &&
                            Studio.Application.Services.Backend.IBrickMetaInfoService.Instance.GetColorInfo(
                                part.Model.ModelName, _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode)) != null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // For a palette without colored bricks, a part with PartInfo and color
                        // info is excluded when the palette contains it, and a part lacking either
                        // is excluded outright. For a palette with colored bricks, only
                        // containment is checked.
                        if (PaletteDataBase.Instance.ActiveBuildingPalette.IsHavingColoredBricks == false)
                        {
                            if (part.Model.PartInfo != null &&
                                Studio.Application.Services.Backend.IBrickMetaInfoService.Instance.GetColorInfo(
                                    part.Model.ModelName, _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode)) != null)
                            {
                                if (PaletteDataBase.Instance.ActiveBuildingPalette.Contains(part))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (PaletteDataBase.Instance.ActiveBuildingPalette.Contains(part))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // With no tokens (filter config only) a part that survives the config checks passes.
            var passKeywordFilter = true;
            if (keywords != null)
            {
                // The part file name is tested first, preferring the model's OriginalFilename when
                // it has one.
                var partNameToTest = part.PartName;
                if (string.IsNullOrEmpty(part.Model.OriginalFilename) == false)
                {
                    partNameToTest = part.Model.OriginalFilename;
                }

                // Every token must be found in the same field at each stage. Example: tokens ["3 x
                // 2","red"] fail a name that lacks "red" and a color name that lacks "3 x 2".
                foreach (var temp in keywords)
                {
                    passKeywordFilter &= partNameToTest.Contains(temp);
                    if (passKeywordFilter == false)
                    {
                        break;
                    }
                }

                // Description and model name are tried next, but only for parts that are not
                // user-level submodels.
                if (passKeywordFilter == false && part.Model.IsUserLevelSubModel == false)
                {
                    passKeywordFilter = true;
                    foreach (var temp in keywords)
                    {
                        passKeywordFilter &= part.Model.DescriptionLowerCase.Contains(temp);
                        if (passKeywordFilter == false)
                        {
                            break;
                        }
                    }
                }

                if (passKeywordFilter == false && part.Model.IsUserLevelSubModel == false)
                {
                    passKeywordFilter = true;
                    foreach (var temp in keywords)
                    {
                        passKeywordFilter &= part.Model.ModelName.Contains(temp);
                        if (passKeywordFilter == false)
                        {
                            break;
                        }
                    }
                }

                // The last stage checks all tokens against the lowercased color name, so a search
                // such as "red" can match by color alone.
                if (passKeywordFilter == false)
                {
                    passKeywordFilter = true;

                    string colorName =
                        _colorLibrary
                            .GetStudioColorForLDrawCode(part.ColorCode).ColorName.ToLower();

                    foreach (var temp in keywords)
                    {
                        passKeywordFilter &= colorName.Contains(temp);
                        if (passKeywordFilter == false)
                        {
                            break;
                        }
                    }
                }
            }

            return passKeywordFilter;
        }

        // Special keywords: =id() needs an exact, case-insensitive model-name match; any type
        // without its own branch returns false.
        if (keywordType == SpecialKeywordT.ID)
        {
            // keyword is already lowercased, so lowercasing the model name makes the comparison
            // case-insensitive.
            if (part.Model.ModelName.ToLower().Equals(keyword))
            {
                return true;
            }
        }
        else if (keywordType == SpecialKeywordT.Warning)
        {
            // Warning flags a non-submodel part when it is not an item of that catalogue, lacks
            // PartInfo, is a null model, or has no color-info entry for its color.
            if (part.Model.IsUserLevelSubModel)
            {
                return false;
            }

            if (part.Model.IsBLItem == false)
            {
                return true;
            }

            //Part info not assigned
            if (part.Model.PartInfo == null)
            {
                return true;
            }

            if (part.Model.isNullModel)
            {
                return true;
            }

            if (Studio.Application.Services.Backend.IBrickMetaInfoService.Instance.GetColorInfo(
                    part.Model.ModelName, _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode)) == null)
            {
                return true;
            }
        }
        else if (keywordType == SpecialKeywordT.NotInTheSelectedBuildingPalette)
        {
            // With the main palette active, only custom models count as outside it; otherwise any
            // part the palette does not contain passes.
            if (PaletteDataBase.Instance.ActiveBuildingPalette.IsTheMainPalette)
            {
                return part.Model.IsCustomModel;
            }

            if (!PaletteDataBase.Instance.ActiveBuildingPalette.Contains(part))
            {
                return true;
            }
        }
        else if (keywordType == SpecialKeywordT.SubmodelParts)
        {
            return part.Model.IsUserLevelSubModel;
        }


        return false;
    }

    /// <summary>
    /// Depth-first flattening of one model: each step row is followed by its part rows when
    /// expanded, and an expanded submodel row is followed directly by its own steps. Along the way
    /// it applies enabled and lock state that depends on which submodel is being edited.
    /// </summary>
    private void CalculateIndexingOfItems(StepList_SubModelItemMeta modelItemMeta)
    {
        if (modelItemMeta.IsNeedApplyChanges)
        {
            modelItemMeta.ApplyChanges();
        }

        var tempStepItemMetaList = modelItemMeta.StepMetaList;
        StepList_StepItemMeta tempStepItemMeta;
        var isEnabled = false;
        // Rows are enabled only for the model currently being edited: the root when nothing is
        // edited, otherwise the model whose depth equals the history length and whose Part is the
        // last history entry.
        if (SubModelEditingManager.Instance.EditingPart == null)
        {
            if (modelItemMeta.Part == null)
            {
                isEnabled = true;
            }
        }
        else
        {
            if (SubModelEditingManager.Instance.EditingPartHistoryList.Count == modelItemMeta.Depth
                && SubModelEditingManager.Instance.EditingPartHistoryList[modelItemMeta.Depth - 1] ==
                modelItemMeta.Part)
            {
                isEnabled = true;
            }
        }

        // Every step row is listed even when collapsed; only its children depend on the collapse
        // state.
        for (var i = 0; i < tempStepItemMetaList.Count; ++i)
        {
            tempStepItemMeta = tempStepItemMetaList[i];

            tempStepItemMeta.IsEnabled = isEnabled;
            tempStepItemMeta.Index = m_originalAllMetaList.Count;
            m_originalAllMetaList.Add(tempStepItemMeta);
            if (SubModelEditingManager.Instance.EditingPart != null)
            {
                // While editing, a nested step is forced open when the history entry at its depth
                // has this step as ParentStep, so the path to the edited submodel stays visible.
                if (tempStepItemMeta.Depth > 0)
                    if (SubModelEditingManager.Instance.EditingPartHistoryList.Count > tempStepItemMeta.Depth)
                    {
                        if (SubModelEditingManager.Instance.EditingPartHistoryList[tempStepItemMeta.Depth].ParentStep ==
                            tempStepItemMeta.Step)
                        {
                            tempStepItemMeta.IsCollapsed = false;
                        }
                    }
            }

            if (tempStepItemMeta.IsNeedApplyChanges)
            {
                tempStepItemMeta.ApplyChanges();
            }

            // A collapsed step contributes only its own row, which is why collapse changes require
            // a reindex.
            if (tempStepItemMeta.IsCollapsed == false)
            {
                foreach (var tempPartItemMeta in tempStepItemMeta.SubItemMetaList)
                {
                    tempPartItemMeta.Index = m_originalAllMetaList.Count;
                    m_originalAllMetaList.Add(tempPartItemMeta);

                    if (tempPartItemMeta is StepList_SubModelItemMeta)
                    {
                        var subModelItemMeta = tempPartItemMeta as StepList_SubModelItemMeta;
                        // Lock rules: with no editing every submodel row is locked; at the edited
                        // depth only the edited submodel is unlocked and opened; a shallower
                        // ancestor on the history path is opened but stays locked.
                        if (SubModelEditingManager.Instance.EditingPart == null)
                        {
                            subModelItemMeta.IsLock = true;
                        }
                        else if (SubModelEditingManager.Instance.EditingPartHistoryList.Count ==
                                 subModelItemMeta.Depth)
                        {
                            if (SubModelEditingManager.Instance.EditingPartHistoryList[subModelItemMeta.Depth - 1] ==
                                subModelItemMeta.Part)
                            {
                                subModelItemMeta.IsCollapsed = false;
                                subModelItemMeta.IsLock = false;
                            }
                            else
                            {
                                subModelItemMeta.IsLock = true;
                            }
                        }
                        else if (SubModelEditingManager.Instance.EditingPartHistoryList.Count >=
                                 subModelItemMeta.Depth)
                        {
                            // With the history at least as long as this depth, an entry matching
                            // this submodel's Part opens it while keeping it locked.
                            if (SubModelEditingManager.Instance.EditingPartHistoryList[subModelItemMeta.Depth - 1] ==
                                subModelItemMeta.Part)
                            {
                                subModelItemMeta.IsCollapsed = false;
                            }

                            subModelItemMeta.IsLock = true;
                        }
                        else
                        {
                            subModelItemMeta.IsLock = true;
                        }

                        // The recursion runs after this submodel's own row has been added, so its
                        // steps follow it directly in the list.
                        if (subModelItemMeta.IsCollapsed == false)
                        {
                            CalculateIndexingOfItems(subModelItemMeta);
                        }
                    }

                    // Submodel rows take the parent model's enabled flag after their own subtree
                    // has been processed, and that subtree sets its rows from its own test.
                    tempPartItemMeta.IsEnabled = isEnabled;
                }

                // An expanded step with no parts gets a placeholder row of type EmptyStep pointing
                // back to its step, so the open step is not visually empty.
                if (tempStepItemMeta.SubItemMetaList.Count == 0)
                {
                    var tempMetaForEmptyStep = new StepList_PartItemMeta();
                    tempMetaForEmptyStep.Index = m_originalAllMetaList.Count;
                    tempMetaForEmptyStep.MetaType = MetaType.EmptyStep;
                    tempMetaForEmptyStep.ParentStepItemMeta = tempStepItemMeta;
                    m_originalAllMetaList.Add(tempMetaForEmptyStep);
                }
            }
        }
    }

    /// <summary>
    /// The new image row is appended to the image list; its position and Index are assigned on the
    /// next reindex.
    /// </summary>
    private void ReferenceImageService_ReferenceImageAdded(Studio.DataModel.Model.ReferenceImage img)
    {
        _referenceImageMetaList.Add(new StepList_ReferenceImageItemMeta(img));
        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// Removes every row that refers to this image, matching by reference.
    /// </summary>
    private void ReferenceImageService_ReferenceImageRemoved(Studio.DataModel.Model.ReferenceImage img)
    {
        _referenceImageMetaList.RemoveAll(meta => meta.ReferenceImage == img);
        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// Called on a viewport resize because the number of pooled rows depends on the viewport
    /// height; RedrawAll recreates them.
    /// </summary>
    private void DestroyAllVisibleItem()
    {
        var childList = flowlayout.GetChildList();

        for (int i = 0; i < childList.Count; ++i)
        {
            DestroyImmediate(childList[i].gameObject);
        }
    }

    /// <summary>
    /// Reopening the tab forces a redraw so rows reflect changes made while it was closed.
    /// </summary>
    public void TabOpened()
    {
        _isOpen = true;
        m_isNeedReDrawAll = true;
    }

    public void TabClosed()
    {
        _isOpen = false;
    }

    /// <summary>
    /// Binds the visible slice of m_allMetaList to a pool of child row objects, creating or
    /// replacing a child when its type does not match the row, then positions each one and syncs
    /// the scroll bar. Nothing happens while the Container object is inactive.
    /// </summary>
    private void RedrawAll()
    {
        if (transform.Find("Container").gameObject.activeSelf == false)
        {
            return;
        }

        currentVisibleMeta.Clear();

        m_scrollViewHeight = scrollViewWidget.height;

        // Rows that fit completely, used at the end to reset scrolling when the content is shorter
        // than the view.
        var realItemInView = Mathf.FloorToInt(m_scrollViewHeight * 1.0f / ItemHeight);

        // The pool size is the ceiling of the rows in view plus two spare rows, so a 220-high
        // viewport uses 10 + 2 = 12 slots.
        var numberOfVisibleItem = Mathf.CeilToInt(m_scrollViewHeight * 1.0f / ItemHeight);
        if (numberOfVisibleItem < 1)
        {
            numberOfVisibleItem = 1;
        }

        numberOfVisibleItem += 2;

        var startIndex = 0;
        var endIndex = 0;
        // Same window math as AdjustScrollBarPositionForItemMeta: with clipOffset.y -440 and 50
        // rows, startIndex is 19 and endIndex is min(68, 49, 30) = 30.
        startIndex = (int) -uiPanel.clipOffset.y / ItemHeight - 1;
        startIndex = Mathf.Max(startIndex, 0);
        endIndex = startIndex + m_numOfItems - 1;
        endIndex = Mathf.Min(new[] {endIndex, m_numOfItems - 1, startIndex + numberOfVisibleItem - 1});

        // Rounds startIndex down to a multiple of the pool size: 19 / 12 * 12 = 12.
        var indexForFirstMetaInBar =
            startIndex / numberOfVisibleItem * numberOfVisibleItem;


        var centerOfRect = m_scrollViewHeight / 2;
        var childList = flowlayout.GetChildList();
        Transform tempTrans = null;

        // Slot i always holds the row whose index matches indexForFirstMetaInBar + i modulo the
        // pool size, so a one-row scroll rebinds only one slot. Example: with base 12, slots 0 to
        // 6 wrap to rows 24 to 30 and slots 7 to 11 hold rows 19 to 23.
        for (var i = 0; i <= numberOfVisibleItem - 1; ++i)
        {
            var indexForMetaInBar = indexForFirstMetaInBar + i;
            // A row before the window moves one pool forward and a row after it moves one pool
            // back, each only when the shifted index stays inside the list.
            if (indexForMetaInBar < startIndex && indexForMetaInBar + numberOfVisibleItem < m_numOfItems)
            {
                indexForMetaInBar += numberOfVisibleItem;
            }
            else if (indexForMetaInBar > endIndex && indexForMetaInBar - numberOfVisibleItem >= 0)
            {
                indexForMetaInBar -= numberOfVisibleItem;
            }

            // Slots past the current child count start with no object and get one created below.
            if (i >= childList.Count)
            {
                tempTrans = null;
            }
            else
            {
                tempTrans = childList[i];
            }

            //--------------------------------------------------------------------

            IStepList_ItemMeta itemMeta = null;
            if (m_allMetaList.Count > indexForMetaInBar)
            {
                itemMeta = m_allMetaList[indexForMetaInBar];
                //--------------------------------------------------------------------

                if (itemMeta.MetaType == MetaType.StepItem)
                {
                    // A child is reused only if it already has the component for this row type;
                    // otherwise it is destroyed and replaced from the matching prefab, parented to
                    // the flow with unit scale.
                    if (tempTrans == null || tempTrans.GetComponent<StepList_StepItem>() == null)
                    {
                        if (tempTrans != null)
                        {
                            DestroyImmediate(tempTrans.gameObject);
                        }

                        tempTrans = Instantiate(StepItemPreFab).transform;
                        tempTrans.SetParent(flowlayout.transform);
                        tempTrans.localScale = Vector3.one;
                    }
                }
                else if (itemMeta.MetaType == MetaType.SubModelItem)
                {
                    if (tempTrans == null || tempTrans.GetComponent<StepList_SubModelItem>() == null)
                    {
                        if (tempTrans != null)
                        {
                            DestroyImmediate(tempTrans.gameObject);
                        }

                        tempTrans = Instantiate(SubModelItemPreFab).transform;
                        tempTrans.SetParent(flowlayout.transform);
                        tempTrans.localScale = Vector3.one;
                    }
                }
                else if (itemMeta.MetaType == MetaType.PartItem)
                {
                    if (tempTrans == null || tempTrans.GetComponent<StepList_PartItem>() == null)
                    {
                        if (tempTrans != null)
                        {
                            DestroyImmediate(tempTrans.gameObject);
                        }

                        tempTrans = Instantiate(BrickItemPreFab).transform;
                        tempTrans.SetParent(flowlayout.transform);
                        tempTrans.localScale = Vector3.one;
                    }
                }
                else if (itemMeta.MetaType == MetaType.AddStep)
                {
                    if (tempTrans == null || tempTrans.GetComponent<StepList_AddStep>() == null)
                    {
                        if (tempTrans != null)
                        {
                            DestroyImmediate(tempTrans.gameObject);
                        }

                        tempTrans = Instantiate(AddStepItemPreFab).transform;
                        tempTrans.SetParent(flowlayout.transform);
                        tempTrans.localScale = Vector3.one;
                    }
                }
                else if (itemMeta.MetaType == MetaType.EmptyStep)
                {
                    if (tempTrans == null || tempTrans.GetComponent<StepList_ItemForEmptyStep>() == null)
                    {
                        if (tempTrans != null)
                        {
                            DestroyImmediate(tempTrans.gameObject);
                        }

                        tempTrans = Instantiate(EmptyStepItemPreFab).transform;
                        tempTrans.SetParent(flowlayout.transform);
                        tempTrans.localScale = Vector3.one;
                    }
                }
                else if (itemMeta.MetaType == MetaType.ReferenceImageItem)
                {
                    if (tempTrans == null || tempTrans.GetComponent<StepList_ReferenceImageItem>() == null)
                    {
                        if (tempTrans != null)
                        {
                            DestroyImmediate(tempTrans.gameObject);
                        }

                        // Reference-image rows come from the injected factory, which receives the
                        // flow transform as parent, instead of from a prefab field.
                        tempTrans = _referenceImageItemFactory.Create(flowlayout.transform).transform;
                    }
                }

                if (tempTrans != null)
                {
                    // Keeps child order equal to slot order, so the next redraw's childList[i] is
                    // the same slot.
                    tempTrans.SetSiblingIndex(i);
                }

                currentVisibleMeta.Add(itemMeta);
            }


            if (itemMeta != null)
            {
                if (itemMeta.MetaType == MetaType.StepItem)
                {
                    tempTrans.GetComponent<StepList_StepItem>().StepItemMeta = itemMeta as StepList_StepItemMeta;
                }
                else if (itemMeta.MetaType == MetaType.SubModelItem)
                {
                    tempTrans.GetComponent<StepList_SubModelItem>().SubModelItemMeta =
                        itemMeta as StepList_SubModelItemMeta;
                }
                else if (itemMeta.MetaType == MetaType.PartItem)
                {
                    tempTrans.GetComponent<StepList_PartItem>().PartItemMeta = itemMeta as StepList_PartItemMeta;
                }
                else if (itemMeta.MetaType == MetaType.EmptyStep)
                {
                    tempTrans.GetComponent<StepList_ItemForEmptyStep>().PartItemMeta =
                        itemMeta as StepList_PartItemMeta;
                }
                else if (itemMeta.MetaType == MetaType.AddStep)
                {
                    //the widget is assigned below
                }
                else if (itemMeta.MetaType == MetaType.ReferenceImageItem)
                {
                    tempTrans.GetComponent<StepList_ReferenceImageItem>().ReferenceImageItemMeta =
                        itemMeta as StepList_ReferenceImageItemMeta;
                }
            }
            else if (tempTrans != null)
            {
                // A slot beyond the end of the list is destroyed unless its row is being dragged;
                // a dragged row is skipped without repositioning so the drag can finish.
                var dragdropItem = tempTrans.GetComponent<UIDragDropItem_StepList_Item>();
                if (dragdropItem != null && dragdropItem.GetIsDragging())
                {
                    continue;
                }

                DestroyImmediate(tempTrans.gameObject);
            }

            if (tempTrans != null)
            {
                // Row y is -index * 22 - 22 + half the viewport height: with a 220-high view, row
                // 19 sits at -418 - 22 + 110 = -330.
                tempTrans.GetComponent<UIWidget>().SetRect(
                    -scrollViewWidget.width / 2, -indexForMetaInBar * ItemHeight - ItemHeight + centerOfRect,
                    scrollViewWidget.width, ItemHeight
                );
            }
        }

        scrollView.InvalidateBounds();

        // The bar value is recomputed from the panel offset, so manual scrolling and redraws stay
        // in agreement; content that fits exactly gives 0.
        var tempRange = m_totalHeight - scrollViewWidget.height;
        verticalScrollBar.value = tempRange == 0 ? 0 : -uiPanel.clipOffset.y / tempRange;

        // The bar is hidden when it would span almost the whole track.
        if (verticalScrollBar.barSize > 0.999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }

        // With fewer rows than fit in full (for example 8 rows in a 220-high view holding 10), the
        // view is pinned to the top and the bar reset.
        if (m_numOfItems < realItemInView)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }
    }

    /// <summary>
    /// Handles scroll-view movement: it reports the y delta to auto-scroll listeners, resets to the
    /// top when all content fits, and asks for a redraw since the visible slice changed.
    /// </summary>
    private void OnScrollViewMove()
    {
        var offset = m_scrollPosition;
        m_scrollPosition = scrollView.transform.localPosition.y;
        offset = offset - m_scrollPosition;

        if (onAutoScrollMove != null)
        {
            onAutoScrollMove(offset);
        }

        // The panel being taller than all rows means nothing can scroll, so any leftover offset is
        // cleared.
        if (scrollView.GetComponent<UIPanel>().height > m_totalHeight)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }

        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Maps the bar value onto the panel offset: with total 1100 and view 220, value 0.5 gives
    /// clipOffset.y -440 and a panel y of 440. Moving the panel opposite to the clip offset keeps
    /// the visible content in place inside the clip region.
    /// </summary>
    private void OnHandleVerticalScrollBarValueChanged()
    {
        uiPanel.clipOffset =
            new Vector2(0, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Reorders the parts of the target's step so that all selected parts sit just before the drop
    /// target, keeping the other parts in order. While a submodel is being edited, only drops
    /// inside that submodel are accepted.
    /// </summary>
    public void MoveSelectedBricksToBrick(StepList_PartItemMeta partItemMeta)
    {
        if (SubModelEditingManager.Instance.EditingPart != null &&
            SubModelEditingManager.Instance.EditingPart.Model !=
            partItemMeta.ParentStepItemMeta.ParentModelItemMeta.Model)
        {
            return;
        }

        var newOrderingSet = new List<LDrawPart>();
        var subPartItemMetaList = partItemMeta.ParentStepItemMeta.SubItemMetaList;
        // Defaults to the end of the list, which is used if the target is not in its parent's
        // list.
        var indexToInsert = subPartItemMetaList.Count;
        for (var i = 0; i < subPartItemMetaList.Count; ++i)
        {
            if (partItemMeta == subPartItemMetaList[i])
            {
                indexToInsert = i;
                break;
            }

            if (!SelectionManager.Instance.isAlreadySelecting(subPartItemMetaList[i].Part))
            {
                newOrderingSet.Add(subPartItemMetaList[i].Part);
            }
        }

        // Example: parts [a,b,c,d], selected {b,d}, drop on c: the unselected parts before c give
        // [a], the selected parts are appended to give [a,b,d], and then unselected parts from c
        // onward give [a,b,d,c]. Every selected part in SortedSelectingList is included, wherever
        // it came from.
        newOrderingSet.AddRange(SelectionManager.Instance.SortedSelectingList);
        for (var i = indexToInsert; i < subPartItemMetaList.Count; ++i)
        {
            if (!SelectionManager.Instance.isAlreadySelecting(subPartItemMetaList[i].Part))
            {
                newOrderingSet.Add(subPartItemMetaList[i].Part);
            }
        }

        // The target part is reselected afterwards through the normal click path, and the new
        // order is shown on the next reindex.
        BelleMexWrapper.Instance.updateStepInfo(partItemMeta.ParentStepItemMeta.Step, newOrderingSet);

        HandleOnClickPart(partItemMeta);

        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// Puts all selected parts at the end of the target step, after its unselected parts, then
    /// treats the step as clicked. The same rule applies while editing a submodel: the step must
    /// belong to that submodel.
    /// </summary>
    public void MoveSelectedBricksToStep(StepList_StepItemMeta stepItemMeta)
    {
        if (SubModelEditingManager.Instance.EditingPart != null &&
            SubModelEditingManager.Instance.EditingPart.Model != stepItemMeta.ParentModelItemMeta.Model)
        {
            return;
        }

        var newOrderingSet = new List<LDrawPart>();
        var subPartItemMetaList = stepItemMeta.SubItemMetaList;
        for (var i = 0; i < subPartItemMetaList.Count; ++i)
        {
            if (!SelectionManager.Instance.isAlreadySelecting(subPartItemMetaList[i].Part))
            {
                newOrderingSet.Add(subPartItemMetaList[i].Part);
            }
        }

        // Selected parts already in this step are filtered out above and re-added at the end, so
        // they move to the bottom of the step.
        newOrderingSet.AddRange(SelectionManager.Instance.SortedSelectingList);
        BelleMexWrapper.Instance.updateStepInfo(stepItemMeta.Step, newOrderingSet);
        m_isNeedToRecalucateItemIndex = true;
        HandleOnClickStep(stepItemMeta);
    }

    /// <summary>
    /// Moves the selected steps so they follow the target step in their original relative order; a
    /// null target moves them to the front. All selected steps must belong to the target's parent
    /// model, or nothing happens.
    /// </summary>
    public void MoveSelectedStepsToStep(StepList_StepItemMeta stepItemMeta)
    {
        var selectedStepList = new List<LDrawStep>(SelectedStepItemSet);

        LDrawModel targetParentModel = null;
        if (stepItemMeta != null)
        {
            targetParentModel = stepItemMeta.ParentModelItemMeta.Model;
        }
        else
        {
            if (selectedStepList.Count == 0)
            {
                return;
            }

            targetParentModel = selectedStepList[0].ParentModel;
        }

        // One step from another model cancels the whole move.
        foreach (var tempStep in selectedStepList)
        {
            if (tempStep.ParentModel != targetParentModel)
            {
                return;
            }
        }

        // Original positions are captured before any move, so sorting is not affected by the moves
        // below.
        var ldrawStepToIndexMap = new Dictionary<LDrawStep, int>();
        foreach (var tempStep in selectedStepList)
        {
            var indexForStep = targetParentModel.Steps.IndexOf(tempStep);
            ldrawStepToIndexMap.Add(tempStep, indexForStep);
        }

        // Ascending by original position, so the steps are inserted in the order they had in the
        // model.
        selectedStepList.Sort((x, y) =>
        {
            var xIndex = ldrawStepToIndexMap[x];
            var yIndex = ldrawStepToIndexMap[y];
            return xIndex - yIndex;
        });

        // The target index is looked up again on each pass because the previous moves can shift
        // it.
        for (var i = 0; i < selectedStepList.Count; ++i)
        {
            var tempStep = selectedStepList[i];
            int targetIndex;
            if (stepItemMeta == null)
            {
                targetIndex = -1;
            }
            else
            {
                targetIndex = targetParentModel.Steps.IndexOf(stepItemMeta.Step);
            }

            // A step after the target goes to target + 1 + i and one before it to target + i. With
            // a null target, -1 is below every index, so the i-th step is sent to position i.
            if (targetParentModel.Steps.IndexOf(tempStep) > targetIndex)
            {
                BelleMexWrapper.Instance.changeStepIndex(tempStep, targetIndex + 1 + i);
            }
            else
            {
                BelleMexWrapper.Instance.changeStepIndex(tempStep, targetIndex + i);
            }
        }

        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// Only a single selected part triggers auto-scrolling; Update performs the search and scroll.
    /// </summary>
    private void HandleNeedAdjustScrollingToShowSelectingBrick()
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            m_isNeedAdjustScrollingToShowSelectingBrick = true;
        }
    }

    private void HandleNeedRebuildAll()
    {
        m_isNeedRebuildAll = true;
    }

    private void HandleNeedToRecalculateItemIndex()
    {
        m_isNeedToRecalucateItemIndex = true;
    }

    /// <summary>
    /// New steps require a reindex, and Update also opens the last step of the model being edited
    /// so the addition is visible.
    /// </summary>
    private void HandleStepsAdded()
    {
        m_isNeedToRecalucateItemIndex = true;
        m_isExpandingLastStep = true;
    }

    /// <summary>
    /// Leaving show-by-step mode makes every brick visible again and forgets the last visible step.
    /// </summary>
    private void HandleOnChangedShowByStep()
    {
        if (_preferences.BelleMexConfig.IsShowByStep == false)
        {
            BelleMex.Instance.showAllBricks();
            LastVisibleStepInStepView = null;
        }

        m_isNeedToRecalucateItemIndex = true;
    }

    private void HandleNeedRedrawAll()
    {
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Connects scroll and scroll-bar callbacks and subscribes to selection, editing, preference,
    /// search, reference-image and file signals. Almost every handler just sets a flag for Update.
    /// OnDestroy removes the subscriptions to the external sources.
    /// </summary>
    private void initEventHandler()
    {
        scrollView.onMomentumMove += OnScrollViewMove;
        EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);

        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleNeedAdjustScrollingToShowSelectingBrick);

        _signalBus.Subscribe<PrimitivesAddedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);
        _signalBus.Subscribe<StepsReorderedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.Subscribe<StepsAddedSignal>(HandleStepsAdded);
        _signalBus.Subscribe<StepsRemovedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleNeedRebuildAll);

        SubModelEditingManager.Instance.EditingSubModelChanged += HandleNeedToRecalculateItemIndex;
        EventDelegate.Add(_preferences.BelleMexConfig.onChangedShowByStep, HandleOnChangedShowByStep);
        _preferences.onScreenSizeChanged += HandleNeedRedrawAll;
        _preferences.LayoutInfo.onChangedRightPanelSize += HandleNeedRedrawAll;

        StepList_SearchBox.OnChanged += OnFilterChanged;
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert +=
            OnFilterChanged_CurrentBucket;
        _referenceImageService.ReferenceImageAdded += ReferenceImageService_ReferenceImageAdded;
        _referenceImageService.ReferenceImageRemoved += ReferenceImageService_ReferenceImageRemoved;
    }

    /// <summary>
    /// Unsubscribes from the external sources hooked up in initEventHandler; TryUnsubscribe is used
    /// for the signals.
    /// </summary>
    private void OnDestroy()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleNeedAdjustScrollingToShowSelectingBrick);
        SubModelEditingManager.Instance.EditingSubModelChanged -= HandleNeedToRecalculateItemIndex;
        EventDelegate.Remove(_preferences.BelleMexConfig.onChangedShowByStep, HandleOnChangedShowByStep);
        _preferences.onScreenSizeChanged -= HandleNeedRedrawAll;
        _preferences.LayoutInfo.onChangedRightPanelSize -= HandleNeedRedrawAll;
        StepList_SearchBox.OnChanged -= OnFilterChanged;
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= OnFilterChanged_CurrentBucket;
        _referenceImageService.ReferenceImageAdded -= ReferenceImageService_ReferenceImageAdded;
        _referenceImageService.ReferenceImageRemoved -= ReferenceImageService_ReferenceImageRemoved;

        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);
        _signalBus.TryUnsubscribe<StepsReorderedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.TryUnsubscribe<StepsAddedSignal>(HandleStepsAdded);
        _signalBus.TryUnsubscribe<StepsRemovedSignal>(HandleNeedToRecalculateItemIndex);
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleNeedRebuildAll);
    }

    /// <summary>
    /// Looks up scene objects by fixed child names under Container, so renaming a child in the
    /// prefab breaks the lookup.
    /// </summary>
    private void getComponents()
    {
        scrollView = transform
            .Find("Container")
            .Find("ScrollViewArea")
            .Find("Scroll View")
            .GetComponent<UIScrollView>();

        scrollViewWidget = scrollView
            .transform.parent
            .GetComponent<UIWidget>();

        flowlayout = scrollView.transform.Find("Flow").GetComponent<UIFlow>();
        verticalScrollBar = scrollView.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar")
            .GetComponent<UIScrollBar>();
        uiPanel = scrollView.GetComponent<UIPanel>();

        // Initial baseline for the scroll deltas reported by OnScrollViewMove.
        m_scrollPosition = scrollView.transform.localPosition.y;

        // The enum cases are mapped to their sprite names explicitly, so inserting at i keeps list
        // order equal to the enum values.
        dragDropHighlightItemList.Clear();
        var stepListDragDropHighlightLength = 3;
        for (var i = 0; i < stepListDragDropHighlightLength; ++i)
        {
            UISprite targetSprite = null;
            switch ((DragDropHighlightType) i)
            {
                case DragDropHighlightType.Box:
                    targetSprite = scrollView.transform.Find("HighlightBox").GetComponent<UISprite>();
                    break;
                case DragDropHighlightType.LineItem:
                    targetSprite = scrollView.transform.Find("HighlightLineItem").GetComponent<UISprite>();
                    break;
                case DragDropHighlightType.LineStep:
                    targetSprite = scrollView.transform.Find("HighlightLineStep").GetComponent<UISprite>();
                    break;
            }

            if (targetSprite == null)
            {
                continue;
            }

            targetSprite.transform.gameObject.SetActive(false);
            // Sprites start hidden, and highlightItem turns them on one at a time.
            dragDropHighlightItemList.Insert(i, targetSprite);
        }
    }

    /// <summary>
    /// Components are fetched only once; handlers are wired and the static instance published only
    /// after that.
    /// </summary>
    private void Start()
    {
        if (scrollView == null)
        {
            getComponents();
        }

        initEventHandler();

        current = this;
    }

    /// <summary>
    /// Runs the deferred work raised by the flags, in dependency order: resize, rebuild, reindex,
    /// filter, redraw, row state refresh, then scroll and expand requests. Changes made late in the
    /// frame, such as expansions, are picked up by the flags they set on the next frame.
    /// </summary>
    private void Update()
    {
        if (Script.Services.LoadedFileService.Instance.LoadedFile == null)
            return;
        // A viewport height change drops every pooled row, because the pool size depends on the
        // height.
        if (m_scrollViewHeight != scrollViewWidget.height)
        {
            DestroyAllVisibleItem();
            m_isNeedReDrawAll = true;
        }

        // A rebuild happens before reindexing, so a new tree is flattened in the same frame.
        if (m_isNeedRebuildAll)
        {
            m_isNeedRebuildAll = false;
            ReBuildAll();
            m_isNeedReDrawAll = true;
        }


        // The recalculation also filters, so a reindex and a filter request in the same frame run
        // the filter once.
        if (m_isNeedToRecalucateItemIndex)
        {
            m_isNeedToRecalucateItemIndex = false;
            CalculateIndexingOfItems();
        }

        // Handles filter requests that came without a reindex, such as a search box change.
        if (m_isNeedUpdateFilteredResult)
        {
            HandleFilterChanged();
        }

        // UpdateAnchors is broadcast to every child after the rows move, so anchored widgets
        // follow them.
        if (m_isNeedReDrawAll)
        {
            m_isNeedReDrawAll = false;
            RedrawAll();
            gameObject.BroadcastMessage("UpdateAnchors");
        }

        // Only rows bound in the last redraw are refreshed, and only when they report a pending
        // change.
        for (var i = 0; i < currentVisibleMeta.Count; ++i)
        {
            m_tempItemMetaForUpdate = currentVisibleMeta[i];
            if (m_tempItemMetaForUpdate.IsNeedUpdateState)
            {
                m_tempItemMetaForUpdate.UpdateState();
            }
        }


        // Makes the single selected brick's row visible. If the row is not displayed yet, the path
        // to it is expanded and the flag stays set, so the search repeats next frame after
        // reindexing.
        if (m_isNeedAdjustScrollingToShowSelectingBrick)
        {
            if (SelectionManager.Instance.SelectingCount == 1)
            {
                var selectingBrick = SelectionManager.Instance.SelectingList[0];

                StepList_PartItemMeta targetItemMetaToKeepVisible = null;


                StepList_SubModelItemMeta targetItemMetaToExpend = ActiveModelMeta;

                var isAllSubModelExpanded = true;

                // Opens each submodel row on the edit path and its parent step; any change means
                // the rows are not indexed yet, so scrolling waits for another frame.
                if (SubModelEditingManager.Instance.EditingPart != null)
                {
                    targetItemMetaToExpend = ActiveModelMeta;
                    int i = 0;
                    for (; i < SubModelEditingManager.Instance.EditingPartHistoryList.Count; ++i)
                    {
                        if (!targetItemMetaToExpend.m_partToItemMap.TryGetValue(
                                SubModelEditingManager.Instance.EditingPartHistoryList[i],
                                out var partItemMeta))
                        {
                            break;
                        }

                        targetItemMetaToExpend = partItemMeta as StepList_SubModelItemMeta;
                        if (targetItemMetaToExpend.IsCollapsed)
                        {
                            targetItemMetaToExpend.IsCollapsed = false;
                            isAllSubModelExpanded = false;
                        }

                        if (targetItemMetaToExpend.ParentStepItemMeta.IsCollapsed)
                        {
                            targetItemMetaToExpend.ParentStepItemMeta.IsCollapsed = false;
                            isAllSubModelExpanded = false;
                        }
                    }
                }


                // If the walk ends without a submodel meta, the search falls back to the root for
                // this attempt and clears the flag so it is not retried.
                if (targetItemMetaToExpend == null)
                {
                    targetItemMetaToExpend = ActiveModelMeta;
                    m_isNeedAdjustScrollingToShowSelectingBrick = false;
                }

                // The row counts as found only if it sits at its own Index in m_allMetaList, which
                // holds when no filter removed rows before it.
                if (isAllSubModelExpanded)
                {
                    targetItemMetaToExpend.m_partToItemMap.TryGetValue(selectingBrick, out targetItemMetaToKeepVisible);
                    if (targetItemMetaToKeepVisible != null)
                    {
                        if (m_allMetaList.Count <= targetItemMetaToKeepVisible.Index)
                        {
                            targetItemMetaToKeepVisible = null;
                        }
                        else if (m_allMetaList[targetItemMetaToKeepVisible.Index] != targetItemMetaToKeepVisible)
                        {
                            targetItemMetaToKeepVisible = null;
                        }
                    }


                    // When found in an open step the view scrolls to it and the request ends.
                    if (targetItemMetaToKeepVisible != null)
                    {
                        if (targetItemMetaToKeepVisible.ParentStepItemMeta.IsCollapsed == false)
                        {
                            AdjustScrollBarPositionForItemMeta(targetItemMetaToKeepVisible);
                            m_isNeedAdjustScrollingToShowSelectingBrick = false;
                        }
                        else
                        {
                            targetItemMetaToKeepVisible.ParentStepItemMeta.IsCollapsed = true;
                        }
                    }
                    else
                    {
                        // When not found, the brick's step in the target model is opened so its
                        // row exists after the next reindex.
                        StepList_StepItemMeta targetStepItemMeta;
                        if (selectingBrick.ParentStep != null &&
                            targetItemMetaToExpend.m_stepToStepItemMap.TryGetValue(selectingBrick.ParentStep,
                            out targetStepItemMeta))
                        {
                            targetStepItemMeta.IsCollapsed = false;
                        }
                    }
                }
            }
            else
            {
                m_isNeedAdjustScrollingToShowSelectingBrick = false;
            }
        }


        // Expands the last step of the root, or of the submodel being edited. The walk uses the
        // dictionary indexer, so every history entry must be present in the map.
        if (m_isExpandingLastStep)
        {
            m_isExpandingLastStep = false;

            if (SubModelEditingManager.Instance.EditingPart == null)
            {
                ActiveModelMeta.StepMetaList[ActiveModelMeta.StepMetaList.Count - 1]
                    .IsCollapsed = false;
            }
            else
            {
                var itemMetaToExpendChildren = ActiveModelMeta;
                for (int i = 0; i < SubModelEditingManager.Instance.EditingPartHistoryList.Count; ++i)
                {
                    itemMetaToExpendChildren =
                        itemMetaToExpendChildren.m_partToItemMap[
                            SubModelEditingManager.Instance.EditingPartHistoryList[i]] as StepList_SubModelItemMeta;
                }

                // If the walk ends back at the root object, nothing is expanded in the editing
                // case.
                if (!ReferenceEquals(itemMetaToExpendChildren, ActiveModelMeta))
                {
                    itemMetaToExpendChildren.StepMetaList[itemMetaToExpendChildren.StepMetaList.Count - 1]
                        .IsCollapsed = false;
                }
            }
        }


        // Only content taller than the panel is scrolled: the offset is reset, the bar set to 1
        // and applied, which leaves the last rows at the bottom of the view.
        if (m_isScrollGotoBottom)
        {
            m_isScrollGotoBottom = false;
            if (scrollView.GetComponent<UIPanel>().height < m_totalHeight)
            {
                uiPanel.clipOffset = Vector2.zero;
                uiPanel.transform.localPosition = Vector3.zero;
                verticalScrollBar.value = 1;
                OnHandleVerticalScrollBarValueChanged();
            }
        }

        // Positive direction scrolls by 0.04 per frame until clipOffset.y goes above 0, then stops
        // itself.
        if (m_autoScrollDirection > 0)
        {
            if (uiPanel.clipOffset.y > 0)
            {
                m_autoScrollDirection = 0;
            }
            else
            {
                scrollView.Scroll(0.04f);
            }
        }
        else if (m_autoScrollDirection < 0)
        {
            // Negative direction scrolls by -0.04 per frame until the bottom edge passes the end
            // of the content, that is until total height + clipOffset.y - view height drops below
            // 0.
            if (m_totalHeight + uiPanel.clipOffset.y - scrollViewWidget.height < 0)
            {
                m_autoScrollDirection = 0;
            }
            else
            {
                scrollView.Scroll(-0.04f);
            }
        }

        // Requires BelleMex.Instance.CurrentStep to be a key of ActiveModelMeta's step map,
        // because the indexer throws otherwise.
        if (m_isNeedAdjustScrollingToShowSelectingStep)
        {
            m_isNeedAdjustScrollingToShowSelectingStep = false;

            AdjustScrollBarPositionForItemMeta(
                ActiveModelMeta.m_stepToStepItemMap[BelleMex.Instance.CurrentStep]
            );
        }
    }

    /// <summary>
    /// Called during a drag with the pointer y. It starts auto-scrolling when the pointer comes
    /// within 33 units (22 * 3 / 2) of either edge position computed here and stops it elsewhere;
    /// forceStop ends it right away.
    /// </summary>
    public void CheckAutoScrollMove(float y, bool forceStop = false)
    {
        if (forceStop)
        {
            m_autoScrollDirection = 0;
            return;
        }

        // Shifts y by half the viewport height so it can be compared with the clip offset.
        y = y - 0.5f * scrollViewWidget.height;
        var offset = uiPanel.clipOffset.y;
        // The second edge lies one viewport height below the first plus half a row (22 / 2 = 11
        // with integer division): with clipOffset.y -440 and height 220 it is -649.
        var offset2 = offset - scrollViewWidget.height + ItemHeight / 2;
        var controlRange = ItemHeight * 3 / 2;

        if (Mathf.Abs(offset - y) < controlRange)
        {
            m_autoScrollDirection = 1;
        }
        else if (Mathf.Abs(offset2 - y) < controlRange)
        {
            m_autoScrollDirection = -1;
        }
        else
        {
            m_autoScrollDirection = 0;
        }
    }

    /// <summary>
    /// The scroll baseline is reset, so the first delta a new listener receives is measured from
    /// the moment it subscribed.
    /// </summary>
    public void AddOnAutoScrollMoveEvent(FloatInpuDelegate func)
    {
        m_scrollPosition = scrollView.transform.localPosition.y;
        onAutoScrollMove += func;
    }

    public void RemoveOnAutoScrollMoveEvent(FloatInpuDelegate func)
    {
        m_scrollPosition = scrollView.transform.localPosition.y;
        onAutoScrollMove -= func;
    }

    public StepList_ItemForEmptyStep instantiateEmptyStepItem(StepList_StepItem stepItem)
    {
        return null;
    }
}
