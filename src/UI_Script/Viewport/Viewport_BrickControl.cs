/*
 * Turns pointer input over one viewport into selection changes, tool actions and moves of bricks
 * and reference images. The UI event system calls the UsedImplicitly handlers, and
 * InitEventHandler hooks OnMouseMove globally. OnPress turns the pointing info kept in
 * SelectionManager into a drag candidate with start positions. OnDragStart then begins a brick
 * drag or an area-selection box. OnMouseMove runs HandleOngoingDragAction each frame, and a later
 * press, double-click or paste commits the drag through DragEndBrickAction. Bounding-box corners
 * of each part are cached in world and screen space, marked stale by signals and part events,
 * refreshed lazily and drawn in LateUpdate.
 */
using Math = System.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Script;
using Script.FlexibleElement;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.ActionPalette;
using Script.Supports;
using Services;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using Studio.DataModel.Info;
using Studio.DataModel.Math;
using Studio.Presentation.Services;
using UnityEngine;
using PriviNex.PartUtils;
using Studio.Application.Actions;
using Studio.Common;
using Studio.Connectivity;
using Studio.DataModel.Model;
using Studio.Presentation.World;
using Unity.Profiling;
using Zenject;

namespace UI_Script.Viewport
{
    public class Viewport_BrickControl : MonoBehaviour
    {
        /// <summary>
        /// Scratch storage for the twelve edges of one part's projected bounding box.
        /// SetupPartEdges refills it for each part tested, so IsContained allocates nothing per
        /// part.
        /// </summary>
        private readonly Edge2d[] _partEdges = new Edge2d[12];
        /// <summary>
        /// The four screen-space edges of the area-selection rectangle. DrawAreaSelectionBox fills
        /// them once per update through SetupRectEdges, before any part is tested.
        /// </summary>
        private readonly Edge2d[] _rectEdges = new Edge2d[4];
        /// <summary>
        /// Scratch buffer of eight world-space box corners handed to the box line drawers. Each
        /// user overwrites all eight entries before drawing, so no values carry over between boxes.
        /// </summary>
        private readonly Vector3[] _vertexArray = new Vector3[8];
        /// <summary>
        /// Asked first by each input callback. Any stops at the first handler that returns true,
        /// and that handler consumes the event, so the built-in handling below is skipped.
        /// </summary>
        public readonly List<IViewportEventHandler> ViewportEventHandlers = new List<IViewportEventHandler>();
        /// <summary>
        /// World point under the cursor at the moment a right-click opens the pop-up menu. Menu
        /// actions can read it later, after the mouse has moved elsewhere.
        /// </summary>
        public Vector3 HitPosForPopUpMenu { get; private set; } = Vector3.zero;
        /// <summary>
        /// Parts whose projected screen corners must be recomputed before the next area-selection
        /// test. GetWorldVertexArray and the incremental path of UpdateAllInvalidPartToScreenVertex
        /// add parts to it after refreshing their world corners.
        /// </summary>
        private readonly HashSet<LDrawPart> _invalidScreenVertexPartSet = new HashSet<LDrawPart>();
        /// <summary>
        /// Parts whose cached world corners are stale. Add/transform signals, unhide events and
        /// model edits fill it. It is drained in bulk by UpdateAllInvalidPartToScreenVertex, or one
        /// part at a time by GetWorldVertexArray.
        /// </summary>
        private readonly HashSet<LDrawPart> _invalidWorldVertexPartSet = new HashSet<LDrawPart>();

        /// <summary>
        /// Shown by HandleOngoingDragAction when the pointer tries to drag a mass whose IsLocked is
        /// set.
        /// </summary>
        private const string k_LockedControlPointDraggingTooltipText = "The link lock is on.";
        private const int k_RectEdgeCount = 4;
        private const int k_BoxEdgeCount = 12;
        /// <summary>
        /// Largest distance, in world units, between a brick dragged over the ground and the orbit
        /// target. GetNewTransformForDragPart clamps larger offsets with Vector3.ClampMagnitude.
        /// </summary>
        private const int k_MaxBrickDraggingDistanceFromViewportCenterOnGround = 15000;

        private IActionPaletteService _actionPaletteService;
        private IAssemblyManager _assemblyManager;
        private BelleMex _belleMex;
        private BelleMexWrapper _belleMexWrapper;
        private IColorLibrary _colorLibrary;
        private ISelectedColorService _selectedColorService;
        /// <summary>
        /// The layer masks are built from layer names in Start, which shows the layers each one
        /// holds.
        /// </summary>
        private int _defaultAndIgnoreRaycastLayerMask;
        private int _defaultLayerMask;
        private int _dragCollisionLayerMask;
        private ILoadedFileService _loadedFileService;
        private int _lockedLayerMask;
        private ITooltipService _tooltipService;
        private IFlexibleBrickManager _flexibleBrickManager;
        private ISubmodelEditingServiceWithLDraw _submodelEditingService;
        private ViewportsManager _viewportsManager;
        private Ground _ground;
        private ICopyNPasteService _copyNPasteService;
        private GlobalConnectivityManager _globalConnectivityManager;
        private int _pickLayerMask;
        private Preferences _preferences;
        private ISelectableTransformService _selectableTransformService;
        private SelectionManager _selectionManager;
        private SignalBus _signalBus;
        private ViewportCameraRig _viewportCameraRig;
        private UISprite _areaSelectionBox;
        private Vector2 _dragStartMousePos;
        /// <summary>
        /// Lets the first LateUpdate build the part caches once when a file is already loaded at
        /// that point.
        /// </summary>
        private bool _isFirstUpdate = true;
        /// <summary>
        /// Set when a press lands during a drag and commits it. While set, OnDrag and OnMouseMove
        /// do not move bricks. Every OnPress clears it before anything else.
        /// </summary>
        private bool _isReadyToClick;
        /// <summary>
        /// Time.frameCount at the last committed drag. OnClick compares it with the press frame, so
        /// the press that ended a drag does not also change the selection.
        /// </summary>
        private int _lastDragEndFrameCount = -1;
        private BoundBoxes_drawLines _boundingBoxDraw;
        private bool _isOnAreaSelectionMode;
        /// <summary>
        /// Reused as out targets for cached outline lines and world corners while drawing boxes.
        /// </summary>
        private Vector3[,] _tempBoundingLineArray;
        private Vector3[] _tempVertexArray;
        private BoundBoxes_drawLines _thickBoundingBoxDraw;
        private Script.UI_Script.Viewport.Viewport _viewport;
        private OrbitControl _orbitControlForViewportCamera;
        /// <summary>
        /// Per part, its eight bounding corners projected to screen pixels, used for area
        /// selection. Parts whose renderers are all invisible are removed, so they cannot be
        /// box-selected.
        /// </summary>
        private Dictionary<LDrawPart, Vector2[]> _partToScreenVertexListMap;
        /// <summary>
        /// Per part, the outline segments built from its world corners.
        /// UpdatePartToWorldVertexListMap drops the entry whenever the corners change, and it is
        /// rebuilt on the next draw.
        /// </summary>
        private Dictionary<LDrawPart, Vector3[,]> _partToWorldBoundingLinesListMap;
        /// <summary>
        /// Per part, eight bounding corners in world space. Inside a submodel or assembly edit they
        /// are already multiplied by the parent combined matrix.
        /// </summary>
        private Dictionary<LDrawPart, Vector3[]> _partToWorldVertexListMap;
        private SBPopupListRoot _popUpMenuForRightClick;
        /// <summary>
        /// Selection snapshot taken when Ctrl/Command is held on a press over empty space. It is
        /// re-added after every area-selection update, so the box adds to the earlier selection
        /// instead of replacing it.
        /// </summary>
        private ICollection<LDrawPart> _prevSelectingBricks;
        private Camera _raycastCamera;
        private Camera _uiCamera;
        /// <summary>
        /// When true, the next UpdateAllInvalidPartToScreenVertex reprojects every cached part
        /// instead of only stale ones, because a camera or viewport change moves all screen
        /// positions.
        /// </summary>
        private bool IsNeedUpdateScreenVertex { get; set; }
        /// <summary>
        /// Set in Start, so with several viewports it holds whichever instance started last.
        /// </summary>
        public static Viewport_BrickControl Current { get; private set; }

        /// <summary>
        /// Raised after a click passes the early checks, at the start of a drag, and when a click
        /// hits a part that GameWorld does not know.
        /// </summary>
        public static event PriviNex.PartUtils.VoidDelegate OnDeselectClick;
        /// <summary>
        /// Raised after DragEndBrickAction commits a drag, once the drag state has been reset.
        /// </summary>
        public static event Action OnDragCompleted;

        /// <summary>
        /// When true, the click, press, drag and double-click handlers return at once. OnMouseMove
        /// still shifts the pointing history before it checks this flag.
        /// </summary>
        public bool IgnoreEvent { get; set; }

        /// <summary>
        /// A request to turn the mode on is ignored while Shift, Space or Ctrl is held, or while
        /// the paint, eye-dropper, ruler or flexible-element tool is active. A request to turn it
        /// off always applies. The box sprite is shown or hidden to match the stored value.
        /// </summary>
        private bool IsOnAreaSelectionMode
        {
            get { return _isOnAreaSelectionMode; }
            set
            {
                if (value)
                {
                    // If the user is pressing a key that implies they're using the area selection mode, abort the update in all the other cases.
                    if (KeyboardShortCutManager.IsShift || UnityEngine.Input.GetKey(KeyCode.Space) ||
                        KeyboardShortCutManager.IsCtrl ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.PaintBucket ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.EyeDropper ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.FlexibleElementTool)
                    {
                        return;
                    }
                }

                // Because of the drag-drop check, a true request made while a palette brick is
                // being drag-dropped stores false.
                _isOnAreaSelectionMode = DragDropBrick.draggingDragDropBrick == null && value;
                _areaSelectionBox.gameObject.SetActive(_isOnAreaSelectionMode);
            }
        }

        /// <summary>
        /// Set only by OnHover. Press, drag, mouse-move and paste handling return early while it is
        /// false.
        /// </summary>
        public bool IsHover { get; private set; }

        /// <summary>
        /// Recomputed on every read from the current mouse position. It is the first collider hit
        /// on the pick layers, or else the ray's intersection with the ground plane, or with the
        /// camera-facing plane through it. Each read costs a raycast.
        /// </summary>
        public Vector3 LastHitPos
        {
            get
            {
                if (Physics.Raycast(_raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition),
                    out var hitInfo, Mathf.Infinity, _pickLayerMask))
                {
                    return hitInfo.point;
                }

                return GetTargetPositionOnGround(_raycastCamera, out _);
            }
        }

