/*
 * Routes menu command names to handler methods that act on the loaded model, the selection, the
 * viewports and the instruction page designer. handleMenuSelection normalises a label and
 * dispatches it through a switch, and the public Handle methods can also be called directly.
 * Dependencies arrive through the Zenject-injected Init method and are kept in private fields.
 * Much of the state the handlers read lives in scene singletons such as SelectionManager.Instance
 * and Ins_PageDesign_PageView.Current. The static Current is set in Start, so callers reaching the
 * handler through it must run after this component has started.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

using Studio.Presentation.Camera;
using Studio.Presentation.UI.Presenters;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.UI.Handler;
using Script.PriviNex.Analytics;
using Script.Supports;
using Script.LDrawFiles;
using Script.Services;

public class Ins_MenuHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Start to the most recently started instance; it is null until then, and a later
    /// instance overwrites it.
    /// </summary>
    public static Ins_MenuHandler Current;

    /// <summary>
    /// Callback type the Handle methods accept; the Open handlers wrap it in an Action before
    /// handing it to the file browser.
    /// </summary>
    public delegate void VoidDelegator();
    /// <summary>
    /// When true, handleMenuSelection drops requests unless the caller passes useIgnoreFlag as
    /// false, which lets a caller force a command through while menu events are suppressed.
    /// </summary>
    public bool IgnoreEvent { get; set; } = false; 

    private AssemblyManager _assemblyManager;
    private BelleMexWrapper _belleMexWrapper;
    private Ins_PageSetupDialog_Factory _insPageSetupDialogPrefabFactory;
    private ILoadedFileService _loadedFileService;
    private IStudioAnalyticsService _studioAnalyticsService;
    private ILinkHandler _linkHandler;
    private IExternalLinksService _externalLinksService;
    private IAppVersionService _appVersionService;
    private IAboutDialogPresenter.Factory _aboutDialogFactory;
    private Services.IFileSavingService _fileSavingService;
    private ViewportsManager _viewportsManager;
    private IPovRayExportService _povRayExportService;
    private UndoRedo.IUndoRedoService _undoRedoService;
    private ICopyNPasteService _copyNPasteService;

    /// <summary>
    /// Progress flags read by Update; each is cleared on the first frame it is seen, so raising one
    /// causes exactly one create or complete on the progress box.
    /// </summary>
    bool isNeedToHideProgressBar = false;
    bool isNeedToInitiateProgressBar = false;

    /// <summary>
    /// Dispatches a menu label to its handler. Labels are matched exactly and case-sensitively
    /// after a trailing ellipsis is trimmed, and a label with no matching case does nothing. The
    /// callback goes to the handlers that take one, and "New" invokes it directly once the empty
    /// model has been created.
    /// </summary>
    public void handleMenuSelection(string menuName, VoidDelegator callback = null, bool useIgnoreFlag = true)
    {
        // Checked before anything else, so an ignored event reaches neither analytics nor any
        // handler.
        if (useIgnoreFlag && IgnoreEvent)
        {
            return;
        }

        // Dialog-opening entries carry an ellipsis in their labels; removing the last three
        // characters makes "Save As..." match the "Save As" case.
        if (menuName.EndsWith("..."))
        {
            menuName = menuName.Substring(0, menuName.Length - 3);
        }

        switch (menuName)
        {
            case "Reset":
                HandleReset(callback);
                break;

            case "New":
                HandleNew();
                callback?.Invoke();
                break;

            case "Open":
            case "Open File":
                HandleOpen(callback);
                break;

            case "Open IO File":
                HandleOpenIO(callback);
                break;

            case "Open LDD File":
                HandleOpenLDD(callback);
                break;

            case "Open LDraw File":
                HandleOpenLDraw(callback);
                break;

            case "Save":
                HandleSaveModel();
                break;

            case "Save As":
                HandleSaveAsModel();
                break;

            case "Exit":
            case "Exit Studio":
            case "Exit Stud.io":
                HandleExit();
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

            case "Undo":
                HandleUndo(callback);
                break;

            case "Redo":
                HandleRedo(callback);
                break;

            case "Preferences":
                HandlePreferences(callback);
                break;

            // The trimmed label is passed on unchanged, so the depth controller receives one of
            // these four strings. Nothing happens when the page view or its
            // SelectingComponentDepthController is null.
            case "Bring Forward":
            case "Bring to Front":
            case "Send Backward":
            case "Send to Back":
                if (Ins_PageDesign_PageView.Current != null && Ins_PageDesign_PageView.Current.SelectingComponentDepthController != null)
                {
                    Ins_PageDesign_PageView.Current.SelectingComponentDepthController.HandleDepthControlCmd(menuName);
                }
                break;

            case "View Submodel":
                HandleViewSubmodel(callback);
                break;

            case "Create into Submodel":
                HandleCreateIntoSubmodel(callback);
                break;

            case "Edit Submodel":
                HandleEditSubmodel(callback);
                break;

            case "Release Submodel":
                // Holding Shift while choosing the command makes the release recursive; this entry
                // always preserves steps.
                HandleReleaseSubmodel(callback, preserveSteps: true, isRecursiveRelease: Ins_KeyboardShortCutManager.IsShift);
                break;

            case "Unlink Submodel":
                HandleUnlinkSubmodel(callback);
                break;

            case "Add Step":
                HandleAddStep(callback);
                break;

            case "Remove Step(s)":
                HandleRemoveStep(callback);
                break;

            case "Merge Steps":
                HandleMergeStep(callback);
                break;

            case "Flip Steps":
                HandleFlipSteps(callback);
                break;

            case "Hide":
            case "Show":
                HandleHideOrShow(callback);
                break;

            case "Show Only Selected Bricks":
                HandleShowOnlySelectedBricks(callback);
                break;

            case "Show All":
                HandleShowAll(callback);
                break;

            // Each of the four panel cases requires both the navigator and the properties
            // singletons. It then pushes both panels' resulting visibility to the page view, so
            // the page layout matches the panels.
            case "Show Navigator":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Navigator.Current.Show();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;

            case "Hide Navigator":
                if(Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Navigator.Current.Hide();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;

            case "Show Inspector":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Properties.current.Show();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;

            case "Hide Inspector":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Properties.current.Hide();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;

            case "Enter Full Screen":
                HandleEnterFullScreen(callback);
                break;

            case "Exit Full Screen":
                HandleExitFullScreen(callback);
                break;

            case "Exit Instruction Maker":
                HandleExitInstMaker();
                break;

            case "Page Setup":
                // Creates the page setup dialog through the injected factory.
                _insPageSetupDialogPrefabFactory.Create();
                break;

            case "About Studio":
                HandleAboutStudio(callback);
                break;
                
            // Link entries look up their address by key in the external links service; when
            // TryGetExternalLink returns false, no link opens.
            case "LDraw":
            case "LDrawCA":
                if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.LDrawDotComGeneral, out string ldrawGeneralLink))
                {
                    _linkHandler.OpenLink(ldrawGeneralLink);
                }
                break;

            case "POV-Ray":
                if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.POVDotOrg, out string povDotOrgLink))
                {
                    _linkHandler.OpenLink(povDotOrgLink);
                }
                break;

            case "Eyesight Renderer":
                if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.EyesightPortfolio, out string eyesightPortfolioLink))
                {
                    _linkHandler.OpenLink(eyesightPortfolioLink);
                }
                break;

            case "Terms of Service":
                if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.TermsOfUse, out string tosLink))
                {
                    _linkHandler.OpenLink(tosLink);
                }
                break;
        }
    }

    /// <summary>
    /// Flips the navigator panel between shown and hidden, then reports both panels' states to the
    /// page view. Does nothing unless both panel singletons exist.
    /// </summary>
    public void HandleToggleNavigatorPanel()
    {
        if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
        {
            if (Ins_PageDesign_Navigator.Current.IsHide)
            {
                Ins_PageDesign_Navigator.Current.Show();
            }
            else
            {
                Ins_PageDesign_Navigator.Current.Hide();
            }
            Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
        }
    }

    /// <summary>
    /// Same as HandleToggleNavigatorPanel, but flips the inspector panel instead.
    /// </summary>
    public void HandleToggleInspectorPanel()
    {
        if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
        {
            if (Ins_PageDesign_Properties.current.IsHide)
            {
                Ins_PageDesign_Properties.current.Show();
            }
            else
            {
                Ins_PageDesign_Properties.current.Hide();
            }
            Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
        }
    }

    /// <summary>
    /// Leaves instruction mode by tearing down its two scene worlds, clearing shared state and
    /// loading scene index 1. DestroyImmediate removes the game objects at once rather than at the
    /// end of the frame, so they are gone before the scene load is requested.
    /// </summary>
    public void HandleExitInstMaker()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        DestroyImmediate(Ins_GameWorldForStepEditor.Current.gameObject);
        DestroyImmediate(Ins_GameWorldForRenderStepPreview.Current.gameObject);
        // Drops cached render textures and undo entries, so neither carries over from instruction
        // mode into the next scene.
        RenderTextureGenerator.ClearCache();
        _belleMexWrapper.showAllBricks(false);
        _undoRedoService.Clear();
        
        // Recover loadedFile.activeModel from submodel to main model
        if(_loadedFileService.LoadedFile != null)
        {
            _loadedFileService.LoadedFile.ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
        }

        // Unity performs this load on the next frame, so the render queue check below still runs
        // in the current frame.
        SceneManager.LoadScene(1);
        // Only a pause set by instruction mode is lifted here. The flag is cleared first, so it is
        // already false when CheckAndResume_PauseQueueBy runs.
        if (RenderManager.Instance.IsQueuePausedByInsMode)
        {
            RenderManager.Instance.IsQueuePausedByInsMode = false;
            RenderManager.Instance.CheckAndResume_PauseQueueBy();
        }
    }

    /// <summary>
    /// Applies the camera orientation named by str, which must exactly match a CameraOrientation
    /// member; Enum.Parse throws for any other name. With a current viewport the change goes
    /// straight to that viewport. With no current viewport it is stored in the saved layout, but
    /// only for a single-viewport layout; multi-viewport layouts are left unchanged.
    /// </summary>
    public void HandleSetCameraOrientation(string str, VoidDelegator callback = null)
    {
        // Skipped while a text input has focus, so the command does not fire while the user is
        // editing a field.
        if(IsLastSelectedObjectTextBox())
        {
            return;
        }

        ViewportsLayoutInfo vl = Preferences.Instance.ViewportsLayoutInfo;

        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.CurrentViewport.SetCameraOrientation((CameraOrientation)Enum.Parse(typeof(CameraOrientation), str));
        }
        else if (vl.NumOfViewport == 1)
        {
            // Writes slot 0, then assigns the layout back to Preferences.Instance so the stored
            // preference receives the change through its setter.
            vl.CameraOrientations[0] = (CameraOrientation)Enum.Parse(typeof(CameraOrientation), str);
            Preferences.Instance.ViewportsLayoutInfo = vl;
        }
    }

    /// <summary>
    /// Replaces the selection with every part in the current editing scope that was not selected.
    /// The scope is the assembly being edited, else the submodel being edited, else the current
    /// step's SubParts. Example: with scope {A, B, C} and B selected, the method ends with A and C
    /// selected.
    /// </summary>
    public void InvertSelection()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        // The snapshot is taken before clearSelection, so the parts to exclude are still known
        // after the selection is emptied.
        List<LDrawPart> selectionPartList = new List<LDrawPart>();
        selectionPartList.AddRange(SelectionManager.Instance.SelectingList);

        SelectionManager.Instance.clearSelection();

        List<LDrawPart> totalPartList = null;
        if (_assemblyManager.EditingPart != null)
        {
            totalPartList = new List<LDrawPart>();
            totalPartList.AddRange(_assemblyManager.EditingPart.AllSubBricks);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            totalPartList = new List<LDrawPart>();
            totalPartList.AddRange(SubModelEditingManager.Instance.EditingPart.AllSubBricks);
        }
        else
        {
            totalPartList = Ins_StepEditor.Current.CurrentStep.SubParts;
        }

        // Each Contains call scans the saved selection, so cost grows with the scope size times
        // the selection size.
        totalPartList.RemoveAll(part => selectionPartList.Contains(part));
        SelectionManager.Instance.addToSelection(totalPartList);
    }

    /// <summary>
    /// Toggles visibility of the selection as a group. If any selected part is visible, only the
    /// visible parts are hidden, and the selection is shown only when every selected part is
    /// already hidden. Example: with three parts selected and one hidden, the other two are hidden
    /// and the hidden one stays as is. An empty selection does nothing.
    /// </summary>
    public void HandleHideOrShow(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }

        List<LDrawPart> hideList = new List<LDrawPart>();
        List<LDrawPart> showList = new List<LDrawPart>();
        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            if (!part.IsHided)
            {
                hideList.Add(part);
            }
            else
            {
                showList.Add(part);
            }
        }

        if (hideList.Count == 0)
        {
            _belleMexWrapper.showBricks(showList);
        }
        else
        {
            _belleMexWrapper.hideBricks(hideList);
        }
    }

    /// <summary>
    /// Discards the loaded file's instruction data after a yes/no confirmation; when the file has
    /// no such data, no dialog appears. A yes answer sets the data to null, flags the page card
    /// list to rebuild every card and clears undo history. A no answer changes nothing.
    /// </summary>
    public void HandleReset(VoidDelegator callback = null)
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        
        if (_loadedFileService.LoadedFile.TryGetInsData(out _))
        {
            // Ask user request
            YesNoWindow window = YesNoWindow.Instantiate("All customizations will be lost. Are you sure to reset?", "Reset");
            // The handler runs later, when the user answers, not during this call.
            window.OnSubmit += (isYes) =>
            {
                if (isYes)
                {
                    _loadedFileService.LoadedFile.SetInsData(null);

                    if (Ins_PageDesign_PageCardList.Current != null)
                    {
                        Ins_PageDesign_PageCardList.Current.SetIsNeedRebuildAll(true);
                    }

                    // Cleared so no undo entry from before the reset remains.
                    _undoRedoService.Clear();
                }
            };
        }
    }

    public void HandleNew()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        _belleMexWrapper.newEmptyModel();
    }

    /// <summary>
    /// Opens a model through FileBrowserHelper.OpenModelLDraw. The VoidDelegator is wrapped in an
    /// Action because that is the type the browser takes. The browser decides when the wrapper
    /// runs, and a null callback makes the wrapper a no-op.
    /// </summary>
    public void HandleOpenLDraw(VoidDelegator callback = null)
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        Action loadCallBack = () =>
        {
            if (callback != null)
            {
                callback();
            }
        };

        FileBrowserHelper.Current.OpenModelLDraw(loadCallBack);
    }

    /// <summary>
    /// Same wrapping as HandleOpenLDraw, routed to OpenModelLDD.
    /// </summary>
    public void HandleOpenLDD(VoidDelegator callback = null)
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        Action loadCallBack = () =>
        {
            if (callback != null)
            {
                callback();
            }
        };

        FileBrowserHelper.Current.OpenModelLDD(loadCallBack);
    }

    /// <summary>
    /// Same wrapping as HandleOpenLDraw, routed to OpenModelIO.
    /// </summary>
    public void HandleOpenIO(VoidDelegator callback = null)
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        Action loadCallBack = () =>
        {
            if (callback != null)
            {
                callback();
            }
        };

        FileBrowserHelper.Current.OpenModelIO(loadCallBack);
    }

    /// <summary>
    /// Same wrapping as HandleOpenLDraw, routed to the general OpenModel browser that serves both
    /// the "Open" and "Open File" labels.
    /// </summary>
    public void HandleOpen(VoidDelegator callback = null)
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        Action loadCallBack = () =>
        {
            if (callback != null)
            {
                callback();
            }
        };

        FileBrowserHelper.Current.OpenModel(loadCallBack);
    }

    /// <summary>
    /// Saves in place when the loaded file already exists on disk as an .io file, and otherwise
    /// asks for a destination. All bricks are made visible first, in both paths. Example: an
    /// existing "model.IO" is saved directly because the extension check ignores case, while a new
    /// file or a ".ldr" file goes to the save browser.
    /// </summary>
    public void HandleSaveModel()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        _belleMexWrapper.showAllBricks();
        LDrawFile loadFile = _loadedFileService.LoadedFile;
        if (loadFile.FilePath != null && loadFile.FilePath.EndsWith(".io", StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(loadFile.FilePath))
        {
            // The in-place save passes a null path; the dialog path below supplies a chosen one
            // instead.
            _fileSavingService.SaveModelToLocalFileSystem(loadFile, null);
            return;
        }

        // The method group resolves to the private string overload, which receives the path the
        // user picks.
        FileBrowserHelper.Current.SaveModel(HandleSaveModel);
    }

    /// <summary>
    /// Save-dialog continuation that writes the loaded file to the chosen path.
    /// </summary>
    private void HandleSaveModel(string path)
    {
        _fileSavingService.SaveModelToLocalFileSystem(_loadedFileService.LoadedFile, path);
    }

    /// <summary>
    /// Always shows the save browser, even for a file already on disk, after making all bricks
    /// visible.
    /// </summary>
    public void HandleSaveAsModel()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        _belleMexWrapper.showAllBricks();
        FileBrowserHelper.Current.SaveModel(HandleSaveModel);
    }


    /// <summary>
    /// Exits through the render-preview world's ExitStudio when that world exists. On platforms
    /// other than the macOS editor and player, running processes in IPovRayExportService first
    /// raise a warning. In that case the method returns, and only a yes answer kills the processes
    /// and exits. On macOS the check is skipped.
    /// </summary>
    public void HandleExit(VoidDelegator callback = null)
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        if (UnityEngine.Application.platform != RuntimePlatform.OSXEditor && UnityEngine.Application.platform != RuntimePlatform.OSXPlayer)
        {
            if (_povRayExportService.PovExportProcess.Count > 0)
            {
                YesNoWindow window = YesNoWindow.Instantiate("Render image is in progress. Are you sure you want to quit? All unfinished progress will be lost.", "Warning");
                window.OnSubmit += (ret) =>
                {
                    Debug.Log(ret);
                    if (ret)
                    {
                        _povRayExportService.KillAllPovExportProcess();


                        if (Ins_GameWorldForRenderStepPreview.Current != null)
                        {
                            Ins_GameWorldForRenderStepPreview.Current.ExitStudio();
                        }
                    }
                };
                // Returns without exiting; the decision now rests with the dialog handler above.
                return;
            }
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.ExitStudio();
        }
    }

    /// <summary>
    /// Copy, cut and paste are skipped while a text input has focus, so they do not act on the
    /// model while the user is editing text.
    /// </summary>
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
    /// Deletes the component selected in the page design view, or a single arrow point. The
    /// selected component type decides which data is collected. Text, image, arrow and size guide
    /// items use the DataV2 content type and are removed from the page's parent instruction data.
    /// Color guide and BOM items use Ins_IContentItemData and are removed from the selected slot.
    /// </summary>
    public void HandleDelete(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_IContentItemData contentItemData_forInsData = null;
            Script.InstructionMaker.DataV2.IContentItemData contentItemData_forLxfmlData = null;
            // Either may be null; the checks below take the path whose container and item were
            // both found.
            Ins_SlotItemData slotItemData = Ins_PageDesign_PageView.Current.SelectingSlotMeta?.SlotData;
            Ins_PageItemData pageItemData = Ins_PageDesign_PageView.Current.PageItem.ItemMeta?.PageItemData;
            if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text)
            {
                contentItemData_forLxfmlData = Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image)
            {
                contentItemData_forLxfmlData = Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow)
            {
                Ins_PageDesign_ArrowItemMeta arrowItemMeta = Ins_PageDesign_PageView.Current.SelectingArrowItemMeta;
                // An index of 0 or more means a point is selected; in that case the arrow itself
                // is never deleted by this call.
                if (arrowItemMeta.SelectedPointIndex >= 0)
                {
                    // Only interior points can be removed, so both endpoints are kept. Example:
                    // with four points, index 1 or 2 is removed and three points remain, while
                    // index 0 or 3 returns with no change.
                    if (arrowItemMeta.SelectedPointIndex > 0 && arrowItemMeta.SelectedPointIndex < arrowItemMeta.ItemData.PointList.Count - 1)
                    {
                        // Edits a copy that is handed to Ins_PageDesign_ChangeArrowItem instead of
                        // changing PointList in place. The selected index is reset first, so it no
                        // longer points at the removed point.
                        List<Vector2> pointList = new List<Vector2>(arrowItemMeta.ItemData.PointList);
                        pointList.RemoveAt(arrowItemMeta.SelectedPointIndex);

                        arrowItemMeta.SelectedPointIndex = -1;
                        _belleMexWrapper.Ins_PageDesign_ChangeArrowItem(arrowItemMeta.ItemData, pointList, true);
                    }
                    return;
                }
                else
                {
                    contentItemData_forLxfmlData = Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData;
                }
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide)
            {
                contentItemData_forLxfmlData = Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
            {
                contentItemData_forInsData = Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM)
            {
                contentItemData_forInsData = Ins_PageDesign_PageView.Current.SelectingBOMItemMeta.ItemData;
            }

            // Slot-held items need both the slot and the item. Page-level items need the page
            // data, whose ParentInsData is the container passed to the delete call.
            if(slotItemData != null && contentItemData_forInsData != null)
            {
                _belleMexWrapper.Ins_PageDesign_DeleteContentItem(slotItemData, contentItemData_forInsData, true, true);
            }
            else if(pageItemData != null && contentItemData_forLxfmlData != null)
            {
                _belleMexWrapper.Ins_PageDesign_DeleteContentItem(pageItemData.ParentInsData, contentItemData_forLxfmlData, true, true);
            }
            else if(Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow)
            {
                Ins_CalloutArrowItemData itemData = Ins_PageDesign_PageView.Current.SelectingCalloutArrowItemMeta.ItemData;
                _belleMexWrapper.Ins_PageDesign_DeleteCalloutArrow(itemData.ParentCalloutItemData, itemData, true);
            }
        }
    }

    /// <summary>
    /// After undoing, the step editor is notified that its current step changed; in other modes no
    /// notification is sent.
    /// </summary>
    public void HandleUndo(VoidDelegator callback = null)
    {
        _undoRedoService.Undo();

        if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }

    /// <summary>
    /// Mirrors HandleUndo for redo.
    /// </summary>
    public void HandleRedo(VoidDelegator callback = null)
    {
        _undoRedoService.Redo();

        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }

    public void HandlePreferences(VoidDelegator callback = null)
    {
        Ins_PreferencesWindow.Instantiate();
    }

    public void HandleViewSubmodel(VoidDelegator callback = null)
    {
        // Viewing needs exactly one selected part; it makes that part's model the active model.
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            _loadedFileService.LoadedFile.ActiveModel = SelectionManager.Instance.SelectingList[0].Model;
        }
    }

    public void HandleCreateIntoSubmodel(VoidDelegator callback = null)
    {
        // Requires two or more selected parts, which are passed in SortedSelectingList order.
        if (SelectionManager.Instance.SelectingCount > 1)
        {
            _belleMexWrapper.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }

    public void HandleEditSubmodel(VoidDelegator callback = null)
    {
        // Editing needs exactly one selected part, which becomes the submodel editing part.
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            SubModelEditingManager.Instance.EditingPart = SelectionManager.Instance.SelectingList[0];
        }
    }

    /// <summary>
    /// With one selected part whose model is a user-level submodel or assembly, releases that
    /// part's header brick. Otherwise, if BrickInfoWidget.containsOnlySubmodels accepts the
    /// selection, releases all selected parts in sorted order.
    /// </summary>
    public void HandleReleaseSubmodel(VoidDelegator callback = null, bool preserveSteps = true, bool isRecursiveRelease = false)
    {
        // For a single selection this reads HeaderBrick, not SelectingList[0].
        if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly())
        {
            _belleMexWrapper.partsOutSubmodel(SelectionManager.Instance.HeaderBrick, preserveSteps, isRecursiveRelease, true);
        }
        else if (BrickInfoWidget.containsOnlySubmodels(SelectionManager.Instance.SelectingList))
        {
            _belleMexWrapper.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, preserveSteps, isRecursiveRelease, true);
        }
    }

    public void HandleUnlinkSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            _belleMexWrapper.unlinkSubModel(SelectionManager.Instance.SelectingList[0], true);
        }
    }

    public void HandleAddStep(VoidDelegator callback = null)
    {
        _belleMexWrapper.addEmptyStep();
    }

    public void HandleRemoveStep(VoidDelegator callback = null)
    {
        _belleMexWrapper.removeSteps(StepList.current.SelectedStepItemSet);
    }
    /// <summary>
    /// Orders the selected steps by their index in their parent model's Steps, so the wrapper
    /// receives them in model order whatever order the set yields. Example: steps at indices 5, 2
    /// and 3 are passed as 2, 3, 5.
    /// </summary>
    public void HandleMergeStep(VoidDelegator callback = null)
    {
        List<LDrawStep> ldrawStepList = new List<LDrawStep>();
        ldrawStepList.AddRange(StepList.current.SelectedStepItemSet);
        ldrawStepList.Sort((x, y) => x.ParentModel.Steps.IndexOf(x) - y.ParentModel.Steps.IndexOf(y));
        _belleMexWrapper.mergeSteps(ldrawStepList);
    }

    /// <summary>
    /// Uses the same ordering as HandleMergeStep before flipping.
    /// </summary>
    public void HandleFlipSteps(VoidDelegator callback = null)
    {
        List<LDrawStep> ldrawStepList = new List<LDrawStep>();
        ldrawStepList.AddRange(StepList.current.SelectedStepItemSet);
        ldrawStepList.Sort((x, y) => x.ParentModel.Steps.IndexOf(x) - y.ParentModel.Steps.IndexOf(y));
        _belleMexWrapper.flipSteps(ldrawStepList);
    }

    public void HandleShowOnlySelectedBricks(VoidDelegator callback = null)
    {
        _belleMexWrapper.showOnlySelectedBricks(SelectionManager.Instance.SelectingList);
    }

    /// <summary>
    /// Reveals hidden bricks in the narrowest scope in use: the assembly being edited, then the
    /// submodel being edited, then the active model. showAllBricks is called only when the active
    /// model is the main model, SubModels[0].
    /// </summary>
    public void HandleShowAll(VoidDelegator callback = null)
    {
        if (_assemblyManager.EditingPart != null)
        {
            _belleMexWrapper.showAllBricksInSubModel(_assemblyManager.EditingPart.Model);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            _belleMexWrapper.showAllBricksInSubModel(SubModelEditingManager.Instance.EditingPart.Model);
        }
        else if(_loadedFileService.LoadedFile.ActiveModel == _loadedFileService.LoadedFile.SubModels[0])
        {
            _belleMexWrapper.showAllBricks();
        }
        else
        {
            _belleMexWrapper.showAllBricksInSubModel(_loadedFileService.LoadedFile.ActiveModel);
        }
    }


    /// <summary>
    /// The zoom commands act on the current viewport only and do nothing when there is none.
    /// </summary>
    public void HandleZoomIn(VoidDelegator callback = null)
    {
        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.CurrentViewport.zoomIn();
        }
    }
    public void HandleZoomOut(VoidDelegator callback = null)
    {
        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.CurrentViewport.zoomOut();
        }
    }
    public void HandleZoomToFit(VoidDelegator callback = null)
    {
        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.CurrentViewport.zoomToFit(false);
        }
    }

    /// <summary>
    /// Moves the orbit pivot to targetPos; IsNeedToSetTransform marks the OrbitControl so its
    /// transform is rebuilt from the new target.
    /// </summary>
    public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 targetPos, VoidDelegator callback = null)
    {
        orbitControl.TargetPos = targetPos;
        orbitControl.IsNeedToSetTransform = true;
    }

    /// <summary>
    /// Switches to the "Free" orientation; HandleSetCameraOrientation repeats the text-box check
    /// itself.
    /// </summary>
    public void HandlePerspective(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox())
        {
            return;
        }

        HandleSetCameraOrientation("Free");

    }

    /// <summary>
    /// Passes the current viewport's LocalIndex, or the last index when no viewport is current.
    /// Example: a layout of three viewports with none current passes index 2.
    /// </summary>
    public void HandleAddViewport(VoidDelegator callback = null)
    {
        ViewportsLayoutInfo vl = Preferences.Instance.ViewportsLayoutInfo;

        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.AddNewViewport(_viewportsManager.CurrentViewport.LocalIndex);
        }
        else
        {
            _viewportsManager.AddNewViewport(vl.NumOfViewport - 1);
        }
    }

    /// <summary>
    /// Removes only the current viewport; with none current, nothing happens.
    /// </summary>
    public void HandleDeleteViewport(VoidDelegator callback = null)
    {
        if (_viewportsManager.CurrentViewport != null)
        {
            _viewportsManager.RemoveViewport(_viewportsManager.CurrentViewport.LocalIndex);
        }
    }

    /// <summary>
    /// Minimizes the building palette and right panels through their layout preferences;
    /// HandleShowAllPanels clears the same two flags.
    /// </summary>
    public void HandleHideAllPanels(VoidDelegator callback = null)
    {
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = true;
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = true;
    }

    public void HandleShowAllPanels(VoidDelegator callback = null)
    {
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = false;
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = false;
    }

    /// <summary>
    /// Unity applies a full-screen switch when the current frame finishes, not at this assignment.
    /// </summary>
    public void HandleEnterFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = true;
    }

    public void HandleExitFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = false;
    }

    /// <summary>
    /// Opens the UserBaseplates link when the links service has one; otherwise does nothing.
    /// </summary>
    public void HandleGotoMyBaseplate(VoidDelegator callback = null)
    {
        if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.UserBaseplates, out string baseplatesLink))
        {
            _linkHandler.OpenLink(baseplatesLink);
        }
    }

    public void HandleAboutStudio(VoidDelegator callback = null)
    {
        _aboutDialogFactory.Create();
    }

    /// <summary>
    /// Runs each frame and acts on the two progress flags. Initiation creates a progress box
    /// reading "Exporting..." at 0 of 1, but only if no box exists. Hiding completes the existing
    /// box. Initiation is checked first, so if both flags are set in one frame, the new box is
    /// completed in that same frame.
    /// </summary>
    void Update()
    {
        if (isNeedToInitiateProgressBar)
        {
            isNeedToInitiateProgressBar = false;
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance();
                ProgressBox.current.Text = "Exporting...";
                ProgressBox.current.setProgressInfo(0, 1);
            }
        }

        if (isNeedToHideProgressBar)
        {
            isNeedToHideProgressBar = false;
            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete();
            }
        }
    }


    /// <summary>
    /// True when the UI camera's selected object carries a UIInput, meaning a text field has focus.
    /// The copy, paste, delete and camera handlers use it to skip their action.
    /// </summary>
    private bool IsLastSelectedObjectTextBox()
    {

        if (UICamera.selectedObject != null &&
            UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Current is valid only once this object has started; code that runs earlier sees null or a
    /// previous instance.
    /// </summary>
    void Start()
    {
        Current = this;
    }

    /// <summary>
    /// Zenject calls this method with the bound services. Every handler relies on these fields, so
    /// a handler called before injection would find them null.
    /// </summary>
    [Inject]
    public void Init(
        ILoadedFileService loadedFileService,
        BelleMexWrapper belleMexWrapper,
        IStudioAnalyticsService studioAnalyticsService,
        Ins_PageSetupDialog_Factory insPageSetupDialogFactory,
        AssemblyManager assemblyManager,
        ILinkHandler linkhandler,
        IExternalLinksService externalLinksService,
        IAppVersionService appVersionService,
        IAboutDialogPresenter.Factory aboutDialogFactory,
        Services.IFileSavingService fileSavingService,
        ViewportsManager viewportsManager,
        IPovRayExportService povRayExportService,
        UndoRedo.IUndoRedoService undoRedoService,
        ICopyNPasteService copyNPasteService)
    {
        _loadedFileService = loadedFileService;
        _belleMexWrapper = belleMexWrapper;
        _studioAnalyticsService = studioAnalyticsService;
        _insPageSetupDialogPrefabFactory = insPageSetupDialogFactory;
        _assemblyManager = assemblyManager;
        _linkHandler = linkhandler;
        _externalLinksService = externalLinksService;
        _appVersionService = appVersionService;
        _aboutDialogFactory = aboutDialogFactory;
        _fileSavingService = fileSavingService;
        _viewportsManager = viewportsManager;
        _povRayExportService = povRayExportService;
        _undoRedoService = undoRedoService;
        _copyNPasteService = copyNPasteService;
    }
}
