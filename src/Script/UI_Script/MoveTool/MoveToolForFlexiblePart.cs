/*
 * Shows and runs a move gizmo for the selected mass (point) of the active flexible part. Start
 * docks the object to the current viewport's UI panel, creates the world-space move control with
 * three axis sliders and three planes, and registers the tool as a viewport event handler. Update
 * keeps the gizmo on the mass's world position. Pointer presses are raycast against the handles.
 * Drags turn mouse motion into a new world target, which TryToMoveTargetMass maps back into the
 * part's local space before forcing the mass there. Arrow keys nudge the mass along the slider
 * axis that best matches the screen direction.
 */
#nullable disable warnings
using System;
using Script.FlexiblePartManipulator;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.Viewport;
using Studio.Presentation.Services;
using Studio.UI.Handler;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using Ray = UnityEngine.Ray;

namespace Script.UI_Script.MoveTool
{
    public class MoveToolForFlexiblePart : MonoBehaviour, IMoveToolForFlexiblePart, IViewportEventHandler
    {
        /// <summary>
        /// Sprite names and tooltip texts are swapped by lock state in UpdateChildGameObjectState.
        /// Each tooltip describes what clicking will do, not the current state.
        /// </summary>
        private const string k_LockSpriteName = "actionpalette_lock";
        private const string k_UnlockSpriteName = "actionpalette_unlock";
        private const string k_LockTooltipText = "Click to unlock the point";
        private const string k_UnlockTooltipText = "Click to lock the point";

        private ILoadedFileService _loadedFileService;
        private Preferences _preferences;
        private BelleMexWrapper _belleMexWrapper;
        private SelectionManager _selectionManager;
        private FlexibleBrickManager _flexibleBrickManager;
        private ITooltipService _tooltipService;

        private float _tooltipTime = 0.0f;

        private SignalBus _signalBus;

        private Studio.Application.Preferences.IAppearancePreferences _appearancePreferences;

        private SubModelEditingManager _subModelEditingManager;

        private Camera _worldCamera;

        private Studio.Application.Services.IKeyboardShortcutsMapService _keyboardShortcutsMapService;

        /// <summary>
        /// Base scales are multiplied by the zoom distance from UpdateLayout and by GizmoScaleValue
        /// every frame.
        /// </summary>
        private readonly Vector3 _defaultSliderScale = new(1.0f, 1.0f, 1.0f);
        private readonly Vector3 _defaultPlaneScale = new(0.8f, 0.8f, 0.8f);
        /// <summary>
        /// Rotated by each plane's own rotation, so every plane handle sits beside the centre
        /// rather than on it. At zoom 1 and scale 1 with identity rotation, the handle is placed at
        /// target + (-8, 0, 8).
        /// </summary>
        private readonly Vector3 _planePositionOffset = new(-8f, 0, 8f);

        /// <summary>
        /// Offset in screen pixels, added to the mass's screen position to place the lock button up
        /// and right of it.
        /// </summary>
        private readonly Vector3 _lockButtonPositionOffset = new(50f, 50f, 0f);

        private ViewportsManager _viewportsManager;

        public event Action OnDestroyed;

        private Transform _moveControlTr;

        [SerializeField]
        private Material _planeDefaultMaterial;

        [Header("Lock Button")]
        [SerializeField]
        private GameObject _lockButton_GameObject;

        [SerializeField]
        private UIEventListener _lockButton_UIEventListener;

        [SerializeField]
        private UISprite _lockSprite;

        [SerializeField]
        private ToolTipText _lockTooltipText;

        private Transform _hitTransform;

        /// <summary>
        /// Index of _targetMass in the active manipulator's Masses, or -1 when no mass is selected.
        /// Constraint and lock calls address the mass by this index.
        /// </summary>
        private int _targetMassIndex = -1;

