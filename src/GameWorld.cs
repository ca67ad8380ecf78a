/*
 * Builds and keeps up to date the scene objects for the active LDraw model. Parts come from the
 * active model's steps on a reload, or from PrimitivesAddedSignal, and are queued in
 * waitingPartToAddList. Update drains up to 200 queued parts per frame through addPart, which
 * instantiates a prefab holding a DrawableElement and records it in the active part-to-element
 * dictionary. A reload is requested through flags set by file, active-model and rendering-quality
 * changes; Update then clears the children, re-queues the parts and drives the ProgressBox. When
 * the queue is empty, Update marks loading complete, checks the part count, fires completion
 * signals and re-applies the submodel or assembly enable states. Application quit is intercepted
 * so that modified tabs are closed one by one by a coroutine before preferences are saved and
 * services are shut down.
 */
using NUnit.Framework;
using Ionic.Zip;
using Newtonsoft.Json;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Viewport;
using Serilog;
using Services.LDraw;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Physics;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Studio.Application.Utility;
using Studio.DataModel;
using Studio.PreferencesFramework;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.Presentation.World;
using Studio.UI;
using Unity.Profiling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;
using Zenject;
using File = System.IO.File;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;

/// <summary>
/// Awake reads _loadedFileService, which is only assigned in the injected Init, so Init must run
/// before Awake for this component to start correctly.
/// </summary>
public class GameWorld : MonoBehaviour
{
    /// <summary>
    /// Set by both Awake and Init, so the last instance to run either of them wins. Read by
    /// TimeFromStart, and through Current.LDrawPartToDrawableElementDic when objects are cleared.
    /// </summary>
    public static GameWorld Current = null;

    /// <summary>
    /// Holds parts waiting to be turned into scene objects. addPart appends a part back to the end
    /// when its model is not ready yet, so that part is retried in a later frame. Update takes the
    /// first 200 entries each frame.
    /// </summary>
    public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();

    /// <summary>
    /// Objects listed here are destroyed, and the list cleared, only when the progress box is
    /// aborted while a load is running.
    /// </summary>
    public List<GameObject> abortGameObjectList = new List<GameObject>(); 

    /// <summary>
    /// Filter set given to SetToEnableParts. An empty set is handled as no filter (null) when
    /// enable states are applied.
    /// </summary>
    private HashSet<LDrawPart> _enabledPartsSet;

    /// <summary>
    /// Captured in Awake. Until then IsMainThread is false on every thread.
    /// </summary>
    private static Thread mainThread = null;

    /// <summary>
    /// Set when the bricks counted during the last load differ from the model's computed total.
    /// Reset to null each time a new reload starts.
    /// </summary>
    internal Exception LastCompletedModelPartsCountException { get; private set; }

    /// <summary>
    /// Holds the currently active map. It is either the file-level dictionary or the SubPartToDeMap
    /// of a DrawableElement, while a submodel or assembly is being edited. addPart and
    /// RemovePrimitive work on whichever map is active.
    /// </summary>
    public Dictionary<LDrawPart, DrawableElement> LDrawPartToDrawableElementDic
    {
        get { return ldrawPartToDrawableElementDic; }
        set { ldrawPartToDrawableElementDic = value; }
    }

    /// <summary>
    /// Copied from m_loadCompletedPartsCount when the queue drains, then compared against
    /// GetTotalBricksIncludingAssemblies once loading completes.
    /// </summary>
    private int _lastCompletedModelLoadedPartsCount;
    /// <summary>
    /// Set by BuildModeFullyLoadedSignal. Both the NPS invitation on exit and the deletion of
    /// auto-saved files require it.
    /// </summary>
    private bool _hasReceivedFullyLoadedSignal = false;
    public static bool IsMainThread
    {
        get { return mainThread == Thread.CurrentThread; }
    }

    [SerializeField] private ReferenceImageRoot _referenceImageRoot;

    /// <summary>
    /// While this is false, OnApplicationQuit cancels the quit and runs the exit routine instead.
    /// SetAllowQuitAndQuit sets it so the next quit goes through.
    /// </summary>
    private bool isAllowQuit = false;
    /// <summary>
    /// Set just before quitting for the patcher, so the exit routine skips the NPS invitation.
    /// </summary>
    private bool IsGoingToLaunchPather = false;
    private bool isHideGround = false;
    private Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDic = null;
    /// <summary>
    /// Root dictionary of the file's top-level parts. It is cleared and reinstalled as the active
    /// map on file preparation, on close and on active-model change. _OnEditingSubModelChanged
    /// always starts its descent from here.
    /// </summary>
    private Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDicForFile = null;

    /// <summary>
    /// True when Awake found a file already loaded. Start copies it into m_isNeedReLoad, so the
    /// existing file is rebuilt into this scene.
    /// </summary>
    private bool m_isModeChange = false;
    /// <summary>
    /// Set by OnActiveModelModified. It is consumed at the end of Update, which starts a full
    /// rebuild.
    /// </summary>
    public bool m_isNeedOpenOrReLoadActiveModel = false;
    /// <summary>
    /// Set by a rendering-quality change. Like m_isNeedOpenOrReLoadActiveModel, it makes Update
    /// start a rebuild.
    /// </summary>
    private bool m_isNeedReLoad = false;
    /// <summary>
    /// True from FileLoadingSignal until the reload starts or the queue drains. It keeps Update
    /// from declaring the load complete before any parts have been queued.
    /// </summary>
    public bool m_isOnPreparingOpenLDrawFile = false;

    private bool isFileOpenMessageDone = true;

    /// <summary>
    /// False from the start of a reload until the queue is empty and completion runs. While it is
    /// false, addPart and RemovePrimitive suppress their per-part signals.
    /// </summary>
    private bool m_isOpenOrLoadModelIsCompleted = true;
    /// <summary>
    /// Running brick total for the progress box during one load. Reset when a new progress box is
    /// created, when the queue drains, and on completion.
    /// </summary>
    private int m_loadCompletedPartsCount = 0;
    public bool IsOnOpenOrLoadingModel => !m_isOpenOrLoadModelIsCompleted;
    public bool IsOnExitRoutine { get; set; } = false;

