/*
 * Finds parts whose color is missing from the available-color list in their brick meta info, and
 * groups them for color-fix suggestions. Edit events and signals only mark parts dirty or request
 * a full rebuild. The work happens when a caller polls UpdateDataIfNecessary, which does one of
 * three things: rebuilds from the active model (or from the part being edited), waits for meta
 * info to finish loading, or re-evaluates just the dirty parts. Flagged parts map to
 * PartManipulator items, shared per model file name and source color unless the user ungrouped
 * that pair. GetIssuedList exposes the distinct items, cached until a change clears the cache.
 */
using IBrickMetaInfoService = Studio.Application.Services.Backend.IBrickMetaInfoService;
using System;
using System.Collections.Generic;
using System.Linq;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;
using Zenject;

namespace PriviNex.PartUtils
{
    public class ColorValidator
    {
        private readonly SignalBus _signalBus;

        private readonly IBrickMetaInfoService _metaInfoManager;

        /// <summary>
        /// Model whose parts are checked: the edited part's model while a part is being edited,
        /// otherwise the loaded file's active model; set by RebuildAll.
        /// </summary>
        private LDrawModel _activeModel;

        /// <summary>
        /// Distinct manipulators handed out by GetIssuedList; null means stale, and the list is
        /// rebuilt on the next request.
        /// </summary>
        private List<PartManipulator> _cachedIssueList;

        /// <summary>
        /// Parts reported as changed since the last update; UpdatePartsInDirty consumes it, but the
        /// set stays filled if meta info is still loading.
        /// </summary>
        private readonly HashSet<LDrawPart> _dirtyPartsSet = new HashSet<LDrawPart>();

        /// <summary>
        /// Model file name, then source color code, then the manipulator shared by all flagged
        /// parts of that pair.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, PartManipulator>> _issuedPartsGroupDic =
            new Dictionary<string, Dictionary<int, PartManipulator>>();

        /// <summary>
        /// Model file name, then source color code, then true for pairs the user split into
        /// single-part items; a missing entry or false means grouping applies (see HasGroup).
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, bool>> _issuedPartsUnGroupFlagDic =
            new Dictionary<string, Dictionary<int, bool>>();

        /// <summary>
        /// Each flagged part, mapped to the manipulator it belongs to; parts whose color is valid
        /// are absent.
        /// </summary>
        private readonly Dictionary<LDrawPart, PartManipulator> _partToIssueDic = new Dictionary<LDrawPart, PartManipulator>();

        /// <summary>
        /// Snapshot of every part under the active model, taken by RebuildAll and reused while meta
        /// info is still loading.
        /// </summary>
        private readonly List<LDrawPart> _allPartsList = new List<LDrawPart>();

        public bool IsReady { get; private set; }

        /// <summary>
        /// Set by Clear and by file-load or sub-model-edit events; the next poll then rebuilds
        /// everything.
        /// </summary>
        private bool IsNeedRebuildAll;

        /// <summary>
        /// Progress sink; it may be null, so reports go through a null-conditional call.
        /// </summary>
        private readonly IProgress<BasicProgressData> _updateProgress;

        private const string k_LoadingProgressMessage = "Loading Available Color Info...";

        private readonly IColorLibrary _colorLibrary;

        public ColorValidator
        (SignalBus signalBus,
            IBrickMetaInfoService metaInfoManager,
            IProgress<BasicProgressData> updateProgress,
            IColorLibrary colorLibrary)
        {
            // Init subscribes to events right away, so CleanUp must run to detach this instance
            // from the static part event and the singleton.
            _signalBus = signalBus;
            _metaInfoManager = metaInfoManager;
            _updateProgress = updateProgress;
            _colorLibrary = colorLibrary;
            Init();
        }

        public List<PartManipulator> GetIssuedList()
        {
            // Returns null while the validator is not ready and nothing is cached.
            if (_cachedIssueList == null)
            {
                if (IsReady == false)
                {
                    return _cachedIssueList;
                }

                // Many parts share one manipulator, so a HashSet ensures each appears once; list
                // order follows HashSet enumeration.
                var temp = new HashSet<PartManipulator>();
                foreach (var kvp in _partToIssueDic)
                {
                    temp.Add(kvp.Value);
                }

                _cachedIssueList = new List<PartManipulator>(temp);
            }

            return _cachedIssueList;
        }

