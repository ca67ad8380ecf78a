/*
 * Keeps a Unity scene of drawable part objects in step with the active model of the loaded file,
 * and also handles application start-up, quit and file-open listening. File, model and quality
 * changes set flags or clear state. Update then queues every part of the active model's steps and
 * instantiates them through addPart, at most 100 per frame; addPart records each part-to-element
 * pair in a shared dictionary, grows the model bounds and feeds a progress box. Once the queue
 * drains and no file is being parsed, Update marks loading complete and fires
 * FileFullyLoadedSignal. Quitting is intercepted so a coroutine can ask to save modified files
 * before the real quit, and on macOS a loopback socket receives lists of file paths.
 */
using IStepItemDataService = InstructionMaker.IStepItemDataService;
using ApplicationUtility = Script.Supports.Utils.ApplicationUtility;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Ionic.Zip;
using UnityEngine;
using Application = UnityEngine.Application;
using Studio.Application.Configuration.Path;
using Debug = UnityEngine.Debug;
using System.Runtime.InteropServices;
using Studio.Application;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.InstructionMaker;
using Studio.Application.Utility;
using Studio.Presentation.World;
using Zenject;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Script;
using Script.LDrawFiles;
using Script.Services;
using Services.LDraw;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.Viewport;
using File = System.IO.File;
using Screen = UnityEngine.Screen;

public class Ins_GameWorldForRenderStepPreview : MonoBehaviour
{
    /// <summary>
    /// Set while a file is being parsed after FileLoadingSignal. While it is true, Update will not
    /// declare loading complete even if the part queue is empty. It is cleared when the queue
    /// drains, on close-all, on abort and when Update begins a load or reload.
    /// </summary>
    public bool m_isOnPreparingOpenLDrawFile;
    /// <summary>
    /// Exposes the map from each rendered LDrawPart to its drawable element. The file and close
    /// handlers repoint it to the per-file dictionary, so a value assigned here lasts only until
    /// the next file change, close-all or prepare-open event.
    /// </summary>
    public Dictionary<LDrawPart, Ins_DrawableElement> LDrawPartToDrawableElementDic
    {
        get => ldrawPartToDrawableElementDic;
        set => ldrawPartToDrawableElementDic = value;
    }

    private readonly bool waitToOpenFile = false;
    private IAppearancePreferences _appearancePreferences;
    /// <summary>
    /// Game objects destroyed when the user cancels loading from the progress box; the list is
    /// emptied afterwards.
    /// </summary>
    public List<GameObject> abortGameObjectList = new();
    private BelleMex _belleMex;
    /// <summary>
    /// Set to the instance in Awake, so the most recently awakened instance is the one other code
    /// reaches.
    /// </summary>
    public static Ins_GameWorldForRenderStepPreview Current;
    private Services.IFileSavingService _fileSavingService;
    private Script.PriviNex.Analytics.IStudioAnalyticsService _studioAnalyticsService;
    private Script.Services.ILoadedFileService _loadedFileService;
    private Script.Services.IFileLoadingService _fileLoadingService;
    private TabbarManager _tabbarManager;
    private LocalRepository _localRepository;
    /// <summary>
    /// Folder of temporary render data, taken from the path service in Init and emptied on quit.
    /// </summary>
    private string _povRayRenderCachedDataPath;
    /// <summary>
    /// Paths collected from file-open messages, filled from the socket receive callback.
    /// </summary>
    private List<string> filesFromMessage = new();
    private List<string> filesToOpen = new();
    /// <summary>
    /// True when no file-open message is pending. The listening coroutine starts a new accept only
    /// while this is true, and the receive callback sets it back after a read. Starting as true
    /// lets the first accept begin at once.
    /// </summary>
    private bool isFileOpenMessageDone = true;

    private SignalBus _signalBus;

    /// <summary>
    /// False while a load started by Update is running, from its start until the queue is empty and
    /// no file is being parsed. While it is false, addPart does not call onAddedPart, and a cancel
    /// in the progress box aborts the load.
    /// </summary>
    private bool m_isOpenOrLoadModelIsCompleted = true;
    /// <summary>
    /// Set by OnFileChanged so that the next Update rebuilds the scene from the active model.
    /// </summary>
    public bool m_isNeedOpenOrReLoadActiveModel;
    /// <summary>
    /// Set when rendering quality changes, including at Start, so the next Update rebuilds with new
    /// meshes and shows the polygon-adjusting message.
    /// </summary>
    private bool m_isNeedReLoad;
    /// <summary>
    /// Running sum of the TotalBricks of parts added during the current load. It is the base of
    /// every progress count and is reset to zero whenever loading ends or a new progress box is
    /// created.
    /// </summary>
    private int m_loadCompletedPartsCount = 0;
    /// <summary>
    /// World-space bounds of every part added so far. A zero x size marks the bounds as empty, so
    /// the first part replaces them instead of being merged with the origin.
    /// </summary>
    private Bounds m_modelBounds;

    private IInstructionModeStateService _instructionModeStateService;
    private StudioPathInfoManager _studioPathInfoManager;
    private ViewportsManager _viewportsManager;
    private Services.LDraw.IAsyncLDrawModelFlatteningService _flatteningService;

    /// <summary>
    /// True while a load started by Update has not yet completed.
    /// </summary>
    public bool IsOnOpenOrLoadingModel
    {
        get => !m_isOpenOrLoadModelIsCompleted;
    }


    /// <summary>
    /// Parts waiting to be instantiated. Update takes up to 100 of them per frame, and addPart puts
    /// a part back here when its model is not ready.
    /// </summary>
    public List<LDrawPart> waitingPartToAddList = new();
    /// <summary>
    /// Reused each frame to hold the batch taken from the waiting list, so addPart can requeue into
    /// the waiting list while the batch is being walked.
    /// </summary>
    private List<LDrawPart> tempList = new();

    public delegate void LDrawPartDelegate(LDrawPart part);

    public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