    /// <summary>
    /// Union of the bounds of all placed parts. A size.x of 0 means nothing has been added yet. It
    /// is reset on an active-model change.
    /// </summary>
    private Bounds m_modelBounds;

    /// <summary>
    /// Buffer reused every frame for the current batch of parts, so no new list is allocated per
    /// frame.
    /// </summary>
    private List<LDrawPart> tempList = new List<LDrawPart>();

    private float m_timeFromStart = 0;

    /// <summary>
    /// Returns 0 while no instance exists. Otherwise it returns Time.time as captured in the last
    /// Update.
    /// </summary>
    public static float TimeFromStart
    {
        get
        {
            if (Current == null)
            {
                return 0;
            }
            return Current.m_timeFromStart;
        }
    }

    /// <summary>
    /// Loaded lazily from the Resources asset "Part" the first time addPart needs it.
    /// </summary>
    public GameObject partPrefab = null;

    void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
    {
        AddPrimitives(signal.Items);
    }

    /// <summary>
    /// Every removed primitive is handled with the step carried by the signal.
    /// </summary>
    void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
    {
        foreach (var command in signal.Items)
        {
            RemovePrimitive(signal.Step, command);
        }
    }

    /// <summary>
    /// Non-part primitives are skipped. Flattening is requested when a part is queued, so it may
    /// already be done by the time addPart sees the part. No scene object is created here.
    /// </summary>
    private void AddPrimitives(IReadOnlyCollection<LDrawPrimitive> primitiveList)
    {
        foreach (LDrawPrimitive command in primitiveList)
        {
            if (command is not LDrawPart part)
            {
                continue;
            }

            _flatteningService.RequestAndCheckModelFlattening(part.PartName);
            waitingPartToAddList.Add(part);
        }
    }
    private static readonly ProfilerMarker s_TempListLoopMarker = new ProfilerMarker("GameWorld.Update TempList Loop");
    private static readonly ProfilerMarker s_AddPartMarker = new ProfilerMarker("GameWorld.AddPart");

    /// <summary>
    /// Returns null in three cases. A part with no parent step is dropped. A part whose model is
    /// not ready is re-queued. A part belonging to a submodel other than the active model is not
    /// instantiated. Update counts only non-null results as completed bricks.
    /// </summary>
    public GameObject addPart(LDrawPart part)
    {
        using var _ = s_AddPartMarker.Auto();
        if (part.ParentStep == null)
        {
            return null;
        }

        // Re-queues the part if flattening of its part name is not ready, or if its model is not
        // fully loaded with physical info, or if its model is a modified flexible or assembly
        // brick whose original file is not flattened yet. A part with a null model passes this
        // check and gets an empty model below. Because the check runs again on every retry, the
        // flattening state is polled each frame the part comes up.
        if (!_flatteningService.RequestAndCheckModelFlattening(part.PartName) ||
            part.Model != null &&
            (!part.Model.IsFullyLoadedWithPhysicalInfo ||
            part.Model.IsModifiedFlexibleOrAssemblyBrick &&
            !_flatteningService.RequestAndCheckModelFlattening(part.Model.OriginalFilename)))
        {
            // Update has already removed this part from the queue before calling, so appending it
            // here puts it at the end for a later batch rather than duplicating it.
            waitingPartToAddList.Add(part);

            return null;
        }

        // Parts of a submodel that is rendered as a submodel, and is not the active model, get no
        // GameObject of their own. Only while submodel or assembly editing is active after loading
        // does the change fire a signal and mark that model modified.
        if (part.ParentStep.ParentModel.IsRenderedAsSubModel &&
            part.ParentStep.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
        {
            if (m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                _signalBus.TryFire(new PartAddedSignal(part));
                part.ParentStep.ParentModel.notifyModified();
            }

            return null;
        }

        // An empty model marked as parsed gives the later reads of Model.Bounds and
        // Model.TotalBricks a value to work with.
        if (part.Model == null)
        {
            part.Model = new LDrawModel();
            part.Model.IsParsed = true;
        }

        if (partPrefab == null)
        {
            partPrefab = Resources.Load("Part") as GameObject;
        }

        // Parented to this transform, so ClearAllObjects and the reload path remove every part by
        // destroying this object's children.
        GameObject gameObj = Instantiate(partPrefab, this.transform);
        // For example, part "3001.dat" with color code 4 is named "3001.dat_4".
        gameObj.name = part.PartName + "_" + part.ColorCode;

        gameObj.transform.localScale = part.Scale;
        gameObj.transform.SetLocalPositionAndRotation(part.Position, part.Rotation);

        DrawableElement drawableElement = gameObj.GetComponent(typeof(DrawableElement)) as DrawableElement;

        drawableElement.Draw(part, part.ColorCode, true, true, false, true, null);
        drawableElement.UpdateFromPartTransform();

        // Dictionary.Add throws on a duplicate key, so the same part must not be added twice to
        // the active map.
        ldrawPartToDrawableElementDic.Add(part, drawableElement);

        // During a bulk load, PartAddedSignal is not fired for each part.
        if (m_isOpenOrLoadModelIsCompleted)
        {
            _signalBus.TryFire(new PartAddedSignal(part));
        }

        // part 가 선택되어 있는 경우 선택 표시를 해준다.
        if (part.IsSelected && part.onSelectionStateChanged != null)
        {
            part.onSelectionStateChanged(part);
        }

        // Part transformed local bounds 와 이전까지의 bounds를 합친다.
        var modelBounds = part.Model.Bounds;
        // Only the model bounds' min and max corners are transformed, and the result is the box
        // spanning those two points. For example, bounds from (0,0,0) to (1,1,1) with a
        // translation of (10,0,0) give a box from (10,0,0) to (11,1,1).
        var partBounds = new Bounds(part.TransformMatrix.MultiplyPoint(modelBounds.min), Vector3.zero);
        partBounds.Encapsulate(part.TransformMatrix.MultiplyPoint(modelBounds.max));

        if (m_modelBounds.size.x == 0) // 처음으로 초기화
        {
            m_modelBounds = partBounds;
        }
        else // 합침
        {
            m_modelBounds.Encapsulate(partBounds);
        }

        return gameObj;
    }

    /// <summary>
    /// Called from Start; OnDestroy removes the same handlers. BuildModeFullyLoadedSignal is
    /// subscribed in Init instead. The recent widget is created only when it is not hidden and none
    /// exists yet.
    /// </summary>
    void initEventHandler()
    {
        _preferences.Appearance.BackGroundColor.ValueChanged += OnViewportBackgroundColorChanged;
        _preferences.Appearance.RenderingQuality.ValueChanged += OnRenderingQualityChanged;

        _loadedFileService.FileChanged += OnActiveModelModified;
        _loadedFileService.ActiveModelChanged += OnActiveModelModified;

        SubModelEditingManager.Instance.EditingSubModelChanged += EditingSubModelChanged;

        if (_recentWidgetPreferences.IsHidden.Value == false)
        {
            if (RecentWidget.Current == null)
            {
                _recentWidgetFactory.Create();
            }
        }

        _preferences.Appearance.UseMaxFrameRate60.ValueChanged += HandleMaxFrameRateChanged;
        _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
        _signalBus.Subscribe<AllFilesClosedSignal>(ClearAllObjects);
        _signalBus.Subscribe<FileLoadingSignal>(HandleOnPrepareOpenLDrawFile);
        _signalBus.Subscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
    }

    /// <summary>
    /// Runs on FileLoadingSignal. It resets the file map, reinstalls it as the active map, marks
    /// preparation as started and shows the progress box before parsing begins.
    /// </summary>
    private void HandleOnPrepareOpenLDrawFile()
    {
        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_isOnPreparingOpenLDrawFile = true;
        ProgressBox.Instance(!m_isNeedReLoad, true);
        ProgressBox.current.Text = "Parsing a file...";
    }

    void ClearAllObjects()
    {
        if (this.transform.childCount != 0)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // this loop and every index stays valid.
            for (int i = 0; i < this.transform.childCount; i++)
            {
                GameObject.Destroy(this.transform.GetChild(i).gameObject);
            }
            // This clears the active map, which may be a nested SubPartToDeMap; the file map is
            // cleared separately below.
            Current.LDrawPartToDrawableElementDic.Clear();
        }

        _referenceImageRoot.ClearAllReferenceImages();

        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_loadCompletedPartsCount = 0;
        m_isOnPreparingOpenLDrawFile = false;
    }

