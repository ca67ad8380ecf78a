/*
 * Drives the panel that lists parts whose colors are unavailable. A ColorValidator created on
 * first enable does the checking. Each frame Update asks the validator whether its data changed,
 * and if so creates, refreshes or destroys one row per issued PartManipulator, recounts the
 * issues, relayouts and clears the selection. Rows are tracked both by manipulator and in creation
 * order, and that order drives Shift range selection. Selection changes from row events set a
 * dirty flag, and the next Update pushes the selected rows' parts to the game world through
 * UpdateGhostMode. Fixes go through the brick wrapper: one row's destination color, the
 * group-apply bar for a multi-selection, or every suggestion at once in DoFixAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex;
using PriviNex.PartUtils;
using UI_Script;
using UI_Script.Viewport;
using Zenject;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Info;
using UnityEngine;

namespace PriviNex.UI
{
    public class ColorValidatorUIBehaviour : MonoBehaviour
    {
        [SerializeField] private SBButton autoFixButton;
        [SerializeField] private UIFlow contentRootUIFlow;
        [SerializeField] private GameObject gameWorld;
        [SerializeField] private Material ghostMaterial;
        [SerializeField] private ColorValidatorGroupApplyUIBehaviour groupApplyUI;
        [SerializeField] private UILabel infoLabel;
        [SerializeField] private GameObject partUITemplate;
        [SerializeField] private GameObject scrollbarRoot;
        [SerializeField] private GameObject uploadToPopup;

        /// <summary>
        /// Created on the first OnEnable. Update and OnDestroy use it without a null check.
        /// </summary>
        private ColorValidator _colorValidator;
        /// <summary>
        /// Colors that every selected row allows, rebuilt by UpdateMultiIssueColors for the
        /// group-apply bar.
        /// </summary>
        private readonly List <StudioColor> _multiIssueColors     = new List<StudioColor> ();
        /// <summary>
        /// Looks up a row by its manipulator. It is kept in sync with _partUIList in
        /// UpdateUI(PartManipulator) and Clear.
        /// </summary>
        private readonly Dictionary<PartManipulator, ColorValidatorPartUIBehaviour> _partUIDict = new Dictionary<PartManipulator, ColorValidatorPartUIBehaviour>();
        /// <summary>
        /// Rows in creation order. Shift selection ranges are index spans in this list.
        /// </summary>
        private readonly List<ColorValidatorPartUIBehaviour> _partUIList  = new List<ColorValidatorPartUIBehaviour>();
        public  bool       _eventsInitialized;
        private bool       _firstVisit    = true;
        private bool       _initialized;
        /// <summary>
        /// Set by selection changes and consumed once in Update, so several changes in one frame
        /// cause a single ghost update.
        /// </summary>
        private bool       _isNeedUpdateGhostMode;
        private bool       _isOpen;
        /// <summary>
        /// Starts at 0, so the first Update sizes every row to the panel width.
        /// </summary>
        private int        _lastWidth;
        private int        _numUnavailableColorParts;
        private readonly List <ColorValidatorPartUIBehaviour> _selectedCvPartUIs  = new List<ColorValidatorPartUIBehaviour>();
        private string     _searchText    = string.Empty;
        private SignalBus  _signalBus;
        private UIWidget   _widget;

        /// <summary>
        /// Later enables only re-subscribe the events, because OnDisable clears them; the
        /// validator and the resolved services are created only once.
        /// </summary>
        private void OnEnable()
        {
            if (_initialized)
            {
                InitEvents();
                return;
            }

            // Services are resolved from the Zenject project container. Progress reports go to
            // UpdateColorValidatorLoadingProgress.
            _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
            var brickMetaInfoService = ProjectContext.Instance.Container.Resolve<IBrickMetaInfoService>();
            _colorValidator = new ColorValidator(_signalBus, brickMetaInfoService,
                new Progress<BasicProgressData>(UpdateColorValidatorLoadingProgress), IColorLibrary.Instance);
            InitEvents();

            if (partUITemplate != null)
                partUITemplate.gameObject.SetActive(false);
            
            _widget = gameObject.GetComponent<UIWidget>();
            _widget.ResetAnchors();
            _initialized = true;
        }

        /// <summary>
        /// Events are dropped on every disable. Selection and ghost mode are reset only when this
        /// GameObject itself was deactivated, not when a parent was hidden or only the component
        /// was disabled.
        /// </summary>
        private void OnDisable()
        {
            ClearEvents();

            if (gameObject.activeSelf)
                return;

            DeselectAll();
            UpdateGhostMode();
        }

        /// <summary>
        /// Assumes OnEnable has already created the validator.
        /// </summary>
        private void OnDestroy()
        {
            _colorValidator.CleanUp();
            ClearEvents();
        }
        
        /// <summary>
        /// The flag stops handlers from being added twice when the panel is re-enabled.
        /// </summary>
        private void InitEvents()
        {
            if (_eventsInitialized)
                return;
            
            groupApplyUI.OnApply += GroupApplyUIOnApply;
            Viewport_BrickControl.OnDeselectClick += BrickControlOnOnDeselectClick;
            _eventsInitialized   =  true;
        }
        
        /// <summary>
        /// Also clears the validator and the group-apply UI, and resets the flag so the next enable
        /// subscribes again.
        /// </summary>
        public void ClearEvents()
        {
            _colorValidator.Clear();
            groupApplyUI.Clear();
            Viewport_BrickControl.OnDeselectClick -= BrickControlOnOnDeselectClick;

            _eventsInitialized = false;
        }

        private void UpdateColorValidatorLoadingProgress(BasicProgressData progress)
        {
            // `&&` binds tighter than `||`, so it returns when loading is finished and no box is
            // open, or whenever this component is disabled.
            if (progress.Total == progress.ProgressValue && ProgressBox.current == null || !enabled)
                return;

            // The progress box is created lazily on the first unfinished report. Aborting it
            // clears the validator and closes the box.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(true, true, 13, null);
                ProgressBox.current.Aborted += () =>
                {
                    _colorValidator.Clear();
                    ProgressBox.current.Complete(null);
                };
            }

            ProgressBox.current?.SetProgressInfo(progress);

            if (progress.ProgressValue == progress.Total)
                ProgressBox.current?.Complete(null);
        }

        private void BrickControlOnOnDeselectClick()
        {
            if (_isOpen)
                DeselectAll();
        }

        /// <summary>
        /// Applies each selected row's suggested color through the validator, then hides the
        /// group-apply bar.
        /// </summary>
        private void GroupApplyUIOnApply()
        {
            var manipulators = new List<PartManipulator>();
            foreach (var uiBehaviour in _selectedCvPartUIs)
                manipulators.Add(uiBehaviour.Manipulator);

            _colorValidator.ApplySuggested(manipulators);
            groupApplyUI.Close();
        }

        void UpdateAnchors()
        {
            foreach (var kvPair in _partUIDict)
                kvPair.Value.Size();
        }
        
        /// <summary>
        /// Counts parts, not rows: issued manipulators of 3 and 1 parts give 4. The count stays 0
        /// until the validator is ready.
        /// </summary>
        private void UpdateNumUnavailableColorParts()
        {
            _numUnavailableColorParts = 0;
            if (!_colorValidator.IsReady)
                return;
            
            foreach(var manip in _colorValidator.GetIssuedList())
                _numUnavailableColorParts += manip.Count;
        }
        
        /// <summary>
        /// There are three cases. An unknown invalid manipulator gets a new row. A known one that
        /// is now valid loses its row. A known one that is still invalid is reactivated and
        /// refreshed. An unknown valid manipulator is ignored.
        /// </summary>
        private void UpdateUI(PartManipulator partManip)
        {
            if (!_partUIDict.TryGetValue(partManip, out var partUI))
            {
                if (partManip.IsInvalidColor)
                {
                    partUI =
                        ColorValidatorPartUIBehaviour.Create(partUITemplate, Vector3.zero, Quaternion.identity,
                            contentRootUIFlow.gameObject.transform);
                    partUI.OnSelected      += PartUI_OnSelected;
                    partUI.OnDeselected    += PartUI_OnDeselected;
                    partUI.OnStateChanged  += PartUIOnOnStateChanged;
                    partUI.OnApply         += PartUIOnOnApply;
                    partUI.OnGroup         += PartUIOnOnGroup;
                    partUI.OnUngroup       += PartUIOnOnUngroup;
                    // The row is named after the number of rows that existed before it, so "0",
                    // "1", and so on.
                    partUI.name            =  _partUIDict.Count.ToString() ?? "";
                    partUI.SetManipulator(partManip);
                    partUI.gameObject.SetActive(true);
                    _partUIDict.Add(partManip, partUI);
                    _partUIList.Add(partUI);
                }
            }
            else if (!partManip.IsInvalidColor)
            {
                var go = partUI.gameObject;
                _partUIDict.Remove(partManip);
                _partUIList.Remove(partUI);
                partUI.gameObject.SetActive(false);
                // DestroyImmediate removes the row at once rather than at the end of the frame.
                DestroyImmediate(go);
            }
            else
            {
                partUI.Uncollapse();
                partUI.UpdateUI();
            }
        }
        
        /// <summary>
        /// Only on the first visit after construction or Clear, the user's ExpandAll preference can
        /// open every row.
        /// </summary>
        public void TabOpened()
        {
            if (_firstVisit)
            {
                if (Preferences.Instance.BelleMexConfig.ExpandAll)
                    ExpandAll();
                _firstVisit = false;
            }

            _isOpen = true;
            UpdateUI();
        }

        public void TabClosed()
        {
            _isOpen = false;
        }

        private void PartUIOnOnApply(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            // Copies the manipulator's part list and recolors all those parts to the row's
            // destination color.
            BelleMexWrapper.Instance.changeBricksColor(new List<LDrawPart>(colorValidatorPartUI.Manipulator._partList), colorValidatorPartUI.Manipulator.DstColor);
        }

        /// <summary>
        /// Marks the row as a group root before flipping the grouped flag.
        /// </summary>
        private void PartUIOnOnUngroup(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            colorValidatorPartUI.IsGroupRoot = true;
            _colorValidator.ToggleGroupedFlag(colorValidatorPartUI.Manipulator);
        }

        private void PartUIOnOnGroup(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            _colorValidator.ToggleGroupedFlag(colorValidatorPartUI.Manipulator);
        }

        /// <summary>
        /// Any row state change relayouts the whole panel, because row heights change.
        /// </summary>
        private void PartUIOnOnStateChanged(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            UpdateUI();
        }
        /// <summary>
        /// With nothing selected, the enabled-part set is cleared. Otherwise it is set to every
        /// part of every selected row. It does nothing when there is no current game world.
        /// </summary>
        private void UpdateGhostMode()
        {
            if (GameWorld.Current == null)
                return;

            if (_selectedCvPartUIs.Count == 0)
            {
                GameWorld.Current.ClearEnableParts();
                return;
            }

            var parts = new List<LDrawPart>();
            foreach(var cvpart in _selectedCvPartUIs)
                parts.AddRange(cvpart.Manipulator._partList);
            
            GameWorld.Current.SetToEnableParts(parts);
        }
        
        void DeselectPartIssue(ColorValidatorPartUIBehaviour partUI)
        {
            _selectedCvPartUIs.Remove(partUI);
            _isNeedUpdateGhostMode = true;
        }
        
        /// <summary>
        /// Iterates a snapshot and skips destroyed rows. Fold raises no deselect event, so the list
        /// is cleared here. The ghost flag is set only if something had been selected.
        /// </summary>
        public void DeselectAll()
        {
            foreach (var t in _selectedCvPartUIs.ToList())
            {
                if(t != null) t.Fold();
            }

            if (_selectedCvPartUIs.Count != 0)
            {
                _selectedCvPartUIs.Clear();
                _isNeedUpdateGhostMode = true;
            }
        }
        
        /// <summary>
        /// Runs when a row deselects itself through DoDeselect.
        /// </summary>
        private void PartUI_OnDeselected(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            DeselectPartIssue(colorValidatorPartUI);
            UpdateAnchors();
            UpdateUI();
        }
        
        /// <summary>
        /// Both ends are inclusive: 2 to 5 selects four rows, unfolding any that are not yet
        /// selected.
        /// </summary>
        private void SelectRange(int startIdx, int endIdx)
        {
            for (var i = startIdx; i <= endIdx; ++i)
            {
                if (_selectedCvPartUIs.Contains(_partUIList[i]))
                    continue;
                _partUIList[i].Unfold();
                _selectedCvPartUIs.Add(_partUIList[i]);
            }

            _isNeedUpdateGhostMode = true;
        }

        /// <summary>
        /// The viewport's own brick selection is cleared first. The Command keys add the row, Shift
        /// selects a range, and a plain click folds the old selection and keeps only this row.
        /// </summary>
        private void PartUI_OnSelected(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            if (SelectionManager.Instance.SelectingCount != 0)
                SelectionManager.Instance.clearSelection();

            var ctrlMod = false;
            var shiftMod = false;

            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                ctrlMod = true;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                shiftMod = true;

            if (ctrlMod)
            {
                if (!_selectedCvPartUIs.Contains(colorValidatorPartUI))
                    _selectedCvPartUIs.Add(colorValidatorPartUI);
            }
            else if (shiftMod)
            {
                // The range runs from the lowest-index selected row to the clicked row. With rows
                // 4 and 7 selected, clicking row 2 selects 2 to 4, and clicking row 9 selects 4 to
                // 9. With nothing selected, nearestUiIdx stays at Count and is replaced by the
                // click index, giving a range of one.
                var clickUiIdx = _partUIList.IndexOf(colorValidatorPartUI);
                var nearestUiIdx = _partUIList.Count;
                foreach (var issuPartUi in _selectedCvPartUIs)
                {
                    var idx = _partUIList.IndexOf(issuPartUi);
                    if (idx < nearestUiIdx)
                        nearestUiIdx = idx;
                }

                if (nearestUiIdx == _partUIList.Count)
                    nearestUiIdx = clickUiIdx;

                if (clickUiIdx < nearestUiIdx)
                    SelectRange(clickUiIdx, nearestUiIdx);
                else
                    SelectRange(nearestUiIdx, clickUiIdx);
            }
            else
            {
                foreach (var partUi in _selectedCvPartUIs)
                    partUi.Fold();
                _selectedCvPartUIs.Clear();
                _selectedCvPartUIs.Add(colorValidatorPartUI);
            }

            UpdateAnchors();
            UpdateUI();
            // Sent without DontRequireReceiver, unlike in UpdateUI.
            gameObject.BroadcastMessage("UpdateScrollSize");
            _isNeedUpdateGhostMode = true;
        }

        /// <summary>
        /// Rows are hidden, not destroyed, and every reference to them is dropped. Resetting
        /// _firstVisit lets ExpandAll apply again on the next TabOpened.
        /// </summary>
        public void Clear()
        {
            _firstVisit = true;
            foreach (var kvPair in _partUIDict)
                kvPair.Value.gameObject.SetActive(false);
            _selectedCvPartUIs.Clear();
            _partUIDict.Clear();
            _partUIList.Clear();
            UpdateNumUnavailableColorParts();
            UpdateUI();
        }
        
        private void UpdateUI()
        {
            UpdateNumUnavailableColorParts();
            scrollbarRoot.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver );
            gameObject.BroadcastMessage("UpdateScrollSize", SendMessageOptions.DontRequireReceiver);

            infoLabel.text = $"Unavailable colors ({_numUnavailableColorParts.ToString()})";
            contentRootUIFlow.Reposition();
            autoFixButton.isEnabled = _numUnavailableColorParts > 0;

            // The group-apply bar shows only when more than one row is selected.
            if (_selectedCvPartUIs.Count > 1)
            {
                UpdateMultiIssueColors();
                groupApplyUI.SetInfoText(_selectedCvPartUIs.Count);
                groupApplyUI.SetColors(_multiIssueColors);
                groupApplyUI.Open();
            }
            else
            {
                groupApplyUI.SetInfoText(0);
                groupApplyUI.Close();
            }

            _widget.UpdateAnchors();
        }
        
        /// <summary>
        /// Builds the intersection of the selected rows' available colors. Each ColorId is counted
        /// across rows and kept only if its count equals the selection size. Example: with three
        /// selected, a color listed by all three is kept and one listed by two is dropped. A
        /// selected row with no color list still counts toward selectCount, so such a row leaves
        /// the result empty.
        /// </summary>
        private void UpdateMultiIssueColors()
        {
            var colorIdToCount = new Dictionary<int, int>();
            
            foreach (var issue in _selectedCvPartUIs)
            {
                if (issue.Manipulator.Info?.AvailableColors == null)
                    continue;
                
                foreach (var availableColor in issue.Manipulator.Info.AvailableColors)
                {
                    if (colorIdToCount.ContainsKey(availableColor.ColorId))
                        colorIdToCount[availableColor.ColorId]++;
                    else
                        colorIdToCount.Add(availableColor.ColorId, 1);
                }
            }
            
            _multiIssueColors.Clear();
            var selectCount = _selectedCvPartUIs.Count;
            foreach (var pair in colorIdToCount)
            {
                if (pair.Value != selectCount)
                    continue;
                
                var studioColor = IColorLibrary.Instance.GetStudioColor(pair.Key);
                _multiIssueColors.Add(studioColor);
            }
        }
        
        private void Update()
        {
            // On new validator data, issued manipulators are marked invalid and get rows.
            // Previously shown manipulators that are no longer issued are marked valid, and their
            // rows are destroyed.
            if (_colorValidator.UpdateDataIfNecessary())
            {
                var toRemove = new HashSet<PartManipulator>(_partUIDict.Keys);

                foreach (var manip in _colorValidator.GetIssuedList())
                {
                    manip.IsInvalidColor = true;
                    UpdateUI(manip);
                    toRemove.Remove(manip);
                }

                foreach (var keyToRemove in toRemove)
                {
                    keyToRemove.IsInvalidColor = false;
                    UpdateUI(keyToRemove);
                }

                UpdateAnchors();
                UpdateUI();
                // The selection is reset and ghost mode is updated right away, so the pending flag
                // is cleared first to avoid a second update below.
                DeselectAll();
                _isNeedUpdateGhostMode = false;
                UpdateGhostMode();
            }

            // When the panel width changes, every row is re-fitted once.
            if (_lastWidth != _widget.width)
            {
                _lastWidth = _widget.width;
                foreach (var kvPair in _partUIDict)
                    kvPair.Value.Size();
            }

            if (_isNeedUpdateGhostMode)
            {
                _isNeedUpdateGhostMode = false;
                UpdateGhostMode();
            }
        }

        /// <summary>
        /// Builds parallel lists, one suggested color for each part. A manipulator with 3 parts
        /// suggesting color 15 adds three entries of 15.
        /// </summary>
        public void DoFixAll()
        {
            var parts = new List<LDrawPart>();
            var colors = new List<int>();
            
            foreach (var manip in _colorValidator.GetIssuedList())
            {
                parts.AddRange(manip._partList);
                for (var listIdx = 0; listIdx < manip._partList.Count; ++listIdx)
                    colors.Add(manip.SuggestedColor);
            }

            BelleMexWrapper.Instance.changeBricksColor(parts, colors, true);
        }

        /// <summary>
        /// Opens only Closed rows and adds them to the selection. Collapsed or already open rows
        /// are left as they are.
        /// </summary>
        void ExpandAll()
        {
            foreach(var kvp in _partUIDict)
            {
                var partUi = kvp.Value;
                if(partUi.State == UIState.Closed)
                {
                    partUi.Unfold();
                    partUi.Size();
                    _selectedCvPartUIs.Add(partUi);
                }
            }
        }

        /// <summary>
        /// Matching rows that were collapsed come back as Closed. Rows that do not match are
        /// collapsed. An empty search text restores all of them.
        /// </summary>
        void UpdateSearch()
        {
            foreach (var partUi in _partUIList)
            {
                if (partUi.Search(_searchText))
                {
                    if (partUi.State == UIState.Collapsed)
                        partUi.SetState(UIState.Closed);
                }
                else
                {
                    partUi.Collapse();
                }
            }
        }

        public void SearchTextChanged(UIInput input)
        {
            // Lowercased because Search lowercases only the row's own text.
            _searchText = input.label.text.ToLower();
            UpdateSearch();
        }

        /// <summary>
        /// Folds every row to Closed rather than collapsing it, then clears the selection and
        /// relayouts.
        /// </summary>
        public void CollapseAll()
        {
            foreach (var kvPair in _partUIDict)
            {
                var partUi = kvPair.Value;
                partUi.Fold();
            }

            _selectedCvPartUIs.Clear();
            UpdateUI();
        }
    }
}