    /// <summary>
    /// Called by addPart for an added part only while no load is in progress, so a bulk load does
    /// not fire it once per part.
    /// </summary>
    public LDrawPartDelegate onAddedPart;
    /// <summary>
    /// Called by RemovePrimitive for removed parts. For parts of a non-active submodel it is called
    /// only while a submodel or assembly is being edited and no load is running.
    /// </summary>
    public LDrawStepLDrawPartDelegate onRemovedPart;

    /// <summary>
    /// Loaded from Resources on first use if the scene did not assign it; each instantiated copy
    /// must carry an Ins_DrawableElement.
    /// </summary>
    public GameObject partPrefab;

    /// <summary>
    /// Loopback listener for file-open requests. It is created only on macOS and closed on destroy
    /// or at the end of the exit routine.
    /// </summary>
    private Socket socketForFileOpen = null;
    private IColorLibrary _colorLibrary;
    private LDrawPathLibrary _ldrawPathLibrary;
    private bool isHideGround = false;

    /// <summary>
    /// Shows or hides the ground plane; the setter acts only when the value actually changes.
    /// </summary>
    public bool IsHidedGround
    {
        get { return isHideGround; }
        set
        {
            if (isHideGround != value)
            {
                isHideGround = value;
                hideGround();
            }
        }
    }

    /// <summary>
    /// True while the exit routine runs. It blocks a second ExitStudio call, and a cancelled save
    /// prompt clears it, which stops the routine.
    /// </summary>
    public bool IsOnExitRoutine { get; set; }

    /// <summary>
    /// Mirrors the focus state passed to OnApplicationFocus.
    /// </summary>
    public bool IsFocused { get; set; }

    /// <summary>
    /// Active part-to-element map. The constructor and the file handlers point it at
    /// ldrawPartToDrawableElementDicForFile, so both fields refer to the same dictionary unless the
    /// public property is assigned.
    /// </summary>
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDic;
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDicForFile;
    /// <summary>
    /// Forwards the new current step to every drawable element, passing true as the second
    /// argument.
    /// </summary>
    public void HandleCurrentStepChanged(LDrawStep currentStep)
    {
        foreach (var subPartModel in ldrawPartToDrawableElementDic.Values)
        {
            subPartModel.HandleCurrentStepChanged(currentStep, true);
        }
    }

    /// <summary>
    /// Runs when Unity creates the component: both map fields start as the same dictionary and the
    /// bounds start empty.
    /// </summary>
    private Ins_GameWorldForRenderStepPreview()
    {
        ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, Ins_DrawableElement>();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_modelBounds.size = Vector3.zero;
    }

    /// <summary>
    /// Only LDrawPart items are queued; other primitives are dropped here. Nothing is drawn until
    /// Update takes the items in a later frame.
    /// </summary>
    private void AddPrimitives(IReadOnlyCollection<LDrawPrimitive> primitiveList)
    {
        waitingPartToAddList.AddRange(primitiveList.OfType<LDrawPart>());
    }

    /// <summary>
    /// Creates the scene object for one part and records it in the map. It returns null without
    /// drawing in three cases: the part has no parent step, the part belongs to a non-active
    /// submodel drawn as a submodel, or its model is not ready. In the last case the part is
    /// requeued for a later frame.
    /// </summary>
    public GameObject addPart(LDrawPart part)
    {
        // A part with no step cannot be placed in a model, so it is ignored and not requeued.
        if (part.ParentStep == null)
        {
            return null;
        }

        // check flattening model
        if (!_flatteningService.RequestAndCheckModelFlattening(part.PartName)
            || (part.Model != null && !part.Model.IsFullyLoadedWithPhysicalInfo)
            || (part.Model != null && !string.IsNullOrEmpty(part.Model.OriginalFilename) &&
               !_flatteningService.RequestAndCheckModelFlattening(part.Model.OriginalFilename)))
        {
            // The part is requeued because flattening of the part or of its model's source file is
            // still pending, or because its model lacks physical info; Update will try it again.
            this.waitingPartToAddList.Add(part);
            return null;
        }

        // Parts inside a submodel rendered as a submodel get no element here. Listeners hear of
        // them only while such a model is being edited and no load is running.
        if (part.ParentStep.ParentModel.IsRenderedAsSubModel &&
            part.ParentStep.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
        {
            if (this.onAddedPart != null && this.m_isOpenOrLoadModelIsCompleted &&
                SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                onAddedPart(part);
            }

            return null;
        }

        // A part without a model gets an empty model marked as parsed, so the drawing and bounds
        // code below has one to read.
        if (part.Model == null)
        {
            part.Model = new LDrawModel { IsParsed = true };
        }

        if (partPrefab == null)
        {
            partPrefab = Resources.Load("Part") as GameObject;
        }

        // The new object is parented under this component, so clearing the scene elsewhere means
        // destroying this transform's children.
        var partObject = Instantiate(partPrefab);
        partObject.transform.name = part.PartName + "_" + part.ColorCode;
        partObject.transform.SetParent(transform);
        var DrawableElement = partObject.GetComponent(typeof(Ins_DrawableElement)) as Ins_DrawableElement;
        DrawableElement.IsForStepEditor = false;
        DrawableElement.Draw(part);
        DrawableElement.UpdateFromPartTransform();
        // Dictionary.Add throws if the part is already mapped, so a part must be removed before it
        // is added again.
        ldrawPartToDrawableElementDic.Add(part, DrawableElement);

        if (onAddedPart != null && m_isOpenOrLoadModelIsCompleted)
        {
            onAddedPart(part);
        }

        // Restores the selection look for a part that was already selected before its object
        // existed.
        if (part.IsSelected && part.onSelectionStateChanged != null)
        {
            part.onSelectionStateChanged(part);
        }

        // Only the model's min and max corners are transformed and then wrapped in a box. For a
        // model box (0,0,0)-(20,24,20) moved by (100,0,0), the result spans (100,0,0)-(120,24,20).
        var bounds = part.Model.Bounds;
        var b3d = new Bounds(part.TransformMatrix.MultiplyPoint(bounds.min), Vector3.zero);
        b3d.Encapsulate(part.TransformMatrix.MultiplyPoint(bounds.max));

        // A zero width marks the bounds as empty; Encapsulate on empty bounds would otherwise pull
        // in the origin.
        if (m_modelBounds.size.x == 0)
        {
            m_modelBounds = b3d;
        }
        else
        {
            m_modelBounds.Encapsulate(b3d);
        }

        return partObject;
    }

    /// <summary>
    /// Runs on FileLoadingSignal. It clears the map and shows the progress box with parsing text
    /// before any part arrives.
    /// </summary>
    private void HandlePrepareOpenLDrawFile()
    {
        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_isOnPreparingOpenLDrawFile = true;

        ProgressBox.Instance(!m_isNeedReLoad, true, 13, null);
        ProgressBox.current.Text = "Parsing a file...";
    }

    /// <summary>
    /// Runs on AllFilesClosedSignal. Destroy is deferred to the end of the frame, so childCount
    /// stays fixed while the loop runs and every child is reached.
    /// </summary>
    private void HandleCloseAll()
    {
        if (transform.childCount != 0)
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            LDrawPartToDrawableElementDic.Clear();
        }

        // The map is cleared and repointed even when there were no children, so no stale pairs
        // survive.
        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_loadCompletedPartsCount = 0;
        m_isOnPreparingOpenLDrawFile = false;
    }

