/*
 * Runs an editing session for one flexible part, such as a chain, hose, string or soft axle, at a
 * time. Activation copies the part's model into a new submodel, reuses or adds the manipulator
 * component matched to the part's flexible type, awaits its initialization, and then switches the
 * tool mode. Leaving that tool mode, changing the active model or loading a file all call
 * DeactivateFlexibleBrick, which clears drag and selection, removes constraints added here,
 * disables the manipulator and restores the physics time step. While a session is active, callers
 * pick, drag, force, lock and constrain the manipulator's masses, and lock changes are recorded
 * through the undo handler.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.FlexibleElement;
using Script.FlexiblePartManipulator;
using Script.Services;
using Script.UndoRedo;
using Services.LDraw;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Studio.BFF;
using Studio.Connectivity;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.PreferencesFramework;
using UnityEngine;
using Zenject;

/// <summary>
/// Resolved through Zenject. The constructor publishes the object through the static Instance
/// property, Initialize subscribes the deactivation triggers, and Dispose clears Instance along
/// with the model-change and file-loading subscriptions.
/// </summary>
public class FlexibleBrickManager : IFlexibleBrickManager, IInitializable, IDisposable
{
    private static FlexibleBrickManager _instance;

    #region Dependencies

    private readonly DiContainer _container;
    private readonly ILoadedFileService _loadedFileService;
    private readonly SignalBus _signalBus;
    private readonly Preferences _preferences;

    #endregion

    public IFlexiblePartManipulator ActiveFlexiblePartManipulator { get; private set; }
    public event Action Activated;
    public event Action Deactivated;
    public event Action Deactivating;

    /// <summary>
    /// Backing field for DraggingMass. Assigning through the property, not this field, is what
    /// releases the previous mass's target force.
    /// </summary>
    private Mass m_DraggingMass;
    private Mass _selectedMass;
    private readonly SelectionManager _selectionManager;
    private readonly IFlexibleBrickUndoHandler _flexibleBrickUndoHandler;

    public IFlexibleBrickUndoHandler FlexibleBrickUndoHandler => _flexibleBrickUndoHandler;

    /// <summary>
    /// Holds the constraints added by EnablePlaneConstraint and EnableAxisConstraint. Deactivation
    /// removes each one from the manipulator, and the Disable methods remove matching entries from
    /// both the manipulator and this list.
    /// </summary>
    private readonly List<IConstraint> _dynamicallyAddedConstraintsList = new List<IConstraint>();
    private readonly IBrickConnectivityService _brickConnectivityService;
    private readonly ILDrawCopier _ldrawCopier;
    private readonly ILDrawModelFlattener _modelFlattener;

    public FlexibleBrickManager(
        Preferences preferences,
        ILoadedFileService loadedFileService,
        SignalBus signalBus,
        DiContainer container,
        SelectionManager selectionManager,
        UndoRedo.IActionTrackingService actionTrackingService,
        IBrickConnectivityService brickConnectivityService,
        ILDrawCopier ldrawCopier,
        ILDrawModelFlattener modelFlattener)
    {
        _preferences = preferences;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _container = container;
        _selectionManager = selectionManager;
        // The undo handler is built here rather than injected, and it receives this manager
        // together with the action tracking service.
        _flexibleBrickUndoHandler = new FlexibleBrickUndoHandler(this, actionTrackingService);
        _brickConnectivityService = brickConnectivityService;
        _ldrawCopier = ldrawCopier;
        _modelFlattener = modelFlattener;

        // Each construction overwrites Instance, so static callers reach the most recently built
        // manager.
        Instance = this;
    }

    public void Initialize()
    {
        // DeactivateFlexibleBrick sets the mode to Select after it has cleared
        // ActiveFlexibleBrick. The re-entrant call that this handler makes at that point therefore
        // returns at the null check.
        _preferences.BelleMexConfig.onChangedToolMode += changedToolMode =>
        {
            if (changedToolMode != ToolModeT.FlexibleElementTool)
                DeactivateFlexibleBrick();
        };

        _loadedFileService.PrepareActiveModelChanged += DeactivateFlexibleBrick;

        _signalBus.Subscribe<PrepareFileLoadingSignal>(DeactivateFlexibleBrick);
    }

    public void Dispose()
    {
        _loadedFileService.PrepareActiveModelChanged -= DeactivateFlexibleBrick;
        _signalBus.Unsubscribe<PrepareFileLoadingSignal>(DeactivateFlexibleBrick);

        Instance = null;
    }

    /// <summary>
    /// Maps each flexible part type to the manipulator component type placed on the brick's game
    /// object. Several types share one manipulator; for example, Chain and ChainSpecial both map to
    /// ChainManipulator.
    /// </summary>
    private static readonly Dictionary<FlexiblePartType, Type> _manipulatorTypeToComponentDic = new Dictionary<FlexiblePartType, Type>
    {
        {FlexiblePartType.Chain, typeof(ChainManipulator)},
        {FlexiblePartType.ChainSpecial, typeof(ChainManipulator)},
        {FlexiblePartType.Chain_6981, typeof(Chain_6981_Manipulator)},
        {FlexiblePartType.Hose_93595, typeof(HoseManipulator)},
        {FlexiblePartType.Hose3mm, typeof(Hose3mmManipulator)},
        {FlexiblePartType.HoseWithTab, typeof(HoseWithTabManipulator)},
        {FlexiblePartType.Hose_751, typeof(Hose_751_Manipulator)},
        {FlexiblePartType.Hose_2630, typeof(Hose_2630_Manipulator)},
        {FlexiblePartType.Hose2mmWithDoubleTab, typeof(Hose2mmWithTabManipulator)},
        {FlexiblePartType.Hose8mmRibbed, typeof(Hose8mmRibbedManipulator)},
        {FlexiblePartType.Hose8mmRibbed57539, typeof(Hose8mmRibbed57539Manipulator)},
        {FlexiblePartType.Hose4mm, typeof(Hose4mmManipulator)},
        {FlexiblePartType.StringWithEnds, typeof(StringManipulator)},
        {FlexiblePartType.SoftAxle, typeof(SoftAxleManipulator)},
        {FlexiblePartType.Hose_x64, typeof(Hose_x64_Manipulator)},
    };

    /// <summary>
    /// The currently active brick.
    /// </summary>
    public LDrawPart ActiveFlexibleBrick { get; set; }
    /// <summary>
    /// These are copied from the manipulator once it has initialized, so IsEndNode can compare
    /// parts without going through the manipulator.
    /// </summary>
    public LDrawPart HeadBrick { get; set; }
    public LDrawPart TailBrick { get; set; }

    // 현재 컨트롤하고 있는 Mass
    public Mass DraggingMass
    {
        get { return m_DraggingMass; }
        // RemoveForceToFlexibleMass reads DraggingMass and SelectedMass, so it must run before the
        // field changes, and it releases both masses. IsDraggingMassAEndNode is recomputed only
        // for a non-null value and keeps its old value when the mass is cleared.
        set
        {
            if (m_DraggingMass != null)
            {
                RemoveForceToFlexibleMass();
            }

            m_DraggingMass = value;

            if (m_DraggingMass != null)
            {
                if (m_DraggingMass == ActiveFlexiblePartManipulator.HeadMass || m_DraggingMass == ActiveFlexiblePartManipulator.TailMass)
                {
                    IsDraggingMassAEndNode = true;
                }
                else
                {
                    IsDraggingMassAEndNode = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the head or tail part when SelectedMass is the manipulator's head or tail mass.
    /// Otherwise, or when there is no manipulator, it returns false with a null part.
    /// </summary>
    public bool IsEndSubPartSelected(out LDrawPart selectedEndSubPart)
    {
        if (ActiveFlexiblePartManipulator != null)
        {
            if (SelectedMass == ActiveFlexiblePartManipulator.HeadMass)
            {
                selectedEndSubPart = ActiveFlexiblePartManipulator.HeadPart;
                return true;
            }
            else if (SelectedMass == ActiveFlexiblePartManipulator.TailMass)
            {
                selectedEndSubPart = ActiveFlexiblePartManipulator.TailPart;
                return true;
            }
        }

        selectedEndSubPart = null;
        return false;
    }

    public Mass SelectedMass
    {
        get { return _selectedMass; }
        // The old force is released while _selectedMass still holds the old mass. The selection
        // manager's sub-brick is then reset and set again only for an end mass, so choosing an
        // interior mass leaves no sub-brick selected.
        set
        {
            if (_selectedMass != null)
            {
                RemoveForceToFlexibleMass();
            }

            //selectedSubPart자동 초기화.
            _selectionManager.SelectingSubBrick = null;

            _selectedMass = value;

            if (IsEndSubPartSelected(out LDrawPart selectedEndSubPart))
            {
                _selectionManager.SelectingSubBrick = selectedEndSubPart;
            }
        }
    }

    public bool IsDraggingMassAEndNode { get; set; }


    /// <summary>
    /// 현재 서브모델에 의존하지 않게 새 모델을 만들어주는 함수
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    public LDrawPart GenerateNewFlexibleLDrawPart(LDrawPart part)
    {
        // The part leaves connectivity before its model is swapped and rejoins afterward, so its
        // connectivity is built from the copied model.
        GlobalConnectivityManager.Instance.removePart(part.ParentStep, part);

        LDrawModel copiedModel = generateNewFlexibleLDrawModel(part.Model);

        // The part is renamed to the copy's file name so that its name and its Model reference
        // point to the same new submodel.
        part.PartName = copiedModel.FileName;
        part.Model = copiedModel;

        //새 서브모델을 File에 추가.
        _loadedFileService.LoadedFile.AddSubModel(copiedModel);
        part.Model.notifyModified();

        GlobalConnectivityManager.Instance.addPart(part);
        return part;
    }

    /// <summary>
    /// 의존하지 않게(GUID 재생성) 새 모델을 만들어주는 함수
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public LDrawModel generateNewFlexibleLDrawModel(LDrawModel model)
    {
        // The copier is given the loaded file, and then every copied sub-part that has a model has
        // that model flattened.
        LDrawModel copiedModel = _ldrawCopier.CopyLDrawModel(model, _loadedFileService.LoadedFile, false);
        //서브모델의 자식 서브파트를 flatten합니다.
        foreach (LDrawPart part in copiedModel.SubLDrawPartsList)
        {
            if (part.Model != null)
            {
                _modelFlattener.FlattenModel(part.Model);
            }
        }
        copiedModel.IsSubModel = true;
        // An OriginalFilename that is already present on the copy is kept. Only an empty one falls
        // back to the source model's file name.
        if (string.IsNullOrEmpty(copiedModel.OriginalFilename))
        {
            copiedModel.OriginalFilename = model.FileName;
        }

        copiedModel.Description = model.Description;
        copiedModel.ModelName = model.ModelName;
        return copiedModel;
    }

    public void  ActivateFlexibleBrick(LDrawPart part)
    {
        // The caller returns before the manipulator has initialized. The Activated event marks the
        // point where the session is ready.
        ActivateFlexibleBrickAsync(part).Forget();
    }

    /// <summary>
    /// 유연 브릭 조종 모드로 들어감을 의미함. 인자로 부품을 받으면 그 부품을 해당 모드로 조작할 수 있게 설정해줌.
    /// </summary>
    /// <param name="part"></param>
    private async UniTaskVoid ActivateFlexibleBrickAsync(LDrawPart part)
    {
        // Switching to a different part ends the current session first. Activating the same part
        // again skips this step but still makes a fresh model copy.
        if(ActiveFlexibleBrick != part)
        {
            DeactivateFlexibleBrick();
        }

        //현재 subModel의것들 수정이 생기면 기존 것에도 반영되므로 새로운 ID를 가진 Model을 만듦.
        part = GenerateNewFlexibleLDrawPart(part);

        // 고무줄이 출렁출렁 물리처리 되는 것을 매끄럽게 처리하기 위해 꼼수를 씀.
        // fixedDeltaTime을 0.05에서 0.01로 조절함. 연산을 더하고 연산당 위치변화량은 줄여 부드럽게 처리되도록 함.
        Time.fixedDeltaTime = 0.01f;

        // This is set before the await, so a deactivation or a new activation during
        // initialization changes it, and the check after the await detects that.
        ActiveFlexibleBrick = part;

        if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }
        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;
        // This indexer assumes the brick already has a drawable element in the current game world.
        var brickTransform = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;

        // A manipulator component of the mapped type that already sits on the brick is reused;
        // otherwise a new one is added.
        if (_manipulatorTypeToComponentDic.TryGetValue(part.Model.PartInfo.FlexiblePartType, out var manipulatorType))
        {
            ActiveFlexiblePartManipulator =
                (IFlexiblePartManipulator) brickTransform.GetComponent(manipulatorType);
            if (ActiveFlexiblePartManipulator == null)
            {
                ActiveFlexiblePartManipulator =
                    (IFlexiblePartManipulator) brickTransform.gameObject.AddComponent(manipulatorType);
            }
        }

        // Injection runs on every activation, reused components included, and before
        // InitializeAsync so the manipulator has its dependencies while it initializes.
        _container.Inject(ActiveFlexiblePartManipulator);
        // Keeping a local copy lets the check after the await tell whether another activation
        // replaced the manipulator.
        var manipulator = ActiveFlexiblePartManipulator;
        await manipulator.InitializeAsync(part, brickTransform);

        // The session may have ended or been replaced while initialization was awaiting.
        if (ActiveFlexibleBrick != part || ActiveFlexiblePartManipulator != manipulator)
        {
            return;
        }

        ActiveFlexiblePartManipulator.Enabled = true;

        HeadBrick = ActiveFlexiblePartManipulator.HeadPart;
        TailBrick = ActiveFlexiblePartManipulator.TailPart;

        // When the selection is cleared, HandleSelectionCleared clears SelectedMass. Deactivation
        // unsubscribes this handler.
        _selectionManager.onPrepareClear += HandleSelectionCleared;

        if (Activated != null)
        {
            Activated();
        }

        // The tool mode is set last, after the Activated listeners have run, so the tool-mode
        // handler sees an already complete session.
        _preferences.BelleMexConfig.ToolMode = ToolModeT.FlexibleElementTool;
    }

    private void HandleSelectionCleared()
    {
        SelectedMass = null;
    }

    /// <summary>
    /// 유연 브릭 조종 모드를 취소함. 기준 물리값들로 돌아옴.
    /// </summary>
    public void DeactivateFlexibleBrick()
    {
        // With no active brick the method returns here, so repeated calls from the several
        // triggers do nothing.
        if (ActiveFlexibleBrick == null)
        {
            return;
        }

        // The mass properties are used rather than the fields so that target forces are released
        // and the selection manager's sub-brick is reset.
        if (DraggingMass != null)
        {
            DraggingMass = null;
        }

        if (SelectedMass != null)
        {
            SelectedMass = null;
        }

        _selectionManager.IsOnDraggingBrick = false;
        _selectionManager.DraggingBrick = null;

        // Deactivating fires while the brick and manipulator are still set; Deactivated fires
        // after both have been cleared.
        if (Deactivating != null)
        {
            Deactivating();
        }

        // 타임스텝 원상복귀
        Time.fixedDeltaTime = 0.05f;

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = false;

        //다 리셋함.

        // 전에 추가했던 제약조건들 전부 제거
        foreach (var constraint in _dynamicallyAddedConstraintsList)
        {
            // Each constraint added through the Enable methods is removed from the manipulator, if
            // one is still set.
            ActiveFlexiblePartManipulator?.RemoveConstraint(constraint);
        }

        // The manipulator is fetched again from the brick's game object, so the component that
        // actually sits there is the one disabled. A brick without a drawable element skips this
        // step.
        if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(ActiveFlexibleBrick, out DrawableElement de))
        {
            var brickTransform = de.transform;
            ActiveFlexiblePartManipulator = brickTransform.GetComponent<IFlexiblePartManipulator>();
            if (ActiveFlexiblePartManipulator != null)
            {
                ActiveFlexiblePartManipulator.Enabled = false;
            }
        }

        ActiveFlexibleBrick.Model.notifyModified();

        // The part is kept for the collaboration call below, which runs after the session state
        // has been cleared.
        LDrawPart prevActiveFlexibleBrick = ActiveFlexibleBrick;
        ActiveFlexibleBrick = null;
        ActiveFlexiblePartManipulator = null;

        _selectionManager.onPrepareClear -= HandleSelectionCleared;

        if (Deactivated != null)
        {
            Deactivated();
        }

        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;

        // The edit lock is ended only when the collaboration target is the file that is currently
        // loaded.
        if (CollaborationManager.current.TargetFile == LoadedFileService.Instance.LoadedFile)
        {
            // Submodel Level Lock Control Logic
            CollaborationManager.current.EndEditFlexibleElement(prevActiveFlexibleBrick);
        }

        _signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.FlexibleElement));
    }

    /// <summary>
    /// 현재 드래그 중인 Mass가 끝단 Mass일 경우
    /// 끝단 Mass와 Snap되는 Connectivity를 반환함
    /// 끝단 Mass가 아닐 경우
    /// DraggingMass 앞단 Mass와 접속할 수 있는 Connectivity를 반환함
    /// </summary>
    /// <returns></returns>
    public List<IConnectivity> GetConnectivityListForDraggingMass()
    {
        // Collects the selected sub-brick's connectivities other than Bar and Pin, followed by its
        // stud and anti-stud matrix items whose OccupiedArea is 4.
        List<IConnectivity> returnList = new List<IConnectivity>();

        foreach(var connectivity in _brickConnectivityService.GetConnectivityList(_selectionManager.SelectingSubBrick))
        {
            if(connectivity.ConnectivityType != ConnectivityType.Bar
                && connectivity.ConnectivityType != ConnectivityType.Pin)
            {
                returnList.Add(connectivity);
            }
        }

        foreach(var matrixItem in _brickConnectivityService.GetStudMatrixItemList(_selectionManager.SelectingSubBrick))
        {
            if(matrixItem.OccupiedArea == 4)
            {
                returnList.Add(matrixItem);
            }
        }

        foreach(var matrixItem in _brickConnectivityService.GetAntiStudMatrixItemList((_selectionManager.SelectingSubBrick)))
        {
            if(matrixItem.OccupiedArea == 4)
            {
                returnList.Add(matrixItem);
            }
        }

        // An end mass gets the whole list. An interior mass gets only the entry at its mass index
        // minus one; for example, the mass at index 3 returns returnList[2]. This relies on the
        // list order lining up with the mass order.
        if (DraggingMass != ActiveFlexiblePartManipulator.HeadMass && DraggingMass != ActiveFlexiblePartManipulator.TailMass)
        {
            //DraggingMass 앞단 Connectivity 선택해서 Return
            int selectingConnectivityIndex = ActiveFlexiblePartManipulator.Masses.IndexOf(DraggingMass) - 1;
            var dk = returnList[selectingConnectivityIndex];
            returnList.Clear();
            returnList.Add(dk);
        }

        return returnList;
    }

    /// <summary>
    /// Active된 Flexible 파츠의 끝단이 들어왔는지 확인해줌
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    public bool IsEndNode(LDrawPart part)
    {
        // Compares against the cached head and tail parts, and answers true only while a session
        // is active.
        return ActiveFlexibleBrick != null && (part == HeadBrick || part == TailBrick);
    }

    /// <summary>
    /// Model에서 Mass를 얻음.
    /// 1. 인자로 들어온 Part가 끝단Part인지 확인.
    /// 2. 끝단이 아닌 경우 인자로 들어온 Position과 Mass의 Position 간 거리로 PickingMass를 리턴.
    /// </summary>
    /// <param name="part"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    public Mass GetMass(LDrawPart part, Vector3 position)
    {
        // End parts map directly to their end masses. Any other part falls back to the
        // controllable mass nearest to the given position.
        if (part == ActiveFlexiblePartManipulator.HeadPart)
        {
            return ActiveFlexiblePartManipulator.HeadMass;
        }

        if (part == ActiveFlexiblePartManipulator.TailPart)
        {
            return ActiveFlexiblePartManipulator.TailMass;
        }

        float smallestDistance = float.MaxValue;
        Mass smallestDistanceMass = null;

        for (int i = 0; i < ActiveFlexiblePartManipulator.Masses.Count; i++)
        {
            var mass = ActiveFlexiblePartManipulator.Masses[i];
            if (mass.IsControllable)
            {
                float distance = (mass.Pos - position).magnitude;

                // smallestDistance starts at MaxValue, so a controllable mass still wins when mass
                // 0 is not controllable. For example, controllable masses at distances 2.0 at
                // index 1 and 0.5 at index 3 give index 3. With no controllable mass the result is
                // null.
                if (i == 0 || distance < smallestDistance)
                {
                    smallestDistance = distance;
                    smallestDistanceMass = mass;
                }
            }
        }

        return smallestDistanceMass;
    }


    /// <summary>
    /// Model의 Mass에 걸려있는 Force를 해제
    /// </summary>
    public void RemoveForceToFlexibleMass()
    {
        // Clearing IsActiveTargetPos releases the pull toward TargetPos that ForceAFlexibleMass
        // and TranslateAFlexibleMass switch on. Both masses are released no matter which setter
        // made the call.
        if (DraggingMass != null)
            DraggingMass.IsActiveTargetPos = false;

        if (SelectedMass != null)
            _selectedMass.IsActiveTargetPos = false;
    }

    /// <summary>
    /// 브릭 부위의 Lock 상태를 토글시키는 기능
    /// </summary>
    /// <param name="massIndex"></param>
    public void ToggleLockAMass(int massIndex)
    {
        // The undo handler receives the index together with mass.IsLocked as it reads after
        // SetMassLocked has run.
        var mass = ActiveFlexiblePartManipulator.Masses[massIndex];

        ActiveFlexiblePartManipulator.SetMassLocked(massIndex, !mass.IsLocked);
        _flexibleBrickUndoHandler.LockOrUnlockControlPoints(new[] { massIndex }, new[] { mass.IsLocked });
    }

    /// <summary>
    /// 특정 Mass로 강제 이동하는 기능
    /// </summary>
    /// <param name="mass"></param>
    /// <param name="newPos"></param>
    public void ForceAFlexibleMass(Mass mass, Vector3 newPos)
    {
        // This method and TranslateAFlexibleMass both set and activate a target. They differ only
        // in IsForceToTargetPos, which is false here and true there.
        mass.TargetPos = newPos;
        mass.IsForceToTargetPos = false;
        mass.IsActiveTargetPos = true;
    }

    /// <summary>
    /// Mass를 직접 드래그하는 기능
    /// </summary>
    /// <param name="mass"></param>
    /// <param name="newPos"></param>
    public void TranslateAFlexibleMass(Mass mass, Vector3 newPos)
    {
        mass.TargetPos = newPos;
        mass.IsForceToTargetPos = true;
        mass.IsActiveTargetPos = true;
    }

    /// <summary>
    /// Lock이 걸려있는 Mass를 모두 Unlock시키는 기능
    /// </summary>
    /// <returns></returns>
    public void UnlockAllFlexiblePartControlPoints()
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Locked masses are collected first. Each one is then unlocked and its index looked up in
        // Masses, and the undo handler gets all indexes in one call with a false for each. When no
        // mass is locked, nothing is recorded.
        Mass[] lockedMasses = ActiveFlexiblePartManipulator.Masses.Where(mass => mass.IsLocked).ToArray();
        int massCount = lockedMasses.Length;
        if (massCount == 0)
        {
            return;
        }

        var belowVales = new bool[massCount];
        var indexes = new int[massCount];
        for (var i = 0; i < massCount; i++)
        {
            var mass = lockedMasses[i];
            belowVales[i] = false;
            ActiveFlexiblePartManipulator.SetMassLocked(ActiveFlexiblePartManipulator.Masses.IndexOf(mass), false);
            indexes[i] = ActiveFlexiblePartManipulator.Masses.IndexOf(mass);
        }
        _flexibleBrickUndoHandler.LockOrUnlockControlPoints(indexes, belowVales);
    }

    /// <summary>
    /// 현재 Selected Mass의 Lock 상태를 토글시키는 기능
    /// </summary>
    public void LockOrUnlockFlexiblePartControlPoints()
    {
        if (ActiveFlexibleBrick == null || SelectedMass == null)
        {
            return;
        }

        // Toggling goes through ToggleLockAMass so that the change is recorded for undo.
        int massIndex = ActiveFlexiblePartManipulator.Masses.IndexOf(SelectedMass);
        ToggleLockAMass(massIndex);
    }

    /// <summary>
    /// Mass에 Plane Constraint를 설정함.
    /// </summary>
    /// <param name="targetMass"></param>
    /// <param name="upVector"></param>
    public void EnablePlaneConstraint(int targetMass, Vector3 upVector)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // The up vector is moved into the brick's local space by applying the inverse of the
        // brick's transform with MultiplyVector, which ignores translation, and is then
        // normalized. The mass's current position becomes the plane's point. Each call adds a new
        // constraint, even when the mass is already constrained.
        var invertTransFormMatrixOfFlexibleBrick = ActiveFlexibleBrick.TransformMatrix.inverse;
        var massPos = ActiveFlexiblePartManipulator.Masses[targetMass].Pos;
        IConstraint constraint =
            new PlaneConstraint(targetMass, massPos, invertTransFormMatrixOfFlexibleBrick.MultiplyVector(upVector).normalized);
        _dynamicallyAddedConstraintsList.Add(constraint);
        ActiveFlexiblePartManipulator.AddConstraint(constraint);
    }

    /// <summary>
    /// Mass에 Axis Constraint를 설정함.
    /// </summary>
    /// <param name="targetMass"></param>
    /// <param name="directionVector"></param>
    public void EnableAxisConstraint(int targetMass, Vector3 directionVector)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Uses the same local-space conversion as EnablePlaneConstraint, with the direction
        // serving as the axis.
        var invertTransFormMatrixOfFlexibleBrick = ActiveFlexibleBrick.TransformMatrix.inverse;
        var massPos = ActiveFlexiblePartManipulator.Masses[targetMass].Pos;
        IConstraint constraint =
            new AxisConstraint(targetMass, massPos, invertTransFormMatrixOfFlexibleBrick.MultiplyVector(directionVector).normalized);
        _dynamicallyAddedConstraintsList.Add(constraint);
        ActiveFlexiblePartManipulator.AddConstraint(constraint);
    }

    /// <summary>
    /// Mass에 설정한 Axis Constraint를 해제하는 기능
    /// </summary>
    /// <param name="targetMass"></param>
    public void DisableAxisConstraint(int targetMass)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Looping over the FindAll result lets entries be removed from the tracking list inside
        // the loop. Plane constraints on the same mass stay in place.
        var findConstraintList =
            _dynamicallyAddedConstraintsList.FindAll(c => c is AxisConstraint tc && tc.TargetMassIndex == targetMass);
        if (findConstraintList.Count == 0)
        {
            return;
        }

        foreach (var constraint in findConstraintList)
        {
            ActiveFlexiblePartManipulator.RemoveConstraint(constraint);
            _dynamicallyAddedConstraintsList.Remove(constraint);
        }
    }


    /// <summary>
    /// Mass에 설정한 Plane Constraint를 해제하는 기능
    /// </summary>
    /// <param name="targetMass"></param>
    public void DisablePlaneConstraint(int targetMass)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Works like DisableAxisConstraint but for plane constraints; axis constraints on the same
        // mass stay in place.
        var findConstraintList =
            _dynamicallyAddedConstraintsList.FindAll(c => c is PlaneConstraint tc && tc.TargetMassIndex == targetMass);
        if (findConstraintList.Count == 0)
        {
            return;
        }

        foreach (var constraint in findConstraintList)
        {
            ActiveFlexiblePartManipulator.RemoveConstraint(constraint);
            _dynamicallyAddedConstraintsList.Remove(constraint);
        }
    }

    /// <summary>
    /// Active된 파츠의 SubPart 모두 반환.
    /// </summary>
    /// <returns></returns>
    public ICollection<LDrawPart> GetAllFlexibleSubParts()
    {
        // Returns a new empty list when there is no session or no manipulator; otherwise it
        // returns only the head and tail parts, not the interior ones.
        if (ActiveFlexibleBrick == null)
        {
            return new List<LDrawPart>();
        }

        if (ActiveFlexiblePartManipulator == null)
        {
            return new List<LDrawPart>();
        }

        return new List<LDrawPart> { ActiveFlexiblePartManipulator.HeadPart, ActiveFlexiblePartManipulator.TailPart };
    }

    public static FlexibleBrickManager Instance { get; private set; }
}