        public bool HasGroup(LDrawPart part)
        {
            // True unless the pair's ungroup flag is set to true, so pairs that were never toggled
            // count as grouped.
            return !_issuedPartsUnGroupFlagDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var temp)
                   || !temp.TryGetValue(part.ColorCode, out var flag)
                   || flag == false;
        }

        private PartManipulator GetGroupItem(LDrawPart part)
        {
            // Returns the shared manipulator for the part's model file name and color, or null
            // when no group exists yet.
            if (_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var colortoItemDic))
            {
                if (colortoItemDic.TryGetValue(part.ColorCode, out var item))
                {
                    return item;
                }
            }

            return null;
        }

        public bool CheckGrouping(PartManipulator manipulator)
        {
            // True if some flagged part in the same model with the manipulator's source color
            // belongs to a different manipulator, meaning there is something to merge with.
            foreach (var kvp in _partToIssueDic)
            {
                if (kvp.Value != manipulator
                    && kvp.Key.Model == manipulator.FirstPart.Model
                    && kvp.Key.ColorCode == manipulator.SrcColor)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ToggleGroupedFlag(PartManipulator manipulator)
        {
            // Splits a grouped manipulator, or merges a single one with its peers, and returns
            // whether the pair ends up grouped. Example: three red parts of one model file share
            // one item. Toggling it removes the group entry, gives each part its own item, flags
            // red as ungrouped and returns false. Toggling one of those items again merges the
            // other two back and returns true.
            if (_issuedPartsGroupDic.TryGetValue(manipulator.FirstPart.Model.OriginalFilenameIfExist,
                out var partItemDic)
                && partItemDic.ContainsKey(manipulator.SrcColor))
            {
                // A single-part group has nothing to split, so it stays grouped unchanged.
                if (manipulator._partList.Count == 1)
                {
                    return true;
                }

                // Group membership changes below, so the cached list is invalidated.
                _cachedIssueList = null;
                partItemDic.Remove(manipulator.SrcColor);

                // Parts that map to this group manipulator, or to none, each get their own
                // manipulator; a part already mapped to another item joins that item.
                foreach (var part in manipulator._partList)
                {
                    if (_partToIssueDic.TryGetValue(part, out var item) && item != manipulator)
                    {
                        item.Add(part);
                    }
                    else
                    {
                        //new group for this part
                        _partToIssueDic[part] = new PartManipulator(part, manipulator.SuggestedColor);
                    }
                }

                if (!_issuedPartsUnGroupFlagDic.TryGetValue(manipulator.FirstPart.Model.OriginalFilenameIfExist,
                    out var colorToFlagDic))
                {
                    colorToFlagDic = new Dictionary<int, bool>();
                    _issuedPartsUnGroupFlagDic[manipulator.FirstPart.Model.OriginalFilenameIfExist] = colorToFlagDic;
                }

                // With this flag set, HasGroup returns false, so later additions of this color in
                // _AddPart also get standalone items.
                colorToFlagDic[manipulator.SrcColor] = true;
                return false;
            }

            // With no other item to join, nothing changes and the pair stays ungrouped.
            if (!CheckGrouping(manipulator))
            {
                return false;
            }

            _cachedIssueList = null;
            // partItemDic is still null when the file name had no group dictionary, because the
            // TryGetValue above left it at its default.
            if (partItemDic == null)
            {
                partItemDic = new Dictionary<int, PartManipulator>();
                _issuedPartsGroupDic.Add(manipulator.FirstPart.Model.OriginalFilenameIfExist, partItemDic);
            }

            partItemDic[manipulator.SrcColor] = manipulator;

            //merge exist item
            var values = new List<PartManipulator>(_partToIssueDic.Values);
            // Iterates a copy of the values because the loop reassigns entries of _partToIssueDic.
            foreach (var item in values)
            {
                if (manipulator.FirstPart.Model == item.FirstPart.Model &&
                    manipulator.SrcColor == item.SrcColor &&
                    manipulator != item)
                {
                    manipulator.Merge(item);
                    _partToIssueDic[item.FirstPart] = manipulator;
                }
            }

            // Dropping the flag makes HasGroup report the pair as grouped again.
            _issuedPartsUnGroupFlagDic[manipulator.FirstPart.Model.OriginalFilenameIfExist]
                .Remove(manipulator.SrcColor);
            return true;
        }

        private void RebuildAll()
        {
            // Clear resets all maps first; with no loaded file the method returns here, leaving
            // IsReady false.
            Clear();
            if (Script.Services.LoadedFileService.Instance.LoadedFile == null)
            {
                return;
            }
            

            // While a part is being edited, only that part's model is validated.
            if (SubModelEditingManager.Instance.IsEditingPart)
            {
                _activeModel = SubModelEditingManager.Instance.EditingPart.Model;
                
            }
            else
            {
                _activeModel = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
                
            }

            try
            {
                // Any failure while collecting parts is rethrown wrapped in a new exception.
                _allPartsList.AddRange(_activeModel.RecursiveSubLDrawPartsInUserLevelSubModelList);
            }
            catch (Exception e)
            {
                throw new Exception("ActiveModel is Null", e);
            }

            // If meta info is still loading, IsReady stays false and UpdateDataIfNecessary keeps
            // retrying through LoadAllMetaInfoAndEvaluateParts.
            LoadAllMetaInfoAndEvaluateParts();
        }

        private bool LoadAllMetaInfoAndEvaluateParts()
        {
            // Evaluates the cached part list only once every part's meta info has loaded, and
            // returns whether the validator is now ready.
            if (LoadMetaInfo(_allPartsList))
            {
                EvaluateParts(_allPartsList);
                IsReady = true;
            }

            return IsReady;
        }

        private bool LoadMetaInfo(List<LDrawPart> partsList)
        {
            // Returns false if any part with a BLItemNo lacks loaded meta info. Parts without part
            // info or a BLItemNo are skipped, so a list made up only of such parts counts as
            // ready. Example: 10 parts, 8 with a BLItemNo and 6 of those loaded, reports 8 and 6
            // and returns false.
            var isDataReady = true; // assume data is ready until proven otherwise
            var partsWithValidPartInfo = 0;
            var partsWithLoadedMetaInfo = 0;
            foreach (var part in partsList)
            {
                if (part.Model?.PartInfo?.BLItemNo == null)
                {
                    continue;
                }

                partsWithValidPartInfo++;

                if (!_metaInfoManager.IsBrickMetaInfoLoaded(part.Model.PartInfo.BLItemNo))
                {
                    isDataReady = false;
                }
                else
                {
                    partsWithLoadedMetaInfo++;
                }
            }

            _updateProgress?.Report(new BasicProgressData(partsWithValidPartInfo, partsWithLoadedMetaInfo, k_LoadingProgressMessage));
            return isDataReady;
        }

        private void EvaluateParts(List<LDrawPart> partsList)
        {
            // For each part, in order: reuse its existing manipulator, else join the group for its
            // file and color, else evaluate it. A flagged part gets a new manipulator registered
            // as that pair's group; unflagged parts stay out of all maps.
            foreach (var part in partsList)
            {
                try
                {
                    if (_partToIssueDic.TryGetValue(part, out var item))
                    {
                        item.Add(part);
                        continue;
                    }
                    else
                    {
                        item = GetGroupItem(part);
                        if (item != null)
                        {
                            item.Add(part);
                            _partToIssueDic.Add(part, item);
                        }
                        else
                        {
                            if (Evaluate(part, out var colorCode))
                            {
                                var manipulator = new PartManipulator(part, colorCode);
                                _partToIssueDic.Add(part, manipulator);
                                if (!_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var colorToItemDic))
                                {
                                    colorToItemDic = new Dictionary<int, PartManipulator>();
                                    _issuedPartsGroupDic.Add(part.Model.OriginalFilenameIfExist, colorToItemDic);
                                }

                                // GetGroupItem returned null above, so this file and color pair
                                // has no entry yet and Add does not hit a duplicate key.
                                colorToItemDic.Add(part.ColorCode, manipulator);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure for a part is rethrown with the part's model and name in the
                    // message.
                    throw new Exception(
                        $"Part.Model is Null: {part.Model}, {part.PartName}",
                        e);
                }
            }
        }

        private void _AddPart(LDrawPart part, int suggestedColor, PartManipulator item = null)
        {
            // Uses the supplied manipulator if there is one. Otherwise the part joins the shared
            // group for its file and color when grouping applies, creating that group with
            // suggestedColor if it is absent; failing both, it gets a new standalone manipulator.
            if (item == null)
            {
                if (HasGroup(part))
                {
                    if (!_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist,
                        out var colorToItemDic))
                    {
                        colorToItemDic = new Dictionary<int, PartManipulator>();
                        _issuedPartsGroupDic.Add(part.Model.OriginalFilenameIfExist, colorToItemDic);
                    }

                    if (!colorToItemDic.TryGetValue(part.ColorCode, out item))
                    {
                        item = new PartManipulator(part, suggestedColor);
                        colorToItemDic.Add(part.ColorCode, item);
                    }
                    else
                    {
                        item.Add(part);
                    }
                }
                else
                {
                    item = new PartManipulator(part, suggestedColor);
                }
            }
            else
            {
                item.Add(part);
            }

            _partToIssueDic[part] = item;
        }

        private void _RemovePart(LDrawPart part)
        {
            // Parts with no mapping are ignored.
            if (_partToIssueDic.TryGetValue(part, out var item))
            {
                item.Remove(part);
                _partToIssueDic.Remove(part);

                // If the group manipulator for the part's file and color is left empty, its entry
                // is dropped so a later add starts a fresh group.
                if (_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var colorToItemDic) &&
                    colorToItemDic.TryGetValue(part.ColorCode, out var temp) &&
                    temp.Count <= 0)
                {
                    colorToItemDic.Remove(part.ColorCode);
                }
            }
        }

        private void UpdatePartInDirty(LDrawPart part)
        {
            // Re-adds the part only if it is still flagged, passing along any mapping still
            // present so the part rejoins that manipulator.
            if (Evaluate(part, out var suggestedColorCode))
            {
                _partToIssueDic.TryGetValue(part, out var item);
                _AddPart(part, suggestedColorCode, item);
            }
        }

        private void UpdatePartsInDirty()
        {
            // Copies and clears the set so it can be refilled with the expanded parts.
            var tempQueue = new Queue<LDrawPart>(_dirtyPartsSet);
            _dirtyPartsSet.Clear();
            while (tempQueue.Count != 0)
            {
                var part = tempQueue.Dequeue();
                // A part inside a sub-model other than the active model is replaced by every part
                // that references that sub-model. This repeats until the queue holds parts of the
                // active model. Example: a brick changed in sub-model B, placed twice in the
                // active model, queues those two B instances.
                if (part.ParentStep != null && part.ParentStep.ParentModel != _activeModel)
                {
                    foreach (var p in part.ParentStep.ParentModel.SubscribedPartsSetForSubModel)
                    {
                        tempQueue.Enqueue(p);
                    }
                }
                else if (part.Model?.IsUserLevelSubModel == true)
                {
                    foreach (var p in part.Model.SubscribedPartsSetForSubModel)
                    {
                        _dirtyPartsSet.Add(p);
                    }
                }
                else
                {
                    _dirtyPartsSet.Add(part);
                }
            }

            // All meta info must be loaded before anything is changed, so the update is
            // all-or-nothing.
            var canUpdate = true;
            //Check Data 
            foreach (var part in _dirtyPartsSet)
            {
                if (part.Model?.IsUserLevelSubModel == true)
                {
                    var partList = part.Model.RecursiveSubLDrawPartsInUserLevelSubModelList;
                    if (!LoadMetaInfo(partList))
                    {
                        canUpdate = false;
                    }
                }
                else if (part.Model?.PartInfo != null && !_metaInfoManager.IsBrickMetaInfoLoaded(part.Model.PartInfo.BLItemNo))
                {
                    canUpdate = false;
                }
            }

            if (canUpdate == false)
            {
                // Returning here leaves _dirtyPartsSet filled, so the next poll retries once meta
                // info has loaded.
                return;
            }

            // All old mappings are removed before any re-evaluation, so a part re-added in this
            // pass cannot be removed again by a later entry.
            foreach (var part in _dirtyPartsSet)
            {
                if (part.Model?.IsUserLevelSubModel == true)
                {
                    var partList = part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet;
                    foreach (var p in partList)
                    {
                        _RemovePart(p);
                    }
                }
                else
                {
                    _RemovePart(part);
                }
            }

            foreach (var part in _dirtyPartsSet)
            {
                // Removed parts, and parts no longer placed directly in the active model, only
                // lose their mappings.
                if (part.ParentStep?.ParentModel == _activeModel && part.IsRemoved == false)
                {
                    if (part.Model?.IsUserLevelSubModel == true)
                    {
                        var partList = part.Model.RecursiveSubLDrawPartsInUserLevelSubModelList;
                        foreach (var p in partList)
                        {
                            UpdatePartInDirty(p);
                        }
                    }
                    else
                    {
                        UpdatePartInDirty(part);
                    }
                }
            }

            _dirtyPartsSet.Clear();
        }

        public bool UpdateDataIfNecessary()
        {
            // Polling entry point; true means the issue data may have changed and the list should
            // be re-read. The cases are checked in order: pending full rebuild, pending meta info
            // load, dirty parts, then a stale cache. Example: after a color-change signal the
            // dirty set is non-empty, so the dirty parts are processed, the cache is cleared and
            // true is returned.
            if (IsNeedRebuildAll)
            {
                _cachedIssueList = null;
                RebuildAll();
                // The flag is reset after RebuildAll because RebuildAll's Clear sets it to true.
                IsNeedRebuildAll = false;
                return IsReady;
            }

            if (IsReady == false)
            {
                return LoadAllMetaInfoAndEvaluateParts();
            }

            if (_dirtyPartsSet.Count != 0)
            {
                _cachedIssueList = null;
                UpdatePartsInDirty();
                return true;
            }

            if (IsReady && _cachedIssueList == null)
            {
                return true;
            }

            return false;
        }

        private void LogIssuedPartList()
        {
            Debug.Log($"_partToIssueDic: {_partToIssueDic.Count}");
            foreach (var kvp in _partToIssueDic)
            {
                Debug.Log($"{kvp.Key.PartName}_{kvp.Key.GetHashCode()}: {kvp.Value.Count}");
            }
        }

        #region Event 

        private void HandleNeedRebuildAll()
        {
            // Only sets the flag; the rebuild happens on the next UpdateDataIfNecessary poll.
            IsNeedRebuildAll = true;
        }

        private void HandlePrimitivesChangedSignal<T>(ItemsChangedBaseSignal<T> signal)
            where T : LDrawPrimitive
        {
            // Added, removed, color-changed and model-changed signals are all handled alike, by
            // marking each part dirty.
            foreach (var item in signal.Items)
            {
                HandleUpdatedPart(item);
            }
        }

        private void HandleUpdatedPart(LDrawPrimitive primitive)
        {
            // The settings are called frequently. Do not log!
            var part = primitive as LDrawPart;
            // Primitives that are not parts are ignored.
            if (part is null)
            {
                return;
            }

            _dirtyPartsSet.Add(part);
        }

        public void Init()
        {
            InitEventHandler();
        }

        private void InitEventHandler()
        {
            // Each subscription here has a matching removal in CleanUp; otherwise the static event
            // and the singleton would keep this instance reachable.
            LDrawPart.onModelModified_s += HandleUpdatedPart;
            SubModelEditingManager.Instance.EditingSubModelChanged += HandleNeedRebuildAll;

            _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.Subscribe<PartsModelChangedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.Subscribe<FileFullyLoadedSignal>(HandleNeedRebuildAll);
        }

        public void CleanUp()
        {
            Clear();
            LDrawPart.onModelModified_s -= HandleUpdatedPart;
            SubModelEditingManager.Instance.EditingSubModelChanged -= HandleNeedRebuildAll;

            _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.TryUnsubscribe<PartsModelChangedSignal>(HandlePrimitivesChangedSignal);
            _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleNeedRebuildAll);
        }

        public void Clear()
        {
            IsReady = false;
            // Setting this flag makes any poll after Clear start a full rebuild.
            IsNeedRebuildAll = true;

            _dirtyPartsSet.Clear();
            _partToIssueDic.Clear();
            _issuedPartsGroupDic.Clear();
            _issuedPartsUnGroupFlagDic.Clear();
            _allPartsList.Clear();
        }

        public void ApplySuggested(PartManipulator partManipulator)
        {
            BelleMexWrapper.Instance.changeBrickColor(partManipulator.FirstPart, partManipulator.SuggestedColor);
        }

        public void ApplySuggested(List<PartManipulator> partManipulators)
        {
            foreach (var item in partManipulators)
            {
                BelleMexWrapper.Instance.changeBrickColor(item.FirstPart, item.SuggestedColor);
            }
        }

        #endregion


        #region Validate Rules

        /*
         * Validation Rules
         * 1) Check id in available list, skip
         * 2) Suggest from the same color category when possible
         *
         * @Returns "color" - suggested color if there's an issue 
         * @Returns true if there's an issue, false otherwise
         */
        public bool Evaluate(LDrawPart part, out int suggestedColorCode)
        {
            // The default suggestion is the part's own color, which is returned unchanged on every
            // no-issue path and when no colors are listed.
            suggestedColorCode = part.ColorCode;
            // A part without part info or meta info counts as having no issue.
            if (part.Model == null || part.Model.PartInfo == null)
            {
                return false;
            }

            var metaInfo = _metaInfoManager.GetMetaInfo(part.Model.PartInfo.BLItemNo);
            if (metaInfo == null)
            {
                return false;
            }

            var availableColors = metaInfo.AvailableColors;
            // A null color list is treated as an issue with no alternative color.
            if (availableColors == null)
            {
                Debug.Log("--ALERT: no valid colors for model [" + part.PartName + "]");
                return true;
            }

            StudioColor partStudioColor = _colorLibrary.GetStudioColorForLDrawCode(part.ColorCode);

            List<int> availableColorCodes = new List<int>();
            List<int> availableColorCodesWithSameCategory = new List<int>();

            foreach (var availableColor in availableColors)
            {
                if (availableColor.ColorId == 0)
                {
                    continue;
                }

                // Each available id is converted to an LDraw code so it can be compared with
                // part.ColorCode.
                var LDrawColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(availableColor.ColorId);
                StudioColor availableStudioColor = _colorLibrary.GetStudioColorForLDrawCode(LDrawColorCode);
                availableColorCodes.Add(LDrawColorCode);

                // only suggest from the same color category
                if (availableStudioColor.CategoryName == partStudioColor.CategoryName)
                {
                    availableColorCodesWithSameCategory.Add(LDrawColorCode);
                }
            }

            // An empty array is also an issue; the check comes after the loop, which does nothing
            // for an empty array.
            if (availableColors.Length == 0)
            {
                Debug.Log("--ALERT: no valid colors for model [" + part.PartName + "]");
                return true;
            }

            if (availableColorCodes.Contains(part.ColorCode))
            {
                return false;
            }

            // Example: a part whose color is missing from the list, with two available colors in
            // its category, gets the closer of those two by the library's CIE comparison. With no
            // colors in its category, it gets the closest among all available colors.
            Color color = _colorLibrary.GetColorForLDrawCode(part.ColorCode);
            var hasSameCategory = availableColorCodesWithSameCategory.Count > 0;
            suggestedColorCode = _colorLibrary.GetSimilarColorCodeForColor_CIE(
                color, 
                false, 
                hasSameCategory
                    ? availableColorCodesWithSameCategory
                    : availableColorCodes,
                1000f);

            return true;
        }

        #endregion
    }
}