    /// <summary>
    /// Called from Start; OnDestroy removes every handler added here.
    /// </summary>
    void InitEventHandler()
    {
        _appearancePreferences.BackGroundColor.ValueChanged += OnViewportBackgroundColorChanged;
        _appearancePreferences.RenderingQuality.ValueChanged += OnRenderingQualityChanged;
        _loadedFileService.FileChanged += OnFileChanged;
        _loadedFileService.ActiveModelChanged += OnActiveModelChanged;
    }

    void OnDestroy()
    {
        // Undoes the ambient intensity raised in Start.
        RenderSettings.ambientIntensity = 0;

        _appearancePreferences.BackGroundColor.ValueChanged -= OnViewportBackgroundColorChanged;
        _appearancePreferences.RenderingQuality.ValueChanged -= OnRenderingQualityChanged;
        _loadedFileService.FileChanged -= OnFileChanged;
        _loadedFileService.ActiveModelChanged -= OnActiveModelChanged;
        // TryUnsubscribe is used so teardown does not fail if a subscription made in Init is not
        // in place.
        _signalBus.TryUnsubscribe<ColorMapChangedSignal>(OnColorMapChanged);
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
        _signalBus.TryUnsubscribe<AllFilesClosedSignal>(HandleCloseAll);
        _signalBus.TryUnsubscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
        _signalBus.TryUnsubscribe<FileLoadingSignal>(HandlePrepareOpenLDrawFile);
        // Closing the listener ends pending accepts; their callback catches the resulting
        // ObjectDisposedException.
        if (socketForFileOpen != null)
        {
            socketForFileOpen.Close();
            socketForFileOpen = null;
        }
    }

    /// <summary>
    /// Copies the loader's progress into the current box, if one is shown.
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
    /// Rebuilds the scene at once instead of through Update's queue. Old elements are destroyed
    /// immediately, unused assets are freed, and every part of the active model's steps goes
    /// through addPart. Parts whose models are not ready still end up in the waiting list.
    /// </summary>
    void OnActiveModelChanged()
    {
        var instructionModeData = _loadedFileService?.LoadedFile?.GetInsData();
        if (instructionModeData != null)
        {
            _instructionModeStateService.UseCMYKColor = instructionModeData.PageSetupData.UseCMYKColorTable;
        }

        SelectionManager.Instance.clearSelection();
        if (transform.childCount != 0)
        {
            // DestroyImmediate removes the objects before the new ones are created in the same
            // call.
            foreach (var pair in LDrawPartToDrawableElementDic)
            {
                DestroyImmediate(pair.Value.gameObject);
            }

            LDrawPartToDrawableElementDic.Clear();
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();

        // A rebuild requested by OnFileChanged is dropped, since the parts are added here
        // directly.
        m_isNeedOpenOrReLoadActiveModel = false;
        waitingPartToAddList.Clear();
        m_modelBounds.size = Vector3.zero;
        foreach (var ldrawStep in _loadedFileService.LoadedFile.ActiveModel.Steps)
        {
            foreach (var primitive in ldrawStep.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    addPart(primitive as LDrawPart);
                }
            }
        }
    }

    /// <summary>
    /// Runs when the loaded file changes. It clears the map, marks the active model for a rebuild
    /// on the next Update, and adds the file to the tab list and makes it current if it is not
    /// already listed.
    /// </summary>
    void OnFileChanged()
    {
        var instructionModeData = _loadedFileService?.LoadedFile?.GetInsData();
        if (instructionModeData != null)
        {
            _instructionModeStateService.UseCMYKColor = instructionModeData.PageSetupData.UseCMYKColorTable;
        }

        ldrawPartToDrawableElementDicForFile.Clear();
        LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_isNeedOpenOrReLoadActiveModel = true;
        waitingPartToAddList.Clear();
        m_modelBounds.size = Vector3.zero;

        var ldrawFile = this._loadedFileService.LoadedFile;
        if (!_tabbarManager.tabbedLDrawFileList.Contains(ldrawFile))
        {
            _tabbarManager.tabbedLDrawFileList.Add(ldrawFile);
            _tabbarManager.currentOpeningLDrawFile = ldrawFile;
        }
    }

    /// <summary>
    /// Applies the new quality level, sets the path library mode to the same number, clears the
    /// cached model library and invalidates every submodel's part models. It then flags a reload so
    /// Update redraws everything with meshes for the new mode.
    /// </summary>
    public void OnRenderingQualityChanged(int prevQuality, int newQuality)
    {
        QualitySettings.SetQualityLevel(newQuality);
        _ldrawPathLibrary.LibraryMode = newQuality;
        ModelLibrary.Instance.ClearModelLibrary();

        m_isNeedReLoad = true;

        if (_loadedFileService.LoadedFile != null)
        {
            foreach (var subModel in _loadedFileService.LoadedFile.SubModels)
            {
                subModel.InvalidateSubPartsModel();
            }
        }
    }

