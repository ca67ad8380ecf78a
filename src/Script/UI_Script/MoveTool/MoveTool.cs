/*
 * Shows a move gizmo over the current viewport and moves the selected bricks or selectables when
 * one of its three axis sliders is dragged, when an arrow key is pressed, or when a coordinate is
 * typed into its X/Y/Z fields. Awake parents the tool to the viewport and creates the gizmo
 * geometry as a separate scene-root object. Start then resolves the cameras and gizmo parts,
 * subscribes to input and signals, and reads the selection's reference position. The viewport
 * forwards mouse events through the IViewportEventHandler methods: press hit-tests the gizmo, drag
 * start takes a baseline sample, each drag adds the sample delta to _targetPosition, and drag end
 * commits the move. _targetPosition is the shared state: it drives the gizmo layout, and
 * MoveTargetBricks moves the selection by its offset from the current reference position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Studio.Application.Actions;
using global::Script.UI_Script.Viewport;
using Studio.Presentation.Services;
using global::Script.StudioZenject.Signals.Model;
using Zenject;
using Studio.View;
using Studio.Application.Preferences;
using Script.Services;
using Studio.UI.Handler;
using Studio.Application.Signals;
using Studio.Application.Services;
using Studio.Common;
using Studio.Connectivity;

namespace Script.UI_Script.MoveTool
{
    public class MoveTool : UnityEngine.MonoBehaviour, IMoveTool, IViewportEventHandler
    {
        /// <summary>
        /// Base size of the center cube, multiplied by the zoom factor in RepositionMoveGuide;
        /// unlike the sliders it is not multiplied by GizmoScaleValue.
        /// </summary>
        private readonly Vector3 _defaultCenterCubeScale = new Vector3(4f, 4f, 4f);

        private readonly Vector3 _defaultSliderScale = new Vector3(1f, 1f, 1f);

        private ILoadedFileService _loadedFileService;

        private Preferences _preferences;

        private BelleMexWrapper _belleMexWrapper;

        private SelectionManager _selectionManager;

        private ITooltipService _tooltipService;

        /// <summary>
        /// Unscaled time after which the hovered part's tooltip is shown; 0 means no tooltip is
        /// pending.
        /// </summary>
        private float _tooltipTime;

        private SignalBus _signalBus;

        private IAppearancePreferences _appearancePreferences;

        private ViewportsManager _viewportsManager;

        private Transform _centerCube_Tr;

        [SerializeField]
        private Transform _coordination_Tr;
        [SerializeField]
        private UIInput _coordinationInputX;
        [SerializeField]
        private UIInput _coordinationInputY;
        [SerializeField]
        private UIInput _coordinationInputZ;

        /// <summary>
        /// Root of the gizmo geometry created in Awake at scene root rather than under this object,
        /// which is why OnDestroy destroys it separately.
        /// </summary>
        private Transform _moveControlTr;
        [SerializeField]
        private Material _centerCubeDefaultMaterial;
        [SerializeField]
        private Material _centerCubeHoverMaterial;

        /// <summary>
        /// Gizmo part hit on mouse press; the drag handlers act only when it is one of the three
        /// sliders.
        /// </summary>
        private Transform _hitTransform;

        [SerializeField]
        private Material _sliderXDefaultMaterial;
        [SerializeField]
        private Material _sliderZDefaultMaterial;
        [SerializeField]
        private Material _sliderHoverMaterial;
        [SerializeField]
        private Material _sliderYDefaultMaterial;

        private Script.UI_Script.Viewport.Viewport _parentViewport;

        /// <summary>
        /// Part under the mouse on the last move, kept so its default material can be restored and
        /// its tooltip shown.
        /// </summary>
        private Transform _prevHoveredTransform;

        private float _recoverOffset;
        private Transform _sliderX_Tr;
        private Transform _sliderY_Tr;
        private Transform _sliderZ_Tr;

        /// <summary>
        /// Last slider sample taken during a drag; OnDragSlider adds the difference between the new
        /// sample and this one, then stores the new one.
        /// </summary>
        private Vector3 _startDragPos;
        private Vector3 _startHitPoint;
        private Camera _targetCamera;
        /// <summary>
        /// World position where the gizmo is drawn and where the selection's reference point should
        /// be.
        /// </summary>
        private Vector3 _targetPosition;
        /// <summary>
        /// Stays identity in global-move mode, so the sliders follow the world axes instead of the
        /// selection.
        /// </summary>
        private Quaternion _targetRotation;
        private Camera _uiCamera;
        [FormerlySerializedAs("_translationControlPrefab")]
        [SerializeField]
        private GameObject _moveControlPrefab;
        [SerializeField]
        private UIPanel _uiPanel;

        /// <summary>
        /// 1.3 when the large-gizmo preference is on, else 1; it scales only the sliders.
        /// </summary>
        private float GizmoScaleValue
        {
            get
            {
                if (!_appearancePreferences.UseLargeGizmo.Value)
                {
                    return 1;
                }
                return 1.3f;
            }
        }

        [SerializeField]
        [FormerlySerializedAs("_collisionPreventerTranslation")]
        private CollisionPreventerMove collisionPreventerMove;

        public event Action OnDestroyed;

        /// <summary>
        /// Static, so it is shared by every instance; true from a press that hits the gizmo until
        /// release or drag end.
        /// </summary>
        public static bool IsOnDragging { get; private set; }

        private void Awake()
        {
            // Relies on the injected _viewportsManager already being set when Awake runs.
            _parentViewport = _viewportsManager.CurrentViewport;
            this.transform.SetParent(_parentViewport.transform);
            _uiPanel.SetAnchor(_parentViewport.transform);
            _uiPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            this.transform.localScale = Vector3.one;
            this.transform.position = _parentViewport.transform.position * 1f;

            // Lets the collision preventer put the selection back: the given position becomes the
            // target and the bricks are moved to it.
            collisionPreventerMove.onRecover += RecoverTargetBricksToPosition;

            // 원래 Start에서 했던 동작 - Awake에서 하지 않으면 Start가 호출되기 전에 참조에 접근할 경우 NRE 발생함.
            {
                // A null parent places the control at scene root, outside the UI panel hierarchy.
                var moveControl = Instantiate(_moveControlPrefab, null);
                moveControl.transform.position = Vector3.one; // nan 방지
                _moveControlTr = moveControl.transform;

                _uiPanel.UpdateAnchors();
            }
        }

        private void Start()
        {
            // Must run before UpdateLayout, which needs both cameras and the slider transforms
            // found here.
            GetChildComponents();
            InitEventListener();

            UpdateAnchors();

            // Seeds the target before the first layout, so the gizmo starts on the selection.
            if (GetReferenceTransform(out _targetPosition, out _targetRotation) == false)
            {
                Debug.LogError("MoveTool created without anything selected.");
            }
            UpdateLayout();
            UpdateCoordinationText();

            // Registers for mouse events forwarded by the viewport; OnDestroy removes it again.
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
        }

        private void Update()
        {
            if (IsDestroyed)
            {
                return;
            }

            // Both counts zero means nothing is selected, so the tool removes itself; Destroy is
            // deferred, so the tooltip check below still runs this frame.
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
            else
            {
                UpdateLayout();
            }

            HandleShowTooltip();
        }

        /// <summary>
        /// Immediate destruction runs OnDestroy synchronously, so every unsubscribe is done before
        /// this call returns.
        /// </summary>
        public void Destroy()
        {
            UnityEngine.Object.DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Reverses every subscription made in InitEventListener and Start, resets the cursor, and
        /// raises OnDestroyed last, after the gizmo geometry has been queued for destruction.
        /// </summary>
        private void OnDestroy()
        {
            _tooltipService.HideTooltip();
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            _selectionManager.onChangeHeaderBrick -= this.UpdateReferenceTransform;

            if (_parentViewport != null)
            {
                _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
            }

            KeyboardShortCutManager.onKey -= HandleNavigationForMove;

            // TryUnsubscribe does not throw when the handler was never subscribed, for example if
            // the object is destroyed before Start.
            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
            _appearancePreferences.UseLargeGizmo.ValueChanged -= HandleGizmoSizeChanged;

            if (_moveControlTr != null)
            {
                UnityEngine.Object.Destroy(_moveControlTr.gameObject);
            }

            OnDestroyed?.Invoke();
        }

        private bool IsDestroyed { get; set; }

        private bool IsUsingGlobalMove { get; set; }

        /// <summary>
        /// Puts the cube and the three sliders on the target point and scales them by the zoom
        /// factor; each slider's rotation turns its local up onto one axis of the target rotation,
        /// and both drag and arrow-key moves take their direction from that up vector.
        /// </summary>
        private void RepositionMoveGuide(float zoomDistance)
        {
            _centerCube_Tr.localScale = _defaultCenterCubeScale * zoomDistance;

            _centerCube_Tr.position = _targetPosition;

            _centerCube_Tr.localRotation = _targetRotation;

            _sliderX_Tr.localRotation = _targetRotation * Quaternion.Euler(Vector3.forward * 90);
            _sliderX_Tr.position = _targetPosition;
            _sliderX_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _sliderY_Tr.localRotation = _targetRotation * Quaternion.Euler(Vector3.left * 180);
            _sliderY_Tr.position = _targetPosition;
            _sliderY_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _sliderZ_Tr.localRotation = _targetRotation * Quaternion.Euler(Vector3.right * 90);
            _sliderZ_Tr.position = _targetPosition;
            _sliderZ_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            // Places the coordinate label 80 px right of and 20 px above the target's screen
            // point, converting through the UI camera so it lands in UI space.
            _coordination_Tr.position = _uiCamera.ScreenToWorldPoint(_targetCamera.WorldToScreenPoint(_targetPosition) + new UnityEngine.Vector3(80, 20, 0));
        }

        /// <summary>
        /// Zero absolute offsets on all four anchors make the panel match the parent viewport's
        /// rect.
        /// </summary>
        private void UpdateAnchors()
        {
            if (_parentViewport == null)
            {
                return;
            }

            _uiPanel.bottomAnchor.absolute = _uiPanel.topAnchor.absolute = 0;
            _uiPanel.leftAnchor.absolute = _uiPanel.rightAnchor.absolute = 0;
        }

        /// <summary>
        /// The zoom factor keeps the gizmo readable: camera depth over 550 in perspective,
        /// orthographic size over 100 in orthographic, floored at 1, then square-rooted. For
        /// example, a depth of 2200 gives 4, and so a factor of 2; an orthographic size of 50 gives
        /// 0.5, floored to 1.
        /// </summary>
        private void UpdateLayout()
        {
            var zoomDistance = _targetCamera.WorldToScreenPoint(_targetPosition).z / 550f;

            if (_targetCamera.orthographic)
            {
                zoomDistance = _targetCamera.orthographicSize / 100f;
            }

            if (zoomDistance < 1)
            {
                zoomDistance = 1;
            }
            zoomDistance = Mathf.Sqrt(zoomDistance);

            if (IsDestroyed)
            {
                return;
            }

            var screenCenter = _targetCamera.WorldToScreenPoint(_targetPosition);
            // Keeps this UI object over the target's screen point.
            this.transform.position = _uiCamera.ScreenToWorldPoint(screenCenter);

            if (_targetCamera != null)
            {
                RepositionMoveGuide(zoomDistance);
            }
        }

        /// <summary>
        /// Writes the target with one decimal place, for example 12.345 as "12.3"; a field the user
        /// is editing is skipped so their typing is not overwritten.
        /// </summary>
        private void UpdateCoordinationText()
        {
            if (null == _coordinationInputX)
            {
                GetChildComponents();
            }

            if (false == _coordinationInputX.isSelected)
            {
                _coordinationInputX.Set(string.Format("{0:f1}", _targetPosition.x), false);
            }
            if (false == _coordinationInputY.isSelected)
            {
                _coordinationInputY.Set(string.Format("{0:f1}", _targetPosition.y), false);
            }
            if (false == _coordinationInputZ.isSelected)
            {
                _coordinationInputZ.Set(string.Format("{0:f1}", _targetPosition.z), false);
            }
        }

        /// <summary>
        /// Intersects the line from lineFrom toward lineTo with the plane through pOrigin with
        /// normal pn, with s = -(n·w)/(n·u) along u. Example: plane z = 0 with normal (0,0,1), and
        /// a line from (0,0,-10) to (0,0,-5), gives u = (0,0,5), D = 5, N = 10, s = 2, and returns
        /// (0,0,0).
        /// </summary>
        private Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
        {
            var u = lineTo - lineFrom;
            var w = lineFrom - pOrigin;

            var D = Vector3.Dot(pn, u);
            var N = -Vector3.Dot(pn, w);

            // A near-zero D means the line is parallel to the plane; lineTo is returned instead.
            if (Mathf.Abs(D) < 0.0001f)
            {
                return lineTo;
            }

            var sI = N / D;
            // A negative s means the plane lies behind lineFrom; lineTo is also returned here.
            if (sI < 0f)
            {
                return lineTo;
            }

            return lineFrom + (sI * u);
        }

        private void RecoverTargetBricksToPosition(Vector3 position)
        {
            _targetPosition = position;
            MoveTargetBricks();
        }

        /// <summary>
        /// Reference point for the gizmo. The first selectable wins; otherwise the header brick's
        /// center is mapped to world space by the sub-model parent matrix. Rotation comes from the
        /// same source, or stays identity in global-move mode. Returns false with a default
        /// position when nothing is selected.
        /// </summary>
        bool GetReferenceTransform(out Vector3 position, out Quaternion rotation)
        {
            rotation = Quaternion.identity;

            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                var targetBrick = _selectionManager.SelectingListSelectables[0];
                position = targetBrick.Position;

                if (IsUsingGlobalMove == false)
                {
                    rotation = targetBrick.Rotation;
                }

                return true;
            }
            else
            {
                LDrawPart headerBrick;
                headerBrick = _selectionManager.HeaderBrick;

                if (headerBrick != null)
                {
                    // The header brick's center is in the local space of the sub-model being
                    // edited; the parent combined matrix brings it into the base model's space.
                    position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(headerBrick.getCenter());

                    if (IsUsingGlobalMove == false)
                    {
                        rotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * headerBrick.Rotation;
                    }

                    return true;
                }

                position = default;
            }

            return false;
        }

        /// <summary>
        /// Moves the selection so its reference point reaches _targetPosition. Example: target
        /// (10,0,0) and reference (6,0,0) give moveVector (4,0,0), which goes to the header brick
        /// and to every selectable. The brick move is passed false and is committed later by
        /// ConfirmUpdateTargetBricks.
        /// </summary>
        private void MoveTargetBricks()
        {
            GetReferenceTransform(out var referencePosition, out _);

            var moveVector = _targetPosition - referencePosition;

            // SubModelTransaction이 끝날 때까지 Headerbrick이 바뀌지 않는다는 가정을 가지고 한 치트키, 다른 우회방도 있을수 있다.
            // 이 방법이 incrementalMove 쪼갤 때 오동작하는 것을 막음.
            var headerBrick = _selectionManager.HeaderBrick;
            {
                if (headerBrick != null)
                {
                    var newPositionInOriginalBaseModel = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(headerBrick.Position) + moveVector;
                    // The shifted position is mapped back through the inverse matrix, because
                    // translateSelectingBricks takes the brick's local position.
                    var localPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(newPositionInOriginalBaseModel);

                    _belleMexWrapper.translateSelectingBricks(headerBrick, localPosition, false);
                }
            }

            // Selectables are shifted by the same vector, and the loaded file is marked modified
            // only in this branch.
            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                foreach (var selectable in _selectionManager.SelectingListSelectables)
                {
                    selectable.Position += moveVector;
                }

                _loadedFileService.LoadedFile.IsModified = true;
            }
        }

        /// <summary>
        /// Raycasts from the mouse only against the "ActionPalette" layer, so only gizmo colliders
        /// are hit; the caller compares the returned collider transform with the cube and slider
        /// transforms.
        /// </summary>
        private Transform HitTest(out Vector3 hitPoint)
        {
            if (_targetCamera == null)
            {
                hitPoint = Vector3.zero;
                return null;
            }

            var ray = _targetCamera.ScreenPointToRay(Input.mousePosition);

            UnityEngine.RaycastHit hit;
            if (UnityEngine.Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("ActionPalette")) == false)
            {
                hitPoint = Vector3.zero;
                return null;
            }

            var retTransrorm = hit.collider.transform;
            hitPoint = hit.point;

            return retTransrorm;
        }

        /// <summary>
        /// Commits the header brick's current transform with true and resets the initial
        /// transforms, so later moves start from here. It returns false when there is no header
        /// brick, and _startDragPos is reset to zero in either case.
        /// </summary>
        private bool ConfirmUpdateTargetBricks()
        {
            _startDragPos.Set(0, 0, 0);

            var targetBrick = _selectionManager.HeaderBrick;
            if (targetBrick == null)
            {
                return false;
            }

            _belleMexWrapper.translateSelectingBricks(targetBrick, targetBrick.TransformMatrix, true);
            _selectionManager.updateInitialTransform();

            return true;
        }

        /// <summary>
        /// Casts the screen ray onto a plane facing the camera through (0,0,z); if the ray is
        /// parallel to the plane, Plane.Raycast leaves distance at 0 and the ray origin is
        /// returned.
        /// </summary>
        private Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
        {
            var ray = _targetCamera.ScreenPointToRay(screenPosition);
            var xy = new Plane(_targetCamera.transform.forward, new Vector3(0, 0, z));
            xy.Raycast(ray, out var distance);

            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Maps the mouse to a grid-snapped position along the slider's axis. The mouse point and
        /// the slider's tip, one unit up the axis, are both projected onto the plane through the
        /// target facing the camera. The drag's length along the projected axis, minus the axis's
        /// projected length, becomes the offset. OnDragSlider uses only differences between
        /// successive results, so a term common to both samples does not move the selection.
        /// </summary>
        private Vector3 GetTargetPositionByDrag(Transform sliderTr)
        {
            var sliderOrigin = _targetPosition;
            var sliderNormalTerminal = sliderTr.position + sliderTr.localRotation * Vector3.up;

            var targetCamera = _targetCamera.transform;
            var rayDirection = targetCamera.forward;
            var rayOrigin = targetCamera.position;

            // A point 10000 units ahead of the target along the camera forward fixes the plane
            // depth, so dragTerminalPoint is a far point on the mouse ray; the line from the
            // camera through it hits the target plane under the mouse.
            var distanceFromCameraToSlider = (_targetPosition + targetCamera.forward * 10000f).z;
            var dragTerminalPoint = GetWorldPositionOnPlane(Input.mousePosition, distanceFromCameraToSlider);

            var projectedDragOrBasis = LineToPlaneIntersection(sliderOrigin, rayDirection, rayOrigin, dragTerminalPoint);
            var projectedSliderNormalTerminal = LineToPlaneIntersection(sliderOrigin, rayDirection, rayOrigin, sliderNormalTerminal);

            var targetVector = projectedDragOrBasis - sliderOrigin;
            var basisVector = projectedSliderNormalTerminal - sliderOrigin;

            // The arc-cosine is NaN when either vector has zero length or rounding pushes the
            // ratio past 1; the NaN check below catches this.
            var radian = Mathf.Acos(Vector3.Dot(targetVector,
                                                basisVector)
                                    / targetVector.magnitude / basisVector.magnitude);

            var offset = (targetVector.magnitude * Mathf.Cos(radian) - basisVector.magnitude);

            var directionVector = (sliderNormalTerminal - sliderOrigin).normalized;
            // The Y slider snaps with the vertical grid unit, and the X and Z sliders with the
            // horizontal one.
            if (sliderTr == _sliderY_Tr)
            {
                offset = _preferences.BelleMexConfig.GridType.RoundToGridUnitY(offset);
            }
            else
            {
                offset = _preferences.BelleMexConfig.GridType.RoundToGridUnit(offset);
            }
            var targetPosition = _targetPosition + directionVector * offset;
            if (float.IsNaN(targetPosition.x) ||
                float.IsNaN(targetPosition.y) ||
                float.IsNaN(targetPosition.z))
            {
                // On NaN the slider tip is returned instead.
                targetPosition = sliderNormalTerminal;
            }

            return targetPosition;
        }

        /// <summary>
        /// Adds the movement since the last sample to the target. A sample more than 1000 units
        /// from the previous one is replaced by the previous one, which gives a zero step, so a bad
        /// projection cannot throw the selection far away.
        /// </summary>
        private void OnDragSlider(Transform targetSlider)
        {
            var newTargetPosition = GetTargetPositionByDrag(targetSlider);

            if ((newTargetPosition - _startDragPos).magnitude > 1000f)
            {
                newTargetPosition = _startDragPos;
            }

            var resultTargetPosition = _targetPosition + (newTargetPosition - _startDragPos);

            _startDragPos = newTargetPosition;

            // With collision checking on, the target and the bricks move only when the preventer
            // accepts the new position; otherwise the step is dropped and the target stays where
            // it was.
            if (_preferences.BelleMexConfig.UseCollisionCheck)
            {
                if (collisionPreventerMove.dragProcess(resultTargetPosition))
                {
                    _targetPosition = resultTargetPosition;
                    MoveTargetBricks();
                }
            }
            else
            {
                _targetPosition = resultTargetPosition;
                MoveTargetBricks();
            }
        }

        /// <summary>
        /// Re-reads the target from the selection; runs on header brick changes, transform signals
        /// and global/local toggles.
        /// </summary>
        private void UpdateReferenceTransform()
        {
            GetReferenceTransform(out _targetPosition, out _targetRotation);
            UpdateCoordinationText();
        }

        #region Action Delegates

        /// <summary>
        /// A click on the center cube toggles between global and local axes; a click on a slider
        /// does nothing. Any hit returns true, so the click is treated as handled.
        /// </summary>
        public bool OnClick()
        {
            if (_hitTransform == null)
            {
                return false;
            }

            if (_hitTransform == _sliderX_Tr || _hitTransform == _sliderY_Tr || _hitTransform == _sliderZ_Tr)
            {
            }
            else if (_hitTransform == _centerCube_Tr)
            {
                IsUsingGlobalMove = !IsUsingGlobalMove;
                UpdateReferenceTransform();
            }

            return true;
        }

        public bool OnDoubleClick()
        {
            return false;
        }

        public bool OnPress(bool isDown)
        {
            if (isDown)
            {
                // Remembers the pressed part for the following drag callbacks; the press is
                // claimed only when the gizmo was hit.
                _hitTransform = HitTest(out var hitPoint);
                if (_hitTransform != null)
                {
                    IsOnDragging = true;

                    return true;
                }
            }
            else
            {
                IsOnDragging = false;
            }

            return false;
        }

        /// <summary>
        /// Takes the baseline sample for the drag and opens the selectables' transform session that
        /// OnDragEnd closes. Dragging from the center cube is still claimed but moves nothing.
        /// </summary>
        public bool OnDragStart()
        {
            _tooltipService.HideTooltip();

            if (IsOnDragging)
            {
                if (_hitTransform == _sliderX_Tr || _hitTransform == _sliderY_Tr || _hitTransform == _sliderZ_Tr)
                {
                    _startDragPos = GetTargetPositionByDrag(_hitTransform);
                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        collisionPreventerMove.dragStart(_targetPosition);
                    }

                    SelectableTransformService.Instance.BeginTransformingSelectables(_selectionManager.SelectingListSelectables);
                }

                return true;
            }
            return false;
        }

        public bool OnDrag(Vector2 delta)
        {
            if (IsOnDragging)
            {
                if (_hitTransform == _sliderX_Tr || _hitTransform == _sliderY_Tr || _hitTransform == _sliderZ_Tr)
                {
                    OnDragSlider(_hitTransform);
                }

                return true;
            }
            return false;
        }

        public bool OnDragEnd()
        {
            if (IsOnDragging)
            {
                if (_hitTransform == _sliderX_Tr || _hitTransform == _sliderY_Tr || _hitTransform == _sliderZ_Tr)
                {
                    // A missing header brick makes canMove false, and the session then ends with
                    // UndoType.Abort instead of Commit.
                    var canMove = ConfirmUpdateTargetBricks();
                    SelectableTransformService.Instance.EndTransformingSelectables(canMove ? UndoType.Commit : UndoType.Abort);

                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        collisionPreventerMove.dragEnd();
                    }
                }

                IsOnDragging = false;

                return true;
            }

            return false;
        }

        public bool OnMouseMove(Vector2 delta)
        {
            return OnMouseMove();
        }

        /// <summary>
        /// Hover feedback: a repeat hit on the same part returns early, so the tooltip timer is not
        /// restarted; otherwise the previous part gets its default material back and the new part
        /// gets the hover material.
        /// </summary>
        public bool OnMouseMove()
        {
            var hitTransform = HitTest(out var hitPoint);
            if (hitTransform != null && hitTransform == _prevHoveredTransform)
            {
                return true;
            }

            if (_prevHoveredTransform != null)
            {
                Material targetMat = null;
                if (_prevHoveredTransform == _sliderX_Tr)
                {
                    targetMat = _sliderXDefaultMaterial;
                }
                else if (_prevHoveredTransform == _sliderY_Tr)
                {
                    targetMat = _sliderYDefaultMaterial;
                }
                else if (_prevHoveredTransform == _sliderZ_Tr)
                {
                    targetMat = _sliderZDefaultMaterial;
                }
                else if (_prevHoveredTransform == _centerCube_Tr)
                {
                    targetMat = _centerCubeDefaultMaterial;
                }

                _prevHoveredTransform.GetComponent<MeshRenderer>().material = targetMat;
            }

            // Restarts the tooltip delay whenever the hovered part changes.
            _tooltipTime = Time.unscaledTime + UICamera.current.tooltipDelay;
            _prevHoveredTransform = hitTransform;

            if (hitTransform == null)
            {
                _tooltipService.HideTooltip();
                _tooltipTime = 0.0f;
                return false;
            }

            if (hitTransform == _sliderX_Tr || hitTransform == _sliderY_Tr || hitTransform == _sliderZ_Tr)
            {
                hitTransform.GetComponent<MeshRenderer>().material = _sliderHoverMaterial;
            }
            else if (hitTransform == _centerCube_Tr)
            {
                hitTransform.GetComponent<MeshRenderer>().material = _centerCubeHoverMaterial;
            }

            return true;
        }

        /// <summary>
        /// Shows the hovered part's tooltip once after the delay; the reset to 0 stops it from
        /// showing again until the hover changes.
        /// </summary>
        void HandleShowTooltip()
        {
            if (_prevHoveredTransform != null)
            {
                if (_tooltipTime != 0.0f && Time.unscaledTime > _tooltipTime)
                {
                    var toolTipText = _prevHoveredTransform.GetComponent<ToolTipText>();
                    if (toolTipText != null)
                    {
                        toolTipText.ShowTooltip();
                    }
                    _tooltipTime = 0.0f;
                }
            }
        }

        #endregion

        #region on input change coordinate

        /// <summary>
        /// Runs when a coordinate field loses focus. A field that does not parse leaves its axis
        /// unchanged, and the closing UpdateCoordinationText rewrites any such text with the
        /// current value. The label is dimmed to 0.6 while no field is being edited.
        /// </summary>
        private void OnChangeCoordination()
        {
            var prevTarget = _targetPosition;
            _coordination_Tr.GetComponent<UIWidget>().alpha = 0.6f;
            if (float.TryParse(_coordinationInputX.value, out var coordinateX))
            {
                _targetPosition.x = coordinateX;
            }
            if (float.TryParse(_coordinationInputY.value, out var coordinateY))
            {
                _targetPosition.y = coordinateY;
            }
            if (float.TryParse(_coordinationInputZ.value, out var coordinateZ))
            {
                _targetPosition.z = coordinateZ;
            }

            // Nothing is moved or committed unless a parsed value actually changed the target.
            if (_targetPosition != prevTarget)
            {
                MoveTargetBricks();
                // A typed move has no drag end to commit it: commit it here, so one undo takes it back.
                ConfirmUpdateTargetBricks();
            }

            UpdateCoordinationText();
        }

        private void OnSelectCoordinationField()
        {
            _coordination_Tr.GetComponent<UIWidget>().alpha = 1f;
        }

        #endregion
        /// <summary>
        /// The tool is parented to one viewport, so a layout change removes it instead of trying to
        /// re-anchor it.
        /// </summary>
        private void HandleViewportChanged()
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        private void HandleGizmoSizeChanged(bool previousValue, bool newValue)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Submitting a field removes its focus, which raises onDeselected and so applies the typed
        /// value through OnChangeCoordination.
        /// </summary>
        private void InitEventListener()
        {
            EventDelegate.Add(_coordinationInputX.onSubmit, this._coordinationInputX.RemoveFocus);
            EventDelegate.Add(_coordinationInputY.onSubmit, this._coordinationInputY.RemoveFocus);
            EventDelegate.Add(_coordinationInputZ.onSubmit, this._coordinationInputZ.RemoveFocus);

            EventDelegate.Add(_coordinationInputX.onDeselected, this.OnChangeCoordination);
            EventDelegate.Add(_coordinationInputY.onDeselected, this.OnChangeCoordination);
            EventDelegate.Add(_coordinationInputZ.onDeselected, this.OnChangeCoordination);

            EventDelegate.Add(_coordinationInputX.onSelected, this.OnSelectCoordinationField);
            EventDelegate.Add(_coordinationInputY.onSelected, this.OnSelectCoordinationField);
            EventDelegate.Add(_coordinationInputZ.onSelected, this.OnSelectCoordinationField);

            _selectionManager.onChangeHeaderBrick += this.UpdateReferenceTransform;

            KeyboardShortCutManager.onKey += HandleNavigationForMove;

            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);

            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);

            _appearancePreferences.UseLargeGizmo.ValueChanged += HandleGizmoSizeChanged;
        }

        private void GetChildComponents()
        {
            // Takes the first registered UI camera for the screen-to-UI conversions in layout.
            _uiCamera = UICamera.list.buffer[0].GetComponent<UnityEngine.Camera>();   // um2d 카메라를 강제로 설정해주기 위해 필요
            _targetCamera = _parentViewport.ViewportCameraRig.RaycastCamera;

            // The parts are found by exact child name in the gizmo prefab; a renamed child would
            // leave the transform null.
            _centerCube_Tr = _moveControlTr.Find("CenterCube");

            _sliderX_Tr = _moveControlTr.Find("Slider_X");
            _sliderY_Tr = _moveControlTr.Find("Slider_Y");
            _sliderZ_Tr = _moveControlTr.Find("Slider_Z");
        }

        /// <summary>
        /// Keyboard moves: slash toggles global/local axes. An arrow key moves along the slider
        /// axis best aligned with the camera's up (Up/Down) or right (Left/Right). Keys are ignored
        /// while a text box or coordinate field has focus.
        /// </summary>
        private void HandleNavigationForMove(KeyCode keyCode)
        {
            if (KeyboardShortCutManager.IsFocusInTextBox())
            {
                return;
            }
            if (keyCode == KeyCode.Slash)
            {
                KeyboardShortCutManager.IsKeyHandled = true;

                IsUsingGlobalMove = !IsUsingGlobalMove;
                UpdateReferenceTransform();
                return;
            }

            if ((keyCode != KeyCode.UpArrow) &&
              (keyCode != KeyCode.DownArrow) &&
              (keyCode != KeyCode.RightArrow) &&
              (keyCode != KeyCode.LeftArrow))
            {
                return;
            }

            if (_coordinationInputX.isSelected || _coordinationInputY.isSelected || _coordinationInputZ.isSelected)
            {
                return;
            }

            Vector3 directionVector = Vector3.zero;
            var offsetMul = 4f; //Default Grid size

            var viewportCamera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
            switch (keyCode)
            {
                case KeyCode.UpArrow:
                case KeyCode.DownArrow:
                    {
                        var viewportCameraDotX = Vector3.Dot(viewportCamera.transform.up, _sliderX_Tr.up);
                        var viewportCameraDotY = Vector3.Dot(viewportCamera.up, _sliderY_Tr.up);
                        var viewportCameraDotZ = Vector3.Dot(viewportCamera.up, _sliderZ_Tr.up);
                        // Largest absolute dot product picks the axis; dividing by its absolute
                        // value keeps its sign, so Up moves toward screen-up. Example: a Y dot of
                        // -0.9 gives the Y slider's up times -1.
                        if (Mathf.Abs(viewportCameraDotX) >= Mathf.Abs(viewportCameraDotY) && Mathf.Abs(viewportCameraDotX) >= Mathf.Abs(viewportCameraDotZ))
                        {
                            directionVector = _sliderX_Tr.up * viewportCameraDotX / Mathf.Abs(viewportCameraDotX);
                        }
                        else if (Mathf.Abs(viewportCameraDotY) >= Mathf.Abs(viewportCameraDotX) && Mathf.Abs(viewportCameraDotY) >= Mathf.Abs(viewportCameraDotZ))
                        {
                            directionVector = _sliderY_Tr.up * viewportCameraDotY / Mathf.Abs(viewportCameraDotY);
                        }
                        else
                        {
                            directionVector = _sliderZ_Tr.up * viewportCameraDotZ / Mathf.Abs(viewportCameraDotZ);
                        }
                        directionVector *= (keyCode == KeyCode.UpArrow) ? 1 : -1;
                    }
                    break;
                case KeyCode.RightArrow:
                case KeyCode.LeftArrow:
                    {
                        var dotX = Vector3.Dot(viewportCamera.right, _sliderX_Tr.up);
                        var dotY = Vector3.Dot(viewportCamera.right, _sliderY_Tr.up);
                        var dotZ = Vector3.Dot(viewportCamera.right, _sliderZ_Tr.up);
                        //viewportCamera.right.magnitude is 1 comparing with other Vectors
                        if (Mathf.Abs(dotX) >= Mathf.Abs(dotY) && Mathf.Abs(dotX) >= Mathf.Abs(dotZ))
                        {
                            directionVector = _sliderX_Tr.up * dotX / Mathf.Abs(dotX);
                        }
                        else if (Mathf.Abs(dotY) >= Mathf.Abs(dotX) && Mathf.Abs(dotY) >= Mathf.Abs(dotZ))
                        {
                            directionVector = _sliderY_Tr.up * dotY / Mathf.Abs(dotY);
                        }
                        else
                        {
                            directionVector = _sliderZ_Tr.up * dotZ / Mathf.Abs(dotZ);
                        }

                        directionVector *= (keyCode == KeyCode.RightArrow) ? 1 : -1;
                    }
                    break;
            }

            // Step size precedence is Alt 1, then Shift 20, then Ctrl or Command 8, else the
            // default 4.
            if (KeyboardShortCutManager.IsAlt)
            {
                offsetMul = 1;
            }
            else if (KeyboardShortCutManager.IsShift)
            {
                offsetMul = 20;
            }
            else if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
            {
                offsetMul = 8;
            }
            // The key is marked handled only when an arrow actually produced a direction.
            if (directionVector != Vector3.zero)
            {
                _targetPosition += directionVector * offsetMul;
                MoveTargetBricks();
                KeyboardShortCutManager.IsKeyHandled = true;
            }
        }

        /// <summary>
        /// Called by Zenject to inject the services; Awake and Start read these fields.
        /// </summary>
        [Inject]
        public void Init(ILoadedFileService loadedFileService,
                                Preferences preferences,
                                BelleMex belleMex,
                                BelleMexWrapper belleMexWrapper,
                                ITooltipService tooltipService,
                                SelectionManager selectionManager,
                                SignalBus signalBus,
                                IAppearancePreferences appearancePreferences,
                                IKeyboardShortcutsMapService keyboardShortcutsMapService,
                                ViewportsManager viewportsManager)
        {
            _loadedFileService = loadedFileService;
            _preferences = preferences;
            _belleMexWrapper = belleMexWrapper;
            _tooltipService = tooltipService;
            _selectionManager = selectionManager;
            _signalBus = signalBus;
            _appearancePreferences = appearancePreferences;
            _viewportsManager = viewportsManager;

        }

    }
}
