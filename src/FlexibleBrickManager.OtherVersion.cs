/*
 * Runs one flexible-part editing session at a time. ActivateFlexibleBrick swaps the part's model
 * for a fresh submodel copy, attaches the manipulator component chosen by the part's
 * FlexiblePartType, injects it, awaits its initialization, then enables it, copies its end parts
 * and switches the tool mode. While a session runs, DraggingMass and SelectedMass track the masses
 * being moved, and lock, force and constraint calls go to the manipulator, with locks recorded by
 * the undo handler. DeactivateFlexibleBrick tears this down; Initialize hooks it to tool-mode
 * changes, active-model changes and file loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex.Studio.Common.Log;
using PriviNex.Studio.Connectivity;
using PriviNex.Studio.Connectivity.Runtime;
using PriviNex.Studio.Debug.Entity;
using Cysharp.Threading.Tasks;
using Script.Connectivity;
using Script.Connectivity.Matrix;
using Script.FlexibleElement;
using Script.FlexiblePartManipulator;
using Script.InputDevice;
using Script.Services;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Studio.Connectivity;
using Studio.Connectivity.Matrix;
using Studio.Connectivity.Runtime;
using Studio.DataModel;
using Studio.DataModel.Entity.LDraw;
using Studio.DataModel.Info;
using Studio.DataModel.Interface;
using Studio.DataModel.Text;
using UnityEngine;
using Zenject;

public class FlexibleBrickManager : IInitializable, IDisposable
{
    static FlexibleBrickManager _instance;

    Zenject.DiContainer _container;
    
    ILoadedFileService _loadedFileService;
    
    SignalBus _signalBus;

    Preferences _preferences;
    
    /// <summary>
    /// Manipulator of the active part; DeactivateFlexibleBrick sets it to null, so every method
    /// that uses it needs an active session.
    /// </summary>
    public IFlexiblePartManipulator ActiveFlexiblePartManipulator;

    Mass m_DraggingMass;

    Mass _selectedMass;

    /// <summary>
    /// onActivate fires after initialization finishes; onPreDeactivate before the physics step and
    /// manipulator are reset; onDeactivate after the active part and manipulator are cleared.
    /// </summary>
    public VoidDelegate onActivate, onDeactivate, onPreDeactivate;

    SelectionManager _selectionManager;

    IFlexibleBrickUndoHandler _flexibleBrickUndoHandler;

    public Script.FlexibleElement.IFlexibleBrickUndoHandler FlexibleBrickUndoHandler => _flexibleBrickUndoHandler;

    /// <summary>
    /// Set by the constructor and cleared by Dispose, so it refers to the last manager built.
    /// </summary>
    public static FlexibleBrickManager Instance { get; private set; }

    public LDrawPart ActiveFlexibleBrick { get; set; }
    /// <summary>
    /// Copied from the manipulator at the end of activation and left as they are on deactivation;
    /// IsEndNode checks the active part for that reason.
    /// </summary>
    public LDrawPart HeadBrick { get; set; }
    public LDrawPart TailBrick { get; set; }

    /// <summary>
    /// Before the value changes, removeForceToFlexibleMass switches off target pulling on the old
    /// dragging mass and on the selected mass. A non-null value needs a manipulator, since it is
    /// compared with the head and tail masses; setting null leaves IsDraggingMassAEndNode as it
    /// was.
    /// </summary>
    public Mass DraggingMass
    {
        get
        {
            return m_DraggingMass;
        }
        set
        {
            //remove the velocity from the point that we previously dragging
            if (m_DraggingMass != null)
                removeForceToFlexibleMass();

            m_DraggingMass = value;

            if(m_DraggingMass!=null)
                if (m_DraggingMass == ActiveFlexiblePartManipulator.HeadMass || m_DraggingMass == ActiveFlexiblePartManipulator.TailMass)
                {
                    this.IsDraggingMassAEndNode = true;
                }
                else
                {
                    this.IsDraggingMassAEndNode = false;
                }
        }
    }

    /// <summary>
    /// Gives the head or tail part when the selected mass is the head or tail mass; a middle mass,
    /// no selection or no manipulator gives null and false.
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
    
     /// <summary>
    /// this should be null when there is no selected point
    /// </summary>
    public Mass SelectedMass
    {
        get
        {
            return _selectedMass;
        }
        // Order matters: forces are dropped first, SelectingSubBrick is cleared, and only after
        // the new mass is stored can IsEndSubPartSelected see it. Selecting the head or tail mass
        // makes its end part the selection manager's sub brick; any other mass or null leaves it
        // null.
        set
        {
            //remove the velocity from the point that we previously dragging
            if (_selectedMass!=null)
                removeForceToFlexibleMass();

            //last time selecting mass was an end sub brick.
            _selectionManager.SelectingSubBrick = null;

            _selectedMass = value;


            if (IsEndSubPartSelected(out var selectedEndSubPart))
                _selectionManager.SelectingSubBrick = selectedEndSubPart;
        }
    }

    public bool IsDraggingMassAEndNode { get; set; }
    
    /// <summary>
    /// Connectivity is removed while the part still has its old model and added back once the copy
    /// is in place. The same part object is returned with a new name and model, and the copy is
    /// registered as a submodel of the loaded file.
    /// </summary>
    public LDrawPart GenerateNewFlexibleLDrawPart (LDrawPart part)
    {
        GlobalConnectivityManager.Instance.removePart(part.ParentStep, part);

        var flexibleLDrawModel = generateNewFlexibleLDrawModel(part.Model);
        part.PartName = flexibleLDrawModel.FileName;
        part.Model = flexibleLDrawModel;
        
        _loadedFileService.LoadedFile.AddSubModel(flexibleLDrawModel, true);
        
        part.Model.notifyModified();
        
        GlobalConnectivityManager.Instance.addPart(part);

        return part;
    }

    public LDrawModel generateNewFlexibleLDrawModel(LDrawModel model)
    {
        var newModel = new LDrawModel(_loadedFileService.LoadedFile, model, false, true);
        newModel.IsSubModel = true;

        // When the copy has no original file name, the source model's file name fills it in.
        if (string.IsNullOrEmpty(newModel.OriginalFilename))
        {
            newModel.OriginalFilename = model.FileName;
        }

        newModel.Description = model.Description;
        newModel.ModelName = model.ModelName;
        return newModel;
    }
    
    /// <summary>
    /// Returns before initialization finishes; onActivate and the tool-mode switch happen later,
    /// after the await.
    /// </summary>
    public void ActivateFlexibleBrick(LDrawPart part) => ActivateFlexibleBrickAsync(part).Forget();
    
    async UniTaskVoid ActivateFlexibleBrickAsync (LDrawPart part)
    {
        //We need to deactivate previously selected FB only in case when we select another FB directly, without deactivating via any other command.
        if (ActiveFlexibleBrick != part)
            DeactivateFlexibleBrick();
        
        //new part will be created with a new generated lDrawModel which has new ldrawmodel.filename and new ldrawpart.PartName
        part = GenerateNewFlexibleLDrawPart(part);
        
        // Deactivation sets 0.05 s again, i.e. 20 Hz physics outside editing.
        Time.fixedDeltaTime = 0.01f;  // 100hz
        
        ActiveFlexibleBrick = part;
        
        if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;
        // The indexer throws if the part has no drawable element yet.
        var transform = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
        
        // A FlexiblePartType missing from the table skips this and leaves the field as it was.
        if(_manipulatorTypeToComponentDic.TryGetValue(part.Model.PartInfo.FlexiblePartType, out var type))
        {
            ActiveFlexiblePartManipulator = transform.GetComponent(type) as IFlexiblePartManipulator;
            //when loading a model, the transform is been created at the same frame, usually there is no manipulator component on it.
            if (ActiveFlexiblePartManipulator == null)
                ActiveFlexiblePartManipulator = transform.gameObject.AddComponent(type) as IFlexiblePartManipulator;
        }

        // Must come before InitializeAsync so the manipulator has its injected dependencies.
        _container.Inject(ActiveFlexiblePartManipulator);
        
        // Kept in a local because deactivation or another activation may reassign the field during
        // the await; the check below compares against it.
        var manipulator = ActiveFlexiblePartManipulator;
        await manipulator.InitializeAsync(part, transform);

        // The session may have ended or been replaced while initialization was awaiting.
        if (ActiveFlexibleBrick != part || ActiveFlexiblePartManipulator != manipulator)
            return;

        ActiveFlexiblePartManipulator.Enabled = true;
        
        HeadBrick = ActiveFlexiblePartManipulator.HeadPart;
        TailBrick = ActiveFlexiblePartManipulator.TailPart;
        
        // Subscribed only after initialization completes; DeactivateFlexibleBrick removes it.
        _selectionManager.onPrepareClear += HandleSelectionCleared;

        onActivate?.Invoke();
        
        _preferences.BelleMexConfig.ToolMode = ToolModeT.FlexibleElementTool;
    }

    /// <summary>
    /// A named method, so DeactivateFlexibleBrick can remove the same delegate with -=.
    /// </summary>
    void HandleSelectionCleared() => SelectedMass = null;

    public void DeactivateFlexibleBrick()
    {
        // Returns at once when nothing is active, so the several triggers in Initialize may call
        // this repeatedly.
        if (ActiveFlexibleBrick == null)
            return;
        
        // Cleared through the setters so target pulling stops and the selection manager's sub
        // brick is reset.
        if (DraggingMass != null)
            DraggingMass = null;

        if (SelectedMass != null)
            SelectedMass = null;
        
        _selectionManager.IsOnDraggingBrick = false;
        _selectionManager.DraggingBrick = null;

        onPreDeactivate?.Invoke();
        
        Time.fixedDeltaTime = 0.05f;
        
        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = false;

        // Takes constraints added by EnablePlaneConstraint and EnableAxisConstraint off the
        // manipulator; ?. skips this when the manipulator is null.
        foreach (var constraint in _dynamicallyAddedConstraintsList)
        {
            ActiveFlexiblePartManipulator?.RemoveConstraint(constraint);
        }

        if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(ActiveFlexibleBrick, out var element))
        {
            Transform transform = element.transform;
            // Fetched again from the part's drawable element; when none is found the field stays
            // as it was until set to null below.
            ActiveFlexiblePartManipulator = transform.GetComponent<IFlexiblePartManipulator>();
            if (ActiveFlexiblePartManipulator != null)
            {
                ActiveFlexiblePartManipulator.Enabled = false;
            }
        }

        ActiveFlexibleBrick.Model.notifyModified();

        //It seems the event is called after deactivated FB is set to null. So get the part before setting it to null.
        var deactivatableFlexibleBrick = ActiveFlexibleBrick;

        ActiveFlexibleBrick = null;
        ActiveFlexiblePartManipulator = null;

        _selectionManager.onPrepareClear -= HandleSelectionCleared;

        onDeactivate?.Invoke();
            
        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;

        // Collaboration is told only when the loaded file is the collaboration target file, with
        // the part saved before the field was cleared.
        if(CollaborationManager.current.TargetFile == LoadedFileService.Instance.LoadedFile)
            CollaborationManager.current.EndEditFlexibleElement(deactivatableFlexibleBrick);

        _signalBus.Fire(new FeatureTagActivatedSignal(Studio.Application.RuntimeInfo.DataTypes.StudioFeatureTag.AutoConnection));
    }

    /// <summary>
    /// Requires a selected sub brick. Collects its connectivities except pin holes and axle holes,
    /// then its stud and hole matrix items whose OccupiedArea equals 4. For a middle mass only the
    /// entry at the mass's index minus one is kept; e.g. a dragging mass at index 3 keeps list[2].
    /// </summary>
    public List<IConnectivity> GetConnectivityListForDraggingMass()
    {
        var list = new List<IConnectivity>();
        foreach (IConnectivity connectivity in this._selectionManager.SelectingSubBrick.ConnectivityList)
        {
            if (connectivity.ConnectivityType != ConnectivityType.CPinHole &&
                connectivity.ConnectivityType != ConnectivityType.CAxleHole)
                list.Add(connectivity);
        }

        foreach (MatrixItem matrixItem in this._selectionManager.SelectingSubBrick.StudMatrixItemList)
        {
            if (matrixItem.OccupiedArea == 4)
                list.Add(matrixItem);
        }

        foreach (MatrixItem matrixItem in this._selectionManager.SelectingSubBrick.HoleMatrixItemList)
        {
            if (matrixItem.OccupiedArea == 4)
                list.Add(matrixItem);
        }

        if (this.DraggingMass != this.ActiveFlexiblePartManipulator.HeadMass &&
            this.DraggingMass != this.ActiveFlexiblePartManipulator.TailMass)
        {
            var index = this.ActiveFlexiblePartManipulator.Masses.IndexOf(this.DraggingMass) - 1;
            var connectivity = list[index];
            list.Clear();
            list.Add(connectivity);
        }

        return list;
    }
    
    /// <summary>
    /// HeadBrick and TailBrick survive deactivation, so the active-part check keeps old ends from
    /// matching.
    /// </summary>
    public bool IsEndNode(LDrawPart part)
    {   
        return ActiveFlexibleBrick != null && (part == HeadBrick || part == TailBrick);
    }
    
    /// <summary>
    /// End parts map straight to the head and tail masses; any other part gets the controllable
    /// mass nearest to position, or null if none is controllable. E.g. controllable masses at
    /// distances 5, 2 and 3 give the second.
    /// </summary>
    public Mass GetMass(LDrawPart part, Vector3 position)
    {
        if (part == ActiveFlexiblePartManipulator.HeadPart)
            return ActiveFlexiblePartManipulator.HeadMass;

        if (part == ActiveFlexiblePartManipulator.TailPart)
            return ActiveFlexiblePartManipulator.TailMass;

        float d = float.MaxValue;
        Mass res = null;
        for (int i = 0; i < ActiveFlexiblePartManipulator.Masses.Count; i++)
        {
            var mass = ActiveFlexiblePartManipulator.Masses[i];
            if (mass.IsControllable)
            {
                float t = (mass.Pos - position).magnitude;
                if (i == 0 || t < d)
                {
                    d = t;
                    res = mass;
                }
            }
        }

        return res;
    }
    
    /// <summary>
    /// Called by both mass setters before the old value is replaced; turns off target pulling on
    /// the dragging and the selected mass.
    /// </summary>
    public void removeForceToFlexibleMass()
    {
        if (DraggingMass != null)
            DraggingMass.IsActiveTargetPos = false;
        if (SelectedMass != null)
            _selectedMass.IsActiveTargetPos = false;
    }

    /// <summary>
    /// The undo handler gets mass.IsLocked as read after SetMassLocked, together with the index.
    /// </summary>
    public void ToggleLockAMass(int massIndex)
    {
        var mass = ActiveFlexiblePartManipulator.Masses[massIndex];
        ActiveFlexiblePartManipulator.SetMassLocked(massIndex, !mass.IsLocked);
        _flexibleBrickUndoHandler.LockOrUnlockControlPoints(new int[1] { massIndex }, new bool[1] { mass.IsLocked });
    }

    /// <summary>
    /// Sets the target with IsForceToTargetPos false; translateAFlexibleMass differs only by
    /// setting it true.
    /// </summary>
    public void forceAFlexibleMass(Mass mass, Vector3 newPos)
    {
        mass.TargetPos = newPos;
        mass.IsForceToTargetPos = false;
        mass.IsActiveTargetPos = true;
    }

    public void translateAFlexibleMass(Mass mass, Vector3 newPos)
    {
        mass.TargetPos = newPos;
        mass.IsForceToTargetPos = true;
        mass.IsActiveTargetPos = true;
    }

    /// <summary>
    /// Chooses the component added to the part's drawable element on activation; Chain and
    /// Chain_62045 share ChainManipulator, and types not listed get no manipulator.
    /// </summary>
    static readonly Dictionary<FlexiblePartType, Type> _manipulatorTypeToComponentDic = new Dictionary<FlexiblePartType, Type>()
    {
        [FlexiblePartType.Chain] = typeof(ChainManipulator),
        [FlexiblePartType.Chain_62045] = typeof(ChainManipulator),
        [FlexiblePartType.Chain_6981] = typeof(Chain_6981_Manipulator),
        [FlexiblePartType.Hose] = typeof(HoseManipulator),
        [FlexiblePartType.Hose3mm] = typeof(Hose3mmManipulator),
        [FlexiblePartType.HoseWithTab] = typeof(HoseWithTabManipulator),
        [FlexiblePartType.Hose_751] = typeof(Hose_751_Manipulator),
        [FlexiblePartType.Hose_2630] = typeof(Hose_2630_Manipulator),
        [FlexiblePartType.Hose2mmWithTab] = typeof(Hose2mmWithTabManipulator),
        [FlexiblePartType.Hose8mmRibbed] = typeof(Hose8mmRibbedManipulator),
        [FlexiblePartType.Hose8mmRibbed57539] = typeof(Hose8mmRibbed57539Manipulator),
        [FlexiblePartType.Hose4mm] = typeof(Hose4mmManipulator),
        [FlexiblePartType.String] = typeof(StringManipulator),
        [FlexiblePartType.SoftAxle] = typeof(SoftAxleManipulator),
        [FlexiblePartType.Hose_x64] = typeof(Hose_x64_Manipulator)
    };

    /// <summary>
    /// Does nothing without PartInfo or control point positions; of all flexible types only
    /// Hose3mm, Hose_2630 and Hose_x64 generate connectivity here.
    /// </summary>
    public static void GenerateConnectivityForFlexibleBrick(LDrawPart part)
    {
        LDrawModel model = part.Model;

        if (model.PartInfo == null)
            return;

        if (model.ControlPointPositionForFlexiblePart != null)
        {
            switch (model.PartInfo.FlexiblePartType)
            {
                case FlexiblePartType.Hose3mm:
                    Hose3mmManipulator.GenerateConnectivity(model);
                    break;
                
                case FlexiblePartType.Hose_2630:
                    Hose_2630_Manipulator.GenerateConnectivity(model);
                    break;
                
                case FlexiblePartType.Hose_x64:
                    Hose_x64_Manipulator.GenerateConnectivity(model);
                    break;
            }
        }
    }


    public void UnlockAllFlexiblePartControlPoints()
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Locked masses are gathered before any is unlocked, so changing lock state does not alter
        // the set being walked.
        var lockedMasses = ActiveFlexiblePartManipulator.Masses.Where(mass => mass.IsLocked).ToArray();
        var masses = lockedMasses.Length;

        if (masses == 0)
        {
            return;
        }

        var states = new bool[masses];
        var indexes = new int[masses];
        for (int i = 0; i < masses; i++)
        {
            var mass = lockedMasses[i];
            states[i] = false;
            indexes[i] = ActiveFlexiblePartManipulator.Masses.IndexOf(mass);
            ActiveFlexiblePartManipulator.SetMassLocked(indexes[i], false);
        }

        // One undo record for all masses; e.g. masses 1 and 4 locked give indexes [1, 4] and
        // states [false, false].
        _flexibleBrickUndoHandler.LockOrUnlockControlPoints(indexes, states);
    }

    public void LockOrUnlockFlexiblePartControlPoints()
    {
        // Needs both an active part and a selected mass; the selected mass's index in Masses picks
        // what to toggle.
        if (ActiveFlexibleBrick == null || SelectedMass == null)
            return;

        var i = ActiveFlexiblePartManipulator.Masses.IndexOf(SelectedMass);
        ToggleLockAMass(i);
    }

    /// <summary>
    /// Records constraints added while editing so the Disable methods and DeactivateFlexibleBrick
    /// can find and remove them.
    /// </summary>
    readonly List<IConstraint> _dynamicallyAddedConstraintsList = new List<IConstraint>();

    public void EnablePlaneConstraint(int targetMass, Vector3 upVector)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Requires an active part besides the manipulator. The inverse transform turns the
        // world-space up vector into the part's local space; MultiplyVector ignores translation,
        // so only direction is converted before normalizing.
        var transformMatrixInverse = ActiveFlexibleBrick.TransformMatrix.inverse;
        var pos = ActiveFlexiblePartManipulator.Masses[targetMass].Pos;
        // Anchored at the mass's current position; each call adds another constraint, even for a
        // mass that already has one.
        IConstraint planeConstraint =
            new PlaneConstraint(targetMass, pos, transformMatrixInverse.MultiplyVector(upVector).normalized);

        _dynamicallyAddedConstraintsList.Add(planeConstraint);
        ActiveFlexiblePartManipulator.AddConstraint(planeConstraint);
    }

    public void EnableAxisConstraint(int targetMass, Vector3 directionVector)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Same conversion as EnablePlaneConstraint: the direction goes into part-local space and
        // is normalized, anchored at the mass's current position.
        var transformMatrixInverse = ActiveFlexibleBrick.TransformMatrix.inverse;
        var pos = ActiveFlexiblePartManipulator.Masses[targetMass].Pos;
        IConstraint axisConstraint =
            new AxisConstraint(targetMass, pos, transformMatrixInverse.MultiplyVector(directionVector).normalized);

        _dynamicallyAddedConstraintsList.Add(axisConstraint);
        ActiveFlexiblePartManipulator.AddConstraint(axisConstraint);
    }

    public void DisableAxisConstraint(int targetMass)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Matches are collected first because removing from _dynamicallyAddedConstraintsList while
        // iterating it would throw.
        var targetsConstrains = _dynamicallyAddedConstraintsList.FindAll((c) =>
        {
            var asAxisC = c as AxisConstraint;
            return asAxisC != null && asAxisC.TargetMassIndex == targetMass;
        });

        if (targetsConstrains.Count == 0)
        {
            return;
        }

        // Every axis constraint on that mass goes, including ones stacked by repeated Enable
        // calls.
        foreach (var targetsConstrain in targetsConstrains)
        {
            ActiveFlexiblePartManipulator.RemoveConstraint(targetsConstrain);
            _dynamicallyAddedConstraintsList.Remove(targetsConstrain);
        }
    }

    public void DisablePlaneConstraint(int targetMass)
    {
        if (ActiveFlexiblePartManipulator == null)
        {
            return;
        }

        // Same pattern as DisableAxisConstraint, limited to plane constraints.
        var targetsConstrains = _dynamicallyAddedConstraintsList.FindAll((c) =>
        {
            var asPlaneC = c as PlaneConstraint;
            return asPlaneC != null && asPlaneC.TargetMassIndex == targetMass;
        });

        if (targetsConstrains.Count == 0)
        {
            return;
        }

        foreach (var targetsConstrain in targetsConstrains)
        {
            ActiveFlexiblePartManipulator.RemoveConstraint(targetsConstrain);
            _dynamicallyAddedConstraintsList.Remove(targetsConstrain);
        }
    }

    public FlexibleBrickManager(Preferences preferences, ILoadedFileService loadedFileService, SignalBus signalBus, DiContainer container, SelectionManager selectionManager)
    {
        _preferences = preferences;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _container = container;
        _selectionManager = selectionManager;
        
        // The undo handler receives this manager at construction.
        _flexibleBrickUndoHandler = new FlexibleBrickUndoHandler(this);
            
        Instance = this;
    }

    public void Initialize()
    {
        // Deactivation sets the tool mode to Select and re-enters this handler, but by then
        // ActiveFlexibleBrick is null, so the nested call returns at once.
        _preferences.BelleMexConfig.onChangedToolMode += () =>
        {
            if (_preferences.BelleMexConfig.ToolMode != ToolModeT.FlexibleElementTool)
                DeactivateFlexibleBrick();
        };
        _loadedFileService.PrepareActiveModelChanged += DeactivateFlexibleBrick;
        _signalBus.Subscribe<PrepareFileLoadingSignal>(DeactivateFlexibleBrick);
    }

    public void Dispose()
    {
        // Removes the handlers added in Initialize that are named methods and clears Instance.
        _loadedFileService.PrepareActiveModelChanged -= DeactivateFlexibleBrick;
        _signalBus.Unsubscribe<PrepareFileLoadingSignal>(DeactivateFlexibleBrick);
        Instance = null;
    }
}