        /// <summary>
        /// Intersects a ray with a plane. Here lineTo is the ray direction, not an end point, and
        /// dist = -dot(n, from - origin) / dot(n, dir). Example: plane through (0,0,0) with normal
        /// (0,-1,0), from (0,10,0), direction (0,-1,0). Then t = 1, t1 = 10, dist = 10, and the
        /// point is (0,0,0).
        /// </summary>
        public static Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo,
            out bool isHit)
        {
            var ray = lineFrom - pOrigin;
            var t = Vector3.Dot(pn, lineTo);
            var t1 = -Vector3.Dot(pn, ray);

            if (Mathf.Abs(t) < 1.0e-4f)
            {
                isHit = false;
                // On a miss the returned vector is the input direction, not a point, so callers
                // must check isHit before using it as a position.
                return lineTo;
            }

            var dist = t1 / t;

            // A negative distance means the plane lies behind the ray origin, so it counts as a
            // miss.
            if (dist < 0)
            {
                isHit = false;
                return lineTo;
            }

            var intersectionPoint = lineFrom + dist * lineTo; // Intersection point.

            isHit = true;

            return intersectionPoint;
        }

        /// <summary>
        /// Casts the mouse ray at the horizontal plane at Ground.GroundYForDraggingBrick. isHit
        /// reports the outcome of whichever attempt ran last.
        /// </summary>
        private static Vector3 GetTargetPositionOnGround(Camera camera, out bool isHit)
        {
            var ray = camera.ScreenPointToRay(UnityEngine.Input.mousePosition);
            var rayOrigin = ray.origin;
            var rayDirection = ray.direction;

            // The plane normal points down. Flipping it would give the same dist, because t and t1
            // change sign together.
            var groundPosition = new Vector3(0, Ground.GroundYForDraggingBrick, 0);
            var downVector = Vector3.down;

            var result = LineToPlaneIntersection(groundPosition, downVector, rayOrigin, rayDirection, out isHit);
            // The first plane misses when the ray runs parallel to it or points away from it. The
            // fallback plane passes through the same point and faces the camera's forward axis.
            if (!isHit)
            {
                result = LineToPlaneIntersection(groundPosition, camera.transform.forward, rayOrigin, rayDirection,
                    out isHit);
            }

            return result;
        }

        /// <summary>
        /// Called while something is dragged over this viewport, either a scene brick drag or a
        /// palette drag-drop. The viewport that was current is set to not hovered first, so two
        /// viewports are not hovered at once.
        /// </summary>
        [UsedImplicitly]
        private void OnDragOver()
        {
            if (_selectionManager.IsOnDraggingBrick || DragDropBrick.draggingDragDropBrick != null)
            {
                if (_viewportsManager.CurrentViewport != _viewport)
                {
                    _viewportsManager.CurrentViewport.ViewportBrickControl.OnHover(false);
                }

                OnHover(true);
            }
        }

        /// <summary>
        /// Only a drag in progress turns hover off here; plain pointer exits do not go through this
        /// path.
        /// </summary>
        [UsedImplicitly]
        private void OnDragOut()
        {
            if (_selectionManager.IsOnDraggingBrick || DragDropBrick.draggingDragDropBrick != null)
            {
                OnHover(false);
            }
        }

        /// <summary>
        /// Publishes the hover state to ViewportsManager; HoverViewport is set on entry but not
        /// cleared here. While hovered, this instance is subscribed to onPrepareClear, so clearing
        /// the selection mid-drag first reverts the drag. Paint bucket and eye-dropper cursors are
        /// refreshed on entry.
        /// </summary>
        [UsedImplicitly]
        private void OnHover(bool isHover)
        {
            _viewportsManager.IsHoverViewport = isHover;

            if (isHover)
            {
                _viewportsManager.HoverViewport = _viewport;
            }

            IsHover = isHover;
            // Removing before adding keeps at most one subscription, no matter how many hover
            // events repeat.
            _selectionManager.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
            if (isHover)
            {
                _selectionManager.onPrepareClear += OnPrepareClearSelectionForDraggingBrick;

                if (PaintBucket.current.IsActive)
                {
                    PaintBucket.current.updateCursor();
                }

                if (EyeDropper.current.IsActive)
                {
                    EyeDropper.current.updateCursor();
                }
            }
        }

        /// <summary>
        /// Runs before SelectionManager clears the selection while this viewport is hovered. It
        /// reverts any drag in progress to the initial transforms and closes action palettes, so
        /// cleared parts are not left at an intermediate drag position.
        /// </summary>
        private void OnPrepareClearSelectionForDraggingBrick()
        {
            DragCancelBrickAction();
            _actionPaletteService.DestroyAllActionPalettes();
        }

        /// <summary>
        /// Right button: re-picks with locked images included, then opens the menu or cancels a
        /// paste or drag-drop through Escape. Left button: commits a drag in progress, or enters
        /// editing of the hit user-level submodel, flexible brick or assembly. A double-click on
        /// empty space clears the selection and leaves one edit level. Ruler mode also records a
        /// point.
        /// </summary>
        [UsedImplicitly]
        private void OnDoubleClick()
        {
            if (IgnoreEvent)
            {
                return;
            }

            BuildingPalettePanel.Current.collapse();

            // Handlers get the first chance at the event; Any stops at the first one that returns
            // true.
            if (ViewportEventHandlers.Any(handler => handler.OnDoubleClick()))
            {
                return;
            }

            // Right-clicked.
            if (UICamera.currentTouchID == -2)
            {
                // Locked reference images are included so the context menu can act on them.
                UpdatePointingBrick(includeLocked: true);
                // Captured before the menu opens, so menu actions use the point of this
                // double-click.
                HitPosForPopUpMenu = LastHitPos;

                // Open pop-up menu only if we are not on the dragging mode.
                if (!_selectionManager.IsOnDraggingBrick)
                {
                    _popUpMenuForRightClick.Show();
                }
                else if (_selectionManager.IsOnDraggingBrickByPaste || DragDropBrick.draggingDragDropBrick != null)
                {
                    // During a paste drag or drag-drop, a right double-click cancels through the
                    // Escape handling. A plain move drag is left as it is.
                    KeyboardShortCutManager.current.HandleEscape();
                }
            }

            // Left-clicked.
            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            // A left double-click during a drag commits it with collision checking, the same as a
            // press would.
            if (_selectionManager.IsOnDraggingBrick)
            {
                DragEndBrickAction(false);
            }
            else
            {
                // Only the Default and Ignore Raycast layers are hit, so reference images never
                // start an edit here.
                if (Physics.Raycast(_raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition),
                    out var hitInfo, Mathf.Infinity, _defaultAndIgnoreRaycastLayerMask))
                {
                    var tempTransform = hitInfo.collider.transform;

                    // Climbs to the top part inside the current edit scope and collects the path
                    // of hit parts, innermost first, for SetupSubmodel-style descent.
                    tempTransform = FindPartTransform(tempTransform, out var hitPartListInSubModel);
                    var part = tempTransform.GetComponent<DrawableElement>().LDrawPart;

                    // If part is the ground base plate or an unregistered real-time stroke, we do nothing.
                    if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
                    {
                        return;
                    }

                    // Palettes close only after the part is known to GameWorld, so a double-click
                    // on the base plate leaves them open.
                    _actionPaletteService.DestroyAllActionPalettes();

                    // Open another editing model to edit on.
                    if (part.Model.IsUserLevelSubModel)
                    {
                        // The three edit kinds are checked in this order and only the first match
                        // applies. A part of none of these kinds only closes the palettes.
                        HandleUserLevelSubmodelPartDoubleClicked(part, hitPartListInSubModel);
                    }
                    else if (part.Model.IsFlexibleBrick)
                    {
                        _belleMexWrapper.ActivateFlexibleBrick(part, true);
                    }
                    else if (part.Model.IsAssembly)
                    {
                        _belleMexWrapper.EditAssemblyBrick(part, true);
                    }
                }
                else
                {
                    // exit assembly editing mode
                    _selectionManager.clearSelection();

                    // StepList.current can be null, so the step-list selection is cleared only
                    // when a list exists.
                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }

                    // Only one edit level is left per double-click. Assembly editing goes first,
                    // then an active flexible brick, and the submodel edit part is cleared only
                    // when neither is active.
                    if (_assemblyManager.EditingPart != null)
                    {
                        _assemblyManager.EditingPart = null;
                    }
                    // exit flexible elements editing mode
                    else if (_flexibleBrickManager.ActiveFlexibleBrick != null)
                    {
                        _flexibleBrickManager.DeactivateFlexibleBrick();
                    }
                    // exit submodel editing mode
                    else
                    {
                        _submodelEditingService.EditingPart = null;
                    }
                }
            }

            // Ruler clicks alternate. The first click (state not KnowFromPos) puts both ends at
            // the hit point. The next click fixes the end point and switches to KnowToPos.
            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
            {
                if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                {
                    RulerTool.Instace.ToPosInWorld = RulerTool.Instace.FromPosInWorld = LastHitPos;
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
                }
                else
                {
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                    RulerTool.Instace.ToPosInWorld = LastHitPos;
                }
            }
        }

        /// <summary>
        /// Clears the selection and the step-list selection, then enters submodel editing. When the
        /// submodel is placed more than once and the preference allows it, an alert asks first, and
        /// the edit happens in the submit callback after this method has returned. The check box
        /// updates the preference whether or not OK was pressed.
        /// </summary>
        private void HandleUserLevelSubmodelPartDoubleClicked(LDrawPart part, List<LDrawPart> hitPartListInSubModel)
        {
            _selectionManager.clearSelection();
            if (StepList.current != null)
            {
                StepList.current.clearSelctingStepList();
            }

            // With no hit path nothing more happens after the selection is cleared.
            if (hitPartListInSubModel == null)
            {
                return;
            }

            // IsHaveMoreThanOneAssignedPartInWorld makes the alert apply, because editing one
            // placement affects the linked ones, as the alert text says.
            if (part.Model.IsHaveMoreThanOneAssignedPartInWorld &&
                !_preferences.BelleMexConfig.DontShowAlertOnEditingSubModel)
            {
                AlertWindowWithCheckBox.Instantiate("All linked submodels will be affected by this action.", "Alert",
                    "Do not show again", false).onSubmit += delegate(bool isOkay, bool isChecked)
                {
                    if (isChecked)
                    {
                        _preferences.BelleMexConfig.DontShowAlertOnEditingSubModel = true;
                    }

                    if (isOkay)
                    {
                        SetSubmodelEditingPart(part, hitPartListInSubModel);
                    }
                };
            }
            else
            {
                SetSubmodelEditingPart(part, hitPartListInSubModel);
            }
        }

        /// <summary>
        /// The hit list runs from the innermost part at index 0 out to the top part. EditingPart is
        /// set to the top part, then to each list entry from the end down to index 1, one level per
        /// assignment, and index 0 is selected. Example: for [brick, subA, P], EditingPart becomes
        /// P, P again, then subA, and brick is selected.
        /// </summary>
        private void SetSubmodelEditingPart(LDrawPart part, List<LDrawPart> hitPartListInSubModel)
        {
            _submodelEditingService.EditingPart = part;

            // The loop stops at index 1, so the innermost hit part is never entered as an edit
            // part.
            for (var i = hitPartListInSubModel.Count - 1; i > 0; i--)
            {
                var hitPartInSubModel = hitPartListInSubModel[i];

                _submodelEditingService.EditingPart = hitPartInSubModel;
            }

            // An empty list, possible when the hit part had ColorCode 16 and nothing lies above
            // it, selects nothing.
            if (hitPartListInSubModel.Count > 0)
            {
                _selectionManager.addToSelection(hitPartListInSubModel[0]);
            }
        }

        /// <summary>
        /// A right click re-picks with locked images, then shows the menu or cancels a drag in
        /// progress through Escape. A left click outside a drag raycasts under the cursor and acts
        /// by tool mode: selection modes, recolouring, colour picking, move or rotate tools, clone,
        /// hide, flexible end nodes and the two-step connect tool. Clicking nothing clears the
        /// selection. Ruler points and OnDeselectClick follow at the end.
        /// </summary>
        [UsedImplicitly]
        internal void OnClick()
        {
            if (IgnoreEvent)
            {
                return;
            }

            // The first handler that returns true ends the click here, before any built-in
            // handling.
            if (ViewportEventHandlers.Any(handler => handler.OnClick()))
            {
                return;
            }

            // Right-clicked.
            if (UICamera.currentTouchID == -2)
            {
                UpdatePointingBrick(includeLocked: true);
                HitPosForPopUpMenu = LastHitPos;

                // Open pop-up menu only if we are not on the dragging mode.
                if (!_selectionManager.IsOnDraggingBrick && DragDropBrick.draggingDragDropBrick == null)
                {
                    _popUpMenuForRightClick.Show();
                }
                else if (_selectionManager.IsOnDraggingBrick || _selectionManager.IsOnDraggingBrickByPaste ||
                         DragDropBrick.draggingDragDropBrick != null)
                {
                    KeyboardShortCutManager.current.HandleEscape();
                }
            }

            // Left-clicked.
            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            // Drops the click that belongs to the press which just ended a drag.
            // DragEndBrickAction records Time.frameCount for this comparison.
            if (_lastDragEndFrameCount == UICamera.current.LastPressedFrameCount)
                return;

            if (!_selectionManager.IsOnDraggingBrick)
            {
                var ray = _raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
                // A local copy keeps the field unchanged when the eye-dropper adds the locked
                // layer.
                var pickLayerMask = _pickLayerMask;
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.EyeDropper)
                {
                    // We also want to pick locked reference images with the Eye Dropper tool.
                    pickLayerMask |= _lockedLayerMask;
                }

                if (Physics.Raycast(ray, out var hitInfo, Mathf.Infinity, pickLayerMask))
                {
                    // firstHitPartInSubModel is the colour-bearing part chosen along the hit path.
                    // The WithoutColor variant keeps the directly hit part even when its ColorCode
                    // is 16.
                    var part = FindPartTransform(hitInfo.collider.transform, _assemblyManager, _submodelEditingService, out var firstHitPartInSubModel, out var firstHitPartInSubModelWithoutColor);
                    var drawableElement = part.GetComponent<DrawableElement>();
                    var selectable = part.GetComponent<ISelectableWorldObject>();

                    // A hit on an object without a DrawableElement, such as a reference image with
                    // ISelectableWorldObject, leaves hitPart null.
                    var hitPart = drawableElement ? drawableElement.LDrawPart : null;
                    // Falls back to the top part, so colour-based modes always have a part to
                    // compare with.
                    if (firstHitPartInSubModel == null)
                    {
                        firstHitPartInSubModel = hitPart;
                    }

                    // If part is the ground base plate or an unregistered real-time stroke, we do nothing.
                    if (hitPart != null && !GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(hitPart))
                    {
                        OnDeselectClick?.Invoke();
                        return;
                    }

                    // The Select tool handles selection modes. The other tools are handled below
                    // and need something to have been hit.
                    if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
                    {
                        StepList.current?.clearSelctingStepList();

                        var selectMode = _preferences.BelleMexConfig.SelectionMode;
                        // Default and Rotate share the plain click rules; the other selection
                        // modes need a part.
                        if (selectMode == SelectionModeType.Default || selectMode == SelectionModeType.Rotate)
                        {
                            // Clicking a part that is already selected and uses sub-brick control
                            // makes the hit sub-part the SelectingSubBrick, without changing the
                            // selection.
                            if (hitPart != null && hitPart.IsSelected)
                            {
                                if (hitPart.Model?.IsUsingSubBrickControl == true && firstHitPartInSubModel != null)
                                {
                                    _selectionManager.SelectingSubBrick = firstHitPartInSubModel;
                                }
                            }

                            // Ctrl/Command toggles the part and the selectable independently, so
                            // one click can toggle both when the hit object has both.
                            if ((hitPart != null || selectable != null) &&
                                (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl))
                            {
                                if (hitPart != null)
                                {
                                    if (_selectionManager.isAlreadySelecting(hitPart))
                                    {
                                        _selectionManager.removeFromSelection(hitPart);
                                    }
                                    else
                                    {
                                        _selectionManager.addToSelection(hitPart);
                                    }
                                }

                                if (selectable != null)
                                {
                                    if (selectable.Selectable.IsSelected)
                                    {
                                        _selectionManager.RemoveFromSelection(selectable.Selectable);
                                    }
                                    else
                                    {
                                        _selectionManager.AddToSelection(selectable.Selectable);
                                    }
                                }
                            }
                            else if (hitPart != null && _actionPaletteService.IsAnyActionPalettesActive &&
                                     _selectionManager.isAlreadySelecting(hitPart))
                            {
                                // With an action palette open, clicking a part already in the
                                // selection only makes it the header brick. The multi-selection is
                                // kept.
                                _selectionManager.HeaderBrick = hitPart;
                            }
                            else
                            {
                                // Without modifiers the selection is replaced by the clicked
                                // object, and a part wins over a selectable.
                                _selectionManager.clearSelection();
                                if (hitPart != null)
                                {
                                    _selectionManager.addToSelection(hitPart);
                                }
                                else if (selectable != null)
                                {
                                    _selectionManager.AddToSelection(selectable.Selectable);
                                }
                            }
                        }
                        else if (hitPart != null)
                        {
                            // In the bulk modes a click on a selectable alone does nothing. The
                            // selection is replaced unless Ctrl/Command is held. Candidate bricks
                            // come from the innermost edit scope: assembly sub-bricks, else every
                            // brick in the file, else the edited submodel's sub-bricks.
                            List<LDrawPart> allBrickList;

                            switch (_preferences.BelleMexConfig.SelectionMode)
                            {
                                case SelectionModeType.Color:
                                    if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                    {
                                        _selectionManager.clearSelection();
                                    }

                                    if (StepList.current != null)
                                    {
                                        StepList.current.clearSelctingStepList();
                                    }

                                    if (_assemblyManager.EditingPart != null)
                                    {
                                        allBrickList = _assemblyManager.EditingPart.AllSubBricks;
                                    }
                                    else if (_submodelEditingService.EditingPart == null)
                                    {
                                        allBrickList = _belleMex.getAllBricks();
                                    }
                                    else
                                    {
                                        allBrickList = _submodelEditingService.EditingPart.AllSubBricks;
                                    }

                                    // Adds the visible bricks of the same colour, skipping
                                    // user-level submodels. The colour comes from
                                    // firstHitPartInSubModel, not from the top hit part.
                                    foreach (var brick in allBrickList)
                                    {
                                        if (!brick.IsHided && brick.ColorCode == firstHitPartInSubModel.ColorCode &&
                                            !brick.Model.IsUserLevelSubModel)
                                        {
                                            _selectionManager.addToSelection(brick);
                                        }
                                    }

                                    break;

                                // Matches colour against the top hit part, then type. The same
                                // model counts as the same type. Flexible bricks instead match
                                // when their model's OriginalFilename, or PartName when that is
                                // empty, is equal.
                                case SelectionModeType.ColorNType:
                                    if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                    {
                                        _selectionManager.clearSelection();
                                    }

                                    if (StepList.current != null)
                                    {
                                        StepList.current.clearSelctingStepList();
                                    }

                                    if (_assemblyManager.EditingPart != null)
                                    {
                                        allBrickList = _assemblyManager.EditingPart.AllSubBricks;
                                    }
                                    else if (_submodelEditingService.EditingPart == null)
                                    {
                                        allBrickList = _belleMex.getAllBricks();
                                    }
                                    else
                                    {
                                        allBrickList = _submodelEditingService.EditingPart.AllSubBricks;
                                    }

                                    foreach (var brick in allBrickList)
                                    {
                                        if (!brick.IsHided && brick.ColorCode == hitPart.ColorCode &&
                                            !brick.Model.IsUserLevelSubModel)
                                        {
                                            // Model identity is compared by reference.
                                            if (brick.Model == hitPart.Model)
                                            {
                                                _selectionManager.addToSelection(brick);
                                            }
                                            else if (hitPart.Model.IsFlexibleBrick && brick.Model.IsFlexibleBrick &&
                                                     (string.IsNullOrEmpty(hitPart.Model.OriginalFilename)
                                                         ? hitPart.PartName
                                                         : hitPart.Model.OriginalFilename)
                                                 .Equals(string.IsNullOrEmpty(brick.Model.OriginalFilename)
                                                     ? brick.PartName
                                                     : brick.Model.OriginalFilename))
                                            {
                                                _selectionManager.addToSelection(brick);
                                            }
                                        }
                                    }

                                    break;

                                case SelectionModeType.Connected:
                                    if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                    {
                                        _selectionManager.clearSelection();
                                    }

                                    if (StepList.current != null)
                                    {
                                        StepList.current.clearSelctingStepList();
                                    }

                                    // The hit part and the parts that getConnectedParts reports
                                    // for it are added in one call.
                                    _selectionManager.addToSelection(_globalConnectivityManager.getConnectedParts(
                                        hitPart, null));
                                    break;

                                // Same type rules as ColorNType but without the colour test, so
                                // hidden bricks are the only ones left out.
                                case SelectionModeType.Type:
                                    if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                    {
                                        _selectionManager.clearSelection();
                                    }

                                    if (StepList.current != null)
                                    {
                                        StepList.current.clearSelctingStepList();
                                    }

                                    if (_assemblyManager.EditingPart != null)
                                    {
                                        allBrickList = _assemblyManager.EditingPart.AllSubBricks;
                                    }
                                    else if (_submodelEditingService.EditingPart == null)
                                    {
                                        allBrickList = _belleMex.getAllBricks();
                                    }
                                    else
                                    {
                                        allBrickList = _submodelEditingService.EditingPart.AllSubBricks;
                                    }

                                    foreach (var brick in allBrickList)
                                    {
                                        if (!brick.IsHided)
                                        {
                                            if (brick.Model == hitPart.Model)
                                            {
                                                _selectionManager.addToSelection(brick);
                                            }
                                            else if (hitPart.Model.IsFlexibleBrick && brick.Model.IsFlexibleBrick &&
                                                     (string.IsNullOrEmpty(hitPart.Model.OriginalFilename)
                                                         ? hitPart.PartName
                                                         : hitPart.Model.OriginalFilename)
                                                 .Equals(string.IsNullOrEmpty(brick.Model.OriginalFilename)
                                                     ? brick.PartName
                                                     : brick.Model.OriginalFilename))
                                            {
                                                _selectionManager.addToSelection(brick);
                                            }
                                        }
                                    }

                                    break;
                            }
                        }

                        // The palette opened after selecting depends on the mode: Default opens
                        // the assembly/flexible-element palette, Rotate the rotation tool, and the
                        // other modes none. Parts are checked before selectables.
                        if (_selectionManager.SelectingCount > 0)
                        {
                            selectMode = _preferences.BelleMexConfig.SelectionMode;
                            switch (selectMode)
                            {
                                case SelectionModeType.Default:
                                    _actionPaletteService.ActivateActionPaletteForAssemblyAndFlexibleElement();
                                    break;

                                case SelectionModeType.Rotate:
                                    _actionPaletteService.ActivateRotationTool();
                                    break;
                            }
                        }
                        else if (_selectionManager.SelectingListSelectables.Count > 0)
                        {
                            selectMode = _preferences.BelleMexConfig.SelectionMode;
                            switch (selectMode)
                            {
                                case SelectionModeType.Default:
                                    _actionPaletteService.ActivateActionPaletteForReferenceImage();
                                    break;

                                case SelectionModeType.Rotate:
                                    _actionPaletteService.ActivateRotationTool();
                                    break;
                            }
                        }
                    }
                    else if (hitPart != null || selectable != null)
                    {
                        // Each case that needs a part breaks out early when only a selectable was
                        // hit.
                        switch (_preferences.BelleMexConfig.ToolMode)
                        {
                            case ToolModeT.PaintBucket:
                                if (hitPart == null)
                                {
                                    break;
                                }

                                // Repaints the first colour-bearing part on the hit path, so the
                                // coloured piece inside a group changes rather than the group.
                                // Nothing happens when it already has the selected colour.
                                if (firstHitPartInSubModel != null)
                                {
                                    if (firstHitPartInSubModel.ColorCode !=
                                        _selectedColorService.SelectedLDrawColor)
                                    {
                                        _belleMexWrapper.changeBrickColor(firstHitPartInSubModel,
                                            _selectedColorService.SelectedLDrawColor);
                                    }
                                }
                                else
                                {
                                    if (hitPart.ColorCode != _selectedColorService.SelectedLDrawColor)
                                    {
                                        _belleMexWrapper.changeBrickColor(hitPart,
                                            _selectedColorService.SelectedLDrawColor);
                                    }
                                }

                                break;
                            // Takes the colour from the first colour-bearing part, else from the
                            // hit part, else from an RGB sample of a colour-pickable selectable
                            // mapped to the nearest library code. The tool turns itself off after
                            // one pick.
                            case ToolModeT.EyeDropper:
                                _selectionManager.clearSelection();

                                if (firstHitPartInSubModel != null)
                                {
                                    _selectedColorService.SelectColor(firstHitPartInSubModel.ColorCode);
                                }
                                else if (hitPart != null)
                                {
                                    _selectedColorService.SelectColor(hitPart.ColorCode);
                                }
                                else if(selectable is IColorPickableRGB colorPickableRGB)
                                {
                                    var color = colorPickableRGB.GetHitColor(hitInfo);
                                    var colorCode = _colorLibrary.GetSimilarColorCodeForColor_RGB(color);
                                    _selectedColorService.SelectColor(colorCode);
                                }

                                EyeDropper.current.IsActive = false;

                                break;
                            // Ctrl/Command toggles the hit part; otherwise it replaces the
                            // selection. The move tool palette opens either way.
                            case ToolModeT.Move:
                                if (hitPart == null)
                                {
                                    break;
                                }

                                if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                {
                                    if (_selectionManager.isAlreadySelecting(hitPart))
                                    {
                                        _selectionManager.removeFromSelection(hitPart);
                                    }
                                    else
                                    {
                                        _selectionManager.addToSelection(hitPart);
                                    }
                                }
                                else
                                {
                                    _selectionManager.clearSelection();
                                    _selectionManager.addToSelection(hitPart);
                                }
                                
                                _actionPaletteService.ActivateMoveTool();

                                break;
                            // Same selection rules as Move, but it opens the rotation tool.
                            case ToolModeT.Hinge:
                                if (hitPart == null)
                                {
                                    break;
                                }

                                if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                {
                                    if (_selectionManager.isAlreadySelecting(hitPart))
                                    {
                                        _selectionManager.removeFromSelection(hitPart);
                                    }
                                    else
                                    {
                                        _selectionManager.addToSelection(hitPart);
                                    }
                                }
                                else
                                {
                                    _selectionManager.clearSelection();
                                    _selectionManager.addToSelection(hitPart);
                                }
                                
                                _actionPaletteService.ActivateRotationTool();
                                
                                break;
                            // A part already in the selection clones the whole selection;
                            // otherwise the selection is first replaced by the clicked part.
                            case ToolModeT.Clone:
                                if (hitPart == null)
                                {
                                    break;
                                }

                                if (!_selectionManager.isAlreadySelecting(hitPart))
                                {
                                    _selectionManager.clearSelection();
                                    _selectionManager.addToSelection(hitPart);
                                }

                                ToolBar_Clone.Current.PerformClone();

                                break;
                            // Replaces the selection with whatever was hit, then hides it.
                            case ToolModeT.Hide:
                                _selectionManager.clearSelection();
                                if (hitPart != null)
                                {
                                    _selectionManager.addToSelection(hitPart);
                                }
                                if (selectable != null)
                                {
                                    _selectionManager.AddToSelection(selectable.Selectable);
                                }

                                ToolBar_Hide.Current.PerformHide();

                                break;
                            // Clicking a part other than the active flexible brick clears the
                            // selected and dragging masses. Clicking the brick itself makes the
                            // hit sub-part the SelectingSubBrick when it is an end node, using the
                            // variant that ignores colour.
                            case ToolModeT.FlexibleElementTool:
                                if (hitPart == null)
                                {
                                    break;
                                }

                                if (hitPart != _flexibleBrickManager.ActiveFlexibleBrick)
                                {
                                    _flexibleBrickManager.SelectedMass = null;
                                    _flexibleBrickManager.DraggingMass = null;
                                    break;
                                }

                                if (firstHitPartInSubModelWithoutColor == null)
                                {
                                    break;
                                }

                                if (_flexibleBrickManager.IsEndNode(firstHitPartInSubModelWithoutColor))
                                {
                                    _selectionManager.SelectingSubBrick = firstHitPartInSubModelWithoutColor;
                                }

                                break;
                            // Two-step connect. The first click on a selected part records
                            // FromPart, unless multi-point mode is on, and arms the second click
                            // once a from-connectivity exists. A first click on an unselected part
                            // only selects it.
                            case ToolModeT.ConnectTool:
                                if (hitPart == null)
                                {
                                    break;
                                }

                                if (!ToolBar_SnapTool.Current.IsSecondClick)
                                {
                                    if (hitPart.IsSelected)
                                    {
                                        if (!ToolBar_SnapTool.Current.IsMultiPointConnect)
                                        {
                                            ToolBar_SnapTool.Current.FromPart = hitPart;
                                        }

                                        if (ToolBar_SnapTool.Current.FromConnectivity != null)
                                        {
                                            ToolBar_SnapTool.Current.IsSecondClick = true;
                                        }
                                    }
                                    else
                                    {
                                        if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                        {
                                            _selectionManager.addToSelection(hitPart);
                                        }
                                        else
                                        {
                                            _selectionManager.clearSelection();
                                            _selectionManager.addToSelection(hitPart);
                                        }
                                    }
                                }
                                else
                                {
                                    // The second click must hit another part that is not selected.
                                    // With Ctrl/Command held the first time, it switches to
                                    // multi-point mode and restarts the first step instead of
                                    // snapping.
                                    if (ToolBar_SnapTool.Current.FromPart != hitPart && !hitPart.IsSelected)
                                    {
                                        if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                        {
                                            if (!ToolBar_SnapTool.Current.IsMultiPointConnect)
                                            {
                                                ToolBar_SnapTool.Current.IsMultiPointConnect = true;
                                                ToolBar_SnapTool.Current.IsSecondClick = false;

                                                break;
                                            }
                                        }

                                        // Both flags reset only on success, so a failed snap keeps
                                        // waiting for another target.
                                        var success = ToolBar_SnapTool.Current.PerformSnap();
                                        if (success)
                                        {
                                            ToolBar_SnapTool.Current.IsSecondClick = false;
                                            ToolBar_SnapTool.Current.IsMultiPointConnect = false;
                                        }
                                    }
                                }

                                break;
                        }
                    }
                }
                else
                {
                    // A click on empty space with a flexible brick active clears only the selected
                    // mass, so the selection that holds the flexible brick stays.
                    if (_flexibleBrickManager.ActiveFlexibleBrick != null)
                    {
                        _flexibleBrickManager.SelectedMass = null;
                    }
                    else
                    {
                        _selectionManager.clearSelection();
                    }

                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }
                }
            }

            // Same alternating ruler logic as in OnDoubleClick.
            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
            {
                if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                {
                    RulerTool.Instace.ToPosInWorld = RulerTool.Instace.FromPosInWorld = LastHitPos;
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
                }
                else
                {
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                    RulerTool.Instace.ToPosInWorld = LastHitPos;
                }
            }

            // Fires after every click that got past the early returns, including clicks that only
            // changed the selection.
            OnDeselectClick?.Invoke();
        }

        /// <summary>
        /// A press during a drag commits it. A release outside a drag clears the drag anchors and
        /// opens the palette for the current tool if the move tool is not up. A press outside a
        /// drag reads the pointing info from earlier mouse moves and records the drag candidate and
        /// the world start positions that later drag math subtracts.
        /// </summary>
        [UsedImplicitly]
        private void OnPress(bool isDown)
        {
            // Cleared on every press, before any early return, so a stale flag from an earlier
            // commit cannot block the next drag.
            _isReadyToClick = false;
            if (IgnoreEvent)
            {
                return;
            }

            BuildingPalettePanel.Current.collapse();

            if (!IsHover)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnPress(isDown)))
            {
                return;
            }

            // Shift or Space leaves presses to other controls such as the camera; none of the
            // state below is touched.
            if (KeyboardShortCutManager.IsShift || UnityEngine.Input.GetKey(KeyCode.Space))
            {
                return;
            }

            // A brick drag outlives the button release; the next press commits it.
            if (_selectionManager.IsOnDraggingBrick)
            {
                if (isDown)
                {
                    _isReadyToClick = true;

                    if (!KeyboardShortCutManager.IsShift)
                    {
                        DragEndBrickAction(false);
                    }
                }

                // Runs on both press and release during a drag, dropping any pull force left on a
                // flexible mass.
                _flexibleBrickManager.RemoveForceToFlexibleMass();
                _actionPaletteService.ActivateMoveToolForFlexiblePart();
            }
            else if (!isDown)
            {
                // A release outside a drag clears every drag anchor, so the next drag start sees
                // no candidate unless a new press sets one.
                _selectionManager.DraggingBrick = null;
                _selectionManager.DraggingSelectable = null;
                _selectionManager.StartBrickPosInWorld = Vector3.zero;
                _selectionManager.StartHitPosInWorld = Vector3.zero;
                _flexibleBrickManager.DraggingMass = null;

                // The palette is chosen by tool, and in Select mode by selection mode, mirroring
                // what OnClick opens.
                if (!_actionPaletteService.IsMoveToolActive && _selectionManager.SelectingCount > 0)
                {
                    if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Move)
                    {
                        _actionPaletteService.ActivateMoveTool();
                    }
                    else if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Hinge)
                    {
                        _actionPaletteService.ActivateRotationTool();
                    }
                    else if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
                    {
                        if (_preferences.BelleMexConfig.SelectionMode == SelectionModeType.Rotate)
                        {
                            _actionPaletteService.ActivateRotationTool();
                        }
                        else
                        {
                            _actionPaletteService.ActivateActionPaletteForAssemblyAndFlexibleElement();
                        }
                    }
                }
            }
            else
            {
                // Uses the pointing info that SelectionManager keeps from mouse moves rather than
                // a new raycast.
                var pointingBrickInfo = _selectionManager.PreviousPointingBrickInfo;

                if (pointingBrickInfo.PointingBrick != null ||
                    pointingBrickInfo.PointingBrickInFlexibleBrick != null ||
                    pointingBrickInfo.PointingSelectable != null)
                {
                    // A press on a sub-part of the active flexible brick grabs a mass. The hit
                    // point is taken into the brick's local space (inverse of parent combined
                    // times brick matrix) to find the mass, which becomes both dragging and
                    // selected. StartBrickPosInWorld is that mass's world position.
                    if (pointingBrickInfo.PointingBrick != null &&
                        pointingBrickInfo.PointingBrick.Model.IsUsingSubBrickControl &&
                        pointingBrickInfo.PointingBrick == _flexibleBrickManager.ActiveFlexibleBrick)
                    {
                        _selectionManager.DraggingBrick = pointingBrickInfo.PointingBrickInFlexibleBrick;
                        _flexibleBrickManager.DraggingMass = _flexibleBrickManager.GetMass(
                            pointingBrickInfo.PointingBrickInFlexibleBrick,
                            (_submodelEditingService.ParentCombinedTransformMatrix *
                             pointingBrickInfo.PointingBrick.TransformMatrix).inverse.MultiplyPoint3x4(
                                pointingBrickInfo.HitPosInWorld));
                        _flexibleBrickManager.SelectedMass = _flexibleBrickManager.DraggingMass;

                        _actionPaletteService.ActivateMoveToolForFlexiblePart();

                        var transform = _submodelEditingService.ParentCombinedTransformMatrix *
                                        pointingBrickInfo.PointingBrick.TransformMatrix;
                        _selectionManager.StartBrickPosInWorld =
                            transform.MultiplyPoint3x4(_flexibleBrickManager.DraggingMass.Pos);
                    }
                    else
                    {
                        // With no flexible brick active, the pressed part or selectable becomes
                        // the drag candidate. A part's position is taken from edit-scope local
                        // space into world space; a selectable's Position is used as it is. With a
                        // flexible brick active, pressing elsewhere sets no candidate.
                        if (_flexibleBrickManager.ActiveFlexibleBrick == null)
                        {
                            if (pointingBrickInfo.PointingBrick != null)
                            {
                                _selectionManager.DraggingBrick = pointingBrickInfo.PointingBrick;
                                _selectionManager.DraggingSelectable = null;
                                _selectionManager.StartBrickPosInWorld =
                                    _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(
                                        pointingBrickInfo.PointingBrick.Position);
                            }
                            else if (pointingBrickInfo.PointingSelectable != null)
                            {
                                _selectionManager.DraggingBrick = null;
                                _selectionManager.DraggingSelectable = pointingBrickInfo.PointingSelectable;
                                _selectionManager.StartBrickPosInWorld = pointingBrickInfo.PointingSelectable.Position;
                            }
                        }

                        _flexibleBrickManager.DraggingMass = null;
                        _flexibleBrickManager.SelectedMass = null;
                    }

                    // The grab offset, start brick minus start hit, is later added to each new hit
                    // point, so the object keeps its offset from the cursor.
                    _selectionManager.StartHitPosInWorld = _selectionManager.PointingPosInWorld =
                        pointingBrickInfo.HitPosInWorld;
                }

                // Anchor corner of the area-selection box, in screen pixels.
                _dragStartMousePos.x = UnityEngine.Input.mousePosition.x;
                _dragStartMousePos.y = UnityEngine.Input.mousePosition.y;

                // A press over empty space with the Select or Connect tool prepares for area
                // selection.
                if (pointingBrickInfo.PointingBrick == null &&
                    pointingBrickInfo.PointingBrickInFlexibleBrick == null &&
                    pointingBrickInfo.PointingSelectable == null)
                {
                    if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.ConnectTool)
                    {
                        _selectionManager.DraggingBrick = null;
                        _selectionManager.DraggingSelectable = null;
                        _flexibleBrickManager.DraggingMass = null;
                        _flexibleBrickManager.SelectedMass = null;

                        if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                        {
                            // ToArray takes a snapshot, so later changes to the selection do not
                            // alter it.
                            _prevSelectingBricks = _selectionManager.SelectingList.ToArray();
                        }
                        else
                        {
                            // Without a modifier the old selection is dropped, but it is kept
                            // while a flexible brick is active.
                            _prevSelectingBricks = null;
                            if (_flexibleBrickManager.ActiveFlexibleBrick == null)
                            {
                                _selectionManager.clearSelection();
                            }
                        }
                    }
                }

                // Before a measurement starts, the press point becomes both ends, so a following
                // drag measures from there.
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                    {
                        RulerTool.Instace.ToPosInWorld = RulerTool.Instace.FromPosInWorld = LastHitPos;
                    }
                }
            }
        }

        /// <summary>
        /// Decides what a drag does. With the Select tool and a candidate from OnPress, it makes
        /// sure the candidate is selected, takes initial transforms and starts dragging; without a
        /// candidate it starts area selection. The flexible tool drags only a pressed mass. Move,
        /// Clone, Hide and Hinge always box-select, Connect does so only before its second click,
        /// and Ruler starts measuring.
        /// </summary>
        [UsedImplicitly]
        private void OnDragStart()
        {
            if (IgnoreEvent)
            {
                return;
            }

            if (!IsHover)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnDragStart()))
            {
                return;
            }

            // A drag already running, such as a paste drag, is not restarted.
            if (_selectionManager.IsOnDraggingBrick)
            {
                return;
            }

            if (KeyboardShortCutManager.IsShift)
            {
                return;
            }

            // Fires for every drag that gets past the guards, before the tool switch.
            OnDeselectClick?.Invoke();

            switch (_preferences.BelleMexConfig.ToolMode)
            {
                case ToolModeT.Select:
                    if (_selectionManager.DraggingBrick != null || _selectionManager.DraggingSelectable != null)
                    {
                        if (_flexibleBrickManager.ActiveFlexibleBrick == null)
                        {
                            // ?.IsSelected != true holds for a null or unselected candidate. The
                            // selection is replaced only when neither the brick nor the selectable
                            // candidate is already selected, so dragging a selected part moves the
                            // whole selection.
                            if (_selectionManager.DraggingBrick?.IsSelected != true)
                            {
                                if (_selectionManager.DraggingSelectable?.IsSelected != true)
                                {
                                    _selectionManager.clearSelection();
                                    if (StepList.current != null && !KeyboardShortCutManager.IsAlt)
                                    {
                                        StepList.current.clearSelctingStepList();
                                    }

                                    if (_selectionManager.DraggingBrick != null)
                                    {
                                        _selectionManager.addToSelection(_selectionManager.DraggingBrick);
                                    }
                                    else if (_selectionManager.DraggingSelectable != null)
                                    {
                                        _selectionManager.AddToSelection(_selectionManager.DraggingSelectable);
                                    }
                                }
                            }

                            // Alt-drag clones after the dragged part has been made part of the
                            // selection.
                            if (KeyboardShortCutManager.IsAlt)
                            {
                                ToolBar_Clone.Current.PerformClone();
                            }
                        }
                        else
                        {
                            // While a flexible brick is active, the drag targets a sub-brick. The
                            // pressed part is used only when no sub-brick was chosen before.
                            if (_selectionManager.SelectingSubBrick == null)
                            {
                                _selectionManager.SelectingSubBrick = _selectionManager.DraggingBrick;
                            }
                        }

                        // The initial transforms are snapshotted before IsOnDraggingBrick turns
                        // true. Drag math and DragCancelBrickAction read them as the fixed
                        // reference, and HandleOngoingDragAction skips a frame with an error when
                        // the dragged part has no entry.
                        _selectionManager.updateInitialTransform();

                        // Selectables get their own initial transforms, read back by
                        // TransformDraggingSelectables and the cancel path.
                        if (_selectionManager.SelectingListSelectables.Count > 0)
                        {
                            _selectableTransformService.BeginTransformingSelectables(_selectionManager
                                .SelectingListSelectables);
                        }

                        _selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld;
                        // Setting this raises onPostChangeDraggingState, which
                        // HandleDraggingStateChanged observes.
                        _selectionManager.IsOnDraggingBrick = true;
                    }
                    else
                    {
                        // No candidate means the drag draws a selection box instead.
                        _selectionManager.IsOnDraggingBrick = false;
                        IsOnAreaSelectionMode = true;
                    }

                    break;
                // Needs an active flexible brick, a candidate and a pressed mass; otherwise the
                // drag does nothing.
                case ToolModeT.FlexibleElementTool:
                    if (_flexibleBrickManager.ActiveFlexibleBrick != null && _selectionManager.DraggingBrick != null &&
                        _flexibleBrickManager.DraggingMass != null)
                    {
                        if (_selectionManager.SelectingSubBrick == null)
                        {
                            _selectionManager.SelectingSubBrick = _selectionManager.DraggingBrick;
                        }

                        _selectionManager.updateInitialTransform();
                        _selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld;
                        _selectionManager.IsOnDraggingBrick = true;
                        // Opens the undo bracket that DragEndBrickAction closes with
                        // EndTransforming.
                        _flexibleBrickManager.FlexibleBrickUndoHandler.BeginTransforming();
                    }
                    else
                    {
                        _selectionManager.IsOnDraggingBrick = false;
                    }

                    break;
                // These tools select by area only; a press on a part does not move it.
                case ToolModeT.Move:
                case ToolModeT.Clone:
                case ToolModeT.Hide:
                case ToolModeT.Hinge:
                    _selectionManager.IsOnDraggingBrick = false;
                    IsOnAreaSelectionMode = true;

                    break;
                // After the first connect step a drag draws no box, so the pending second click is
                // not disturbed.
                case ToolModeT.ConnectTool:
                    if (!ToolBar_SnapTool.Current.IsSecondClick)
                    {
                        IsOnAreaSelectionMode = true;
                    }

                    break;
                // A drag with the ruler measures from the press point; OnDragEnd fixes the end.
                case ToolModeT.Ruler:
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
                    break;
                // Prevent dragging with other tools except for the tools above.
                case ToolModeT.EyeDropper:
                case ToolModeT.PaintBucket:
                case ToolModeT.Hand:
                    break;
            }
        }

        /// <summary>
        /// Climbs from a hit collider to the top part inside the current edit scope and returns its
        /// transform. It also picks firstHitPartInSubModel: the hit part itself unless its
        /// ColorCode is 16. An ancestor with ColorCode not 16 replaces it when none is set yet, or
        /// when that ancestor is an assembly or flexible brick. Ancestors are checked up to and
        /// including the edit-boundary part.
        /// </summary>
        public static Transform FindPartTransform(Transform tempTransform, IAssemblyManager assemblyManager,
            ISubmodelEditingServiceWithLDraw submodelEditingService, out LDrawPart firstHitPartInSubModel,
            out LDrawPart firstHitPartInSubModelWithoutColor)
        {
            firstHitPartInSubModel = null;
            firstHitPartInSubModelWithoutColor = null;

            // Colliders without a DrawableElement leave both outputs null.
            if (tempTransform.GetComponent<DrawableElement>() != null)
            {
                firstHitPartInSubModel = tempTransform.GetComponent<DrawableElement>().LDrawPart;

                // For a divided model, the hit element is a child piece, so the part is read from
                // the parent element.
                if (firstHitPartInSubModel.Model.isDividedModel)
                {
                    firstHitPartInSubModel = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;
                }

                firstHitPartInSubModelWithoutColor = firstHitPartInSubModel;
            }

            // A ColorCode of 16 does not count as a hit colour, but the WithoutColor output keeps
            // the part.
            if (firstHitPartInSubModel != null && firstHitPartInSubModel.ColorCode == 16)
            {
                firstHitPartInSubModel = null;
            }

            // A collider tagged OrientedCollider sits one level below its part, so climbing starts
            // from its parent.
            if (tempTransform.CompareTag("OrientedCollider"))
            {
                tempTransform = tempTransform.parent;
            }

            // Stops at the child of GameWorld. Every transform on the way is read for a
            // DrawableElement on its parent.
            while (!tempTransform.parent.name.Equals("GameWorld"))
            {
                var tempHitPart = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;
                // The assembly/flexible test is made for every colour-bearing ancestor, so the
                // outermost such ancestor below the boundary wins.
                if (tempHitPart.ColorCode != 16)
                {
                    if (firstHitPartInSubModel == null || tempHitPart.Model.IsAssembly ||
                        tempHitPart.Model.IsFlexibleBrick)
                    {
                        firstHitPartInSubModel = tempHitPart;
                    }
                }

                // On reaching the edited submodel or assembly, the current transform, its child,
                // is returned, keeping picks inside the edit scope.
                if (submodelEditingService.EditingPart == tempHitPart ||
                    assemblyManager.EditingPart == tempHitPart)
                {
                    break;
                }

                tempTransform = tempTransform.parent;
            }

            return tempTransform;
        }

        /// <summary>
        /// Climbs like the static overload but records the path of parts, innermost first, for
        /// submodel descent. The edit-boundary test comes before adding, so the edited part itself
        /// is never in the list. The top part, whose parent is GameWorld, is added last.
        /// </summary>
        private Transform FindPartTransform(Transform tempTransform, out List<LDrawPart> hitPartListInSubModel)
        {
            hitPartListInSubModel = new List<LDrawPart>();

            if (tempTransform.GetComponent<DrawableElement>() != null)
            {
                var hitPartInSubModel = tempTransform.GetComponent<DrawableElement>().LDrawPart;

                // The directly hit part is left out when its ColorCode is 16.
                if (hitPartInSubModel.ColorCode != 16)
                {
                    hitPartListInSubModel.Add(hitPartInSubModel);
                }
            }

            if (tempTransform.CompareTag("OrientedCollider"))
            {
                tempTransform = tempTransform.parent;
            }

            while (!tempTransform.parent.name.Equals("GameWorld"))
            {
                var hitPartInSubModel = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;

                // no edit
                if (_submodelEditingService.EditingPart == hitPartInSubModel ||
                    _assemblyManager.EditingPart == hitPartInSubModel)
                {
                    // Reaching the part being edited ends the climb without adding it.
                    break;
                }

                // Passing a non-user-level saved submodel, a flexible brick or an assembly
                // restarts the list, so those are entered as a whole and their inner parts are
                // skipped.
                if ((hitPartInSubModel.Model.IsSavedAsSubModel && !hitPartInSubModel.Model.IsUserLevelSubModel) ||
                    hitPartInSubModel.Model.IsFlexibleBrick || hitPartInSubModel.Model.IsAssembly)
                {
                    hitPartListInSubModel?.Clear();
                }

                // The list ends with the top part, which is the same part as the one this method
                // returns.
                hitPartListInSubModel?.Add(hitPartInSubModel);
                tempTransform = tempTransform.parent;
            }

            return tempTransform;
        }

        /// <summary>
        /// Converts a raycast hit into pointing info. A collider with ISelectableWorldObject wins;
        /// otherwise the top part in scope is found. Without an active flexible brick, the result
        /// holds the part and its first colour-bearing sub-part. With one active, only hits on that
        /// brick count, reporting the directly hit sub-part; hits elsewhere return empty info, so
        /// other parts cannot be pointed at.
        /// </summary>
        private PointingBrickInfo RaycastHitToPointingBrickInfo(RaycastHit hitInfo, LDrawPart currentFlexibleBrick)
        {
            var tempTransform = hitInfo.collider.transform;
            var selectableWorldObject = tempTransform.GetComponent<ISelectableWorldObject>();
            if (selectableWorldObject != null)
            {
                return new PointingBrickInfo(selectableWorldObject.Selectable, hitInfo.point);
            }

            var partTransform = FindPartTransform(tempTransform, _assemblyManager, _submodelEditingService,
                out var firstHitPartInSubModel,
                out var firstHitPartInSubModelWithoutColor);
            var part = partTransform.GetComponent<DrawableElement>().LDrawPart;

            // Here the pointed part is paired with the first colour-bearing part on its path.
            if (currentFlexibleBrick == null)
            {
                return new PointingBrickInfo(part, firstHitPartInSubModel,
                    null, hitInfo.point);
            }

            // For the active flexible brick the in-brick slot gets the directly hit sub-part,
            // whatever its colour.
            if (part == currentFlexibleBrick)
            {
                return new PointingBrickInfo(part, null, firstHitPartInSubModelWithoutColor,
                    hitInfo.point);
            }

            // Empty info means nothing is pointed, so OnPress sets no drag candidate.
            return new PointingBrickInfo();
        }

        /// <summary>
        /// During a brick drag nothing happens here; OnMouseMove drives movement. Outside a drag it
        /// updates the selection box or continuous painting, unless the camera is orbiting or this
        /// press just committed a drag.
        /// </summary>
        [UsedImplicitly]
        private void OnDrag(Vector2 delta)
        {
            if (IgnoreEvent)
            {
                return;
            }

            if (!IsHover)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnDrag(delta)))
            {
                return;
            }

            if (!_selectionManager.IsOnDraggingBrick)
            {
                if (!_isReadyToClick && !_orbitControlForViewportCamera.IsOnControlOrbitControl)
                {
                    HandleOngoingDragAction();
                }
            }
        }

        /// <summary>
        /// Reverts a drag that is in progress and ends it, unless a flexible brick is active, whose
        /// mass drags are not reverted here. Parts go back through translateSelectingBricks with
        /// the initial matrix of the dragged brick, or of the header brick when no brick is
        /// dragged. Selectables get back their initial position and rotation.
        /// </summary>
        private void DragCancelBrickAction()
        {
            if (_selectionManager.IsOnDraggingBrick && _flexibleBrickManager.ActiveFlexibleBrick == null)
            {
                if (_selectionManager.SelectingCount > 0)
                {
                    var initialTransformMap = _selectionManager.InitialTransformMap;
                    // The header brick stands in when only a selectable was dragged.
                    var draggingBrick = _selectionManager.DraggingBrick ?? _selectionManager.HeaderBrick;
                    if (!initialTransformMap.TryGetValue(draggingBrick, out var translateMatrix))
                    {
                        translateMatrix = Matrix4x4.identity;
                    }

                    // A brick missing from InitialTransformMap is sent to the identity matrix.
                    _belleMexWrapper.translateSelectingBricks(draggingBrick, translateMatrix, false);
                }

                // Runs even with no selected parts, so a selectable-only drag is reverted too.
                foreach (var selectable in _selectionManager.SelectingListSelectables)
                {
                    if (_selectableTransformService.TryGetInitialTransform(selectable, out var initialMatrix))
                    {
                        selectable.Position = initialMatrix.GetPosition();
                        selectable.Rotation = initialMatrix.rotation;
                    }
                }
                // Set after the transforms are restored, so handlers of the state change see the
                // reverted poses.
                _selectionManager.IsOnDraggingBrick = false;
            }
        }

        /// <summary>
        /// Commits a drag. With collision checking on, and not for flexible drags, any selected
        /// part in the Colliding state aborts the commit and the drag continues. Otherwise the drag
        /// state is cleared and the final position submitted. Selectable transforms are submitted
        /// or cancelled, initial transforms are refreshed and OnDragCompleted is raised. Alt or the
        /// Clone tool then clones whenever no flexible brick is active.
        /// </summary>
        public void DragEndBrickAction(bool ignoreCollisionCheck)
        {
            if (_selectionManager.IsOnDraggingBrick)
            {
                // Recorded before the collision check, so even an aborted commit suppresses the
                // click of this press.
                _lastDragEndFrameCount = Time.frameCount;
                // ignoreCollisionCheck lets callers commit regardless of overlap.
                if (_flexibleBrickManager.ActiveFlexibleBrick == null && !ignoreCollisionCheck &&
                    _preferences.BelleMexConfig.UseCollisionCheck)
                {
                    foreach (var brick in _selectionManager.SelectingList)
                    {
                        if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(brick, out var drawedPart) &&
                            drawedPart.State == DrawableElementState.Colliding)
                        {
                            // Returning here leaves IsOnDraggingBrick true and skips the clone
                            // step.
                            return;
                        }
                    }
                }

                // Read before the flag is cleared, because clearing IsOnDraggingBrick may also
                // reset the paste flag inside SelectionManager.
                var isDraggingStartAfterPasting = _selectionManager.IsOnDraggingBrickByPaste;
                _selectionManager.IsOnDraggingBrick = false;
                _flexibleBrickManager.DraggingMass = null;

                var transformed = false;

                if (_flexibleBrickManager.ActiveFlexibleBrick == null)
                {
                    // The header brick stands in when the drag started from a selectable.
                    var draggingBrick = _selectionManager.DraggingBrick ?? _selectionManager.HeaderBrick;
                    if (draggingBrick != null)
                    {
                        // The third argument is true for ordinary drags and false for paste drags.
                        _belleMexWrapper.translateSelectingBricks(draggingBrick, draggingBrick.Position,
                            !isDraggingStartAfterPasting);
                        transformed = true;
                    }
                }
                else
                {
                    _flexibleBrickManager.FlexibleBrickUndoHandler.EndTransforming();
                }

                // Selectables are submitted only when a brick translation ran above. A drag with
                // neither a dragging nor a header brick passes Cancel.
                _selectableTransformService.EndTransformingSelectables(transformed
                    ? UndoType.Submit
                    : UndoType.Cancel);

                // Refreshed so that the next drag or cancel starts from the committed poses.
                _selectionManager.updateInitialTransform();
                _selectionManager.DraggingBrick = null;
                _selectionManager.DraggingSelectable = null;
                SnapInEffect.Start();
                OnDragCompleted?.Invoke();
            }

            // Reached whenever no collision abort happened, whether or not a drag was in progress.
            if (_flexibleBrickManager.ActiveFlexibleBrick == null)
            {
                if (KeyboardShortCutManager.IsAlt ||
                    _preferences.BelleMexConfig.ToolMode == ToolModeT.Clone)
                {
                    ToolBar_Clone.Current.PerformClone();
                }
            }
        }

        /// <summary>
        /// Finds a new position for the dragged mass of the active flexible brick. Returns true
        /// with a snapped transform, or false with identity and the unsnapped position in the
        /// flexible brick's local space. End nodes try a sub-brick snap. Other masses with a
        /// connectivity try a connectivity snap and turn its movement into a mass offset.
        /// </summary>
        private bool GetNewPositionForDragMass(out Matrix4x4 newTransform, out Vector3 newMassLocalPos,
            ViewportCameraRig cameraRig)
        {
            var raycastCamera = cameraRig.RaycastCamera;
            var ray = raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

            Vector3 newTargetPos;
            var isHit = false;
            // A Default-layer collider under the cursor gives the target directly.
            if (Physics.Raycast(ray, out var hitInfo, Mathf.Infinity, _defaultLayerMask))
            {
                newTargetPos = hitInfo.point;
            }
            else
            {
                // Without a collider hit, the ground plane is used, but only inside the base plate
                // rectangle. Off the plate, a camera-facing plane through the drag start point is
                // used instead.
                newTargetPos = GetTargetPositionOnGround(raycastCamera, out isHit);
                if (!isHit || !_ground.BasePlateInfo.Rect.Contains(new Vector2(newTargetPos.x, newTargetPos.z)))
                {
                    // This is the two-point private overload. The second point lies along the ray
                    // at twice the distance to the start point; only its direction from ray.origin
                    // matters, since dist is not bounded.
                    newTargetPos = LineToPlaneIntersection(_selectionManager.StartBrickPosInWorld,
                        raycastCamera.transform.forward * -1,
                        ray.origin,
                        ray.origin + ray.direction * ((_selectionManager.StartBrickPosInWorld - ray.origin).magnitude * 2));
                    isHit = true;
                }
            }

            var flexibleBrick = _flexibleBrickManager.ActiveFlexibleBrick;
            // Taken before combining with the parent matrix, to map results into the flexible
            // brick's local space.
            var transformInverseBeforeCombined = flexibleBrick.TransformMatrix.inverse;

            var submodelInverse = _submodelEditingService.ParentCombinedTransformMatrix
                .inverse; // For positional change of submodel as parent.
            // The grab offset is added so the mass keeps its offset from the cursor.
            var localNewTargetPos = submodelInverse.MultiplyPoint3x4(newTargetPos) +
                                    _selectionManager.StartBrickPosInWorld - _selectionManager.StartHitPosInWorld;
            var isDraggingMassAEndNode = _flexibleBrickManager.IsDraggingMassAEndNode;

            // End nodes snap as sub-bricks; other masses snap through the connectivity they carry,
            // if any.
            if (isDraggingMassAEndNode)
            {
                // isHit tells the snapper whether the target came from a plane rather than a
                // collider.
                if (_globalConnectivityManager.getTransformToSnapInForSubBrick(out newTransform, cameraRig,
                    newTargetPos,
                    _selectionManager.SelectingSubBrick, isHit))
                {
                    // The snapped transform's origin becomes the mass position in flexible-brick
                    // space.
                    newMassLocalPos = transformInverseBeforeCombined.MultiplyPoint3x4(
                        newTransform.MultiplyPoint3x4(Vector3.zero));
                    return true;
                }
            }
            else
            {
                var flexiblePartManipulator = _flexibleBrickManager.ActiveFlexiblePartManipulator;
                if (flexiblePartManipulator.TryGetConnectivity(_flexibleBrickManager.DraggingMass,
                    out var connectivity))
                {
                    // The world-like matrix of the connectivity's parent, used as the starting
                    // pose for the snap.
                    var parentTransformMatrix =
                        flexibleBrick.TransformMatrix * connectivity.ParentTransformable.TransformMatrix;
                    var cursorPos = flexibleBrick.TransformMatrix.MultiplyPoint3x4(_flexibleBrickManager.DraggingMass.Pos);
                    // How far the cursor moved away from the mass; the parent matrix is shifted by
                    // the same amount.
                    var positionOffset = localNewTargetPos - cursorPos;
                    var cachedMatrix = parentTransformMatrix;
                    // SetColumn takes a Vector4, and a Vector3 converts with w = 0, which sets m33
                    // to 0. The next line restores the affine 1.
                    cachedMatrix.SetColumn(3, cachedMatrix.GetPosition() + positionOffset);
                    cachedMatrix.m33 = 1;

                    // A snap gives the pose the connectivity's parent would take.
                    if (_globalConnectivityManager.GetTransformToSnapIn(out newTransform, cameraRig,
                        cachedMatrix, connectivity))
                    {
                        // The connectivity position is sampled under the unsnapped and then the
                        // snapped pose; their difference is how far the snap moved the connection
                        // point. The connectivity is left in the snapped orientation.
                        connectivity.UpdateConnectivityOrientationInfo(parentTransformMatrix);
                        var originalPositionInLocal = connectivity.Position;
                        connectivity.UpdateConnectivityOrientationInfo(newTransform);
                        var positionOffsetInLocal = connectivity.Position - originalPositionInLocal;

                        // Adding that movement to the mass's current point moves the mass by
                        // exactly the snap movement.
                        var localPosition = cursorPos + positionOffsetInLocal;

                        newMassLocalPos = transformInverseBeforeCombined.MultiplyPoint3x4(localPosition);

                        return true;
                    }
                }
            }

            // Fallback when no snap applies: the grab-offset target in flexible-brick local space.
            newMassLocalPos = transformInverseBeforeCombined.MultiplyPoint3x4(localNewTargetPos);
            newTransform = Matrix4x4.identity;
            return false;
        }

        /// <summary>
        /// Computes the drag target matrix, in edit-scope local space, for the dragged part or
        /// selectable. The target comes from a camera-facing plane when orbitControl.fai is 0,
        /// otherwise from a collider hit and/or the ground. It is then pushed out of walls, lifted
        /// above the base plate and tried for a connectivity snap for parts. Otherwise a TRS is
        /// built from the grid-rounded position and the reference rotation.
        /// </summary>
        public Matrix4x4 GetNewTransformForDragPart(ViewportCameraRig cameraRig)
        {
            using (s_GetNewTransformForDragPartMarker.Auto())
            {
                var worldAdditionalOffset = Vector3.zero;
                var raycastCamera = cameraRig.RaycastCamera;
                var orbitControl = cameraRig.OrbitControl;

                var ray = raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

                var rayHitPositionAjustmentByPlaneIntersection = false;

                // With fai exactly 0, the drag runs on a plane through the start hit that faces
                // the camera, and the ground and collider tests below do not set the target.
                if (orbitControl.fai == 0.0f)
                {
                    var planePosition = _selectionManager.StartHitPosInWorld;
                    var planeNormal = raycastCamera.transform.forward;
                    var isHit = false;
                    var targetPos = LineToPlaneIntersection(planePosition, planeNormal, ray.origin, ray.direction,
                        out isHit);

                    // The ray starts at the camera and the plane faces it, so a miss is logged and
                    // identity returned.
                    if (!isHit)
                    {
                        Debug.LogError(
                            "Did not hit plane perpendicular to camera. This should not happen.\n" +
                            $"Plane position: {planePosition}, Plane normal: {planeNormal}\n" +
                            $"Ray origin: {ray.origin}, Ray direction: {ray.direction}.");
                        return Matrix4x4.identity;
                    }

                    rayHitPositionAjustmentByPlaneIntersection = true;

                    // The grab offset is applied, then x and z are grid-rounded. y is rounded only
                    // with snap-in.
                    worldAdditionalOffset = targetPos + _selectionManager.StartBrickPosInWorld -
                                            _selectionManager.StartHitPosInWorld;
                    worldAdditionalOffset.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(worldAdditionalOffset.x);
                    worldAdditionalOffset.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(worldAdditionalOffset.z);

                    if (_preferences.BelleMexConfig.UseSnapIn)
                    {
                        worldAdditionalOffset.y =
                            _preferences.BelleMexConfig.GridType.RoundToGridUnitY(worldAdditionalOffset.y);
                    }
                }

                RaycastHit hitInfo = default;
                var targetPosOnGround = Vector3.zero;
                var rayHitPosition = Vector3.zero;
                var isGroundHit = false;
                var isCollided = false;
                var selectable = _selectionManager.DraggingSelectable;
                var isSelectable = selectable != null;
                // Without snap-in, a collider hit wins and the ground is tried only when nothing
                // is hit. With snap-in, the ground is always tried and a collider hit is checked
                // as well, so both flags can be true. Selectables never raycast colliders, so they
                // move on the ground or plane.
                if (!_preferences.BelleMexConfig.UseSnapIn)
                {
                    // The drag collision mask includes locked reference images, so bricks stop
                    // against them though they cannot be picked.
                    if (!isSelectable &&
                        Physics.Raycast(ray, out hitInfo, Mathf.Infinity, _dragCollisionLayerMask))
                    {
                        rayHitPosition = hitInfo.point;
                        isCollided = true;
                    }
                    else if (!rayHitPositionAjustmentByPlaneIntersection)
                    {
                        targetPosOnGround = GetTargetPositionOnGround(raycastCamera, out isGroundHit);
                    }
                }
                else
                {
                    if (!rayHitPositionAjustmentByPlaneIntersection)
                    {
                        targetPosOnGround = GetTargetPositionOnGround(raycastCamera, out isGroundHit);
                    }

                    if (!isSelectable &&
                        Physics.Raycast(ray, out hitInfo, Mathf.Infinity, _dragCollisionLayerMask))
                    {
                        rayHitPosition = hitInfo.point;
                        isCollided = true;
                    }
                }

                // The grab offset, reused for both the ground target and the collider end point.
                var startPointOffset = _selectionManager.StartBrickPosInWorld - _selectionManager.StartHitPosInWorld;
                var endPointPos = rayHitPosition + startPointOffset;

                // The ground-based target is used only when the camera-plane path did not run.
                if (!rayHitPositionAjustmentByPlaneIntersection)
                {
                    worldAdditionalOffset = targetPosOnGround + startPointOffset;

                    if (!isCollided)
                    {
                        // With no ground hit, the target falls back to the orbit target at
                        // base-plate altitude.
                        if (!isGroundHit)
                        {
                            // For the clamp below, with the orbit target at (0,0,0) an offset of
                            // (20000,0,0) becomes (15000,0,0).
                            worldAdditionalOffset = orbitControl.targetPos;
                            worldAdditionalOffset.y = _ground.BasePlateInfo.Altitude;
                        }
                        else
                        {
                            // Clamp world additional offset in magnitude.
                            worldAdditionalOffset = orbitControl.TargetPos +
                                                    Vector3.ClampMagnitude(
                                                        worldAdditionalOffset - orbitControl.TargetPos,
                                                        k_MaxBrickDraggingDistanceFromViewportCenterOnGround);
                        }
                    }
                }

                // Rays running more nearly parallel to the wall than this are handled by pushing
                // along the wall normal.
                const float wallEpsilon = 0.0001f;
                if (isCollided && hitInfo.collider != null)
                {
                    // Flipped so the normal points into the hit surface; positive dot products
                    // mean depth past the wall.
                    var wallNormal = -hitInfo.normal;
                    var wallPos = hitInfo.point;

                    // Brick going into the wall:
                    float maximumDepthOfBricks = 0;
                    var startingPart = _selectionManager.DraggingBrick;

                    // Each bound corner is placed relative to the end point, and its depth past
                    // the hit plane is measured; the deepest positive depth is removed.
                    var startingBoundsPositions = startingPart.GetBoundsVertices();
                    foreach (var vertex in startingBoundsPositions)
                    {
                        var distanceToPoint = vertex - startingPart.Position;
                        var distanceToWall = Vector3.Dot(endPointPos + distanceToPoint - wallPos,
                            wallNormal);
                        if (distanceToWall > maximumDepthOfBricks)
                        {
                            maximumDepthOfBricks = distanceToWall;
                        }
                    }

                    // Zero depth means no corner crosses the wall and the end point stays.
                    if (maximumDepthOfBricks > 0)
                    {
                        // The cosine between the wall normal and the ray tells how much of a move
                        // along the ray goes into the wall.
                        var rayDirectionAlignedWithWall = Vector3.Dot(wallNormal, ray.direction);
                        if (rayDirectionAlignedWithWall < wallEpsilon)
                        {
                            endPointPos -= wallNormal * maximumDepthOfBricks;
                        }
                        else
                        {
                            // Moving back along the ray by depth / dot retreats exactly depth
                            // along the normal. Example: depth 8, dot 0.5, so the point moves 16
                            // back along the ray and 8 out of the wall.
                            endPointPos -= ray.direction * maximumDepthOfBricks / rayDirectionAlignedWithWall;
                        }
                    }
                }

                // On a ground hit, the target is raised so the object clears the base plate while
                // staying on the mouse ray.
                if (isGroundHit)
                {
                    var parentMatrix = _submodelEditingService.ParentCombinedTransformMatrix;
                    // Points from the hit back toward the camera; moving along it keeps the target
                    // under the cursor.
                    var rightVector = -1.0f * ray.direction.normalized;
                    float amountToPullUp;

                    if (!isSelectable)
                    {
                        // Without a bottom brick there is no reference corner, so identity is
                        // returned.
                        var bottomBrick = _selectionManager.BottomBrick;
                        if (bottomBrick == null)
                        {
                            return Matrix4x4.identity;
                        }
                        var bottomPartRotationAlone = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentMatrix) *
                                                      Matrix4x4Utility.GetQuaternionFromTransformMatrix(bottomBrick.TransformMatrix);
                        // The corner comes from the bottom brick rotated by its own and the
                        // parent's rotation only, without translation.
                        var bottomPartRBFCorner =
                            bottomBrick.getRightBottomFarCorner(
                                Matrix4x4.TRS(Vector3.zero,
                                    bottomPartRotationAlone,
                                    Vector3.one));

                        // How far that corner, placed at the target, sits above the base plate
                        // altitude.
                        amountToPullUp =
                            (worldAdditionalOffset + parentMatrix.MultiplyVector(
                                bottomBrick.Position - _selectionManager.DraggingBrick.Position)
                             + bottomPartRBFCorner).y - _ground.BasePlateInfo.Altitude;
                    }
                    else
                    {
                        // For selectables, the highest y among the rotated, half-size-scaled unit
                        // box corners is used as the offset.
                        var maxHeight = 0.0f;
                        var transform = Matrix4x4.TRS(Vector3.zero, selectable.Rotation, Vector3.Scale(
                            selectable.LocalSize * 0.5f, selectable.Scale));
                        foreach (var vertex in s_UnitBoundsVertices)
                        {
                            var pos = transform.MultiplyPoint3x4(vertex);
                            maxHeight = Mathf.Max(maxHeight, pos.y);
                        }
                        
                        amountToPullUp = (worldAdditionalOffset.y + maxHeight
                                                                            - _ground.BasePlateInfo.Altitude);
                    }

                    // Dividing by the reverse ray's y gives a move along the ray whose vertical
                    // part equals |amountToPullUp|. Example: amount 24 with rightVector.y 0.5
                    // moves 48 along the ray and raises y by 24.
                    worldAdditionalOffset += Mathf.Abs(amountToPullUp / rightVector.y) * rightVector;
                }

                // On a collider hit, the pointing info follows the hit part and the end point is
                // moved into edit-scope local space.
                if (isCollided)
                {
                    var subModel = hitInfo.collider.transform;
                    var childPart = FindPartTransform(subModel, _assemblyManager, _submodelEditingService,
                        out var hitPartInSubModel, out _);

                    // The static FindPartTransform keeps the pointed part inside the edit scope; a
                    // transform without a DrawableElement gives empty info.
                    _selectionManager.PointingBrickInfo = childPart.TryGetComponent(out DrawableElement drawableElement)
                        ? new PointingBrickInfo(drawableElement.LDrawPart, null, null, hitInfo.point)
                        : default;

                    // subBrickControl get hit point in local.
                    var inverseTransform = _submodelEditingService.ParentCombinedTransformMatrix.inverse;
                    // The collider path works in world space until here; the snap and TRS below
                    // expect local coordinates.
                    endPointPos = inverseTransform.MultiplyPoint3x4(endPointPos);
                }
                else
                {
                    _selectionManager.PointingBrickInfo = default;
                }

                // ParentCombinedTransformMatrix under a different local name, with its inverse
                // kept for converting to and from world space.
                var submarineMatrix = _submodelEditingService.ParentCombinedTransformMatrix;
                var inverseSubmarineMatrix = submarineMatrix.inverse;

                // The ground or plane offset is converted to local space in every case except a
                // collider-only hit, where endPointPos drives the result.
                if (isGroundHit || rayHitPositionAjustmentByPlaneIntersection || !isCollided)
                {
                    worldAdditionalOffset = inverseSubmarineMatrix.MultiplyPoint3x4(worldAdditionalOffset);
                }

                // Only parts snap. A successful snap returns at once, skipping grid rounding, and
                // starts the snap blink.
                if (!isSelectable &&
                    _globalConnectivityManager.getTransformToSnapIn(out var newMatrix,
                        cameraRig,
                        !isCollided,
                        endPointPos,
                        worldAdditionalOffset,
                        _selectionManager.DraggingBrick, !rayHitPositionAjustmentByPlaneIntersection))
                {
                    // The blink flag is read by the snap effect that DrawBoundingBox updates each
                    // frame.
                    SnapInEffect.SetFlagToBlink(true);
                    return newMatrix;
                }

                // Only the rotation of this matrix is used. It comes from a per-drag hint when one
                // exists, else from the initial transform.
                var referenceTransform = Matrix4x4.identity;
                if (isSelectable)
                {
                    // Selectable matrices are world-space, so they are taken into local space
                    // first.
                    if (_selectableTransformService.TryGetInitialTransform(selectable, out var initialMatrix))
                    {
                        if (_selectionManager.DraggingTransformMapSelectables.TryGetValue(selectable,
                            out var transformHint))
                        {
                            referenceTransform = inverseSubmarineMatrix * transformHint;
                        }
                        else
                        {
                            referenceTransform = inverseSubmarineMatrix * initialMatrix;
                        }
                    }
                }
                // Brick Not Snapped In.
                else if (!_selectionManager.InitialTransformMap.TryGetValue(_selectionManager.DraggingBrick,
                    out referenceTransform))
                {
                    // A part without an initial transform keeps no rotation.
                    referenceTransform = Matrix4x4.identity;
                }
                else
                {
                    // The drag hint, when present, overrides the initial rotation.
                    if (_selectionManager.DraggingTransformMap.TryGetValue(_selectionManager.DraggingBrick,
                        out var transformHint))
                    {
                        referenceTransform = transformHint;
                    }
                }

                // No collision: the position comes from the offset, grid-rounded in x and z.
                // Selectables are rounded in world space and converted back.
                if (!isCollided)
                { 
                    // Selectables are rounded in world space so their grid matches the world grid.
                    var localPos = isSelectable ? submarineMatrix.MultiplyPoint3x4(worldAdditionalOffset) : worldAdditionalOffset;
                    
                    localPos.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(localPos.x);
                    localPos.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(localPos.z);

                    worldAdditionalOffset = isSelectable ? inverseSubmarineMatrix.MultiplyPoint3x4(localPos) : localPos;
                    
                    newMatrix = Matrix4x4.TRS(worldAdditionalOffset, Matrix4x4Utility.GetQuaternionFromTransformMatrix(referenceTransform), Vector3.one);
                }
                else if (raycastCamera.orthographic || _preferences.BelleMexConfig.UseSnapIn)
                {
                    // An orthographic camera or snap-in rounds all three axes of the collider end
                    // point.
                    endPointPos.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(endPointPos.x);
                    endPointPos.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(endPointPos.z);
                    endPointPos.y = _preferences.BelleMexConfig.GridType.RoundToGridUnitY(endPointPos.y);

                    newMatrix = Matrix4x4.TRS(endPointPos, Matrix4x4Utility.GetQuaternionFromTransformMatrix(referenceTransform), Vector3.one);
                }
                else
                {
                    // Perspective without snap-in: the height is corrected from a trial matrix so
                    // a brick corner meets the hit height, then rounded in world space.
                    var parentMatrix = _submodelEditingService.ParentCombinedTransformMatrix;
                    newMatrix = Matrix4x4.TRS(endPointPos, Matrix4x4Utility.GetQuaternionFromTransformMatrix(referenceTransform), Vector3.one);
                    endPointPos = parentMatrix.MultiplyPoint3x4(endPointPos);

                    // From above the plate, the corner returned by getLeftTopNearCorner is matched
                    // to the hit height; from below, the one returned by getRightBottomFarCorner.
                    if (raycastCamera.transform.position.y > _ground.BasePlateInfo.Altitude)
                    {
                        endPointPos.y +=
                            (rayHitPosition -
                             _selectionManager.BottomBrick.getLeftTopNearCorner(parentMatrix * newMatrix)).y;
                    }
                    else
                    {
                        endPointPos.y +=
                            (rayHitPosition -
                             _selectionManager.BottomBrick.getRightBottomFarCorner(parentMatrix * newMatrix)).y;
                    }

                    endPointPos.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(endPointPos.x);
                    endPointPos.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(endPointPos.z);
                    endPointPos.y = _preferences.BelleMexConfig.GridType.RoundToGridUnitY(endPointPos.y);

                    // Back to local space for the final matrix.
                    endPointPos = parentMatrix.inverse.MultiplyPoint3x4(endPointPos);
                    newMatrix = Matrix4x4.TRS(endPointPos, Matrix4x4Utility.GetQuaternionFromTransformMatrix(referenceTransform), Vector3.one);
                }

                return newMatrix;
            }
        }

        /// <summary>
        /// Runs for each move. During a drag it makes this viewport current and moves either a
        /// flexible mass or the dragged parts and selectables, and keeps the pointing position
        /// following them. Outside a drag it draws the selection box, or with modifier keys or
        /// other tools it paints continuously under a paint-bucket drag.
        /// </summary>
        private void HandleOngoingDragAction()
        {
            using (s_InDragActionMarker.Auto())
            {
                if (_selectionManager.IsOnDraggingBrick)
                {
                    // Dragging into another viewport makes it current, so later input goes to it.
                    if (_viewportsManager.CurrentViewport != _viewport)
                    {
                        _viewportsManager.CurrentViewport = _viewport;
                    }

                    // Flexible mass drags use GetNewPositionForDragMass; everything else uses
                    // GetNewTransformForDragPart.
                    if (_flexibleBrickManager.ActiveFlexibleBrick != null && _flexibleBrickManager.DraggingMass != null)
                    {
                        // Drag part of a flexible element.
                        if (!_flexibleBrickManager.DraggingMass.IsLocked)
                        {
                            // Locked masses are not moved, only reported by the tooltip.
                            var shouldUpdateDragTransform =
                                GetNewPositionForDragMass(out var newTransform, out var newPosition, _viewportCameraRig);

                            if (shouldUpdateDragTransform)
                            {
                                // End-node snaps are given as head or tail brick positions; adding
                                // the mass-to-brick offset places the mass where the snapped brick
                                // should be.
                                if (_selectionManager.SelectingSubBrick == _flexibleBrickManager.HeadBrick)
                                {
                                    newPosition += _flexibleBrickManager.DraggingMass.Pos -
                                                   _flexibleBrickManager.HeadBrick.Position;
                                }
                                else if (_selectionManager.SelectingSubBrick == _flexibleBrickManager.TailBrick)
                                {
                                    newPosition += _flexibleBrickManager.DraggingMass.Pos -
                                                   _flexibleBrickManager.TailBrick.Position;
                                }
                            }

                            {
                                // moveDiff is measured from the mass's current position, so a fast
                                // pointer falls back to force pulling.
                                var moveDiff = newPosition - _flexibleBrickManager.DraggingMass.Pos;
                                // A snapped move shorter than one XZ unit of GridType.MediumFine places the
                                // mass directly. Longer or unsnapped moves pull it with a force
                                // instead.
                                if (shouldUpdateDragTransform &&
                                    moveDiff.magnitude < GridType.MediumFine.UnitValueXZ())
                                {
                                    _flexibleBrickManager.TranslateAFlexibleMass(_flexibleBrickManager.DraggingMass,
                                        newPosition);
                                    if (_selectionManager.SelectingSubBrick != null)
                                    {
                                        _selectionManager.SelectingSubBrick.TransformMatrix =
                                            _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix.inverse *
                                            newTransform;
                                    }
                                }
                                else
                                {
                                    _flexibleBrickManager.ForceAFlexibleMass(_flexibleBrickManager.DraggingMass,
                                        newPosition);
                                }
                            }
                        }
                        else
                        {
                            _tooltipService.ShowTooltip(k_LockedControlPointDraggingTooltipText);
                        }

                        // The pointing position follows the mass in world space, offset by the
                        // original grab offset.
                        var pos = _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix.MultiplyPoint3x4(
                            _flexibleBrickManager
                                .DraggingMass
                                .Pos);
                        var globalPos = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(pos);

                        _selectionManager.PointingPosInWorld =
                            _selectionManager.StartHitPosInWorld + globalPos -
                            _selectionManager.StartBrickPosInWorld;
                    }
                    else
                    {
                        // Target matrix of the dragged object in edit-scope local space.
                        var newTransform = GetNewTransformForDragPart(_viewportCameraRig);

                        Matrix4x4 referenceStartTransform;
                        var selectable = _selectionManager.DraggingSelectable;
                        var part = _selectionManager.DraggingBrick;
                        var parentTransform = _submodelEditingService.ParentCombinedTransformMatrix;
                        var invParentTransform = parentTransform.inverse;
                        // The reference start pose for the delta comes from InitialTransformMap
                        // for a part, or from the selectable's initial transform.
                        if (part != null)
                        {
                            if (!_selectionManager.InitialTransformMap.TryGetValue(part,
                                out referenceStartTransform))
                            {
                                Debug.LogError(
                                    $"Dragging part {part.PartName} with no initial transform.");
                                return;
                            }
                        }
                        else if (selectable != null)
                        {
                            if (_selectableTransformService.TryGetInitialTransform(selectable,
                                out var initialMatrix))
                            {
                                // Scale is dropped so the delta below is a pure move and rotation.
                                initialMatrix =
                                    Matrix4x4.TRS(initialMatrix.GetPosition(), initialMatrix.rotation, Vector3.one);
                                referenceStartTransform = invParentTransform * initialMatrix;
                            }
                            else
                            {
                                Debug.LogError(
                                    $"Dragging selectable {selectable} with no initial transform.");
                                return;
                            }
                        }
                        else
                        {
                            Debug.LogError("No dragging selectable or part.");
                            return;
                        }

                        // The rigid motion that maps the start pose onto the new pose.
                        var deltaMatrix = newTransform * referenceStartTransform.inverse;
                        
                        if (_selectionManager.SelectingCount > 0)
                        {
                            // With a dragged brick, the new matrix is passed as it is. With only a
                            // selectable dragged, the delta is applied to the header brick's
                            // initial matrix so selected bricks follow the selectable.
                            var draggedPart = _selectionManager.DraggingBrick;
                            var movementDelta = newTransform;
                            if (draggedPart == null)
                            {
                                draggedPart = _selectionManager.HeaderBrick;
                                _selectionManager.InitialTransformMap.TryGetValue(draggedPart, out var headerInitial);
                                movementDelta = deltaMatrix * headerInitial;
                            }

                            _belleMexWrapper.translateSelectingBricks(draggedPart, movementDelta, false);
                        }

                        if (_selectionManager.SelectingListSelectables.Count > 0)
                        {
                            // The local delta is conjugated by the parent matrix, because
                            // selectables live in world space.
                            var deltaInWorldSpace = parentTransform * deltaMatrix * invParentTransform;
                            TransformDraggingSelectables(deltaInWorldSpace);
                        }

                        // The pointing position follows whichever object is dragged, offset by the
                        // grab offset.
                        if (_selectionManager.DraggingBrick != null)
                        {
                            _selectionManager.PointingPosInWorld =
                                _selectionManager.StartHitPosInWorld + _selectionManager.DraggingBrick.Position -
                                _selectionManager.StartBrickPosInWorld;
                        }
                        else
                        {
                            _selectionManager.PointingPosInWorld =
                                _selectionManager.StartHitPosInWorld + _selectionManager.DraggingSelectable.Position -
                                _selectionManager.StartBrickPosInWorld;
                        }
                    }
                }
                else if (DragDropBrick.draggingDragDropBrick == null)
                {
                    // Same conditions as the IsOnAreaSelectionMode setter, so the box updates only
                    // when it could be active.
                    if (!KeyboardShortCutManager.IsShift && !UnityEngine.Input.GetKey(KeyCode.Space) &&
                        !KeyboardShortCutManager.IsCtrl &&
                        _preferences.BelleMexConfig.ToolMode != ToolModeT.PaintBucket &&
                        _preferences.BelleMexConfig.ToolMode != ToolModeT.EyeDropper &&
                        _preferences.BelleMexConfig.ToolMode != ToolModeT.Ruler &&
                        _preferences.BelleMexConfig.ToolMode != ToolModeT.FlexibleElementTool)
                    {
                        DrawAreaSelectionBox();
                    }
                    else
                    {
                        IsOnAreaSelectionMode = false;
                        // A drag with the paint bucket active repaints each part passed over.
                        if (PaintBucket.current.IsActive && Physics.Raycast(
                            _raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition),
                            out var hitInfo, Mathf.Infinity, _defaultLayerMask))
                        {
                            var tempTransform = hitInfo.collider.transform;
                            tempTransform =
                                FindPartTransform(tempTransform, _assemblyManager, _submodelEditingService, out var part,
                                    out _);

                            // The first colour-bearing part on the path is repainted when there is
                            // one; otherwise the top part.
                            if (part != null)
                            {
                                if (part.ColorCode != _selectedColorService.SelectedLDrawColor)
                                {
                                    _belleMexWrapper.changeBrickColor(part, _selectedColorService.SelectedLDrawColor);
                                }
                            }
                            else
                            {
                                var hitPart = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                                if (hitPart.ColorCode != _selectedColorService.SelectedLDrawColor)
                                {
                                    _belleMexWrapper.changeBrickColor(hitPart, _selectedColorService.SelectedLDrawColor);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a world-space delta to each selected selectable's initial pose, not its current
        /// one, so repeated calls with growing deltas do not add up. A missing initial transform is
        /// logged and that selectable skipped.
        /// </summary>
        private void TransformDraggingSelectables(Matrix4x4 offsetMatrix)
        {
            foreach (var selectable in _selectionManager.SelectingListSelectables)
            {
                if (!_selectableTransformService.TryGetInitialTransform(selectable, out var initial))
                {
                    Debug.LogError(
                        $"Dragging selectable {selectable} that we don't have an initial transform for.");
                    continue;
                }

                // Position and rotation are set; scale is left unchanged.
                selectable.Position = offsetMatrix.MultiplyPoint3x4(initial.GetPosition());
                selectable.Rotation = offsetMatrix.rotation * initial.rotation;
            }
        }

        /// <summary>
        /// Approximate half-height of the view at the orbit distance. Orthographic cameras return
        /// orthographicSize. Perspective returns ZoomDistance times tan(fov/2). Example: distance
        /// 1000, fov 60, so 1000 × tan 30° ≈ 577.
        /// </summary>
        public float GetApproximateWorldRadiusOfViewAtOrigin()
        {
            if (_raycastCamera.orthographic)
            {
                return _raycastCamera.orthographicSize;
            }

            var viewDistanceAtOrigin = _orbitControlForViewportCamera.ZoomDistance;
            var offsetFactor = Mathf.Tan(Mathf.Deg2Rad * _raycastCamera.fieldOfView * 0.5f);
            return viewDistanceAtOrigin * offsetFactor;
        }

        /// <summary>
        /// Ends an area selection with the follow-up for the tool: clone, hide, or open a palette.
        /// A left-button ruler drag fixes its end point. A brick drag is not ended here; it stays
        /// active after release and is committed by a later press, double-click or paste
        /// preparation.
        /// </summary>
        [UsedImplicitly]
        private void OnDragEnd()
        {
            if (IgnoreEvent)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnDragEnd()))
            {
                return;
            }

            // The selection itself was already updated during the drag by DrawAreaSelectionBox.
            if (IsOnAreaSelectionMode)
            {
                switch (_preferences.BelleMexConfig.ToolMode)
                {
                    case ToolModeT.Clone:
                        ToolBar_Clone.Current.PerformClone();
                        break;

                    case ToolModeT.Hide:
                        ToolBar_Hide.Current.PerformHide();
                        break;
                    case ToolModeT.Move:
                        _actionPaletteService.ActivateMoveTool();
                        break;
                    case ToolModeT.Hinge:
                        _actionPaletteService.ActivateRotationTool();
                        break;
                    case ToolModeT.Select:
                        if (_preferences.BelleMexConfig.SelectionMode == SelectionModeType.Rotate)
                        {
                            _actionPaletteService.ActivateRotationTool();
                        }
                        else
                        {
                            _actionPaletteService.ActivateActionPaletteForAssemblyAndFlexibleElement();
                        }
                        break;
                }
            }
            else if (UICamera.currentTouchID == -1)
            {
                // Only a drag started by the ruler (state KnowFromPos) is finished.
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (RulerTool.Instace.State == RulerTool.RulerStateT.KnowFromPos)
                    {
                        RulerTool.Instace.ToPosInWorld = LastHitPos;
                        RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                    }
                }
            }

            // Always cleared, which also hides the box sprite.
            IsOnAreaSelectionMode = false;
        }

        /// <summary>
        /// Corners of a cube spanning -1..1: the four y = -1 corners, then the four y = 1 corners
        /// in the same order. Scaling by half the size gives a real box. SetupPartEdges pairs
        /// indices 0-3 and 4-7 as rings and i with i+4 as vertical edges.
        /// </summary>
        private static readonly Vector3[] s_UnitBoundsVertices = new[]
        {
            new Vector3(-1, -1, -1),
            new Vector3(-1, -1, 1),
            new Vector3(1, -1, 1),
            new Vector3(1, -1, -1),

            new Vector3(-1, 1, -1),
            new Vector3(-1, 1, 1),
            new Vector3(1, 1, 1),
            new Vector3(1, 1, -1)
        };

        /// <summary>
        /// Profiler markers that wrap the mouse-move, drag-step and target-computation paths.
        /// </summary>
        private static readonly ProfilerMarker s_OnMouseMoveMarker =
            new ProfilerMarker("Viewport_BrickControl.OnMouseMove");

        private static readonly ProfilerMarker s_InDragActionMarker =
            new ProfilerMarker("Viewport_BrickControl.HandleOngoingDragAction");

        private static readonly ProfilerMarker s_GetNewTransformForDragPartMarker =
            new ProfilerMarker("Viewport_BrickControl.GetNewTransformForDragPart");

        /// <summary>
        /// Attached to UICamera.onMouseMove in InitEventHandler, so it runs for moves anywhere and
        /// filters on IsHover itself. During a drag it closes palettes and moves the dragged
        /// object. Otherwise it refreshes the pointed object. Orbiting the camera blocks both.
        /// </summary>
        [UsedImplicitly]
        private void OnMouseMove(Vector2 delta)
        {
            using (s_OnMouseMoveMarker.Auto())
            {
                // The history is shifted before IgnoreEvent is checked, so OnPress sees the
                // pointing info of the previous move.
                if (IsHover)
                {
                    _selectionManager.ShiftPreviousPointingBricks();
                }

                if (IgnoreEvent)
                {
                    return;
                }

                if (!IsHover)
                {
                    return;
                }

                if (UICamera.currentTouchID != -1)
                {
                    return;
                }

                if (ViewportEventHandlers.Any(handler => handler.OnMouseMove(delta)))
                {
                    return;
                }

                // Orbiting the camera takes precedence over drag and pointing updates.
                if (_orbitControlForViewportCamera.IsOnControlOrbitControl)
                {
                    return;
                }

                // Palettes are closed on each move during a drag so they do not show at stale
                // positions.
                if (_selectionManager.IsOnDraggingBrick)
                {
                    _actionPaletteService.DestroyAllActionPalettes();
                    if (!_isReadyToClick)
                    {
                        HandleOngoingDragAction();
                    }

                    return;
                }

                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (_viewportsManager.CurrentViewport != _viewport)
                    {
                        _viewportsManager.CurrentViewport = _viewport;
                    }
                }

                // Locked reference images are not pointed while hovering.
                UpdatePointingBrick(false);
            }
        }

        /// <summary>
        /// Refreshes PointingBrickInfo from a raycast under the cursor on the pick layers, plus
        /// locked images when requested. The eye-dropper always includes locked images, ignores the
        /// active flexible brick, and updates the colour indicator.
        /// </summary>
        private void UpdatePointingBrick(bool includeLocked)
        {
            var ray = _raycastCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
            if (_preferences.BelleMexConfig.ToolMode != ToolModeT.EyeDropper)
            {
                // A local copy keeps the shared mask unchanged.
                var pickLayerMask = _pickLayerMask;
                if (includeLocked)
                {
                    pickLayerMask |= _lockedLayerMask;
                }

                _selectionManager.PointingBrickInfo =
                    Physics.Raycast(ray, out var hitInfo, Mathf.Infinity, pickLayerMask)
                        ? RaycastHitToPointingBrickInfo(hitInfo, _flexibleBrickManager.ActiveFlexibleBrick)
                        : default;
            }
            else
            {
                // Passing null as the flexible brick lets the eye-dropper read colours from any
                // part.
                _selectionManager.PointingBrickInfo =
                    Physics.Raycast(ray, out var hitInfo, Mathf.Infinity,
                        _pickLayerMask | _lockedLayerMask)
                        ? RaycastHitToPointingBrickInfo(hitInfo, null)
                        : default;

                if (_selectionManager.PointingBrickInfo.PointingBrick != null)
                {
                    ColorPalette.current.setIndicatorColor(_selectionManager.PointingBrickInfo.PointingBrick.ColorCode);
                }
                else if(hitInfo.transform && hitInfo.transform.TryGetComponent(out IColorPickableRGB cp))
                {
                    // A miss leaves hitInfo at default with a null transform, so misses fall to
                    // the last branch.
                    var color = cp.GetHitColor(hitInfo);
                    var colorCode = _colorLibrary.GetSimilarColorCodeForColor_RGB(color);
                    ColorPalette.current.setIndicatorColor(colorCode);
                }
                else
                {
                    // With nothing to sample, the indicator shows the current selected colour.
                    ColorPalette.current.setIndicatorColor(_selectedColorService.SelectedLDrawColor);
                }
            }
        }

        /// <summary>
        /// Refreshes a stale part's world corners on demand and marks its screen projection stale
        /// for the next area selection. Returns false when no corners are cached, such as when
        /// GetBoundsVertices returned null.
        /// </summary>
        private bool GetWorldVertexArray(LDrawPart part, out Vector3[] vertexArray)
        {
            // Only parts in the stale set are recomputed; others return the cached array.
            if (_invalidWorldVertexPartSet.Contains(part))
            {
                UpdatePartToWorldVertexListMap(part);
                _invalidWorldVertexPartSet.Remove(part);
                // The screen set is used by the next incremental
                // UpdateAllInvalidPartToScreenVertex.
                _invalidScreenVertexPartSet.Add(part);
            }

            // The out value may be an array shared with the part when no edit scope is active.
            return _partToWorldVertexListMap.TryGetValue(part, out vertexArray);
        }

        /// <summary>
        /// Queues box outlines for this frame. When not dragging, the hovered flexible head/tail
        /// sub-brick, selectable or part gets a thick warning outline, and the chosen flexible end
        /// node a thin one. All selected parts and selectables are then outlined in the selection
        /// colour. Other collaborators' selections use their colours.
        /// </summary>
        private void DrawBoundingBox()
        {
            Color selectionColor;

            if (!_selectionManager.IsOnDraggingBrick)
            {
                var pointingPart = _selectionManager.PointingBrickInfo.PointingBrickInFlexibleBrick;
                var pointingSelectable = _selectionManager.PointingBrickInfo.PointingSelectable;
                // A hovered flexible sub-part is outlined only while something is selected, since
                // the transform comes from SelectingList[0].
                if (pointingPart != null && _selectionManager.SelectingCount != 0)
                {
                    // Describe subBrick's bounding box with second color.
                    // Describe only sub brick indicator.
                    if (!pointingPart.IsHided && (pointingPart == _flexibleBrickManager.HeadBrick ||
                        pointingPart == _flexibleBrickManager.TailBrick))
                    {
                        var localVertexArray = pointingPart.GetBoundsVertices();

                        if (localVertexArray != null)
                        {
                            // SelectingList[0] supplies the flexible brick's transform, so this
                            // relies on the brick being the first selected part.
                            var transformMatrix = _submodelEditingService.ParentCombinedTransformMatrix *
                                                  _selectionManager.SelectingList[0].TransformMatrix;
                            for (var i = 0; i < 8; i++)
                            {
                                _vertexArray[i] = transformMatrix.MultiplyPoint3x4(localVertexArray[i]);
                            }

                            _thickBoundingBoxDraw.AddBoxLinesFromVertices(_vertexArray,
                                _colorLibrary.GetAppColor(AppColor.Warning));
                        }
                    }
                }
                else if (pointingSelectable != null && !pointingSelectable.IsHidden)
                {
                    // Selectable boxes are built from the unit cube scaled by half of Scale ×
                    // LocalSize.
                    var transform = Matrix4x4.TRS(pointingSelectable.Position, pointingSelectable.Rotation,
                        Vector3.Scale(pointingSelectable.Scale, pointingSelectable.LocalSize) * 0.5f);
                    for (var i = 0; i < 8; i++)
                    {
                        _vertexArray[i] = transform.MultiplyPoint3x4(s_UnitBoundsVertices[i]);
                    }

                    _thickBoundingBoxDraw.AddBoxLinesFromVertices(_vertexArray,
                        _colorLibrary.GetAppColor(AppColor.Warning));
                }
                else if (_flexibleBrickManager.ActiveFlexibleBrick !=
                         _selectionManager.PointingBrickInfo.PointingBrick)
                {
                    // The active flexible brick itself is never hover-outlined as a whole.
                    pointingPart = _selectionManager.PointingBrickInfo.PointingBrick;

                    if (pointingPart != null && !pointingPart.IsHided)
                    {
                        // Describe all sub brick's bounding boxes of subassmbly with selection color.
                        GetWorldVertexArray(pointingPart, out _tempVertexArray);

                        // GetWorldVertexArray leaves the buffer null when the part has no cached
                        // corners, so the check is on the buffer.
                        if (_tempVertexArray != null)
                        {
                            // Outline segments are built once per corner set and reused until the
                            // corners change.
                            if (!_partToWorldBoundingLinesListMap.TryGetValue(pointingPart,
                                out _tempBoundingLineArray))
                            {
                                LineMeshBuilder.GetOutlinesForBoxVertices(out _tempBoundingLineArray,
                                    _tempVertexArray);
                                _partToWorldBoundingLinesListMap.Add(pointingPart, _tempBoundingLineArray);
                            }

                            _thickBoundingBoxDraw.AddLines(_tempBoundingLineArray,
                                _colorLibrary.GetAppColor(AppColor.Warning));
                        }
                    }
                }

                // The chosen end node of the active flexible brick gets its own outline in the
                // default app colour.
                if (_flexibleBrickManager.ActiveFlexibleBrick != null)
                {
                    pointingPart = _selectionManager.SelectingSubBrick;

                    if (pointingPart != null && !pointingPart.IsHided)
                    {
                        // Describe subBrick's bounding box with second color.
                        // Describe only sub brick indicator.
                        if (pointingPart == _flexibleBrickManager.HeadBrick ||
                            pointingPart == _flexibleBrickManager.TailBrick)
                        {
                            var localVertexArray = pointingPart.GetBoundsVertices();

                            if (localVertexArray != null)
                            {
                                // Sub-brick bounds are local to the flexible brick, hence the
                                // extra brick matrix.
                                var transformMatrix = _submodelEditingService.ParentCombinedTransformMatrix *
                                                      _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix;
                                for (var i = 0; i < 8; i++)
                                {
                                    _vertexArray[i] = transformMatrix.MultiplyPoint3x4(localVertexArray[i]);
                                }

                                _boundingBoxDraw.AddBoxLinesFromVertices(_vertexArray,
                                    _colorLibrary.GetAppColor(default(AppColor)));
                            }
                        }
                    }
                }
            }

            // Selected outlines use PreferenceSelected while dragging and Warning otherwise.
            selectionColor = _selectionManager.IsOnDraggingBrick
                ? _colorLibrary.GetAppColor(AppColor.PreferenceSelected)
                : _colorLibrary.GetAppColor(AppColor.Warning);

            // The active flexible brick is skipped; its end nodes are drawn above instead.
            foreach (var part in _selectionManager.SelectingList)
            {
                if (part.IsHided || part == _flexibleBrickManager.ActiveFlexibleBrick)
                {
                    continue;
                }

                if (GetWorldVertexArray(part, out _tempVertexArray))
                {
                    if (!_partToWorldBoundingLinesListMap.TryGetValue(part, out _tempBoundingLineArray))
                    {
                        LineMeshBuilder.GetOutlinesForBoxVertices(out _tempBoundingLineArray, _tempVertexArray);
                        _partToWorldBoundingLinesListMap.Add(part, _tempBoundingLineArray);
                    }

                    _boundingBoxDraw.AddLines(_tempBoundingLineArray, selectionColor);
                }
            }

            // Selectables are not cached and are rebuilt from their pose each frame.
            foreach (var selectable in _selectionManager.SelectingListSelectables)
            {
                if (selectable.IsHidden)
                {
                    continue;
                }
                
                var transform = Matrix4x4.TRS(selectable.Position, selectable.Rotation, Vector3.Scale(selectable.Scale, selectable.LocalSize) * 0.5f);
                for (var i = 0; i < 8; i++)
                {
                    _vertexArray[i] = transform.MultiplyPoint3x4(s_UnitBoundsVertices[i]);
                }

                _boundingBoxDraw.AddBoxLinesFromVertices(_vertexArray, selectionColor);
            }

            // Advances the snap blink that GetNewTransformForDragPart switched on.
            SnapInEffect.Update();

            // Other collaborators' selections are drawn in the colour assigned to their id.
            if (CollaborationManager.current != null && CollaborationManager.current.isConnected)
            {
                // Draw all the other online users' selecting bricks.
                foreach (var id in CollaborationManager.current.idToBuilderNameDic.Keys)
                {
                    // The local user's own selection was already drawn above.
                    if (id == CollaborationManager.current.myId)
                    {
                        continue;
                    }

                    if (!CollaborationManager.current.selectingBricksByBuilders.TryGetValue(id,
                        out var selectingBricks))
                    {
                        continue;
                    }

                    {
                        // The braces only scope the colour lookup to this collaborator.
                        var color = CollaborationManager.current.getColorForClientByID(id);

                        foreach (var brick in selectingBricks)
                        {
                            if (brick.IsHided)
                            {
                                continue;
                            }

                            if (GetWorldVertexArray(brick, out _tempVertexArray))
                            {
                                if (!_partToWorldBoundingLinesListMap.TryGetValue(brick,
                                    out _tempBoundingLineArray))
                                {
                                    LineMeshBuilder.GetOutlinesForBoxVertices(out _tempBoundingLineArray,
                                        _tempVertexArray);
                                    _partToWorldBoundingLinesListMap.Add(brick, _tempBoundingLineArray);
                                }

                                _boundingBoxDraw.AddLines(_tempBoundingLineArray, color);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Connect-tool lines are queued before the boxes; both are queued every LateUpdate.
        /// </summary>
        private void DrawAdditionalControlInfo()
        {
            DrawControlForConnectTool();
            DrawBoundingBox();
        }

        /// <summary>
        /// Draws the pending connect-tool lines: between the two chosen points in multi-point mode,
        /// and from the from-point to the cursor while the second click is armed.
        /// </summary>
        private void DrawControlForConnectTool()
        {
            var vertexColor = _colorLibrary.GetAppColor(AppColor.PreferenceSelected);
            // Holds ParentCombinedTransformMatrix itself, not its inverse. It takes connectivity
            // positions into world space, where LastHitPos lives.
            var inverseTransform = _submodelEditingService.ParentCombinedTransformMatrix;
            var snapToolUI = ToolBar_SnapTool.Current;

            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.ConnectTool)
            {
                // In multi-point mode the first pair is always drawn, and the second from-point
                // follows the cursor once armed.
                if (snapToolUI.IsMultiPointConnect)
                {
                    _boundingBoxDraw.AddLine(
                        inverseTransform.MultiplyPoint3x4(
                            snapToolUI.FromConnectivity.Position + snapToolUI.FromOffset),
                        inverseTransform.MultiplyPoint3x4(
                            snapToolUI.ToConnectivity.Position + snapToolUI.ToOffset), vertexColor);

                    // Only while the second click is armed does a line follow the cursor.
                    if (snapToolUI.IsSecondClick)
                    {
                        _boundingBoxDraw.AddLine(
                            inverseTransform.MultiplyPoint3x4(snapToolUI.FromConnectivity_SecondPoint.Position +
                                                              snapToolUI.FromOffset_SecondPoint), LastHitPos,
                            vertexColor);
                    }
                }
                else if (snapToolUI.IsSecondClick)
                {
                    // Single-point mode draws only the line from the from-point to the cursor.
                    _boundingBoxDraw.AddLine(
                        inverseTransform.MultiplyPoint3x4(
                            snapToolUI.FromConnectivity.Position + snapToolUI.FromOffset), LastHitPos,
                        vertexColor);
                }
            }
        }

        /// <summary>
        /// Refreshes stale caches, sizes the box sprite from the drag start to the mouse, and tests
        /// every cached part and every visible, unlocked reference image against the rectangle.
        /// Hits are added and everything else removed, so the selection always matches the current
        /// box. The saved earlier selection is re-added under Ctrl/Command, and NotifyChange is
        /// called once at the end.
        /// </summary>
        private void DrawAreaSelectionBox()
        {
            // Screen projections must be current before testing, since the camera may have moved
            // since the last pass.
            UpdateAllInvalidPartToScreenVertex();

            var mousePos = (Vector2) UnityEngine.Input.mousePosition;
            // Input.mousePosition has y growing upward, so top is the larger y and bottom the
            // smaller.
            var left = Math.Min(_dragStartMousePos.x, mousePos.x);
            var top = Math.Max(_dragStartMousePos.y, mousePos.y);
            var right = Math.Max(_dragStartMousePos.x, mousePos.x);
            var bottom = Math.Min(_dragStartMousePos.y, mousePos.y);

            // The sprite is placed in UI-camera world space with its top-left at the rectangle's
            // top-left.
            var startPos = _uiCamera.ScreenToWorldPoint(new Vector3(left, top));
            var endPos = _uiCamera.ScreenToWorldPoint(new Vector3(right, bottom));
            // Dividing by the UI root's scale turns UI world units back into widget size.
            var windowScale = UIRoot.list[0].transform.localScale;
            var width = (endPos.x - startPos.x) / windowScale.x;
            var height = (startPos.y - endPos.y) / windowScale.y;
            _areaSelectionBox.transform.position = startPos;
            _areaSelectionBox.width = (int) width;
            _areaSelectionBox.height = (int) height;

            // The hit rectangle stays in screen pixels, matching the cached screen corners.
            var areaRectangle = new Rect {xMin = left, yMin = bottom, xMax = right, yMax = top};

            // The rectangle edges are set once here and reused for every part tested.
            SetupRectEdges(left, right, top, bottom);
            foreach (var partToVertex in _partToScreenVertexListMap)
            {
                var isIncluded = false;
                if (!partToVertex.Key.IsHided)
                {
                    var vertexArray = partToVertex.Value;
                    isIncluded = IsContained(vertexArray, areaRectangle);
                }

                // Hidden parts are always removed, even if their corners fall in the box.
                if (isIncluded && !partToVertex.Key.IsHided)
                {
                    _selectionManager.addToSelection(partToVertex.Key, true);
                }
                else
                {
                    _selectionManager.removeFromSelection(partToVertex.Key, true);
                }
            }

            // One buffer serves all images, because IsContained reads it before it is refilled.
            var boundVertexArray = new Vector2[8];
            foreach (var selectable in _loadedFileService.LoadedFile.ReferenceImages)
            {
                var isIncluded = false;

                // Locked or hidden images are removed from the selection, not left as they were.
                if (!selectable.IsHidden && !selectable.IsLocked)
                {
                    var transformMatrix = Matrix4x4.TRS(selectable.Position, selectable.Rotation,
                        Vector3.Scale(selectable.LocalSize * 0.5f, selectable.Scale));

                    for (var i = 0; i < s_UnitBoundsVertices.Length; i++)
                    {
                        var localBoundsVertex = s_UnitBoundsVertices[i];
                        var worldBoundsVertex = transformMatrix.MultiplyPoint3x4(localBoundsVertex);
                        // WorldToScreenPoint also returns depth, which is dropped when stored as
                        // Vector2.
                        var screenPos = _raycastCamera.WorldToScreenPoint(worldBoundsVertex);
                        boundVertexArray[i] = screenPos;
                    }

                    // Eight corners, so the edge-crossing test applies too.
                    isIncluded = IsContained(boundVertexArray, areaRectangle);
                }

                if (isIncluded)
                {
                    _selectionManager.AddToSelection(selectable);
                }
                else
                {
                    _selectionManager.RemoveFromSelection(selectable);
                }
            }

            // Releasing Ctrl/Command mid-drag drops the snapshot for the rest of the box
            // selection.
            if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
            {
                _prevSelectingBricks = null;
            }

            // Re-added after the per-part pass, so parts outside the box that were selected before
            // stay selected.
            if (_prevSelectingBricks != null)
            {
                _selectionManager.addToSelection(_prevSelectingBricks);
            }

            // One notification after all per-part changes.
            _selectionManager.NotifyChange();
        }

        /// <summary>
        /// True when any projected corner lies in the rectangle or, for eight corners, any box edge
        /// crosses a rectangle edge. That also catches a rectangle crossing a box with no corner
        /// inside it. A rectangle fully inside a projected box face has no corner and no crossing,
        /// so it returns false.
        /// </summary>
        private bool IsContained(Vector2[] screenVertexArray, Rect rect)
        {
            foreach (var vertex in screenVertexArray)
            {
                if (rect.Contains(vertex))
                {
                    return true;
                }
            }

            // Other corner counts get only the corner test.
            if (screenVertexArray.Length == 8)
            {
                SetupPartEdges(screenVertexArray);

                foreach (var rectEdge in _rectEdges)
                {
                    foreach (var partEdge in _partEdges)
                    {
                        if (Edge2d.IsIntersecting(rectEdge, partEdge))
                        {
                            return true;
                        }
                    }
                }
            }

            // No corner inside and no crossing edges.
            return false;
        }

        /// <summary>
        /// The edges form a closed loop: left side up, top, right side down, bottom back to the
        /// start.
        /// </summary>
        private void SetupRectEdges(float left, float right, float top, float bottom)
        {
            _rectEdges[0].V0 = new Vector2(left, bottom);
            _rectEdges[0].V1 = new Vector2(left, top);

            _rectEdges[1].V0 = new Vector2(left, top);
            _rectEdges[1].V1 = new Vector2(right, top);

            _rectEdges[2].V0 = new Vector2(right, top);
            _rectEdges[2].V1 = new Vector2(right, bottom);

            _rectEdges[3].V0 = new Vector2(right, bottom);
            _rectEdges[3].V1 = new Vector2(left, bottom);
        }

        /// <summary>
        /// Edges 0-3 join corners 0-3 in a ring, edges 4-7 join corners 4-7, and edges 8-11 join
        /// each corner i to i+4. This matches the corner order of s_UnitBoundsVertices.
        /// </summary>
        private void SetupPartEdges(Vector2[] partToScreenVertexArray)
        {
            _partEdges[0].V0 = partToScreenVertexArray[0];
            _partEdges[0].V1 = partToScreenVertexArray[1];

            _partEdges[1].V0 = partToScreenVertexArray[1];
            _partEdges[1].V1 = partToScreenVertexArray[2];

            _partEdges[2].V0 = partToScreenVertexArray[2];
            _partEdges[2].V1 = partToScreenVertexArray[3];

            _partEdges[3].V0 = partToScreenVertexArray[3];
            _partEdges[3].V1 = partToScreenVertexArray[0];

            _partEdges[4].V0 = partToScreenVertexArray[4];
            _partEdges[4].V1 = partToScreenVertexArray[5];

            _partEdges[5].V0 = partToScreenVertexArray[5];
            _partEdges[5].V1 = partToScreenVertexArray[6];

            _partEdges[6].V0 = partToScreenVertexArray[6];
            _partEdges[6].V1 = partToScreenVertexArray[7];

            _partEdges[7].V0 = partToScreenVertexArray[7];
            _partEdges[7].V1 = partToScreenVertexArray[4];

            _partEdges[8].V0 = partToScreenVertexArray[0];
            _partEdges[8].V1 = partToScreenVertexArray[4];

            _partEdges[9].V0 = partToScreenVertexArray[1];
            _partEdges[9].V1 = partToScreenVertexArray[5];

            _partEdges[10].V0 = partToScreenVertexArray[2];
            _partEdges[10].V1 = partToScreenVertexArray[6];

            _partEdges[11].V0 = partToScreenVertexArray[3];
            _partEdges[11].V1 = partToScreenVertexArray[7];
        }

        /// <summary>
        /// Recomputes a part's world corners. Inside an edit scope they are multiplied by the
        /// parent combined matrix; at top level the array from GetBoundsVertices is stored as it
        /// is. The outline cache entry is dropped so it is rebuilt from the new corners.
        /// </summary>
        private void UpdatePartToWorldVertexListMap(LDrawPart part)
        {
            var vertexArray = part.GetBoundsVertices();
            // A part with no bounds keeps any older entry.
            if (vertexArray == null)
            {
                return;
            }

            // The same combined matrix is used for assembly and submodel editing.
            if (_submodelEditingService.EditingPart != null || _assemblyManager.EditingPart != null)
            {
                var parentMatrix = _submodelEditingService.ParentCombinedTransformMatrix;
                var transformedVertices = new Vector3[vertexArray.Length];
                for (var i = 0; i < vertexArray.Length; i++)
                {
                    transformedVertices[i] = parentMatrix.MultiplyPoint3x4(vertexArray[i]);
                }

                _partToWorldVertexListMap[part] = transformedVertices;
            }
            else
            {
                // At top level the local corners already are world corners.
                _partToWorldVertexListMap[part] = vertexArray;
            }

            // Removing the outline forces DrawBoundingBox to rebuild it from the new corners.
            _partToWorldBoundingLinesListMap.Remove(part);
        }

        /// <summary>
        /// Projects a part's world corners into screen pixels, reusing its Vector2[8] array. A part
        /// whose renderers were all invisible after its creation frame is removed, so off-screen
        /// parts cannot be box-selected. Parts created this frame, or with CreatedFrame -1, are
        /// projected anyway.
        /// </summary>
        private void UpdatePartToScreenVertexListMap(LDrawPart part)
        {
            if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out var drawableElement))
            {
                // In the creation frame visibility has not been decided yet, so the test is
                // skipped.
                if (drawableElement.CreatedFrame < Time.frameCount && drawableElement.CreatedFrame != -1)
                {
                    var anyRendererVisible = false;
                    foreach (var childRenderer in drawableElement.ChildRenderers)
                    {
                        // isVisible counts visibility for any camera, so one visible child keeps
                        // the part.
                        anyRendererVisible |= childRenderer.isVisible;
                    }

                    // Invisible parts are dropped from the map, which also excludes them from the
                    // next full reprojection.
                    if (!anyRendererVisible)
                    {
                        _partToScreenVertexListMap.Remove(part);
                        return;
                    }
                }
            }

            // The array is allocated once per part and reused across updates.
            if (!_partToScreenVertexListMap.TryGetValue(part, out var screenVertexArray))
            {
                screenVertexArray = new Vector2[8];
                _partToScreenVertexListMap[part] = screenVertexArray;
            }

            // Without world corners the array keeps whatever it already held.
            if (_partToWorldVertexListMap.TryGetValue(part, out var vertexArray))
            {
                for (var i = 0; i < 8; i++)
                {
                    var screenPos = (Vector2) _raycastCamera.WorldToScreenPoint(vertexArray[i]);
                    screenVertexArray[i] = new Vector2(screenPos.x, screenPos.y);
                }
            }
        }

        /// <summary>
        /// Rebuilds tracking for the current edit scope. Model-change handlers are removed from
        /// previously tracked parts, all caches are cleared, and every part of the scope is marked
        /// stale and subscribed again. Saved submodels get the model-modified handler; all parts
        /// get the hide handler.
        /// </summary>
        private void HandleActiveModelChanged()
        {
            ICollection<LDrawPart> partCollection;

            // Both the stale set and the world map can hold parts not in the other, so both are
            // unsubscribed.
            foreach (var part in _invalidWorldVertexPartSet)
            {
                var partModel = part.Model;
                if (partModel != null && partModel.IsSavedAsSubModel)
                {
                    part.onModelModified -= OnLDrawPartModelModified;
                }
            }

            foreach (var part in _partToWorldVertexListMap.Keys)
            {
                var partModel = part.Model;
                if (partModel != null && partModel.IsSavedAsSubModel)
                {
                    part.onModelModified -= OnLDrawPartModelModified;
                }
            }

            // All caches are emptied at once, so no entry from the old scope survives.
            _partToWorldVertexListMap.Clear();
            _partToWorldBoundingLinesListMap.Clear();
            _partToScreenVertexListMap.Clear();
            _invalidWorldVertexPartSet.Clear();
            _invalidScreenVertexPartSet.Clear();
            // Forces the next area selection to reproject every part.
            IsNeedUpdateScreenVertex = true;

            // The scope is the edited assembly, else the edited submodel, else the file's active
            // model.
            if (_assemblyManager.EditingPart != null)
            {
                partCollection = _assemblyManager.EditingPart.AllSubBricks;
            }
            else if (_submodelEditingService.EditingPart != null)
            {
                partCollection = _submodelEditingService.EditingPart.AllSubBricks;
            }
            else
            {
                partCollection = _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList;
            }

            // Every part starts stale, so its corners are computed on first use.
            foreach (var part in partCollection)
            {
                _invalidWorldVertexPartSet.Add(part);
                var partModel = part.Model;
                if (partModel != null && partModel.IsSavedAsSubModel)
                {
                    // Removing before adding keeps one subscription even when a part was already
                    // tracked.
                    part.onModelModified -= OnLDrawPartModelModified;
                    part.onModelModified += OnLDrawPartModelModified;
                }

                // The hide handler re-marks parts as they become visible again.
                part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
                part.onHideChangedWithPrimitive += OnPrimitiveHideStateChanged;
            }

            // Old pointing info may refer to parts of the previous scope.
            _selectionManager.ClearPreviousPointingBricks();
        }

        /// <summary>
        /// Camera and viewport changes move every projection, so a full reprojection is requested.
        /// </summary>
        private void HandleUpdateAllScreenVertex()
        {
            _viewportsManager.NotifyViewportChanged();
            IsNeedUpdateScreenVertex = true;
        }

        private void OnPartAdded(PartAddedSignal signal)
        {
            OnAddPart(signal.Part);
        }

        /// <summary>
        /// Tracks a part added to the active model, to any saved submodel, or to the edited
        /// submodel's model. Other parts are ignored.
        /// </summary>
        private void OnAddPart(LDrawPart part)
        {
            // ParentStep must be set; parts are located by their parent step's model.
            if (part.ParentStep.ParentModel == _loadedFileService.LoadedFile.ActiveModel ||
                part.ParentStep.ParentModel.IsSavedAsSubModel ||
                (_submodelEditingService.EditingPart != null &&
                 part.ParentStep.ParentModel == _submodelEditingService.EditingPart.Model))
            {
                _invalidWorldVertexPartSet.Add(part);

                var model = part.Model;
                if (model != null && model.IsSavedAsSubModel)
                {
                    part.onModelModified -= OnLDrawPartModelModified;
                    part.onModelModified += OnLDrawPartModelModified;
                }

                part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
                part.onHideChangedWithPrimitive += OnPrimitiveHideStateChanged;
            }
        }

        /// <summary>
        /// Drawn parts that moved are marked stale. A moved part that is not drawn but appears in
        /// EditingPartHistoryList changes the parent combined transform, so that transform is
        /// recomputed and every part of the edited submodel marked stale.
        /// </summary>
        private void HandlePrimitivesTransformChanged(PrimitivesTransformChangedSignal signal)
        {
            foreach (var primitive in signal.Items)
            {
                if (!(primitive is LDrawPart part))
                {
                    continue;
                }

                // A primitive without a parent step ends processing of the whole signal, not only
                // this item.
                if (primitive.ParentStep == null)
                {
                    return;
                }

                // A drawn part needs only its own corners refreshed.
                if (GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
                {
                    _invalidWorldVertexPartSet.Add(part);
                    continue;
                }

                // Parts neither drawn nor in the editing history do not affect the caches.
                if (_submodelEditingService.EditingPart == null ||
                    !_submodelEditingService.EditingPartHistoryList.Contains(part))
                {
                    continue;
                }

                // Must run before the submodel's parts are refreshed, since their world corners
                // use this matrix.
                _submodelEditingService.UpdateParentCombinedTransfom();

                foreach (var listPart in _submodelEditingService.EditingPart.Model.SubLDrawPartsList)
                {
                    _invalidWorldVertexPartSet.Add(listPart);
                }
            }
        }

        /// <summary>
        /// A modified model changes the part's bounds, so its corners are recomputed on next use.
        /// </summary>
        private void OnLDrawPartModelModified(LDrawPart part)
        {
            _invalidWorldVertexPartSet.Add(part);
        }

        private void OnPartRemoved(PartRemovedSignal signal)
        {
            OnRemovePart(signal.Part);
        }

        /// <summary>
        /// Removes a part from every cache and unsubscribes its events. Removing the dragged part
        /// ends the drag flag.
        /// </summary>
        private void OnRemovePart(LDrawPart part)
        {
            // Removing the dragged part ends the drag without committing or reverting it.
            if (part == _selectionManager.DraggingBrick && _selectionManager.IsOnDraggingBrick)
            {
                _selectionManager.IsOnDraggingBrick = false;
            }

            // Entries are removed from all five collections so no stale data refers to the part.
            _partToWorldVertexListMap.Remove(part);
            _partToWorldBoundingLinesListMap.Remove(part);
            _partToScreenVertexListMap.Remove(part);
            _invalidWorldVertexPartSet.Remove(part);
            _invalidScreenVertexPartSet.Remove(part);

            var model = part.Model;
            if (model != null && model.IsSavedAsSubModel)
            {
                part.onModelModified -= OnLDrawPartModelModified;
            }

            part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
        }

        /// <summary>
        /// Commits a drag in this hovered viewport before a paste adds new parts.
        /// </summary>
        private void OnPreparePasteBricks()
        {
            if (!IsHover)
            {
                return;
            }

            if (_selectionManager.IsOnDraggingBrick)
            {
                DragEndBrickAction(false);
            }
        }

        /// <summary>
        /// After a paste in the hovered viewport, starts a paste drag with the first selected part.
        /// Start hit and start brick are both its world position, a zero grab offset, so the pasted
        /// parts move from where they are. A later press commits the drag, and a right click
        /// cancels it through Escape.
        /// </summary>
        private void OnPasteBricks()
        {
            if (!IsHover || _selectionManager.SelectingCount == 0)
            {
                return;
            }

            // The first selected part drives the drag; the others follow through
            // translateSelectingBricks.
            _selectionManager.DraggingBrick = _selectionManager.SelectingList[0];
            _selectionManager.StartHitPosInWorld =
                _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(_selectionManager.DraggingBrick
                    .Position);
            // Equal start points mean no grab offset.
            _selectionManager.StartBrickPosInWorld = _selectionManager.StartHitPosInWorld;
            _selectionManager.IsOnDraggingBrick = true;
            _selectionManager.PointingPosInWorld = LastHitPos;
            // Makes DragEndBrickAction pass false on commit and lets a right click cancel.
            _selectionManager.IsOnDraggingBrickByPaste = true;
        }

        private void OnCompleteOpenModel()
        {
            _actionPaletteService.DestroyAllActionPalettes();
            HandleActiveModelChanged();
        }

        /// <summary>
        /// Hides the locked-mass tooltip whenever a drag ends.
        /// </summary>
        private void HandleDraggingStateChanged()
        {
            if (!_selectionManager.IsOnDraggingBrick)
            {
                _tooltipService.HideTooltip();
            }
        }

        /// <summary>
        /// Uses _viewportCameraRig and _orbitControlForViewportCamera, so Start calls it only after
        /// setting them. OnDestroy removes these subscriptions.
        /// </summary>
        private void InitEventHandler()
        {
            UICamera.onMouseMove += OnMouseMove;
            _signalBus.Subscribe<FileFullyLoadedSignal>(OnCompleteOpenModel);
            _signalBus.Subscribe<PartAddedSignal>(OnPartAdded);
            _signalBus.Subscribe<PartRemovedSignal>(OnPartRemoved);
            _viewportCameraRig.UIViewport.onViewportUpdated += HandleUpdateAllScreenVertex;
            _orbitControlForViewportCamera.onChangeZoom += HandleUpdateAllScreenVertex;
            _orbitControlForViewportCamera.onChangePosition += HandleUpdateAllScreenVertex;
            _orbitControlForViewportCamera.onSetTransform += HandleUpdateAllScreenVertex;
            _submodelEditingService.PostEditingSubModelChanged += HandleActiveModelChanged;
            _copyNPasteService.OnPasted += OnPasteBricks;
            _copyNPasteService.OnPreparePasted += OnPreparePasteBricks;
            _flexibleBrickManager.Activated += HandleFlexibleBrickActivated;
            _selectionManager.onPostChangeDraggingState += HandleDraggingStateChanged;

            // Transform changes reach the caches through HandlePrimitivesTransformChanged.
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
        }

        /// <summary>
        /// Removing and re-adding the newly active flexible brick resets its cache entries and
        /// event subscriptions.
        /// </summary>
        private void HandleFlexibleBrickActivated()
        {
            OnRemovePart(_flexibleBrickManager.ActiveFlexibleBrick);
            OnAddPart(_flexibleBrickManager.ActiveFlexibleBrick);
        }

        /// <summary>
        /// Only unhide events count, for parts in the current scope. The part is marked stale so it
        /// can be box-selected again; hidden parts are skipped where they are used.
        /// </summary>
        private void OnPrimitiveHideStateChanged(LDrawPrimitive primitive)
        {
            // Hiding needs no refresh, because every user checks IsHided.
            if (primitive.IsHided || !(primitive is LDrawPart part))
            {
                return;
            }

            // The scope test matches HandleActiveModelChanged: edited submodel, else edited
            // assembly, else active model.
            if (_submodelEditingService.IsEditingPart)
            {
                if (part.ParentStep.ParentModel != _submodelEditingService.EditingPart.Model)
                {
                    return;
                }
            }
            else if (_assemblyManager.EditingPart != null)
            {
                if (part.ParentStep.ParentModel != _assemblyManager.EditingPart.Model)
                {
                    return;
                }
            }
            else if (part.ParentStep.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
            {
                return;
            }

            // Marked stale; the next area selection or draw recomputes it.
            _invalidWorldVertexPartSet.Add(part);
        }

        /// <summary>
        /// Brings the world and screen caches up to date. Incremental mode refreshes stale world
        /// corners and projects only parts whose corners or screen state changed. Full mode, after
        /// a camera change, refreshes stale corners and then projects every part in the world map.
        /// Both stale sets end empty.
        /// </summary>
        private void UpdateAllInvalidPartToScreenVertex()
        {
            // Incremental path: only parts that changed since the last pass are reprojected.
            if (!IsNeedUpdateScreenVertex)
            {
                foreach (var part in _invalidWorldVertexPartSet)
                {
                    UpdatePartToWorldVertexListMap(part);
                    _invalidScreenVertexPartSet.Add(part);
                }

                foreach (var part in _invalidScreenVertexPartSet)
                {
                    UpdatePartToScreenVertexListMap(part);
                }
            }
            else
            {
                foreach (var part in _invalidWorldVertexPartSet)
                {
                    UpdatePartToWorldVertexListMap(part);
                }

                // Full path: every part with world corners is reprojected, since the camera moved
                // all of them.
                foreach (var part in _partToWorldVertexListMap.Keys)
                {
                    UpdatePartToScreenVertexListMap(part);
                }

                IsNeedUpdateScreenVertex = false;
            }

            // Cleared after both paths, so each stale part is processed once.
            _invalidWorldVertexPartSet.Clear();
            _invalidScreenVertexPartSet.Clear();
        }

        /// <summary>
        /// Draws after Update each frame, so outlines reflect this frame's moves.
        /// </summary>
        private void LateUpdate()
        {
            // Builds the caches once for a file already loaded before the first frame.
            if (_isFirstUpdate)
            {
                _isFirstUpdate = false;
                if (_loadedFileService.LoadedFile != null)
                {
                    HandleActiveModelChanged();
                }
            }

            // Runs every frame, so drawers receive lines for the current frame.
            DrawAdditionalControlInfo();
        }

        /// <summary>
        /// Resolves scene objects and cameras, creates the caches, builds the layer masks, sets
        /// Current and subscribes to events. Init must have run first, since InitEventHandler uses
        /// the injected services.
        /// </summary>
        private void Start()
        {
            _viewport = GetComponent<Script.UI_Script.Viewport.Viewport>();
            _partToScreenVertexListMap = new Dictionary<LDrawPart, Vector2[]>();
            _partToWorldVertexListMap = new Dictionary<LDrawPart, Vector3[]>();
            _partToWorldBoundingLinesListMap = new Dictionary<LDrawPart, Vector3[,]>();
            // Takes the first UI camera for placing the selection box in UI space.
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            var viewportCamera = transform.Find("ViewportCamera");
            _viewportCameraRig = viewportCamera.GetComponent<ViewportCameraRig>();
            _orbitControlForViewportCamera = _viewportCameraRig.OrbitControl;
            _raycastCamera = _viewportCameraRig.RaycastCamera;
            _popUpMenuForRightClick = GetComponent<SBPopupListRoot>();
            _boundingBoxDraw = _viewportCameraRig.BoundingBoxDrawer;
            _thickBoundingBoxDraw = _viewportCameraRig.ThickBoundingBoxDrawer;
            // Expects a child named AreaSelectionBox with a UISprite, and a child named
            // ViewportCamera with a ViewportCameraRig.
            _areaSelectionBox = transform.Find("AreaSelectionBox").GetComponent<UISprite>();
            _areaSelectionBox.GetComponent<UISprite>().depth = -1;
            // Picking covers Default, Ignore Raycast and unlocked reference images; locked images
            // are added only when callers ask.
            _pickLayerMask = LayerMask.GetMask("Default", "Ignore Raycast", "ReferenceImage");
            _lockedLayerMask = LayerMask.GetMask("ReferenceImageLocked");
            _defaultAndIgnoreRaycastLayerMask = LayerMask.GetMask("Default", "Ignore Raycast");
            // Drag collision also sees locked images, so bricks stop against them.
            _dragCollisionLayerMask = LayerMask.GetMask("Default", "ReferenceImage", "ReferenceImageLocked"); 
            _defaultLayerMask = LayerMask.GetMask("Default");
            // Set before subscribing, so Current is ready when the first event arrives.
            Current = this;
            // Subscribing last means handlers never run before the fields above exist.
            InitEventHandler();
        }

        /// <summary>
        /// Removes the subscriptions added in InitEventHandler and HandleActiveModelChanged for the
        /// parts still in the world map.
        /// </summary>
        private void OnDestroy()
        {
            UICamera.onMouseMove -= OnMouseMove;
            _copyNPasteService.OnPasted -= OnPasteBricks;
            _copyNPasteService.OnPreparePasted -= OnPreparePasteBricks;
            _submodelEditingService.PostEditingSubModelChanged -= HandleActiveModelChanged;

            // Only parts in the world map are unsubscribed here.
            foreach (var part in _partToWorldVertexListMap.Keys)
            {
                part.onModelModified -= OnLDrawPartModelModified;
                part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
            }

            _flexibleBrickManager.Activated -= HandleFlexibleBrickActivated;
            _signalBus.TryUnsubscribe<PartAddedSignal>(OnPartAdded);
            _signalBus.TryUnsubscribe<PartRemovedSignal>(OnPartRemoved);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
            _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnCompleteOpenModel);
            _selectionManager.onPostChangeDraggingState -= HandleDraggingStateChanged;

        }

        /// <summary>
        /// Two-point variant: lineTo is a point on the line, and the direction is lineTo -
        /// lineFrom. dist is not limited to 0..1, so hits beyond lineTo count. Example: plane z = 0
        /// with normal (0,0,1), from (0,0,-5) to (0,0,5): t = 10, t1 = 5, dist = 0.5, point
        /// (0,0,0).
        /// </summary>
        private static Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pNormalVector, Vector3 lineFrom,
            Vector3 lineTo)
        {
            var ray = lineTo - lineFrom;
            var ray2 = lineFrom - pOrigin;
            var t = Vector3.Dot(pNormalVector, ray);
            var t1 = -Vector3.Dot(pNormalVector, ray2);

            // Nearly parallel lines count as a miss, and lineTo is returned.
            if (Mathf.Abs(t) < 1.0e-4f)
                return lineTo;

            var dist = t1 / t;

            // A plane behind lineFrom also returns lineTo.
            if (dist < 0)
                return lineTo;
            var intersectionPoint = lineFrom + dist * ray; // Intersection point.

            return intersectionPoint;
        }

        /// <summary>
        /// Zenject method injection. Start and InitEventHandler rely on every service assigned
        /// here, so injection must come first.
        /// </summary>
        [Inject]
        public void Init(IActionPaletteService actionPaletteService,
            Preferences preferences,
            SelectionManager selectionManager,
            IAssemblyManager assemblyManager,
            BelleMex belleMex,
            ISelectableTransformService selectableTransformService,
            BelleMexWrapper belleMexWrapper,
            IColorLibrary colorLibrary,
            ISelectedColorService selectedColorService,
            ILoadedFileService loadedFileService,
            SignalBus signalBus,
            ITooltipService tooltipService,
            IFlexibleBrickManager flexibleBrickManager,
            ISubmodelEditingServiceWithLDraw submodelEditingService,
            ViewportsManager viewportsManager,
            Ground ground,
            ICopyNPasteService copyNPasteService,
            GlobalConnectivityManager globalConnectivityManager
        )
        {
            _actionPaletteService = actionPaletteService;
            _preferences = preferences;
            _selectionManager = selectionManager;
            _assemblyManager = assemblyManager;
            _belleMex = belleMex;
            _selectableTransformService = selectableTransformService;
            _belleMexWrapper = belleMexWrapper;
            _colorLibrary = colorLibrary;
            _selectedColorService = selectedColorService;
            _loadedFileService = loadedFileService;
            _signalBus = signalBus;
            _tooltipService = tooltipService;
            _flexibleBrickManager = flexibleBrickManager;
            _submodelEditingService = submodelEditingService;
            _viewportsManager = viewportsManager;
            _ground = ground;
            _copyNPasteService = copyNPasteService;
            _globalConnectivityManager = globalConnectivityManager;
        }
    }
}