    /// <summary>
    /// TryUnsubscribe is used so teardown does not fail when a handler was never subscribed. The
    /// palette folder is written out on destroy as well as on quit.
    /// </summary>
    private void OnDestroy()
    {
        _preferences.Appearance.BackGroundColor.ValueChanged -= OnViewportBackgroundColorChanged;
        _preferences.Appearance.RenderingQuality.ValueChanged -= OnRenderingQualityChanged;

        _loadedFileService.FileChanged -= OnActiveModelModified;
        _loadedFileService.ActiveModelChanged -= OnActiveModelModified;

        SubModelEditingManager.Instance.EditingSubModelChanged -= EditingSubModelChanged;

        _preferences.Appearance.UseMaxFrameRate60.ValueChanged -= HandleMaxFrameRateChanged;
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
        _signalBus.TryUnsubscribe<AllFilesClosedSignal>(ClearAllObjects);
        _signalBus.TryUnsubscribe<FileLoadingSignal>(HandleOnPrepareOpenLDrawFile);
        _signalBus.TryUnsubscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
        _signalBus.TryUnsubscribe<BuildModeFullyLoadedSignal>(HandleBuildModeFullyLoaded);

        _paletteDatabase.WriteFolderToLocal();
    }

    /// <summary>
    /// Progress updates only reach a progress box that already exists; none is created here.
    /// </summary>
    private void OnFileLoadingProgressChanged(FileLoadingProgressChangedSignal signal)
    {
        if (ProgressBox.current != null)
        {
            ProgressBox.current.CurrentCount = signal.Progress;
            ProgressBox.current.TotalCount = signal.Total;
            ProgressBox.current.Text = signal.Text;
        }
    }

    /// <summary>
    /// Handles both FileChanged and ActiveModelChanged. It drops queued parts and the accumulated
    /// bounds, and leaves the actual rebuild to the next Update.
    /// </summary>
    void OnActiveModelModified()
    {
        ldrawPartToDrawableElementDicForFile.Clear();
        LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_isNeedOpenOrReLoadActiveModel = true;
        waitingPartToAddList.Clear();
        m_modelBounds.size = Vector3.zero;
    }

    /// <summary>
    /// Applies the quality level to Unity and to the path library, then empties the model library.
    /// It also invalidates the sub-part models of every submodel in every open file, so the rebuild
    /// requested through m_isNeedReLoad re-creates the geometry.
    /// </summary>
    void OnRenderingQualityChanged(int prevValue, int newValue)
    {
        QualitySettings.SetQualityLevel(newValue);
        _ldrawPathLibrary.LibraryMode = newValue;
        ModelLibrary.Instance.ClearModelLibrary();
        m_isNeedReLoad = true;

        foreach (var modelFile in _tabbarManager.OpenedLDrawFileList)
        {
            foreach (var model in modelFile.SubModels)
            {
                model.InvalidateSubPartsModel();
            }
        }
    }

    private void OnViewportBackgroundColorChanged(Color prevColor, Color newColor)
    {
        foreach (var viewport in _viewportsManager.ViewportList)
        {
            viewport.reConfigureBackgroundColor();
        }
    }

    void HandleBuildModeFullyLoaded()
    {
        _hasReceivedFullyLoadedSignal = true;
    }

    void Start()
    {
        initEventHandler();
        // The same value is passed as both the old and the new value, to apply the stored quality
        // at startup.
        OnRenderingQualityChanged(_preferences.Appearance.RenderingQuality.Value,
            _preferences.Appearance.RenderingQuality.Value);

        // Overwrites the true value set by OnRenderingQualityChanged. A fresh launch therefore
        // does not reload, while a scene entered with a file already loaded does.
        m_isNeedReLoad = m_isModeChange;
    }