    /// <summary>
    /// Each viewport re-reads the background colour itself.
    /// </summary>
    private void OnViewportBackgroundColorChanged(Color prevColor, Color newColor)
    {
        foreach (var viewport in _viewportsManager.ViewportList)
        {
            viewport.reConfigureBackgroundColor();
        }
    }

    /// <summary>
    /// Registers handlers, raises ambient light, applies the loaded file's CMYK setting and the
    /// stored rendering quality, and creates several singletons now. Any exception shows an error
    /// dialog whose confirmation quits the application.
    /// </summary>
    void Start()
    {
        try
        {
            InitEventHandler();

            RenderSettings.ambientLight = Color.white * 1.45f;
            RenderSettings.ambientIntensity = 1.45f;

            var instructionModeData = this._loadedFileService?.LoadedFile?.GetInsData();
            if (instructionModeData != null)
            {
                _instructionModeStateService.UseCMYKColor = instructionModeData.PageSetupData.UseCMYKColorTable;
            }

            // Passing the stored quality as the new value sets up the quality level, the library
            // mode and a reload at start-up.
            OnRenderingQualityChanged(0, _appearancePreferences.RenderingQuality.Value);


            m_isNeedReLoad = true;

            // Init ---------------------------------------------------

            // static member variables initializations
            _ = IStepItemDataService.Instance;
            _ = PartInfoService.Instance;
            _ = ICurrencyInfoService.Instance; // Currency Info

            // The file-open listener runs only on macOS, in the editor or in a player.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                StartCoroutine(coRoutineForFileOpen());
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
            OkayWindow.Instantiate("Failed to initialize Studio.\r\nPlease report to support@helpdesk.example",
                "Error", false, null, 0).OnSubmit += (isSuccess) =>
            {
                Application.Quit();
            };
        }
    }


