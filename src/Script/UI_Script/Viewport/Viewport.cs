/*
 * Runs one pane of a multi-viewport editor. It owns a camera rig driven by an orbit controller,
 * sizes its widget and resize bars from the shared layout preferences, and turns dropdown,
 * context-menu and orientation-cube choices into camera and editing actions. Zenject hands in
 * services through Init. Start then looks up child objects, wires handlers and signal
 * subscriptions and calls reConfigure, and OnDisable undoes most of that. Zoom-to-fit is only
 * requested by setting a flag; Update starts a coroutine once the active model is fully loaded.
 * The camera state of each model is saved before the active model changes and restored afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Studio.Application.Preferences;
using Studio.DataModel;
using Studio.DataModel.Camera;
using Studio.DataModel.Model;
using Studio.DataModel.Preferences.DataTypes;
using Studio.DataModel.Preferences.Data;
using Studio.Presentation.Camera;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Views;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Studio.Application.Actions;
using Script.StudioZenject.Signals.Model;
using Script.Services;
using Script.Supports;
using Script.UI_Script.ActionPalette;
using Studio.PreferencesFramework;
using Studio.View.SubComponents;
using UI_Script.Viewport;

namespace Script.UI_Script.Viewport
{
    /// <summary>
    /// getChildComponents finds the children ViewportCamera, ViewportCameraForActionPalette,
    /// DropDownMenuForCamera, ResizeBar_Horizontal, ResizeBar_Vertical, Border and CameraLockButton
    /// by name. Start also needs UIWidget, UIToggle and SBPopupListRoot on this object and a
    /// UIWidget on its parent. Renaming any of these in the hierarchy breaks the lookups.
    /// </summary>
    public class Viewport : MonoBehaviour
    {
        /// <summary>
        /// HandleLock uses this to open a dialog instead of locking directly when the explanation
        /// preference is on.
        /// </summary>
        LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;
        /// <summary>
        /// Its ShowLockExplanation value picks between the lock dialog and a direct lock in
        /// HandleLock.
        /// </summary>
        IReferenceImagePreferences _referenceImagePreferences;
        /// <summary>
        /// Supplies LoadedFile and the file and model change events that Start subscribes to.
        /// Update returns early while LoadedFile is null.
        /// </summary>
        ILoadedFileService _loadedFileService;
        /// <summary>
        /// Used only by the Move context-menu item to switch to the move tool.
        /// </summary>
        IActionPaletteService _actionPaletteService;
        /// <summary>
        /// Start calls Create on this with the serialized view component below and keeps the result
        /// in CameraOrientationCubePresenter.
        /// </summary>
        ICameraOrientationCubePresenter.Factory _cameraOrientationCubeFactory;
        [SerializeField] CameraOrientationCubeViewComponent _cameraOrientationCubeViewComponent;

        /// <summary>
        /// Zenject method injection that only stores each dependency. Start and the handlers use
        /// these fields without null checks, so the component must be injected before Start runs.
        /// </summary>
        [Inject]
        public void Init(LockReferenceImageDialog.Factory lockReferenceImageDialogFactory, IReferenceImagePreferences referenceImagePreferences, ILoadedFileService loadedFileService, IActionPaletteService actionPaletteService, ICameraOrientationCubePresenter.Factory cameraOrientationCubeFactory, ViewportsManager viewportsManager, SignalBus signalBus, IBuildModeCopyNPasteService buildModeCopyNPasteService)
        {
            _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
            _referenceImagePreferences = referenceImagePreferences;
            _loadedFileService = loadedFileService;
            _actionPaletteService = actionPaletteService;
            _cameraOrientationCubeFactory = cameraOrientationCubeFactory;
            _viewportsManager = viewportsManager;
            _signalBus = signalBus;
            _buildModeCopyNPasteService = buildModeCopyNPasteService;
        }

        /// <summary>
        /// OnPopUpMenuItemWithHistorySelected matches these labels against SBMenuItem.OriginalText,
        /// and OnCameraOrientationSelected matches against the item's name, so they must equal the
        /// text the menus are built with. Values such as "Left" or "Front" appear in several
        /// groups; only the switch that reads them tells them apart.
        /// </summary>
        const string k_ContextMenuString_Front = "Front";
        const string k_ContextMenuString_Back = "Back";
        const string k_ContextMenuString_Left = "Left";
        const string k_ContextMenuString_Right = "Right";
        const string k_ContextMenuString_Top = "Top";
        const string k_ContextMenuString_Bottom = "Bottom";
        const string k_ContextMenuString_AddViewport = "Add Viewport";
        const string k_ContextMenuString_DeleteViewport = "Delete Viewport";
        const string k_ContextMenuString_Copy = "Copy";
        const string k_ContextMenuString_Cut = "Cut";
        const string k_ContextMenuString_Paste = "Paste";
        const string k_ContextMenuString_Delete = "Delete";
        const string k_ContextMenuString_Merge = "Merge";
        const string k_ContextMenuString_Split = "Split";
        const string k_ContextMenuString_Replace = "Replace";
        const string k_ContextMenuString_Hide = "Hide";
        const string k_ContextMenuString_Lock = "Lock";
        const string k_ContextMenuString_ReferenceImage = "Reference Image";
        const string k_ContextMenuString_Overlay = "Overlay";
        const string k_ContextMenuString_Scale = "Scale";
        const string k_ContextMenuString_PanToCursor = "Pan to cursor";
        const string k_ContextMenuString_Move = "Move";
        const string k_ContextMenuString_ResetCameraOrigin = "Reset camera origin";
        const string k_ContextMenuString_AddToPalette = "Add To Palette";

        /// <summary>
        /// Leaf labels read from the first history item while the last item is "Submodel". Each one
        /// is translated into a MenuHandler command string.
        /// </summary>
        const string k_ContextMenuString_Submodel = "Submodel";
        const string k_ContextMenuString_Submodel_View = "View";
        const string k_ContextMenuString_Submodel_Create = "Create";
        const string k_ContextMenuString_Submodel_Edit = "Edit";
        const string k_ContextMenuString_Submodel_Release = "Release";
        const string k_ContextMenuString_Submodel_Unlink = "Unlink";

        /// <summary>
        /// Leaf labels under "Align". Each is mapped to the matching keyboard alignment shortcut.
        /// </summary>
        const string k_ContextMenuString_Align = "Align";
        const string k_ContextMenuString_Align_Left = "Left";
        const string k_ContextMenuString_Align_Right = "Right";
        const string k_ContextMenuString_Align_Front = "Front";
        const string k_ContextMenuString_Align_Back = "Back";
        const string k_ContextMenuString_Align_Top = "Top";
        const string k_ContextMenuString_Align_Bottom = "Bottom";

        /// <summary>
        /// Leaf labels under "Orientation". Each is mapped to an arrow key whose camera-relative
        /// axis rotates the model.
        /// </summary>
        const string k_ContextMenuString_Orientation = "Orientation";
        const string k_ContextMenuString_Orientation_RotateCW = "Rotate CW";
        const string k_ContextMenuString_Orientation_RotateCCW = "Rotate CCW";
        const string k_ContextMenuString_Orientation_Flip90 = "Flip 90'";
        const string k_ContextMenuString_Orientation_FlipN90 = "Flip -90'";

        /// <summary>
        /// Remembers the last free camera mode: true after Perspective is chosen, false after
        /// Orthogonal. SetCameraOrientation updates it. When the user orbits out of a fixed view,
        /// OnChangeCameraRotation reads it to pick the free mode to switch to.
        /// </summary>
        bool isPerspectiveDefault = true;
        /// <summary>
        /// Holds the camera state of each model, keyed by model reference.
        /// OnHandlePrepareOpenLDrawFile fills it just before the active model changes, and
        /// OnHandleCompleteOpenModel reads it back. Switching between models therefore returns each
        /// one to its last view. Entries are never removed while this component lives.
        /// </summary>
        Dictionary<LDrawModel, CameraControlInfo> modelToCameraControlInfoDic = new Dictionary<LDrawModel, CameraControlInfo>();

        #region member fields

        /// <summary>
        /// The ViewportBrickControl script this viewport is using for brick selection
        /// </summary>
        [SerializeField] Viewport_BrickControl m_viewportBrickControl;

        /// <summary>
        /// On first access, when the serialized field is unassigned, it falls back to GetComponent
        /// and caches the result. If the component is missing, the lookup repeats on every access.
        /// </summary>
        public Viewport_BrickControl ViewportBrickControl =>
            (m_viewportBrickControl == null)
                ? (m_viewportBrickControl = GetComponent<Viewport_BrickControl>())
                : m_viewportBrickControl;

        #endregion

        #region member fields

        /// <summary>
        /// Color when the viewport is being selected.
        /// </summary>
        public Color selectingColor;

        /// <summary>
        /// Color when the viewport is not being selected.
        /// </summary>
        public Color defaultcolor;

        /// <summary>
        /// The setter always calls UpdateViewportCamera, even when the value does not change.
        /// Assigning it therefore reapplies the projection to every camera of the rig.
        /// </summary>
        public bool IsOrthogonalViewMode
        {
            get => isOrthogonalViewMode;
            set
            {
                isOrthogonalViewMode = value;
                UpdateViewportCamera();
            }
        }

        /// <summary>
        /// reConfigure anchors this widget to the parent and sets its edge offsets for the current
        /// Position.
        /// </summary>
        UIWidget viewport_Widget; // This viewport's widget.
        bool isOrthogonalViewMode; // Whether the orientation mode is orthogonal or perspective.

        /// <summary>
        /// Split sizes in parent-widget pixels. splitPosX is the width of the left column and
        /// splitPosY the height of the top row. reConfigure reads them from the layout preferences,
        /// and UpdateAnchors rebuilds them from this widget's current size.
        /// </summary>
        int splitPosX, splitPosY;

        #endregion
        /// <summary>
        /// Index into the layout preferences' Positions and CameraOrientations lists. It is set to
        /// -1 on close and in OnDisable. reConfigure, SetCameraOrientation and
        /// OnChangeCameraRotation index those lists with it, so they need a valid value.
        /// </summary>
        public int LocalIndex { get; set; }

        /// <summary>
        /// The slot this pane fills in the split layout. reConfigure takes it from the preferences,
        /// and it drives the anchor arithmetic there and in UpdateAnchors.
        /// </summary>
        public ViewportsLayoutInfo.ViewportLayoutT Position { get; set; }

        #region Anchor Related

        /// <summary>
        /// Found lazily by name on first access. If the child is missing, the cache stays null and
        /// the search repeats each time.
        /// </summary>
        Transform mRotationToolPanelTrs;
        public Transform RotationToolPanelTrs
            => (mRotationToolPanelTrs == null)
                ? (mRotationToolPanelTrs = transform.Find("Rotation Tool Panel"))
                : mRotationToolPanelTrs;

        /// <summary>
        /// Lazily cached like the panel above. setSelected shows this object only while the pane is
        /// selected.
        /// </summary>
        Transform mCameraForActionPaletteTrs;
        public Transform CameraForActionPaletteTrs
            => (mCameraForActionPaletteTrs == null)
                ? (mCameraForActionPaletteTrs = transform.Find("ViewportCameraForActionPalette"))
                : mCameraForActionPaletteTrs;

        /// <summary>
        /// Dropdown menu to configure this viewport.
        /// </summary>
        DropDownList dropdownListForCamera;

        /// <summary>
        /// UIWidget anchored on above border.
        /// </summary>
        UIWidget mHorizontalResizeBar_UIWidget;

        /// <summary>
        /// UIWidget anchored on section border.
        /// </summary>
        UIWidget mVerticalResizeBar_UIWidget;

        /// <summary>
        /// Background sprite of selected viewport.
        /// </summary>
        UISprite mBorder_Sprite;

        /// <summary>
        /// This viewport's camera.
        /// </summary>
        GameObject viewportCameraForActionPalette_go;

        /// <summary>
        /// The orbitcontrol script this viewport is using for controlling this viewport's camera.
        /// </summary>
        OrbitControl orbitControl;
        /// <summary>
        /// Set by getChildComponents. Provides the background, raycast and UI viewport cameras used
        /// for projection, picking and background color.
        /// </summary>
        public ViewportCameraRig ViewportCameraRig { get; private set; }
        /// <summary>
        /// Created at the end of Start, then disposed and cleared in OnDisable. Start runs
        /// reConfigure, and through it SetCameraOrientation, before the presenter exists, so
        /// SetCameraOrientation and OnHandleCompleteOpenModel check it for null.
        /// </summary>
        public ICameraOrientationCubePresenter CameraOrientationCubePresenter { get; private set; }

        #endregion

        /// <summary>
        /// UIWidget for parent viewport.
        /// </summary>
        UIWidget _parentUIWidget;

        /// <summary>
        /// Injected in Init. Tracks the current viewport and adds or removes panes by LocalIndex.
        /// </summary>
        ViewportsManager _viewportsManager;
        SignalBus _signalBus;
        /// <summary>
        /// Used for Paste through this injected instance. Copy and Cut go through the static
        /// IBuildModeCopyNPasteService.Instance.
        /// </summary>
        IBuildModeCopyNPasteService _buildModeCopyNPasteService;

        /// <summary>
        /// Update this viewport's camera mode - orthogonal or perspective.
        /// </summary>
        public void UpdateViewportCamera()
        {
            if (isOrthogonalViewMode)
            {
                // Set attribute for orthogonal view
                if (ViewportCameraRig == null)
                {
                    // Only the orthographic branch fills in the child references lazily. The
                    // perspective branch assumes getChildComponents has already run.
                    getChildComponents();
                }

                var cameras = ViewportCameraRig.Cameras;
                for (int i = 0; i < cameras.Count; i++)
                {
                    cameras[i].orthographic = true;
                }

                // In orthographic mode the UI viewport's fullSize follows a quarter of the orbit
                // distance, so a ZoomDistance of 800 gives 200. Start hooks this method to
                // onChangeZoom, so the size follows every zoom step.
                ViewportCameraRig.UIViewport.fullSize = orbitControl.ZoomDistance / 4f;

                // The action-palette camera is switched to the same projection as the rig cameras.
                viewportCameraForActionPalette_go.GetComponent<Camera>().orthographic = true;
            }
            else
            {
                // Set attribute for perspective view
                var cameras = ViewportCameraRig.Cameras;
                for (int i = 0; i < cameras.Count; i++)
                {
                    cameras[i].orthographic = false;
                }

                // The action-palette camera follows the rig back to perspective. In this branch
                // fullSize is left as it was.
                viewportCameraForActionPalette_go.GetComponent<Camera>().orthographic = false;
            }
        }

        /// <summary>
        /// Zoom in.
        /// It is fired when mouse scroll up event detected in this viewport.
        /// </summary>
        public void zoomIn()
        {
            // Each scroll-up step shortens the orbit distance by 20%, so 100 becomes 80. One step
            // in and one step out do not cancel: 100 → 80 → 96.
            const float magnitude = 0.8f;

            orbitControl.ZoomDistance *= magnitude;
            orbitControl.IsNeedToSetTransform = true;
        }

        /// <summary>
        /// Zoom out.
        /// It is fired when mouse scroll down event detected in this viewport.
        /// </summary>
        public void zoomOut()
        {
            // Each scroll-down step lengthens the distance by 20%, so 100 becomes 120. One step
            // out and one step in give 100 → 120 → 96.
            const float magnitude = 1.2f;

            orbitControl.ZoomDistance *= magnitude;
            orbitControl.IsNeedToSetTransform = true;
        }
        
        /// <summary>
        /// Zoom to fit with given bounds.
        /// </summary>
        void ZoomToFitWithBounds(ModelBoundsUpdatedSignal signal)
        {
            // Handler for ModelBoundsUpdatedSignal. The signal's world bounds are eased into view
            // and the view only ever zooms out.
            Bounds worldBound = signal.Bounds;

            // The first camera in the UI camera list projects the viewport's topLeft and
            // bottomRight markers into screen pixels. These give the pane's center and its size on
            // screen.
            Camera uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            UIViewport uiViewCam = ViewportCameraRig.UIViewport;
            Camera viewportCamera = uiViewCam.GetComponent<Camera>();

            Vector3 topleftScreenPoint = uiCamera.WorldToScreenPoint(uiViewCam.topLeft.position);
            Vector3 bottomRightScreenPoint = uiCamera.WorldToScreenPoint(uiViewCam.bottomRight.position);

            Vector3 viewportCenter = new Vector3((topleftScreenPoint.x + bottomRightScreenPoint.x) / 2f,
                (topleftScreenPoint.y + bottomRightScreenPoint.y) / 2f, 0);
            // Height is top minus bottom because screen y grows upward. This keeps both sizes
            // positive for a normally placed pane.
            Vector3 viewportSize = new Vector3(bottomRightScreenPoint.x - topleftScreenPoint.x,
                topleftScreenPoint.y - bottomRightScreenPoint.y, 0);

            // Move the camera target towards the center of the bounds.
            Vector3 currentTargetPos = orbitControl.TargetPos;
            Vector3 boundsCenter = worldBound.center;
            Vector3 toBoundsCenter = boundsCenter - currentTargetPos;
            // The target moves at most 1000 world units per second. At 30 fps the cap is about
            // 33.3 units per call, so a center 50 units away is reached on the second call, which
            // snaps exactly.
            float maxTargetMove = 1000f * Time.deltaTime;

            // Once the remaining distance is below the cap, the target snaps to the center so it
            // cannot overshoot.
            if (toBoundsCenter.magnitude < maxTargetMove)
            {
                orbitControl.TargetPos = boundsCenter;
            }
            else
            {
                orbitControl.TargetPos = currentTargetPos + toBoundsCenter.normalized * maxTargetMove;
            }

            {
                Vector3 vertex;
                Vector3 bottomLeftPos = worldBound.min;
                Vector3 topRightPos = worldBound.max;

                Vector3[] edge = new Vector3[] { bottomLeftPos, topRightPos };

                float maxScreenPosHorizontalGap = 0;
                float maxScreenPosVerticalGap = 0;

                // Builds all eight corners of the box by choosing x, y and z independently from
                // min or max (2×2×2). It keeps the largest horizontal and vertical screen distance
                // of any corner from the pane center.
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        for (int k = 0; k < 2; k++)
                        {
                            vertex.x = edge[i].x;
                            vertex.y = edge[j].y;
                            vertex.z = edge[k].z;

                            Vector3 screenPos = viewportCamera.WorldToScreenPoint(vertex);

                            maxScreenPosHorizontalGap = Mathf.Max(maxScreenPosHorizontalGap,
                                Mathf.Abs(screenPos.x - viewportCenter.x));
                            maxScreenPosVerticalGap = Mathf.Max(maxScreenPosVerticalGap,
                                Mathf.Abs(screenPos.y - viewportCenter.y));
                        }
                    }
                }

                // Twice the largest half-extent divided by the pane size: 1 means the box just
                // fills the pane on that axis, and more than 1 means it overflows. A corner 600 px
                // right of center in an 800 px-wide pane gives 1200/800 = 1.5.
                float mayHorizontalZoomChange = (maxScreenPosHorizontalGap * 2f) / viewportSize.x;
                float mayVerticalZoomChange = (maxScreenPosVerticalGap * 2f) / viewportSize.y;
                var maxZoomChange = Mathf.Max(mayHorizontalZoomChange, mayVerticalZoomChange);
                // Zooming happens only when the box overflows, and by at most 1 + deltaTime per
                // call. At 60 fps a needed factor of 1.5 grows the distance by about 1.0167 per
                // signal. A box that already fits leaves the zoom alone, so this path never zooms
                // in.
                var zoomThreshold = (1 * Time.deltaTime);

                if (maxZoomChange > 1)
                {
                    if (maxZoomChange > (1 + zoomThreshold))
                    {
                        maxZoomChange = 1 + zoomThreshold;
                    }

                    orbitControl.ZoomDistance *= maxZoomChange;
                }
            }
        }


        /// <summary>
        /// Zoom to fit.
        /// </summary>
        public void zoomToFit(bool onlySelectedBricks = false)
        {
            // Only sets flags. Update starts the coroutine on a later frame once the active model
            // is fully loaded, so calls made before then merge into one run. A request made while
            // a fit is already running is cleared when that run finishes.
            isNeedZoomToFit = true;
            isZoomToFitOnlyForSelectedBricks = onlySelectedBricks;
        }

        /// <summary>
        /// Update moves a request from isNeedZoomToFit to isOnZoomToFit when it starts the
        /// coroutine. The coroutine clears all three flags at its end.
        /// </summary>
        bool isNeedZoomToFit; // flag indicating for zoom to fit.
        bool isOnZoomToFit; // flag indicating that zoomToFit is now going.
        bool isZoomToFitOnlyForSelectedBricks; // flag indicating that zoomToFit only considers the selection.

        /// <summary>
        /// Frames either the whole active model or the current selection. It repeatedly scales
        /// ZoomDistance until the farthest corner's screen ratio is within 5% of filling the pane,
        /// waiting one frame between steps so the cameras can move.
        /// </summary>
        IEnumerator zoomToFit_Co()
        {
            Camera uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            UIViewport uiViewportCam = ViewportCameraRig.UIViewport;
            Camera viewportCamera = uiViewportCam.GetComponent<Camera>();

            Vector3 topleftScreenPoint = uiCamera.WorldToScreenPoint(uiViewportCam.topLeft.position);
            Vector3 bottomRightScreenPoint = uiCamera.WorldToScreenPoint(uiViewportCam.bottomRight.position);

            Vector3 viewportCenter = new Vector3((topleftScreenPoint.x + bottomRightScreenPoint.x) / 2f,
                (topleftScreenPoint.y + bottomRightScreenPoint.y) / 2f, 0);
            Vector3 viewportSize = new Vector3(bottomRightScreenPoint.x - topleftScreenPoint.x,
                topleftScreenPoint.y - bottomRightScreenPoint.y, 0);

            // part stays null in the selection branch. The null checks at the end and in the
            // empty-model test rely on that.
            LDrawPart part = null;
            Vector3 vertex;
            Vector3[] vertices;

            if (isZoomToFitOnlyForSelectedBricks == false) {
                part = new LDrawPart() {
                    
                };
                // Attaching the active model to a temporary part yields its bounds vertices and
                // center. SetModelWithoutNotification(null) at the end detaches it again. The
                // orbit target jumps straight to the center here instead of easing as in
                // ZoomToFitWithBounds.
                part.SetModelWithoutNotification(_loadedFileService.LoadedFile.ActiveModel);

                vertices = part.GetBoundsVertices();
                Vector3 center = part.getCenter();

                orbitControl.TargetPos = center;
            }
            else {
                vertices = new Vector3[8];
                Bounds selectionBounds;

                // Selected bricks take precedence. The bounds of other selectables are used only
                // when no brick is selected.
                if (SelectionManager.Instance.SelectingCount > 0) {
                    selectionBounds = SelectionManager.Instance.GetBoundsOfSelectingBricks();
                }
                else {
                    selectionBounds = SelectionManager.Instance.GetBoundsOfSelectingSelectables();
                }

                // The eight corners of the selection box: center ± extents on each axis, in every
                // sign combination.
                vertices[0] = new Vector3(selectionBounds.center.x + selectionBounds.extents.x, 
                    selectionBounds.center.y + selectionBounds.extents.y, 
                    selectionBounds.center.z + selectionBounds.extents.z);
                vertices[1] = new Vector3(selectionBounds.center.x + selectionBounds.extents.x, 
                    selectionBounds.center.y + selectionBounds.extents.y, 
                    selectionBounds.center.z - selectionBounds.extents.z);
                vertices[2] = new Vector3(selectionBounds.center.x + selectionBounds.extents.x, 
                    selectionBounds.center.y - selectionBounds.extents.y, 
                    selectionBounds.center.z + selectionBounds.extents.z);
                vertices[3] = new Vector3(selectionBounds.center.x + selectionBounds.extents.x, 
                    selectionBounds.center.y - selectionBounds.extents.y, 
                    selectionBounds.center.z - selectionBounds.extents.z);

                vertices[4] = new Vector3(selectionBounds.center.x - selectionBounds.extents.x, 
                    selectionBounds.center.y + selectionBounds.extents.y, 
                    selectionBounds.center.z + selectionBounds.extents.z);
                vertices[5] = new Vector3(selectionBounds.center.x - selectionBounds.extents.x, 
                    selectionBounds.center.y + selectionBounds.extents.y, 
                    selectionBounds.center.z - selectionBounds.extents.z);
                vertices[6] = new Vector3(selectionBounds.center.x - selectionBounds.extents.x, 
                    selectionBounds.center.y - selectionBounds.extents.y, 
                    selectionBounds.center.z + selectionBounds.extents.z);
                vertices[7] = new Vector3(selectionBounds.center.x - selectionBounds.extents.x, 
                    selectionBounds.center.y - selectionBounds.extents.y, 
                    selectionBounds.center.z - selectionBounds.extents.z);
            }

            // A model with no sub-bricks gets a fixed distance of 800 instead of a fit.
            if (vertices == null || (part != null && part.AllSubBricks.Count == 0))
            {
                orbitControl.ZoomDistance = 800f;
            }
            else
            {
                // At most ten passes, one per frame. Each pass multiplies the distance by the
                // measured ratio, so 1.5 turns 400 into 600 and 0.5 halves it. The loop stops
                // early once the ratio lies strictly between 0.95 and 1.05.
                int iteration = 0;
                while (iteration < 10)
                {
                    iteration++;

                    float maxScreenPosHorizontalGap = 0;
                    float maxScreenPosVerticalGap = 0;

                    foreach (Vector3 tempVertex in vertices)
                    {
                        vertex = tempVertex;
                        Vector3 screenPos = viewportCamera.WorldToScreenPoint(vertex);

                        maxScreenPosHorizontalGap = Mathf.Max(maxScreenPosHorizontalGap,
                            Mathf.Abs(screenPos.x - viewportCenter.x));
                        maxScreenPosVerticalGap = Mathf.Max(maxScreenPosVerticalGap,
                            Mathf.Abs(screenPos.y - viewportCenter.y));
                    }

                    float mayHorizontalZoomChange = (maxScreenPosHorizontalGap * 2f) / viewportSize.x;
                    float mayVerticalZoomChange = (maxScreenPosVerticalGap * 2f) / viewportSize.y;

                    var maxZoomChange = Mathf.Max(mayHorizontalZoomChange, mayVerticalZoomChange);
                    if (maxZoomChange > 0.95f && maxZoomChange < 1.05f)
                    {
                        break;
                    }

                    orbitControl.ZoomDistance *= maxZoomChange;
                    // Refreshes the orthographic size from the new distance, so the next pass
                    // projects the corners with the updated camera.
                    UpdateViewportCamera();

                    // Waits one frame so the cameras take their new transform before the corners
                    // are projected again.
                    yield return null;
                }
            }

            // Set after the loop, including after an early break or the fixed-distance case.
            orbitControl.IsNeedToSetTransform = true;

            if (part != null) {
                part.SetModelWithoutNotification(null);
            }
            // Clearing all flags also drops any zoomToFit call made while this run was in
            // progress.
            isOnZoomToFit = false;
            isNeedZoomToFit = false;
            isZoomToFitOnlyForSelectedBricks = false;
        }

        /// <summary>
        /// Get this viewport's camera background color.
        /// </summary>
        /// <returns></returns>
        public Color GetBackgroundColor()
        {
            return ViewportCameraRig.BackgroundCamera.backgroundColor;
        }

        /// <summary>
        /// Reconfigure this viewport's background color.
        /// </summary>
        public void reConfigureBackgroundColor()
        {
            ViewportCameraRig.BackgroundCamera.backgroundColor = Preferences.Instance.Appearance.Data.BackGroundColor;
        }

        /// <summary>
        /// Reconfigure this viewport's background color, with input given.
        /// </summary>
        public void reConfigureBackgroundColor(Color color)
        {
            ViewportCameraRig.BackgroundCamera.backgroundColor = color;
        }

        /// <summary>
        /// Reconfigure this viewport's camera projection, background color, and size.
        /// </summary>
        public void reConfigure()
        {
            ViewportCameraRig.BackgroundCamera.backgroundColor = Preferences.Instance.Appearance.BackGroundColor.Value;
            transform.localScale = Vector3.one;

            // Position, split sizes and camera orientation are all read from the layout
            // preferences at LocalIndex. Start also hooks this method to the parent's
            // onUpdateParentAnchors, so it runs again whenever the parent re-anchors.
            var viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;

            Position = viewportsLayoutInfo.Positions[LocalIndex];
            splitPosX = viewportsLayoutInfo.SplitPosX;
            splitPosY = viewportsLayoutInfo.SplitPosY;

            var cameraOrientationInfo = viewportsLayoutInfo.CameraOrientations[LocalIndex];
            // Reapplying the stored orientation also resets the projection and the dropdown icon.
            // SetCameraOrientation writes to the preferences only when the value differs, so here
            // it usually leaves them unchanged.
            SetCameraOrientation(cameraOrientationInfo);

            // The widget follows the parent's edges through absolute pixel offsets, which are
            // updated whenever the parent anchors update.
            viewport_Widget.SetAnchor(transform.parent);
            viewport_Widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;

            // verticalResizeBarUIDragResize comes from the horizontal bar widget and
            // sectionBarUIDragResize from the vertical one. The cases below refer to them by these
            // variable names.
            var verticalResizeBarUIDragResize = mHorizontalResizeBar_UIWidget.GetComponent<UIDragResize>();
            var sectionBarUIDragResize = mVerticalResizeBar_UIWidget.GetComponent<UIDragResize>();

            _parentUIWidget = transform.parent.GetComponent<UIWidget>();

            // Offsets are measured from the parent's edges. With a 1000×600 parent and splitPosX
            // 400, a Left pane gets rightAnchor −600 and is 400 wide, while a Right pane gets
            // leftAnchor 400 and is 600 wide.
            switch (Position)
            {
                // The pane fills the whole parent, so both resize bars and the border are hidden.
                case ViewportsLayoutInfo.ViewportLayoutT.Single:
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(false);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    viewport_Widget.UpdateAnchors();

                    break;

                // Only the vertical bar is shown. Its drag width runs from 100 to parent width −
                // 100, so 100..900 for a 1000 px parent. Its min and max height are both pinned at
                // splitPosY, so dragging changes only the width.
                case ViewportsLayoutInfo.ViewportLayoutT.Left:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = -(_parentUIWidget.width - splitPosX);
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    viewport_Widget.UpdateAnchors();

                    mBorder_Sprite.UpdateAnchors();

                    sectionBarUIDragResize.minWidth = 100;
                    sectionBarUIDragResize.maxWidth = _parentUIWidget.width - 100;

                    sectionBarUIDragResize.minHeight = splitPosY;
                    sectionBarUIDragResize.maxHeight = splitPosY;

                    break;

                // Both bars are shown. The pane is splitPosX wide and, through the bottom offset
                // of parent height − splitPosY, splitPosY tall. The horizontal bar's width is
                // pinned at splitPosX and its height can range from 100 to parent height − 100.
                case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(true);
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = -(_parentUIWidget.width - splitPosX);
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = _parentUIWidget.height - splitPosY;
                    viewport_Widget.UpdateAnchors();

                    mBorder_Sprite.UpdateAnchors();

                    sectionBarUIDragResize.minWidth = 100;
                    sectionBarUIDragResize.maxWidth = _parentUIWidget.width - 100;

                    sectionBarUIDragResize.minHeight = splitPosY;
                    sectionBarUIDragResize.maxHeight = splitPosY;

                    verticalResizeBarUIDragResize.minWidth = splitPosX;
                    verticalResizeBarUIDragResize.maxWidth = splitPosX;

                    verticalResizeBarUIDragResize.minHeight = 100;
                    verticalResizeBarUIDragResize.maxHeight = _parentUIWidget.height - 100;

                    break;

                // The top offset of −splitPosY leaves a height of parent height − splitPosY, so
                // 350 for a 600 px parent with splitPosY 250. The vertical bar's height is pinned
                // to that value.
                case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = -(_parentUIWidget.width - splitPosX);
                    viewport_Widget.topAnchor.absolute = -splitPosY;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    viewport_Widget.UpdateAnchors();

                    mBorder_Sprite.UpdateAnchors();

                    sectionBarUIDragResize.minWidth = 100;
                    sectionBarUIDragResize.maxWidth = _parentUIWidget.width - 100;

                    sectionBarUIDragResize.minHeight = _parentUIWidget.height - splitPosY;
                    sectionBarUIDragResize.maxHeight = _parentUIWidget.height - splitPosY;

                    break;

                // No resize bars are shown. The pane spans from splitPosX to the right edge at
                // full height.
                case ViewportsLayoutInfo.ViewportLayoutT.Right:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = splitPosX;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = 0;

                    mBorder_Sprite.UpdateAnchors();
                    viewport_Widget.UpdateAnchors();

                    break;

                // The horizontal bar uses a BottomRight pivot. Its width is pinned at this pane's
                // width, parent width − splitPosX, and its height can range from 100 to parent
                // height − 100.
                case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(true);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = splitPosX;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = _parentUIWidget.height - splitPosY;
                    viewport_Widget.UpdateAnchors();

                    mBorder_Sprite.UpdateAnchors();

                    verticalResizeBarUIDragResize.pivot = UIWidget.Pivot.BottomRight;

                    verticalResizeBarUIDragResize.minWidth = (_parentUIWidget.width - splitPosX);
                    verticalResizeBarUIDragResize.maxWidth = (_parentUIWidget.width - splitPosX);

                    verticalResizeBarUIDragResize.minHeight = 100;
                    verticalResizeBarUIDragResize.maxHeight = _parentUIWidget.height - 100;

                    break;

                // The vertical bar is shown, but no drag limits are set for it in this case.
                case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = splitPosX;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = -splitPosY;
                    viewport_Widget.bottomAnchor.absolute = 0;

                    mBorder_Sprite.UpdateAnchors();

                    viewport_Widget.UpdateAnchors();

                    break;
            }

            // Update anchors of all descendents in this viewport's hierarchy.
            foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
            {
                // Descendant widgets anchored to this one must be refreshed after its offsets
                // change.
                widget.UpdateAnchors();
            }
        }

        /// <summary>
        /// The reverse of reConfigure: it turns this widget's size after a drag back into split
        /// positions. A LeftBottom pane 250 px tall in a 600 px parent gives splitPosY 350. Single,
        /// Right and RightBottom have no case here and never write back.
        /// </summary>
        void UpdateAnchors()
        {
            var viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
            var selfWidget = GetComponent<UIWidget>();
            _parentUIWidget = transform.parent.GetComponent<UIWidget>();

            switch (Position)
            {
                case ViewportsLayoutInfo.ViewportLayoutT.Left:
                    // A single-row left pane has no height split, so splitPosY is kept from the
                    // preferences.
                    splitPosX = selfWidget.width;
                    splitPosY = viewportsLayoutInfo.SplitPosY;
                    break;

                case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                    splitPosX = selfWidget.width;
                    splitPosY = selfWidget.height;
                    break;

                case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                    splitPosX = selfWidget.width;
                    splitPosY = _parentUIWidget.height - selfWidget.height;
                    break;

                case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                    splitPosX = _parentUIWidget.width - selfWidget.width;
                    splitPosY = selfWidget.height;
                    break;
            }

            if (Position == ViewportsLayoutInfo.ViewportLayoutT.Left ||
                Position == ViewportsLayoutInfo.ViewportLayoutT.LeftTop ||
                Position == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom ||
                Position == ViewportsLayoutInfo.ViewportLayoutT.RightTop)
            {
                // The new sizes go into the layout info object before the signal fires, so
                // handlers of ViewportLayoutChangedSignal read the updated values.
                viewportsLayoutInfo.SplitPosX = splitPosX;
                viewportsLayoutInfo.SplitPosY = splitPosY;

                _signalBus.Fire<ViewportLayoutChangedSignal>();
            }
        }


        #region Selection

        /// <summary>
        /// Sets the toggle, then mirrors the state on the border color, the camera dropdown, the
        /// lock button and the action-palette camera. The lazy child lookup covers calls that
        /// arrive before Start.
        /// </summary>
        public void setSelected(bool isSelected)
        {
            var uiToggle = GetComponent<UIToggle>();
            uiToggle.Set(isSelected);

            if (mBorder_Sprite == null)
            {
                getChildComponents();
            }

            dropdownListForCamera.gameObject.SetActive(isSelected);
            m_Button_Lock.gameObject.SetActive(isSelected);

            CameraForActionPaletteTrs.gameObject.SetActive(isSelected);

            if (isSelected)
            {
                mBorder_Sprite.color = selectingColor;

                // The guard assigns the manager's current viewport only when it changes.
                if (_viewportsManager.CurrentViewport != this)
                {
                    _viewportsManager.CurrentViewport = this;
                }
            }
            else
            {
                mBorder_Sprite.color = defaultcolor;
            }
        }

        /// <summary>
        /// Hooked to the UIToggle's onChange in Start. Unlike setSelected, it changes only the
        /// border color and sets CurrentViewport without a guard. The dropdown and lock button
        /// visibility stay as they were.
        /// </summary>
        private void OnToggleChange()
        {
            if (mBorder_Sprite == null)
            {
                getChildComponents();
            }
            
            if (GetComponent<UIToggle>().value == true)
            {
                mBorder_Sprite.color = selectingColor;
                _viewportsManager.CurrentViewport = this;

            }
            else
            {
                mBorder_Sprite.color = defaultcolor;
            }
        }

        #endregion

        /// <summary>
        /// Order matters. The manager removes the slot while LocalIndex is still valid. Then the
        /// current viewport is cleared if it was this one, LocalIndex is marked −1, and the
        /// GameObject is destroyed, which in Unity runs OnDisable.
        /// </summary>
        void OnClickCloseButton(GameObject obj)
        {
            _viewportsManager.RemoveViewport(LocalIndex);

            if (_viewportsManager.CurrentViewport == this)
            {
                _viewportsManager.CurrentViewport = null;
            }

            LocalIndex = -1;

            Destroy(gameObject);
        }


        #region Camera Orientation

        public void SetCameraOrientation(CameraOrientation orientation)
        {
            // The orbit angles are applied before anything else, so the cube sync at the end reads
            // the new TargetRotation.
            orbitControl.setFromPosByCameraOrientation(orientation);

            var viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
            // The layout info is written back through the ViewportsLayoutInfo setter only when the
            // orientation differs from the stored one.
            if (viewportsLayoutInfo.CameraOrientations[LocalIndex] != orientation)
            {
                viewportsLayoutInfo.CameraOrientations[LocalIndex] = orientation;
                Preferences.Instance.ViewportsLayoutInfo = viewportsLayoutInfo;
            }

            string cameraOrientationString = null;

            // Chooses the dropdown icon by sprite name. Only Perspective and Orthogonal change
            // isPerspectiveDefault, and an orientation without a case leaves the icon unchanged.
            switch (orientation)
            {
                case CameraOrientation.Front:
                    cameraOrientationString = "front view";
                    break;
                case CameraOrientation.Back:
                    cameraOrientationString = "back view";
                    break;
                case CameraOrientation.Left:
                    cameraOrientationString = "left view";
                    break;
                case CameraOrientation.Right:
                    cameraOrientationString = "right view";
                    break;
                case CameraOrientation.Top:
                    cameraOrientationString = "top view";
                    break;
                case CameraOrientation.Bottom:
                    cameraOrientationString = "bottom view";
                    break;
                case CameraOrientation.Perspective:
                    cameraOrientationString = "camera";
                    isPerspectiveDefault = true;
                    break;
                case CameraOrientation.Orthogonal:
                    cameraOrientationString = "orthogonal view";
                    isPerspectiveDefault = false;
                    break;
            }

            if (cameraOrientationString != null)
            {
                dropdownListForCamera.SetSpriteByName(cameraOrientationString);
            }

            // Only Perspective uses a perspective projection. Front, Top and the other fixed views
            // are orthographic, just like Orthogonal.
            IsOrthogonalViewMode = (orientation != CameraOrientation.Perspective);

            // The presenter is null during Start's reConfigure and after OnDisable.
            if (CameraOrientationCubePresenter != null)
            {
                CameraOrientationCubePresenter.CameraRotation = orbitControl.TargetRotation;
            }
        }
        #endregion

        #region Menu Selection
        
        /// <summary>
        /// Dropdown items are matched by GameObject name. "Free" and "Orthogonal" are literals with
        /// no constant. The dropdown is closed afterwards even when the name matches nothing.
        /// </summary>
        void OnCameraOrientationSelected(SBMenuItem item)
        {
            switch (item.name)
            {
                case "Free":
                    SetCameraOrientation(CameraOrientation.Perspective);
                    break;
                case k_ContextMenuString_Front:
                    SetCameraOrientation(CameraOrientation.Front);
                    break;
                case k_ContextMenuString_Back:
                    SetCameraOrientation(CameraOrientation.Back);
                    break;
                case k_ContextMenuString_Left:
                    SetCameraOrientation(CameraOrientation.Left);
                    break;
                case k_ContextMenuString_Right:
                    SetCameraOrientation(CameraOrientation.Right);
                    break;
                case k_ContextMenuString_Top:
                    SetCameraOrientation(CameraOrientation.Top);
                    break;
                case k_ContextMenuString_Bottom:
                    SetCameraOrientation(CameraOrientation.Bottom);
                    break;
                case "Orthogonal":
                    SetCameraOrientation(CameraOrientation.Orthogonal);
                    break;
            }

            OnPopUpMenuCanceled();
        }

        #endregion

        /// <summary>
        /// Hooked to orbitControl.onChangeRotation. Orbiting out of a fixed view switches to the
        /// last free mode: from Top with isPerspectiveDefault true the pane becomes Perspective. A
        /// pane already in Perspective re-selects Perspective on every rotation.
        /// </summary>
        void OnChangeCameraRotation()
        {
            CameraOrientation viewportOrientation = Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex];

            if (isPerspectiveDefault && viewportOrientation != CameraOrientation.Orthogonal)
            {
                SetCameraOrientation(CameraOrientation.Perspective);
            }
            else if (!isPerspectiveDefault && viewportOrientation != CameraOrientation.Perspective)
            {
                SetCameraOrientation(CameraOrientation.Orthogonal);
            }
        }

        #region PopUpMenu Selection Related

        /// <summary>
        /// This method is called after user had selected a context menu item.
        /// </summary>
        void OnPopUpMenuItemWithHistorySelected(List<SBMenuItem> menuItemList)
        {
            // An empty or missing history is ignored.
            if (menuItemList == null || menuItemList.Count == 0)
            {
                return;
            }

            // The history runs from the chosen leaf (first) to the top-level entry (last).
            // Top-level actions are matched on lastItem, while Submodel, Align, Orientation and
            // Reference Image read their leaf from firstItem. For an item without a submenu, both
            // are the same entry.
            var firstItem = menuItemList[0];
            var lastItem = menuItemList[menuItemList.Count - 1];

            switch(lastItem.OriginalText){
            	case k_ContextMenuString_Front:
            		SetCameraOrientation(CameraOrientation.Front);
		            break;
	            case k_ContextMenuString_Back:
		            SetCameraOrientation(CameraOrientation.Back);
		            break;
	            case k_ContextMenuString_Left:
		            SetCameraOrientation(CameraOrientation.Left);
		            break;
	            case k_ContextMenuString_Right:
		            SetCameraOrientation(CameraOrientation.Right);
		            break;
	            case k_ContextMenuString_Top:
		            SetCameraOrientation(CameraOrientation.Top);
		            break;
	            case k_ContextMenuString_Bottom:
		            SetCameraOrientation(CameraOrientation.Bottom);
		            break;

	            case k_ContextMenuString_AddViewport:
		            _viewportsManager.AddNewViewport(LocalIndex);
		            break;

	            case k_ContextMenuString_DeleteViewport:
		            OnClickCloseButton(gameObject);
		            break;

	            case k_ContextMenuString_Copy:
		            IBuildModeCopyNPasteService.Instance.Copy();
		            break;

	            case k_ContextMenuString_Cut:
		            IBuildModeCopyNPasteService.Instance.Cut();
		            break;

	            case k_ContextMenuString_Paste:
		            // Pastes with an offset from the clipboard center to the point that was under
		            // the cursor when the menu opened. On success SelectingList[0] becomes the
		            // dragged brick, with start, brick and pointing positions all set to its
		            // position, so the drag starts with zero offset.
		            if (_buildModeCopyNPasteService.Paste(
			                GetComponent<Viewport_BrickControl>().HitPosForPopUpMenu -
			                _buildModeCopyNPasteService.CenterPos))
		            {
			            SelectionManager.Instance.DraggingBrick = SelectionManager.Instance.SelectingList[0];
			            SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
			            SelectionManager.Instance.StartBrickPosInWorld =
				            SelectionManager.Instance.DraggingBrick.Position;
			            SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.StartHitPosInWorld;
			            SelectionManager.Instance.IsOnDraggingBrick = true;
			            SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
		            }

		            break;

	            case k_ContextMenuString_Delete:
		            // Bricks and reference images are removed in two steps. The undo type of the
		            // second step depends on the first: SaveCheckpoint when bricks were removed,
		            // Save otherwise.
		            var hasRemovedBricks = BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);

		            var referenceImagesToRemove = SelectionManager.Instance.SelectingListSelectables
			            .OfType<ReferenceImage>();
		            
		            ReferenceImageService.Instance.RemoveReferenceImages(referenceImagesToRemove,
			            hasRemovedBricks ? UndoType.SaveCheckpoint : UndoType.Save);
		            break;

	            case k_ContextMenuString_Merge:
		            global::PriviNex.PartUtils.SplitMergeManager.Instance.Merge();
		            break;

	            case k_ContextMenuString_Split:
		            global::PriviNex.PartUtils.SplitMergeManager.Instance.Split();
		            break;

	            case k_ContextMenuString_Replace:
		            BuildingPalettePanel.Current.ShowReplaceMode();
		            break;

	            case k_ContextMenuString_Hide:
		            // Same two-step pattern as Delete: the hide of the other selectables uses
		            // SaveCheckpoint only when bricks were hidden.
		            var hasHiddenBricks = BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);
		            SelectableHidingService.Instance.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables, true,
			            hasHiddenBricks ? UndoType.SaveCheckpoint : UndoType.Save);
		            break;

	            case k_ContextMenuString_Lock:
		            HandleLock();
		            break;

	            case k_ContextMenuString_ReferenceImage:
		            HandleReferenceImageSubMenu(firstItem.OriginalText);
		            break;

	            case k_ContextMenuString_Overlay:
		            HandleOverlay();
		            break;

	            case k_ContextMenuString_PanToCursor:
		            if (MenuHandler.Current != null) {
			            // Uses the current viewport's hit point from when the menu opened. Nothing
			            // happens when no MenuHandler is active.
			            MenuHandler.Current.HandleSetAsOrigin(orbitControl, _viewportsManager.CurrentViewport.ViewportBrickControl.HitPosForPopUpMenu, null);
		            }
		            break;

	            case k_ContextMenuString_Move:
		            _actionPaletteService.ActivateMoveTool();
		            break;

	            case k_ContextMenuString_ResetCameraOrigin:
		            // Requests a fit of the whole active model, with the default
		            // onlySelectedBricks false.
		            zoomToFit();
		            break;

	            // The leaf names the target palette. If the leaf is the "Add To Palette" entry
	            // itself, the handler returns. A leaf with an empty mValue is an existing palette
	            // looked up by its text; otherwise only the "New Palette..." leaf is handled.
	            case k_ContextMenuString_AddToPalette:
		            // regards name of submenu as the name of the palette
					if (firstItem == lastItem) return;
					
					if (MenuHandler.Current == null)
						break;
		            
		            if (string.IsNullOrEmpty(firstItem.mValue))
		            {
			            var palette = PaletteDataBase.Instance.GetPalette(firstItem.OriginalText);
			            
			            // Submodel palettes go through the submodel folder route and palettes
			            // flagged for colored bricks through the plain add. Any other palette
			            // first asks for confirmation, then adds with forceToStoreColoredBricks
			            // false.
			            if (palette.IsASubmodelPalette)
			            {
				            MenuHandler.Current.HandleAddSelectedBricksToSubmodelFolder(palette);
			            }
			            else if (palette.IsHavingColoredBricks)
			            {
				            MenuHandler.HandleAddSelectedBricksToFolder(palette);
			            }
			            else
			            {
				            YesNoWindow.Instantiate(
					            "You are trying to add colored bricks into a non-colored palette. Color information will be lost. \nDo you really sure to add it?",
					            "Warnning",
					            "Okay",
					            "Cancel"
				            ).OnSubmit += (bool isYes) =>
			                 {
				                 if (isYes)
					                 MenuHandler.HandleAddSelectedBricksToFolder(palette,
						                 forceToStoreColoredBricks: false);
			                 };
			            }
		            }
		            else if (firstItem.OriginalText.Equals("New Palette..."))
		            {
			            string defaultName = "Custom Palette 1";
			            // Picks the first free default name: it tries "Custom Palette 1", then 2,
			            // 3 and so on until IsNewPaletteName accepts one. With 1 and 2 taken, the
			            // loop yields "Custom Palette 3".
			            for (int i = 2; !PaletteDataBase.Instance.IsNewPaletteName(defaultName); defaultName = "Custom Palette " + (i++))
			            { }

			            var newPaletteWindow = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette",
				            defaultName);

			            // The same name check also validates names typed into the window.
			            newPaletteWindow.textChecker = PaletteDataBase.Instance.IsNewPaletteName;

			            // The palette is created only when the window submits. A submodel palette
			            // has its flags set and the database notified before bricks are added. A
			            // normal palette is passed on with no flag changes.
			            newPaletteWindow.onSubmit += (string newName, CreateNewPaletteWindow.PaletteTypeT type) =>
			            {
				            var newPalette = PaletteDataBase.Instance.CreateNewPalette(newName);

				            if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
				            {
					            newPalette.IsASubmodelPalette = true;
					            newPalette.IsHavingColoredBricks = false;

					            PaletteDataBase.Instance.NotifyPaletteDataBaseChanged();
					            MenuHandler.Current.HandleAddSelectedBricksToSubmodelFolder(newPalette);
				            }
				            else
				            {
					            MenuHandler.HandleAddSelectedBricksToFolder(newPalette);
				            }
			            };
		            }
		            break;

	            case k_ContextMenuString_Submodel:
		            // Leaf labels are translated into MenuHandler command strings. An unknown leaf
		            // does nothing.
		            switch (firstItem.OriginalText)
		            {
			            case k_ContextMenuString_Submodel_View:
				            MenuHandler.Current.handleMenuSelection("View Submodel");
				            break;
			            case k_ContextMenuString_Submodel_Create:
				            MenuHandler.Current.handleMenuSelection("Create into Submodel");
				            break;
			            case k_ContextMenuString_Submodel_Edit:
				            MenuHandler.Current.handleMenuSelection("Edit Submodel");
				            break;
			            case k_ContextMenuString_Submodel_Release:
				            MenuHandler.Current.handleMenuSelection("Release Submodel");
				            break;
			            case k_ContextMenuString_Submodel_Unlink:
				            MenuHandler.Current.handleMenuSelection("Unlink Submodel");
				            break;
		            }
		            break;

	            case k_ContextMenuString_Align:
		            // Reuses the keyboard alignment handler, so context-menu alignment behaves
		            // like the shortcuts.
		            switch (firstItem.OriginalText)
		            {
			            case k_ContextMenuString_Align_Left:
				            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_LEFT);
				            break;
			            case k_ContextMenuString_Align_Right:
				            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_RIGHT);
				            break;
			            case k_ContextMenuString_Align_Front:
				            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_FRONT);
				            break;
			            case k_ContextMenuString_Align_Back:
				            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_BACK);
				            break;
			            case k_ContextMenuString_Align_Top:
				            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_TOP);
				            break;
			            case k_ContextMenuString_Align_Bottom:
				            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcut.ALIGN_BOTTOM);
				            break;
		            }
		            break;

	            case k_ContextMenuString_Orientation:
		            // Rotations reuse the arrow-key mapping: CW uses LeftArrow, CCW RightArrow,
		            // Flip 90' UpArrow and Flip -90' DownArrow. Each key is turned into an axis
		            // relative to this pane's raycast camera, so the result depends on the view
		            // direction.
		            switch (firstItem.OriginalText)
		            {
			            case k_ContextMenuString_Orientation_RotateCW:
				            BelleMexWrapper.Instance.RotateModelOrientation(
					            KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.LeftArrow,
						            ViewportCameraRig.RaycastCamera.transform));
				            break;

			            case k_ContextMenuString_Orientation_RotateCCW:
				            BelleMexWrapper.Instance.RotateModelOrientation(
					            KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.RightArrow,
						            ViewportCameraRig.RaycastCamera.transform));
				            break;

			            case k_ContextMenuString_Orientation_Flip90:
				            BelleMexWrapper.Instance.RotateModelOrientation(
					            KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow,
						            ViewportCameraRig.RaycastCamera.transform));
				            break;

			            case k_ContextMenuString_Orientation_FlipN90:
				            BelleMexWrapper.Instance.RotateModelOrientation(
					            KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.DownArrow,
						            ViewportCameraRig.RaycastCamera.transform));
				            break;
		            }
		            break;
            }
        }

        #endregion

        #region ReferenceImage Menu

        /// <summary>
        /// Toggles overlay on every selected reference image together, based on the first image's
        /// state: if the first is off, all are turned on. First() needs at least one selected
        /// reference image.
        /// </summary>
        void HandleOverlay()
        {
            var referenceImages = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>();
            var imageToObserve = referenceImages.First();

            ReferenceImageService.Instance.SetReferenceImageOverlay(referenceImages, !imageToObserve.IsOverlay,
                UndoType.Save);
        }

        /// <summary>
        /// Decides from the first selectable. Locking while the explanation preference is on opens
        /// the dialog instead. Otherwise every selected item is set to the opposite of the first
        /// one's state. Afterwards, if the first item is locked, locked items are removed from the
        /// selection.
        /// </summary>
        void HandleLock()
        {
            var selectableToObserve = SelectionManager.Instance.SelectingListSelectables[0];
            if (!selectableToObserve.IsLocked && _referenceImagePreferences.ShowLockExplanation.Value)
            {
                _lockReferenceImageDialogFactory.Create(SelectionManager.Instance.SelectingListSelectables);
            }
            else
            {
                SelectableHidingService.Instance.SetSelectablesLocked(SelectionManager.Instance.SelectingListSelectables, !selectableToObserve.IsLocked, UndoType.Save);
            }

            if (selectableToObserve.IsLocked)
            {
                DeselectLockedSelectables();
            }
        }

        /// <summary>
        /// Hands the first selected selectable to the scale tool. It does nothing when nothing is
        /// selected.
        /// </summary>
        void HandleScale()
        {
            if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
            {
                ScaleTool.Instance.TargetObject = SelectionManager.Instance.SelectingListSelectables[0];
            }
        }

        /// <summary>
        /// This method is for handling reference image related action
        /// </summary>
        /// <param name="command"></param>
        void HandleReferenceImageSubMenu(string command)
        {
            // Leaf commands under "Reference Image". Overlay and Lock share the handlers used by
            // the top-level entries.
            switch (command)
            {
                case k_ContextMenuString_Overlay:
                    HandleOverlay();
                    break;
                case k_ContextMenuString_Lock:
                    HandleLock();
                    break;
                case k_ContextMenuString_Scale:
                    HandleScale();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Hooked to the context menu's cancel. Locked items are cleared from the selection only
        /// when the item under the pointer is locked.
        /// </summary>
        void DeselectLockedSelectablesIfHovering()
        {
            if (SelectionManager.Instance.PointingBrickInfo.PointingSelectable?.IsLocked == true)
            {
                DeselectLockedSelectables();
            }
        }

        void DeselectLockedSelectables()
        {
            // Pointing info is reset before locked items are removed. ToList copies the filtered
            // items so RemoveFromSelection can change the selection list during the loop.
            SelectionManager.Instance.PointingBrickInfo = default;

            foreach (var selectable in SelectionManager.Instance.SelectingListSelectables.Where(s => s.IsLocked)
                .ToList())
            {
                SelectionManager.Instance.RemoveFromSelection(selectable);
            }
        }

        #region Viewport Controls

        void OnClickAddViewport()
        {
            // The popup list is hidden before the manager adds the new pane.
            dropdownListForCamera.GetComponent<SBPopupListRoot>().Hide();

            _viewportsManager.AddNewViewport(LocalIndex);
        }

        /// <summary>
        /// Handle close viewport request. It'll force close
        /// </summary>
        void OnClickRemoveViewport()
        {
            dropdownListForCamera.GetComponent<SBPopupListRoot>().Hide();

            OnClickCloseButton(this.gameObject);
        }
        
        #endregion

        private void OnPopUpMenuCanceled()
        {
            // Closes the dropdown by clearing its toggle. The null check covers calls made before
            // Start.
            if (dropdownListForCamera != null)
            {
                dropdownListForCamera.GetComponent<UIToggle>().value = false;
            }
        }

        /// <summary>
        /// Runs for both PrepareActiveModelChanged and FileLoadingSignal. It saves the orbit state
        /// and projection of the model about to be replaced into its dictionary entry, creating the
        /// entry on first use, for OnHandleCompleteOpenModel to restore later.
        /// </summary>
        private void OnHandlePrepareOpenLDrawFile()
        {
            var loadedFile = _loadedFileService.LoadedFile;

            // Save camera properties before zoom to fit.
            if (loadedFile != null && loadedFile.ActiveModel != null)
            {
                CameraControlInfo oldCameraControlInfo;
                if (modelToCameraControlInfoDic.TryGetValue(loadedFile.ActiveModel, out oldCameraControlInfo) == false)
                {
                    oldCameraControlInfo = new CameraControlInfo();
                    modelToCameraControlInfoDic.Add(loadedFile.ActiveModel, oldCameraControlInfo);
                }
                else if (oldCameraControlInfo == null)
                {
                    oldCameraControlInfo = new CameraControlInfo();
                    modelToCameraControlInfoDic.Add(loadedFile.ActiveModel, oldCameraControlInfo);
                }

                // exportTo writes into the info object held by the dictionary, so the entry is
                // updated in place.
                orbitControl.exportTo(oldCameraControlInfo);
                oldCameraControlInfo.IsOrthographicMode = isOrthogonalViewMode;
            }
        }

        /// <summary>
        /// Runs for both ActiveModelChanged and FileFullyLoadedSignal. Priority: a saved dictionary
        /// entry first; then, for the file's first model only, this pane's camera from the
        /// recently-opened list; otherwise an orbit reset and zoom-to-fit, skipped while a fit is
        /// running.
        /// </summary>
        private void OnHandleCompleteOpenModel()
        {
            LDrawFile loadedFile = _loadedFileService.LoadedFile;

            if (loadedFile == null)
            {
                return;
            }

            // We use the camera control info from modelToCameraControlInfoDic dictionary preferentially,
            // If it is not exist, we use the camera position info save within recently opened models list file.
            if (modelToCameraControlInfoDic.TryGetValue(loadedFile.ActiveModel, out var newCameraControlInfo) == false && loadedFile.ActiveModel == loadedFile.SubModels[0])
            {
                global::Preference.RecentlyOpenedModels pr = Preferences.Instance.RecentlyOpenedModels;
                // Recently opened files are looked up by path. An index of −1 means the file is
                // not in the list.
                int idx = pr.RecentlyOpenedModelPathList.IndexOf(loadedFile.FilePath);
                bool isAlreadyApplied = false; // flag indicating wether the viewport applies recentrly opened cameral position or needs to zoomToFit.

                if (idx >= 0)
                {
                    if(pr.RecentlyOpenedModelCameraControlList[idx].Count > LocalIndex &&
                       pr.RecentlyOpenedModelCameraControlList[idx].Count > LocalIndex)
                    {
                        // A stored camera is reused only if this file's list has an entry for
                        // LocalIndex and its projection matches this pane's mode. This pane's
                        // orientation must also be Perspective or Orthogonal, or the stored Fai
                        // must approximately equal the orbit's current fai.
                        var cameraOrientationSetting = Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex];
                        var storedCameraOrientation = pr.RecentlyOpenedModelCameraControlList[idx][LocalIndex];

                        // check projection matched
                        if (IsOrthogonalViewMode == pr.RecentlyOpenedModelCameraControlList[idx][LocalIndex].IsOrthographicMode)
                        {
                            // stored camera setting shold only be applied to the viewport:
                            // If the camera is perpective and the other viewport(s) are orthogonal
                            // or both lies for same angle
                            if(cameraOrientationSetting == CameraOrientation.Perspective ||
                               cameraOrientationSetting == CameraOrientation.Orthogonal ||
                               (
                                   Vertex.FastApproximately(storedCameraOrientation.Fai, orbitControl.fai) &&
                                   Vertex.FastApproximately(storedCameraOrientation.Theta, storedCameraOrientation.Theta)
                               )
                            )
                            {
                                orbitControl.apply(storedCameraOrientation);
                                isAlreadyApplied = true;
                            }
                        }
                    }

                    // No usable stored camera was found: the orbit is reset and a fit is
                    // requested.
                    if (isAlreadyApplied == false)
                    {
                        // if the model is loaded first time, zoomToFit and set the camera position
                        isNeedZoomToFit = true;
                        orbitControl.reset(false);
                    }
                }
                else if(!isOnZoomToFit)
                {
                    // if there is not previously selected camera info, just zoom to fit, the position is determined depends on other viewport of this application
                    isNeedZoomToFit = true;
                    orbitControl.reset(false);
                }
            }
            else if(newCameraControlInfo != null)
            {
                // The projection is restored along with the orbit. The IsOrthogonalViewMode setter
                // reapplies it to the cameras.
                orbitControl.apply(newCameraControlInfo);
                IsOrthogonalViewMode = newCameraControlInfo.IsOrthographicMode;
            }
            else if(!isOnZoomToFit)
            {
                isNeedZoomToFit = true;
                orbitControl.reset(false);
            }

            // The lock icon and the orientation cube are refreshed in every branch that reaches
            // this point.
            UpdateLockButton();

            if (CameraOrientationCubePresenter != null)
            {
                CameraOrientationCubePresenter.CameraRotation = orbitControl.TargetRotation;
            }
        }

        private void OnHandleCloseAll()
        {
            // Closing all files resets the orbit without touching the saved per-model camera
            // states.
            orbitControl.reset(false);
        }

        private void OnFileChanged()
        {
            // Any file change resets the orbit. The active-model handlers then decide whether to
            // restore a view or fit.
            orbitControl.reset(false);
        }
        
        #region Lock Button Related

        /// <summary>
        /// Found in getChildComponents. setSelected shows the button only while the pane is
        /// selected.
        /// </summary>
        private UISprite m_Sprite_Lock;
        private SBButton m_Button_Lock;

        void HandleOrientationSelected(CameraOrientation orientation)
        {
            // Choosing a face on the orientation cube goes through the same path as the dropdown,
            // including the write-back to the preferences.
            SetCameraOrientation(orientation);
        }

        /// <summary>
        /// While rotation is allowed, the button shows the unlocked icon at 40% alpha; while
        /// blocked, it shows the locked icon at full alpha. Only the alpha of defaultColor changes.
        /// The null guard covers calls made before the child lookup.
        /// </summary>
        private void UpdateLockButton()
        {
            if(orbitControl == null)
            {
                return;
            }

            if (orbitControl.isAllowRotation)
            {

                m_Sprite_Lock.spriteName = "viewport-unlocked";
                m_Button_Lock.defaultColor = new Color(m_Button_Lock.defaultColor.r, m_Button_Lock.defaultColor.g, m_Button_Lock.defaultColor.b, 0.4f);
            }
            else
            {
                m_Sprite_Lock.spriteName = "viewport-locked";
                m_Button_Lock.defaultColor = new Color(m_Button_Lock.defaultColor.r, m_Button_Lock.defaultColor.g, m_Button_Lock.defaultColor.b, 1f);
            }
        }

        private void OnClickLock()
        {
            // Flips whether orbiting may rotate the camera, then updates the icon to match.
            orbitControl.isAllowRotation = !orbitControl.isAllowRotation;
            UpdateLockButton();
        }

        #endregion

        /// <summary>
        /// Each Find must succeed, or the chained GetComponent call throws. Called from Start and
        /// lazily from UpdateViewportCamera, setSelected and OnToggleChange, so it can run more
        /// than once. Each run reassigns the same references and refreshes the lock icon.
        /// </summary>
        private void getChildComponents()
        {
            viewportCameraForActionPalette_go = transform.Find("ViewportCameraForActionPalette").gameObject;
            ViewportCameraRig = transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>();
            orbitControl = ViewportCameraRig.OrbitControl;
            dropdownListForCamera = transform.Find("DropDownMenuForCamera").GetComponent<DropDownList>();
            mHorizontalResizeBar_UIWidget = transform.Find("ResizeBar_Horizontal").GetComponent<UIWidget>();
            mVerticalResizeBar_UIWidget = transform.Find("ResizeBar_Vertical").GetComponent<UIWidget>();
            mBorder_Sprite = transform.Find("Border").GetComponent<UISprite>();

            viewport_Widget = GetComponent<UIWidget>();

            m_Button_Lock = transform.Find("CameraLockButton").GetComponent<SBButton>();
            m_Sprite_Lock = m_Button_Lock.transform.Find("icon").GetComponent<UISprite>();

            UpdateLockButton();
        }
        private void Start()
        {
            // Child lookup comes first because every handler wired below uses those references.
            getChildComponents();

            _parentUIWidget = transform.parent.GetComponent<UIWidget>();
            // Re-layout then follows every anchor update of the parent. OnDisable removes this
            // handler.
            _parentUIWidget.onUpdateParentAnchors += reConfigure;

            EventDelegate.Add(GetComponent<UIToggle>().onChange, OnToggleChange);

            dropdownListForCamera.onItemSelect = OnCameraOrientationSelected;

            // Rotation can switch the pane into a free camera mode, and zoom keeps the
            // orthographic size tied to the orbit distance.
            orbitControl.onChangeRotation += OnChangeCameraRotation;
            orbitControl.onChangeZoom += UpdateViewportCamera;

            // This callback method is for the menus switchable.
            var popUpListRoot = GetComponent<SBPopupListRoot>();
            // The context menu on the pane itself is wired separately from the camera dropdown's
            // own selection and cancel handlers.
            popUpListRoot.onSelectMenuItemWithHistory += OnPopUpMenuItemWithHistorySelected;
            popUpListRoot.onCancel += DeselectLockedSelectablesIfHovering;

            dropdownListForCamera.onCancel += OnPopUpMenuCanceled;

            // viewport control
            var viewportDisplayControl = dropdownListForCamera.transform.Find("ViewportControl").GetComponent<ViewportControl>();
            viewportDisplayControl.onClickAdd += OnClickAddViewport;
            viewportDisplayControl.onClickDelete += OnClickRemoveViewport;

            EventDelegate.Add(m_Button_Lock.onClick, OnClickLock);

            // Each prepare and complete handler is wired to two sources, a loaded-file event and a
            // signal, and may run for either one.
            _loadedFileService.FileChanged += OnFileChanged;
            _loadedFileService.PrepareActiveModelChanged += OnHandlePrepareOpenLDrawFile;
            _loadedFileService.ActiveModelChanged += OnHandleCompleteOpenModel;
            _signalBus.Subscribe<AllFilesClosedSignal>(OnHandleCloseAll);

            _signalBus.Subscribe<ModelBoundsUpdatedSignal>(ZoomToFitWithBounds);

            _signalBus.Subscribe<FileLoadingSignal>(OnHandlePrepareOpenLDrawFile);
            _signalBus.Subscribe<FileFullyLoadedSignal>(OnHandleCompleteOpenModel);

            // Applies layout and orientation after the handlers are wired. The cube presenter does
            // not exist yet at this point.
            reConfigure();
            
            // With only one pane, the delete option is disabled.
            if (Preferences.Instance.ViewportsLayoutInfo.NumOfViewport == 1)
            {
                viewportDisplayControl.IsEnableDelete = false;
            }

            // Add is disabled in the four quadrant positions, so only Single, Left and Right panes
            // offer it.
            if (Position == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom ||
                Position == ViewportsLayoutInfo.ViewportLayoutT.LeftTop ||
                Position == ViewportsLayoutInfo.ViewportLayoutT.RightTop ||
                Position == ViewportsLayoutInfo.ViewportLayoutT.RightBottom)
            {
                viewportDisplayControl.IsEnableAdd = false;
            }

            // Created last. The cube is initialized from the orbit rotation that reConfigure just
            // set.
            CameraOrientationCubePresenter = _cameraOrientationCubeFactory.Create(_cameraOrientationCubeViewComponent);
            CameraOrientationCubePresenter.CameraRotation = orbitControl.TargetRotation;
            CameraOrientationCubePresenter.OrientationSelected += HandleOrientationSelected;
        }
        
        private void Update()
        {
            if(_loadedFileService.LoadedFile == null)
            {
                return;
            }

            // Starts a fit only when no fit is running, one was requested, and the active model
            // reports IsFullyLoaded. Moving the flag to isOnZoomToFit before StartCoroutine
            // prevents a second coroutine from starting on later frames.
            if(isOnZoomToFit == false && isNeedZoomToFit && _loadedFileService.LoadedFile.ActiveModel.IsFullyLoaded)
            {
                isNeedZoomToFit = false;
                isOnZoomToFit = true;
                StartCoroutine(zoomToFit_Co());
            }
        }

        /// <summary>
        /// Removes every subscription made in Start. The loaded-file events are unhooked only while
        /// BelleMex.Instance still exists.
        /// </summary>
        private void OnDisable()
        {
            // Marking the index −1 first flags the pane as inactive for code that still holds a
            // reference to it.
            LocalIndex = -1;

            // Relies on Start having set _parentUIWidget.
            _parentUIWidget.onUpdateParentAnchors -= reConfigure;

            if (BelleMex.Instance != null)
            {
                _loadedFileService.FileChanged -= OnFileChanged;
                _loadedFileService.PrepareActiveModelChanged -= OnHandlePrepareOpenLDrawFile;
                _loadedFileService.ActiveModelChanged -= OnHandleCompleteOpenModel;
            }

            // TryUnsubscribe does not throw when the handler is not currently subscribed.
            _signalBus.TryUnsubscribe<AllFilesClosedSignal>(OnHandleCloseAll);
            _signalBus.TryUnsubscribe<ModelBoundsUpdatedSignal>(ZoomToFitWithBounds);
            _signalBus.TryUnsubscribe<FileLoadingSignal>(OnHandlePrepareOpenLDrawFile);
            _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnHandleCompleteOpenModel);

            // Disposing and clearing the presenter makes the later null checks skip the cube sync.
            CameraOrientationCubePresenter?.Dispose();
            CameraOrientationCubePresenter = null;
        }
    }
}
