/*
 * Builds and caches the flat, ordered list of instruction steps for a loaded LDraw file, and links
 * each step to the page data that shows it. Serializing walks the main model's steps, placing
 * before each step the steps of every user-level submodel it uses, keyed by the step and the chain
 * of parts leading to it. Rebuild runs on each fully-loaded-file signal: it clears the caches,
 * serializes or adopts a list, then binds each step slot on the pages to an entry of that list.
 * GetStepItemData and camera propagation read those caches afterwards, and GetStepItemData adds to
 * them when no entry exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.InstructionMaker.PageDesign;
using Script.LDrawFiles;
using Script.Services;
using Studio.Application.Signals.FileState;
using Zenject;

namespace InstructionMaker
{
    public interface IStepItemDataService
    {
        /// <summary>
        /// Set by the StepItemDataService constructor, so it holds the most recently constructed
        /// service; it stays null until one is built.
        /// </summary>
        public static IStepItemDataService Instance { get; protected set; } = null;
        
        List<Ins_SerializedLDrawStep> SerializedStepList { get; }

        void RebuildOnModelOpen();
        void RebuildOnModelOpen(LDrawFile targetFile);
        void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> serializedSteps = null);
        [return: MaybeNull]
        Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serializedStep, Ins_InsData insData = null);
        List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model, List<LDrawPart> accessPath = null, LDrawPart parentPart = null);
        void PropagateUpdateCameraControlInfo(Ins_SerializedLDrawStep serializedStep);
    }

    public class StepItemDataService : IStepItemDataService, IInitializable, IDisposable
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly SignalBus _signalBus;

        public List<Ins_SerializedLDrawStep> SerializedStepList { get; private set; }
        /// <summary>
        /// One LDrawStep can map to several serialized steps when a submodel is placed under
        /// different parent parts, each with its own access path.
        /// </summary>
        private readonly Dictionary<LDrawStep, List<Ins_SerializedLDrawStep>> _ldrawStepToSerializedStepListDic;
        /// <summary>
        /// Filled by Rebuild from the page slots and lazily by GetStepItemData, holding several
        /// items per step for the same reason.
        /// </summary>
        private readonly Dictionary<LDrawStep, List<Ins_StepItemData>> _ldrawStepToStepItemDataListDic;

        public StepItemDataService(ILoadedFileService loadedFileService, SignalBus signalBus)
        {
            _ldrawStepToStepItemDataListDic = new Dictionary<LDrawStep, List<Ins_StepItemData>>();
            _ldrawStepToSerializedStepListDic = new Dictionary<LDrawStep, List<Ins_SerializedLDrawStep>>();
            SerializedStepList = new List<Ins_SerializedLDrawStep>();

            _loadedFileService = loadedFileService;
            _signalBus = signalBus;
            
            IStepItemDataService.Instance = this;
        }

        public void Initialize()
        {
            // Rebuilds from the currently loaded file whenever a file finishes loading; Dispose
            // removes this same subscription.
            _signalBus.Subscribe<FileFullyLoadedSignal>(RebuildOnModelOpen);
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<FileFullyLoadedSignal>(RebuildOnModelOpen);
        }

        private void Clear()
        {
            _ldrawStepToSerializedStepListDic.Clear();
            _ldrawStepToStepItemDataListDic.Clear();
            SerializedStepList.Clear();
        }

        public void RebuildOnModelOpen()
        {
            RebuildOnModelOpen(_loadedFileService.LoadedFile);
        }

        public void RebuildOnModelOpen(LDrawFile targetFile)
        {
            Rebuild(targetFile);
        }

        public void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> serializedSteps = null)
        {
            // Clearing comes first, so a null file leaves the service empty rather than holding
            // the previous file's steps.
            Clear();

            if (ldrawFile == null)
                return;
            
            // A given list is adopted by reference, not copied, so the next Clear empties the
            // caller's list too. Without one, the main model, SubModels[0], is serialized.
            SerializedStepList = serializedSteps != null ? serializedSteps : SerializeSteps2(ldrawFile, ldrawFile.SubModels[0]);

            // Indexes the list by LDrawStep so that GetSerializedStep can reuse these objects on
            // the next serialization.
            foreach (var serializedStep in SerializedStepList)
            {
                List<Ins_SerializedLDrawStep> ldrawStepToSerializedStepList;
                if (_ldrawStepToSerializedStepListDic.TryGetValue(serializedStep.LDrawStep, out ldrawStepToSerializedStepList) == false)
                {
                    ldrawStepToSerializedStepList = new List<Ins_SerializedLDrawStep>();
                    _ldrawStepToSerializedStepListDic.Add(serializedStep.LDrawStep, ldrawStepToSerializedStepList);
                }

                ldrawStepToSerializedStepList.Add(serializedStep);
            }

            Ins_InsData insData;
            if (ldrawFile.TryGetInsData(out insData))
            {
                // Old callout data is converted against the new list before any slot is bound.
                insData.CallOutCollectionData.TryMigrateV1CalloutDataIfNeeded(SerializedStepList);
                
                var serializedStepIndex = 0;
                var visibleStepIndex = 0;
                // Pages and slots are walked in order, and visibleStepIndex counts only step
                // slots, so the first step slot gets number 0.
                foreach (var pageData in insData.PageDataList)
                {
                    foreach (var slotData in pageData.SlotDataList)
                    {
                        // Step Logo Image 일 경우 넘기기
                        if (false == slotData.IsForStep)
                            continue;
                        
                        var stepItemData = slotData.StepItemData;

                        // Callout steps are listed before the slot's own step, and all of them
                        // receive the same StepNumber.
                        var stepItemDataList = new List<Ins_StepItemData>();
                        if (stepItemData.HasCalloutSteps())
                        {
                            foreach (var calloutItemData in stepItemData.GetCallouts())
                            {
                                stepItemDataList.AddRange(calloutItemData.GetCalloutSteps());
                            }
                        }
                        stepItemDataList.Add(stepItemData);

                        foreach (var data in stepItemDataList)
                        {
                            if (data.SerializedStep == null)
                            {
                                // An unbound item with a negative stored index takes the next
                                // entry in order: the first such item gets entry 0 and the next
                                // gets entry 1. The counter advances only in this case, while an
                                // out-of-range stored index leaves the item unbound.
                                if (data.SerializedStepIndex < 0)
                                {
                                    if (serializedStepIndex < SerializedStepList.Count)
                                        data.SerializedStep = SerializedStepList[serializedStepIndex++];
                                }
                                else if (data.SerializedStepIndex < SerializedStepList.Count)
                                {
                                    data.SerializedStep = SerializedStepList[data.SerializedStepIndex];
                                }
                            }
                            else
                            {
                                // An item that was already bound is rebound to the entry at its
                                // stored index in the new list, or cleared if the list is now
                                // shorter.
                                if (SerializedStepList.Count > data.SerializedStepIndex)
                                    data.SerializedStep = SerializedStepList[data.SerializedStepIndex];
                                else
                                    data.SerializedStep = null;
                            }

                            // Unbound items are skipped and get no step number or parent data.
                            if (data.SerializedStep == null)
                                continue;

                            List<Ins_StepItemData> ldrawStepToStepItemDataList;
                            if (_ldrawStepToStepItemDataListDic.TryGetValue(data.SerializedStep.LDrawStep, out ldrawStepToStepItemDataList) == false)
                            {
                                ldrawStepToStepItemDataList = new List<Ins_StepItemData>();
                                _ldrawStepToStepItemDataListDic.Add(data.SerializedStep.LDrawStep, ldrawStepToStepItemDataList);
                            }

                            ldrawStepToStepItemDataList.Add(data);
                            data.StepNumber = visibleStepIndex;
                            data.ParentInsData = insData;
                            // Refreshes the item's cached data from the parts of its LDraw step.
                            data.UpdateCachedBufferExchangeData(data.SerializedStep.LDrawStep.SubParts);
                        }

                        // Incremented once per step slot, after its callouts and its own step are
                        // handled.
                        visibleStepIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the item data for a serialized step, matching first by LDrawStep and then by
        /// access path, and creates and registers a new item when none matches. It returns null
        /// only when no InsData is given or found on the loaded file.
        /// </summary>
        public Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serializedStep, Ins_InsData targetInsData = null)
        {
            if (targetInsData == null)
            {
                targetInsData = _loadedFileService.LoadedFile.GetInsData();
            }
            var ldrawStep = serializedStep.LDrawStep;

            // A step counts as being in a callout when its access path ends in a part whose UID
            // has item data in the callout collection. A null path or a missing collection gives
            // false.
            var isStepInCallOut = serializedStep.AccessPath != null && targetInsData != null && targetInsData.CallOutCollectionData?.TryGetItemDataForPart(
                    serializedStep.AccessPath.Last()
                        .UID,
                    out var _) == true;
            
            if (targetInsData != null)
            {
                // For the first item of this LDrawStep, the list is created and the new item is
                // built with the InsData constructor.
                if (!_ldrawStepToStepItemDataListDic.TryGetValue(ldrawStep, out var ldrawStepToStepItemDataList))
                {
                    ldrawStepToStepItemDataList = new List<Ins_StepItemData>();
                    _ldrawStepToStepItemDataListDic.Add(ldrawStep, ldrawStepToStepItemDataList);

                    var newStepItemData = new Ins_StepItemData(targetInsData)
                    {
                        SerializedStep = serializedStep,
                        IsStepInCallOut = isStepInCallOut,
                    };
                    ldrawStepToStepItemDataList.Add(newStepItemData);
                    return newStepItemData;
                }

                foreach (var stepItemData in ldrawStepToStepItemDataList)
                {
                    var itemDataSerializedStep = stepItemData.SerializedStep;
                    // A match also refreshes its callout flag, because the callout collection may
                    // have changed since the item was made.
                    if (itemDataSerializedStep.IsAccessPathSame(serializedStep))
                    {
                        stepItemData.IsStepInCallOut = isStepInCallOut;
                        return stepItemData;
                    }
                }

                // Another access path to an LDrawStep that already has items gets its own item,
                // appended to the same list.
                var newStepItemData2 = new Ins_StepItemData()
                {
                    ParentInsData = targetInsData,
                    SerializedStep = serializedStep,
                    IsStepInCallOut = isStepInCallOut
                };
                ldrawStepToStepItemDataList.Add(newStepItemData2);
                return ldrawStepToStepItemDataList[^1];
            }

            return null;
        }
        

        /// <summary>
        /// Returns the serialized step from the last Rebuild that has this step and access path, so
        /// re-serializing keeps the same objects. Returns null for a null step or when nothing
        /// matches.
        /// </summary>
        private Ins_SerializedLDrawStep GetSerializedStep(LDrawStep step, List<LDrawPart> accessPath)
        {
            if (step == null)
                return null;

            if (_ldrawStepToSerializedStepListDic.TryGetValue(step, out var ldrawStepToSerializedStepList) == false)
                return null;

            foreach (var serializedStep in ldrawStepToSerializedStepList)
            {
                if (serializedStep.IsAccessPathSame(accessPath))
                    return serializedStep;
            }

            return null;
        }

        /// <summary>
        /// Flattens a model's steps depth-first: for each step, the steps of each distinct
        /// user-level submodel used in it come first, then the step itself. Returns null for a null
        /// model.
        /// </summary>
        public List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model, List<LDrawPart> accessPath = null, LDrawPart parentPart = null)
        {
            if (model == null)
                return null;

            var result = new List<Ins_SerializedLDrawStep>();

            // For any model other than the main one, the parent part is appended to a new copy of
            // the path, leaving the caller's path and sibling calls unchanged. The main model's
            // path passes through as given.
            if (ldrawFile != null && model != ldrawFile.SubModels[0]) // 원본모델 반복 방지
            {
                var accessPathList = new List<LDrawPart>();
                if (accessPath != null)
                    accessPathList.AddRange(accessPath);

                accessPathList.Add(parentPart);
                accessPath = accessPathList;
            }

            var subModelInsDataDictionary = new Dictionary<LDrawModel, Ins_SerializedLDrawStep>();

            foreach (var step in model.Steps)
            {
                // Cleared for every step, so repeated submodel parts are counted per step.
                subModelInsDataDictionary.Clear();

                // 스텝에 있는 서브모델 파트 찾아서 리스트에 저장
                foreach (var primitive in step.SubPrimitives)
                {
                    var part = primitive as LDrawPart;
                    if (part == null)
                        continue;

                    if (part.Model != null && part.Model.IsUserLevelSubModel)
                    {
                        // The first part of a submodel in this step serializes the submodel and
                        // appends its steps. The first returned step that belongs directly to that
                        // submodel, not to a nested one, is marked as its preview with multiplier
                        // 1.
                        if (!subModelInsDataDictionary.TryGetValue(part.Model, out var prevSubModelInsData))
                        {
                            var subModelInsDataList = this.SerializeSteps2(ldrawFile, part.Model, accessPath, part);
                            result.AddRange(subModelInsDataList);

                            if (subModelInsDataList.Count > 0)
                            {
                                for (var i = 0; i < subModelInsDataList.Count; i++)
                                {
                                    if (subModelInsDataList[i].LDrawStep.ParentModel == part.Model)
                                    {
                                        subModelInsDataList[i].IsForSubModelPreview = true;
                                        subModelInsDataList[i].SubModelPreviewMultiplier = 1;
                                        subModelInsDataDictionary.Add(part.Model, subModelInsDataList[i]);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A submodel with no steps is recorded as null, so later parts of
                                // it in this step are neither serialized again nor counted.
                                subModelInsDataDictionary.Add(part.Model, null);
                            }
                        }
                        else if (prevSubModelInsData != null)
                        {
                            // Each further part of the same submodel in this step adds one, so
                            // three parts of one submodel give multiplier 3 and a single copy of
                            // its steps.
                            prevSubModelInsData.SubModelPreviewMultiplier++;
                        }
                    }
                }

                // Reuses the object from the last Rebuild when the step and path match; otherwise
                // a new one is created.
                var serializedStep = this.GetSerializedStep(step, accessPath);
                if (serializedStep == null)
                {
                    serializedStep = new Ins_SerializedLDrawStep(step, accessPath, false);
                }
                result.Add(serializedStep);
            }

            // 인덱스 부여
            for (var i = 0; i < result.Count; i++)
            {
                // Renumbers positions 0..n-1. Nested calls number their own lists, but the
                // outermost call overwrites those numbers, so on the top-level list Index equals
                // position.
                result[i].Index = i;
            }

            return result;
        }
        
        // 스텝 - 카메라를 선택하면 하위 스텝에 카메라 정보로 갱신
        public void PropagateUpdateCameraControlInfo(Ins_SerializedLDrawStep serializedStep)
        {
            // Starts right after the chosen step and relies on Index matching the position in
            // SerializedStepList. Each following step that still uses the default camera has its
            // default cleared and is notified, and the walk stops at the first step with its own
            // camera.
            for (var i = serializedStep.Index + 1; i < SerializedStepList.Count; i++)
            {
                var stepItemData = GetStepItemData(SerializedStepList[i]);
                if (stepItemData.IsUseDefaultCameraControlInfo() == false)
                    break;
                stepItemData.DefaultCameraControlInfo = null;
                stepItemData.NotifyStepDataChanged();
            }
        }
    }
}
