/*
 * Runs the render-image dialog: the user picks a renderer tab, image size, orientation and format,
 * then renders the preview camera's view now or adds it to the render queue. Instantiate builds
 * the window and starts model loading. Start hooks queue events and hides the scene's editing
 * widgets, and OnDestroy reverses both. OnClickRender chooses a target path and reserves it in
 * RenderManager's TargetFileNames, then _OnClickRender builds a POV or Eyesight config and passes
 * it to delegates set by the opener. Queued submissions play a fly-to-queue-tab animation stepped
 * in Update, which re-enables the buttons. Settings are read from and written to the RenderPref
 * and RenderPrefAnim singletons.
 */
using PriviNex;
using Beltarel.Core;
using Script.Services;
using Services.LDraw.Reader;
using Studio.Application;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using NUnit.Framework;
using Studio.Application.Services;
using Studio.Application.Configuration.Path;
using Newtonsoft.Json;
using Ionic.Zip;

public class RenderImageWindow : MonoBehaviour
{
    /// <summary>
    /// Base name of the folder that receives animation frames; when that name is taken,
    /// OnClickRender tries anim_2, anim_3 and so on.
    /// </summary>
    public const string RENDER_ANIM_FOLDER_PREFIX = "anim";

    /// <summary>
    /// Set by Instantiate and cleared in OnDestroy, so it refers to the open window, or is null
    /// once a window closes.
    /// </summary>
    public static RenderImageWindow Current { get; set; }

    /// <summary>
    /// Loads the window prefab and parents it under PanelForOverlay when that object exists,
    /// otherwise leaving it at the scene root. It resets local scale and position so the window
    /// sits at the parent's origin, and starts loading the models for rendering, which OnDestroy
    /// stops. The returned instance also becomes Current.
    /// </summary>
    public static RenderImageWindow Instantiate()
    {
        var prefabFile = Resources.Load("UI Elements/RenderImageWindow");
        var go = UnityEngine.Object.Instantiate(prefabFile) as GameObject;
        var lo = go.GetComponent<RenderImageWindow>();

        var panel = GameObject.Find("PanelForOverlay");
        if (panel != null)
            go.transform.SetParent(panel.transform);

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        PovHelper.LoadModelsForRendering(LoadedFileService.Instance.LoadedFile, Studio.Application.Services.FileSystemService.Instance, ILDrawModelReader.Instance);
        
        Current = lo;

        return lo;
    }

    /// <summary>
    /// Undoes what Start set up: unsubscribes the three RenderManager queue events, drops the
    /// PopUpDialog event filter, hides the overlay shadow and hands the editing state saved in
    /// Start back to the managers.
    /// </summary>
    private void OnDestroy()
    {
        PovHelper.QuitLoadingModelsForRendering();
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        RenderManager.Instance.onChangeQueuePaused -= UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeQueueProgress -= UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeShouldShowQueueDone -= UpdateQueueStatusIcon;

        PanelForOverlay.HideShadow();

        // restore submodel editing state
        if (submodelEditingHList != null && submodelEditingHList.Count > 0)
        {
            // Assigns the saved history entries in their original order, so the last entry is the
            // one left as the editing part.
            foreach (var submodel in submodelEditingHList)
            {
                SubModelEditingManager.Instance.EditingPart = submodel;
            }
        }

        // restore editing part state
        if (assemblyEditingPart != null)
        {
            AssemblyManager.Instance.EditingPart = assemblyEditingPart;
        }

        // if the submitted render is confirmed, then restore the queue done status
        if (m_IsConfirmed)
        {
            RenderManager.Instance.ShouldShowQueueDone = false;
            m_IsConfirmed = false;
        }
        Current = null;
    }

    /// <summary>
    /// Held between Start, which clears it from AssemblyManager, and OnDestroy, which restores it;
    /// null if nothing was being edited.
    /// </summary>
    private LDrawPart assemblyEditingPart;
    /// <summary>
    /// Set by UpdateQueueStatusIcon when completed or error status is shown while outer tab 1 is
    /// active. It is cleared, along with RenderManager.ShouldShowQueueDone, on switching to tab 0
    /// or on destroy.
    /// </summary>
    private bool m_IsConfirmed;
    /// <summary>
    /// A copy of the submodel editing history taken in Start, made before the manager's EditingPart
    /// is cleared.
    /// </summary>
    private List<LDrawPart> submodelEditingHList;
    /// <summary>
    /// Static and keyed by file, so the last chosen path for each loaded file survives closing and
    /// reopening the window; only immediate renders read or write it.
    /// </summary>
    public static Dictionary<LDrawFile, string> m_prevImagePathDict = new Dictionary<LDrawFile, string>(); // to remind user's previous save path

    public UIWidget m_NoVisibleParts;
    /// <summary>
    /// Container of the four status sprites below; UpdateQueueStatusIcon either activates it with
    /// one sprite showing, or hides it.
    /// </summary>
    public UIWidget m_QueueIcons;
    public UISprite m_QueueIcon_Idle;
    public UISprite m_QueueIcon_Running;
    /// <summary>
    /// Shows the number of items in RenderManager's to-do list, set by UpdateQueueLabel.
    /// </summary>
    public UILabel m_QueueIcon_Running_Label;
    public UISprite m_QueueIcon_Completed;
    public UISprite m_QueueIcon_Error;

    // queued effect
    private const float QUEUED_EFFECT_INIT_SCALE = 1.0f;
    private const float QUEUED_EFFECT_MAX_SCALE = 1.1f;
    private const float QUEUED_EFFECT_FINAL_SCALE = 0.05f;
    /// <summary>
    /// Phase lengths in seconds: scale 1.0 to 1.1 over 0.3 s, hold 0.2 s, then shrink to 0.05 while
    /// moving and fading over 0.5 s, about one second in all.
    /// </summary>
    private const float QUEUED_EFFECT_SCALE_UP_DUR = 0.3f;
    private const float QUEUED_EFFECT_HOLD_DUR = 0.2f;
    private const float QUEUED_EFFECT_SHRINK_AND_MOVE_DUR = 0.5f;
    /// <summary>
    /// Phases stepped by Update; None means no effect is playing.
    /// </summary>
    private enum QueuedEffectState
    {
        None,
        ScaleUp,
        Hold,
        ShrinkAndMove,
    }

