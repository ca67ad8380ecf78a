/*
 * Keeps the step editor's scene in line with the active LDraw model. Parts to show are queued in
 * waitingPartToAddList, and Update drains that queue once per frame. Each ready part becomes a
 * child GameObject with an Ins_DrawableElement and is recorded in the part-to-element dictionary.
 * Parts whose geometry is not yet flattened or loaded return to the queue for later frames, while
 * a progress box reports the load and can abort it. Step and model events from Ins_StepEditor and
 * SignalBus signals feed the same queue and dictionary, and a model change schedules a full reload
 * on the next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using Services.LDraw;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Presentation.World;
using UnityEngine;
using Zenject;

using Studio.Application.Signals.FileState;
using Script.StudioZenject.Signals.Model;

public class Ins_GameWorldForStepEditor : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed.
    /// </summary>
    public static Ins_GameWorldForStepEditor Current;
    
    private BelleMex _belleMex;
    private ILoadedFileService _loadedFileService;
    private SelectionManager _selectionManager;
    private SignalBus _signalBus;

    #region 용법 참조(prefab 대신하기 등)

    /// <summary>
    /// The step whose visibility was last pushed to every element; HandleCurrentStepChanged skips
    /// work when the current step equals it, and Update resets it to null so the next refresh
    /// always runs.
    /// </summary>
    private LDrawStep lastHandledCurrentStep;
    /// <summary>
    /// The dictionary in use; the constructor, HandleCloseAll and OnActiveModelModified point it
    /// back at the per-file dictionary, while the public property can swap in another one.
    /// </summary>
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDic;
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, Ins_DrawableElement>();

    /// <summary>
    /// Raised by OnActiveModelModified and consumed by the next Update, which clears the scene and
    /// queues the whole active model.
    /// </summary>
    public bool m_isNeedOpenOrReLoadActiveModel = false;
    public bool m_isOnPreparingOpenLDrawFile = false;

    /// <summary>
    /// Running brick count for the progress box, kept across frames while the queue drains and
    /// reset to zero when a load finishes or aborts, or when a new progress box is created.
    /// </summary>
    private int m_loadCompletedPartsCount = 0;
    #endregion // 용법 참조

    /// <summary>
    /// False from the start of a reload until the queue is empty and no file is being prepared;
    /// while false, onAddedPart is not raised and removals inside non-active submodels are not
    /// reported.
    /// </summary>
    private bool m_isOpenOrLoadModelIsCompleted = true;

    /// <summary>
    /// Scratch buffer reused each frame to snapshot the queue, so addPart can put deferred parts
    /// back into waitingPartToAddList while tempList is being walked.
    /// </summary>
    private List<LDrawPart> tempList = new List<LDrawPart>();
    public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();

    private Ins_GameWorldForStepEditor() {
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
    }

    public delegate void LDrawPartDelegate(LDrawPart part);
    public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

    public LDrawPartDelegate onAddedPart;
    public LDrawStepLDrawPartDelegate onRemovedPart;

    public Dictionary<LDrawPart, Ins_DrawableElement> LDrawPartToDrawableElementDic
    {
        get { return ldrawPartToDrawableElementDic; }
        set { ldrawPartToDrawableElementDic = value; }
    }

    public bool IsOnOpenOrLoadingModel
    {
        get { return !m_isOpenOrLoadModelIsCompleted; }
    }

    /// <summary>
    /// Only LDrawPart primitives are queued and other primitive kinds are dropped; nothing is built
    /// here, as Update picks the queue up on the next frame.
    /// </summary>
    public void AddPrimitives (IReadOnlyCollection<LDrawPrimitive> primitiveList)
    {
        waitingPartToAddList.AddRange(primitiveList.OfType<LDrawPart>());
    }

    /// <summary>
    /// Builds the scene object for one part, or returns null when none is built: for a part without
    /// a step, for a part put back in the queue because its geometry is not ready, and for a part
    /// inside a saved submodel that is not the active model, which is only reported through
    /// onAddedPart.
    /// </summary>
    public GameObject addPart (LDrawPart part)
    {
        if (part.ParentStep == null) return null;
        
        // A null Model passes the middle test, since null == false is false, and gets an empty
        // parsed placeholder model further down; a model without physical info, or an unflattened
        // part or source file, sends the part back to the queue for a later frame.
        if (!_flatteningService.RequestAndCheckModelFlattening(part.PartName) ||
            part.Model?.IsFullyLoadedWithPhysicalInfo == false ||
            (!string.IsNullOrEmpty(part.Model?.OriginalFilename) && !_flatteningService.RequestAndCheckModelFlattening(part.Model.OriginalFilename)))
        {
            waitingPartToAddList.Add(part);
            return null;
        }
        // Parts of saved submodels other than the active model get no GameObject here; listeners
        // are told only once loading is complete.
        if (part.ParentStep.ParentModel.IsSavedAsSubModel &&
            (part.ParentStep.ParentModel != Ins_StepEditor.Current.ActiveModel))
        {
            if (onAddedPart != null && m_isOpenOrLoadModelIsCompleted)
                onAddedPart(part);
            return null;
        }

        if (part.Model == null)
        {
            part.Model = new LDrawModel();
            part.Model.IsParsed = true;
        }
        // The element is made a child of this transform, which is what HandleCloseAll and Update
        // rely on when they destroy every child to clear the scene.
        GameObject go = GameObject.Instantiate(partPrefab);
        go.name = part.PartName + "_" + part.ColorCode;
        go.transform.SetParent(transform);
        Ins_DrawableElement de = go.GetComponent(typeof(Ins_DrawableElement)) as Ins_DrawableElement;
        de.IsForStepEditor = true;
        de.State = DrawableElementState.InstructionStep;
        de.Draw(part);
        de.UpdateFromPartTransform();
        // Dictionary.Add throws if the same part is added again while its entry is still present.
        ldrawPartToDrawableElementDic.Add(part, de);
        // During a bulk load this callback is held back; Update instead refreshes every element
        // once the queue is empty.
        if (onAddedPart != null && m_isOpenOrLoadModelIsCompleted)
            onAddedPart(part);
        // Reapplies selection state for a part that was already selected before its element
        // existed.
        if (part.IsSelected && part.onSelectionStateChanged != null) {
            part.onSelectionStateChanged(part);
		}
        return go;
    }

    private void HandleCloseAll ()
    {
        // Remove all parts from the world, along with any cached data for part selection.
        if(transform.childCount != 0) {
            // Destroy is deferred to the end of the frame, so childCount stays the same during the
            // loop and indexing by i reaches every child.
            for (int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            LDrawPartToDrawableElementDic.Clear();
        }
        // Both dictionaries are emptied and the active reference is pointed back at the per-file
        // one, so a dictionary swapped in through the property does not outlive the close.
        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_loadCompletedPartsCount = 0;
        m_isOnPreparingOpenLDrawFile = false;
    }

    private void HandleCurrentStepChanged ()
    {
        // Repeated notifications for the same step are ignored here, unlike
        // HandleCurrentStepModified, which always refreshes because the step's contents may have
        // changed.
        if (lastHandledCurrentStep == Ins_StepEditor.Current.CurrentStep)
            return;
        lastHandledCurrentStep = Ins_StepEditor.Current.CurrentStep;
        foreach (Ins_DrawableElement de in ldrawPartToDrawableElementDic.Values)
            de.HandleCurrentStepChanged(Ins_StepEditor.Current.CurrentStep, false);

    }

    private void HandleCurrentStepModified()
    {
        lastHandledCurrentStep = Ins_StepEditor.Current.CurrentStep;
        foreach (Ins_DrawableElement de in ldrawPartToDrawableElementDic.Values)
            de.HandleCurrentStepChanged(Ins_StepEditor.Current.CurrentStep, false);
    }

    /// <summary>
    /// Called from Start, with the matching removals in OnDestroy; onActiveModelChanged is routed
    /// to OnActiveModelModified, which only schedules the reload for Update.
    /// </summary>
    private void initEventHandler()
    {
        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
        EventDelegate.Add(Ins_StepEditor.onCurrentStepModified, HandleCurrentStepModified);
        EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnActiveModelModified);
    }

    private void OnDestroy()
    {
        if (_belleMex != null)
        {
            // Unsubscribing from FileChanged depends on _belleMex having been injected, not on
            // _loadedFileService.
            _loadedFileService.FileChanged -= OnActiveModelModified;
        }
        EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnActiveModelModified);
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepModified, HandleCurrentStepModified);
        _signalBus.TryUnsubscribe<ColorMapChangedSignal>(OnColorMapChanged);
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
        _signalBus.TryUnsubscribe<AllFilesClosedSignal>(HandleCloseAll);
        _signalBus.TryUnsubscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
        Current = null;
    }

    /// <summary>
    /// Mirrors the loader's progress into the progress box only when one is open; otherwise the
    /// signal has no effect.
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
    /// Only the dictionary is cleared here; the old GameObjects remain until the next Update
    /// destroys the children, and the queue is emptied so parts of the previous model are not built
    /// into the new scene.
    /// </summary>
    private void OnActiveModelModified()
    {
        ldrawPartToDrawableElementDicForFile.Clear();
        LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_isNeedOpenOrReLoadActiveModel = true;

        waitingPartToAddList.Clear();
    }

    void Awake ()
    {
        Current = this;
    }

    void Start()
    {
        initEventHandler();
    }

    private void Update()
    {
        // Nothing is built or reloaded while no file is loaded, even if the queue or the reload
        // flag is set.
        if (_loadedFileService.LoadedFile == null) return;
        if (waitingPartToAddList.Count != 0)
        {
            // A newly opened progress box starts the brick count from zero.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(false, false, 13, null);
                m_loadCompletedPartsCount = 0;
            }

            int counter = m_loadCompletedPartsCount;
            int totalParts = m_loadCompletedPartsCount;
            int loadCompletedPartsInQueue = m_loadCompletedPartsCount;
            int completedParts = m_loadCompletedPartsCount;

            // The queue is snapshotted and cleared before the pass, so any part addPart defers
            // lands in a fresh queue and is retried on the next frame rather than looping within
            // this one.
            tempList.Clear();
            tempList.AddRange(waitingPartToAddList);
            waitingPartToAddList.Clear();
            for (var i = 0; i < waitingPartToAddList.Count; i++)
            {
                if (ModelLibrary.Instance.IsModelLoaded(waitingPartToAddList[i].PartName, false, true))
                {
                    // count bricks in submodels
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.IsModelLoaded(waitingPartToAddList[i].PartName, false, true))
                        {
                            waitingPartToAddList[i].Model.GetLoadProgress(out var loadedPartsInQueue, out var partsInQueue);
                            counter += loadedPartsInQueue;
                            totalParts += partsInQueue;
                            loadCompletedPartsInQueue += loadedPartsInQueue;
                        }
                        else
                        {
                            counter++;
                            loadCompletedPartsInQueue ++;
                        }
                    }
                    
                    continue;
                }
                
                counter++;
                loadCompletedPartsInQueue ++;
            }

            // Each queued part is tried once per frame; a null result means it was skipped,
            // deferred or handled as a submodel part.
            for (var i = 0; i < tempList.Count; i++)
            {
                if (addPart(tempList[i]) != null)
                {
                    if (ProgressBox.current != null)
                    {
                        // Example: a built part whose model reports 12 total bricks raises
                        // m_loadCompletedPartsCount by 12, and the count keeps growing across
                        // frames until the load ends.
                        m_loadCompletedPartsCount += tempList[i].Model.TotalBricks;
                        completedParts += tempList[i].Model.TotalBricks;
                        totalParts += tempList[i].Model.TotalBricks;
                        loadCompletedPartsInQueue += tempList[i].Model.TotalBricks;
                        counter += tempList[i].Model.TotalBricks;
                    }
                    continue;
                }

                if (ProgressBox.current != null)
                {
                    if(ModelLibrary.Instance.IsModelLoaded(tempList[i].PartName, false, true))
                    {
                        tempList[i].Model.GetLoadProgress(out var loadedPartsInQueue, out var partsInQueue);
                        counter += loadedPartsInQueue;
                        totalParts += partsInQueue;
                        loadCompletedPartsInQueue += loadedPartsInQueue;
                    }
                    else
                    {
                        counter++;
                        loadCompletedPartsInQueue ++;
                    }
                }
            }

            // The queue is empty only when no part was deferred this frame; lastHandledCurrentStep
            // is then reset so the refresh below reaches every element, and the progress box is
            // completed.
            if (waitingPartToAddList.Count == 0)
            {
                lastHandledCurrentStep = null;
                HandleCurrentStepModified();

                m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;
                if (ProgressBox.current != null) ProgressBox.current.Complete(null);
            }
        }

        // Loading counts as finished once the queue is empty and no file is being prepared, which
        // can happen on the same frame the last part is built.
        if (!m_isOpenOrLoadModelIsCompleted)
            if (waitingPartToAddList.Count == 0)
                if (!m_isOnPreparingOpenLDrawFile)
                {
                    m_isOpenOrLoadModelIsCompleted = true;
                    m_loadCompletedPartsCount = 0;
                }

        // On abort during a load, pending parts are discarded, objects in abortGameObjectList are
        // destroyed and the tab is closed; an exception from the lookup or close is logged rather
        // than ending Update.
        if (ProgressBox.current != null && ProgressBox.current.IsAborted)
        {
            if (m_isOnPreparingOpenLDrawFile || !m_isOpenOrLoadModelIsCompleted)
            {
                m_isOpenOrLoadModelIsCompleted = true;
                waitingPartToAddList.Clear();
                try
                {
                    // The tab is looked up from the last entry of the opened file list.
                    var tab = Tabbar.Current.OpenedTabMap[TabbarManager.Instance.OpenedLDrawFileList[TabbarManager.Instance.OpenedLDrawFileList.Count - 1]];

                    for (int i = 0; i < abortGameObjectList.Count; i++)
                    {
                        Destroy(abortGameObjectList[i]);
                    }
                    abortGameObjectList.Clear();
                    tab.close(true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;
            }
        }
        
        // The reload below runs at most once per request, since the flag is cleared straight away.
        if(!m_isNeedOpenOrReLoadActiveModel)
            return;

		// Marking the load as not completed before queueing keeps onAddedPart silent for every
		// part of the reload.
		m_isOpenOrLoadModelIsCompleted = false;
		m_isNeedOpenOrReLoadActiveModel = false;
		m_isOnPreparingOpenLDrawFile = false;

        // Selection is cleared before the objects it may refer to are destroyed.
        _selectionManager.clearSelection();

        // Remove all parts from the world, along with any cached data for part selection.
        if (transform.childCount != 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            LDrawPartToDrawableElementDic.Clear();
        }

        // Every step's parts are queued; they are built over the following frames as addPart
        // accepts them.
        if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != null)
        {
            foreach (var step in Ins_StepEditor.Current.ActiveModel.Steps)
            {
                AddPrimitives(step.SubPrimitives);
            }
        }

        // A progress box is shown for the reload when parts were queued and none is open.
        if (waitingPartToAddList.Count != 0)
        {
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(false, false, 13, null);
                m_loadCompletedPartsCount = 0;
            }
        }
    }

    /// <summary>
    /// Rebuilds the active model in one call rather than through Update: recorded elements are
    /// destroyed at once and every part of every step goes straight to addPart, which can still put
    /// deferred parts back into the queue.
    /// </summary>
    private void OnActiveModelChanged()
    {
        _selectionManager.clearSelection();

        // Remove all parts from the world, along with any cached data for part selection.
        if (transform.childCount != 0)
        {
            foreach (var part in LDrawPartToDrawableElementDic)
            {
                // DestroyImmediate removes the objects at once, so the old elements and the new
                // ones added below never exist in the same frame.
                DestroyImmediate(part.Value.gameObject);
            }
            LDrawPartToDrawableElementDic.Clear();
        }

        m_isNeedOpenOrReLoadActiveModel = false;

        waitingPartToAddList.Clear();

        var submodel = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
        foreach (var step in submodel.Steps)
        {
            foreach (var primitive in step.SubPrimitives)
            {
                if (!(primitive is LDrawPart)) continue;
                addPart(primitive as LDrawPart);
            }
        }
    }

    /// <summary>
    /// Only LDrawPart primitives have scene objects; other primitives are ignored.
    /// </summary>
    private void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive) {
        if (!(primitive is LDrawPart)) return;

        LDrawPart part = primitive as LDrawPart;

        // Parts of a saved submodel other than the active model have no element; their removal is
        // reported only after loading completes and while a submodel part is being edited.
        if (step.ParentModel.IsSavedAsSubModel &&
            (step.ParentModel != Ins_StepEditor.Current.ActiveModel))
        {
            if (onRemovedPart != null && m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingPart)
                onRemovedPart(step, part);

            return;
        }

        Ins_DrawableElement de;
        // A part with no recorded element is still reported to onRemovedPart below.
        if (ldrawPartToDrawableElementDic.TryGetValue(part, out de))
        {
            Destroy(de.gameObject);
            ldrawPartToDrawableElementDic.Remove(part);
        }
        if (onRemovedPart != null)
            onRemovedPart(step, part);
    }

    /// <summary>
    /// Each active element is pushed through Deactivate and back to its previous state, so it
    /// re-applies that state after the color map changes; inactive elements are left alone.
    /// </summary>
    private void OnColorMapChanged(ColorMapChangedSignal signal)
    {
        foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> entry in LDrawPartToDrawableElementDic)
        {
            if (entry.Value.gameObject.activeSelf)
            {
                var state = entry.Value.State;
                entry.Value.UpdateEnableState(DrawableElementState.Deactivate);
                entry.Value.UpdateEnableState(state);
            }
        }
    }

    /// <summary>
    /// Added primitives join the queue and appear on a later Update, not during this signal.
    /// </summary>
    private void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
    {
        AddPrimitives(signal.Items);
    }

    private void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
    {
        // Every removed item is reported against the same step carried by the signal.
        foreach (var primitive in signal.Items)
        {
            RemovePrimitive(signal.Step, primitive);
        }
    }
    
    /// <summary>
    /// Zenject calls this with the dependencies; the five signal subscriptions made here are undone
    /// with TryUnsubscribe in OnDestroy.
    /// </summary>
    [Inject]
    public void Init(BelleMex belleMex, SelectionManager selectionManager, ILoadedFileService loadedFileService, SignalBus signalBus,
        IColorLibrary colorLibrary, IAsyncLDrawModelFlatteningService flatteningService)
    {
        _belleMex = belleMex;
        _selectionManager = selectionManager;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _colorLibrary = colorLibrary;
        _flatteningService = flatteningService;
        _signalBus.Subscribe<ColorMapChangedSignal>(OnColorMapChanged);
        _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
        _signalBus.Subscribe<AllFilesClosedSignal>(HandleCloseAll);
        _signalBus.Subscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
    }

    #region 용법 참조(prefab 대신하기 등)

    /// <summary>
    /// Objects destroyed when a load is aborted; the list is emptied afterwards.
    /// </summary>
    public List<GameObject> abortGameObjectList = new List<GameObject>();
    /// <summary>
    /// Template instantiated for every part; it must carry an Ins_DrawableElement, since addPart
    /// uses the component it finds directly.
    /// </summary>
    public GameObject partPrefab;
    private IColorLibrary _colorLibrary;
    private IAsyncLDrawModelFlatteningService _flatteningService;

    #endregion // 용법 참조
}