        /// <summary>
        /// Is 1.3 when the large-gizmo preference is on and 1 otherwise. It scales every slider and
        /// plane and the plane offsets.
        /// </summary>
        private float GizmoScaleValue
        {
            get
            {
                if (!_appearancePreferences.UseLargeGizmo.Value) return 1f;
                return 1.3f;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance. It is set when a press hits a handle and
        /// cleared on release or drag end.
        /// </summary>
        public static bool IsOnDragging { get; private set; }

        /// <summary>
        /// Handles are recognised by reference comparison of the transform that the last press hit.
        /// </summary>
        private bool IsClickingAxisGizmos => _hitTransform == _sliderX_Tr || _hitTransform == _sliderY_Tr || _hitTransform == _sliderZ_Tr;

        private bool IsClickingPlaneGizmos => _hitTransform == _planeXY_Tr || _hitTransform == _planeYZ_Tr || _hitTransform == _planeXZ_Tr;

        /// <summary>
        /// The order matters. GetChildComponents needs _parentViewport for the camera and
        /// _moveControlTr for Find. GetReferenceTransform sets _targetMass before SetupLockButton
        /// and UpdateChildGameObjectState read it.
        /// </summary>
        private void Start()
        {
            _parentViewport = _viewportsManager.CurrentViewport;
            transform.SetParent(_parentViewport.transform);
            _uiPanel.SetAnchor(_parentViewport.transform);
            _uiPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            transform.localScale = Vector3.one;
            transform.position = _parentViewport.transform.position * 1;

            // Instantiated without a parent, so it lives in world space apart from the UI panel.
            // For that reason OnDestroy destroys it explicitly.
            GameObject moveControl = Instantiate(_moveControlPrefab, null);
            moveControl.transform.position = Vector3.one;
            _moveControlTr = moveControl.transform;

            _uiPanel.UpdateAnchors();

            GetChildComponents();
            InitEventListener();
            UpdateAnchors();

            if (!GetReferenceTransform(out _targetPosition))
            {
                Debug.LogError("MoveTool created without anything selected.");
            }

            SetupLockButton(_targetMass);
            UpdateLayout();

            UpdateChildGameObjectState();

            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
        }

        /// <summary>
        /// The lock button appears only for a mass that is locked or is not an end node. It is
        /// hidden when no mass is given.
        /// </summary>
        private void SetupLockButton(Mass targetMass)
        {
            bool gType = (targetMass != null && (targetMass.IsLocked || !targetMass.IsEndNode));
            _lockButton_GameObject.SetActive(gType);
        }

        /// <summary>
        /// A locked mass hides the whole move control, so none of its handles can be hit or
        /// dragged.
        /// </summary>
        private void UpdateChildGameObjectState()
        {
            _moveControlTr.gameObject.SetActive(!_targetMass.IsLocked);
            _lockSprite.spriteName = (_targetMass.IsLocked) ? k_LockSpriteName : k_UnlockSpriteName;
            _lockTooltipText.Message = (_targetMass.IsLocked) ? k_LockTooltipText : k_UnlockTooltipText;
        }

        private void Update()
        {
            if (IsDestroyed) return;

            // The position is refreshed from the mass only while no drag is running, because
            // during a drag OnDragSliderOrPlane drives _targetPosition.
            if (!_selectionManager.IsOnDraggingBrick && !IsOnDragging)
            {
                UpdateReferenceTransform();
            }

            if (_flexibleBrickManager.SelectedMass == null)
            {
                // Destroy is deferred until the end of the frame, so the method returns here to
                // skip layout for the vanished selection.
                Destroy(gameObject);
                return;
            }

            UpdateLayout();

            UpdateChildGameObjectState();
        }

        /// <summary>
        /// Both constraints are released on the mass index before teardown. DestroyImmediate then
        /// runs OnDestroy right away instead of at the end of the frame.
        /// </summary>
        public void Destroy()
        {
            if (_targetMass != null)
            {
                _flexibleBrickManager.DisableAxisConstraint(_targetMassIndex);
                _flexibleBrickManager.DisablePlaneConstraint(_targetMassIndex);
            }

            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Undoes the subscriptions made in Start and InitEventListener. It also removes the
        /// separately parented move control, then raises OnDestroyed.
        /// </summary>
        private void OnDestroy()
        {
            _tooltipService.HideTooltip();

            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            _selectionManager.onChangeHeaderBrick -= UpdateReferenceTransform;
            if (_parentViewport != null)
            {
                _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
            }

            KeyboardShortCutManager.onKey -= HandleNavigationForMove;
            _signalBus.TryUnsubscribe<Studio.Application.Signals.ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
            _appearancePreferences.UseLargeGizmo.ValueChanged -= HandleGizmoSizeChanged;

            if (_moveControlTr != null)
            {
                Destroy(_moveControlTr.gameObject);
            }

            OnDestroyed?.Invoke();
        }

        private bool IsDestroyed { get; set; }

        /// <summary>
        /// Slider local rotations are reset every frame, which fixes their orientation within the
        /// move control. All three sliders share the target position; only the planes are offset.
        /// </summary>
        private void RepositionMoveGuide(float zoomDistance)
        {
            _sliderX_Tr.localRotation = Quaternion.Euler(Vector3.forward * 90);
            _sliderX_Tr.position = _targetPosition;
            _sliderX_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _sliderY_Tr.localRotation = Quaternion.Euler(Vector3.left * 180);
            _sliderY_Tr.position = _targetPosition;
            _sliderY_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _sliderZ_Tr.localRotation = Quaternion.Euler(Vector3.right * 90);
            _sliderZ_Tr.position = _targetPosition;
            _sliderZ_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _planeXY_Tr.position = _targetPosition + (_planeXY_Tr.rotation * (_planePositionOffset * zoomDistance) * GizmoScaleValue);
            _planeXY_Tr.localScale = _defaultPlaneScale * zoomDistance * GizmoScaleValue;

            _planeYZ_Tr.position = _targetPosition + (_planeYZ_Tr.rotation * (_planePositionOffset * zoomDistance) * GizmoScaleValue);
            _planeYZ_Tr.localScale = _defaultPlaneScale * zoomDistance * GizmoScaleValue;

            _planeXZ_Tr.position = _targetPosition + (_planeXZ_Tr.rotation * (_planePositionOffset * zoomDistance) * GizmoScaleValue);
            _planeXZ_Tr.localScale = _defaultPlaneScale * zoomDistance * GizmoScaleValue;

            // The lock button is projected from the world camera to screen space, shifted, and
            // brought back through the UI camera. Z is flattened to 0 to keep it on the UI plane.
            var screenPos = _worldCamera.WorldToScreenPoint(_targetPosition) + _lockButtonPositionOffset;
            var worldScreenPos = _uiCamera.ScreenToWorldPoint(screenPos);
            worldScreenPos.z = 0f;
            _lockButton_GameObject.transform.position = worldScreenPos;
        }

        private void UpdateAnchors()
        {
            if(_parentViewport == null) return;
            // Zero absolute offsets make the panel cover exactly the anchored viewport.
            _uiPanel.bottomAnchor.absolute = _uiPanel.topAnchor.absolute = 0;
            _uiPanel.leftAnchor.absolute = _uiPanel.rightAnchor.absolute = 0;
        }

        private void UpdateLayout()
        {
            // Perspective cameras use screen depth / 550; orthographic cameras use
            // orthographicSize / 100. The value is clamped to at least 1 and then square-rooted.
            // For example, depth 2200 gives 4, so the gizmo is drawn at 2x; depth 300 gives 0.55,
            // clamped to 1, so it stays at 1x.
            var distance = _worldCamera.WorldToScreenPoint(_targetPosition).z / 550f;
            if (_worldCamera.orthographic)
                distance = _worldCamera.orthographicSize / 100f;

            if (distance < 1)
                distance = 1;
            distance = Mathf.Sqrt(distance);
            if (IsDestroyed) return;

            var screenPos = _worldCamera.WorldToScreenPoint(_targetPosition);
            // Keeps this UI object over the mass's screen position.
            transform.position = _uiCamera.ScreenToWorldPoint(screenPos);
            if (_worldCamera != null)
            {
                RepositionMoveGuide(distance);
            }
        }

        /// <summary>
        /// Intersects the plane through pOrigin with normal pn and the line lineFrom + t·(lineTo −
        /// lineFrom), with t = −dot(pn, lineFrom − pOrigin) / dot(pn, pv). A nearly parallel line
        /// or a hit behind lineFrom (t &lt; 0) returns lineTo unchanged. Example: pOrigin 0, pn up,
        /// from (0,10,0), to (0,−10,0) gives Vn −20, Vo −10, t 0.5, result (0,0,0).
        /// </summary>
        private Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
        {
            Vector3 pv = lineTo - lineFrom;
            Vector3 vo = lineFrom - pOrigin;

            float Vn = Vector3.Dot(pn, pv);
            float Vo = -Vector3.Dot(pn, vo);

            if (Mathf.Abs(Vn) < 0.0001f)
            {
                return lineTo;
            }

            float t = Vo / Vn;
            if(t < 0) return lineTo;

            return lineFrom + (t * pv);
        }

        /// <summary>
        /// Re-reads the selected mass and its index as a side effect. The world position is the
        /// mass's local Pos transformed by the sub-model parent matrix times the part's matrix.
        /// </summary>
        private bool GetReferenceTransform(out Vector3 position)
        {               

            _targetMass = _flexibleBrickManager.SelectedMass;
            _targetMassIndex = _targetMass != null ? _flexibleBrickManager.ActiveFlexiblePartManipulator.Masses.IndexOf(_targetMass) : -1;
            var parentMatrix = _subModelEditingManager.ParentCombinedTransformMatrix * _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix;
            if (_targetMass != null)
            {
                position = parentMatrix.MultiplyPoint3x4(_targetMass.Pos);
                return true;
            }
            position = default;
            return false;
        }

        private void TryToMoveTargetMass()
        {
            // curPos comes from the same matrix and the same Pos as below, so moved equals
            // _targetPosition. The mass is thus placed at the local-space image of the target.
            GetReferenceTransform(out var curPos);
            Vector3 moveDelta = _targetPosition - curPos;

            //対象がマスじゃなかったら何もしない。
            if (_targetMass == null) return;

            var localInverseMatrix = _subModelEditingManager.ParentCombinedTransformMatrix * _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix;
            var moved = localInverseMatrix.MultiplyPoint3x4(_targetMass.Pos) + moveDelta;

            // The inverse matrix maps the world target back into the part's local space, which is
            // the space ForceAFlexibleMass receives.
            var massMoveToPos = localInverseMatrix.inverse.MultiplyPoint3x4(moved);
            _flexibleBrickManager.ForceAFlexibleMass(_targetMass, massMoveToPos);

            _loadedFileService.LoadedFile.IsModified = true;
        }


        /// <summary>
        /// Casts a ray through the mouse position that hits only colliders on the "ActionPalette"
        /// layer. The hit transform is then compared with the six handle transforms.
        /// </summary>
        private Transform HitTest(out Vector3 hitPoint)
        {
            if (_worldCamera == null)
            {
                hitPoint = Vector3.zero;
                return null;
            }

            var ray = _worldCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out var hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("ActionPalette")))
            {
                var tr = hit.collider.transform;
                hitPoint = hit.point;
                return tr;
            }

            hitPoint = Vector3.zero;
            return null;
        }

        /// <summary>
        /// Resets the drag start and applies the header brick's current matrix to the selected
        /// bricks with undo. It returns false when there is no header brick.
        /// </summary>
        private bool ConfirmUpdateTargetBricks()
        {
            _startDragPos.Set(0, 0, 0);
            LDrawPart ldrawPart = _selectionManager.HeaderBrick;
            if (ldrawPart == null) return false;

            _belleMexWrapper.translateSelectingBricks(ldrawPart, ldrawPart.TransformMatrix, useUndo: true);

            _selectionManager.updateInitialTransform();
            return true;
        }

        /// <summary>
        /// Returns where the mouse ray meets a plane that faces along the camera forward and passes
        /// through (0, 0, z).
        /// </summary>
        private Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
        {
            Ray ray = _worldCamera.ScreenPointToRay(screenPosition);
            Plane xy = new Plane(_worldCamera.transform.forward, new Vector3(0, 0, z));
            xy.Raycast(ray, out float distance);
            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Finds a far point under the mouse, using only the z of a point 10000 units past the
        /// target along the camera's forward. It then intersects the camera-to-that-point line with
        /// the handle's plane, which passes through the target with the handle's up as its normal.
        /// A NaN result keeps the current target.
        /// </summary>
        private Vector3 GetTargetPositionByDragForPlane(Transform targetTr)
        {
            Vector3 targetPosition = _targetPosition;

            Transform cameraTr = _worldCamera.transform;
            Vector3 cameraPosition = cameraTr.position;
            float z = (_targetPosition + cameraTr.forward * 10000f).z;
            Vector3 mousePositionInWorld = GetWorldPositionOnPlane(Input.mousePosition, z);
            Vector3 hitPosition = LineToPlaneIntersection(targetPosition, targetTr.rotation * Vector3.up, cameraPosition, mousePositionInWorld);

            if (float.IsNaN(hitPosition.x) || float.IsNaN(hitPosition.y) || float.IsNaN(hitPosition.z)) return targetPosition;

            return hitPosition;
        }

        private Vector3 GetTargetPositionByDragForSlider(Transform targetTr)
        {
            Vector3 targetPosition = _targetPosition;
            // A point one unit along the slider's up from its position, which is the target. It
            // serves both as the axis sample and as the fallback result.
            Vector3 direction = targetTr.position + targetTr.localRotation * Vector3.up;

            Transform cameraTr = _worldCamera.transform;
            Vector3 cameraDirection = cameraTr.forward;
            Vector3 cameraPosition = cameraTr.position;
            float z = (_targetPosition + cameraTr.forward * 10000f).z;
            Vector3 mousePositionInWorld = GetWorldPositionOnPlane(Input.mousePosition, z);

            // The mouse point and the axis point are both projected onto a camera-facing plane
            // through the target, so they can be compared on screen.
            Vector3 hitPosition = LineToPlaneIntersection(targetPosition, cameraDirection, cameraPosition, mousePositionInWorld);
            Vector3 convertedPosition = LineToPlaneIntersection(targetPosition, cameraDirection, cameraPosition, direction);

            Vector3 targetPositionToMousePosition = hitPosition - targetPosition;
            Vector3 targetPositionToSliderPosition = convertedPosition - targetPosition;

            // cosTheta holds the angle returned by Acos. Cos then restores the cosine, so length
            // is the mouse offset projected onto the on-screen axis minus the axis point's own
            // projected length. Example: a mouse vector of 5 at 60° against an axis of length 1
            // gives 2.5 − 1 = 1.5.
            float cosTheta = (float)Mathf.Acos(Vector3.Dot(targetPositionToMousePosition, targetPositionToSliderPosition)/targetPositionToMousePosition.magnitude/targetPositionToSliderPosition.magnitude);

            float length = (targetPositionToMousePosition.magnitude * Mathf.Cos(cosTheta)) - (targetPositionToSliderPosition.magnitude);

            Vector3 normalize = (direction - targetPosition).normalized;

            Vector3 moveDelta = _targetPosition + normalize * (length);
            // Zero-length vectors or an Acos argument outside [−1, 1] yield NaN. In that case the
            // one-unit axis point is returned instead.
            if (float.IsNaN(moveDelta.x) || float.IsNaN(moveDelta.y) || float.IsNaN(moveDelta.z))
            {
                moveDelta = direction;
            }

            return moveDelta;
        }

        /// <summary>
        /// Transforms other than the six handles leave the target where it is.
        /// </summary>
        private Vector3 GetTargetPositionByDrag(Transform targetTr)
        {
            if (targetTr == _sliderX_Tr || targetTr == _sliderY_Tr || targetTr == _sliderZ_Tr)
            {
                return GetTargetPositionByDragForSlider(targetTr);
            }
            if (targetTr == _planeXY_Tr || targetTr == _planeYZ_Tr || targetTr == _planeXZ_Tr)
            {
                return GetTargetPositionByDragForPlane(targetTr);
            }

            return _targetPosition;
        }

        /// <summary>
        /// Moves the target incrementally by the change since the previous drag sample. Example: a
        /// previous sample of (0,0,0) and a new one of (2,0,0) add (2,0,0) to _targetPosition, and
        /// the new sample becomes the next start.
        /// </summary>
        private void OnDragSliderOrPlane(Transform targetTr)
        {
            Vector3 nextTargetPosition = GetTargetPositionByDrag(targetTr);

            //ドラッグ距離分移動
            Vector3 moveDelta = _targetPosition + (nextTargetPosition - _startDragPos);

            _startDragPos = nextTargetPosition;
            _targetPosition = moveDelta;
            TryToMoveTargetMass();
        }

        /// <summary>
        /// Also serves as the handler for header-brick changes and primitive-transform signals.
        /// </summary>
        private void UpdateReferenceTransform()
        {
            GetReferenceTransform(out _targetPosition);
        }

        /// <summary>
        /// A click is consumed only when the press hit something on the handle layer.
        /// </summary>
        public bool OnClick()
        {
            return _hitTransform != null;
        }

        public bool OnDoubleClick()
        {
            return false;
        }

        public bool OnPress(bool isDown)
        {
            // On release, _hitTransform is kept, so the return value still reports whether the
            // press had hit a handle.
            if (isDown)
            {
                _hitTransform = HitTest(out _);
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

            return _hitTransform != null;
        }

        /// <summary>
        /// Constrains the mass along the hit handle's up, which is the slider axis or the plane
        /// normal. It seeds _startDragPos so the first OnDrag step starts from zero and opens an
        /// undo transform. Any hit on the layer returns true, even if it is not one of the six
        /// handles.
        /// </summary>
        public bool OnDragStart()
        {
            _tooltipService.HideTooltip();
            if (IsOnDragging)
            {
                if (IsClickingAxisGizmos || IsClickingPlaneGizmos)
                {
                    if (IsClickingAxisGizmos)
                    {
                        _flexibleBrickManager.EnableAxisConstraint(_targetMassIndex, _hitTransform.up);
                    }
                    else if (IsClickingPlaneGizmos)
                    {
                        _flexibleBrickManager.EnablePlaneConstraint(_targetMassIndex, _hitTransform.up);
                    }

                    _startDragPos = GetTargetPositionByDrag(_hitTransform);
                    _flexibleBrickManager.FlexibleBrickUndoHandler.BeginTransforming();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The delta argument is not used; the mouse position is read from Input inside the drag
        /// math.
        /// </summary>
        public bool OnDrag(Vector2 delta)
        {
            if (IsOnDragging)
            {
                if (IsClickingAxisGizmos || IsClickingPlaneGizmos)
                {
                    OnDragSliderOrPlane(_hitTransform);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the undo transform and releases both constraints opened in OnDragStart.
        /// </summary>
        public bool OnDragEnd()
        {
            if (IsOnDragging)
            {
                _flexibleBrickManager.FlexibleBrickUndoHandler.EndTransforming();
                _flexibleBrickManager.DisableAxisConstraint(_targetMassIndex);
                _flexibleBrickManager.DisablePlaneConstraint(_targetMassIndex);
                IsOnDragging = false;
                return true;
            }

            return false;
        }

        public bool OnMouseMove(Vector2 delta)
        {
            return OnMouseMove();
        }

        [Header("Move Tool Slider")]
        [SerializeField]
        private Material _sliderXDefaultMaterial;
        [SerializeField]
        private Material _sliderZDefaultMaterial;
        [SerializeField]
        private Material _sliderHoverMaterial;
        [SerializeField]
        private Material _movePlainHoverMaterial;
        [SerializeField]
        private Material _sliderYDefaultMaterial;
        private Viewport.Viewport _parentViewport;

        /// <summary>
        /// The handle currently wearing a hover material; it is restored to its default when the
        /// pointer leaves it.
        /// </summary>
        private Transform _prevHoveredTransform;

        private float _recoverOffset;

        /// <summary>
        /// Does nothing while the pointer stays on the same handle. Otherwise it restores the
        /// previous handle's axis-specific default material and applies the hover material to the
        /// new one. It returns false when nothing is hit, so other handlers can react.
        /// </summary>
        public bool OnMouseMove()
        {
            Transform tr = HitTest(out _);
            if (tr != null && tr == _prevHoveredTransform)
            {
                return true;
            }

            if (_prevHoveredTransform != null)
            {
                Material defaultMaterial = null;
                if (_prevHoveredTransform == _sliderX_Tr) defaultMaterial = _sliderXDefaultMaterial;
                else if (_prevHoveredTransform == _sliderY_Tr) defaultMaterial = _sliderYDefaultMaterial;
                else if (_prevHoveredTransform == _sliderZ_Tr) defaultMaterial = _sliderZDefaultMaterial;
                else if (_prevHoveredTransform == _planeXY_Tr || _prevHoveredTransform == _planeYZ_Tr || _prevHoveredTransform == _planeXZ_Tr) defaultMaterial = _planeDefaultMaterial;

                _prevHoveredTransform.GetComponent<MeshRenderer>().material = defaultMaterial;
            }

            _tooltipTime = Time.unscaledTime + UICamera.current.tooltipDelay;

            _prevHoveredTransform = tr;
            if (tr == null)
            {
                _tooltipService.HideTooltip();
                _tooltipTime = 0;
                return false;
            }

            if (tr == _sliderX_Tr || tr == _sliderY_Tr || tr == _sliderZ_Tr) tr.GetComponent<MeshRenderer>().material = _sliderHoverMaterial;
            else if (tr == _planeYZ_Tr || tr == _planeXZ_Tr || tr == _planeXY_Tr) tr.GetComponent<MeshRenderer>().material = _movePlainHoverMaterial;

            return true;
        }

        /// <summary>
        /// The tool is docked to one viewport, so any layout change removes it.
        /// </summary>
        private void HandleViewportChanged()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Lays out again at once so a size toggle shows without waiting for the next Update.
        /// </summary>
        private void HandleGizmoSizeChanged(bool previousValue, bool newValue)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Each subscription here is undone in OnDestroy. Toggling the lock shows up on the next
        /// Update through UpdateChildGameObjectState.
        /// </summary>
        private void InitEventListener()
        {
            _selectionManager.onChangeHeaderBrick += UpdateReferenceTransform;
            KeyboardShortCutManager.onKey += HandleNavigationForMove;

            _signalBus.Subscribe<Studio.Application.Signals.ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);

            _appearancePreferences.UseLargeGizmo.ValueChanged += HandleGizmoSizeChanged;
            _lockButton_UIEventListener.onClick += (obj) =>
            {
                _flexibleBrickManager.ToggleLockAMass(_targetMassIndex);
            };
        }

        private void GetChildComponents()
        {
            // Uses the first registered UICamera as the UI camera and the viewport's raycast
            // camera for world hits. Handles are located by their child names inside the
            // move-control instance.
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _worldCamera = _parentViewport.ViewportCameraRig.RaycastCamera;

            _sliderX_Tr = _moveControlTr.Find("Slider_X");
            _sliderY_Tr = _moveControlTr.Find("Slider_Y");
            _sliderZ_Tr = _moveControlTr.Find("Slider_Z");

            _planeXY_Tr = _moveControlTr.Find("Plane_XY");
            _planeYZ_Tr = _moveControlTr.Find("Plane_YZ");
            _planeXZ_Tr = _moveControlTr.Find("Plane_XZ");
        }

        #region Key Input
        private Transform _sliderX_Tr;
        private Transform _sliderY_Tr;
        private Transform _sliderZ_Tr;
        private Transform _planeXY_Tr;
        private Transform _planeYZ_Tr;
        private Transform _planeXZ_Tr;

        /// <summary>
        /// The previous projected drag sample; each OnDrag moves the target by the change from it.
        /// </summary>
        private Vector3 _startDragPos = new Vector3();
        private Vector3 _startHitPoint;
        /// <summary>
        /// The world-space position the gizmo follows and the mass is forced to.
        /// </summary>
        private Vector3 _targetPosition = new Vector3();

        /// <summary>
        /// Ignores typing in text boxes, non-arrow keys, and arrow combinations mapped to any fine
        /// or coarse control shortcut.
        /// </summary>
        private void HandleNavigationForMove(KeyCode keyCode)
        {
            if (KeyboardShortCutManager.IsFocusInTextBox()) return;
            if (keyCode != KeyCode.LeftArrow &&
                keyCode != KeyCode.RightArrow &&
                keyCode != KeyCode.UpArrow &&
                keyCode != KeyCode.DownArrow
                )
                return;

            if (_keyboardShortcutsMapService.TryGetKeyboardShortcutItem(
                    out var foundKeyboardShortcut, keyCode, KeyboardShortCutManager.IsCommand, KeyboardShortCutManager.IsShift, KeyboardShortCutManager.IsAlt, KeyboardShortCutManager.IsCtrl))
                switch (foundKeyboardShortcut)
                {
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.FineControlLeft:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.FineControlRight:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.FineControlUp:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.FineControlDown:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.CoarseControlLeft:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.CoarseControlRight:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.CoarseControlUp:
                    case Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.CoarseControlDown:
                        return;
                }

            Vector3 delta = Vector3.zero;
            float unit = 4;
            Transform cameraTr = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
            switch (keyCode)
            {
                // Picks the slider whose up is most parallel to the camera's up (largest |dot|),
                // signed so the move follows the screen direction; ties favour X, then Y. Example:
                // dots 0.1, −0.9, 0.3 choose Y with sign −1, and DownArrow negates that again.
                case KeyCode.UpArrow or KeyCode.DownArrow:
                    {
                        float dotX = Vector3.Dot(cameraTr.up, _sliderX_Tr.up);
                        float dotY = Vector3.Dot(cameraTr.up, _sliderY_Tr.up);
                        float dotZ = Vector3.Dot(cameraTr.up, _sliderZ_Tr.up);
                        if (Mathf.Abs(dotX) >= Mathf.Abs(dotY) && Mathf.Abs(dotX) >= Mathf.Abs(dotZ))
                        {
                            delta = _sliderX_Tr.up * (dotX / Mathf.Abs(dotX));
                        }
                        else if (Mathf.Abs(dotY) >= Mathf.Abs(dotX) && Mathf.Abs(dotY) >= Mathf.Abs(dotZ))
                        {
                            delta = _sliderY_Tr.up * (dotY / Mathf.Abs(dotY));
                        }
                        else
                        {
                            delta = _sliderZ_Tr.up * (dotZ / Mathf.Abs(dotZ));
                        }
                        delta *= (keyCode == KeyCode.UpArrow ? 1 : -1);
                    }
                    break;
                case KeyCode.RightArrow or KeyCode.LeftArrow:
                    {
                        float dotX = Vector3.Dot(cameraTr.right, _sliderX_Tr.up);
                        float dotY = Vector3.Dot(cameraTr.right, _sliderY_Tr.up);
                        float dotZ = Vector3.Dot(cameraTr.right, _sliderZ_Tr.up);
                        if (Mathf.Abs(dotX) >= Mathf.Abs(dotY) && Mathf.Abs(dotX) >= Mathf.Abs(dotZ))
                        {
                            delta = _sliderX_Tr.up * (dotX / Mathf.Abs(dotX));
                        }
                        else if (Mathf.Abs(dotY) >= Mathf.Abs(dotX) && Mathf.Abs(dotY) >= Mathf.Abs(dotZ))
                        {
                            delta = _sliderY_Tr.up * (dotY / Mathf.Abs(dotY));
                        }
                        else
                        {
                            delta = _sliderZ_Tr.up * (dotZ / Mathf.Abs(dotZ));
                        }
                        delta *= (keyCode == KeyCode.RightArrow ? 1 : -1);
                    }
                    break;
            }

            // The step is 1 with Alt, 20 with Shift, 8 with Command or Ctrl, and 4 otherwise; Alt
            // wins over the others. Shift+Right therefore moves 20 units along the chosen axis.
            if (KeyboardShortCutManager.IsAlt) unit = 1;
            else if (KeyboardShortCutManager.IsShift) unit = 20;
            else if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl) unit = 8;


            // Each arrow press forms its own undo step and marks the key as handled.
            if (delta != Vector3.zero)
            {
                _targetPosition += delta * unit;
                _flexibleBrickManager.FlexibleBrickUndoHandler.BeginTransforming();
                TryToMoveTargetMass();
                _flexibleBrickManager.FlexibleBrickUndoHandler.EndTransforming();
                KeyboardShortCutManager.IsKeyHandled = true;
            }
        }
        #endregion

        private UnityEngine.Camera _uiCamera;
        private Mass _targetMass;

        /// <summary>
        /// Called by Zenject injection; Start depends on these references.
        /// </summary>
        [Inject]
        public void Init(
            ILoadedFileService loadedFileService,
            Preferences preferences,
            BelleMexWrapper belleMexWrapper,
            ITooltipService tooltipService,
            SelectionManager selectionManager,
            SignalBus signalBus,
            Studio.Application.Preferences.IAppearancePreferences appearancePreferences,
            SubModelEditingManager subModelEditingManager,
            FlexibleBrickManager flexibleBrickManager,
            Studio.Application.Services.IKeyboardShortcutsMapService keyboardShortcutsMapService,
            ViewportsManager viewportsManager)
        {
            _loadedFileService = loadedFileService;
            _preferences = preferences;
            _belleMexWrapper = belleMexWrapper;
            _tooltipService = tooltipService;
            _selectionManager = selectionManager;
            _signalBus = signalBus;
            _appearancePreferences = appearancePreferences;
            _subModelEditingManager= subModelEditingManager;
            _flexibleBrickManager= flexibleBrickManager;
            _keyboardShortcutsMapService = keyboardShortcutsMapService;
            _viewportsManager = viewportsManager;
        }

        /// <summary>
        /// Lets values stored under the name _translationControlPrefab still load into this field.
        /// </summary>
        [FormerlySerializedAs("_translationControlPrefab")]
        [SerializeField]
        private GameObject _moveControlPrefab;

        [SerializeField]
        private UIPanel _uiPanel;
    }
}