    /// <summary>
    /// Copy of the preview image that flies to the queue tab after something is queued.
    /// </summary>
    public UITexture m_QueuedEffectTex;

    public UISprite m_QueueEffectTransBg;// checker board pattern sprite which shows for transparent pngs

    /// <summary>
    /// Current phase and seconds elapsed within it; RunQueuedEffect resets both and Update advances
    /// them.
    /// </summary>
    private QueuedEffectState m_queuedEffectState = QueuedEffectState.None;
    private float m_queuedEffectSec = 0.0f;
    /// <summary>
    /// Start is the preview's centre and end is the second outer tab button's centre, both in this
    /// window's local space, computed once in initComponenets.
    /// </summary>
    private Vector3 m_queuedEffectStartPos;
    private Vector3 m_queuedEffectEndPos;

    /// <summary>
    /// Components are initialised before the listeners are attached, so the initial tab and size
    /// setup doesn't run the change handlers. The queue icon is refreshed once here and then on
    /// each of the three queue events, which OnDestroy unsubscribes.
    /// </summary>
    private void Start()
    {
        initComponenets();
        initEventListener();

        m_QueuedEffectTex.gameObject.SetActive(false);
        UpdateQueueStatusIcon();
        RenderManager.Instance.onChangeQueuePaused += UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeQueueProgress += UpdateQueueStatusIcon;
        RenderManager.Instance.onChangeShouldShowQueueDone += UpdateQueueStatusIcon;

        // Registered for the window's lifetime; OnDestroy removes the same tag.
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        // remove editing part so that editing widget isn't showing on scene
        if (AssemblyManager.Instance.EditingPart != null)
        {
            assemblyEditingPart = AssemblyManager.Instance.EditingPart;
            AssemblyManager.Instance.EditingPart = null;
        }
        // The history is copied before EditingPart is cleared.
        if (SubModelEditingManager.Instance.EditingPartHistoryList != null)
        {
            submodelEditingHList = new List<LDrawPart>(SubModelEditingManager.Instance.EditingPartHistoryList);
            SubModelEditingManager.Instance.EditingPart = null;
        }

        PanelForOverlay.ShowShadow();
    }