    /// <summary>
    /// Replaces the set's contents rather than merging. Passing an empty collection leaves an empty
    /// set, which the enable pass treats as no filter.
    /// </summary>
    public void SetToEnableParts(ICollection<LDrawPart> parts)
    {
        if (_enabledPartsSet != null)
        {
            _enabledPartsSet.Clear();
        }
        else
        {
            _enabledPartsSet = new HashSet<LDrawPart>();
        }

        foreach (LDrawPart part in parts)
        {
            _enabledPartsSet.Add(part);
        }

        _OnEditingSubModelChanged();
    }

    /// <summary>
    /// Does nothing when no filter is active, so the enable pass is not re-run needlessly.
    /// </summary>
    public void ClearEnableParts()
    {
        if (_enabledPartsSet == null || _enabledPartsSet.Count == 0)
        {
            return;
        }

        _enabledPartsSet.Clear();

        _OnEditingSubModelChanged();
    }

    /// <summary>
    /// When the filter was non-empty, the enable pass runs twice, once inside ClearEnableParts and
    /// once here; otherwise it runs once.
    /// </summary>
    void EditingSubModelChanged()
    {
        ClearEnableParts();
        _OnEditingSubModelChanged();
    }

    /// <summary>
    /// Chooses which dictionary becomes the active map and which elements are enabled. The three
    /// cases are no submodel editing, submodel editing along EditingPartHistoryList, and assembly
    /// editing inside either of those.
    /// </summary>
    void _OnEditingSubModelChanged()
    {
        List<LDrawPart> partList = SubModelEditingManager.Instance.EditingPartHistoryList;
        HashSet<LDrawPart> incomingPartSet = _enabledPartsSet;
        if (incomingPartSet != null && incomingPartSet.Count == 0)
        {
            incomingPartSet = null;
        }

        // Outside submodel editing the file map is active. When an assembly is being edited, only
        // its element is enabled and its SubPartToDeMap becomes the active map.
        if (SubModelEditingManager.Instance.EditingPart == null) //Not Editing
        {
            LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

            if (_assemblyManager.EditingPart != null)
            {
                foreach (var pair in ldrawPartToDrawableElementDicForFile)
                {
                    var part = pair.Key;
                    var drawableElement = pair.Value;

                    if (drawableElement == null)
                        continue;

                    if (part == _assemblyManager.EditingPart)
                    {
                        drawableElement.UpdateEnableState(DrawableElementState.Enable, null);
                        LDrawPartToDrawableElementDic = drawableElement.SubPartToDeMap;
                    }
                    else
                    {
                        drawableElement.UpdateEnableState(DrawableElementState.Disable, null);
                    }
                }
            }
            else // Not Editing Assembly
            {
                // With no editing at all, every top-level element is enabled, narrowed by the
                // optional filter set.
                foreach (var drawableElement in ldrawPartToDrawableElementDicForFile.Values)
                {
                    drawableElement.UpdateEnableState(DrawableElementState.Enable, null, incomingPartSet);
                }
            }
        }
        else if (partList != null)
        {
            Dictionary<LDrawPart, DrawableElement> workingPartToDeMap = ldrawPartToDrawableElementDicForFile;
            for (int i = 0; i < partList.Count; i++)
            {
                foreach (LDrawPart part in workingPartToDeMap.Keys)
                {
                    if (part == partList[i])
                    {
                        workingPartToDeMap = workingPartToDeMap[part].SubPartToDeMap;
                        break;
                    }
                }

                LDrawPartToDrawableElementDic = workingPartToDeMap;
            }

            // partList[0] is the top-level part at the root of the path. Only its element is
            // enabled, and the whole path is passed down so nested levels can be enabled in turn.
            if (_assemblyManager.EditingPart == null) // Cam Level Editing(Sub-model Editing)
            {
                foreach (var pair in ldrawPartToDrawableElementDicForFile)
                {
                    var part = pair.Key;
                    var drawableElement = pair.Value;

                    if (drawableElement == null)
                        continue;

                    if (part == partList[0])
                    {
                        drawableElement.UpdateEnableState(DrawableElementState.Enable, partList, incomingPartSet);
                    }
                    else
                    {
                        drawableElement.UpdateEnableState(DrawableElementState.Disable, null, null);
                    }
                }
            }
            else   // Editing Assembly
            {
                foreach (var pair in ldrawPartToDrawableElementDicForFile)
                {
                    var part = pair.Key;
                    var drawableElement = pair.Value;

                    if (drawableElement == null)
                        continue;

                    drawableElement.UpdateEnableState(DrawableElementState.Disable, null, null);
                }

                // Reassigning the property inside this loop changes only the field. The
                // enumeration continues over the map captured when the loop began.
                foreach (var pair in LDrawPartToDrawableElementDic)
                {
                    var part = pair.Key;
                    var drawableElement = pair.Value;

                    if (drawableElement == null)
                        continue;

                    if (part == _assemblyManager.EditingPart)
                    {
                        drawableElement.UpdateEnableState(DrawableElementState.Enable, null, null);
                        LDrawPartToDrawableElementDic = drawableElement.SubPartToDeMap;
                    }
                    else
                    {
                        drawableElement.UpdateEnableState(DrawableElementState.Disable, null);
                    }
                }
            }
        }

        // Collision state is recomputed once, after all enable states have changed.
        DrawableElement.UpdateCollisionStateGlobal();
    }

    /// <summary>
    /// Logs an analytics label such as "NotifyCompleteOpenModel: 120" for an active model with 120
    /// bricks, or just the method name when there is no file. It then clears the open directory
    /// path and fires FileFullyLoadedSignal.
    /// </summary>
    void NotifyCompleteOpenModel(LDrawFile loadedFile)
    {
        string eventPlacement = string.Empty;
        var placement = loadedFile?.ActiveModel.TotalBricks.ToString() ?? string.Empty;
        if (string.IsNullOrEmpty(placement))
        {
            eventPlacement = nameof(NotifyCompleteOpenModel);
        }
        else
        {
            eventPlacement = $"{nameof(NotifyCompleteOpenModel)}: {placement}";
        }
        _studioAnalyticsService.LogAction(eventPlacement);

        _ldrawPathLibrary.CurrentOpenDirectoryPath = null;

        _signalBus.TryFire<FileFullyLoadedSignal>();
    }

