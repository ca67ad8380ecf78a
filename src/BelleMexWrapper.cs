/*
 * Takes editing requests and passes each one to the _belleMex core. For most edits it can also
 * record an undo action with _actionTrackingService and send the change to
 * CollaborationManager.current, but only when that manager's TargetFile is the loaded file. Most
 * operations come as a short overload that fills in the undo default and a full overload that does
 * the work. The full overloads differ in order: some call the core first and build the action from
 * the result, while others build the action first so it sees the prior state. The instruction
 * page-design methods follow the same undo pattern, but they write values straight onto page,
 * step, callout, BOM and style data instead of calling the core. Rendering either exports and
 * renders at once or queues an item, which DoPrepareQueueItem_Eyesight later loads, flattens and
 * exports; the static Instance lets dialog callbacks reach the wrapper.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using SolsaRio;
using UnityEngine;
using Script.LDrawFiles;
using Studio.DataModel.Export;
using Studio.DataModel.Info;
using Studio.Application.Configuration.Path;
using Studio.PreferencesFramework;
using Zenject;
using Script.Services;
using Services;
using Services.LDraw;
using Newtonsoft.Json;
using UnityEngine.Rendering;
using Studio.Snowplow.Tracking.Data;
using Studio.Snowplow.Tracking;
using System.Text;
using Script.UI_Script.Exporter;
using InstructionMaker;
using InstructionMaker.DataV2;
using Script.FlexibleElement;
using Script.InstructionMaker.DataV2;
using Studio.DataModel.Camera;
using UndoRedo;
using UnityEngine.Rendering.LookDev;
using System.Linq;

/*
 * this class is wrapper class which gets calls from UI or events from other libraries and calls the core services
 */
public class BelleMexWrapper : ILateDisposable
{
    /// <summary>
    /// Listeners receive the new model first and the old model second. unlinkSubModel raises
    /// onPartUnlinked with the freshly unlinked model, then the model the part used before the
    /// unlink, in that order.
    /// </summary>
    public delegate void LDrawModelDelegate(LDrawModel newModel, LDrawModel oldModel); // (newModel, oldModel);
    /// <summary>
    /// This is the callback shape for DoPrepareQueueItem_Eyesight. That method invokes it once with
    /// the queue item, after the render input file has been exported and IsRenderInputFormatCreated
    /// has been set.
    /// </summary>
    public delegate void RenderQueueItemDelegator(RenderQueueItem queueItem);

    /// <summary>
    /// The message carried by the NullReferenceException that CurrentLoadedModelInstructions throws
    /// when the loaded file yields no instruction data.
    /// </summary>
    private const string k_MissingInsDataErrorMsg = "Instruction Data for loaded model has not been initialized.";

    /// <summary>
    /// The constructor sets it and LateDispose resets it to null, so it points at the most recently
    /// constructed wrapper until disposal. The submodel name dialog callback and
    /// addEmptyStepAfterTheCurrentStep call back through it. Either one throws a
    /// NullReferenceException if it runs after LateDispose has cleared it.
    /// </summary>
    public static BelleMexWrapper Instance { get; private set; }
    
    /// <summary>
    /// Used only by Ins_PageDesign_ChangeBOMItem. It supplies every BOM item that shares an ID, so
    /// one change reaches all of them.
    /// </summary>
    private readonly BOMManager _bomManager;
    /// <summary>
    /// The core model editor. Almost every scene edit here is passed to it, and this class adds the
    /// undo recording and collaboration messages around those calls.
    /// </summary>
    private readonly BelleMex _belleMex;
    /// <summary>
    /// Its EditingPart marks the assembly under edit. removeBricks may clear it,
    /// showOnlySelectedBricks uses it to narrow the scope, and EditAssemblyBrick sets it.
    /// </summary>
    private readonly IAssemblyManager _assemblyManager;
    /// <summary>
    /// Supplies PhotoRealisticRendererCachedDataDirectory. Both render paths create that directory
    /// on demand and place their temporary .dae files in it.
    /// </summary>
    private readonly StudioPathInfoManager _studioPathInfoManager;
    /// <summary>
    /// Its LoadedFile is the document most edits work on. The repeated check
    /// CollaborationManager.current.TargetFile == LoadedFile decides whether an edit is also sent
    /// to collaborators.
    /// </summary>
    private readonly ILoadedFileService _loadedFileService;
    /// <summary>
    /// Searched by LXFML version during export. The first converter whose LXFMLVersion matches is
    /// used, and list order decides which one wins if several match.
    /// </summary>
    private readonly List<ILDrawConverter> _lDrawConverters;
    /// <summary>
    /// Builds a new loader for each queued render item in DoPrepareQueueItem_Eyesight. The loader
    /// is given the item's file path and a callback that stores the result.
    /// </summary>
    private readonly IBrickModelFileLoader.Factory _fileLoaderFactory;

    /// <summary>
    /// Raised at the end of unlinkSubModel, after the optional undo action and the collaboration
    /// message. It fires whether or not undo was requested.
    /// </summary>
    public event LDrawModelDelegate onPartUnlinked;
    
    /// <summary>
    /// Consulted only by getNumberOfHiddenParts.
    /// </summary>
    private readonly TabbarManager _tabbarManager;
    /// <summary>
    /// Receives, through AddAction, every undo action built in this class. Page-design actions can
    /// be flagged IsSubAction before they are added.
    /// </summary>
    private readonly IActionTrackingService _actionTrackingService;
    /// <summary>
    /// DoPrepareQueueItem_Eyesight polls it once per frame until it reports the queued file's
    /// active model as flattened.
    /// </summary>
    private readonly IAsyncLDrawModelFlatteningService _flatteningService;

    /// <summary>
    /// Returns the loaded file's instruction data, read again on each access. The null-conditional
    /// chain folds three cases into one NullReferenceException carrying k_MissingInsDataErrorMsg: a
    /// null service, a null loaded file, or a null GetInsData result. Callers therefore get a
    /// descriptive message instead of a bare null dereference later on.
    /// </summary>
    private Ins_InsData CurrentLoadedModelInstructions
    {
        get
        {
            var insData = _loadedFileService?.LoadedFile?.GetInsData();
            if (insData == null)
                throw new NullReferenceException(k_MissingInsDataErrorMsg);
            return insData;
        }
    }

    /// <summary>
    /// Every dependency arrives through the constructor, and all fields are assigned before
    /// Instance. Code that reaches the wrapper through Instance therefore sees a fully set up
    /// object. A second construction replaces Instance with the newer wrapper.
    /// </summary>
    public BelleMexWrapper(
        BOMManager bomManager,
        BelleMex belleMex,
        IAssemblyManager assemblyManager, 
        StudioPathInfoManager studioPathInfoManager,
        ILoadedFileService loadedFileService,
        List<ILDrawConverter> lDrawConverters,
        IBrickModelFileLoader.Factory fileLoaderFactory,
        TabbarManager tabbarManager,
        IActionTrackingService actionTrackingService,
        IAsyncLDrawModelFlatteningService flatteningService)
    {
        _bomManager = bomManager;
        _belleMex = belleMex;
        _assemblyManager = assemblyManager;
        _studioPathInfoManager = studioPathInfoManager;
        _loadedFileService = loadedFileService;
        _lDrawConverters = lDrawConverters;
        _fileLoaderFactory = fileLoaderFactory;
        _tabbarManager =  tabbarManager;
        _actionTrackingService = actionTrackingService;
        _flatteningService = flatteningService;
        
        Instance = this;
    }

    #region LateDispose Implementation

    /// <summary>
    /// Zenject calls this through ILateDisposable when its container is torn down. Only the static
    /// Instance is cleared, and the injected services are not disposed here.
    /// </summary>
    public void LateDispose()
    {
        Instance = null;
    }
    #endregion
    
    
    /// <summary>
    /// Asks the core for a fresh empty model. No undo action is recorded and nothing is sent to
    /// collaborators.
    /// </summary>
    public void newEmptyModel()
    {
        _belleMex.CreateEmptyModel();
    }
    
    /// <summary>
    /// Opens the file at path through the core. isRecovery is passed along unchanged, and nothing
    /// else happens in this method.
    /// </summary>
    public void openModelByPath(string path, bool isRecovery = false)
    {
        _belleMex.OpenModelByPath(path, isRecovery);
    }


    /// <summary>
    /// Only the Version from exportSettings is read. It selects the converter in the private
    /// overload, and every other setting is left unused at this level.
    /// </summary>
    public void exportModelToLocalFileSystemAsLxf(string newFilePath, LXFMLExportSettings exportSettings)
    {
        exportModelToLocalFileSystemAsLxf(newFilePath, exportSettings.Version);
    }

    private void exportModelToLocalFileSystemAsLxf(string newFilePath, LXFMLVersion lxfmlVersion)
    {
        // First() throws when no registered converter handles the requested LXFML version.
        var converter = _lDrawConverters.First(c => c.LXFMLVersion == lxfmlVersion);
        // The loaded file and its active model's name go to the converter, and the converted
        // result is saved to newFilePath. A null LoadedFile or ActiveModel throws here before
        // anything is written.
        converter.ConvertLDrawToLXFML(_loadedFileService.LoadedFile, _loadedFileService.LoadedFile.ActiveModel.ModelName)
            .Save(newFilePath);

        // Missing-part lists are read from the last conversion, so this call has to follow the
        // conversion above.
        converter.GetMissingPartsInfoFromLastConversion(
            out List<PartInfo> missingParts, out List<PartInfo> partsWithoutIdInDB, 
            out List<PartInfo> partsWithoutElementIdInDB,
            out List<PartInfo> partsWithoutMaterialIdInDB,
            out List<PartInfo> partsWithoutDesignIdInDB);
        
        // The results window opens only when at least one category of unresolved parts is
        // non-empty. A clean conversion shows nothing.
        if (missingParts.Count != 0 || partsWithoutIdInDB.Count != 0 || partsWithoutElementIdInDB.Count != 0 || partsWithoutMaterialIdInDB.Count != 0 || partsWithoutDesignIdInDB.Count != 0)
        {
            // The window is created for the LDRAW_2_INS tab. It receives the five lists in the
            // same order the converter produced them: missing parts, then parts without an ID, an
            // element ID, a material ID and a design ID.
            var missingPartsWindow = ExportAsLxfResultWindow.Instantiate(Ui_TabID.LDRAW_2_INS);
            missingPartsWindow.initContents(missingParts, partsWithoutIdInDB, partsWithoutElementIdInDB, partsWithoutMaterialIdInDB, partsWithoutDesignIdInDB);
        }
        
    }

    /// <summary>
    /// Returns UniTaskVoid, so callers cannot await it. The export and render in the immediate path
    /// run after the caller has moved on, and any exception is not handed back to the caller. All
    /// render settings are fixed into renderInfo before the only await.
    /// </summary>
    public async UniTaskVoid RenderModelByEyesight(string fileName, TELBEVEXRendererConfig conf, CameraInformation cameraInformation, bool isImmediate)
    {
        // Directory.CreateDirectory also creates any missing parent directories. The full cache
        // path therefore exists before a temporary file path is taken inside it.
        if (!Directory.Exists(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory))
        {
            Directory.CreateDirectory(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);
        }

        // A fresh temporary file path inside the renderer cache is taken for each render. Any
        // stale file at that path is deleted first, so the exporter never appends to old data.
        var daeFile = StudioPathInfoManager.GetTempFilePath(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory, ".dae");
        
        if (File.Exists(daeFile))
        {
            File.Delete(daeFile);
        }
        
        // The ground is turned off when the model's top, with y negated, lies beyond the camera's
        // negated height. In other words, the camera sits below the model's upper bound along
        // Unity's y axis, as the two values are compared here.
        bool shouldTurnOffGround = (-_loadedFileService.LoadedFile.ActiveModel.Bounds.max.y) - 0 > (-cameraInformation.position.y);
        // One RenderInfo carries everything the render manager needs. The same object goes either
        // straight into DoRender or into the queued item, so both paths read the same fields.
        RenderInfo renderInfo = new RenderInfo();
        renderInfo.config = conf;
        renderInfo.CameraInformation = cameraInformation;
        renderInfo.shouldTurnOffGround = shouldTurnOffGround;
        // Called after config has been assigned, and passed that same config object.
        renderInfo.SetTelbevexRenderInfo(renderInfo.config);
        renderInfo.targetFile = fileName;
        renderInfo.daeFile = daeFile;
        // numParts counts the active model's SubLDrawPartsList entries at this moment. A queued
        // item keeps this count even if the model is edited before the item is prepared.
        renderInfo.numParts = _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList.Count;
        
        // An immediate render exports the scene and renders it at once. Otherwise only render info
        // is queued, and the export happens later in DoPrepareQueueItem_Eyesight.
        if (isImmediate)
        {
            // The loaded file is captured in a local before the await, so that object is what gets
            // exported even if the loaded file changes while the export runs.
            var loadedFile = _loadedFileService.LoadedFile;
            await _belleMex.ExportModelAsColladaForEyesightAsync(daeFile, loadedFile, conf, cameraInformation, true);
            // DoRender runs only after the awaited export has returned, so the .dae file it reads
            // is complete.
            RenderManager.Instance.DoRender(renderInfo, true);
        }            
        else
        {
            // The queued item carries renderInfo with daeFile already chosen.
            // DoPrepareQueueItem_Eyesight later exports into that same path, using the same config
            // and camera captured here.
            var queueItem = new RenderQueueItem(renderInfo);
            RenderManager.Instance.AddQueueItem(queueItem);
        }
    }   

    /// <summary>
    /// This coroutine loads the queued file, waits until its model is flattened, exports it to the
    /// render input format, and then marks the item ready and invokes the callback.
    /// </summary>
    public IEnumerator DoPrepareQueueItem_Eyesight(RenderQueueItem queueItem, RenderQueueItemDelegator callback)
    {
        // The daeFile, config and camera used for the export all come from the render info stored
        // when the item was queued, not from the current scene.
        var renderInfo = queueItem.RenderInfo;
        
        // A new loader is made for each queued item. Its callback stores the loaded file on the
        // queue item, and that field is what the wait loop below checks.
        _fileLoaderFactory
            .Create(new IBrickModelFileLoader.InitializationData
            {
                Path = queueItem.LDrawFilePath,
                Callback = ldrawFile => queueItem.LDrawFile = ldrawFile
            })
            .DoWork();
        
        // The loader reports its result through the callback. This loop polls once per frame until
        // the file is set, and it never ends if the loader never calls back.
        while (queueItem.LDrawFile == null)
        {
            yield return null;
        }

        // Makes sure the cache directory exists before the export writes renderInfo.daeFile into
        // it.
        if (!Directory.Exists(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory))
            Directory.CreateDirectory(_studioPathInfoManager.PhotoRealisticRendererCachedDataDirectory);
            
        // RequestAndCheckModelFlattening is polled each frame. It returns true once the active
        // model is flattened, and the export has to wait for that.
        while (!_flatteningService.RequestAndCheckModelFlattening(queueItem.LDrawFile.ActiveModel))
        {
            yield return null;
        }
        
        // ToCoroutine wraps the UniTask, so this coroutine resumes only after the export has
        // finished. Unlike the immediate path, no fifth argument is passed, so the export method's
        // own default applies.
        yield return _belleMex.ExportModelAsColladaForEyesightAsync(
                renderInfo.daeFile, queueItem.LDrawFile, renderInfo.config, renderInfo.CameraInformation).ToCoroutine();
        
        // This flag is set only after the export has finished, so the render manager does not read
        // a half-written file.
        queueItem.IsRenderInputFormatCreated = true;

        // The callback is optional. With a null callback, the item is still flagged as ready for
        // the render manager to pick up.
        if (callback != null)
            callback(queueItem);
    }

    /// <summary>
    /// Returns the model the core unlink produced. Undo history, collaborators and onPartUnlinked
    /// listeners are updated with the same pair of models.
    /// </summary>
    public LDrawModel unlinkSubModel(LDrawPart part, bool useUndo = true)
    {
        var originalModel = part.Model;
        var file = _loadedFileService.LoadedFile;
        // The original model is read before the unlink, because part.Model changes once the part
        // is detached.
        var unlinkedModel = _belleMex.unlinkFromSubModel(file, part);

        // When undo is off, the unlink is still sent to collaborators and listeners. Only the
        // history entry is skipped.
        if (useUndo)
        {
            // The action holds the part together with both models: the one it came from and the
            // one it now uses.
            var action = new UnlinkSubmodelAction(part, originalModel, unlinkedModel);
            _actionTrackingService.AddAction(action);
        }

        // Collaborators receive the same three values as the undo action, but only when the shared
        // target file is the loaded file.
        if (CollaborationManager.current.TargetFile == file) CollaborationManager.current.unlinkSubModel(part, originalModel, unlinkedModel);
        // The event fires after the collaboration message. The new model comes first, following
        // the delegate's (newModel, oldModel) order.
        onPartUnlinked?.Invoke(unlinkedModel, originalModel);

        return unlinkedModel;
    }

    /// <summary>
    /// Links one part to an existing model through the core. The link is sent to collaborators when
    /// the shared target file is the loaded file.
    /// </summary>
    public void linkAPartToSubModel(LDrawPart part, LDrawModel model, bool useUndo = false)
    {
        _belleMex.linkAPartToSubModel(part, model);
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.linkSubModel(part, model);
    }

