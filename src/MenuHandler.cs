/*
 * Turns build-mode menu labels, shortcuts and toolbar buttons into calls on injected services and
 * scene singletons. handleMenuSelection normalises a label and switches to a Handle method. Each
 * Handle method checks its own preconditions, such as a loaded file, a selection count or a
 * focused text field, and most return without effect when one fails. Init stores the services in
 * private fields, Start publishes the instance as Current, and OnDestroy clears Current only if it
 * still points here. Update polls rendering and POV export every frame. DoPrepareQueueItem,
 * DoRenderQueueItem and their Stop counterparts handle the two phases of a queued render, keeping
 * running prepare coroutines in _preparingQueueItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

using Studio.Application.Actions;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.DataModel.BackendData;
using Studio.DataModel.Model;
using Studio.Presentation.Camera;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.Presentation.UI.Configuration;
using Studio.View.Dialogs;
using Studio.UI.Handler;
using Script.LDrawFiles;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.Services.WantedLists;
using Script.Supports;
using Script.UI_Script.Exporter;
using Services;
using Services.Exporter;
using UndoRedo;

/// <summary>
/// Dispatches build-mode menu selections, shortcuts and toolbar buttons to the services that do
/// the work, as Ins_MenuHandler does for instruction mode. Current is set in Start, so callers
/// that run before the first frame see null or an earlier instance.
/// </summary>
public class MenuHandler : MonoBehaviour
{
    /// <summary>
    /// Static handle for code without an injected reference. OnDestroy clears it only when it still
    /// holds this instance, so destroying an older handler after a newer one has started leaves the
    /// newer one in place.
    /// </summary>
    public static MenuHandler Current;

    /// <summary>
    /// Parameterless callback type used by every handler signature; handleMenuSelection passes the
    /// one it receives through unchanged.
    /// </summary>
    public delegate void VoidDelegator();

    /// <summary>
    /// Set while a tutorial drives the UI: menu selections that honour the flag are dropped.
    /// </summary>
    public bool IgnoreEvent { get; set; } = false;

    /// <summary>
    /// These are filled once by Init, and only _studioAnalyticsService is null-checked before use
    /// (in LogAction). A handler called before Init therefore throws NullReferenceException on its
    /// first service call.
    /// </summary>
    private ILoadedFileService _loadedFileService;
    private BelleMexWrapper _belleMexWrapper;
    private BelleMex _belleMex;
    private SelectionManager _selectionManager;
    private AssemblyManager _assemblyManager;
    private ViewportsManager _viewportsManager;
    private Preferences _preferences;
    private IStudioAnalyticsService _studioAnalyticsService;
    private IFileSavingService _fileSavingService;
    private IUndoRedoService _undoRedoService;
    private ICopyNPasteService _copyNPasteService;
    private ILinkHandler _linkHandler;
    private IExternalLinksService _externalLinksService;
    private ISceneLoadingService _sceneLoadingService;
    private IBffLoginDialogService _bffLoginDialogService;
    private IBffAccessTokenService _bffAccessTokenService;
    private IPartDesignerService _partDesignerService;
    private IWantedListUploadDialogService _wantedListUploadDialogService;
    private IWantedListConverter _wantedListConverter;
    private IPartOutService _partOutService;
    private IPartsListWriter _partsListWriter;
    private ILDrawFileExporter _ldrawFileExporter;
    private IBasePlatePreferences _basePlatePreferences;
    private IRecentWidgetPreferences _recentWidgetPreferences;
    private PreferencesWindow_Factory _preferencesWindowFactory;
    private ModelInfoWindow_Factory _modelInfoWindowFactory;
    private MosaicWindow_Factory _mosaicWindowFactory;
    private Import3DModelDialog_Factory _import3DModelDialogFactory;
    private UploadToMyModelsDialog_Factory _uploadToMyModelsDialogFactory;
    private AddToWantedListDialog.Factory _addToWantedListDialogFactory;
    private SketchfabLoginDialog_Factory _sketchfabLoginDialogFactory;
    private SketchfabExporterDialog_Factory _sketchfabExporterDialogFactory;
    private SketchfabManager _sketchfabManager;
    private IHomeScreenPresenter.Factory _homeScreenPresenterFactory;
    private IAboutDialogPresenter.Factory _aboutDialogFactory;
    private IBrickModelFileLoader.Factory _fileLoaderFactory;
    private IBrickModelFileImporter.Factory _fileImporterFactory;
    private IExportLxfmlPopupView.Factory _exportLxfmlPopupFactory;
    private IReferenceImageService _referenceImageService;

    /// <summary>
    /// Holds the presenter most recently created by OpenHomeScreen, which the set-import handler
    /// uses right after creating it.
    /// </summary>
    private IHomeScreenPresenter _homeScreenPresenter;

    /// <summary>
    /// The prepare coroutine of each queued render in preparation, so it can be stopped.
    /// </summary>
    private readonly Dictionary<RenderQueueItem, Coroutine> _preparingQueueItems = new Dictionary<RenderQueueItem, Coroutine>();

    /// <summary>
    /// Runs the action of a menu label. When useIgnoreFlag is true and IgnoreEvent is set, the
    /// selection is dropped, callback included. A trailing "..." is dropped so "Save As..." and
    /// "Save As" are the same item. Unknown labels are ignored.
    /// </summary>
    public void handleMenuSelection(string menuName, VoidDelegator callback = null, bool useIgnoreFlag = true)
    {
        // Callers that must run while a tutorial has set IgnoreEvent pass useIgnoreFlag false to
        // get past this check.
        if (useIgnoreFlag && IgnoreEvent)
        {
            return;
        }

        // Null and empty labels return here instead of failing in the string operations below.
        if (string.IsNullOrEmpty(menuName))
        {
            return;
        }

        // Example: "Save As..." becomes "Save As". Only one run of three dots is removed. Because
        // this runs before the submenu split, "File\nSave As..." also ends up as "Save As".
        if (menuName.EndsWith("..."))
        {
            menuName = menuName.Substring(0, menuName.Length - 3);
        }

        // Items of a submenu come as "Menu\nItem"; the item is what is handled.
        var lineBreak = menuName.LastIndexOf('\n');
        // Example: "View\nCamera\nTop" keeps only "Top", because LastIndexOf finds the final line
        // break.
        if (lineBreak >= 0)
        {
            menuName = menuName.Substring(lineBreak + 1);
        }

        // Matching is exact and case-sensitive, which is why spellings such as "Log In" and "Log
        // in" are listed as separate cases.
        switch (menuName)
        {
            case "New":
                // New calls the callback here, right after the handler returns; Open and Log in
                // instead pass the callback into their handler, to be run from the lambda given to
                // the dialog service.
                HandleNew();
                callback?.Invoke();
                break;
            case "Open":
            case "Open File":
                HandleOpen(callback);
                break;
            case "Save":
                HandleSaveModel();
                break;
            case "Save As":
                HandleSaveAsModel();
                break;
            case "Import":
            case "Import Model":
                HandleImportModel();
                break;
            case "Exit":
            case "Exit Studio":
            case "Quit":
                HandleExit(callback);
                break;

            case "Undo":
                HandleUndo(callback);
                break;
            case "Redo":
                HandleRedo(callback);
                break;
            case "Copy":
                HandleCopy(callback);
                break;
            case "Cut":
                HandleCut(callback);
                break;
            case "Paste":
                HandlePaste(callback);
                break;
            case "Delete":
                HandleDelete(callback);
                break;
            case "Select All":
                // Select All and Invert Selection take no callback and, unlike the edit commands
                // around them, do not check for a focused text field.
                HandleSelectAll();
                break;
            case "Invert Selection":
                InvertSelection();
                break;
            case "Preferences":
                HandlePreferences(callback);
                break;

            case "Hide":
            case "Hide/Show":
                HandleHideOrShow(callback);
                break;
            case "Show All":
                HandleShowAll(callback);
                break;
            case "Show Only Selected Bricks":
                HandleShowOnlySelectedBricks(callback);
                break;

            case "Create into Submodel":
                HandleCreateIntoSubmodel(callback);
                break;
            case "Edit Submodel":
                HandleEditSubmodelOrAssemblyOrFlexiblePart(callback);
                break;
            case "View Submodel":
                HandleViewSubmodel(callback);
                break;
            case "Release Submodel":
                HandleReleaseSubmodel(callback);
                break;
            case "Unlink Submodel":
                HandleUnlinkSubmodel(callback);
                break;
            case "Return to Main Model":
                HandleReturnToMainModel(callback);
                break;
            case "Return to Upper Model":
                HandleReturnToUpperModel(callback);
                break;
            case "Add Step":
                HandleAddStep(callback);
                break;
            case "Remove Step(s)":
            case "Remove Step":
                HandleRemoveStep(callback);
                break;

            case "Zoom In":
                HandleZoomIn(callback);
                break;
            case "Zoom Out":
                HandleZoomOut(callback);
                break;
            case "Zoom to Fit":
                HandleZoomToFit(callback);
                break;
            case "Perspective":
                HandlePerspective(callback);
                break;
            // These labels reach HandleSetCameraOrientation unchanged and are parsed as
            // CameraOrientation names, so any label added here must match an enum member exactly
            // or Enum.Parse throws.
            case "Front":
            case "Back":
            case "Left":
            case "Right":
            case "Top":
            case "Bottom":
            case "Orthogonal":
            case "Free":
                HandleSetCameraOrientation(menuName, callback);
                break;
            case "Add Viewport":
                HandleAddViewport(callback);
                break;
            case "Delete Viewport":
                HandleDeleteViewport(callback);
                break;
            case "Hide Ground":
                HandleHideGround(callback);
                break;
            case "Show Ground":
                HandleShowGround(callback);
                break;
            case "Hide Side Panel":
                // The side-panel and recently-used labels pass a fixed bool instead of the
                // callback; the bool says whether to show.
                HandleShowHideSidePanelPanels(false);
                break;
            case "Show Side Panel":
                HandleShowHideSidePanelPanels(true);
                break;
            case "Hide All Panels":
                HandleHideAllPanels(callback);
                break;
            case "Show All Panels":
                HandleShowAllPanels(callback);
                break;
            case "Expand Building Palette":
                // The building palette panel is reached through its static Current, so these two
                // labels do nothing when no panel exists.
                BuildingPalettePanel.Current?.expand();
                break;
            case "Collapse Building Palette":
                BuildingPalettePanel.Current?.collapse();
                break;
            case "Hide Recently Used Parts":
                HandleSetRecentWidget(false);
                break;
            case "Show Recently Used Parts":
                HandleSetRecentWidget(true);
                break;
            case "Enter Full Screen":
                HandleEnterFullScreen(callback);
                break;
            case "Exit Full Screen":
                HandleExitFullScreen(callback);
                break;

            case "Render Image":
                HandleRenderImage(callback);
                break;
            case "Instruction Maker":
                HandleInstMaker(callback);
                break;
            case "Build Together":
                HandleBuildTogether(callback);
                break;
            case "Stability Test":
                // The menu always requests stability test index 0; choosing it again while a
                // simulation runs stops that simulation.
                HandleStabilityTest(0, callback);
                break;
            case "Model Info":
            case "Model Information":
                HandleModelInfo(callback);
                break;
            case "Mosaic":
            case "Import Mosaic":
                HandleImportMosaic(callback);
                break;
            case "Import 3D Model":
                HandleImport3DModel(callback);
                break;
            case "Import Set":
                HandleImportLEGOSet(callback);
                break;
            case "Part Designer":
                _partDesignerService.OpenPartDesigner();
                break;

            case "LDraw":
            case "Export As LDraw":
                HandleExportAsLDraw(callback);
                break;
            case "LXF":
            case "LXFML":
            case "Export As LXF":
                HandleExportAsLxf(callback);
                break;
            case "Collada":
            case "Export As Collada":
                HandleExportAsCollada(callback);
                break;
            case "POV-Ray":
            case "Export As POV-Ray":
                HandleExportAsPovRay(callback);
                break;
            case "Parts List":
            case "Export As CSV":
                HandleExportAsCSV(callback);
                break;
            case "Wanted List XML":
            case "Export As Wanted List":
                HandleExportAsWantedListXML(callback);
                break;
            case "Mosaic File":
                HandleExportAsMosick(callback);
                break;
            case "Export to Sketchfab":
                HandleExportToSketchFab(callback);
                break;

            case "Upload to My Baseplate":
            case "Upload to My Studio":
            case "Upload to My Models":
                HandleUploadToMyBaseplate(callback);
                break;
            case "Add to Wanted List":
                // Forget starts the async wanted-list flow without the switch waiting for the
                // dialog; its exceptions are not observed here.
                HandleAddToWantedList().Forget();
                break;
            case "Go to My Baseplate":
                HandleGotoMyBaseplate(callback);
                break;
            case "Sign in":
            case "Log in":
            case "Log In":
                HandleLogIn(callback);
                break;
            case "Sign Out":
            case "Log Out":
            case "Log out":
                HandleLogOut(callback);
                break;

            case "Welcome to Studio":
                // Creates a new presenter and overwrites _homeScreenPresenter, so only the latest
                // one is referenced.
                OpenHomeScreen();
                break;
            case "About Studio":
                // The About presenter is created and not kept.
                _aboutDialogFactory.Create();
                break;
        }
    }

    #region File

    public void HandleNew(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleNew));
        _belleMexWrapper.newEmptyModel();
    }

    public void HandleOpen(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleOpen));
        // The lambda defers the callback until the file browser reports back and tolerates a null
        // callback.
        FileBrowserHelper.Current.OpenModel(() => callback?.Invoke());
    }

    /// <summary>
    /// An existing .io file is saved in place; a new file or one of another format goes through
    /// the save dialog. Bricks hidden in the editor are saved as they are.
    /// </summary>
    public void HandleSaveModel(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleSaveModel));
        var loadedFile = _loadedFileService.LoadedFile;
        // With no file loaded there is nothing to save, so neither the in-place save nor the
        // dialog runs.
        if (loadedFile == null)
        {
            return;
        }

        // An in-place save needs all three conditions: a path, an .io extension in any letter case
        // ("Model.IO" counts), and the file still on disk. A deleted file, or a file opened in
        // another format, goes to the dialog instead.
        if (loadedFile.FilePath != null && loadedFile.FilePath.EndsWith(".io", StringComparison.OrdinalIgnoreCase) && File.Exists(loadedFile.FilePath))
        {
            _fileSavingService.SaveModelToLocalFileSystem(loadedFile, null);
            return;
        }

        // SaveModelToPath reads LoadedFile again when the dialog returns a path, so it saves
        // whatever file is loaded at that moment.
        FileBrowserHelper.Current.SaveModel(SaveModelToPath);
    }

    public void HandleSaveAsModel(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleSaveAsModel));
        if (_loadedFileService.LoadedFile == null)
        {
            return;
        }

        // Save As always opens the dialog, even for an existing .io file.
        FileBrowserHelper.Current.SaveModel(SaveModelToPath);
    }

    private void SaveModelToPath(string path)
    {
        _fileSavingService.SaveModelToLocalFileSystem(_loadedFileService.LoadedFile, path);
    }

    public void HandleImportModel(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleImportModel));
        // ImportModelFile runs only after the browser returns a path.
        FileBrowserHelper.Current.ImportModel(ImportModelFile);
    }

    /// <summary>
    /// Reads the file and adds its main model to the open file as a submodel (with its own
    /// submodels, renamed when names clash), placed as one part in the current step and selected.
    /// </summary>
    private void ImportModelFile(string path)
    {
        // Importing needs a target file; without one the chosen path is dropped without a message.
        var loadedFile = _loadedFileService.LoadedFile;
        if (loadedFile == null)
        {
            return;
        }

        var imported = _fileImporterFactory.Create(path).Import();
        // A null result and a result with no submodels both produce the same failure message.
        if (imported == null || imported.SubModels.Count == 0)
        {
            OkayWindow.Instantiate("The file could not be imported.", "Import");
            return;
        }

        // Index 0 is taken as the imported file's main model, and only that model becomes the new
        // part.
        var importedMainModel = imported.SubModels[0];
        // The part is named by the imported model's FileName and refers to that same model object.
        var part = new LDrawPart(importedMainModel.FileName)
        {
            Model = importedMainModel
        };
        // The model is registered with the loaded file first, and only then is the brick placed
        // with addBrick.
        loadedFile.AddPartModelAsSubModel(part);
        _belleMexWrapper.addBrick(part);

        // Clearing first leaves only the imported part selected.
        _selectionManager.clearSelection();
        _selectionManager.addToSelection(part);
    }

    /// <summary>
    /// While renders run, exit waits for confirmation and kills them on Yes.
    /// </summary>
    public void HandleExit(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExit));
        // The warning appears only while POV export processes are counted, and never on the macOS
        // player, where exit proceeds directly.
        if (UnityEngine.Application.platform != RuntimePlatform.OSXPlayer && _belleMex.PovExportProcess.Count > 0)
        {
            YesNoWindow window = YesNoWindow.Instantiate("Render image is in progress. Are you sure you want to quit? All unfinished progress will be lost.", "Warning");
            // Answering No leaves both the renders and the application running; Yes kills every
            // export process and then exits.
            window.OnSubmit += isYes =>
            {
                if (isYes)
                {
                    _belleMex.KillAllPovExportProcess();
                    GameWorld.Current?.ExitStudio();
                }
            };
            return;
        }

        // When GameWorld.Current is null, exit does nothing.
        GameWorld.Current?.ExitStudio();
    }

    #endregion

    #region Edit

    public void HandleUndo(VoidDelegator callback = null)
    {
        // While a text field has focus the shortcut belongs to the field, so the model is not
        // touched. The same guard opens Redo, Copy, Cut, Paste, Delete and the camera orientation
        // handler.
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        _undoRedoService.Undo();
    }

    public void HandleRedo(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        _undoRedoService.Redo();
    }

    public void HandleCopy(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        _copyNPasteService.Copy();
    }

    public void HandleCut(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        _copyNPasteService.Cut();
    }

    public void HandlePaste(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        _copyNPasteService.Paste();
    }

    /// <summary>
    /// Deletes the selected parts (undoably) and the selected reference images.
    /// </summary>
    public void HandleDelete(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        LogAction(nameof(HandleDelete));
        // When parts were removed, removing the images merges into that undo step, so one undo
        // brings both back.
        var parts = new List<LDrawPart>(_selectionManager.SelectingList);
        var images = _selectionManager.SelectingListSelectables.OfType<ReferenceImage>().ToList();
        _selectionManager.clearSelection();

        // SubAction is used only when there were parts and removeBricks returned true. Example:
        // three bricks and one image selected give one undo step for both. One image alone, or a
        // false result, gives the image removal its own NewAction step.
        var undoType = parts.Count > 0 && _belleMexWrapper.removeBricks(parts) ? UndoType.SubAction : UndoType.NewAction;
        if (images.Count > 0)
        {
            _referenceImageService.RemoveReferenceImages(images, undoType);
        }
    }

    /// <summary>
    /// Selects every visible part of the scope being edited: an edited assembly, an edited
    /// submodel, otherwise the active model.
    /// </summary>
    public void HandleSelectAll()
    {
        // A null result means no file is loaded; an empty scope simply adds nothing.
        var parts = GetPartsOfEditingScope();
        if (parts == null)
        {
            return;
        }

        // Nothing is cleared first, so parts already selected stay selected.
        _selectionManager.addToSelection(parts.Where(part => !part.IsHided));
    }

    /// <summary>
    /// Inverts the selection within the scope being edited; hidden parts are never selected.
    /// </summary>
    public void InvertSelection()
    {
        LogAction(nameof(InvertSelection));
        var parts = GetPartsOfEditingScope();
        if (parts == null)
        {
            return;
        }

        // The set snapshot outlives the clearSelection that follows and makes each Contains test a
        // hash lookup.
        var selected = new HashSet<LDrawPart>(_selectionManager.SelectingList);
        _selectionManager.clearSelection();
        // Example: a scope of A, B and C with C hidden and A selected ends with only B selected.
        _selectionManager.addToSelection(parts.Where(part => !part.IsHided && !selected.Contains(part)).ToList());
    }

    public void HandlePreferences(VoidDelegator callback = null)
    {
        _preferencesWindowFactory.Create();
    }

    #endregion

    #region Model

    /// <summary>
    /// A mixed selection is hidden; only when every selected part is hidden are they shown.
    /// </summary>
    public void HandleHideOrShow(VoidDelegator callback = null)
    {
        if (_selectionManager.SelectingCount == 0)
        {
            return;
        }

        // Example: two shown parts and one hidden part selected hides the two shown ones; three
        // hidden parts selected shows all three.
        var hideList = _selectionManager.SelectingList.Where(part => !part.IsHided).ToList();
        if (hideList.Count == 0)
        {
            // At this point every selected part is hidden, so the whole selection is copied and
            // shown.
            _belleMexWrapper.showBricks(new List<LDrawPart>(_selectionManager.SelectingList));
        }
        else
        {
            _belleMexWrapper.hideBricks(hideList);
        }
    }

    public void HandleShowOnlySelectedBricks(VoidDelegator callback = null)
    {
        // The copy gives the wrapper a list that later selection changes cannot alter.
        _belleMexWrapper.showOnlySelectedBricks(new List<LDrawPart>(_selectionManager.SelectingList));
    }

    public void HandleShowAll(VoidDelegator callback = null)
    {
        var loadedFile = _loadedFileService.LoadedFile;
        // The checks pick the innermost scope: an edited assembly, then an edited submodel, then
        // an active model other than SubModels[0]. Only when the main model is active and nothing
        // is being edited is every brick shown.
        if (_assemblyManager.EditingPart != null)
        {
            _belleMexWrapper.showAllBricksInSubModel(_assemblyManager.EditingPart.Model);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            _belleMexWrapper.showAllBricksInSubModel(SubModelEditingManager.Instance.EditingPart.Model);
        }
        else if (loadedFile != null && loadedFile.ActiveModel != loadedFile.SubModels[0])
        {
            _belleMexWrapper.showAllBricksInSubModel(loadedFile.ActiveModel);
        }
        else
        {
            _belleMexWrapper.showAllBricks();
        }
    }

    public void HandleCreateIntoSubmodel(VoidDelegator callback = null)
    {
        // An empty selection creates nothing; otherwise the sorted selection list is handed over.
        if (_selectionManager.SelectingCount > 0)
        {
            _belleMexWrapper.createSubmodel(_selectionManager.SortedSelectingList);
        }
    }

    /// <summary>
    /// With one part selected: a flexible part is activated, an assembly or a submodel is entered
    /// for editing.
    /// </summary>
    public void HandleEditSubmodelOrAssemblyOrFlexiblePart(VoidDelegator callback = null)
    {
        // Exactly one part must be selected; zero or several do nothing.
        if (_selectionManager.SelectingCount != 1)
        {
            return;
        }

        // HeaderBrick is used when set; otherwise the handler falls back to the single selected
        // part.
        var part = _selectionManager.HeaderBrick ?? _selectionManager.SelectingList[0];
        // The checks run in this order, so a model flagged as both flexible and assembly is
        // treated as flexible. A plain brick matches none of them and nothing happens.
        if (part.Model.IsFlexibleBrick)
        {
            _belleMexWrapper.ActivateFlexibleBrick(part, true);
        }
        else if (part.Model.IsAssembly)
        {
            _belleMexWrapper.EditAssemblyBrick(part, true);
        }
        else if (part.Model.IsUserLevelSubModel)
        {
            SubModelEditingManager.Instance.EditingPart = part;
        }
    }

    /// <summary>
    /// Makes the model of the one selected submodel part the active model.
    /// </summary>
    public void HandleViewSubmodel(VoidDelegator callback = null)
    {
        // Only ActiveModel changes; the selected part is not entered for in-place editing as in
        // HandleEditSubmodelOrAssemblyOrFlexiblePart.
        if (_selectionManager.SelectingCount == 1 && _selectionManager.SelectingList[0].Model.IsUserLevelSubModel)
        {
            _loadedFileService.LoadedFile.ActiveModel = _selectionManager.SelectingList[0].Model;
        }
    }

    /// <summary>
    /// Releases the one selected submodel (or assembly), or every selected part when all are
    /// submodels. isRecursiveRelease also releases the submodels inside.
    /// </summary>
    public void HandleReleaseSubmodel(VoidDelegator callback = null, bool isRecursiveRelease = false)
    {
        if (_selectionManager.SelectingCount == 0)
        {
            return;
        }

        // A single selection is judged by HeaderBrick and accepts an assembly as well as a
        // submodel. With several parts, every one must pass BrickInfoWidget.containsOnlySubmodels.
        if (_selectionManager.SelectingCount == 1 && _selectionManager.HeaderBrick.Model.IsUserLevelSubModelOrAssembly())
        {
            _belleMexWrapper.partsOutSubmodel(_selectionManager.HeaderBrick, true, isRecursiveRelease, true);
        }
        else if (BrickInfoWidget.containsOnlySubmodels(_selectionManager.SelectingList))
        {
            _belleMexWrapper.partsOutSubmodels(_selectionManager.SortedSelectingList, true, isRecursiveRelease, true);
        }
    }

    public void HandleUnlinkSubmodel(VoidDelegator callback = null)
    {
        // Only a single user-level submodel is unlinked; assemblies and multiple selections are
        // ignored.
        if (_selectionManager.SelectingCount == 1 && _selectionManager.SelectingList[0].Model.IsUserLevelSubModel)
        {
            _belleMexWrapper.unlinkSubModel(_selectionManager.SelectingList[0], true);
        }
    }

    /// <summary>
    /// Leaves every editing level: the edited assembly, the active flexible part and the edited
    /// submodels.
    /// </summary>
    public void HandleReturnToMainModel(VoidDelegator callback = null)
    {
        // Each level is cleared independently, so any mix of open levels ends fully closed.
        if (_assemblyManager.EditingPart != null)
        {
            _assemblyManager.EditingPart = null;
        }

        // FlexibleBrickManager.Instance may be missing, so it is checked before
        // ActiveFlexibleBrick is read.
        if (FlexibleBrickManager.Instance != null && FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
        {
            FlexibleBrickManager.Instance.DeactivateFlexibleBrick();
        }

        SubModelEditingManager.Instance.EditingPart = null;
    }

    /// <summary>
    /// Leaves one editing level: an edited assembly first, otherwise the innermost edited
    /// submodel (the path to its parent is entered again from the top).
    /// </summary>
    public void HandleReturnToUpperModel(VoidDelegator callback = null)
    {
        // An open assembly counts as the innermost level: one call closes it and leaves submodel
        // editing as it was.
        if (_assemblyManager.EditingPart != null)
        {
            _assemblyManager.EditingPart = null;
            return;
        }

        // The history is treated as ordered from outermost to innermost, which the replay below
        // depends on.
        var history = SubModelEditingManager.Instance.EditingPartHistoryList;
        if (history == null || history.Count == 0)
        {
            return;
        }

        // Example: a history of A, B, C replays A then B, leaving B edited. A history of only A
        // replays nothing and ends at the main model.
        var path = history.Take(history.Count - 1).ToList();
        // Clearing first makes the replay start from the main model.
        SubModelEditingManager.Instance.EditingPart = null;
        foreach (var part in path)
        {
            SubModelEditingManager.Instance.EditingPart = part;
        }
    }

    public void HandleAddStep(VoidDelegator callback = null)
    {
        _belleMexWrapper.addEmptyStepAfterTheCurrentStep();
    }

    public void HandleRemoveStep(VoidDelegator callback = null)
    {
        // StepList.current may be null; the selected step items are copied into a new set before
        // removal.
        if (StepList.current != null && StepList.current.SelectedStepItemSet.Count > 0)
        {
            _belleMexWrapper.removeSteps(new HashSet<LDrawStep>(StepList.current.SelectedStepItemSet));
        }
    }

    /// <summary>
    /// Starts the stability test with the given index; a second request while it runs stops it.
    /// </summary>
    public void HandleStabilityTest(int index, VoidDelegator callback = null)
    {
        // Acts as a toggle: while a simulation is on, any index only stops it, and the requested
        // index is ignored.
        if (StabilitySimulator.Instance.IsSimulationOn)
        {
            StabilitySimulator.Instance.TerminateSimulation();
            return;
        }

        RunStabilityTest(index);
    }

    public void RunStabilityTest(int index)
    {
        LogAction(nameof(RunStabilityTest));
        // Forget starts the simulation without waiting; a later call detects that it is running
        // through IsSimulationOn.
        StabilitySimulator.Instance.SimulateStability(index).Forget();
    }

    #endregion

    #region View

    /// <summary>
    /// str must name a CameraOrientation member exactly.
    /// </summary>
    public void HandleSetCameraOrientation(string str, VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // member, so "top" would throw.
        var orientation = (CameraOrientation)Enum.Parse(typeof(CameraOrientation), str);
        // With no current viewport, only a one-viewport layout is updated; with several viewports
        // and none current, the call changes nothing.
        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.CurrentViewport.SetCameraOrientation(orientation);
        }
        else
        {
            ViewportsLayoutInfo layoutInfo = _preferences.ViewportsLayoutInfo;
            if (layoutInfo.NumOfViewport == 1)
            {
                // Index 0 is the only slot in a one-viewport layout.
                layoutInfo.CameraOrientations[0] = orientation;
                // Assigned back so the preferences setter sees the change.
                _preferences.ViewportsLayoutInfo = layoutInfo;
            }
        }
    }

    public void HandlePerspective(VoidDelegator callback = null)
    {
        // Perspective is the Free orientation.
        HandleSetCameraOrientation("Free", callback);
    }

    public void HandleZoomIn(VoidDelegator callback = null)
    {
        _viewportsManager.CurrentViewport?.zoomIn();
    }

    public void HandleZoomOut(VoidDelegator callback = null)
    {
        _viewportsManager.CurrentViewport?.zoomOut();
    }

    /// <summary>
    /// Fits the current viewport to the model, or only to the selection when onlySelected is set.
    /// </summary>
    public void HandleZoomToFit(VoidDelegator callback = null, bool onlySelected = false)
    {
        _viewportsManager.CurrentViewport?.zoomToFit(onlySelected);
    }

    public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 targetPos, VoidDelegator callback = null)
    {
        if (orbitControl == null)
        {
            return;
        }

        // The target and the flag are set together; a null control is ignored.
        orbitControl.TargetPos = targetPos;
        orbitControl.IsNeedToSetTransform = true;
    }

    public void HandleAddViewport(VoidDelegator callback = null)
    {
        if (_viewportsManager.CurrentViewport != null)
        {
            // The new viewport is placed relative to the current one's LocalIndex, or relative to
            // the last one when none is current. Example: with 3 viewports and none current, index
            // 2 is passed.
            _viewportsManager.AddNewViewport(_viewportsManager.CurrentViewport.LocalIndex);
        }
        else
        {
            _viewportsManager.AddNewViewport(_preferences.ViewportsLayoutInfo.NumOfViewport - 1);
        }
    }

    public void HandleDeleteViewport(VoidDelegator callback = null)
    {
        if (_viewportsManager.CurrentViewport != null)
        {
            // Only the current viewport can be removed; without one nothing happens.
            _viewportsManager.RemoveViewport(_viewportsManager.CurrentViewport.LocalIndex);
        }
    }

    public void HandleHideGround(VoidDelegator callback = null)
    {
        // Ground visibility is written only to the base-plate preference's IsHidden value; no
        // scene object is touched here.
        _basePlatePreferences.IsHidden.Value = true;
    }

    public void HandleShowGround(VoidDelegator callback = null)
    {
        _basePlatePreferences.IsHidden.Value = false;
    }

    /// <summary>
    /// Shows (true) or hides (false) the side panel.
    /// </summary>
    public void HandleShowHideSidePanelPanels(bool isShow)
    {
        // The flag is stored inverted (showing means not minimized), and the building palette
        // panel keeps its own state.
        _preferences.LayoutInfo.IsRightPanelMinimized = !isShow;
    }

    public void HandleHideAllPanels(VoidDelegator callback = null)
    {
        _preferences.LayoutInfo.IsBuildingPalettePanelMinimized = true;
        _preferences.LayoutInfo.IsRightPanelMinimized = true;
    }

    public void HandleShowAllPanels(VoidDelegator callback = null)
    {
        _preferences.LayoutInfo.IsBuildingPalettePanelMinimized = false;
        _preferences.LayoutInfo.IsRightPanelMinimized = false;
    }

    /// <summary>
    /// Shows (true) or hides (false) the recently-used-parts widget.
    /// </summary>
    public void HandleSetRecentWidget(bool isShow)
    {
        // Stored inverted as IsHidden, so isShow true writes false.
        _recentWidgetPreferences.IsHidden.Value = !isShow;
    }

    /// <summary>
    /// Expands or collapses every category of the palette the building palette shows.
    /// </summary>
    public void HandleExpandOrCollapseAllBuckets(bool isExpand)
    {
        // Nothing changes when no palette is shown.
        var palette = CurrentBuildingPalette;
        if (palette == null)
        {
            return;
        }

        // All three category lists are set, whatever mode the palette is in, so every mode shows
        // the same expansion state.
        foreach (var bucket in palette.CategoriesForBLMode.Concat(palette.CategoriesForXPMode).Concat(palette.CategoriesForColorMode))
        {
            bucket.IsExpanding = isExpand;
        }
        // A single notification is sent after the loop rather than one per bucket.
        palette.NotifyCategoryChanged();
    }

    public void HandleEnterFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = true;
    }

    public void HandleExitFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = false;
    }

    private void OpenHomeScreen()
    {
        // Each call creates a new presenter; the earlier reference is overwritten.
        _homeScreenPresenter = _homeScreenPresenterFactory.Create();
    }

    /// <summary>
    /// Closes the home screen this handler opened, by going to the file the next action opens:
    /// the presenter closes itself as soon as a file is opened or created.
    /// </summary>
    public void CloseHomeScreen()
    {
        _homeScreenPresenter = null;
    }

    #endregion

    #region Palettes

    /// <summary>
    /// Puts the selected parts (by part and color) at the front of the recently used palette.
    /// </summary>
    public static void HandleAddSelectedBricksToRecent()
    {
        // Static, so it works through the singletons rather than the injected selection manager.
        // Missing palette data or a missing selection manager means there is nothing to do.
        var recent = PaletteDataBase.Instance?.Recent;
        if (recent == null || SelectionManager.Instance == null)
        {
            return;
        }

        // ToList takes a snapshot, so selection changes during the loop do not affect it.
        foreach (var part in SelectionManager.Instance.SelectingList.ToList())
        {
            // Parts without a model and submodels are never added to the recent list.
            if (part.Model == null || part.Model.IsUserLevelSubModel)
            {
                continue;
            }

            // Each part goes to the front in selection order, so the last part in the list ends up
            // first.
            recent.AddItemToFirst(CreateBucketItem(part, part.ColorCode));
        }
    }

    /// <summary>
    /// Adds the selected parts to a palette. A palette without colored bricks stores them with
    /// color 16 (no fixed color) unless forceToStoreColoredBricks is set; parts already in the
    /// palette are not added twice.
    /// </summary>
    public static void HandleAddSelectedBricksToFolder(BrickPalette palette, bool forceToStoreColoredBricks = true)
    {
        if (palette == null || SelectionManager.Instance == null)
        {
            return;
        }

        // Example: for a palette without colored bricks and forceToStoreColoredBricks false, a red
        // brick is stored with code 16. With the default true, its own color code is kept.
        var keepColor = palette.IsHavingColoredBricks || forceToStoreColoredBricks;
        foreach (var part in SelectionManager.Instance.SelectingList.ToList())
        {
            if (part.Model == null || palette.Contains(part))
            {
                continue;
            }

            palette.AddItem(CreateBucketItem(part, keepColor ? part.ColorCode : 16), true, true);
        }
        // The palette folders are written to local storage once, after all items are added.
        PaletteDataBase.Instance.WriteFolderToLocal();
    }

    /// <summary>
    /// Adds the selected submodels to a submodel palette; other parts are skipped.
    /// </summary>
    public void HandleAddSelectedBricksToSubmodelFolder(BrickPalette palette)
    {
        if (palette == null)
        {
            return;
        }

        foreach (var part in _selectionManager.SelectingList.ToList())
        {
            if (part.Model == null || !part.Model.IsUserLevelSubModel || palette.Contains(part))
            {
                continue;
            }

            // Submodel items always use color 16 and are flagged IsASubmodelItem.
            var item = CreateBucketItem(part, 16);
            item.IsASubmodelItem = true;
            palette.AddItem(item, true, true);
        }
        PaletteDataBase.Instance.WriteFolderToLocal();
    }

    private static BucketItem CreateBucketItem(LDrawPart part, int colorCode)
    {
        // Only the model's identity and the given color are copied, and qty starts at 0; the
        // part's placement is not stored.
        return new BucketItem
        {
            qty = 0,
            ColorCode = colorCode,
            ModelFileName = part.Model.FileName,
            ModelName = part.Model.ModelName,
            Description = part.Model.Description,
        };
    }

    #endregion

    #region Tools and windows

    public void HandleRenderImage(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleRenderImage));
        var window = RenderImageWindow.Instantiate();
        // Immediate submits pass true as the last argument; the queue handlers make the same calls
        // with false.
        window.onSubmitPov = povConf => StartCoroutine(_belleMex.RenderModelByPov(povConf, true));
        window.onAddToQueuePov = OnHandleRenderQueueByPov;
        window.onSubmitEyesight = (path, conf, cameraInformation) => _belleMexWrapper.RenderModelByEyesight(path, conf, cameraInformation, true).Forget();
        window.onAddToQueueEyesight = OnHandleRenderQueueByEyesight;
    }

    public void HandleRenderImage_Eyesight(VoidDelegator callback = null)
    {
        HandleRenderImage(callback);
    }

    /// <summary>
    /// Asks before switching to instruction mode unless the user chose not to be asked again.
    /// </summary>
    public void HandleInstMaker(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleInstMaker));
        if (_loadedFileService.LoadedFile == null)
        {
            return;
        }

        // The preference skips the dialog; otherwise only the dialog is shown here.
        if (_preferences.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2)
        {
            HandleInstMaker2();
            return;
        }

        SwitchingToInstructionMakerDialog.Instantiate();
    }

    /// <summary>
    /// Switches to instruction mode: editing ends, the render queue pauses and scene 2 loads.
    /// </summary>
    public void HandleInstMaker2()
    {
        // Selection, submodel editing and the undo history are cleared before the scene loads, so
        // none of that build-mode state reaches the instruction scene.
        _selectionManager.clearSelection();
        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            SubModelEditingManager.Instance.EditingPart = null;
        }
        _undoRedoService.Clear();
        RenderManager.Instance.PauseQueueByInsMode();
        _sceneLoadingService.LoadInstructionMode();
    }

    public void HandleBuildTogether(VoidDelegator callback = null)
    {
        // In a session, the entry shows the session's address and leaves it.
        if (CollaborationManager.current != null && !CollaborationManager.current.isClosed)
        {
            // An open, unclosed CollaborationManager selects the disconnect dialog; otherwise the
            // dialog for starting or joining a session opens.
            BuildTogetherDisconnectDialog.Instantiate();
            return;
        }
        BuildTogetherDialog.Instantiate();
    }

    public void HandleModelInfo(VoidDelegator callback = null)
    {
        _modelInfoWindowFactory.Create();
    }

    public void HandleImportMosaic(VoidDelegator callback = null)
    {
        _mosaicWindowFactory.Create();
    }

    public void HandleImport3DModel(VoidDelegator callback = null)
    {
        _import3DModelDialogFactory.Create();
    }

    /// <summary>
    /// Official sets are imported from the home screen's sets tab.
    /// </summary>
    public void HandleImportLEGOSet(VoidDelegator callback = null)
    {
        // OpenHomeScreen sets _homeScreenPresenter, which the next line uses at once.
        OpenHomeScreen();
        _homeScreenPresenter.GoToLEGOSetsTab();
    }

    #endregion

    #region Export

    public void HandleExportAsLDraw(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsLDraw));
        // The loaded file is read when the browser returns a path, not when the menu item is
        // chosen.
        FileBrowserHelper.Current.ExportAsLDraw(path => _ldrawFileExporter.ExportModelAsLDraw(_loadedFileService.LoadedFile, path).Forget());
    }

    public void HandleExportAsLxf(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsLxf));
        // The popup offers the versions in LxfmlEnumConfiguration's order; its result is the chosen one's index.
        var versions = LxfmlEnumConfiguration.LxfmlVersionOrder;
        // Example: if Version90 is third in LxfmlVersionOrder, the popup opens on index 2;
        // choosing option 0 exports as versions[0].
        _exportLxfmlPopupFactory.Create(new IExportLxfmlPopupView.InitializationData
        {
            Options = versions.Select(version => version.ToDisplayName()).ToArray(),
            SelectedOption = Array.IndexOf(versions, Studio.DataModel.Export.LXFMLVersion.Version90),
        }).Submitted += option => FileBrowserHelper.Current.ExportAsLxf(path =>
            _belleMexWrapper.exportModelToLocalFileSystemAsLxf(path, new LXFMLExportSettings { Version = versions[option] }));
    }

    public void HandleExportAsCollada(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsCollada));
        // When the dialog is not confirmed (isExport false), the file browser never opens; the
        // config receives its path only after one is chosen.
        ColladaExportDialog.Instantiate().onSubmit = (isExport, config) =>
        {
            if (isExport)
            {
                FileBrowserHelper.Current.ExportAsCollada(path =>
                {
                    config.filePath = path;
                    _belleMex.ExportModelToLocalFileSystemAsCollada(config).Forget();
                });
            }
        };
    }

    public void HandleExportAsPovRay(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsPovRay));
        // This browser call returns a POV config rather than a path, and the export runs as a
        // coroutine on this component.
        FileBrowserHelper.Current.ExportAsPovRay(povConf => StartCoroutine(_belleMex.ExportPovModel(povConf)));
    }

    public void HandleExportAsCSV(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsCSV));
        FileBrowserHelper.Current.ExportAsCSV(path => _partsListWriter.WriteAsync(path).Forget());
    }

    /// <summary>
    /// Writes the parts of the active model as a marketplace wanted list (XML).
    /// </summary>
    public void HandleExportAsWantedListXML(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsWantedListXML));
        FileBrowserHelper.Current.ExportAsXML(path => WriteWantedListXmlAsync(path).Forget());
    }

    private async UniTask WriteWantedListXmlAsync(string path)
    {
        var model = _loadedFileService.LoadedFile.ActiveModel;
        // Flattened parts are counted and then converted; the model name is passed as it is, even
        // when empty, unlike HandleAddToWantedList.
        var wantedList = _wantedListConverter.ConvertToWantedList(CountParts(FlattenedParts(model)), model.ModelName);
        // The nested usings dispose the XML writer before the text writer, and both only after
        // WriteAsync completes.
        using (var textWriter = new StreamWriter(path))
        using (var writer = new WantedListXmlWriter(textWriter))
        {
            await writer.WriteAsync(wantedList);
        }
    }

    public void HandleExportAsMosick(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportAsMosick));
        // Mosaic export reuses the model saving service with the chosen path.
        FileBrowserHelper.Current.ExportAsMosaic(path => _fileSavingService.SaveModelToLocalFileSystem(_loadedFileService.LoadedFile, path));
    }

    /// <summary>
    /// Signs in to the model-sharing site first when needed, then opens the export dialog.
    /// </summary>
    public void HandleExportToSketchFab(VoidDelegator callback = null)
    {
        LogAction(nameof(HandleExportToSketchFab));
        if (_sketchfabManager.IsLoggedIn)
        {
            _sketchfabExporterDialogFactory.Create();
            return;
        }

        var loginDialog = _sketchfabLoginDialogFactory.Create();
        // The export dialog opens only when onSuccessLogIn fires.
        loginDialog.onSuccessLogIn += () => _sketchfabExporterDialogFactory.Create();
    }

    /// <summary>
    /// Exports the loaded model as Collada into the cache and uploads it.
    /// </summary>
    public void ExportModelToSketchfab(string modelName, string description, string tags, bool isDraft)
    {
        ExportModelToSketchfabAsync(modelName, description, tags, isDraft).Forget();
    }

    private async UniTask ExportModelToSketchfabAsync(string modelName, string description, string tags, bool isDraft)
    {
        if (_loadedFileService.LoadedFile == null)
        {
            return;
        }

        // A fresh config carries the cache path. The export is awaited, so the upload reads a
        // finished file.
        var config = ScriptableObject.CreateInstance<ColladaExportConfig>();
        config.filePath = _sketchfabManager.ExportFilePath;
        await _belleMex.ExportModelToLocalFileSystemAsCollada(config);

        var status = await _sketchfabManager.UploadModelAsync(config.filePath, modelName, description, tags, isDraft);
        // Any 2xx status counts as success. Example: 201 reports the upload, while 401 or 500
        // shows the failure message with that code.
        if ((int)status >= 200 && (int)status < 300)
        {
            OkayWindow.Instantiate("The model was uploaded.", "Upload");
        }
        else
        {
            OkayWindow.Instantiate("Upload failed. (status code: " + (int)status + ")", "Upload");
        }
    }

    #endregion

    #region Online

    public void HandleLogIn(VoidDelegator callback = null)
    {
        // The lambda lets the callback be null.
        _bffLoginDialogService.LoginInteractively(() => callback?.Invoke());
    }

    public void HandleLogOut(VoidDelegator callback = null)
    {
        // Logout runs in the background; nothing waits for it or observes its errors.
        _bffAccessTokenService.Logout().Forget();
    }

    public void HandleGotoMyBaseplate(VoidDelegator callback = null)
    {
        // Nothing opens when no link is configured for UserBaseplates.
        if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.UserBaseplates, out string link))
        {
            _linkHandler.OpenLink(link);
        }
    }

    /// <summary>
    /// Signs in first when needed, then opens the upload dialog for the loaded model; a successful
    /// upload shows its message, which offers the model's edit page.
    /// </summary>
    public void HandleUploadToMyBaseplate(VoidDelegator callback = null)
    {
        if (_loadedFileService.LoadedFile == null)
        {
            return;
        }

        // The dialog factory runs inside the action given to DoLoggedInAction, and the success
        // handler is attached right after the dialog is created.
        _bffLoginDialogService.DoLoggedInAction(() => _uploadToMyModelsDialogFactory.Create().OnSuccessUpload +=
            (modelName, editModelUrl) => UploadToMyModelsMessage.Instantiate().Initialize(modelName, editModelUrl));
    }

    /// <summary>
    /// Asks which parts to add (all, selected, or those not in the palette shown), converts them
    /// and uploads the wanted list.
    /// </summary>
    public async UniTask HandleAddToWantedList()
    {
        var loadedFile = _loadedFileService.LoadedFile;
        if (loadedFile == null)
        {
            return;
        }

        // The dialog's two events are bridged into one awaitable: OnProceed supplies the mode and
        // OnCancel supplies null. TrySetResult keeps only the first answer.
        var modeSource = new UniTaskCompletionSource<AddToWantedListMode?>();
        // The selected-parts option is enabled only with a selection, and the palette option only
        // while a palette is shown.
        var dialog = _addToWantedListDialogFactory.Create(new AddToWantedListDialog.InitializationData
        {
            SelectedPartsEnabled = _selectionManager.SelectingCount > 0,
            PartsNotInSelectedPaletteEnabled = CurrentBuildingPalette != null,
        });
        dialog.OnProceed += mode => modeSource.TrySetResult(mode);
        dialog.OnCancel += () => modeSource.TrySetResult(null);

        var chosen = await modeSource.Task;
        if (chosen == null)
        {
            return;
        }

        // The selection and palette are read after the dialog closes, so changes made while it was
        // open are counted.
        var parts = SelectPartsForWantedList(loadedFile.ActiveModel, chosen.Value);
        if (parts.Count == 0)
        {
            OkayWindow.Instantiate("There is no item to add.", "Notification");
            return;
        }

        // An empty model name becomes "Untitled Model".
        var name = string.IsNullOrEmpty(loadedFile.ActiveModel.ModelName) ? "Untitled Model" : loadedFile.ActiveModel.ModelName;
        var wantedList = _wantedListConverter.ConvertToWantedList(CountParts(parts), name);
        // The chosen mode is passed on together with the list.
        await _wantedListUploadDialogService.UploadInteractivelyAsync(wantedList, chosen.Value);
    }

    private List<LDrawPart> SelectPartsForWantedList(LDrawModel model, AddToWantedListMode mode)
    {
        switch (mode)
        {
            case AddToWantedListMode.SelectedParts:
                // Selected submodels are replaced by the parts in their
                // RecursiveSubLDrawPartsList; other parts stay as they are.
                return _selectionManager.SelectingList.SelectMany(ExpandPart).ToList();
            case AddToWantedListMode.PartsNotInASelectedPalette:
                var palette = CurrentBuildingPalette;
                // The palette is read once; if it is null, every flattened part qualifies.
                return FlattenedParts(model).Where(part => palette == null || !palette.Contains(part)).ToList();
            default:
                // Any other mode uses the whole flattened model.
                return FlattenedParts(model);
        }
    }

    /// <summary>
    /// A submodel part stands for the parts inside it.
    /// </summary>
    private static IEnumerable<LDrawPart> ExpandPart(LDrawPart part)
    {
        if (part.Model != null && part.Model.IsUserLevelSubModel)
        {
            return part.Model.RecursiveSubLDrawPartsList;
        }
        return new[] { part };
    }

    /// <summary>
    /// The model's parts as the parts list counts them: user-level submodels opened up, a part made of
    /// parts (a hinge assembly) kept whole.
    /// </summary>
    private List<LDrawPart> FlattenedParts(LDrawModel model)
    {
        var parts = new List<LDrawPart>();
        // The part-out service fills the list passed in.
        _partOutService.FlattenModel(model, parts);
        return parts;
    }

    /// <summary>
    /// Parts of one item and colour are one item: the first stands for them and holds their count.
    /// </summary>
    private Dictionary<LDrawPart, int> CountParts(IEnumerable<LDrawPart> parts)
    {
        var quantities = new Dictionary<LDrawPart, int>();
        // Example: three red bricks of one kind and one blue brick give two entries, with counts 3
        // and 1.
        _partOutService.ConvertToPartQtyDictionary(parts.ToList(), quantities);
        return quantities;
    }

    #endregion

    #region Render queue

    /// <summary>
    /// Each frame: renders whose renderer has ended are finished, the queue moves on to its next
    /// state, and POV-Ray exports that ended are finished.
    /// </summary>
    private void Update()
    {
        // Status is checked before the queue moves on; the three out values of CheckPovExport are
        // not used here.
        RenderManager.Instance.CheckStatus();
        RenderManager.Instance.CheckQueue();
        _belleMex.CheckPovExport(out _, out _, out _);
    }

    public void OnHandleRenderQueueByPov(PovConfig povConf)
    {
        // Queued POV renders run the same coroutine as an immediate render, with false as the last
        // argument.
        StartCoroutine(_belleMex.RenderModelByPov(povConf, false));
    }

    public void OnHandleRenderQueueByEyesight(string filePath, TELBEVEXRendererConfig conf, CameraInformation cameraInformation)
    {
        _belleMexWrapper.RenderModelByEyesight(filePath, conf, cameraInformation, false).Forget();
    }

    /// <summary>
    /// Loads the queued model copy and writes the renderer's input (Collada for the photoreal
    /// renderer, a .pov scene for POV-Ray); RenderManager then sees IsRenderInputFormatCreated.
    /// </summary>
    public void DoPrepareQueueItem(RenderQueueItem queueItem)
    {
        // A RenderInfo selects the Eyesight path, which removes its own entry through the
        // callback; without one, the POV path runs.
        var routine = queueItem.RenderInfo != null
            ? _belleMexWrapper.DoPrepareQueueItem_Eyesight(queueItem, item => _preparingQueueItems.Remove(item))
            : PreparePovQueueItem(queueItem);
        // The coroutine is stored under the item, replacing any earlier entry, so
        // StopPrepareQueueItem can find it.
        _preparingQueueItems[queueItem] = StartCoroutine(routine);
    }

    private IEnumerator PreparePovQueueItem(RenderQueueItem queueItem)
    {
        // A queued item may carry only a path; the file is then loaded once and kept on the item.
        if (queueItem.LDrawFile == null)
        {
            _fileLoaderFactory
                .Create(new IBrickModelFileLoader.InitializationData
                {
                    Path = queueItem.LDrawFilePath,
                    Callback = ldrawFile => queueItem.LDrawFile = ldrawFile
                })
                .DoWork();

            // The loader reports through its callback, so this polls once per frame for as long as
            // LDrawFile stays null.
            while (queueItem.LDrawFile == null)
            {
                yield return null;
            }
        }

        // Yielding the export coroutine makes this one wait until the .pov scene is written before
        // the flag is raised.
        yield return _belleMex.ExportPovModel(queueItem.PovExporter, queueItem.LDrawFile, false);
        queueItem.IsRenderInputFormatCreated = true;
        _preparingQueueItems.Remove(queueItem);
    }

    public void DoRenderQueueItem(RenderQueueItem queueItem)
    {
        if (queueItem.RenderInfo != null)
        {
            RenderManager.Instance.DoRender(queueItem.RenderInfo, false);
        }
        else
        {
            // The POV image export runs as a coroutine of this component, so Unity stops it if the
            // component's object is destroyed or deactivated.
            StartCoroutine(_belleMex.ExportImage(queueItem.PovExporter, queueItem.LDrawFile, false));
        }
    }

    public void StopPrepareQueueItem(RenderQueueItem queueItem)
    {
        // A missing entry or a null coroutine still resets the flag, so the item counts as
        // unprepared either way.
        if (_preparingQueueItems.TryGetValue(queueItem, out var routine))
        {
            if (routine != null)
            {
                StopCoroutine(routine);
            }
            _preparingQueueItems.Remove(queueItem);
        }
        queueItem.IsRenderInputFormatCreated = false;
    }

    public void StopRenderQueueItem(RenderQueueItem queueItem)
    {
        // A RenderInfo item is finalized through the render manager and a POV item has its process
        // killed; an item with neither is left alone.
        if (queueItem.RenderInfo != null)
        {
            RenderManager.Instance.FinalizeRender(queueItem.RenderInfo, false);
        }
        else if (queueItem.PovExporter != null)
        {
            _belleMex.KillPovExportProcess(queueItem.PovExporter);
        }
    }

    #endregion

    /// <summary>
    /// The palette the building palette panel shows; null without a panel.
    /// </summary>
    private static BrickPalette CurrentBuildingPalette =>
        BuildingPalettePanel.Current != null ? BuildingPalettePanel.Current.GetComponent<IBuildingPalettePanel>()?.BrickPaletteInstance : null;

    /// <summary>
    /// The parts of the scope being edited: an edited assembly, an edited submodel, otherwise the
    /// active model; null without a loaded file.
    /// </summary>
    private List<LDrawPart> GetPartsOfEditingScope()
    {
        // The order matches HandleShowAll: assembly first, then submodel, then the active model.
        if (_assemblyManager.EditingPart != null)
        {
            return new List<LDrawPart>(_assemblyManager.EditingPart.AllSubBricks);
        }

        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            return new List<LDrawPart>(SubModelEditingManager.Instance.EditingPart.AllSubBricks);
        }

        var loadedFile = _loadedFileService.LoadedFile;
        // Copies are returned, so selection calls on the result cannot change the model's own
        // lists.
        return loadedFile == null ? null : new List<LDrawPart>(loadedFile.ActiveModel.SubLDrawPartsList);
    }

    private void LogAction(string action)
    {
        // Analytics is optional; without the service, logging is skipped.
        _studioAnalyticsService?.LogAction(action);
    }

    /// <summary>
    /// True when the UI focus is on a text input, so keystrokes belong to the text field.
    /// </summary>
    private static bool IsLastSelectedObjectTextBox()
    {
        // UICamera.selectedObject is the focused UI object, and a UIInput component on it marks a
        // text field.
        return UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null;
    }

    void Start()
    {
        Current = this;
    }

    void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }

    /// <summary>
    /// Zenject calls this with the dependencies before Start; no handler runs before it.
    /// </summary>
    [Inject]
    public void Init(
        ILoadedFileService loadedFileService,
        BelleMexWrapper belleMexWrapper,
        BelleMex belleMex,
        SelectionManager selectionManager,
        AssemblyManager assemblyManager,
        ViewportsManager viewportsManager,
        Preferences preferences,
        IStudioAnalyticsService studioAnalyticsService,
        IFileSavingService fileSavingService,
        IUndoRedoService undoRedoService,
        ICopyNPasteService copyNPasteService,
        ILinkHandler linkHandler,
        IExternalLinksService externalLinksService,
        ISceneLoadingService sceneLoadingService,
        IBffLoginDialogService bffLoginDialogService,
        IBffAccessTokenService bffAccessTokenService,
        IPartDesignerService partDesignerService,
        IWantedListUploadDialogService wantedListUploadDialogService,
        IWantedListConverter wantedListConverter,
        IPartOutService partOutService,
        IPartsListWriter partsListWriter,
        ILDrawFileExporter ldrawFileExporter,
        IBasePlatePreferences basePlatePreferences,
        IRecentWidgetPreferences recentWidgetPreferences,
        PreferencesWindow_Factory preferencesWindowFactory,
        ModelInfoWindow_Factory modelInfoWindowFactory,
        MosaicWindow_Factory mosaicWindowFactory,
        Import3DModelDialog_Factory import3DModelDialogFactory,
        UploadToMyModelsDialog_Factory uploadToMyModelsDialogFactory,
        AddToWantedListDialog.Factory addToWantedListDialogFactory,
        SketchfabLoginDialog_Factory sketchfabLoginDialogFactory,
        SketchfabExporterDialog_Factory sketchfabExporterDialogFactory,
        SketchfabManager sketchfabManager,
        IHomeScreenPresenter.Factory homeScreenPresenterFactory,
        IAboutDialogPresenter.Factory aboutDialogFactory,
        IBrickModelFileLoader.Factory fileLoaderFactory,
        IBrickModelFileImporter.Factory fileImporterFactory,
        IExportLxfmlPopupView.Factory exportLxfmlPopupFactory,
        IReferenceImageService referenceImageService)
    {
        // Every argument is stored as given, with no null checks.
        _loadedFileService = loadedFileService;
        _belleMexWrapper = belleMexWrapper;
        _belleMex = belleMex;
        _selectionManager = selectionManager;
        _assemblyManager = assemblyManager;
        _viewportsManager = viewportsManager;
        _preferences = preferences;
        _studioAnalyticsService = studioAnalyticsService;
        _fileSavingService = fileSavingService;
        _undoRedoService = undoRedoService;
        _copyNPasteService = copyNPasteService;
        _linkHandler = linkHandler;
        _externalLinksService = externalLinksService;
        _sceneLoadingService = sceneLoadingService;
        _bffLoginDialogService = bffLoginDialogService;
        _bffAccessTokenService = bffAccessTokenService;
        _partDesignerService = partDesignerService;
        _wantedListUploadDialogService = wantedListUploadDialogService;
        _wantedListConverter = wantedListConverter;
        _partOutService = partOutService;
        _partsListWriter = partsListWriter;
        _ldrawFileExporter = ldrawFileExporter;
        _basePlatePreferences = basePlatePreferences;
        _recentWidgetPreferences = recentWidgetPreferences;
        _preferencesWindowFactory = preferencesWindowFactory;
        _modelInfoWindowFactory = modelInfoWindowFactory;
        _mosaicWindowFactory = mosaicWindowFactory;
        _import3DModelDialogFactory = import3DModelDialogFactory;
        _uploadToMyModelsDialogFactory = uploadToMyModelsDialogFactory;
        _addToWantedListDialogFactory = addToWantedListDialogFactory;
        _sketchfabLoginDialogFactory = sketchfabLoginDialogFactory;
        _sketchfabExporterDialogFactory = sketchfabExporterDialogFactory;
        _sketchfabManager = sketchfabManager;
        _homeScreenPresenterFactory = homeScreenPresenterFactory;
        _aboutDialogFactory = aboutDialogFactory;
        _fileLoaderFactory = fileLoaderFactory;
        _fileImporterFactory = fileImporterFactory;
        _exportLxfmlPopupFactory = exportLxfmlPopupFactory;
        _referenceImageService = referenceImageService;
    }
}