    /// <summary>
    /// The dictionaries are created here so the map exists before any handler can add to it. When a
    /// file is already loaded, preference loading is skipped and the instance is marked as a mode
    /// change.
    /// </summary>
    void Awake()
    {
        ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, DrawableElement>();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_modelBounds.size = Vector3.zero;
        mainThread = Thread.CurrentThread;
        if (_loadedFileService.LoadedFile != null)
        {
            Current = this;
            m_isModeChange = true;
            return;
        }
        try
        {
            _preferences.LoadAll();
            if (Application.platform != RuntimePlatform.OSXEditor &&
                Application.platform != RuntimePlatform.WindowsEditor)
            {
                // In built players the flag is set at startup. It is cleared only on the allowed
                // quit path of OnApplicationQuit, so it stays true if the process ends some other
                // way.
                _preferences.BelleMexConfig.IsCrashed = true;
            }

            // Assigning the property to itself runs its setter with the modified object.
            _preferences.BelleMexConfig = _preferences.BelleMexConfig;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        Current = this;
    }
    /// <summary>
    /// Zenject injection entry point. The connectivity and collider services are kept in static
    /// fields because the static OnApplicationFocus_static uses them.
    /// </summary>
    [Inject]
    public void Init(BelleMex belleMex,
        BelleMexWrapper belleMexWrapper,
        PaletteDataBase paletteDatabase,
        IHomeScreenPresenter.Factory homeScreenFactory,
        Preferences preferences,
        IRecentWidgetPreferences recentWidgetPreferences,
        AssemblyManager assemblyManager,
        IColliderDatabaseService colliderDatabaseService,
        IConnectivityDatabaseService connectivityDatabaseService,
        IStudioAnalyticsService studioAnalyticsService,
        TabbarManager tabbarManager,
        LocalRepository localRepository,
        IColorLibrary colorLibrary,
        StudioPathInfoManager studioPathInfoManager,
        StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory,
        RecentWidget_Factory recentWidgetFactory,
        ILoadedFileService loadedFileService,
        ILoadedFileServiceSetter loadedFileServiceSetter,
        IFileLoadingService fileLoadingService,
        SignalBus signalBus,
        INPSService npsService,
        LDrawPathLibrary ldrawPathLibrary,
        IViewStack viewStack,
        IFeatureFlags featureFlags,
        ViewportsManager viewportsManager,
        IAsyncLDrawModelFlatteningService flatteningService)
    {
        Current = this;
        _belleMex = belleMex;
        _belleMexWrapper = belleMexWrapper;
        _paletteDatabase = paletteDatabase;
        _homeScreenFactory = homeScreenFactory;
        _preferences = preferences;
        _recentWidgetPreferences = recentWidgetPreferences;
        _assemblyManager = assemblyManager;
        s_ConnectivityDatabaseService = connectivityDatabaseService;
        s_ColliderDatabaseService = colliderDatabaseService;
        _studioAnalyticsService = studioAnalyticsService;
        _tabbarManager = tabbarManager;
        _localRepository = localRepository;
        _colorLibrary = colorLibrary;
        _studioPathInfoManager = studioPathInfoManager;
        _cachedApplicationDataDirectory = cachedApplicationDataDirectory.Path;
        _recentWidgetFactory = recentWidgetFactory;
        _loadedFileService = loadedFileService;
        _loadedFileServiceSetter = loadedFileServiceSetter;
        _fileLoadingService = fileLoadingService;
        _signalBus = signalBus;
        _npsService = npsService;
        _ldrawPathLibrary = ldrawPathLibrary;
        _viewStack = viewStack;
        _featureFlags = featureFlags;
        _viewportsManager = viewportsManager;
        _flatteningService = flatteningService;
        _signalBus.Subscribe<BuildModeFullyLoadedSignal>(HandleBuildModeFullyLoaded);
    }

    private BelleMex _belleMex;
    private BelleMexWrapper _belleMexWrapper;
    private PaletteDataBase _paletteDatabase;
    private IHomeScreenPresenter.Factory _homeScreenFactory;
    private Preferences _preferences;
    private IRecentWidgetPreferences _recentWidgetPreferences;
    private AssemblyManager _assemblyManager;
    private static IConnectivityDatabaseService s_ConnectivityDatabaseService;
    private static IColliderDatabaseService s_ColliderDatabaseService;
    private IStudioAnalyticsService _studioAnalyticsService;
    private TabbarManager _tabbarManager;
    private LocalRepository _localRepository;
    private StudioPathInfoManager _studioPathInfoManager;
    private string _cachedApplicationDataDirectory;
    private RecentWidget_Factory _recentWidgetFactory;
    private ILoadedFileService _loadedFileService;
    private ILoadedFileServiceSetter _loadedFileServiceSetter;
    private IFileLoadingService _fileLoadingService;
    private SignalBus _signalBus;
    private IColorLibrary _colorLibrary;
    private INPSService _npsService;
    private LDrawPathLibrary _ldrawPathLibrary;
    private IViewStack _viewStack;
    private IFeatureFlags _featureFlags;
    private ViewportsManager _viewportsManager;
    private IAsyncLDrawModelFlatteningService _flatteningService;

    /// <summary>
    /// The flag is set before Quit, so the exit routine started from OnApplicationQuit skips the
    /// NPS invitation.
    /// </summary>
    private void launchPatcherAndExit()
    {
        StudioLauncherUtility.LaunchPatcher();
        IsGoingToLaunchPather = true;
        Application.Quit();
    }

    /// <summary>
    /// The flag guards against starting a second exit routine while one is already running.
    /// </summary>
    public void ExitStudio()
    {
        if (IsOnExitRoutine == false)
        {
            IsOnExitRoutine = true;
            StartCoroutine(ApplicationExitRoutine());
        }
    }

    void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Closes the open files from last to first, one per frame, then quits or first shows the NPS
    /// invitation. Setting IsOnExitRoutine to false at any yield stops the routine.
    /// </summary>
    private IEnumerator ApplicationExitRoutine()
    {
        _signalBus.Fire(new TryingToQuitSignal());

        GameObject goPanelForOverlay = GameObject.Find("PanelForOverlay");
        if (goPanelForOverlay != null)
        {
            NGUITools.DestroyChildren(goPanelForOverlay.transform);
        }

        GameObject goPanelForOverlayDepth1 = GameObject.Find("PanelForOverlayDepth1");
        if (goPanelForOverlayDepth1 != null)
        {
            NGUITools.DestroyChildren(goPanelForOverlayDepth1.transform);
        }

        // Without a tab bar there is nothing to close, so the application quits at once.
        if (Tabbar.Current == null)
        {
            IsOnExitRoutine = false;
            SetAllowQuitAndQuit();
            yield break;
        }

        Dictionary<LDrawFile, Tabbar_TabItem> tabMap = Tabbar.Current.OpenedTabMap;
        List<LDrawFile> openedLDrawFileList = _tabbarManager.OpenedLDrawFileList;

        LDrawFile prevFile = null;
        while (openedLDrawFileList.Count != 0)
        {
            if (IsOnExitRoutine == false)
            {
                yield break;
            }

            LDrawFile targetFile = openedLDrawFileList[openedLDrawFileList.Count - 1];

            // A single remaining unmodified file is left open rather than removed from the list.
            if (openedLDrawFileList.Count == 1 && (!targetFile.IsModified))
            {
                break;
            }

            // While the file handled in the previous pass is still last in the list, the routine
            // only waits a frame instead of acting on it again.
            if (prevFile != null && targetFile == prevFile)
            {
                yield return null;
                continue;
            }

            // Unmodified files are removed from the list directly. Modified ones are focused, and
            // their tab is closed one frame later.
            if (targetFile.IsModified == false)
            {
                openedLDrawFileList.Remove(targetFile);
            }
            else
            {
                tabMap[targetFile].OnClick();

                yield return null;

                tabMap[targetFile].close();
            }

            prevFile = targetFile;

            yield return null;
        }

        if (IsOnExitRoutine == false)
        {
            yield break;
        }
        
        // Waits one more frame before the final quit decision.
        yield return null;

        // The invitation's callback completes the quit, so the quit waits until the invitation is
        // done.
        if (_preferences.NPSConfig.IsShowInvitationDialog && !IsGoingToLaunchPather && _hasReceivedFullyLoadedSignal && _featureFlags.GetFlag(OptionalFeature.Nps))
        {
            _npsService.ShowInvitation(SetAllowQuitAndQuit);
        }
        else
        {
            SetAllowQuitAndQuit();
        }
    }

    private void SetAllowQuitAndQuit()
    {
        isAllowQuit = true;
        Quit();
    }

    /// <summary>
    /// The first quit request is cancelled and turned into the exit routine. After
    /// SetAllowQuitAndQuit, the second request runs the shutdown branch. The analytics action is
    /// logged on both passes.
    /// </summary>
    void OnApplicationQuit()
    {
        _studioAnalyticsService.LogAction(System.Reflection.MethodBase.GetCurrentMethod().Name);
        if (!isAllowQuit)
        {
            //intercept quit message
            Application.CancelQuit();

            ExitStudio();
        }
        else
        {
            var version = _localRepository.getVersionInfo();

            // A missing version is reported as "Quit: null".
            _studioAnalyticsService.ReportLaunch($"Quit: {version?.version.ToString() ?? "null"}");

            _preferences.BelleMexConfig.IsCrashed = false;
            _preferences.BelleMexConfig = _preferences.BelleMexConfig;
            _preferences.SaveAll();

            _paletteDatabase.WriteFolderToLocal();

           
            if (CollaborationManager.current != null)
            {
                CollaborationManager.current.Close();
            }

            ModelLibrary.Instance.terminate();
            _studioAnalyticsService.Terminate();
            RenderManager.Instance.terminate();
            Debug.Log("Quit");
            // Auto-saved files are deleted only when BuildModeFullyLoadedSignal was received
            // during this run.
            DeleteAutoSavedModelFiles();
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Re-applies the focused frame-rate configuration without reloading custom parts.
    /// </summary>
    void HandleMaxFrameRateChanged(bool prevValue, bool newValue)
    {
        OnApplicationFocus_static(true, false);
    }

    public void OnApplicationFocus(bool isFocused)
    {
        OnApplicationFocus_static(isFocused);
    }

    /// <summary>
    /// Unfocused, all UI camera events are ignored and the unfocused frame rate is applied. Custom
    /// parts, their palette and their physics are reloaded only on gaining focus when the library
    /// reports an update.
    /// </summary>
    public static void OnApplicationFocus_static(bool isFocused, bool updateCustomParts = true)
    {
        UICamera.ignoreAllEvents = !isFocused;

        Preferences.Instance.ConfigureTargetFrameRate(isFocused);
        if(updateCustomParts & isFocused && LDrawPathLibrary.Instance.IsCustomPartsUpdated())
        {
            LDrawPathLibrary.Instance.LoadCustomParts();
            PaletteDataBase.Instance.LoadCustomPartsPalette();
            s_ConnectivityDatabaseService.LoadCustomPhysics();
            s_ColliderDatabaseService.LoadCustomPhysics();
        }         
    }

    /// <summary>
    /// Follows the same submodel rule as addPart. Parts of a non-active rendered submodel only
    /// produce a signal, and only after loading while editing. Other parts have their element
    /// destroyed before PartRemovedSignal fires.
    /// </summary>
    void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
    {
        if (primitive is not LDrawPart primitivePart)
        {
            return;
        }

        if (step.ParentModel.IsRenderedAsSubModel && step.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
        {
            if (m_isOpenOrLoadModelIsCompleted)
            {
                if (SubModelEditingManager.Instance.EditingPart != null || _assemblyManager.EditingPart != null)
                {
                    _signalBus.TryFire(new PartRemovedSignal(step, primitive as LDrawPart));
                }
            }

            return;
        }

        if (ldrawPartToDrawableElementDic.TryGetValue(primitivePart, out var drawableElement))
        {
            Destroy(drawableElement.gameObject);

            // The entry is removed from the active map only outside submodel editing.
            if (SubModelEditingManager.Instance.EditingPart == null) //Not Editing Submodel
            {
                ldrawPartToDrawableElementDic.Remove(primitivePart);
            }
        }

        _signalBus.TryFire(new PartRemovedSignal(step, primitivePart));
    }

    /// <summary>
    /// Only ".ldr" files directly in the auto-save directory are removed. A failed delete is logged
    /// and the rest are still tried.
    /// </summary>
    void DeleteAutoSavedModelFiles()
    {
        if (_hasReceivedFullyLoadedSignal && Directory.Exists(_studioPathInfoManager.AutoSaveModelDirectory))
        {
            var modelFiles = Directory.GetFiles(_studioPathInfoManager.AutoSaveModelDirectory, "*.ldr");
            foreach (var modelFile in modelFiles)
            {
                try
                {
                    File.Delete(modelFile);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Each frame runs four phases in order: drain a batch of queued parts, detect load completion,
    /// handle an abort, and start a reload if one was requested.
    /// </summary>
    void Update()
    {
        m_timeFromStart = Time.time;

        _preferences.checkFullScreen();

        if (waitingPartToAddList.Count != 0)
        {
            // Parts that arrive outside a reload get a new progress box, and their brick count
            // starts from zero.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(false, false);

                m_loadCompletedPartsCount = 0;
            }

            // All four progress counters start from the bricks already completed in this load.
            int totalCount = m_loadCompletedPartsCount;
            int currentCount = m_loadCompletedPartsCount;
            int totalPartCount = m_loadCompletedPartsCount;
            int currentPartCount = m_loadCompletedPartsCount;

            tempList.Clear();
            // At most 200 parts are handled per frame. For example, 450 queued parts take three
            // frames with 200, 200 and 50, plus any parts re-queued along the way.
            if (waitingPartToAddList.Count > 200)
            {
                tempList.AddRange(waitingPartToAddList.GetRange(0, 200));
                waitingPartToAddList.RemoveRange(0, 200);
            }
            else
            {
                tempList.AddRange(waitingPartToAddList);
                waitingPartToAddList.Clear();
            }

            // Each part still left in the queue counts as one unit toward the totals.
            totalCount += waitingPartToAddList.Count;
            totalPartCount += waitingPartToAddList.Count;

            using (s_TempListLoopMarker.Auto())
            {
                for (int i = 0; i < tempList.Count; i++)
                {
                    var addedPart = addPart(tempList[i]);
                    if (addedPart != null)
                    {
                        if (ProgressBox.current != null)
                        {
                            var totalBricksCount = tempList[i].Model.TotalBricks;

                            // Completed bricks come from the model's TotalBricks. For example, a
                            // part whose model has 12 bricks adds 12.
                            m_loadCompletedPartsCount += totalBricksCount;

                            currentCount += totalBricksCount;
                            totalCount += totalBricksCount;
                            totalPartCount += totalBricksCount;
                            currentPartCount += totalBricksCount;
                        }
                    }
                    else
                    {
                        if (ProgressBox.current != null)
                        {
                            // For a part that was not placed, the load progress is added when its
                            // model is already in the model library; otherwise the part counts as
                            // 1.
                            if (ModelLibrary.Instance.IsModelLoaded(tempList[i].PartName))
                            {
                                tempList[i].Model.GetLoadProgress(out var current, out var total);
                                totalCount += current;
                                currentCount += total;
                                totalPartCount += current;
                            }
                            else
                            {
                                totalCount += 1;
                                totalPartCount += 1;
                            }
                        }
                    }
                }
            }

            if (ProgressBox.current != null)
            {
                // The text reads "Loading parts..." while the total is above the current count,
                // and "Rendering parts..." otherwise.
                if (totalCount > currentCount)
                {
                    ProgressBox.current.TotalCount = totalCount;
                    ProgressBox.current.CurrentCount = currentCount;
                    ProgressBox.current.Text = "Loading parts...";
                }
                else
                {
                    ProgressBox.current.TotalCount = totalPartCount;
                    ProgressBox.current.CurrentCount = currentPartCount;
                    ProgressBox.current.Text = "Rendering parts...";
                }
            }

            // Once the queue is empty, the brick count is kept for the completion check and the
            // progress box is finished.
            if (waitingPartToAddList.Count == 0)
            {
                _lastCompletedModelLoadedPartsCount = m_loadCompletedPartsCount;
                m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;

                if (ProgressBox.current != null)
                {
                    ProgressBox.current.Complete();
                }
            }
            else if (m_isOpenOrLoadModelIsCompleted == false && m_modelBounds.size.x > 0)
            {
                _signalBus.TryFire(new ModelBoundsUpdatedSignal(m_modelBounds));
            }
        }

        // Completion runs once per load. It needs the queue empty and preparation finished, so the
        // gap between FileLoadingSignal and the reload does not count as done.
        if (m_isOpenOrLoadModelIsCompleted == false && waitingPartToAddList.Count == 0 &&
            m_isOnPreparingOpenLDrawFile == false)
        {
            m_isOpenOrLoadModelIsCompleted = true;
            m_loadCompletedPartsCount = 0;
            // For example, an active model with 10 plain parts and one user-level submodel of 5
            // parts gives 15. If the last load counted a different number, an exception is built
            // and logged but not thrown.
            var loadedModelTotalBricksCount = _loadedFileService.LoadedFile?.ActiveModel != null ? GetTotalBricksIncludingAssemblies(_loadedFileService.LoadedFile.ActiveModel) : 0;
            if (_loadedFileService.LoadedFile?.ActiveModel != null && _lastCompletedModelLoadedPartsCount != loadedModelTotalBricksCount)
            {
                var parseIssue = new StringBuilder();

                parseIssue.AppendLine($"File {_loadedFileService.LoadedFile.ActiveModel.FileName} has loaded part count issue.");
                parseIssue.AppendLine($"Loaded part count: {_lastCompletedModelLoadedPartsCount}.");
                parseIssue.AppendLine($"Model total part count: {loadedModelTotalBricksCount}.");

                LastCompletedModelPartsCountException = new Exception(parseIssue.ToString());
                Debug.LogException(LastCompletedModelPartsCountException);
            }

            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete();
            }

            // Re-applies enable states, because every element was just created with its default
            // state.
            EditingSubModelChanged();

            if (_loadedFileService.LoadedFile != null)
            {
                NotifyCompleteOpenModel(_loadedFileService.LoadedFile);
            }

            // Collision setup is deferred by two frames through the coroutine.
            StartCoroutine(OnAfterCompleteOpenModelCo());

            // Resumes the render queue that the reload paused.
            if (RenderManager.Instance.IsQueuePausedByFileLoad)
            {
                RenderManager.Instance.IsQueuePausedByFileLoad = false;
                RenderManager.Instance.CheckAndResume_PauseQueueBy();
            }
        }

        // An abort matters only while a file is being prepared or loaded. It destroys the abort
        // objects, closes the tab, clears all objects, cancels loading and clears the loaded file.
        if(ProgressBox.current != null && ProgressBox.current.IsAborted)
        {
            if(m_isOnPreparingOpenLDrawFile || m_isOpenOrLoadModelIsCompleted == false)
            {
                m_isOpenOrLoadModelIsCompleted = true;
                waitingPartToAddList.Clear();

                // Exceptions in this block are logged, and the cleanup that follows still runs.
                try
                {
                    Tabbar.Current.OpenedTabMap.TryGetValue(_loadedFileService.LoadedFile, out Tabbar_TabItem currentTabItem);

                    for (int i = 0; i < abortGameObjectList.Count; i++)
                    {
                        Destroy(abortGameObjectList[i]);
                    }

                    abortGameObjectList.Clear();

                    if (currentTabItem)
                        currentTabItem.close(true);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }

                ProgressBox.current.Complete();

                ClearAllObjects();
                _fileLoadingService.CancelFileLoading();
                _loadedFileServiceSetter.ClearLoadedFile();

                // With no files left, the home screen is shown; otherwise the last opened tab is
                // activated.
                if(_tabbarManager.OpenedLDrawFileList.Count == 0)
                {
                    _signalBus.Fire(new AllFilesClosedSignal());
                    _homeScreenFactory.Create();
                }
                else
                {
                    Tabbar.Current.OpenedTabMap[_tabbarManager.OpenedLDrawFileList[_tabbarManager.OpenedLDrawFileList.Count - 1]].OnClick();
                }
            }
        }

        // A rebuild starts only when one of the two reload flags is set.
        if (m_isNeedOpenOrReLoadActiveModel == false && m_isNeedReLoad == false)
        {
            return;
        }

        // Resets all load state before queuing, so the completion phase will run again once the
        // new queue drains.
        m_isOpenOrLoadModelIsCompleted = false;
        m_isNeedOpenOrReLoadActiveModel = false;
        m_isOnPreparingOpenLDrawFile = false;
        _lastCompletedModelLoadedPartsCount = 0;
        LastCompletedModelPartsCountException = null;

        m_isNeedReLoad = false;
        ProgressBox.Instance(!m_isNeedReLoad, true);
        if (m_isNeedReLoad)
        {
            ProgressBox.current.Text = "Adjusting polygons...";
        }
        else
        {
            ProgressBox.current.Text = "Parsing a file...";
        }

        SelectionManager.Instance.clearSelection();
        // Existing part objects are destroyed and the active map cleared. Unused assets are then
        // unloaded and a garbage collection is forced.
        if (this.transform.childCount != 0)
        {
            NGUITools.DestroyChildren(this.transform);
            Current.LDrawPartToDrawableElementDic.Clear();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        _referenceImageRoot.ClearAllReferenceImages();

        // The render queue is paused and every step's primitives are queued. The objects
        // themselves are created across the following frames by the drain phase.
        if (_loadedFileService.LoadedFile != null)
        {
            if (RenderManager.Instance.IsQueuePausedByFileLoad == false)
            {
                RenderManager.Instance.PauseQueueByFileLoad();
            }

            foreach (var step in _loadedFileService.LoadedFile.ActiveModel.Steps)
            {
                AddPrimitives(step.SubPrimitives);
            }

            _referenceImageRoot.LoadReferenceImagesFromOpenFile();
        }
    }

    /// <summary>
    /// Counts user-level submodels by recursing into their steps; every other part counts as 1. A
    /// null model gives 0.
    /// </summary>
    private int GetTotalBricksIncludingAssemblies(LDrawModel model)
    {
        if (model == null)
        {
            return 0;
        }

        var totalBricksCount = 0;

        foreach (var step in model.Steps)
        {
            foreach (var command in step.SubPrimitives.OfType<LDrawPart>())
            {
                var subPartModel = command.Model;
                if (subPartModel != null && subPartModel.IsUserLevelSubModel)
                {
                    totalBricksCount += GetTotalBricksIncludingAssemblies(command.Model);
                }
                else
                {
                    totalBricksCount += 1;
                }
            }
        }

        return totalBricksCount;
    }

    /// <summary>
    /// Two yields let two frames pass before collision is checked.
    /// </summary>
    private IEnumerator OnAfterCompleteOpenModelCo()
    {
        yield return null;
        yield return null;

        CheckUseCollision();
    }

    /// <summary>
    /// Only unselected parts in the active map have collision reset; selected parts keep their
    /// current state.
    /// </summary>
    public void CheckUseCollision()
    {
        foreach (KeyValuePair<LDrawPart, DrawableElement> pair in ldrawPartToDrawableElementDic)
        {
            // 선택되어 있진 않은 Part들은 여기서 처리된다
            if (pair.Key.IsSelected == false)
                pair.Value.SetUseCollisionRecursively(null);
        }

        DrawableElement.UpdateCollisionStateGlobal();
    }

}