    /// <summary>
    /// Returns false when nothing was linked or the link failed. Returns true when the link
    /// completed, and also when the main-model dialog was opened and the outcome is still pending.
    /// </summary>
    public bool linkSelectingSubModels(bool useUndo = true)
    {
        // At least two selected parts are needed to link. Any selected part whose model is not a
        // user-level submodel stops the whole operation with no change made.
        if (SelectionManager.Instance.SelectingCount < 2) return false;
        // A copy of the selection is taken, so selection changes made later do not alter the list
        // used for linking, undo and collaboration below.
        var partList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        var originalModels = new List<LDrawModel>();
        var transforms = new List<Matrix4x4>();
        foreach (var part in partList)
        {
            if (!part.Model.IsUserLevelSubModel)
            {
                return false;
            }
        }
        
        // Original models and transforms are recorded in selection order, so index i in each list
        // matches partList[i] for undo.
        var mainPart = partList[0];
        // Index 0 is handled before the loop, so the first part is both the starting main part and
        // the first entry in the undo lists. The loop then starts at 1.
        originalModels.Add(mainPart.Model);
        transforms.Add(mainPart.TransformMatrix);

        // The main part becomes the one whose model has the most subscribed parts. On a tie the
        // earlier part in the selection wins, since the comparison is strict.
        for (var i = 1; i < partList.Count; i++)
        {
            if (mainPart.Model.SubscribedPartsSetForSubModel.Count < partList[i].Model.SubscribedPartsSetForSubModel.Count)
            {
                mainPart = partList[i];
            }
            originalModels.Add(partList[i].Model);
            transforms.Add(partList[i].TransformMatrix);
        }

        // The result code decides what happens next. Below zero is a failure, zero means the user
        // must pick the main model, and any positive value means the link is done.
        var result = _belleMex.linkSubModels(_loadedFileService.LoadedFile, partList);
        // A negative result means the link failed. Only -3, which means the models are not
        // identical, gets a message shown to the user.
        if (result < 0)
        {
            if (result == -3)
                OkayWindow.Instantiate("Failed to link. Selected submodels are not identical.", "Error");
            return false;
        }
        
        // A result of 0 asks the user to choose a main model. The link is then forced through
        // forcelinkSelectingSubModels, which rereads the current selection when the dialog is
        // submitted.
        if (result == 0)
        {
            // Nothing is recorded or sent in this branch. If the user confirms,
            // forcelinkSelectingSubModels does all of that later. If isYes is false, nothing
            // further happens here.
            LinkSubModelWindow.Instantiate().onSubmit += (isYes, mainModel) =>
            {
                if (isYes) forcelinkSelectingSubModels(mainModel);
            };
        }
        else
        {
            if (useUndo)
            {
                // mainPart.Model is the model chosen by the subscriber count above. The action
                // also keeps each part's original model and transform, gathered in selection
                // order.
                var action = new LinkSubmodelsAction(partList, originalModels, transforms, mainPart.Model);
                _actionTrackingService.AddAction(action);
            }

            if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
            {
                // Every selected part, the main part included, is sent as linked to
                // mainPart.Model.
                for (var i = 0; i < partList.Count; i++)
                {
                    CollaborationManager.current.linkSubModel(partList[i], mainPart.Model);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Runs after the user has chosen mainModel. The selection is read again and checked with the
    /// same two rules as linkSelectingSubModels. No main part is picked here, because mainModel is
    /// given.
    /// </summary>
    bool forcelinkSelectingSubModels(LDrawModel mainModel, bool useUndo = true)
    {
        if (SelectionManager.Instance.SelectingCount < 2) return false;
        var partList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        var originalModels = new List<LDrawModel>();
        var transforms = new List<Matrix4x4>();
        foreach (var part in partList)
        {
            if (!part.Model.IsUserLevelSubModel)
            {
                return false;
            }
        }

        
        // Original models and transforms are captured for every part, starting at index 0, before
        // forceLinkSubModels changes them. originalModels[i] then pairs with partList[i] in the
        // collaboration loop below.
        for (var i = 0; i < partList.Count; i++)
        {
            
            originalModels.Add(partList[i].Model);
            transforms.Add(partList[i].TransformMatrix);
        }
        _belleMex.forceLinkSubModels(_loadedFileService.LoadedFile, mainModel, partList);

        // The undo action records the user's chosen mainModel as the link target.
        if (useUndo) {
            var action = new LinkSubmodelsAction(partList, originalModels, transforms, mainModel);
            _actionTrackingService.AddAction(action);
        }
        
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
        {
            for (var i = 0; i < partList.Count; i++)
            {
                // Forced links are sent to collaborators as unlink calls that pass each part's
                // original model and the chosen main model. The standard link path uses
                // linkSubModel instead.
                CollaborationManager.current.unlinkSubModel(partList[i], originalModels[i], mainModel);
            }
        }
        // The selection is rebuilt from the same parts, so it reflects the parts' new models after
        // the link.
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(partList, false);
        
        return true;
    }

    /// <summary>
    /// Only collaborators are told that editing moved into the submodel along partPath. No local
    /// state changes in this method.
    /// </summary>
    public void editSubmodel(List<LDrawPart> partPath)
    {
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.editSubModel(partPath);
    }
    
    /// <summary>
    /// Tells collaborators that submodel editing has ended. Nothing local changes here.
    /// </summary>
    public void endEditingSubmodel()
    {
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.editSubModelEnd();
    }
    
    /// <summary>
    /// Opens a name dialog. The submodel is created only when the user submits, from the partList
    /// that the callback captured when the dialog opened.
    /// </summary>
    public void createSubmodel(List<LDrawPart> partList)
    {
        var textInputWindow = TextInputWindow.Instantiate("Submodel name", "Create submodel");
        // The suggested name comes from the loaded file's NewSubModelName. The user can keep it or
        // type a different name.
        textInputWindow.DefaultText = _loadedFileService.LoadedFile.NewSubModelName();
        textInputWindow.onSubmit += delegate (string name)
        {
            // Replace invalid lone surrogate characters, then remove extra spaces
            name = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(name.Trim()));
            
            // The loop repeats because one pass of Replace can leave new double spaces. For
            // example, four spaces become two after one pass and one after the second.
            while (name.Contains("  "))
                name = name.Replace("  ", " ");

            // The submodel is created with undo, but the rename that follows is not recorded, so
            // one undo entry covers the creation.
            var linkedPart = BelleMexWrapper.Instance.createSubmodel(partList, true);
            // Because sendToCollabo defaults to true, the rename still goes to collaborators even
            // though it is not recorded for undo.
            BelleMexWrapper.Instance.renameModel(linkedPart.Model, name, false);
        };
        
        // The window rejects names that are not new file names or that contain characters invalid
        // in submodel names.
        textInputWindow.textChecker = ModelLibrary.Instance.isNewFileName;
        textInputWindow.InvalidCharacters = LDrawModel.InvalidSubmodelNameChars;
    }

    /// <summary>
    /// Moves partList into a new submodel and returns the part that places it. In the undo path, it
    /// returns null when the core creates nothing.
    /// </summary>
    public LDrawPart createSubmodel(List<LDrawPart> partList, bool useUndo)
    {
        LDrawPart newPart = null;
        // A copy of partList is kept as it was passed. Whatever the core does with partList,
        // collaborators still receive the original list of parts.
        var oldPartList = new List<LDrawPart>(partList);
        // The set gathers each part's parent step once, even when several parts share a step.
        var originalStepSet = new HashSet<LDrawStep>();
        ICollection<LDrawStep> deletedSteps;
        foreach (var part in partList)
        {
            originalStepSet.Add(part.ParentStep);
        }
                
        if (useUndo)
        {
            var createSubModelAction = new CreateSubModelAction(partList);
            // With undo on, the action is built before creation so it can capture the state
            // beforehand. A null result returns before anything is recorded or sent.
            newPart = _belleMex.CreateSubmodel(partList, out deletedSteps);
            if (newPart == null) return null;
        
            // SetActionResultState runs after creation, so the action holds the state after the
            // change as well as what it captured at construction.
            createSubModelAction.SetActionResultState();
            createSubModelAction.NewPart = newPart;
            createSubModelAction.RemovedStepList = deletedSteps;
            
            _actionTrackingService.AddAction(createSubModelAction);
        }
        else
        {
            newPart = _belleMex.CreateSubmodel(partList, out deletedSteps);
        }

        // Collaborators receive the new part and the list of parts it replaced.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.createSubModel(newPart, oldPartList);

        // Steps emptied by moving their parts into the submodel are removed without a separate
        // undo entry, since CreateSubModelAction already holds RemovedStepList.
        if (deletedSteps.Count > 0)
        {
            removeSteps(deletedSteps, false);
        }
        return newPart;
    }

    /// <summary>
    /// Releases the parts of one submodel placement and returns the steps the core reports for
    /// them. The returned list is what the undo action and collaborators are given.
    /// </summary>
    public List<LDrawStep> partsOutSubmodel (LDrawPart part, bool preserveSteps = true, bool isReleaseRecursively = false, bool useUndo = true)
    {
        List<LDrawStep> newStepList;
        // Stays null when undo is off, and the collaboration call then receives null as the
        // action.
        PartsOutSubModelAction partsOutSubModelAction = null;
        if (useUndo)
        {
            partsOutSubModelAction = new PartsOutSubModelAction(part, preserveSteps);
            // The third argument is true for a single submodel and false inside the batch loop
            // below.
            newStepList = _belleMex.partsOutSubmodel(part, preserveSteps, true, isReleaseRecursively);
            // The action learns the new steps only after the release, since the core produces them
            // during it.
            partsOutSubModelAction.updatePartsOutedStep(newStepList);
            _actionTrackingService.AddAction(partsOutSubModelAction);
        }
        else
        {
            newStepList = _belleMex.partsOutSubmodel(part, preserveSteps, true, isReleaseRecursively);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.partsOutSubModel(part, newStepList, preserveSteps, isReleaseRecursively, partsOutSubModelAction);
        return newStepList;
    }

    /// <summary>
    /// Releases several submodel placements. When undo is on, one shared action covers them all.
    /// </summary>
    public void partsOutSubmodels (List<LDrawPart> partList, bool preserveSteps = true, bool isReleaseRecursively = false, bool useUndo = true)
    {
        // The list is copied first. If the caller passed the selection list itself, clearing the
        // selection below cannot then change the list being walked.
        var subs = new List<LDrawPart>(partList);
        if (useUndo)
        {
            PartsOutSubModelsAction partsOutSubModelsAction = new PartsOutSubModelsAction(subs, preserveSteps);
            // The selection is cleared before any submodel is released, so no part that is about
            // to be replaced stays selected.
            SelectionManager.Instance.clearSelection();
            foreach (LDrawPart subPart in subs)
            {
                var newStepList = _belleMex.partsOutSubmodel(subPart, preserveSteps, false, isReleaseRecursively);
                // Each part's new steps are recorded on the shared action under that part, so undo
                // can reverse each release on its own.
                partsOutSubModelsAction.updatePartsOutedStep(subPart, newStepList);
                // In the batch path, collaboration updates are sent for each part with no check of
                // the target file, unlike the single-part path.
                CollaborationManager.current.partsOutSubModel(subPart, newStepList, preserveSteps, isReleaseRecursively, partsOutSubModelsAction);
            }
            // The shared action is added once, after every part has been released and recorded.
            _actionTrackingService.AddAction(partsOutSubModelsAction);
        }
        else
        {
            SelectionManager.Instance.clearSelection();

            foreach (var subPart in subs) {
                // Without undo, steps are always preserved during the release, while the caller's
                // preserveSteps value is still what collaborators receive.
                var newStepList = _belleMex.partsOutSubmodel(subPart, true, false, isReleaseRecursively);
                CollaborationManager.current.partsOutSubModel(subPart, newStepList, preserveSteps, isReleaseRecursively, null);
            }
        }
    }

    /// <summary>
    /// Adds one brick with undo on.
    /// </summary>
    public void addBrick(LDrawPart part)
    {
        addBrick(part, true);
    }

    /// <summary>
    /// The core adds the brick first. The action is then built from the part, and collaborators are
    /// told last.
    /// </summary>
    public void addBrick(LDrawPart part, bool useUndo)
    {
        _belleMex.addBrick(part);
        if (useUndo)
        {
            AddBricksAction addBrickAction = new AddBricksAction(part);
            _actionTrackingService.AddAction(addBrickAction);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.addBrick(part);
    }

    /// <summary>
    /// Adds one brick to the given step, with undo and collaboration both on.
    /// </summary>
    public void addBrick(LDrawStep step, LDrawPart part)
    {
        addBrick(step, part, true);
    }
    
    /// <summary>
    /// When sendToCollaboration is false, the change stays local even while the shared target file
    /// is the loaded file.
    /// </summary>
    public void addBrick(LDrawStep step, LDrawPart part, bool useUndo, bool sendToCollaboration = true)
    {
        _belleMex.addBrick(step, part);
        if (useUndo)
        {
            AddBricksAction addBrickAction = new AddBricksAction(part);
            _actionTrackingService.AddAction(addBrickAction);
        }

        // The non-short-circuit & means both operands are always evaluated. Both must be true for
        // the change to reach collaborators.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile & sendToCollaboration) CollaborationManager.current.addBrick(part);
    }

    /// <summary>
    /// Adds several bricks with undo on. One action covers the whole list.
    /// </summary>
    public void addBricks(List<LDrawPart> partList)
    {
        addBricks(partList, true);
    }

    /// <summary>
    /// The core adds the whole list in one call, and one AddBricksAction is built from the same
    /// list afterward.
    /// </summary>
    public void addBricks(List<LDrawPart> partList, bool useUndo)
    {
        _belleMex.addBricks(partList);
        if (useUndo)
        {
            AddBricksAction addBricksAction = new AddBricksAction(partList);
            _actionTrackingService.AddAction(addBricksAction);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.addBricks(partList);
    }
    
    /// <summary>
    /// Adds several bricks to the given step, with undo and collaboration both on.
    /// </summary>
    public void addBricks(LDrawStep step, List<LDrawPart> partList)
    {
        addBricks(step, partList, true);
    }
    
    /// <summary>
    /// Same order as the single-brick step overload. The core goes first, then the optional action,
    /// then collaboration.
    /// </summary>
    public void addBricks(LDrawStep step, List<LDrawPart> partList, bool useUndo, bool sendToCollaboration = true)
    {
        _belleMex.addBricks(step, partList);
        if (useUndo)
        {
            AddBricksAction addBricksAction = new AddBricksAction(partList);
            _actionTrackingService.AddAction(addBricksAction);
        }
        
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile & sendToCollaboration) 
        {
            CollaborationManager.current.addBricks(partList);
            // After adding bricks to a given step, their transforms are sent as well, so
            // collaborators place the bricks where they sit locally.
            CollaborationManager.current.updateBricksTransform(partList);
        }
    }

    /// <summary>
    /// Inserts at index with undo on and notifyModified on.
    /// </summary>
    public void insertBrick(LDrawStep step, LDrawPart part, int index)
    {
        insertBrick(step, part, index, true);
    }
    
    /// <summary>
    /// notifyModified goes only to the core call. Whether an undo action is recorded or a
    /// collaboration message is sent does not depend on it.
    /// </summary>
    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool useUndo, bool notifyModified = true)
    {
        _belleMex.insertBrick(step, part, index, notifyModified);
        if (useUndo)
        {
            InsertBricksAction insertBricksAction = new InsertBricksAction(part);
            _actionTrackingService.AddAction(insertBricksAction);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.insertBrick(part);
    }

    /// <summary>
    /// Removes one brick with undo on. It goes through removeBricks, so the assembly and
    /// collaboration rules there apply.
    /// </summary>
    public void removeBrick(LDrawPart part)
    {
        removeBrick(part, true);
    }
    
    /// <summary>
    /// Wraps the part in a one-element list. removeEmptyStep and sendToCollaboration take their
    /// defaults, and the bool result is dropped.
    /// </summary>
    public void removeBrick(LDrawPart part, bool useUndo)
    {
        removeBricks(new List<LDrawPart>() {part}, useUndo);
    }

    /// <summary>
    /// Removes the list with undo on and returns removeBricks' result.
    /// </summary>
    public bool removeBricks(List<LDrawPart> partList)
    {
        return removeBricks(partList, true);
    }
    
    /// <summary>
    /// Returns true once the bricks have been handed to the core. Returns false for null or empty
    /// input, or when building the undo action throws a NullReferenceException.
    /// </summary>
    public bool removeBricks(List<LDrawPart> partList, bool useUndo, bool removeEmptyStep = true, bool sendToCollaboration = true)
    {
        // A null or empty list removes nothing, records no undo action and returns false.
        if (partList == null || partList.Count == 0)
        {
            return false;
        }

        // The caller's list is copied, because an assembly being edited may be appended below and
        // the caller's list must stay as it was.
        var list = new List<LDrawPart>(partList);

        var editingPart = _assemblyManager.EditingPart;
        if (editingPart != null)
        {
            // An assembly under edit counts as removed when it is in the list itself, or when all
            // of its sub-bricks are. In the second case it is added to the list, so the assembly
            // goes along with its bricks.
            var subBricks = editingPart.AllSubBricks.ToHashSet();
            if (list.Contains(editingPart))
            {
                // Editing mode is cleared before the removal, so the assembly manager is never
                // left pointing at a part that is gone.
                _assemblyManager.EditingPart = null;
            }
            else if (list.Count >= subBricks.Count && subBricks.All(list.Contains))
            {
                // For example, take an assembly with sub-bricks A and B. Removing [A, B] passes
                // both checks, so the assembly is appended and removed too. Removing [A] alone
                // fails the count check and leaves the assembly in place. The count test rejects
                // short lists before the per-item check runs.
                _assemblyManager.EditingPart = null;
                list.Add(editingPart);
            }
        }

        // Stays null when undo is off, and deleteBricks then receives null as the action.
        RemoveBricksAction removeBricksAction = null;
        if (useUndo)
        {
            // A NullReferenceException while building the undo action aborts the whole removal
            // before any brick is deleted, and the method returns false.
            try
            {
                removeBricksAction = new RemoveBricksAction(list);
                _actionTrackingService.AddAction(removeBricksAction);
            }
            catch (NullReferenceException e)
            {
                UnityEngine.Debug.LogException(e);
                return false;
            }
        }
        

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile & sendToCollaboration)
        {
            // The collaboration message is built before the local removal, because it must still
            // be able to read the bricks while they are in the model.
            var message = CollaborationManager.current.deleteBricks(list, removeBricksAction);
            // The core returns a collection of steps from the removal. In this branch it is used
            // only to build the collaboration undo entry below.
            var steps = _belleMex.removeBricks(list);
            // Steps that the removal left empty are attached to the collaboration undo entry, but
            // only when a message was produced and emptying steps is allowed.
            if (removeEmptyStep && steps.Count != 0 && message != null) {
                var removeStepsAction = new RemoveStepsAction(steps);
                CollaborationManager.current.AddUndoAction(message, removeStepsAction);
            }
        }
        else
        {
            // The core's returned steps are not used in this branch, so removeEmptyStep has no
            // effect when the change is not sent to collaborators.
            _belleMex.removeBricks(list);
        }
        return true;
    }

    /// <summary>
    /// Reorders a primitive inside its step through the core only. No undo action is recorded and
    /// no collaboration message is sent.
    /// </summary>
    public void changeBrickIndex(LDrawStep step, LDrawPrimitive primitive, int index)
    {
        _belleMex.changeBrickIndex(step, primitive, index);
    }

    /// <summary>
    /// Inserts through the four-argument insertStep, so undo and collaboration are both on. For
    /// example, a current step at index 2 places the new step at index 3, just after it.
    /// </summary>
    public void addEmptyStepAfterTheCurrentStep()
    {
        var newStep = new LDrawStep();
        var targetModel = _belleMex.CurrentStep.ParentModel;
        // The new empty step goes right after the current step in that step's own model. If the
        // current step is not in the model, IndexOf gives -1 and the index becomes 0.
        var targetIndex = targetModel.Steps.IndexOf(_belleMex.CurrentStep) + 1;
        Instance.insertStep(_loadedFileService.LoadedFile, targetModel, targetIndex, newStep);
    }

    /// <summary>
    /// Adds an empty step with undo on and drops the returned step.
    /// </summary>
    public void addEmptyStep()
    {
        addEmptyStep(true);
    }

    /// <summary>
    /// The core creates and places the empty step. The action and the collaboration message are
    /// then built from the step it returns.
    /// </summary>
    public LDrawStep addEmptyStep(bool useUndo)
    {
        LDrawStep emptyStep = _belleMex.addEmptyStep();
        
        if (useUndo)
        {
            AddStepAction addStepAction = new AddStepAction(emptyStep);
            _actionTrackingService.AddAction(addStepAction);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.insertStep(emptyStep);
        return emptyStep;
    }

    /// <summary>
    /// Adds a step with undo on.
    /// </summary>
    public void addStep(LDrawStep step)
    {
        addStep(step, true);
    }
    
    /// <summary>
    /// Unlike addEmptyStep, the action is built before the core adds the step.
    /// </summary>
    public void addStep(LDrawStep step, bool useUndo)
    {
        if (useUndo)
        {
            AddStepAction addStepAction = new AddStepAction(step);
            _actionTrackingService.AddAction(addStepAction);
        }

        _belleMex.addStep(step);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.insertStep(step);
    }

    /// <summary>
    /// Chooses the target model and forwards to the full insertStep with the loaded file. An index
    /// that does not fit the chosen model is handled by the core.
    /// </summary>
    public void insertStep(int index, LDrawStep step, bool useUndo, bool sendToCollaboration = true)
    {
        var file = _loadedFileService.LoadedFile;
        // The step goes into the submodel being edited when there is one. Otherwise it goes into
        // the file's active model.
        var model = SubModelEditingManager.Instance.EditingPart == null ? file.ActiveModel : SubModelEditingManager.Instance.EditingPart.Model;
        
        insertStep(file, model, index, step, useUndo, sendToCollaboration);
    }
    
    /// <summary>
    /// Undo and collaboration are both on.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel targetModel, int index, LDrawStep step)
    {
        insertStep(targetFile, targetModel, index, step, true, true);
    }

    /// <summary>
    /// The core inserts the step first, so the action is built from the step already in place.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel targetModel, int index, LDrawStep step, bool useUndo, bool sendToCollaboration = true)
    {
        _belleMex.insertStep(targetFile, targetModel, index, step);
        
        if (useUndo)
        {
            InsertStepsAction insertStepAction = new InsertStepsAction(step);
            _actionTrackingService.AddAction(insertStepAction);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile & sendToCollaboration) CollaborationManager.current.insertStep(step);
    }

    /// <summary>
    /// Removes one step with undo on and drops the returned action.
    /// </summary>
    public void removeStep(LDrawStep step)
    {
        removeStep(step, true);
    }

    /// <summary>
    /// Returns the recorded action, or null when undo is off, so callers can keep a reference to
    /// what was added.
    /// </summary>
    public IUndoAction removeStep(LDrawStep step, bool useUndo)
    {
        RemoveStepAction removeStepAction = null;
        if (useUndo)
        {
           removeStepAction = new RemoveStepAction(step);
            // The undo action is recorded before the step is removed, so it can capture where the
            // step sat.
            _actionTrackingService.AddAction(removeStepAction);
        }
        
        _belleMex.removeStep(step);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
        {
            // Collaboration takes a set of steps, so the single step is wrapped in a one-element
            // set.
            HashSet<LDrawStep> hashSet = new HashSet<LDrawStep>();
            hashSet.Add(step);

            CollaborationManager.current.deleteSteps(hashSet);
        }

        return removeStepAction;
    }

    /// <summary>
    /// Removes a set of steps with undo on.
    /// </summary>
    public void removeSteps(HashSet<LDrawStep> stepSet)
    {
        removeSteps(stepSet, true);
    }

    /// <summary>
    /// Returns the recorded action. Returns null when undo is off or when steps is empty.
    /// </summary>
    public IUndoAction removeSteps(ICollection<LDrawStep> steps, bool useUndo)
    {
        // An empty collection returns null at once, with no undo entry and nothing sent.
        if (steps.Count == 0) return null;
        
        RemoveStepsAction removeStepsAction = null;
        if (useUndo)
        {
            removeStepsAction = new RemoveStepsAction(steps);
            _actionTrackingService.AddAction(removeStepsAction);
        }

        // Collaborators are told about the deletion before the local removal, the reverse of the
        // single-step path.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.deleteSteps(steps);
        _belleMex.removeSteps(steps);
        
        return removeStepsAction;
    }
    
    /// <summary>
    /// Merges the listed steps with undo on.
    /// </summary>
    public void mergeSteps(List<LDrawStep> stepList)
    {
        mergeSteps(stepList, true);
    }

    /// <summary>
    /// The action is built before the merge, so it is created while the steps are still separate.
    /// </summary>
    public void mergeSteps(List<LDrawStep> stepList, bool useUndo)
    {
        if (useUndo)
        {
            MergeStepsAction mergeStepsAction = new MergeStepsAction(stepList);
            _actionTrackingService.AddAction(mergeStepsAction);
        }

        _belleMex.mergeSteps(stepList);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.mergeSteps(stepList);
    }

    /// <summary>
    /// Flips the listed steps with undo on.
    /// </summary>
    public void flipSteps(List<LDrawStep> stepList)
    {
        flipSteps(stepList, true);
    }

    /// <summary>
    /// Neither overload sends anything to collaborators. Only the core call and the optional undo
    /// action are involved.
    /// </summary>
    public void flipSteps(List<LDrawStep> stepList, bool useUndo)
    {
        if (useUndo)
        {
            FlipStepsAction flipStepsAction = new FlipStepsAction(stepList);
            _actionTrackingService.AddAction(flipStepsAction);
        }

        _belleMex.flipSteps(stepList);
    }

    /// <summary>
    /// This overload defaults useUndo to false, unlike most of the short overloads here.
    /// </summary>
    public void translateABrick(LDrawPart part, Vector3 newPos)
    {
        translateABrick(part, newPos, false);
    }
    
    /// <summary>
    /// With undo on, the matrix is read before and after the core move, so the action holds both
    /// exact transforms.
    /// </summary>
    public void translateABrick(LDrawPart part, Vector3 newPos, bool useUndo)
    {
        if (useUndo)
        {
            var beforeMatrix = part.TransformMatrix;
            _belleMex.translateABrick(part, newPos);
            TransformBricksAction translateBrickAction = new TransformBricksAction(part, beforeMatrix, part.TransformMatrix);
            _actionTrackingService.AddAction(translateBrickAction);
        }
        else
        {
            _belleMex.translateABrick(part, newPos);
        }

        // updateBricksTransform takes a list, so the single part is wrapped in one.
        List<LDrawPart> partList = new List<LDrawPart>();
        partList.Add(part);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(partList);
    }

    /// <summary>
    /// Applies one matrix per part through the core to the visible parts, or to all parts when
    /// onlyVisible is false.
    /// </summary>
    public void translateBricks(List<LDrawPart> partList, List<Matrix4x4> newTransformList, bool useUndo, bool onlyVisible = true)
    {
        var partTranslateList = new List<LDrawPart>(partList);
        // Hidden parts are left out of the move when onlyVisible is set. newTransformList is
        // indexed by position in the filtered list, so it has to line up with the visible parts
        // and not with partList.
        if (onlyVisible) partTranslateList.RemoveAll(p => p.IsHided);
        if (useUndo)
        {
            // The starting transforms are the parts' current matrices, read before any part moves.
            List<Matrix4x4> originTransformList = new List<Matrix4x4>();
            foreach (var part in partTranslateList) originTransformList.Add(part.TransformMatrix);
            
            // For example, take partList [A, B, C] with B hidden and onlyVisible true. A takes
            // newTransformList[0] and C takes newTransformList[1]. newTransformList needs at least
            // as many entries as the filtered list.
            for (var i = 0; i < partTranslateList.Count; i++) _belleMex.translateABrick(partTranslateList[i], newTransformList[i]);
            // The action stores newTransformList itself as the state after the change, paired by
            // index with the filtered parts.
            var translateBricksAction = new TransformBricksAction(partTranslateList, originTransformList, newTransformList);
            _actionTrackingService.AddAction(translateBricksAction);
        }
        else
        {
            for (var i = 0; i < partTranslateList.Count; i++) _belleMex.translateABrick(partTranslateList[i], newTransformList[i]);
        }

        // The unfiltered partList is what collaborators receive, hidden parts included.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(partList);
    }

    /// <summary>
    /// Moves the selected parts by passing them to the core's translateBricks with pointingPart and
    /// newPos. Undo and collaboration are added around that call.
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, Vector3 newPos, bool useUndo, bool onlyVisible = true)
    {
        var selectingBricks = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (onlyVisible) selectingBricks.RemoveAll(p => p.IsHided);
        if (useUndo)
        {
            List<Matrix4x4> originTransformList = new List<Matrix4x4>();

            // Undo starts from the transforms the selection held when the drag began, not from the
            // current ones, so a whole drag undoes as one step. Parts missing from the map fall
            // back to identity.
            var transformMap = SelectionManager.Instance.InitialTransformMap;
            foreach (var part in selectingBricks)
            {
                if (transformMap.TryGetValue(part, out var originTransform))
                {
                    originTransformList.Add(originTransform);
                }
                else
                {
                    originTransformList.Add(Matrix4x4.identity);
                }
            }
            
            // The transforms after the move are read back from the parts once the core has moved
            // them.
            _belleMex.translateBricks(selectingBricks, pointingPart, newPos);
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();

            foreach (var part in selectingBricks)
            {
                newTransformList.Add(part.TransformMatrix);
            }
            var translateBricksAction = new TransformBricksAction(selectingBricks, originTransformList, newTransformList);
            _actionTrackingService.AddAction(translateBricksAction);
        }
        else
        {
            _belleMex.translateBricks(selectingBricks, pointingPart, newPos);
        }

        // Collaborators receive the full current selection, hidden parts included, not the
        // filtered list that was moved.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
    }

    /// <summary>
    /// Same as the Vector3 overload, except the core receives a whole target matrix.
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform, bool useUndo, bool onlyVisible = true)
    {
        var selectingBricks = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (onlyVisible) selectingBricks.RemoveAll(p => p.IsHided);
        if (useUndo)
        {
            List<Matrix4x4> originTransformList = new List<Matrix4x4>();

            // As in the Vector3 overload, any part without an entry in InitialTransformMap uses
            // the identity matrix as its starting transform.
            var transformMap = SelectionManager.Instance.InitialTransformMap;
            foreach (var part in selectingBricks)
            {
                if (transformMap.TryGetValue(part, out var originTransform))
                {
                    originTransformList.Add(originTransform);
                }
                else
                {
                    originTransformList.Add(Matrix4x4.identity);
                }
            }
            
            _belleMex.translateBricks(selectingBricks, pointingPart, newTransform);
            List<Matrix4x4> newTransformList = new List<Matrix4x4>();
            foreach (var part in selectingBricks)
            {
                newTransformList.Add(part.TransformMatrix);
            }
            var translateBricksAction = new TransformBricksAction(selectingBricks, originTransformList, newTransformList);
            _actionTrackingService.AddAction(translateBricksAction);
        }
        else
        {
            _belleMex.translateBricks(selectingBricks, pointingPart, newTransform);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
    }

    /// <summary>
    /// Aligns the visible selected parts along direction, or all selected parts when onlyVisible is
    /// false.
    /// </summary>
    public void AlignSelectingBricks(BelleMex.AlignDirectionT direction, bool useUndo = true, bool onlyVisible = true)
    {
        var selectingBricks = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (onlyVisible) selectingBricks.RemoveAll(p => p.IsHided);
        if (useUndo)
        {
            List<Matrix4x4> origin_transformList = new List<Matrix4x4>();
            // The undo lists are built from the full selection, hidden parts included, while only
            // the visible parts are aligned. Hidden parts therefore record their initial and
            // current transforms too.
            List<LDrawPart> originPartList = SelectionManager.Instance.SelectingList;

            var transformMap = SelectionManager.Instance.InitialTransformMap;
            foreach (var part in originPartList)
            {
                if (transformMap.TryGetValue(part, out var origin_transform))
                {
                    origin_transformList.Add(origin_transform);
                }
                else
                {
                    origin_transformList.Add(Matrix4x4.identity);
                }
            }
            
            // Only the filtered parts are aligned. The after transforms below are still read for
            // every selected part, so the two undo lists stay the same length.
            _belleMex.alignBricks(selectingBricks, direction);

            List<Matrix4x4> new_transformList = new List<Matrix4x4>();
            foreach (var part in originPartList)
            {
                new_transformList.Add(part.TransformMatrix);
            }

            var translateBricksAction = new TransformBricksAction(originPartList, origin_transformList, new_transformList);
            _actionTrackingService.AddAction(translateBricksAction);
        }
        else
        {
            _belleMex.alignBricks(selectingBricks, direction);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
    }

    /// <summary>
    /// Snaps the selected parts through the core. The undo lists are built only from the filtered
    /// parts.
    /// </summary>
    public void snapInSelectedBricks(bool useUndo, bool onlyVisible = true)
    {
        var selectingBricks = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (onlyVisible) selectingBricks.RemoveAll(p => p.IsHided);
        if (useUndo)
        {
            List<Matrix4x4> origin_transformList = new List<Matrix4x4>();

            var transformMap = SelectionManager.Instance.InitialTransformMap;
            foreach (var part in selectingBricks)
            {
                if (transformMap.TryGetValue(part, out var origin_transform))
                {
                    origin_transformList.Add(origin_transform);
                }
                else
                {
                    origin_transformList.Add(Matrix4x4.identity);
                }
            }
            
            _belleMex.snapInBricks(selectingBricks);
            List<Matrix4x4> new_transformList = new List<Matrix4x4>();
            foreach (var part in selectingBricks)
            {
                new_transformList.Add(part.TransformMatrix);
            }
            var translateBricksAction = new TransformBricksAction(selectingBricks, origin_transformList, new_transformList);
            _actionTrackingService.AddAction(translateBricksAction);
        }
        else
        {
            _belleMex.snapInBricks(selectingBricks);
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(SelectionManager.Instance.SelectingList);
    }

    /// <summary>
    /// Rotates partList by degree around axis, through center.
    /// </summary>
    public void rotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 center, bool useUndo, bool onlyVisible = true)
    {
        var rotationBricks = new List<LDrawPart>(partList);
        if (onlyVisible) rotationBricks.RemoveAll(p => p.IsHided);
        if (useUndo)
        {
            List<Matrix4x4> origin_transformList = new List<Matrix4x4>();
            // originPartList is the same list object as rotationBricks, so hidden parts are left
            // out of undo here, unlike AlignSelectingBricks.
            List<LDrawPart> originPartList = rotationBricks;

            // The starting transforms come from the selection's initial transform map, even though
            // the rotated parts are passed in and need not be the selection.
            var transformMap = SelectionManager.Instance.InitialTransformMap;
            foreach (var part in originPartList)
            {
                if (transformMap.TryGetValue(part, out var origin_transform))
                {
                    origin_transformList.Add(origin_transform);
                }
                else
                {
                    origin_transformList.Add(Matrix4x4.identity);
                }
            }
            
            _belleMex.rotateBricks(rotationBricks, axis, degree, center);
            List<Matrix4x4> new_transformList = new List<Matrix4x4>();
            foreach (var part in originPartList)
            {
                new_transformList.Add(part.TransformMatrix);
            }
            var translateBricksAction = new TransformBricksAction(originPartList, origin_transformList, new_transformList);
            _actionTrackingService.AddAction(translateBricksAction);
        }
        else
        {
            _belleMex.rotateBricks(rotationBricks, axis, degree, center);
        }

        // Collaborators receive the filtered list here, unlike translateBricks, which sends the
        // unfiltered one.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateBricksTransform(rotationBricks);
    }

    /// <summary>
    /// Inserts a new step at index and fills it with primitiveList, with undo on.
    /// </summary>
    public void insertStepWithBricks(int index, List<LDrawPart> primitiveList)
    {
        insertStepWithBricks(index, primitiveList, true);
    }

    public void insertStepWithBricks(int index, List<LDrawPart> primitiveList, bool useUndo)
    {
        LDrawStep hoverStep = new LDrawStep();
        // The new step is inserted without undo. UpdateStepInfoAction is built with its flag set
        // to true and covers both the insert and the filling of the step.
        insertStep(index, hoverStep, false);
        if (useUndo)
        {
            UpdateStepInfoAction updateStepInfoInShowStepByHoveringAction = new UpdateStepInfoAction(hoverStep, primitiveList, true);
            _actionTrackingService.AddAction(updateStepInfoInShowStepByHoveringAction);
        }

        // The core fills hoverStep only after the action has been built, so the action is created
        // while the step is still empty.
        _belleMex.updateStepInfo(hoverStep, primitiveList);

        // insertStep above relied on the sendToCollaboration default of true, so collaborators
        // have already received the insert. This message adds the step's contents.
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateStepInfo(hoverStep, primitiveList);
    }

    /// <summary>
    /// Updates the step's contents with undo on.
    /// </summary>
    public void updateStepInfo(LDrawStep step, List<LDrawPart> primitiveList)
    {
        updateStepInfo(step, primitiveList, true);
    }
    
    /// <summary>
    /// The action is built before the core update, so it is created against the step's contents as
    /// they were.
    /// </summary>
    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList, bool useUndo)
    {
        if (useUndo)
        {
            UpdateStepInfoAction updateStepInfoAction = new UpdateStepInfoAction(step, partList);
            _actionTrackingService.AddAction(updateStepInfoAction);
        }

        _belleMex.updateStepInfo(step, partList);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.updateStepInfo(step, partList);
    }
    
    /// <summary>
    /// Moves a step with undo on.
    /// </summary>
    public void changeStepIndex(LDrawStep step, int index)
    {
        changeStepIndex(step, index, true);
    }

    /// <summary>
    /// Neither overload sends anything to collaborators.
    /// </summary>
    public void changeStepIndex(LDrawStep step, int index, bool useUndo)
    {
        if (useUndo)
        {
            // The old index is read before the move, so undo can put the step back in its place.
            ChangeStepIndexAction changeStepIndexAction = new ChangeStepIndexAction(step, step.ParentModel.Steps.IndexOf(step), index);
            _actionTrackingService.AddAction(changeStepIndexAction);
        }
        _belleMex.changeStepIndex(step, index);
    }

    /// <summary>
    /// Moves several steps with undo on.
    /// </summary>
    public void changeStepsIndex(List<LDrawStep> sortedStepList, int index)
    {
        changeStepsIndex(sortedStepList, index, true);
    }

    /// <summary>
    /// The list is passed on as given, and nothing here sorts it. The same list and index go to
    /// both the action and the core.
    /// </summary>
    public void changeStepsIndex(List<LDrawStep> sortedStepList, int index, bool useUndo)
    {
        if (useUndo)
        {
            ChangeStepsIndexAction changeStepsIndexAction = new ChangeStepsIndexAction(sortedStepList, index);
            _actionTrackingService.AddAction(changeStepsIndexAction);
        }

        _belleMex.changeStepsIndex(sortedStepList, index);
    }

    /// <summary>
    /// Recolors one part with undo on.
    /// </summary>
    public void changeBrickColor(LDrawPart part, int colorCode)
    {
        changeBrickColor(part, colorCode, true);
    }

    /// <summary>
    /// The old color is read from part.ColorCode before the core changes it.
    /// </summary>
    public void changeBrickColor(LDrawPart part, int colorCode, bool useUndo)
    {
        if (useUndo)
        {
            ChangeColorBricksAction changeColorAction = new ChangeColorBricksAction(part, part.ColorCode, colorCode);
            _actionTrackingService.AddAction(changeColorAction);
        }
        _belleMex.changeBrickColor(part, colorCode);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) 
        {
            // Collaboration takes a list, so the single part is wrapped in one.
            List<LDrawPart> partsList = new List<LDrawPart>();
            partsList.Add(part);
            CollaborationManager.current.changeBricksColor(partsList, colorCode);
        }
    }

    /// <summary>
    /// Recolors the listed parts with undo on.
    /// </summary>
    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        changeBricksColor(partList, colorCode, true);
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode, bool useUndo)
    {
        if (useUndo)
        {
            // The colors are captured before the change, one for each part in list order, so undo
            // can restore each part's own color.
            List<int> fromColorList = new List<int>();
            foreach (LDrawPart part in partList)
            {
                fromColorList.Add(part.ColorCode);
            }
            ChangeColorBricksAction changeColorAction = new ChangeColorBricksAction(partList, fromColorList, colorCode);
            _actionTrackingService.AddAction(changeColorAction);
        }
        _belleMex.changeBricksColor(partList, colorCode);

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.changeBricksColor(partList, colorCode);

        // HandleAddSelectedBricksToRecent runs after every color change through this overload,
        // with or without undo.
        MenuHandler.HandleAddSelectedBricksToRecent();
    }
    
    /// <summary>
    /// Gives each part its own target color, with toColorList[i] going to partList[i]. The undo
    /// action keeps both color lists.
    /// </summary>
    public void changeBricksColor(List<LDrawPart> partList, List<int> toColorList, bool useUndo = true)
    {
        if (useUndo)
        {
            List<int> fromColorList = new List<int>();
            foreach (LDrawPart part in partList)
            {
                fromColorList.Add(part.ColorCode);
            }
            ChangeColorBricksAction changeColorAction = new ChangeColorBricksAction(partList, fromColorList, toColorList);
            _actionTrackingService.AddAction(changeColorAction);
        }

        // Each part gets its own color and its own collaboration message. toColorList must be at
        // least as long as partList.
        for (int i = 0; i < partList.Count; i++)
        {
            _belleMex.changeBrickColor(partList[i], toColorList[i]);
            if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) 
            {
                List<LDrawPart> partsList = new List<LDrawPart>();
                partsList.Add(partList[i]);
                CollaborationManager.current.changeBricksColor(partsList, toColorList[i]);
            }
        }

        MenuHandler.HandleAddSelectedBricksToRecent();
    }
    
    /// <summary>
    /// Delegates to the tab bar manager. This class keeps no count of its own.
    /// </summary>
    public int getNumberOfHiddenParts()
    {
        return _tabbarManager.getNumberOfHiddenParts();
    }
    
    public bool hideBricks(List<LDrawPart> partList)
    {
        return hideBricks(partList, true);
    }

    /// <summary>
    /// Hiding is not sent to collaborators.
    /// </summary>
    public bool hideBricks(List<LDrawPart> partList, bool useUndo)
    {
        // An empty list returns false with no undo entry and no change.
        if (partList.Count == 0)
        {
            return false;
        }
        if (useUndo)
        {
            HideOrShowBricksAction hideOrShowBricksAction = new HideOrShowBricksAction(partList, true);
            _actionTrackingService.AddAction(hideOrShowBricksAction);
        }
        _belleMex.hideBricks(partList, false);
        return true;
        
    }
    
    public bool showBricks(List<LDrawPart> partList)
    {
        return showBricks(partList, true);
    }

    /// <summary>
    /// Uses the same empty-list rule as hideBricks. Showing is not sent to collaborators either.
    /// </summary>
    public bool showBricks(List<LDrawPart> partList, bool useUndo)
    {
        if (partList.Count == 0)
        {
            return false;
        }

        if (useUndo)
        {
            HideOrShowBricksAction showOrHideBricksAction = new HideOrShowBricksAction(partList, false);
            _actionTrackingService.AddAction(showOrHideBricksAction);
        }

        _belleMex.showBricks(partList);
        return true;
    }

    public void showOnlySelectedBricks(List<LDrawPart> partList)
    {
        showOnlySelectedBricks(partList, true);
    }
    
    /// <summary>
    /// Hides every candidate brick except partList and then shows partList. The narrowest active
    /// editing scope decides which bricks are candidates.
    /// </summary>
    public void showOnlySelectedBricks(List<LDrawPart> partList, bool useUndo)
    {
        List<LDrawPart> list;
        // pList collects the parts to be shown, in partList order.
        List<LDrawPart> pList = new List<LDrawPart>();

        // An assembly under edit limits the scope more tightly than a submodel under edit, and
        // either one limits it more tightly than the whole model.
        if (_assemblyManager.EditingPart != null)
        {
            list = new List<LDrawPart>();
            list.AddRange(_assemblyManager.EditingPart.AllSubBricks);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            list = new List<LDrawPart>();
            list.AddRange(SubModelEditingManager.Instance.EditingPart.AllSubBricks);
        }
        else
        {
            // With no editing scope active, every brick the core returns is a candidate.
            list = _belleMex.getAllBricks(false);
        }
        
        // Parts to keep visible are taken out of the candidate list, and parts already hidden are
        // dropped. Only the bricks that this call hides are recorded for undo.
        foreach (var p in partList)
        {
            pList.Add(p);
            list.Remove(p);
        }
        
        // For example, take a scope of [A, B, C, D] with partList [B] and D already hidden. The
        // list becomes [A, C], those two are hidden and recorded for undo, and B is then shown.
        list.RemoveAll(obj => obj.IsHided);

        if (useUndo)
        {
            HideOrShowBricksAction hideOrShowBricksAction = new HideOrShowBricksAction(list, true);
            _actionTrackingService.AddAction(hideOrShowBricksAction);
        }
        _belleMex.hideBricks(list, false);
        // The kept parts are shown even if they were hidden before. That showing is not part of
        // the recorded undo action.
        _belleMex.showBricks(pList);
    }
    
    public bool showAllBricks()
    {
        return showAllBricks(true);
    }

    /// <summary>
    /// Returns true only when at least one part was hidden before the call.
    /// </summary>
    public bool showAllBricks(bool useUndo)
    {
        if (useUndo)
        {
            // Only parts that were actually hidden come back in the list. When none were, no undo
            // entry is added and the method returns false.
            List<LDrawPart> showedPartList = _belleMex.showAllBricks();
            if (showedPartList.Count > 0)
            {
                HideOrShowBricksAction showOrHideBricksAction = new HideOrShowBricksAction(showedPartList, false);
                _actionTrackingService.AddAction(showOrHideBricksAction);
            }
            return showedPartList.Count > 0;
        }
        else
        {
            return _belleMex.showAllBricks().Count > 0;
        }
    }

    /// <summary>
    /// Renames with undo and collaboration on.
    /// </summary>
    public void renameModel(LDrawModel model, string newName)
    {
        renameModel(model, newName, true);
    }

    /// <summary>
    /// When sendToCollabo is false, the rename stays local. With undo on, the action is built
    /// before the core rename runs.
    /// </summary>
    public void renameModel(LDrawModel model, string newName, bool useUndo, bool sendToCollabo = true)
    {
        if (useUndo)
        {
            RenameModelAction renameModelAction = new RenameModelAction(model, newName);
            _actionTrackingService.AddAction(renameModelAction);
        }

        _belleMex.renameModel(model, newName);
        if (sendToCollabo && CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile) CollaborationManager.current.renameSubModel(model, newName);
    }

    /// <summary>
    /// Delegates to the core and returns its result. No undo action is recorded and no
    /// collaboration message is sent.
    /// </summary>
    public bool showAllBricksInSubModel(LDrawModel model)
    {
        return _belleMex.showAllBricksInSubModel(model);
    }
    
    /// <summary>
    /// index goes unchanged to AddNewEmptyPage and to the undo action, and the new page is returned
    /// to the caller.
    /// </summary>
    public Ins_PageItemData Ins_PageDesign_AddEmptyPage(int index, bool useUndo = true, bool isUserAction = true)
    {
        // CurrentLoadedModelInstructions throws when the loaded file has no instruction data.
        Ins_PageItemData newItemData = CurrentLoadedModelInstructions.AddNewEmptyPage(index);

        if (useUndo)
        {
            var action = new Ins_PageDesign_AddEmptyPageAction(newItemData, index);
            // Pages added as part of another operation are marked as sub-actions, so they do not
            // stand as undo steps of their own.
            action.IsSubAction = !isUserAction;
            _actionTrackingService.AddAction(action);
        }

        return newItemData;
    }

    /// <summary>
    /// oldRect is used only by the undo action. The step data takes newRect directly.
    /// </summary>
    public void Ins_PageDesign_ChangePartsListRect(Ins_StepItemData stepData, Rect oldRect, Rect newRect,
        bool useUndo = true)
    {
        if (useUndo)
        {
            var action = new Change_Ins_PageDesign_StepItem_PartsList_ResizeAction(
                stepData, oldRect, newRect);
            _actionTrackingService.AddAction(action);
        }

        stepData.PartListRect = newRect;
    }

    /// <summary>
    /// Find the page and slot index for CallOutItemData with its data.
    /// For faster processing, It doesn't check the callOutItemData is residing in returned pageItemDataList[page index].SlotDataList[slot index].StepItemData.GetCallouts()[n]
    /// </summary>
    private static void FindPageAndSlotIndexFor(List<Ins_PageItemData> pageItemDataList, CallOutItemData callOutItemData, out int callOutDataPageIndex, out int callOutSlotIndex)
    {
        // Both indices start at 0, so a callout found in no step slot reports page 0, slot 0. That
        // cannot be told apart from a real hit on the first slot of the first page.
        callOutDataPageIndex = 0;
        callOutSlotIndex = 0;
        // Pages are scanned in order, and slots within each page in order, so the first step slot
        // holding the callout wins. For example, a callout in slot 2 of page 5 reports 5 and 2.
        for (int i = 0; i < pageItemDataList.Count; i++)
        {
            var pageItemDataTemp = pageItemDataList[i];
            for (int j = 0; j < pageItemDataTemp.SlotDataList.Count; j++)
            {
                var slotDataTemp = pageItemDataTemp.SlotDataList[j];
                // Only slots marked as step slots are searched. Callouts are reached only through
                // their step item data.
                if (slotDataTemp.IsForStep && slotDataTemp.StepItemData.GetCallouts().Contains(callOutItemData))
                {
                    callOutDataPageIndex = i;
                    callOutSlotIndex = j;
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Turns a callout back into ordinary steps. With undo on, the affected pages are swapped for
    /// clones first, so the original page objects stay intact for undo.
    /// </summary>
    public void Ins_PageDesign_ChangeSubModelShowAsSteps(CallOutItemData calloutData,
        bool useUndo = true)
    {
        // Read once into a local. It throws when no instruction data exists, before anything is
        // changed.
        Ins_InsData _curLoadedModelIns = CurrentLoadedModelInstructions;
        if (useUndo)
        {
            int newStepDataListStartIndex;
            int calloutStepIndex;
            // The simulation works out the start page index and the callout's step index without
            // changing any page.
            _curLoadedModelIns.SimulateConvertCalloutToSteps(calloutData, out newStepDataListStartIndex, out calloutStepIndex);
            int calloutParentPageDataIndex, calloutParentSlotDataIndex;
            // The callout's page and slot are found now, while calloutData still lives in the live
            // pages. The lookup after the clone swap reuses these indices.
            FindPageAndSlotIndexFor(_curLoadedModelIns.PageDataList, calloutData, out calloutParentPageDataIndex, out calloutParentSlotDataIndex);
            
            // The range runs from the first affected page to the end of the page list, so every
            // page the conversion can renumber or move is captured as it was before the change.
            var originalLists = _curLoadedModelIns.PageDataList.GetRange(newStepDataListStartIndex, _curLoadedModelIns.PageDataList.Count  - newStepDataListStartIndex);
            // The live pages are swapped for clones and the originals are kept aside, so the undo
            // action holds the untouched originals while the conversion edits only the clones.
            var cloneList = _curLoadedModelIns.ClonePageItemDataList(originalLists);
            // The last argument is false, so this swap is made without being recorded as a
            // separate change.
            _curLoadedModelIns.ChangePageDataList(newStepDataListStartIndex, originalLists, cloneList, false);

            // After the swap, the passed callout object belongs to the set-aside original pages,
            // so the matching callout is looked up again among the cloned pages by its root step
            // and used in its place.
            foreach (CallOutItemData existingCallout in _curLoadedModelIns.PageDataList[calloutParentPageDataIndex].SlotDataList[calloutParentSlotDataIndex].StepItemData.GetCallouts())
            {
                if (existingCallout.RootSerializedLDrawStep == calloutData.RootSerializedLDrawStep)
                {
                    calloutData = existingCallout;
                }
            }
            
            // The start and step indices come from the simulation above, which ran on the same
            // list layout, so they stay valid for the cloned pages.
            _curLoadedModelIns.ConvertCalloutToSteps(calloutData, newStepDataListStartIndex, calloutStepIndex);

            // The "after" range is read only after the conversion, so it holds the pages the
            // conversion actually produced, which may differ in count from the originals.
            var convertAction = new Change_Ins_PageDesign_ChangeCallOutAction(newStepDataListStartIndex, originalLists, _curLoadedModelIns.PageDataList.GetRange(newStepDataListStartIndex, _curLoadedModelIns.PageDataList.Count  - newStepDataListStartIndex), calloutData, true);
            _actionTrackingService.AddAction(convertAction);
        }
        else
        {
            int newStepDataListStartIndex;
            int calloutStepIndex;
            _curLoadedModelIns.SimulateConvertCalloutToSteps(calloutData, out newStepDataListStartIndex, out calloutStepIndex);
            // The no-undo path logs the two computed indices before converting.
            UnityEngine.Debug.Log(newStepDataListStartIndex+"->"+calloutStepIndex);
            // No clone swap happens in this path, so the live page objects are changed directly.
            _curLoadedModelIns.ConvertCalloutToSteps(calloutData, newStepDataListStartIndex, calloutStepIndex);
        }
    }

    /// <summary>
    /// Turns a submodel's steps into a callout. The page holding the new callout then becomes the
    /// page card list's current page.
    /// </summary>
    public void Ins_PageDesign_ConvertSubModelStepsIntoCallOut(Ins_StepItemData stepItemData, bool useUndo = true)
    {
        int newStepDataListStartIndex;
        int calloutStepIndex;
        var _curLoadedModelIns = CurrentLoadedModelInstructions;
        if (useUndo)
        {
            // Besides the two indices, the simulation returns the step selector that the
            // conversion needs.
            _curLoadedModelIns.SimulateConvertSubmodelStepsToCallout(stepItemData, out Ins_SerializedLDrawStep newCalloutStepSelector, out newStepDataListStartIndex, out calloutStepIndex);
            // As in the callout-to-steps path, the range runs from the first affected page to the
            // end of the list, and the live pages become clones so the originals stay intact for
            // undo.
            var originalLists = _curLoadedModelIns.PageDataList.GetRange(newStepDataListStartIndex, _curLoadedModelIns.PageDataList.Count  - newStepDataListStartIndex);
            var cloneList = _curLoadedModelIns.ClonePageItemDataList(originalLists);
            CurrentLoadedModelInstructions.ChangePageDataList(newStepDataListStartIndex, originalLists, cloneList, false);
            
            // The conversion runs on the cloned pages and returns the new callout, which both the
            // undo action and the page lookup use.
            var newCallOutItemData = _curLoadedModelIns.ConvertSubmodelStepsToCallout(newCalloutStepSelector, newStepDataListStartIndex, calloutStepIndex);

            var convertAction = new Change_Ins_PageDesign_ChangeCallOutAction(newStepDataListStartIndex, originalLists, _curLoadedModelIns.PageDataList.GetRange(newStepDataListStartIndex, _curLoadedModelIns.PageDataList.Count  - newStepDataListStartIndex), newCallOutItemData, false);
            _actionTrackingService.AddAction(convertAction);
            // The callout's page is looked up after the conversion so that the page card list can
            // jump to the page now holding the new callout. If no slot holds it, the lookup leaves
            // index 0 and the first page is shown.
            FindPageAndSlotIndexFor(_curLoadedModelIns.PageDataList, newCallOutItemData, out var callOutDataPageIndex, out var callOutSlotIndex);
            Ins_PageDesign_PageCardList.Current.PostCurrentPageItemData = _curLoadedModelIns.PageDataList[callOutDataPageIndex];
        }
        else
        {
            _curLoadedModelIns.SimulateConvertSubmodelStepsToCallout(stepItemData, out Ins_SerializedLDrawStep newCalloutStepSelector, out newStepDataListStartIndex, out calloutStepIndex);
            var newCalloutData = _curLoadedModelIns.ConvertSubmodelStepsToCallout(newCalloutStepSelector, newStepDataListStartIndex, calloutStepIndex);
            // The no-undo path finds the callout's page the same way and shows it too.
            FindPageAndSlotIndexFor(_curLoadedModelIns.PageDataList, newCalloutData, out var calloutDataPageIndex, out var slotDataPageIndex);
            Ins_PageDesign_PageCardList.Current.PostCurrentPageItemData = _curLoadedModelIns.PageDataList[calloutDataPageIndex];
        }
    }

    /// <summary>
    /// Sets the callout's per-line grid limit and its rect together, so one undo action covers
    /// both.
    /// </summary>
    public void Ins_PageDesign_ChangeCalloutGridMaxPerLine(CallOutItemData callOutData, int newValue, Rect newRect, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TransformCallOutItemAction action = new Change_Ins_PageDesign_TransformCallOutItemAction(callOutData, newValue, newRect);
            _actionTrackingService.AddAction(action);
        }
        callOutData.CalloutGridMaxPerLine = newValue;
        callOutData.CalloutRect = newRect;
    }
    
    /// <summary>
    /// The whole Vector4 replaces the arrow position.
    /// </summary>
    public void Ins_PageDesign_ChangeSubModelCalloutArrowPosition(Ins_CalloutArrowItemData calloutArrowData, Vector4 newValue, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TransformCallOutArrowItemAction action =
                new Change_Ins_PageDesign_TransformCallOutArrowItemAction(calloutArrowData, newValue);
            _actionTrackingService.AddAction(action);
        }
        calloutArrowData.ArrowPosition = newValue;
    }
    
    /// <summary>
    /// Only the callout rect changes. The grid limit stays as it is.
    /// </summary>
    public void Ins_PageDesign_ChangeCalloutRect(CallOutItemData calloutData, Rect newRect, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TransformCallOutItemAction action = new Change_Ins_PageDesign_TransformCallOutItemAction(calloutData, newRect);
            _actionTrackingService.AddAction(action);
        }

        calloutData.CalloutRect = newRect;
    }

    /// <summary>
    /// The action is created for the step and told the new visibility before the step data changes.
    /// </summary>
    public void Ins_PageDesign_ChangeRotationIndicatorVisible(Ins_StepItemData stepData, bool newValue,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_RotationIndicatorAction action =
                new Change_Ins_PageDesign_StepItem_RotationIndicatorAction(stepData);
            action.IsVisible = newValue;

            _actionTrackingService.AddAction(action);
        }

        stepData.IsShowRotationIndicator = newValue;
    }

    /// <summary>
    /// Uses the same action type as the visibility change, but the action is given a Rect instead
    /// of a visibility value.
    /// </summary>
    public void Ins_PageDesign_ChangeRotationIndicatorRect(Ins_StepItemData stepData, Rect newRect, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_RotationIndicatorAction action =
                new Change_Ins_PageDesign_StepItem_RotationIndicatorAction(stepData);
            action.Rect = newRect;

            _actionTrackingService.AddAction(action);
        }

        stepData.RotationIndicationRect = newRect;
    }
    