    /// <summary>
    /// Maps the stored renderer to a renderer tab: Eyesight 0, POV-Ray 1, animation 2, anything
    /// else 0. The tab listener casts an index straight back to the enum, so tab order and this
    /// mapping must agree.
    /// </summary>
    private int GetTabIndex()
    {
        switch (RenderPref.Instance.RendererType)
        {
            case RenderPref.RendererT.Eyesight:
                return 0;

            case RenderPref.RendererT.POVRay:
                return 1;

            case RenderPref.RendererT.EyesightAnim:
                return 2;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Sets the window's initial state from prefs: outer tab, renderer tab, orientation, format
    /// label, close-on-render checkbox, the effect's start and end points and the queue count.
    /// </summary>
    private void initComponenets()
    {
        bool hasVisibleParts = LoadedFileService.Instance.LoadedFile.ActiveModel.HasVisibleParts();
        m_NoVisibleParts.gameObject.SetActive(!hasVisibleParts);

        // Opens on tab 0 unless the model has no visible parts and the queue holds done or to-do
        // items. For example, an empty model with one queued render opens on tab 1, while an empty
        // model with no queue still opens on tab 0.
        int defaultTab = (hasVisibleParts || !(RenderManager.Instance.IsExistQueueDone() ||
                                              RenderManager.Instance.IsExistQueueToDo()))
            ? 0
            : 1;
        m_tabControl.SetActiveTab(defaultTab, false);
        var activeTab = GetTabIndex();
        // Falls back to tab 0 when the stored renderer maps past the available tab buttons.
        m_rendererTabControl.SetActiveTab(activeTab < m_rendererTabControl.m_tabButtonList.Count ? activeTab : 0, false);

        m_camera.gameObject.SetActive(true);

        // With custom size, orientation comes from the numbers (800 x 1200 is portrait, a square
        // is landscape); presets use the stored IsPortrait flag.
        bool isPortrait = RenderPref.Instance.IsCustomSize
            ? RenderPref.Instance.CustomWidth < RenderPref.Instance.CustomHeight
            : RenderPref.Instance.IsPortrait;
        SetImageOrientation(isPortrait);

        UpdateFormat();

        UpdateCloseOnRender();

        m_queuedEffectStartPos = m_preview.m_texture.CalculateBounds(transform).center;
        // Needs at least two outer tab buttons; index 1 is the tab whose visit marks queue results
        // as confirmed.
        m_queuedEffectEndPos = m_tabControl.m_tabButtonList[1].GetComponent<UIWidget>().CalculateBounds(transform).center;
        UpdateQueueLabel();
    }

    /// <summary>
    /// Shows the format description for the active renderer, with animation reading its own format
    /// from RenderPrefAnim; other renderer values leave the label unchanged.
    /// </summary>
    private void UpdateFormat()
    {
        switch (RenderPref.Instance.RendererType)
        {
            case RenderPref.RendererT.Eyesight:
            case RenderPref.RendererT.POVRay:
                m_formatLabel.text = RenderPref.ImageFormatDesc(RenderPref.Instance.ImageFormat, RenderPref.Instance.RendererType);
                break;
            case RenderPref.RendererT.EyesightAnim:
                m_formatLabel.text = RenderPref.ImageFormatDesc(RenderPrefAnim.Instance.Anim_ImageFormat, RenderPref.Instance.RendererType);
                break;
        }
    }

    /// <summary>
    /// Attaches every UI handler; each writes the relevant pref first and then refreshes the
    /// widgets that depend on it.
    /// </summary>
    private void initEventListener()
    {
        // Moving to tab 0 after the done status was shown clears the done flag so the badge isn't
        // shown again.
        m_tabControl.onActived += (int index) =>
        {
            if (index == 0 && m_IsConfirmed)
            {
                RenderManager.Instance.ShouldShowQueueDone = false;
                m_IsConfirmed = false;
            }
        };

        // Stores the renderer, has the matching contents panel re-apply its floor colour, then
        // refreshes the format label and the preview texture.
        m_rendererTabControl.onActived += (int index) =>
        {
            RenderPref.Instance.RendererType = (RenderPref.RendererT)index;
            if (m_rendererTabControl.ActivedTabIndex == 0)
            {
                m_contentsEyesight.UpdateFloorColor();
            }
            else if (m_rendererTabControl.ActivedTabIndex == 1)
            {
                m_contentsPov.UpdateFloorColor();
            }
            else if (m_rendererTabControl.ActivedTabIndex == 2)
            {
                m_contentsAnimation.UpdateFloorColor();
            }

            UpdateFormat();
            m_preview.UpdateRenderTexture();
        };

        // image size type (custom / or ..) 
        m_ImageSizeType.onSelectMenuItem += (SBMenuItem menuItem) =>
        {
            // Only a menu item named exactly Custom turns custom size on; any other item selects
            // presets.
            var isCustom = menuItem.name.Equals("Custom");
            RenderPref.Instance.IsCustomSize = isCustom;

            OnChangeImageSize();
        };

        // image size; eg) "100 x 100"
        m_ImageSize.GetComponent<RenderImage_ImageSize> ().onChange += (SBMenuItem menuItem) =>
        {
            // The preset name is parsed into width and height, which replace the stored preset
            // size before the UI refreshes.
            int w = 0;
            int h = 0;
            RenderImage_ImageSize.getSizeFromString (menuItem.name, ref w, ref h);
            RenderPref.Instance.ImageWidth =  w;
            RenderPref.Instance.ImageHeight = h;

            OnChangeImageSize ();
        };

        // Deselect and submit both commit the typed value, so leaving a field without pressing
        // Enter also applies it.
        EventDelegate.Add(m_CustomSizeInputX.onDeselected, OnSubmitCustomWidth);
        EventDelegate.Add(m_CustomSizeInputX.onSubmit, OnSubmitCustomWidth);
        EventDelegate.Add(m_CustomSizeInputY.onDeselected, OnSubmitCustomHeight);
        EventDelegate.Add(m_CustomSizeInputY.onSubmit, OnSubmitCustomHeight);

        // Tab 1 is portrait. In custom mode only the custom numbers are swapped, because
        // orientation there is derived from them; IsPortrait is stored for presets only. Assigned
        // with = rather than +=, so it replaces any handler already on the control.
        m_Orientation.onActived = (int index) =>
        {
            var isPortrait = index == 1;
            if (!RenderPref.Instance.IsCustomSize)
                RenderPref.Instance.IsPortrait = isPortrait;

            SetImageOrientation(isPortrait);
        };

        // image format
        m_format_DropDownMenu_Tr.GetComponent<RenderImage_Format>().onChange += (SBMenuItem menuItem) =>
        {
            // The chosen format goes to the animation prefs when animating and to the still-image
            // prefs otherwise, so each mode keeps its own format.
            var format = RenderPref.GetImageFormatFromExtensionWithDesc(menuItem.name);
            if (RenderPref.Instance.IsAnim)
            {
                RenderPrefAnim.Instance.Anim_ImageFormat = format;
            }
            else
            {
                RenderPref.Instance.ImageFormat = format;
            }
            OnChangeImageFormat();
        };

        // Render and Add to queue share OnClickRender, differing only in the isImmediate flag.
        EventDelegate.Add(m_renderButton.onClick, OnClickRenderImmediate);
        EventDelegate.Add(m_addToQueueButton.onClick, OnClickAddToQueue);
        EventDelegate.Add(m_closeButton.onClick, OnClickCancel);
        // Flips the stored flag and re-syncs the checkbox from it, so the checkbox mirrors the
        // pref.
        EventDelegate.Add(m_closeOnRenderCheckBox.onClick, () =>
        {
            RenderPref.Instance.IsCloseOnRender = !RenderPref.Instance.IsCloseOnRender;
            UpdateCloseOnRender();
        });

        // After a format change, the active renderer's contents panel re-applies its floor colour,
        // using the tab indices from GetTabIndex.
        onChangeImageFormat += () =>
        {
            if (m_rendererTabControl.ActivedTabIndex == 0)
            {
                m_contentsEyesight.UpdateFloorColor();
            }
            else if (m_rendererTabControl.ActivedTabIndex == 1)
            {
                m_contentsPov.UpdateFloorColor();
            }
            else if (m_rendererTabControl.ActivedTabIndex == 2)
            {
                m_contentsAnimation.UpdateFloorColor();
            }
        };


        // TELBEVEX 2.1: Enable Transparent Floor Background
        m_contentsPov.onChangeFloorColor += UpdateViewPortBackgroundColor;
        m_contentsEyesight.onChangeFloorColor += UpdateViewPortBackgroundColor;

        // Animation colours go through AdjustFloorColor first, so the preview shows the adjusted
        // colour rather than the raw pick.
        m_contentsAnimation.onChangeFloorColor += (color) =>
        {
            color = m_contentsAnimation.AdjustFloorColor(color);
            UpdateViewPortBackgroundColor(color);
        };

    }

    private void OnClickRenderImmediate()
    {
        OnClickRender(true);
    }

    private void OnClickAddToQueue()
    {
        OnClickRender(false);
    }

    /// <summary>
    /// Starts the fly-to-queue animation from a snapshot of the preview. The checkerboard is shown
    /// behind it in three cases: Eyesight with a transparent background type, animation with GIF or
    /// 16-bit RGBA PNG as the still-image format, and POV-Ray with a transparent floor.
    /// </summary>
    private void RunQueuedEffect()
    {
        bool isCheckerTrans = false;
        if (RenderPref.Instance.RendererType == RenderPref.RendererT.Eyesight)
        {
            isCheckerTrans = RenderPref.Instance.Eyesight_BackgroundType == RenderPref.BackgroundT.Transparent;
        }
        else if (RenderPref.Instance.RendererType == RenderPref.RendererT.EyesightAnim)
        {
            var fmt = RenderPref.Instance.ImageFormat;
            isCheckerTrans = ((fmt == RenderPref.ImageFormatT.GIF) || (fmt == RenderPref.ImageFormatT.PNG_16_BIT_RGBA));
        }
        else
        {
            isCheckerTrans = Preferences.Instance.PovrayPref.IsFloorTrans;
        }

        // now activate queued template in scene for small visualization
        m_QueueEffectTransBg.gameObject.SetActive(isCheckerTrans);
        // Pixels are copied into a new texture so later preview redraws don't change the flying
        // image. The cast needs the preview's main texture to be a readable Texture2D.
        var cropTempTex = new Texture2D(m_preview.m_texture.mainTexture.width, m_preview.m_texture.mainTexture.height);
        cropTempTex.SetPixels(((Texture2D)m_preview.m_texture.mainTexture).GetPixels());
        cropTempTex.Apply();
        m_QueuedEffectTex.mainTexture = cropTempTex;
        m_QueuedEffectTex.width = m_preview.m_texture.width;
        m_QueuedEffectTex.height = m_preview.m_texture.height;
        m_QueuedEffectTex.transform.localScale = Vector3.one * QUEUED_EFFECT_INIT_SCALE;
        m_QueuedEffectTex.transform.localPosition = m_queuedEffectStartPos;
        m_QueuedEffectTex.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        m_QueuedEffectTex.gameObject.SetActive(true);
        // Update takes the effect from here; the buttons stay disabled until it reaches the end of
        // ShrinkAndMove.
        m_queuedEffectState = QueuedEffectState.ScaleUp;
        m_queuedEffectSec = 0.0f;

        SetEnableButtons(false);
    }

    /// <summary>
    /// Chooses the queue badge. It is hidden when the full queue list is empty, and shows running
    /// while the manager isn't paused. When paused with work left it shows idle. When paused with
    /// nothing left it shows error if any done item didn't finish, completed otherwise, or stays
    /// hidden if ShouldShowQueueDone is off. An empty done list counts as completed.
    /// </summary>
    private void UpdateQueueStatusIcon()
    {
        UpdateQueueLabel();

        var fullQueueCount = RenderManager.Instance.RenderQueueFullList().Count;
        if (fullQueueCount == 0)
        {
            m_QueueIcons.gameObject.SetActive(false);
            return;
        }

        if (RenderManager.Instance.IsPaused)
        {
            if (RenderManager.Instance.IsExistQueueToDo())
            {
                // show idle
                m_QueueIcon_Idle.gameObject.SetActive(true);
                m_QueueIcon_Running.gameObject.SetActive(false);
                m_QueueIcon_Completed.gameObject.SetActive(false);
                m_QueueIcon_Error.gameObject.SetActive(false);
                m_QueueIcons.gameObject.SetActive(true);
            }
            else
            {
                if (RenderManager.Instance.ShouldShowQueueDone)
                {
                    // show [error / completed]
                    var isFinished = true;
                    foreach (RenderQueueItem item in RenderManager.Instance.m_renderQueueDone)
                    {
                        if (item.QueueItemStatus != RenderStatus.Finished)
                        {
                            isFinished = false;
                            break;
                        }
                    }

                    if (!isFinished)
                    {
                        // show error
                        m_QueueIcon_Idle.gameObject.SetActive(false);
                        m_QueueIcon_Running.gameObject.SetActive(false);
                        m_QueueIcon_Completed.gameObject.SetActive(false);
                        m_QueueIcon_Error.gameObject.SetActive(true);
                    }
                    else
                    {
                        // show complete
                        m_QueueIcon_Idle.gameObject.SetActive(false);
                        m_QueueIcon_Running.gameObject.SetActive(false);
                        m_QueueIcon_Completed.gameObject.SetActive(true);
                        m_QueueIcon_Error.gameObject.SetActive(false);
                    }
                    m_QueueIcons.gameObject.SetActive(true);

                    // Seeing the done status on tab 1 marks it confirmed, so switching to tab 0 or
                    // closing clears ShouldShowQueueDone.
                    if (m_tabControl.ActivedTabIndex == 1)
                    {
                        m_IsConfirmed = true;
                    }
                }
                else
                {
                    // hide
                    m_QueueIcons.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // show running
            m_QueueIcon_Idle.gameObject.SetActive(false);
            m_QueueIcon_Running.gameObject.SetActive(true);
            m_QueueIcon_Completed.gameObject.SetActive(false);
            m_QueueIcon_Error.gameObject.SetActive(false);
            m_QueueIcons.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only the two submit buttons are toggled; Close and the close-on-render checkbox stay usable.
    /// </summary>
    private void SetEnableButtons(bool value)
    {
        m_renderButton.isEnabled = value;
        m_addToQueueButton.isEnabled = value;
    }

    /// <summary>
    /// Chooses the output path and submits, in one of two layouts. Animation to transparent PNG
    /// writes frames into a new folder; everything else writes one file. Immediate renders ask
    /// through a file browser, starting from the last path used for this file, while queued renders
    /// go under QueueImageSaveDir without asking. Buttons re-enable in the dialog callback for
    /// immediate renders and at the end of the queued effect otherwise.
    /// </summary>
    private void OnClickRender(bool isImmediate)
    {
        // block to click again until file dialog closed.
        SetEnableButtons(false);

        LDrawFile loadedFile = LoadedFileService.Instance.LoadedFile;
        string imagePath = "";
        // Animation and still images keep separate format prefs; the extension follows whichever
        // mode is active.
        var fmt = RenderPref.Instance.IsAnim ? RenderPrefAnim.Instance.Anim_ImageFormat : RenderPref.Instance.ImageFormat;
        var imageExtension = RenderPref.GetFileExtension(fmt);

        if (RenderPref.Instance.IsAnim && RenderPrefAnim.Instance.IsTransPng())
        {
            // A remembered path is only a starting point, and its extension is switched to the
            // current format. Without one, the first submodel's name is used.
            if (isImmediate && m_prevImagePathDict.TryGetValue(loadedFile, out imagePath))
            {
                imagePath = Path.ChangeExtension(imagePath, imageExtension);
            }
            else
            {
                imagePath = LoadedFileService.Instance.LoadedFile.SubModels[0].ModelName;
            }
            var imagePathDir = Path.GetDirectoryName(imagePath);
            if (isImmediate)
            {
                FileBrowserHelper.Current.GetInputImageFolder(imagePathDir, (folder) =>
                {
                    if (!string.IsNullOrEmpty(folder))
                    {
                        // Finds an unused frame folder: folder/anim, then anim_2, anim_3 and so
                        // on, skipping names that exist on disk or are reserved by pending
                        // renders. For example, with anim and anim_2 both taken, picDir ends as
                        // anim_3.
                        var picDirCounter = 2;
                        var picDir = Path.Combine(folder, RENDER_ANIM_FOLDER_PREFIX);
                        while (Directory.Exists(picDir) || IsDupPathWithRendersInProgress(picDir))
                        {
                            picDir = Path.Combine(folder, RENDER_ANIM_FOLDER_PREFIX + "_" + picDirCounter++);
                        }

                        try
                        {
                            // Stores the chosen folder plus the model-based file name, so next
                            // time ChangeExtension and GetDirectoryName lead back to this folder.
                            m_prevImagePathDict[loadedFile] = Path.Combine(folder, Path.GetFileName(imagePath));
                            // Reserving the folder before submitting keeps later renders from
                            // picking it while this one is pending.
                            RenderManager.Instance.TargetFileNames.Add(picDir);

                            _OnClickRender(picDir, isImmediate);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            OkayWindow.Instantiate("You don't have permission to save in this directory.",
                                "Access Denied");
                        }
                        catch (Exception)
                        {
                            OkayWindow.Instantiate(
                                "Couldn't create a directory. Please check the path is correct. (" + picDir + ")",
                                "Directory creation failed");
                        }
                    }

                    // Reached for a cancelled dialog (empty folder) as well as after a submit or
                    // an error dialog.
                    SetEnableButtons(true);
                });
            }
            else
            {

                // Queued frames go to QueueImageSaveDir/<model name without extension>/anim,
                // anim_2 and so on; for example, a model named castle.ldr gives .../castle/anim.
                var prefixFolder = Path.Combine(RenderPref.Instance.QueueImageSaveDir, Path.GetFileNameWithoutExtension(imagePath));
                var picDirCounter = 2;
                var picDir = Path.Combine(prefixFolder, RENDER_ANIM_FOLDER_PREFIX);
                while (Directory.Exists(picDir) || IsDupPathWithRendersInProgress(picDir))
                {
                    picDir = Path.Combine(prefixFolder, RENDER_ANIM_FOLDER_PREFIX + "_" + picDirCounter++);
                }

                try
                {
                    RenderManager.Instance.TargetFileNames.Add(picDir);

                    _OnClickRender(picDir, isImmediate);
                }
                catch (UnauthorizedAccessException)
                {
                    OkayWindow.Instantiate("You don't have permission to save in this directory.",
                        "Access Denied");
                }
                catch (Exception)
                {
                    OkayWindow.Instantiate(
                        "Couldn't create a directory. Please check the path is correct. (" + picDir + ")",
                        "Directory creation failed");
                }

                RunQueuedEffect();
            }
        }
        else
        {
            if (isImmediate && m_prevImagePathDict.TryGetValue(loadedFile, out imagePath))
            {
                imagePath = Path.ChangeExtension(imagePath, imageExtension);
                // Bumps a trailing number when the remembered file is taken on disk or by a
                // pending render. scene_3.png becomes scene_4.png and scene.png becomes
                // scene_2.png. my_scene.png becomes my_scene_2.png, because "scene" isn't a
                // number. The result is only the dialog's suggestion and isn't checked again here.
                if (File.Exists(imagePath) || IsDupPathWithRendersInProgress(imagePath))
                {
                    var directory = Path.GetDirectoryName(imagePath);
                    var filename = Path.GetFileNameWithoutExtension(imagePath);
                    var appendDigit = 2;
                    var underBarIndex = filename.LastIndexOf('_');
                    // An underscore at index 0 doesn't count, so _3.png becomes _3_2.png.
                    if (underBarIndex > 0)
                    {
                        string appendDigitString = filename.Substring(underBarIndex + 1);
                        if (int.TryParse(appendDigitString, out appendDigit))
                        {
                            appendDigit += 1;
                            filename = filename.Substring(0, underBarIndex);
                        }
                        else
                        {
                            appendDigit = 2; // set to default
                        }
                    }
                    imagePath = Path.Combine(directory, filename + "_" + appendDigit + imageExtension);
                }
            }
            else
            {
                // With no remembered path, the first submodel's name without extension is
                // suggested; the dialog receives the format separately.
                imagePath = Path.GetFileNameWithoutExtension(LoadedFileService.Instance.LoadedFile.SubModels[0].ModelName);
            }
            if (isImmediate)
            {
                FileBrowserHelper.Current.GetInputImagePath(imagePath, fmt, (newPath) =>
                {
                    // An empty path means the dialog was cancelled.
                    if (string.IsNullOrEmpty(newPath))
                    {
                        SetEnableButtons(true);
                    }
                    else if (IsDupPathWithRendersInProgress(newPath)) // show error dialog for the duplication
                    {
                        // The chosen path is already reserved by a pending render; once the error
                        // dialog submits, the whole flow starts again from OnClickRender.
                        var errDialog = OkayWindow.Instantiate($"\"{ newPath }\"" + "  is already taken by another render. Please choose another name",
                            "File Name Already Taken");
                        errDialog.OnSubmit = (bool ret) =>
                        {
                            OnClickRender(isImmediate); // try again
                        };
                    }
                    else
                    {
                        // Remember the exact path for the next immediate render of this file,
                        // reserve it, then submit.
                        m_prevImagePathDict[loadedFile] = newPath;
                        RenderManager.Instance.TargetFileNames.Add(newPath);

                        _OnClickRender(newPath, isImmediate);
                        SetEnableButtons(true);
                    }
                });
            }
            else
            {
                // A queued single image goes to QueueImageSaveDir/<model>.<ext>.
                // GetNewFilePathWithDupCheck is given a predicate that accepts a candidate only if
                // it is neither on disk nor reserved.
                var queueSaveDir = RenderPref.Instance.QueueImageSaveDir;
                imagePath = Path.Combine(queueSaveDir, imagePath) + imageExtension;
                var disambiguateFilePath = StudioPathInfoManager.GetNewFilePathWithDupCheck(imagePath, (string str) => {
                    return !File.Exists(str) && !IsDupPathWithRendersInProgress(str);
                });
                RenderManager.Instance.TargetFileNames.Add(disambiguateFilePath);

                _OnClickRender(disambiguateFilePath, isImmediate);

                RunQueuedEffect();
            }
        }
    }

    /// <summary>
    /// Queues the current scene without the window's UI, using the active viewport's camera instead
    /// of the preview camera. The animation renderer returns at once. Otherwise the path is
    /// reserved, a POV or Eyesight config is built much as in _OnClickRender_Pov and
    /// _OnClickRender_Eyesight but always marked as a queue item, and it goes to MenuHandler's
    /// queue handlers, with a short progress message afterwards.
    /// </summary>
    public static void AddToQueue()
    {
        if (RenderPref.Instance.RendererType == RenderPref.RendererT.EyesightAnim)
        {
            return;
        }

        string imagePath = "";
        var imageExtension = RenderPref.GetFileExtension(RenderPref.Instance.IsAnim ? RenderPrefAnim.Instance.Anim_ImageFormat : RenderPref.Instance.ImageFormat);

        imagePath = Path.GetFileNameWithoutExtension(LoadedFileService.Instance.LoadedFile.SubModels[0].ModelName);
        imagePath = Path.Combine(RenderPref.Instance.QueueImageSaveDir, imagePath) + imageExtension;


        var disambiguateFilePath = StudioPathInfoManager.GetNewFilePathWithDupCheck(imagePath, (string str) => {
            return !File.Exists(str) && !IsDupPathWithRendersInProgress(str);
        });
        RenderManager.Instance.TargetFileNames.Add(disambiguateFilePath);

        if (RenderPref.Instance.RendererType == RenderPref.RendererT.POVRay)
        {
            PovrayPref prefs = Preferences.Instance.PovrayPref;

            PovConfig newConf = new PovConfig();

            newConf.ioPath = LoadedFileService.Instance.LoadedFile.FilePath;
            if (newConf.ioPath == null) newConf.ioPath = "";
            newConf.filePath = disambiguateFilePath;
            newConf.ImageFormat = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);

            // image size
            if (RenderPref.Instance.IsCustomSize)
            {
                newConf.ImageWidth = RenderPref.Instance.CustomWidth;
                newConf.ImageHeight = RenderPref.Instance.CustomHeight;
            }
            else
            {
                newConf.ImageWidth = RenderPref.Instance.ImageWidth;
                newConf.ImageHeight = RenderPref.Instance.ImageHeight;
            }

            // camera info
            newConf.SetCameraSetting(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera, ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl);
        
            newConf.RenderQuality = prefs.RenderQuality;
            newConf.SetDetails(prefs.IsUseLgeo, prefs.IsStudLogo, prefs.ShadowSoftness, prefs.MaxTraceLevel);
            newConf.LightPositionType = prefs.LightPositionType;

            // TELBEVEX2.1: floor background
            newConf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor; // just for imageQueueItem.png

            // TELBEVEX2.1: checkbox for transparent png (#ffffff alpha 0)
            bool isTransparentBg = prefs.IsFloorTrans && disambiguateFilePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
            // The floor stays on unless the transparent-floor pref is set and the target ends in
            // .png, compared case-insensitively: out.PNG drops the floor, out.jpg keeps it.
            newConf.m_floor = !isTransparentBg;

            newConf.IsQueueItem = true;

            MenuHandler.Current.OnHandleRenderQueueByPov(newConf);
        }
        else
        {
            TELBEVEXRendererConfig kConf = new TELBEVEXRendererConfig();
            RenderPref.Instance.FlushToTELBEVEXConfig(kConf);

            kConf.IsQueueItem = true;
            kConf.IOPath = LoadedFileService.Instance.LoadedFile.FilePath;
            if (kConf.IOPath == null) kConf.IOPath = "";

            MenuHandler.Current.OnHandleRenderQueueByEyesight(disambiguateFilePath, kConf, new CameraInformation(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera));
        }

        ProgressMsg.Show("Current scene is added to queue.", 0.5f);
    }

    // returns true iff queued images, currently being rendered & already rendered share the same name & path, which is equal to the name 
    private static bool IsDupPathWithRendersInProgress(string imagePath)
    {
        return RenderManager.Instance.TargetFileNames.Contains(imagePath);
    }

    /// <summary>
    /// Routes by renderer tab: tab 1 goes to POV-Ray, while tabs 0 and 2 both take the Eyesight
    /// path, which checks IsAnim itself. After an immediate render with close-on-render on, the
    /// window destroys itself, which runs OnDestroy's restore steps.
    /// </summary>
    private void _OnClickRender(string imagePath, bool isImmediate)
    {
        if (m_rendererTabControl.ActivedTabIndex == 1)
        {
            _OnClickRender_Pov(imagePath, isImmediate);
        }
        else
        {
            _OnClickRender_Eyesight(imagePath, isImmediate);
        }

        // close this window
        if (isImmediate && RenderPref.Instance.IsCloseOnRender)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Set by the code that opens the window. The first delegate receives immediate renders and the
    /// second queued ones; if the one needed is null, the submit is dropped silently.
    /// </summary>
    public delegate void SubmitPovDelegate(PovConfig povConf);
    public SubmitPovDelegate onSubmitPov, onAddToQueuePov;
    /// <summary>
    /// Builds a POV config from the window's own preview camera and orbit control, the still-image
    /// format and size, and the POV-Ray prefs, then hands it to the delegate chosen by isImmediate.
    /// </summary>
    void _OnClickRender_Pov(string imagePath, bool isImmediate)
    {
        var onSubmit = isImmediate ? onSubmitPov : onAddToQueuePov;
        if (onSubmit == null) return;

        PovrayPref prefs = Preferences.Instance.PovrayPref;

        PovConfig newConf = new PovConfig();
        newConf.ioPath = LoadedFileService.Instance.LoadedFile.FilePath;
        if (newConf.ioPath == null) newConf.ioPath = "";
        newConf.filePath = imagePath;
        // Always the still-image format; this path doesn't read the animation format.
        newConf.ImageFormat = RenderPref.ImageExtension(RenderPref.Instance.ImageFormat);

        // image size
        if (RenderPref.Instance.IsCustomSize)
        {
            newConf.ImageWidth = RenderPref.Instance.CustomWidth;
            newConf.ImageHeight = RenderPref.Instance.CustomHeight;
        }
        else
        {
            newConf.ImageWidth = RenderPref.Instance.ImageWidth;
            newConf.ImageHeight = RenderPref.Instance.ImageHeight;
        }

        // camera info
        newConf.SetCameraSetting(m_camera, m_orbitControl);
        
        newConf.RenderQuality = prefs.RenderQuality;
        newConf.SetDetails(prefs.IsUseLgeo, prefs.IsStudLogo, prefs.ShadowSoftness, prefs.MaxTraceLevel);
        newConf.LightPositionType = prefs.LightPositionType;

        // TELBEVEX2.1: floor background
        newConf.m_floorColor = RenderPref.Instance.Eyesight_FloorColor; // just for imageQueueItem.png

        // TELBEVEX2.1: checkbox for transparent png (#ffffff alpha 0)
        bool isTransparentBg = prefs.IsFloorTrans && imagePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
        // Same rule as in AddToQueue: out.PNG with a transparent floor drops the floor, out.jpg
        // keeps it.
        newConf.m_floor = !isTransparentBg;

        // Marked as a queue item unless this is an immediate render.
        newConf.IsQueueItem = !isImmediate;

        onSubmit(newConf);
    }

    /// <summary>
    /// Same pattern as the POV delegates: one for immediate renders, one for queued ones, assigned
    /// by the opener.
    /// </summary>
    public delegate void SubmitEyesightDelegate(string targetFilePath, TELBEVEXRendererConfig conf, CameraInformation cameraInformation);
    public SubmitEyesightDelegate onSubmitEyesight, onAddToQueueEyesight;
    /// <summary>
    /// Builds an Eyesight config from RenderPrefAnim when animating, otherwise from RenderPref, and
    /// passes it along with the preview camera's information.
    /// </summary>
    void _OnClickRender_Eyesight(string imagePath, bool isImmediate)
    {
        var onSubmit = isImmediate ? onSubmitEyesight : onAddToQueueEyesight;
        if (onSubmit == null) return;

        bool isAnimation = RenderPref.Instance.IsAnim;

        TELBEVEXRendererConfig conf = new TELBEVEXRendererConfig();

        if (isAnimation)
        {
            RenderPrefAnim.Instance.FlushToTELBEVEXConfig(conf);
        }
        else
        {
            RenderPref.Instance.FlushToTELBEVEXConfig(conf);
        }

        conf.IsQueueItem = !isImmediate;
        conf.IOPath = LoadedFileService.Instance.LoadedFile.FilePath;
        if (conf.IOPath == null) conf.IOPath = "";

        onSubmit(imagePath, conf, new CameraInformation(m_camera));
    }

    /// <summary>
    /// Close button; destroying the object runs OnDestroy's cleanup.
    /// </summary>
    void OnClickCancel()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Fired after the format menu stores a new format; initEventListener subscribes the
    /// floor-colour refresh.
    /// </summary>
    public VoidDelegate onChangeImageFormat;
    public delegate void VoidDelegate();
    void OnChangeImageFormat()
    {
        if (onChangeImageFormat != null) onChangeImageFormat();
    }

    public UIButton m_closeButton;
    public UIButton m_renderButton;
    public SBButton m_addToQueueButton;
    public SBButton m_closeOnRenderCheckBox;

    public RenderImage_Contents_Eyesight m_contentsEyesight;
    public RenderImage_Contents_Pov m_contentsPov;
    public RenderImage_Contents_Animation m_contentsAnimation;

    public SBTabControl m_tabControl;
    public SBTabControl m_rendererTabControl;

    public RenderImage_Preview m_preview;
    public UIWidget m_CustomSize;

    public UIInput m_CustomSizeInputX;
    public UIInput m_CustomSizeInputY;

    public SBTabControl m_Orientation;
    public SBPopupListRoot m_ImageSizeType;
    public SBPopupListRoot m_ImageSize;

    public Camera m_camera;
    public OrbitControl m_orbitControl;
    public UILabel m_formatLabel;
    public Transform m_format_DropDownMenu_Tr;

    /// <summary>
    /// Swaps the active width and height when they disagree with the requested orientation; for
    /// example, 1920 x 1080 asked for portrait becomes 1080 x 1920. Squares and sizes that already
    /// match stay as they are, and the UI is refreshed either way.
    /// </summary>
    void SetImageOrientation(bool isPortrait)
    {
        var pref = RenderPref.Instance;
        if (pref.IsCustomSize)
        {
            var w = pref.CustomWidth;
            var h = pref.CustomHeight;

            if ((isPortrait && w > h) || (!isPortrait && w < h))
            {
                var tmp = w;
                w = h;
                h = tmp;
                pref.CustomWidth = w;
                pref.CustomHeight = h;
            }
        }
        else
        {
            var w = pref.ImageWidth;
            var h = pref.ImageHeight;

            if ((isPortrait && w > h) || (!isPortrait && w < h))
            {
                var tmp = w;
                w = h;
                h = tmp;
                pref.ImageWidth = w;
                pref.ImageHeight = h;
            }
        }

        OnChangeImageSize();
    }

    /// <summary>
    /// Text that doesn't parse as an int leaves the stored width as it was; a parsed value is
    /// stored, and the UI, including orientation, is refreshed from it.
    /// </summary>
    void OnSubmitCustomWidth()
    {
        int w;
        var isParsed = Int32.TryParse(m_CustomSizeInputX.value, out w);
        if (isParsed)
        {
            RenderPref.Instance.CustomWidth = w;
            OnChangeImageSize();
        }
    }

    void OnSubmitCustomHeight()
    {
        int h;
        var isParsed = Int32.TryParse(m_CustomSizeInputY.value, out h);
        if (isParsed)
        {
            RenderPref.Instance.CustomHeight = h;
            OnChangeImageSize();
        }
    }

    /// <summary>
    /// Redraws the size UI from prefs. Custom mode shows the two inputs and derives orientation
    /// from them. Preset mode shows the preset menu, labels it with the preset name and uses
    /// IsPortrait. Either way the preview is resized to the active size.
    /// </summary>
    void OnChangeImageSize()
    {
        // image size type
        m_ImageSizeType.transform.Find("name").GetComponent<UILabel>().text =
            RenderPref.Instance.IsCustomSize ? "Custom" : "Preset";

        if (RenderPref.Instance.IsCustomSize)
        {
            m_ImageSize.gameObject.SetActive(false);
            m_CustomSize.gameObject.SetActive(true);

            m_CustomSizeInputX.Set(RenderPref.Instance.CustomWidth.ToString(), false);
            m_CustomSizeInputY.Set(RenderPref.Instance.CustomHeight.ToString(), false);

            // Equal sides count as landscape.
            bool isPortrait = RenderPref.Instance.CustomWidth < RenderPref.Instance.CustomHeight;
            m_Orientation.SetActiveTab((isPortrait ? 1 : 0), false);

            m_preview.OnChangeImageSize(RenderPref.Instance.CustomWidth, RenderPref.Instance.CustomHeight, false);

        }
        else
        {
            m_ImageSize.gameObject.SetActive(true);
            m_CustomSize.gameObject.SetActive(false);

            {
                var name = RenderImage_ImageSize.getStringFromImageSize(RenderPref.Instance.ImageWidth, RenderPref.Instance.ImageHeight);

                m_ImageSize.transform.Find("name").GetComponent<UILabel>().text = name;

                m_Orientation.SetActiveTab((RenderPref.Instance.IsPortrait ? 1 : 0), false);
                m_preview.OnChangeImageSize(RenderPref.Instance.ImageWidth, RenderPref.Instance.ImageHeight, false);
            }
        }
    }

    void UpdateCloseOnRender()
    {
        m_closeOnRenderCheckBox.IsChecked = RenderPref.Instance.IsCloseOnRender;
    }

    /// <summary>
    /// Updates the preview background, then fires the orbit control's position-change callback if
    /// anything listens, so code that reacts to camera moves runs again.
    /// </summary>
    void UpdateViewPortBackgroundColor(Color color)
    {
        m_preview.OnChangeBackgroundColor(color);
        if (m_orbitControl.onChangePosition != null) m_orbitControl.onChangePosition();
    }

    /// <summary>
    /// Public so other code can refresh the badge count; it shows only the size of RenderManager's
    /// to-do list.
    /// </summary>
    public void UpdateQueueLabel()
    {
        int queuedCount = RenderManager.Instance.m_renderQueueToDo.Count;
        m_QueueIcon_Running_Label.text = queuedCount.ToString();
    }

    /// <summary>
    /// Steps the queued effect each frame. Elapsed time is measured within the current phase and
    /// reset at each change, so a long frame can overrun a phase slightly, but no phase is skipped.
    /// </summary>
    private void Update()
    {
        if (m_QueuedEffectTex != null)
        {
            m_queuedEffectSec += Time.deltaTime;
            switch (m_queuedEffectState)
            {
                case QueuedEffectState.ScaleUp:
                    if (m_queuedEffectSec < QUEUED_EFFECT_SCALE_UP_DUR)
                    {
                        // Linear from 1.0 to 1.1: at 0.15 s, t = 0.5 and the scale is 1.05.
                        var curr_t = m_queuedEffectSec / QUEUED_EFFECT_SCALE_UP_DUR;
                        m_QueuedEffectTex.transform.localScale =
                            (QUEUED_EFFECT_INIT_SCALE + ((QUEUED_EFFECT_MAX_SCALE - QUEUED_EFFECT_INIT_SCALE) * curr_t)) *
                            Vector3.one;
                    }
                    else
                    {
                        m_queuedEffectSec = 0.0f;
                        m_queuedEffectState = QueuedEffectState.Hold;
                    }
                    break;

                case QueuedEffectState.Hold:
                    {
                        if (m_queuedEffectSec >= QUEUED_EFFECT_HOLD_DUR)
                        {
                            m_queuedEffectSec = 0.0f;
                            m_queuedEffectState = QueuedEffectState.ShrinkAndMove;
                        }
                    }
                    break;

                case QueuedEffectState.ShrinkAndMove:
                    {
                        if (m_queuedEffectSec < QUEUED_EFFECT_SHRINK_AND_MOVE_DUR)
                        {
                            // Scale, position and alpha all share one t: at 0.25 s, t = 0.5, so
                            // the scale is 1.1 - 1.05 x 0.5 = 0.575, halfway to the tab and half
                            // transparent.
                            var curr_t = m_queuedEffectSec / QUEUED_EFFECT_SHRINK_AND_MOVE_DUR;
                            m_QueuedEffectTex.transform.localScale =
                                (QUEUED_EFFECT_MAX_SCALE - ((QUEUED_EFFECT_MAX_SCALE - QUEUED_EFFECT_FINAL_SCALE) * curr_t)) *
                                Vector3.one;
                            m_QueuedEffectTex.transform.localPosition = m_queuedEffectStartPos + (m_queuedEffectEndPos - m_queuedEffectStartPos) * curr_t;
                            m_QueuedEffectTex.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - curr_t);
                        }
                        else
                        {
                            // End of the effect: hide the copy, refresh the count and let the user
                            // submit again.
                            m_QueuedEffectTex.gameObject.SetActive(false);
                            UpdateQueueLabel();

                            SetEnableButtons(true);

                            m_queuedEffectSec = 0.0f;
                            m_queuedEffectState = QueuedEffectState.None;
                        }
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