    /// <summary>
    /// Runs on a pool thread when a client connects and starts one receive into a fresh 1024-byte
    /// buffer. If the socket was closed meanwhile, EndAccept throws ObjectDisposedException, which
    /// is ignored.
    /// </summary>
    void callback_AcceptFileOpenMessage(System.IAsyncResult ar)
    {
        Socket socket = (Socket)ar.AsyncState;
        try
        {
            Socket workingSocket = socket.EndAccept(ar);

            // when a client connects
            AsyncObject receiveState = new AsyncObject(1024);
            receiveState.WorkingSocket = workingSocket;
            workingSocket.BeginReceive(receiveState.Buffer, 0, receiveState.Buffer.Length, 0,
                new System.AsyncCallback(callback_ReceiveFileOpenMessage), receiveState);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Reads the buffer up to the first zero byte as UTF-8 and collects each quoted string whose
    /// closing quote is directly followed by a comma. For the text "a.io","b.io", the quote at 0
    /// opens and the quote at 5 is followed by a comma, giving a.io; the quotes at 7 and 12 then
    /// give b.io. A last quoted string with no comma after its closing quote is not taken.
    /// </summary>
    List<string> splitFileOpenMessage(byte[] buffer)
    {
        List<string> temp = new List<string>();
        int index = 0;
        // The buffer is zero-filled on creation, so the bytes past the message stop the scan; a
        // full buffer with no zero byte is read whole.
        for (; index < buffer.Length; index++)
        {
            if (buffer[index] == 0)
                break;
        }

        string utfString = Encoding.UTF8.GetString(buffer, 0, index);
        int startString = 0;
        bool isStreaming = false;
        for (int i = 0; i < utfString.Length; i++)
        {
            if (isStreaming)
            {
                // A quote not followed by a comma stays part of the current string, so paths may
                // contain quotes.
                if (utfString[i].Equals('"') && utfString.Length > i + 1)
                {
                    if (utfString[i + 1].Equals(','))
                    {
                        // Takes the characters between the opening and closing quotes, with both
                        // quotes excluded.
                        string pureString = utfString.Substring(startString + 1, i - startString - 1);
                        temp.Add(pureString);
                        isStreaming = false;
                    }
                }
            }
            else
            {
                if (utfString[i].Equals('"'))
                {
                    startString = i;
                    isStreaming = true;
                }
            }
        }

        return temp;
    }


    /// <summary>
    /// Runs on a pool thread after one read of up to 1024 bytes per connection; a read of zero
    /// bytes adds nothing. Either way the done flag is set, which lets the coroutine accept the
    /// next connection.
    /// </summary>
    void callback_ReceiveFileOpenMessage(System.IAsyncResult ar)
    {
        AsyncObject receiveState = (AsyncObject)ar.AsyncState;
        if (receiveState.WorkingSocket.EndReceive(ar) > 0)
        {
            List<string> filesPath = splitFileOpenMessage(receiveState.Buffer);

            // We have received a message.
            foreach (var filePath in filesPath)
            {
                this.filesFromMessage.Add(filePath);
            }
        }

        isFileOpenMessageDone = true;
    }

    /// <summary>
    /// Listens on the loopback address with port 0, so the system picks a free port, and writes
    /// that port as one ASCII line to a fixed temp file. If setup fails, the socket is closed and
    /// the exception is rethrown, which ends the coroutine. After setup it keeps one accept
    /// outstanding at a time and checks every 0.1 seconds whether the previous message has
    /// finished.
    /// </summary>
    IEnumerator coRoutineForFileOpen()
    {
        IPEndPoint ipLocal = new IPEndPoint(IPAddress.Loopback, 0);
        this.socketForFileOpen =
            new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        this.socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
        this.socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 3000);
        try
        {
            this.socketForFileOpen.Bind(ipLocal);
            this.socketForFileOpen.Listen(100);

            var localEndPoint = (IPEndPoint)this.socketForFileOpen.LocalEndPoint;
            int portNum = localEndPoint.Port;

            string fileDir = "/var/tmp/bellemex/";
            string portFile = fileDir + "launcherPort.txt";
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }

            // The file is overwritten on each start, so it holds only the current port.
            StreamWriter wFile = new StreamWriter(portFile, false, Encoding.ASCII, 1024);
            wFile.WriteLine(portNum.ToString());
            wFile.Close();
        }
        catch (Exception e)
        {
            this.socketForFileOpen.Close();
            socketForFileOpen = null;
            Debug.Log(e);
            throw (e);
        }

        // When a message is done, BeginAccept is called and the loop runs again without yielding;
        // the flag is now false, so the next pass waits.
        while (true)
        {
            if (!isFileOpenMessageDone)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                isFileOpenMessageDone = false;
                this.socketForFileOpen.BeginAccept(callback_AcceptFileOpenMessage, this.socketForFileOpen);
                Debug.Log("Ready to get file open requests ...");
            }
        }
    }

    /// <summary>
    /// Runs every frame and does four things. It feeds a batch of queued parts into the scene and
    /// updates progress, declares loading complete when the queue drains, handles a cancel from the
    /// progress box, and starts a full rebuild when a file or quality change asked for one. With no
    /// loaded file it does nothing.
    /// </summary>
    void Update()
    {
        if (_loadedFileService.LoadedFile == null)
        {
            return;
        }

        if (this.waitingPartToAddList.Count != 0)
        {
            // A queue filled while no box is shown, for example by PrimitivesAddedSignal, gets its
            // own progress box, and the count restarts.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(false, false, 13, null);
                this.m_loadCompletedPartsCount = 0;
            }

            // All four counters start from the bricks already added in this load. The
            // ForCheckingStep pair feeds the rendering message and the other pair the loading
            // message.
            int totalLoadCount = this.m_loadCompletedPartsCount;
            int totalCount = this.m_loadCompletedPartsCount;

            int totalLoadCountForCheckingStep = this.m_loadCompletedPartsCount;
            int totalCountForCheckingStep = this.m_loadCompletedPartsCount;

            tempList.Clear();

            // At most 100 parts are taken per frame. With 250 queued, frames take 100, 100 and 50,
            // and the queue is empty after the third unless addPart puts some back.
            if (this.waitingPartToAddList.Count > 100)
            {
                tempList.AddRange(this.waitingPartToAddList.GetRange(0, 100));
                this.waitingPartToAddList.RemoveRange(0, 100);
            }
            else
            {
                tempList.AddRange(this.waitingPartToAddList);
                this.waitingPartToAddList.Clear();
            }

            // Counts the parts still waiting after the batch was taken. Parts whose model is
            // already in the library add their own load progress, and the others count as one.
            for (int i = 0; i < this.waitingPartToAddList.Count; i++)
            {
                if (ModelLibrary.Instance.IsModelLoaded(this.waitingPartToAddList[i].PartName, false, true))
                {
                    // progress of already loaded part model.
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.IsModelLoaded(this.waitingPartToAddList[i].PartName, false, true))
                        {
                            this.waitingPartToAddList[i].Model
                                .GetLoadProgress(out int loadedCount, out int totalCount2);
                            totalLoadCount += loadedCount;
                            totalCount += totalCount2;
                            totalLoadCountForCheckingStep += loadedCount;
                        }
                        else
                        {
                            totalLoadCount++;
                            totalLoadCountForCheckingStep++;
                        }
                    }
                }
                else
                {
                    // progress of just one.
                    totalLoadCount++;
                    totalLoadCountForCheckingStep++;
                }
            }

            // Each part that gets added adds its model's TotalBricks to the running sum and to
            // every counter. A part for which addPart returned null adds its load progress if its
            // model is in the library, and one otherwise.
            for (int i = 0; i < tempList.Count; i++)
            {
                if (addPart(tempList[i]) != null)
                {
                    if (ProgressBox.current != null)
                    {
                        this.m_loadCompletedPartsCount += this.tempList[i].Model.TotalBricks;
                        totalCount += this.tempList[i].Model.TotalBricks;
                        totalLoadCount += this.tempList[i].Model.TotalBricks;
                        totalCountForCheckingStep += this.tempList[i].Model.TotalBricks;
                        totalLoadCountForCheckingStep += this.tempList[i].Model.TotalBricks;
                    }
                }
                else
                {
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.IsModelLoaded(this.tempList[i].PartName, false, true))
                        {
                            this.tempList[i].Model.GetLoadProgress(out int loadedCount, out int totalCount2);
                            totalLoadCount += loadedCount;
                            totalCount += totalCount2;
                            totalLoadCountForCheckingStep += loadedCount;
                        }
                        else
                        {
                            totalLoadCount++;
                            totalLoadCountForCheckingStep++;
                        }
                    }
                }
            }

            if (ProgressBox.current != null)
            {
                // When the load count runs ahead of the total, the box shows the loading message
                // with those two figures; otherwise it shows rendering progress from the
                // step-checking pair.
                if (totalLoadCount > totalCount)
                {
                    ProgressBox.current.TotalCount = totalLoadCount;
                    ProgressBox.current.CurrentCount = totalCount;
                    ProgressBox.current.Text = "Loading parts...";
                }
                else
                {
                    ProgressBox.current.TotalCount = totalLoadCountForCheckingStep;
                    ProgressBox.current.CurrentCount = totalCountForCheckingStep;
                    ProgressBox.current.Text = "Rendering parts...";
                }
            }

            // An empty queue ends the batch phase: the running count resets, the preparing flag
            // clears and the box closes.
            if (this.waitingPartToAddList.Count == 0)
            {
                this.m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;

                if (ProgressBox.current != null)
                {
                    ProgressBox.current.Complete();
                }
            }
            else if (!m_isOpenOrLoadModelIsCompleted && this.m_modelBounds.size.x > 0)
            {
                // While a load is still running, listeners get the bounds gathered so far once
                // those bounds are non-empty.
                _signalBus.TryFire(new ModelBoundsUpdatedSignal(this.m_modelBounds));
            }
        }

        // Completion needs a running load, an empty queue and no file being parsed. It then closes
        // the box, fires FileFullyLoadedSignal and starts a two-frame coroutine.
        if (!this.m_isOpenOrLoadModelIsCompleted && this.waitingPartToAddList.Count == 0 &&
            !m_isOnPreparingOpenLDrawFile)
        {
            this.m_isOpenOrLoadModelIsCompleted = true;
            this.m_loadCompletedPartsCount = 0;

            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete();
            }

            _signalBus.TryFire<FileFullyLoadedSignal>();

            StartCoroutine(OnAfterCompleteOpenModelCo());
        }

        // Opening file cancel button click
        if (ProgressBox.current != null)
        {
            // if you click the Cancel button in the loading bar
            if (ProgressBox.current.IsAborted)
            {
                // while loading a part
                if (m_isOnPreparingOpenLDrawFile || m_isOpenOrLoadModelIsCompleted == false)
                {
                    // A cancel during parsing or loading marks the load complete and drops the
                    // queue. It destroys abortGameObjectList, closes the most recently opened tab,
                    // closes the box and cancels the file loader. Errors while finding or closing
                    // the tab are swallowed so the rest of the cancel still runs.
                    m_isOpenOrLoadModelIsCompleted = true;
                    this.waitingPartToAddList.Clear();

                    try
                    {
                        // The tab is looked up by the last entry of the opened file list.
                        var tab = Tabbar.Current.OpenedTabMap[_tabbarManager.OpenedLDrawFileList[_tabbarManager.OpenedLDrawFileList.Count - 1]];
                        for (int i = 0; i < abortGameObjectList.Count; i++)
                        {
                            Destroy(abortGameObjectList[i]);
                        }

                        abortGameObjectList.Clear();
                        tab.close(true);
                    }
                    catch (Exception)
                    {
                    }

                    // When the file opening is cancelled
                    if (ProgressBox.current != null)
                    {
                        ProgressBox.current.Complete(null);
                    }

                    this.m_loadCompletedPartsCount = 0;
                    m_isOnPreparingOpenLDrawFile = false;

                    this._fileLoadingService.CancelFileLoading();
                }
            }
        }

        // Nothing more to do unless a file change or quality change asked for a rebuild.
        if (!m_isNeedOpenOrReLoadActiveModel && !m_isNeedReLoad)
            return;
        // The flags are read and cleared before the rebuild, so it runs once per request. A
        // quality reload shows the polygon message and a new file shows the parsing message.
        var isReLoad = m_isNeedReLoad;
        this.m_isOpenOrLoadModelIsCompleted = false;
        m_isNeedOpenOrReLoadActiveModel = false;
        this.m_isOnPreparingOpenLDrawFile = false;
        this.m_isNeedReLoad = false;
        ProgressBox.Instance(!isReLoad, true, 13, null);
        if (isReLoad)
        {
            ProgressBox.current.Text = "Adjusting polygons...";
        }
        else
        {
            ProgressBox.current.Text = "Parsing a file...";
        }

        SelectionManager.Instance.clearSelection();
        if (transform.childCount != 0)
        {
            // Old elements are destroyed at the end of the frame; the map is cleared now so the
            // queued parts can be added again.
            for (var i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            LDrawPartToDrawableElementDic.Clear();
        }

        // Every primitive of every step of the active model is queued; later frames draw them
        // through addPart.
        foreach (var step in _loadedFileService.LoadedFile.ActiveModel.Steps)
        {
            AddPrimitives(step.SubPrimitives);
        }
    }

    /// <summary>
    /// Waits two frames and then ends.
    /// </summary>
    private IEnumerator OnAfterCompleteOpenModelCo()
    {
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Runs on PrimitivesRemovedSignal; each item is removed under the signal's step.
    /// </summary>
    private void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
    {
        foreach (var primitive in signal.Items)
        {
            RemovePrimitive(signal.Step, primitive);
        }
    }

    /// <summary>
    /// Only LDrawPart primitives have elements. Parts of a non-active submodel drawn as a submodel
    /// have no element here, so they are only reported to listeners, and only while such a model is
    /// being edited and no load is running.
    /// </summary>
    private void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
    {
        if (!(primitive is LDrawPart)) return;
        var part = primitive as LDrawPart;

        if (step.ParentModel.IsRenderedAsSubModel && step.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
        {
            if (this.onRemovedPart != null && this.m_isOpenOrLoadModelIsCompleted &&
                SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                this.onRemovedPart(step, primitive as LDrawPart);
            }

            return;
        }

        // The element is destroyed immediately. While a submodel or assembly is being edited, the
        // map keeps the entry for that part.
        if (ldrawPartToDrawableElementDic.TryGetValue(part, out var drawableElement))
        {
            DestroyImmediate(drawableElement.gameObject);
            if (!SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                ldrawPartToDrawableElementDic.Remove(part);
        }

        // For parts of the active model, listeners hear of every removal, whether or not an
        // element was found.
        if (onRemovedPart != null)
        {
            onRemovedPart(step, part);
        }
    }

    /// <summary>
    /// Looks up the ground plane by name on each call and toggles only its renderer.
    /// </summary>
    void hideGround()
    {
        if (isHideGround)
        {
            GameObject.Find("BasePlatePlane").GetComponent<MeshRenderer>().enabled = false;
        }
        else
        {
            GameObject.Find("BasePlatePlane").GetComponent<MeshRenderer>().enabled = true;
        }
    }

    /// <summary>
    /// Lets OnApplicationQuit go ahead; it is set only at the end of the exit routine.
    /// </summary>
    private static bool isAllowQuit;

    /// <summary>
    /// The first quit request is cancelled and the exit routine runs instead. When the routine
    /// finishes, it sets isAllowQuit and quits again. This second call does the shutdown: it
    /// reports the version, clears the crash flag set in Awake, saves preferences, shuts down
    /// services and deletes temporary render and auto-save files.
    /// </summary>
    private void OnApplicationQuit()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);

        if (!isAllowQuit)
        {
            Application.CancelQuit();
            ExitStudio();
            return;
        }

        // Reports the text null when no version info is found.
        string version = _localRepository.getVersionInfo()?.version.ToString() ?? "null";
        _studioAnalyticsService.ReportLaunch($"Quit: {version}");

        Preferences.Instance.BelleMexConfig.IsCrashed = false;
        Preferences.Instance.BelleMexConfig = Preferences.Instance.BelleMexConfig;

        if (InstructionModeUIManager.Current != null)
        {
            // Carries the outline-edge choice from instruction mode back into preferences before
            // they are saved.
            _appearancePreferences.OutlineEdge.Value =
                InstructionModeUIManager.Current.m_useOutlineEdgeOnBuildMode;
        }

        Preferences.Instance.SaveAll();
        if (CollaborationManager.current != null)
            CollaborationManager.current.Close();
        ModelLibrary.Instance.terminate();

        _studioAnalyticsService.Terminate();

        DeleteRenderTempFiles();
        DeleteAutoSavedModelFiles();

        if (Ins_GameWorldForStepEditor.Current != null)
        {
            Destroy(Ins_GameWorldForStepEditor.Current.gameObject);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Removes the top-level .ldr files in the auto-save folder. Each deletion has its own try, so
    /// one failure does not stop the rest.
    /// </summary>
    private void DeleteAutoSavedModelFiles()
    {
        var autoSaveDirectory = _studioPathInfoManager.AutoSaveModelDirectory;
        if (Directory.Exists(autoSaveDirectory))
        {
            var filePaths = Directory.GetFiles(autoSaveDirectory, "*.ldr");
            foreach (var filePath in filePaths)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Loads preferences and, outside the editors, marks the session as crashed; a normal quit
    /// clears that mark. Errors while loading preferences are logged and start-up continues.
    /// </summary>
    void Awake()
    {
        try
        {
            Preferences.Instance.LoadAll();
            if (Application.platform != RuntimePlatform.OSXEditor &&
                Application.platform != RuntimePlatform.WindowsEditor)
            {
                Preferences.Instance.BelleMexConfig.IsCrashed = true;
            }

            Preferences.Instance.BelleMexConfig = Preferences.Instance.BelleMexConfig;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        Current = this;

        ApplicationUtility.SwitchToThisWindow();

        if (Application.platform != RuntimePlatform.OSXEditor &&
            Application.platform != RuntimePlatform.WindowsEditor)
        {
            StudioLauncherUtility.RegisterStudioLauncherOnOSX();
        }
    }

    /// <summary>
    /// Called by Zenject with the services. It stores them and subscribes to the signals that drive
    /// file loading, part adds and removals, close-all and colour changes; OnDestroy removes these
    /// subscriptions.
    /// </summary>
    [Inject]
    public void Init(
        BelleMex belleMex,
        Services.IFileSavingService fileSavingService,
        Script.PriviNex.Analytics.IStudioAnalyticsService studioAnalyticsService,
        TabbarManager tabbarManager,
        LocalRepository localRepository,
        IPovRayApplicationPaths povRayApplicationPaths,
        Script.Services.ILoadedFileService loadedFileService,
        Script.Services.IFileLoadingService fileLoadingService,
        SignalBus signalBus,
        IAppearancePreferences appearancePreferences,
        IColorLibrary colorLibrary,
        LDrawPathLibrary ldrawPathLibrary,
        IInstructionModeStateService instructionModeStateService,
        ViewportsManager viewportsManager,
        Services.LDraw.IAsyncLDrawModelFlatteningService flatteningService,
        StudioPathInfoManager studioPathInfoManager

        )
    {
        this._belleMex = belleMex;
        this._fileSavingService = fileSavingService;
        this._studioAnalyticsService = studioAnalyticsService;
        this._tabbarManager = tabbarManager;
        this._localRepository = localRepository;
        // Only the render temp path is kept from the path service; it is used when deleting render
        // files on quit.
        this._povRayRenderCachedDataPath = povRayApplicationPaths.TempRenderDataPath;
        _loadedFileService = loadedFileService;
        _fileLoadingService = fileLoadingService;
        _signalBus = signalBus;
        _appearancePreferences = appearancePreferences;
        _colorLibrary = colorLibrary;
        _ldrawPathLibrary = ldrawPathLibrary;
        _instructionModeStateService = instructionModeStateService;
        this._studioPathInfoManager = studioPathInfoManager;
        _viewportsManager = viewportsManager;
        _flatteningService = flatteningService;

        _signalBus.Subscribe<ColorMapChangedSignal>(OnColorMapChanged);
        _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
        _signalBus.Subscribe<AllFilesClosedSignal>(HandleCloseAll);
        _signalBus.Subscribe<FileLoadingSignal>(HandlePrepareOpenLDrawFile);
        _signalBus.Subscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
    }

    void launchPatcherAndExit()
    {
        StudioLauncherUtility.LaunchPatcher();
        Application.Quit();
    }

    /// <summary>
    /// Appending a slash makes the full path end with a separator.
    /// </summary>
    static string getAppFolderPath()
    {
        return System.IO.Path.GetFullPath(Environment.CurrentDirectory + "/");
    }

    /// <summary>
    /// Starts the exit routine once; further calls while it runs are ignored.
    /// </summary>
    public void ExitStudio()
    {
        if (IsOnExitRoutine)
            return;
        IsOnExitRoutine = true;

        StartCoroutine(ApplicationExitRoutine());
    }

    /// <summary>
    /// Clears both overlay panels, then walks the opened files from the last one. Unmodified files
    /// are dropped; a modified file is opened and a save prompt is shown, and the routine waits
    /// frame by frame until the prompt removes the file. Cancelling a prompt ends the routine
    /// without quitting; otherwise it closes the listener and quits for real.
    /// </summary>
    private IEnumerator ApplicationExitRoutine()
    {
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            for (int i = 0; i < panelForOverlay.transform.childCount; i++)
            {
                Destroy(panelForOverlay.transform.GetChild(i).gameObject);
            }
        }

        panelForOverlay = GameObject.Find("PanelForOverlayDepth1");
        if (panelForOverlay != null)
        {
            for (int i = 0; i < panelForOverlay.transform.childCount; i++)
            {
                Destroy(panelForOverlay.transform.GetChild(i).gameObject);
            }
        }

        var opendLDrawFileList = _tabbarManager.OpenedLDrawFileList;
        LDrawFile prevFile = null;
        // Stops when the list is empty or a prompt was cancelled. A lone unmodified file is left
        // in place and ends the loop.
        while (opendLDrawFileList.Count != 0 && IsOnExitRoutine)
        {
            var targetFile = opendLDrawFileList[opendLDrawFileList.Count - 1];
            if (opendLDrawFileList.Count == 1 && !targetFile.IsModified)
                break;
            
            // The same file at the end again means its prompt is still open, so the routine waits
            // a frame without showing another prompt.
            if (prevFile != null && targetFile == prevFile)
            {
                yield return null;
                continue;
            }

            if (!targetFile.IsModified)
            {
                opendLDrawFileList.Remove(targetFile);
            }
            else
            {
                _belleMex.OpenModelByLDrawFile(targetFile);
                _tabbarManager.currentOpeningLDrawFile = targetFile;

                yield return null;

                var g = SaveNoCancelMessageDialog.Instantiate();
                g.Text = "Save changes of this model before closing?";
                g.onSubmit += isYes =>
                {
                    try
                    {
                        if (isYes)
                        {
                            // Saving goes to the current path only if the path is set, ends in .io
                            // and the file exists. Otherwise a file browser asks for a path, and
                            // the file leaves the list once the browser's callback runs.
                            if (string.IsNullOrEmpty(targetFile.FilePath)
                                || !targetFile.FilePath.EndsWith(".io", StringComparison.OrdinalIgnoreCase)
                                || !File.Exists(targetFile.FilePath))
                            {
                                FileBrowserHelper.Current.SaveModel(filePath =>
                                {
                                    this._fileSavingService?.SaveModelToLocalFileSystem(targetFile, filePath);
                                    opendLDrawFileList.Remove(targetFile);
                                });
                            }
                            else
                            {
                                this._fileSavingService?.SaveModelToLocalFileSystem(targetFile);
                                opendLDrawFileList.Remove(targetFile);
                            }
                        }
                        else
                        {
                            opendLDrawFileList.Remove(targetFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                };
                // Cancelling clears IsOnExitRoutine, which ends the loop and skips the quit.
                g.onCancel += flag => { IsOnExitRoutine = false;};
                
            }

            prevFile = targetFile;
            yield return null;
        }

        if (!IsOnExitRoutine)
            yield break;

        if (socketForFileOpen != null)
        {
            socketForFileOpen.Close();
            socketForFileOpen = null;
        }

        // One frame passes after the socket closes and before the final quit.
        yield return null;

        // Lets the coming OnApplicationQuit call run the shutdown instead of cancelling it.
        isAllowQuit = true;
        Application.Quit();
    }

    /// <summary>
    /// Blocks UI camera input while unfocused and sets the frame rate: 60 or 30 by preference, or 8
    /// when unfocused and not in a connected collaboration session. The macOS editor always uses
    /// the preference value.
    /// </summary>
    private void OnApplicationFocus(bool isFocused)
    {
        UICamera.ignoreAllEvents = !isFocused;
        IsFocused = isFocused;

        // VSync is turned off so that targetFrameRate takes effect.
        QualitySettings.vSyncCount = 0;

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            Application.targetFrameRate = _appearancePreferences.UseMaxFrameRate60.Value ? 60 : 30;
            return;
        }

        if (!isFocused)
        {
            var isConnected = CollaborationManager.current != null && CollaborationManager.current.isConnected;
            if (isConnected == false)
            {
                Application.targetFrameRate = 8;
                return;
            }
        }

        Application.targetFrameRate = _appearancePreferences.UseMaxFrameRate60.Value ? 60 : 30;
    }

    /// <summary>
    /// Deletes the files directly inside the render temp folder. One try covers the whole loop, so
    /// the first failure leaves the remaining files in place.
    /// </summary>
    private void DeleteRenderTempFiles()
    {
        var cachedData = _povRayRenderCachedDataPath;
        if (Directory.Exists(cachedData))
        {
            string[] files = Directory.GetFiles(cachedData);
            try
            {
                foreach (var t in files)
                {
                    File.Delete(t);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                Debug.Log(e.StackTrace);
            }
        }
    }

    /// <summary>
    /// For each active element, setting Invalid and then the saved state forces the element to
    /// reapply its state with the new colour map; inactive elements are skipped.
    /// </summary>
    private void OnColorMapChanged(ColorMapChangedSignal signal)
    {
        var it = LDrawPartToDrawableElementDic.GetEnumerator();
        while (it.MoveNext())
        {
            if (it.Current.Value.gameObject.activeSelf)
            {
                var subPart = it.Current.Value;
                var state = subPart.State;
                subPart.UpdateEnableState(DrawableElementState.Invalid);
                subPart.UpdateEnableState(state);
            }
        }
    }

    /// <summary>
    /// Queues the new parts; Update draws them in later frames.
    /// </summary>
    private void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
    {
        AddPrimitives(signal.Items);
    }

    /// <summary>
    /// Carries state through the asynchronous receive: the buffer it fills and the accepted socket.
    /// </summary>
    public class AsyncObject
    {
        public byte[] Buffer;
        public Socket WorkingSocket;

        public AsyncObject(int bufferSize)
        {
            Buffer = new byte[bufferSize];
        }
    }
}