    /// <summary>
    /// The instruction data's StyleData is replaced by newStyleData as a whole. styleData reaches
    /// only the undo action.
    /// </summary>
    public void Ins_PageDesign_Style_GlobalStyle(Ins_StyleData styleData, Ins_StyleData newStyleData, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_GlobalStyleAction action =
                new Change_Ins_PageDesign_GlobalStyleAction(styleData, newStyleData);
            _actionTrackingService.AddAction(action);
        }

        CurrentLoadedModelInstructions.StyleData = newStyleData;
    }
    
    /// <summary>
    /// Each key must name a public property on the runtime type of each page item, with a value of
    /// that property's type. Otherwise GetProperty returns null and the call throws, or SetValue
    /// rejects the value. For example, {"IsLocked": true} sets IsLocked on every listed page.
    /// </summary>
    public void Ins_PageDesign_PageItems_ChangeStyle(List<Ins_PageItemData> pageDataList, Dictionary<string, object> paramsDic, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PageItems_StyleAction action =
                new Change_Ins_PageDesign_PageItems_StyleAction(pageDataList, paramsDic);
            _actionTrackingService.AddAction(action);
        }

        foreach (var item in pageDataList)
        {
            // Go through style
            foreach (var pair in paramsDic)
                item.GetType().GetProperty(pair.Key).SetValue(item, pair.Value, null);
        }
    }
    
    /// <summary>
    /// Writes the page settings into the global styleData, not into pageData. pageData is only
    /// switched back to the global style.
    /// </summary>
    public void Ins_PageDesign_Style_Page_Colors(Ins_StyleData styleData, Ins_PageItemData pageData,
        bool newUseColor, Color newColor, byte[] newImage, Ins_ImageDisplayT newDisplayType, float newScale,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        bool newUseLineSeparator_Columns, bool newUseLineSeparator_Rows, int newLineSeparatorThickness,
        Color newLineSeparatorColor, Vector2 newSlotSpacing, Ins_StyleHelper.LengthUnitT newUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PageStyleAction action =
                new Change_Ins_PageDesign_PageStyleAction(
                    styleData, pageData,
                    newUseColor, newColor, newImage, newDisplayType, newScale,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,
                    newUseLineSeparator_Columns, newUseLineSeparator_Rows, newLineSeparatorThickness,
                    newLineSeparatorColor, newSlotSpacing, newUnit);
            _actionTrackingService.AddAction(action);
        }

        // IsModified is set on every call, even when the new values equal the old ones.
        styleData.IsModified = true;
        styleData.IsPageUseBgColor = newUseColor;
        styleData.PageBgColor = newColor;
        styleData.PageBgImageData = newImage;
        styleData.PageBgImageDisplayType = newDisplayType;
        styleData.PageBgImageScale = newScale;

        styleData.IsPageUseBorder = newUseBorder;
        styleData.PageBorderColor = newBordercolor;
        styleData.PageBorderThickness = newBorderThickness;
        styleData.PageBorderRadius = newBorderRadius;

        styleData.IsPageUseLineSeparator_Columns = newUseLineSeparator_Columns;
        styleData.IsPageUseLineSeparator_Rows = newUseLineSeparator_Rows;
        styleData.PageLineSeparatorThickness = newLineSeparatorThickness;
        styleData.PageLineSeparatorColor = newLineSeparatorColor;

        styleData.PageSlotSpacingInMili = newSlotSpacing;
        styleData.PaddingUnit = newUnit;

        // Changing the global page style makes the given page follow it again.
        if (pageData != null)
            pageData.IsUseGlobalStyle = true;
    }

    /// <summary>
    /// Every page in the list gets the same lock value, and one action covers them all.
    /// </summary>
    public void Ins_PageDesign_PageItem_ChangeLock(List<Ins_PageItemData> pageDataList, bool newLock,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PageItem_LockAction action =
                new Change_Ins_PageDesign_PageItem_LockAction(pageDataList, newLock);
            _actionTrackingService.AddAction(action);
        }

        foreach (var pageData in pageDataList)
        {
            pageData.IsLocked = newLock;
        }
    }

    /// <summary>
    /// Sets the preview offset and its forced flag together.
    /// </summary>
    public void Ins_PageDesign_StepItem_MoveStepPreview(Ins_StepItemData stepData, Vector3 newPos, bool newIsForced,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_MoveStepViewAction action =
                new Change_Ins_PageDesign_StepItem_MoveStepViewAction(stepData, newPos, newIsForced);
            _actionTrackingService.AddAction(action);
        }

        stepData.TargetPosOffset = newPos;
        stepData.IsForcedTargetPosOffset = newIsForced;
    }

    /// <summary>
    /// oldDepth is used only by the undo action. A componentType outside the four handled values
    /// changes nothing on the step, though an undo action is still recorded.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeComponentDepth(Ins_StepItemData stepData,
        Ins_StepItem_ComponentT componentType, int oldDepth, int newDepth,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepComponentDepthAction action =
                new Change_Ins_PageDesign_StepItem_StepComponentDepthAction(stepData, componentType,
                    oldDepth, newDepth);

            _actionTrackingService.AddAction(action);
        }

        if (componentType == Ins_StepItem_ComponentT.StepPreview)
        {
            stepData.StepPreviewDepth = newDepth;
        }
        else if (componentType == Ins_StepItem_ComponentT.StepNumber)
        {
            stepData.StepNumberDepth = newDepth;
        }
        else if (componentType == Ins_StepItem_ComponentT.SubModelPreview)
        {
            stepData.SubModelPreviewDepth = newDepth;
        }
        else if (componentType == Ins_StepItem_ComponentT.PartsList)
        {
            stepData.PartsListDepth = newDepth;
        }
    }

    /// <summary>
    /// Sets the step view camera and then spreads it to the other step items that share this
    /// serialized step.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepViewCameraControlAction action =
                new Change_Ins_PageDesign_StepItem_StepViewCameraControlAction(currentStepData, newControlInfo);
            _actionTrackingService.AddAction(action);
        }

        currentStepData.CameraControlInfo = newControlInfo;
        // Camera changes spread to the other step items that share this serialized step.
        InstructionMaker.IStepItemDataService.Instance.PropagateUpdateCameraControlInfo(currentStepData.SerializedStep);
    }

    /// <summary>
    /// Unlike the step view camera, this change is not spread to other step items.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeSubModelPreviewCameraControlInfo(Ins_StepItemData currentStepData,
        CameraControlInfo newControlInfo, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction action =
                new Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction(currentStepData, newControlInfo);
            _actionTrackingService.AddAction(action);
        }

        currentStepData.SubModelPreviewCameraControlInfo = newControlInfo;
    }
    
    /// <summary>
    /// After the change, the callout step's own PropagateCameraControlInfo spreads it.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(
        Ins_CalloutStepItemData callOutStepItemData, CameraControlInfo newControlInfo, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction action =
                new Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction(callOutStepItemData,
                    newControlInfo);
            _actionTrackingService.AddAction(action);
        }

        callOutStepItemData.CameraControlInfo = newControlInfo;
        callOutStepItemData.PropagateCameraControlInfo();
    }

    /// <summary>
    /// The layout is stored on the parent slot, while the visibility flags and the global-style
    /// flag go on the step itself.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeComponentVisibility(Ins_StepItemData stepData, bool newUseGlobalStyle,
        bool newStepNumber, bool newPartsList, bool newSubModelPreview, Ins_StepItem_LayoutData newStepLayoutData,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepComponentAction action =
                new Change_Ins_PageDesign_StepItem_StepComponentAction(
                    stepData, newUseGlobalStyle,
                    newStepNumber, newPartsList, newSubModelPreview, newStepLayoutData
                );
            _actionTrackingService.AddAction(action);
        }

        stepData.ParentSlotItemData.StepItem_LayoutData = newStepLayoutData;
        stepData.IsShowStepNumber = newStepNumber;
        stepData.IsShow_PartList = newPartsList;
        stepData.IsShowSubmodelPreview = newSubModelPreview;
        stepData.IsStepComponentsUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// Writes into the global styleData. A null newStepLayoutData keeps the current global layout.
    /// When stepData is given, it is pointed back to the global component style.
    /// </summary>
    public void Ins_PageDesign_Style_Step_Components(Ins_StyleData styleData, Ins_StepItemData stepData,
        bool newStepNumber, bool newPartsList, bool newSubModelPreview, Ins_StepItem_LayoutData newStepLayoutData,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepComponentVisibilityAction action =
                new Change_Ins_PageDesign_StepComponentVisibilityAction(
                    styleData, stepData,
                    newStepNumber, newPartsList, newSubModelPreview, newStepLayoutData
                );
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;
        styleData.IsVisibleStepNumber = newStepNumber;
        styleData.IsVisiblePartsList = newPartsList;
        styleData.IsVisibleSubmodelPreview = newSubModelPreview;

        if (newStepLayoutData != null)
            styleData.StepItemLayoutData = newStepLayoutData;

        if (stepData != null)
        {
            // Clearing the slot's own layout makes the step fall back to the global layout.
            stepData.ParentSlotItemData.StepItem_LayoutData = null;
            stepData.NotifyStepLayoutChanged();
            stepData.IsStepComponentsUseGlobalStyle = true;
        }
    }
    
    /// <summary>
    /// Writes the step-number settings onto this step only, and stores newUseGlobalStyle after the
    /// values. The global style is left untouched.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeStepNumber(Ins_StepItemData stepData, bool newUseGlobalStyle, 
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_StepNumberAction action =
                new Change_Ins_PageDesign_StepItem_StepNumberAction(stepData, newUseGlobalStyle, 
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        stepData.StepNumberFontFamily = newFontFamily;
        stepData.StepNumberFontStyle = newFontStyle;
        stepData.StepNumberFontSize = newFontSize;
        stepData.StepNumberFontColor = newFontColor;
        stepData.StepNumberPaddingInMili = newPadding;
        stepData.PaddingUnit = newPaddingUnit;
        stepData.IsStepNumberUseGlobalStyle = newUseGlobalStyle;
    }
    
    /// <summary>
    /// Writes the step-number settings into the global style. When stepData is given, it follows
    /// the global style again.
    /// </summary>
    public void Ins_PageDesign_Style_StepNumber(Ins_StyleData styleData, Ins_StepItemData stepData, bool newVisible,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepNumberStyleAction action =
                new Change_Ins_PageDesign_StepNumberStyleAction(styleData, stepData, newVisible, 
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;

        styleData.IsVisibleStepNumber = newVisible;

        styleData.StepNumberFontFamily = newFontFamily;
        styleData.StepNumberFontStyle = newFontStyle;
        styleData.StepNumberFontSize = newFontSize;
        styleData.StepNumberFontColor = newFontColor;
        styleData.StepNumberPaddingInMili = newPadding;
        styleData.PaddingUnit = newPaddingUnit;

        if (stepData != null)
        {
            stepData.IsStepNumberUseGlobalStyle = true;
        }
    }
    
    /// <summary>
    /// Writes the parts-list settings onto this step only. The global style is left untouched.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangePartsList(Ins_StepItemData stepData, bool newUseGlobalStyle,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        float newScale, 
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset,
        Vector4 newPadding, Vector2 newSpacing,
        Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_PartListAction action =
                new Change_Ins_PageDesign_StepItem_PartListAction(stepData, newUseGlobalStyle,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,
                    newScale, 
                    newFontFamily, newFontStyle, newFontSize, newFontColor, newFontOffset,
                    newPadding, newSpacing,
                    newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        stepData.IsPartsListUseBackground = newUseBGColor;
        stepData.PartsListBgColor = newBGColor;

        stepData.IsPartsListUseBorder = newUseBorder;
        stepData.PartsListBorderColor = newBordercolor;
        stepData.PartsListBorderThickness = newBorderThickness;
        stepData.PartsListBorderRadius = newBorderRadius;

        stepData.PartsListPartScale = newScale;
        
        stepData.PartsListFontFamily = newFontFamily;
        stepData.PartsListFontStyle = newFontStyle;
        stepData.PartsListFontSize = newFontSize;
        stepData.PartsListFontColor = newFontColor;
        stepData.PartsListFontOffsetInMili = newFontOffset;

        stepData.PartsListPaddingInMili = newPadding;
        stepData.PartsListSpacingInMili = newSpacing;

        stepData.PaddingUnit = newPaddingUnit;
        stepData.IsPartsListUseGlobalStyle = newUseGlobalStyle;
    }
    
    /// <summary>
    /// Writes the parts-list settings into the global style. When stepData is given, it follows the
    /// global style again.
    /// </summary>
    public void Ins_PageDesign_Style_PartsList(Ins_StyleData styleData, Ins_StepItemData stepData, bool newVisible,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        float newScale, 
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset,
        Vector4 newPadding, Vector2 newSpacing,
        Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PartsListStyleAction action =
                new Change_Ins_PageDesign_PartsListStyleAction(
                    styleData, stepData,
                    newVisible,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,
                    newScale, 
                    newFontFamily, newFontStyle, newFontSize, newFontColor, newFontOffset,
                    newPadding, newSpacing,
                    newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;
        styleData.IsVisiblePartsList = newVisible;

        styleData.IsPartsListUseBgColor = newUseBGColor;
        styleData.PartsListBgColor = newBGColor;

        styleData.IsPartsListUseBorder = newUseBorder;
        styleData.PartsListBorderColor = newBordercolor;
        styleData.PartsListBorderThickness = newBorderThickness;
        styleData.PartsListBorderRadius = newBorderRadius;

        styleData.PartsListPartScale = newScale;
        
        styleData.PartsListFontFamily = newFontFamily;
        styleData.PartsListFontStyle = newFontStyle;
        styleData.PartsListFontSize = newFontSize;
        styleData.PartsListFontColor = newFontColor;
        styleData.PartsListFontOffsetInMili = newFontOffset;

        styleData.PartsListPaddingInMili = newPadding;
        styleData.PartsListSpacingInMili = newSpacing;

        styleData.PaddingUnit = newPaddingUnit;

        if (stepData != null)
            stepData.IsPartsListUseGlobalStyle = true;
    }
    
    /// <summary>
    /// Sets the global highlight for new parts. No step or page object is touched.
    /// </summary>
    public void Ins_PageDesign_Style_HighLightNewParts(Ins_StyleData styleData, bool newVisible, int newThickness, Color newColor, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_NewPartsHighlightStyleAction action =
                new Change_Ins_PageDesign_NewPartsHighlightStyleAction(styleData, newVisible, newThickness, newColor);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;
        styleData.IsHighlightNewPart = newVisible;
        styleData.HighlightNewPartThickness = newThickness;
        styleData.HighlightNewPartColor = newColor;
    }
    
    /// <summary>
    /// Writes the submodel preview settings onto this step only. This includes the multiplier
    /// position, which the global version takes no parameter for.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeSubModelPreview(Ins_StepItemData stepData, bool newUseGlobalStyle,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        bool newShowMultiplier, Vector2 newMultiplierPos,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, 
        Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_SubModelPreviewAction action =
                new Change_Ins_PageDesign_StepItem_SubModelPreviewAction(stepData, newUseGlobalStyle,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,
                    newShowMultiplier, newMultiplierPos,
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding,
                    newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        stepData.IsSubModelUseBackground = newUseBGColor;
        stepData.SubmodelPreviewBgColor = newBGColor;

        stepData.IsSubModelUseBorder = newUseBorder;
        stepData.SubmodelPreviewBorderColor = newBordercolor;
        stepData.SubmodelPreviewBorderThickness = newBorderThickness;
        stepData.SubmodelPreviewBorderRadius = newBorderRadius;

        stepData.IsShowSubmodelPreviewMultiplier = newShowMultiplier;
        stepData.SubModelPreviewMultiplierPos = newMultiplierPos;

        stepData.SubModelPreviewFontFamily = newFontFamily;
        stepData.SubModelPreviewFontStyle = newFontStyle;
        stepData.SubModelPreviewFontSize = newFontSize;
        stepData.SubModelPreviewFontColor = newFontColor;

        stepData.SubmodelPreviewPaddingInMili = newPadding;
        stepData.PaddingUnit = newPaddingUnit;

        stepData.IsSubModelPreviewUseGlobalStyle = newUseGlobalStyle;
    }
    
    /// <summary>
    /// Writes the submodel preview settings into the global style. When stepData is given, it
    /// follows the global style again.
    /// </summary>
    public void Ins_PageDesign_Style_SubModelPreview(Ins_StyleData styleData, Ins_StepItemData stepData, bool newVisible,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        bool newShowMultiplier,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, 
        Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_SubModelPreviewStyleAction action =
                new Change_Ins_PageDesign_SubModelPreviewStyleAction(styleData, stepData, newVisible,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,
                    newShowMultiplier,
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding,
                    newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;

        styleData.IsVisibleSubmodelPreview = newVisible;

        styleData.IsSubmodelPreviewUseBgColor = newUseBGColor;
        styleData.SubmodelPreviewBgColor = newBGColor;

        styleData.IsSubmodelPreviewUseBorderColor = newUseBorder;
        styleData.SubmodelPreviewBorderColor = newBordercolor;
        styleData.SubmodelPreviewBorderThickness = newBorderThickness;
        styleData.SubmodelPreviewBorderRadius = newBorderRadius;

        styleData.IsVisibleSubmodelPreviewMultiplier = newShowMultiplier;

        styleData.SubModelPreviewFontFamily = newFontFamily;
        styleData.SubModelPreviewFontStyle = newFontStyle;
        styleData.SubModelPreviewFontSize = newFontSize;
        styleData.SubModelPreviewFontColor = newFontColor;
        
        styleData.SubmodelPreviewPaddingInMili = newPadding;
        styleData.PaddingUnit = newPaddingUnit;
        
        if (stepData != null)
            stepData.IsSubModelPreviewUseGlobalStyle = true;
    }
    
    /// <summary>
    /// Writes callout settings onto one callout. The step-number font parameters are stored in the
    /// CallOut font properties.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeCallOutItem(
        CallOutItemData callOutItemData, bool newUseGlobalStyle, bool newShowAsRow,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBorderColor, int newBorderThickness, int newBorderRadius,
        bool newShowDivider, Color newDividerColor, int newDividerThickness,
        string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize, Color newStepNumberFontColor,
        bool newIsShowMultiplier, Vector2 newMultiplierPos,
        string newMultiplierFontFamily, FontStyle newMultiplierFontStyle, int newMultiplierFontSize, Color newMultiplierFontColor,
        Ins_StyleHelper.ArrowStyleT newArrowStyle, int newArrowThickness, Color newArrowColor,
        Vector4 newPadding, Vector4 newMargin, 
        Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_CallOutPropertiesAction action =
                new Change_Ins_PageDesign_StepItem_CallOutPropertiesAction(callOutItemData, newUseGlobalStyle, newShowAsRow,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBorderColor, newBorderThickness, newBorderRadius, 
                    newShowDivider, newDividerColor, newDividerThickness,
                    newStepNumberFontFamily, newStepNumberFontStyle, newStepNumberFontSize, newStepNumberFontColor,
                    newIsShowMultiplier, newMultiplierPos,
                    newMultiplierFontFamily, newMultiplierFontStyle, newMultiplierFontSize, newMultiplierFontColor,
                    newArrowStyle, newArrowThickness, newArrowColor,
                    newPadding, newMargin, 
                    newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        callOutItemData.IsCalloutAsRows = newShowAsRow;

        callOutItemData.IsUseBackground = newUseBGColor;
        callOutItemData.BgColor = newBGColor;

        callOutItemData.IsUseBorder = newUseBorder;
        callOutItemData.BorderColor = newBorderColor;
        callOutItemData.BorderThickness = newBorderThickness;
        callOutItemData.BorderRadius = newBorderRadius;

        callOutItemData.IsShowDivider = newShowDivider;
        callOutItemData.DividerColor = newDividerColor;
        callOutItemData.DividerThickness = newDividerThickness;

        callOutItemData.CallOutFontFamily = newStepNumberFontFamily;
        callOutItemData.CallOutFontStyle = newStepNumberFontStyle;
        callOutItemData.CallOutFontSize = newStepNumberFontSize;
        callOutItemData.CallOutFontColor = newStepNumberFontColor;

        callOutItemData.IsShowMultiplier = newIsShowMultiplier;
        callOutItemData.MultiplierPos = newMultiplierPos;
        callOutItemData.MultiplierFontFamily = newMultiplierFontFamily;
        callOutItemData.MultiplierFontStyle = newMultiplierFontStyle;
        callOutItemData.MultiplierFontSize = newMultiplierFontSize;
        callOutItemData.MultiplierFontColor = newMultiplierFontColor;

        callOutItemData.ArrowStyle = newArrowStyle;
        callOutItemData.ArrowThickness = newArrowThickness;
        callOutItemData.ArrowColor = newArrowColor;

        callOutItemData.PaddingInMili = newPadding;
        callOutItemData.MarginInMili = newMargin;

        callOutItemData.PaddingUnit = newPaddingUnit;

        callOutItemData.IsUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// Global callout style. newMargin is a Vector2 here, while the per-callout version takes a
    /// Vector4. It is stored in CalloutMarginInMili.
    /// </summary>
    public void Ins_PageDesign_Style_CallOutItem(Ins_StyleData styleData, CallOutItemData callOutItemData, 
        bool newShowAsRow,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        bool newShowDivider, Color newDividerColor, int newDividerThickness,
        string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize, Color newStepNumberFontColor,
        bool newIsShowMultiplier, 
        string newMultiplierFontFamily, FontStyle newMultiplierFontStyle, int newMultiplierFontSize, Color newMultiplierFontColor,
        Ins_StyleHelper.ArrowStyleT newArrowStyle, int newArrowThickness, Color newArrowColor,
        Vector4 newPadding, Vector2 newMargin, 
        Ins_StyleHelper.LengthUnitT newPaddingUnit, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_CallOutStyleAction action =
                new Change_Ins_PageDesign_CallOutStyleAction(
                    styleData, callOutItemData,
                    newShowAsRow,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, 
                    newShowDivider, newDividerColor, newDividerThickness,
                    newStepNumberFontFamily, newStepNumberFontStyle, newStepNumberFontSize, newStepNumberFontColor,
                    newIsShowMultiplier, 
                    newMultiplierFontFamily, newMultiplierFontStyle, newMultiplierFontSize, newMultiplierFontColor,
                    newArrowStyle, newArrowThickness, newArrowColor,
                    newPadding, newMargin, 
                    newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;
        styleData.IsSubmodelCalloutAsRows = newShowAsRow;

        styleData.IsCallOutUseBgColor = newUseBGColor;
        styleData.CalloutBgColor = newBGColor;

        styleData.IsCallOutUseBorder = newUseBorder;
        styleData.CalloutBorderColor = newBordercolor;
        styleData.CalloutBorderThickness = newBorderThickness;
        styleData.CalloutBorderRadius = newBorderRadius;

        styleData.IsCallOutShowDivider = newShowDivider;
        styleData.CalloutDividerColor = newDividerColor;
        styleData.CalloutDividerThickness = newDividerThickness;

        styleData.CallOutFontFamily = newStepNumberFontFamily;
        styleData.CallOutFontStyle = newStepNumberFontStyle;
        styleData.CallOutFontSize = newStepNumberFontSize;
        styleData.CallOutFontColor = newStepNumberFontColor;

        styleData.IsVisibleCallOutMultiplier = newIsShowMultiplier;
        styleData.CallOutMultiplierFontFamily = newMultiplierFontFamily;
        styleData.CallOutMultiplierFontStyle = newMultiplierFontStyle;
        styleData.CallOutMultiplierFontSize = newMultiplierFontSize;
        styleData.CallOutMultiplierFontColor = newMultiplierFontColor;

        styleData.CalloutArrowStyle = newArrowStyle;
        styleData.CalloutArrowThickness = newArrowThickness;
        styleData.CalloutArrowColor = newArrowColor;

        styleData.CalloutPaddingInMili = newPadding;
        styleData.CalloutMarginInMili = newMargin;

        styleData.PaddingUnit = newPaddingUnit;

        if (callOutItemData != null)
            callOutItemData.IsUseGlobalStyle = true;
    }

    /// <summary>
    /// All image fields, including the image bytes, are replaced in one call, and one undo action
    /// covers them.
    /// </summary>
    public void Ins_PageDesign_ChangeImageItem(Ins_ImageItemData itemData, Rect newRect, float newRotation,
        bool newIsFliped_H, bool newIsFliped_V, float newOpacity, byte[] newImageData, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ImageItemAction action =
                new Change_Ins_PageDesign_ImageItemAction(itemData, newRect, newRotation,
                    newIsFliped_H, newIsFliped_V, newOpacity, newImageData);
            _actionTrackingService.AddAction(action);
        }

        itemData.ContentRect = newRect;
        itemData.Rotation = newRotation;
        itemData.IsFliped_H = newIsFliped_H;
        itemData.IsFliped_V = newIsFliped_V;
        itemData.Opacity = newOpacity;
        itemData.CachedImageData = newImageData;
    }

    /// <summary>
    /// oldDepth is used only by the undo action. The image takes newDepth.
    /// </summary>
    public void Ins_PageDesign_ImageItem_ChangeDepth(Ins_ImageItemData imageData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ImageItem_DepthAction action =
                new Change_Ins_PageDesign_ImageItem_DepthAction(imageData, oldDepth, newDepth);
            _actionTrackingService.AddAction(action);
        }
        imageData.Depth = newDepth;
    }
    
    /// <summary>
    /// Replaces the text, layout, font, alignment and border of one text item in one call.
    /// </summary>
    public void Ins_PageDesign_ChangeTextItem(Ins_TextItemData textData,
        string newText, Rect newRect, float newRotation,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        int newLetterSpacing, int newLineHeight,
        Ins_TextItemData.HorizontalAlignmentT newHorizontalAlignment, Ins_TextItemData.VerticalAlignmentT newVerticalAlignment,
        bool showBorder, int borderThickness, int borderRadius, Color borderColor,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TextItemAction action =
                new Change_Ins_PageDesign_TextItemAction(textData, newText, newRect, newRotation,
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newLetterSpacing, newLineHeight,
                    newHorizontalAlignment, newVerticalAlignment,
                    showBorder, borderThickness, borderRadius, borderColor);
            _actionTrackingService.AddAction(action);
        }

        textData.TextValue = newText;
        textData.ContentRect = newRect;
        textData.Rotation = newRotation;
        textData.FontFamily = newFontFamily;
        textData.FontStyle = newFontStyle;
        textData.FontSize = newFontSize;
        textData.FontColor = newFontColor;
        textData.LetterSpacing = newLetterSpacing;
        textData.LineHeight = newLineHeight;
        textData.HorizontalAlignment = newHorizontalAlignment;
        textData.VerticalAlignment = newVerticalAlignment;

        textData.ShowBorder = showBorder;
        textData.BorderColor = borderColor;
        textData.BorderThickness = borderThickness;
        textData.BorderRadius = borderRadius;
    }

    /// <summary>
    /// oldDepth is used only by the undo action. The text item takes newDepth.
    /// </summary>
    public void Ins_PageDesign_TextItem_ChangeDepth(Ins_TextItemData itemData, int oldDepth, int newDepth,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_TextItem_DepthAction action =
                new Change_Ins_PageDesign_TextItem_DepthAction(itemData, oldDepth, newDepth);
            _actionTrackingService.AddAction(action);
        }

        itemData.Depth = newDepth;
    }
    
    /// <summary>
    /// The same reflection rule applies as for page styles: each key must name a property on every
    /// item's runtime type. For example, {"IsShowArrow": false} sets that property on all items and
    /// then notifies only the first item.
    /// </summary>
    public void Ins_PageDesign_ChangeBufferExchanges(List<BufferExchangeItemData> bufferExchangeDataList,
        Dictionary<string, object> paramsDic, bool notifyDataChanged = false, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_BufferExchange_Action action =
                new Change_Ins_PageDesign_BufferExchange_Action(bufferExchangeDataList, paramsDic);
            _actionTrackingService.AddAction(action);
        }

        foreach (var pair in paramsDic)
        {
            // Go through style
            foreach (var item in bufferExchangeDataList)
                item.GetType().GetProperty(pair.Key).SetValue(item, pair.Value, null);
        }

        // Only the first item is notified, once for the whole list. Changing IsShowArrow sends an
        // active-state notice, while other changes send a data notice only when asked.
        if (bufferExchangeDataList.Count > 0 && paramsDic.ContainsKey("IsShowArrow"))
        {
            bufferExchangeDataList[0].NotifyActiveStateChanged();
        }

        if (bufferExchangeDataList.Count > 0 && notifyDataChanged)
        {
            bufferExchangeDataList[0].NotifyDataChanged();
        }
    }

    /// <summary>
    /// Properties are set on each item's ArrowItemData rather than on the item itself, with the
    /// same reflection rule.
    /// </summary>
    public void Ins_PageDesign_ChangeBufferExchangeArrows(List<BufferExchangeItemData> bufferExchangeDataList,
        Dictionary<string, object> paramsDic, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_Arrow_Action action =
                new Change_Ins_PageDesign_Arrow_Action(bufferExchangeDataList, paramsDic);
            _actionTrackingService.AddAction(action);
        }

        foreach (var item in bufferExchangeDataList)
        {
            // Go through style
            foreach (var pair in paramsDic)
                item.ArrowItemData.GetType().GetProperty(pair.Key).SetValue(item.ArrowItemData, pair.Value, null);
        }
    }

    /// <summary>
    /// Sets rotation, styles, thickness, color and points directly on the arrow data.
    /// </summary>
    public void Ins_PageDesign_ChangeArrowItem(Ins_ArrowItemData arrowData, Rect newRect, float newRotation,
        Ins_StyleHelper.ArrowStyleT newStartStyle, Ins_StyleHelper.ArrowStyleT newEndStyle, int newThickness,
        Color newColor, List<Vector2> newPointList, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ArrowItemAction action =
                new Change_Ins_PageDesign_ArrowItemAction(arrowData, newRect, newRotation,
                    newStartStyle, newEndStyle, newThickness, newColor, newPointList);
            _actionTrackingService.AddAction(action);
        }

        // ContentRect is not assigned here. newRect reaches only the undo action.
        arrowData.Rotation = newRotation;
        arrowData.StartStyle = newStartStyle;
        arrowData.EndStyle = newEndStyle;
        arrowData.Thickness = newThickness;
        arrowData.Color = newColor;
        arrowData.PointList = newPointList;
    }
    
    /// <summary>
    /// Passes the arrow's current rect, rotation, styles, thickness and color, so only the point
    /// list changes. The undo action still records the full set.
    /// </summary>
    public void Ins_PageDesign_ChangeArrowItem(Ins_ArrowItemData arrowData, List<Vector2> newPointList, bool useUndo = true)
    {
        Ins_PageDesign_ChangeArrowItem(arrowData, arrowData.ContentRect, arrowData.Rotation, arrowData.StartStyle, arrowData.EndStyle, arrowData.Thickness, arrowData.Color, newPointList, useUndo);
    }

    /// <summary>
    /// oldDepth is used only by the undo action. The arrow takes newDepth.
    /// </summary>
    public void Ins_PageDesign_ArrowItem_ChangeDepth(Ins_ArrowItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ArrowItem_DepthAction action =
                new Change_Ins_PageDesign_ArrowItem_DepthAction(itemData, oldDepth, newDepth);
            _actionTrackingService.AddAction(action);
        }

        itemData.Depth = newDepth;
    }
    
    /// <summary>
    /// The slot is notified after every removal.
    /// </summary>
    public void Ins_PageDesign_DeleteContentItem(Ins_SlotItemData parentSlot, Ins_IContentItemData contentItemData,
        bool notifyChanges = true, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ContentItem_AddDeleteAction action =
                new Change_Ins_PageDesign_ContentItem_AddDeleteAction(parentSlot, contentItemData, false);
            _actionTrackingService.AddAction(action);
        }

        parentSlot.RemoveContentData(contentItemData);

        parentSlot.NotifySlotDataChanged();
    }
    
    /// <summary>
    /// IsSubAction marks adds that belong to another operation, as in Ins_PageDesign_AddEmptyPage.
    /// The slot is notified after every add.
    /// </summary>
    public void Ins_PageDesign_AddContentItem(Ins_SlotItemData parentSlot, Ins_IContentItemData contentItemData,
        bool useUndo = true, bool isUserAction = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ContentItem_AddDeleteAction action =
                new Change_Ins_PageDesign_ContentItem_AddDeleteAction(parentSlot, contentItemData, true);
            action.IsSubAction = !isUserAction;
            _actionTrackingService.AddAction(action);
        }

        parentSlot.AddContentData(contentItemData);

        parentSlot.NotifySlotDataChanged();
    }


    /// <summary>
    /// Works on the instruction data's content item collection, keyed by the item's ParentGUID.
    /// notifyChanges is passed to that collection.
    /// </summary>
    public void Ins_PageDesign_DeleteContentItem(Ins_InsData insData, IContentItemData contentItemData,
        bool notifyChanges = true, bool useUndo = true)
    {
        if (useUndo)
        {
            var action =
                new Change_Ins_PageDesign_ContentItem_AddDeleteActionNew(insData, contentItemData.ParentGUID, contentItemData, false);
            _actionTrackingService.AddAction(action);
        }

        insData.ContentItemCollectionData.RemoveContentItem(contentItemData.ParentGUID, contentItemData, notifyChanges);
    }
    
    /// <summary>
    /// The collection-based counterpart of the slot add. It is keyed by ParentGUID, with
    /// notifyChanges passed through.
    /// </summary>
    public void Ins_PageDesign_AddContentItem(Ins_InsData insData,
        IContentItemData contentItemData,
        bool notifyChanges = true,
        bool useUndo = true, bool isUserAction = true)
    {
        if (useUndo)
        {
            var action =
                new Change_Ins_PageDesign_ContentItem_AddDeleteActionNew(insData, contentItemData.ParentGUID, contentItemData, true);
            action.IsSubAction = !isUserAction;
            _actionTrackingService.AddAction(action);
        }

        insData.ContentItemCollectionData.AddToContentItems(contentItemData.ParentGUID, contentItemData, notifyChanges);
    }
    
    /// <summary>
    /// The arrow's index is read before removal, so undo can put it back at the same position.
    /// </summary>
    public void Ins_PageDesign_DeleteCalloutArrow(CallOutItemData parentCallout, Ins_CalloutArrowItemData arrowData,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction action =
                new Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction(
                    parentCallout, arrowData, parentCallout.GetCalloutArrowDataList().IndexOf(arrowData), false);
            _actionTrackingService.AddAction(action);
        }

        parentCallout.RemoveArrowData(arrowData);
    }

    /// <summary>
    /// Changes the callout's arrow count. For example, going from 2 to 4 adds new arrows at indices
    /// 2 and 3.
    /// </summary>
    public void Ins_PageDesign_ChangeNumOfCalloutArrow(CallOutItemData parentCallout, int number,
        bool useUndo = true)
    {
        int origNum = parentCallout.GetCalloutNumArrows();
        // An unchanged count returns at once with no undo entry.
        if (number == origNum)
            return;

        List<Ins_CalloutArrowItemData> arrowList = new List<Ins_CalloutArrowItemData>();

        // When arrows are added, the new arrows fill indices from origNum to number - 1. When
        // arrows are removed, they are taken from the end backward. For example, going from 5 to 3
        // removes the arrows at indices 4 and 3.
        if (origNum < number)
        {
            for (int i = origNum; i < number; i++)
                arrowList.Add(new Ins_CalloutArrowItemData());

            if (useUndo)
            {
                Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction action =
                    new Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction(
                        parentCallout, arrowList, true);
                _actionTrackingService.AddAction(action);
            }

            parentCallout.AddArrowData(arrowList);
        }
        else // originNum > number
        {
            // The arrows to remove are read from the callout's current list, last index first.
            List<Ins_CalloutArrowItemData> allList = parentCallout.GetCalloutArrowDataList();
            for (int i = origNum - 1; i >= number; i--)
                arrowList.Add(allList[i]);

            if (useUndo)
            {
                Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction action =
                    new Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction(
                        parentCallout, arrowList, false);
                _actionTrackingService.AddAction(action);
            }

            parentCallout.RemoveArrowData(arrowList);
        }
    }
    
    /// <summary>
    /// Writes one size guide's settings, including its rect and the length indicator settings.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangePartSizeGuide(
        SizeGuideItemData sizeGuideItemData, bool newUseGlobalStyle,
        Rect newRect, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, 
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit,
        bool newUseLengthIndicator,
        bool newUseLengthBGColor, Color newLengthBGColor,
        bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness,
        string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_SizeGuideAction action =
                new Change_Ins_PageDesign_SizeGuideAction(sizeGuideItemData, newUseGlobalStyle, newRect, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,  
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, newAssemblyMargin, newPaddingUnit,
                    newUseLengthIndicator,
                    newUseLengthBGColor, newLengthBGColor,
                    newUseLengthBorder, newLengthBordercolor, newLengthBorderThickness,
                    newLengthFontFamily, newLengthFontStyle, newLengthFontSize, newLengthFontColor);
            _actionTrackingService.AddAction(action);
        }

        sizeGuideItemData.IsPartSizeGuideUseBackground = newUseBGColor;
        sizeGuideItemData.ContentRect = newRect;
        sizeGuideItemData.PartSizeGuideBgColor = newBGColor;

        sizeGuideItemData.IsPartSizeGuideUseBorder = newUseBorder;
        sizeGuideItemData.PartSizeGuideBorderColor = newBordercolor;
        sizeGuideItemData.PartSizeGuideBorderThickness = newBorderThickness;
        sizeGuideItemData.PartSizeGuideBorderRadius = newBorderRadius;
        sizeGuideItemData.PartSizeGuideFontFamily = newFontFamily;
        sizeGuideItemData.PartSizeGuideFontStyle = newFontStyle;
        sizeGuideItemData.PartSizeGuideFontSize = newFontSize;
        sizeGuideItemData.PartSizeGuideFontColor = newFontColor;
        
        sizeGuideItemData.PartSizeGuidePaddingInMm = newPadding;
        sizeGuideItemData.PartSizeGuideAssemblyMarginInMm = newAssemblyMargin;

        sizeGuideItemData.PaddingUnit = newPaddingUnit;

        sizeGuideItemData.IsPartSizeGuideUseLengthIndicator = newUseLengthIndicator;

        sizeGuideItemData.IsPartSizeGuideUseLengthBackground = newUseLengthBGColor;
        sizeGuideItemData.PartSizeGuideLengthBgColor = newLengthBGColor;

        sizeGuideItemData.IsPartSizeGuideUseLengthBorder = newUseLengthBorder;
        sizeGuideItemData.PartSizeGuideLengthBorderColor =  newLengthBordercolor;
        sizeGuideItemData.PartSizeGuideLengthBorderThickness = newLengthBorderThickness;

        sizeGuideItemData.PartSizeGuideLengthFontFamily = newLengthFontFamily;
        sizeGuideItemData.PartSizeGuideLengthFontStyle = newLengthFontStyle;
        sizeGuideItemData.PartSizeGuideLengthFontSize = newLengthFontSize;
        sizeGuideItemData.PartSizeGuideLengthFontColor = newLengthFontColor;

        sizeGuideItemData.IsPartSizeGuideUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// oldDepth is used only by the undo action. The size guide takes newDepth.
    /// </summary>
    public void Ins_PageDesign_SizeGuide_ChangeDepth(SizeGuideItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_SizeGuideItem_DepthAction action =
                new Change_Ins_PageDesign_SizeGuideItem_DepthAction(itemData, oldDepth, newDepth);
            _actionTrackingService.AddAction(action);
        }

        itemData.Depth = newDepth;
    }

    /// <summary>
    /// Writes the size guide settings into the global style. When sizeGuideData is given, it
    /// follows the global style again.
    /// </summary>
    public void Ins_PageDesign_Style_PartSizeGuide(Ins_StyleData styleData, SizeGuideItemData sizeGuideData, 
        bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, 
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, 
        bool newUseLengthIndicator,
        bool newUseLengthBGColor, Color newLengthBGColor,
        bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness,
        string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_SizeGuideStyleAction action =
                new Change_Ins_PageDesign_SizeGuideStyleAction(
                    styleData, sizeGuideData,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, 
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, newAssemblyMargin, newPaddingUnit,
                    newUseLengthIndicator,
                    newUseLengthBGColor, newLengthBGColor,
                    newUseLengthBorder, newLengthBordercolor, newLengthBorderThickness,
                    newLengthFontFamily, newLengthFontStyle, newLengthFontSize, newLengthFontColor);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;
        styleData.IsPartSizeGuideUseBgColor = newUseBGColor;
        styleData.PartSizeGuideBgColor = newBGColor;

        styleData.IsPartSizeGuideUseBorder = newUseBorder;
        styleData.PartSizeGuideBorderColor = newBordercolor;
        styleData.PartSizeGuideBorderThickness = newBorderThickness;
        styleData.PartSizeGuideBorderRadius = newBorderRadius;
        styleData.PartSizeGuideFontFamily = newFontFamily;
        styleData.PartSizeGuideFontStyle = newFontStyle;
        styleData.PartSizeGuideFontSize = newFontSize;
        styleData.PartSizeGuideFontColor = newFontColor;
        
        styleData.PartSizeGuidePaddingInMili = newPadding;
        styleData.PartSizeGuideAssemblyMarginInMili = newAssemblyMargin;

        styleData.PaddingUnit = newPaddingUnit;

        styleData.IsPartSizeGuideUseLengthIndicator = newUseLengthIndicator;

        styleData.IsPartSizeGuideUseLengthBgColor = newUseLengthBGColor;
        styleData.PartSizeGuideLengthBgColor = newLengthBGColor;

        styleData.IsPartSizeGuideUseLengthBorder = newUseLengthBorder;
        styleData.PartSizeGuideLengthBorderColor =  newLengthBordercolor;
        styleData.PartSizeGuideLengthBorderThickness = newLengthBorderThickness;

        styleData.PartSizeGuideLengthFontFamily = newLengthFontFamily;
        styleData.PartSizeGuideLengthFontStyle = newLengthFontStyle;
        styleData.PartSizeGuideLengthFontSize = newLengthFontSize;
        styleData.PartSizeGuideLengthFontColor = newLengthFontColor;

        if (sizeGuideData != null)
            sizeGuideData.IsPartSizeGuideUseGlobalStyle = true;
    }
    
    /// <summary>
    /// Writes one color guide's settings, including its rect and whether color names are shown.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangePartColorGuide(
        Ins_ColorGuideItemData colorGuideItemData, bool newUseGlobalStyle,
        Rect newRect, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, 
        int newBorderThickness, int newBorderRadius, bool newIsShowColorName,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ColorGuideAction action =
                new Change_Ins_PageDesign_ColorGuideAction(colorGuideItemData, newUseGlobalStyle, newRect, newUseBGColor, newBGColor, newUseBorder, newBordercolor, newBorderThickness, newBorderRadius,  
                    newIsShowColorName,
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, newAssemblyMargin, newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        colorGuideItemData.IsPartColorGuideUseBackground = newUseBGColor;
        colorGuideItemData.ContentRect = newRect;
        colorGuideItemData.PartColorGuideBgColor = newBGColor;

        colorGuideItemData.IsPartColorGuideUseBorder = newUseBorder;
        colorGuideItemData.PartColorGuideBorderColor = newBordercolor;
        colorGuideItemData.PartColorGuideBorderThickness = newBorderThickness;
        colorGuideItemData.PartColorGuideBorderRadius = newBorderRadius;

        colorGuideItemData.IsShowColorName = newIsShowColorName;

        colorGuideItemData.PartColorGuideFontFamily = newFontFamily;
        colorGuideItemData.PartColorGuideFontStyle = newFontStyle;
        colorGuideItemData.PartColorGuideFontSize = newFontSize;
        colorGuideItemData.PartColorGuideFontColor = newFontColor;

        colorGuideItemData.PartColorGuidePaddingInMili = newPadding;
        colorGuideItemData.PartColorGuideAssemblyMarginInMili = newAssemblyMargin;

        colorGuideItemData.PaddingUnit = newPaddingUnit;

        colorGuideItemData.IsPartColorGuideUseGlobalStyle = newUseGlobalStyle;
    }

    /// <summary>
    /// oldDepth is used only by the undo action. The color guide takes newDepth.
    /// </summary>
    public void Ins_PageDesign_ColorGuide_ChangeDepth(Ins_ColorGuideItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ColorGuideItem_DepthAction action =
                new Change_Ins_PageDesign_ColorGuideItem_DepthAction(itemData, oldDepth, newDepth);
            _actionTrackingService.AddAction(action);
        }

        itemData.Depth = newDepth;
    }

    /// <summary>
    /// Writes the color guide settings into the global style. When colorGuideData is given, it
    /// follows the global style again.
    /// </summary>
    public void Ins_PageDesign_Style_PartColorGuide(Ins_StyleData styleData, Ins_ColorGuideItemData colorGuideData, 
        bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, 
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit, 
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_ColorGuideStyleAction action =
                new Change_Ins_PageDesign_ColorGuideStyleAction(
                    styleData, colorGuideData,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, 
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, newAssemblyMargin, newPaddingUnit);
            _actionTrackingService.AddAction(action);
        }

        styleData.IsModified = true;
        styleData.IsPartColorGuideUseBgColor = newUseBGColor;
        styleData.PartColorGuideBgColor = newBGColor;

        styleData.IsPartColorGuideUseBorder = newUseBorder;
        styleData.PartColorGuideBorderColor = newBordercolor;
        styleData.PartColorGuideBorderThickness = newBorderThickness;
        styleData.PartColorGuideBorderRadius = newBorderRadius;
        
        styleData.PartColorGuideFontFamily = newFontFamily;
        styleData.PartColorGuideFontStyle = newFontStyle;
        styleData.PartColorGuideFontSize = newFontSize;
        styleData.PartColorGuideFontColor = newFontColor;
        
        styleData.PartColorGuidePaddingInMili = newPadding;
        styleData.PartColorGuideAssemblyMarginInMili = newAssemblyMargin;

        styleData.PaddingUnit = newPaddingUnit;

        if (colorGuideData != null)
            colorGuideData.IsPartColorGuideUseGlobalStyle = true;
    }
    
    /// <summary>
    /// Every BOM item sharing bomData.ID gets the same settings, not just bomData itself.
    /// </summary>
    public void Ins_PageDesign_ChangeBOMItem(Ins_BOMItemData bomData, bool newIsShowAsRows,
        Ins_BOMItemData.OrderT newOrder,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, 
        float newScale, bool newEnableLargeBrickScale, float newLargeBrickScale, bool newEnableLargeBrickSeparatePage,
        Ins_BOMItemData.IdStyleT newIdStyle,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, 
        Ins_StyleHelper.LengthUnitT newPaddingUnit, Vector4 newMargin, 
        bool useUndo = true)
    {
        if (useUndo)
        {
            // The action is given the BOM manager's list for the same ID, so it covers the items
            // the loop below changes.
            Change_Ins_PageDesign_BOMItemAction action =
                new Change_Ins_PageDesign_BOMItemAction(
                    _bomManager.GetBomDataList(bomData.ID), newIsShowAsRows, newOrder,
                    newUseBGColor, newBGColor,
                    newUseBorder, newBordercolor, newBorderThickness, newBorderRadius, 
                    newScale, newEnableLargeBrickScale, newLargeBrickScale, newEnableLargeBrickSeparatePage,
                    newIdStyle,
                    newFontFamily, newFontStyle, newFontSize, newFontColor,
                    newPadding, 
                    newPaddingUnit, newMargin);
            _actionTrackingService.AddAction(action);
        }

        foreach (var item in _bomManager.GetBomDataList(bomData.ID))
        {
            item.IsShownAsRow = newIsShowAsRows;
            item.OrderType = newOrder;

            item.IsUseBackground = newUseBGColor;
            item.BackgroundColor = newBGColor;

            item.IsUseBorder = newUseBorder;
            item.BorderColor = newBordercolor;
            item.BorderThickness = newBorderThickness;
            item.BorderRadius = newBorderRadius;

            item.ItemScale = newScale;
            item.EnableLargeBrickScale = newEnableLargeBrickScale;
            item.LargeBrickScale = newLargeBrickScale;
            item.EnableLargeBrickSeparatePage = newEnableLargeBrickSeparatePage;
            item.IdStyle = newIdStyle;
            
            item.FontFamilty = newFontFamily;
            item.FontStyle = newFontStyle;
            item.FontSize = newFontSize;
            item.FontColor = newFontColor;
            item.PaddingInMili = newPadding;

            item.PaddingUnit = newPaddingUnit;
            item.MarginInMili = newMargin;
        }
    }
    
    /// <summary>
    /// oldDepth is used only by the undo action. The BOM item takes newDepth.
    /// </summary>
    public void Ins_PageDesign_BOMItem_ChangeDepth(Ins_BOMItemData itemData, int oldDepth, int newDepth, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_BOMItem_DepthAction action =
                new Change_Ins_PageDesign_BOMItem_DepthAction(itemData, oldDepth, newDepth);
            _actionTrackingService.AddAction(action);
        }

        itemData.Depth = newDepth;
    }

    public void Ins_PageDesign_BOMItem_Translate(Ins_BOMItemData itemData, Rect newRect, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_BOMItem_TranslationAction action =
                new Change_Ins_PageDesign_BOMItem_TranslationAction(itemData, newRect, true);

            _actionTrackingService.AddAction(action);
        }

        itemData.ContentRect = newRect;
        // Once the BOM item has been moved by hand, it keeps its custom rect instead of the
        // computed one.
        itemData.IsUsingCustomizedContentRect = true;
    }

    /// <summary>
    /// Replaces the step item's rect offset. One undo action records the change.
    /// </summary>
    public void Ins_PageDesign_StepItem_Resize(Ins_StepItemData itemData, Rect newRectOffset, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_StepItem_ResizeAction action =
                new Change_Ins_PageDesign_StepItem_ResizeAction(itemData, newRectOffset);

            _actionTrackingService.AddAction(action);
        }

        itemData.ContentRectOffset = newRectOffset;
    }

    /// <summary>
    /// The dictionary's lists are copied into a fresh layout, corner by corner, so later changes to
    /// dict do not reach the stored layout.
    /// </summary>
    public void Ins_PageDesign_SlotItem_UpdateStepCompLayout(Ins_SlotItemData slotData,
        Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> dict, bool useUndo = true)
    {
        Ins_StepItem_LayoutData newLayout = new Ins_StepItem_LayoutData();

        foreach (var layoutElemList in dict)
        {
            var cornerData = layoutElemList.Key;
            var dataList = layoutElemList.Value;
            newLayout.GetElemList(cornerData).AddRange(dataList);
        }

        if (useUndo)
        {
            Change_Ins_PageDesign_SlotItem_StepLayoutAction action =
                new Change_Ins_PageDesign_SlotItem_StepLayoutAction(slotData, newLayout);
            _actionTrackingService.AddAction(action);
        }

        slotData.StepItem_LayoutData = newLayout;
        // A custom corner layout stops the step from following the global component style.
        slotData.StepItemData.IsStepComponentsUseGlobalStyle = false;
    }

    /// <summary>
    /// Moves the resize bar at index to newValue. The undo action is recorded before the page
    /// changes.
    /// </summary>
    public void Ins_PageDesign_PageItem_ResizeSlots(Ins_PageItemData itemData, int index, float newValue,
        bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_PageDesign_PageItem_ResizeSlotAction action =
                new Change_Ins_PageDesign_PageItem_ResizeSlotAction(itemData, index, newValue);

            _actionTrackingService.AddAction(action);
        }

        // The index must point to an existing resize bar. The slots are notified after the offset
        // changes so they lay themselves out again.
        itemData.ResizebarList[index].offset = newValue;
        itemData.NotifySlotSizeChanged();
    }
    
    /// <summary>
    /// Applies a template from pageData through the rest of the pages. With undo on, the affected
    /// pages are swapped for clones first.
    /// </summary>
    public void Ins_PageDesign_PageItem_ApplyTemplateToFollowing(
        Ins_PageItemData pageData, Ins_PageDesign_TemplateT template, string customLayoutId,
        Color color, bool useUndo = true)
    {
        int addedPageCount;
        Ins_InsData _curLoadedModelIns = CurrentLoadedModelInstructions;
        if (useUndo)
        {
            // The simulation reports which pages the template will touch, so those pages can be
            // set aside before the conversion runs on clones.
            _curLoadedModelIns.SimulateConvertTemplateToFollowing(pageData, template, customLayoutId, color, 
                out int originalStartPageDataIndex, out var originalPageDataList);
            var cloneList = _curLoadedModelIns.ClonePageItemDataList(originalPageDataList);
            CurrentLoadedModelInstructions.ChangePageDataList(originalStartPageDataIndex, originalPageDataList, cloneList, false);
         
            // The template is applied from the start index through the end of the page list.
            // addedPageCount is the number of pages that range holds afterward.
            _curLoadedModelIns.ConvertTemplate(originalStartPageDataIndex, _curLoadedModelIns.PageDataList.Count  - originalStartPageDataIndex,  
                template, customLayoutId, color, false, 
                out addedPageCount);


            // The "after" range is taken by addedPageCount, not by the original count, because
            // applying a template can change how many pages the range holds. For example, 3
            // original pages may become 5, and all 5 are recorded for undo.
            var afterPageDataList = _curLoadedModelIns.PageDataList.GetRange(originalStartPageDataIndex, addedPageCount);
            if (afterPageDataList != null && originalPageDataList != null)
            {
                var action = new Change_Ins_PageDesign_ChangePageDataListAction(originalStartPageDataIndex, originalPageDataList,
                    afterPageDataList);
                _actionTrackingService.AddAction(action);
            }
        }
        else
        {
            // Without undo, one combined call does the conversion and no clones are made.
            _curLoadedModelIns.ConvertTemplateToFollowing(pageData, template, customLayoutId, color,
                out addedPageCount);
        }
    }
    
    /// <summary>
    /// Applies a template to the listed pages only. With undo on, the affected pages are swapped
    /// for clones first.
    /// </summary>
    public void Ins_PageDesign_PageItem_ApplyTemplate(List<Ins_PageItemData> pageDataList, Ins_PageDesign_TemplateT template,
        string customLayoutId, Color color, bool autoPull, bool useUndo = true)
    {
        int addedPageCount;
        Ins_InsData _curLoadedModelIns = CurrentLoadedModelInstructions;
        if (useUndo)
        {
            // autoPull goes to both the simulation and the conversion, so the pages set aside
            // match the ones the conversion will change.
            _curLoadedModelIns.SimulateConvertTemplate(pageDataList, template, customLayoutId, color, autoPull,
                out int originalStartPageDataIndex, out var originalPageDataList);
            var cloneList = _curLoadedModelIns.ClonePageItemDataList(originalPageDataList);
            CurrentLoadedModelInstructions.ChangePageDataList(originalStartPageDataIndex, originalPageDataList, cloneList, false);
         
            // Unlike the "apply to following" path, only pageDataList.Count pages from the start
            // index are converted, so pages after the selection stay untouched.
            _curLoadedModelIns.ConvertTemplate(originalStartPageDataIndex, pageDataList.Count,
                template, customLayoutId, color, autoPull,
                out addedPageCount);


            var afterPageDataList = _curLoadedModelIns.PageDataList.GetRange(originalStartPageDataIndex, addedPageCount);
            if (afterPageDataList != null && originalPageDataList != null)
            {
                var action = new Change_Ins_PageDesign_ChangePageDataListAction(originalStartPageDataIndex, originalPageDataList,
                    afterPageDataList);
                _actionTrackingService.AddAction(action);
            }
        }
        else
        {
            // Without undo, the list-based ConvertTemplate overload does the work directly, and no
            // clones are made.
            _curLoadedModelIns.ConvertTemplate(pageDataList, template, customLayoutId, color, autoPull,
                out addedPageCount);
        }
    }

    /// <summary>
    /// Activation goes through FlexibleBrickManager. Collaborators are told only on activation, not
    /// on deactivation.
    /// </summary>
    public void ActivateFlexibleBrick(LDrawPart part, bool useUndo = true)
    {
        // Parts that are not flexible are ignored. If a flexible brick is already active, this
        // call deactivates it, even for a different part, and records no undo.
        if (part.Model.PartInfo == null || !part.Model.PartInfo.IsFlexible)
            return;

        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
        {
            // The action is built before activation and given the activated model afterward, so it
            // holds both states.
            var action = new ActivateFlexModelAction(FlexibleBrickManager.Instance, _loadedFileService, part);
            FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);
            action.SetActivatedModel(part.Model);
            _actionTrackingService.AddAction(action);

            if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
            {
                CollaborationManager.current.EditFlexibleElement(part);
            }
        }
        else
        {
            FlexibleBrickManager.Instance.DeactivateFlexibleBrick();
        }
    }

    /// <summary>
    /// EditingPart is set whatever isEditable is. isEditable goes only to collaborators.
    /// </summary>
    public void EditAssemblyBrick(LDrawPart part, bool useUndo = true)
    {
        if (part.Model.PartInfo == null || !part.Model.PartInfo.IsAssembly) return;

        // An assembly can be edited when it has not been modified, or when more than one part in
        // the world uses it.
        var isEditable = !part.Model.IsModifiedAssemblyBrick || part.Model.IsHaveMoreThanOneAssignedPartInWorld;
        _assemblyManager.EditingPart = part;
        
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
        {
            CollaborationManager.current.editAssembly(part, isEditable);
        }
    }

    /// <summary>
    /// Only collaborators are told. This method does not change _assemblyManager.EditingPart.
    /// </summary>
    public void EndEditAssemblyBrick(bool useUndo = true)
    {
        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
        {
            CollaborationManager.current.EndEditAssembly();
        }
    }

    /// <summary>
    /// Passes dividedPartsList unchanged to Ins_StepEditor_Viewport_UI.DivideSteps. With undo on,
    /// the action records the steps that call returns.
    /// </summary>
    public void DivideSteps(LDrawStep currentStep, List<List<LDrawPart>> dividedPartsList, bool useUndo = true)
    {
        if (useUndo)
        {
            Change_Ins_StepEditor_DivideStepsAction action =
                new Change_Ins_StepEditor_DivideStepsAction(currentStep);

            // The split runs inside the undo branch, so the action can record the steps it
            // created.
            List<LDrawStep> stepList = Ins_StepEditor_Viewport_UI.DivideSteps(currentStep, dividedPartsList);

            action.SetNewStepList(stepList);
            _actionTrackingService.AddAction(action);
        }
        else
        {
            Ins_StepEditor_Viewport_UI.DivideSteps(currentStep, dividedPartsList);
        }
    }

    /// <summary>
    /// Rotates the loaded file's active model around axis. When the step editor is open, its model
    /// is rotated instead.
    /// </summary>
    public void RotateModelOrientation(Vector3 axis, bool useUndo = true)
    {
        var file = _loadedFileService.LoadedFile;
        var model = file.ActiveModel;

        if (Ins_StepEditor.Current != null)
        {
            model = Ins_StepEditor.Current.ActiveModel;
        }

        var parts = new List<LDrawPart>();
        var transforms = new List<Matrix4x4>();

        // The parts cover both the instances of this model placed elsewhere and its own sub-parts.
        // Their transforms are captured before the rotation for undo.
        parts.AddRange(model.SubscribedPartsSetForSubModel);
        parts.AddRange(model.SubLDrawPartsList);

        foreach (var part in parts)
        {
            transforms.Add(part.TransformMatrix);
        }

        // The core rotates the model only after every before-transform has been read.
        _belleMex.RotateModelOrientation(file, model, axis);

        if (useUndo)
        {
            List<Matrix4x4> newTransforms = new List<Matrix4x4>();

            foreach (var part in parts)
            {
                newTransforms.Add(part.TransformMatrix);
            }

            // The parts and both transform lists share indices, so undo can restore each part's
            // exact matrix.
            ChangeOrientation action = new ChangeOrientation(model, parts, transforms, newTransforms);
            _actionTrackingService.AddAction(action);
        }

        // In the step editor, each step is notified so its view is rebuilt with the rotated parts.
        if (Ins_StepEditor.Current != null)
        {
            foreach (var step in model.Steps)
            {
                step.NotifyChangedSubPrimitive();
            }
        }

        if (CollaborationManager.current.TargetFile == _loadedFileService.LoadedFile)
        {
            // Collaborators receive both the placements and the sub-parts, whether or not undo was
            // recorded.
            CollaborationManager.current.updateBricksTransform(parts);
        }
    }
}
