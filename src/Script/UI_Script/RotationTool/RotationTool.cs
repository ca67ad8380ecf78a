/*
 * Shows a rotation gizmo for the selected bricks in a 3D viewport. It builds a control prefab
 * holding arrows, a center cube, a degree circle and drag rings, places them every frame at the
 * target connectivity's world position and orientation, and turns viewport mouse and keyboard
 * events into brick rotations through BelleMexWrapper.rotateBricks. Three states decide what is
 * visible: None shows the hinge button, StandByRotation shows the arrows, and OnRotation shows the
 * circle, degree bar and text field for one axis. Init must run before Awake, Start and the
 * TargetConn setter, because it creates every child reference. Start wires listeners and registers
 * with the viewport, and OnDestroy undoes that wiring and commits any pending typed angle.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using Beltarel.Core;
using Script.StudioZenject.Signals.Model;
using Studio.Application;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using Studio.Common;
using Studio.Connectivity;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.View.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RotationTool {
	public class RotationTool : MonoBehaviour, IRotationTool, IViewportEventHandler {
		/// <summary>
		/// Raised by ShowController when the tool leaves a non-None state, just before the tool
		/// destroys itself.
		/// </summary>
		public static event Action Confirmed;
		/// <summary>
		/// Raised at the end of Start, after listeners and viewport registration are in place.
		/// </summary>
		public static event Action<RotationTool> Instantiated;
		
		/// <summary>
		/// Used twice: in the bar's z scale (5 × 0.42 = 2.1) and as the multiplier for the bar's
		/// offset in RepositionRotationGuide. At zoom 1 the bar centre therefore sits 2.1 × 5 =
		/// 10.5 units from the target.
		/// </summary>
		private const int k_DegreeBarLength = 5;

		private readonly Vector3 _defaultCenterCubeScale = new Vector3(4f, 4f, 4f);
		private readonly Vector3 _defaultCircleScale = new Vector3(5f, 5f, 5f);

		private readonly Vector3 _defaultCurrentDegreeBarScale = new Vector3(0.1f, 0.5f, (float)k_DegreeBarLength * 0.42f);

		private readonly Vector3 _defaultRotateArrowScale = new Vector3(1.25f, 1.25f, 1.25f);

		private const float k_ArrowDistance = 25.0f;

		private IAppearancePreferences _appearancePreferences;

		private SubModelEditingManager _submodelEditingManager;
		private ViewportsManager _viewportsManager;
		
		/// <summary>
		/// Set once BlinkArrows has replaced the three arrow materials with clones. OnDestroy
		/// destroys those clones only when this flag is set.
		/// </summary>
		private bool _areMaterialsCloned;

		[SerializeField] private GameObject _assemblyButton_Go;

		private BelleMex _belleMex;

		private BelleMexWrapper _belleMexWrapper;

		/// <summary>
		/// Parts connected to the target that turn with it about one axis. Parts already selected
		/// are removed from it. It is rebuilt only when marked dirty or when a different axis index
		/// is requested.
		/// </summary>
		private List<LDrawPart> _cachedConnectedPartsListForRotation = new List<LDrawPart>();

		/// <summary>
		/// Axis index the cached list was built for. UpdateCachedSelectedPartsListForRotation
		/// compares against it to decide whether to rebuild.
		/// </summary>
		private int _rotationAxisIndexForCachedConnectedPartsListForRotation;

		private Transform _centerCube_Tr;

		[SerializeField] private Material _centerCubeDefaultMaterial;

		[SerializeField] private Material _centerCubeHoverMaterial;

		private Transform _circle_Tr;

		private Transform _innerCircle_Tr;

		[SerializeField] private Material _circleDefaultMaterial;

		[SerializeField] private Material _circleHoverMaterial;

		private MeshRenderer _circleMeshRenderer;

		[SerializeField] private CollisionPreventerRotation _collisionPreventerRotation;

		private Transform _currentDegreeBar_Tr;

		[SerializeField] private Transform _degreeInputField_Tr;

		[SerializeField] private Material _degreePointDefaultMaterial;

		/// <summary>
		/// Snapped angle already applied during the current drag, measured from drag start. It is
		/// reset to 0 at drag start and drag end, so each drag begins a fresh delta sequence.
		/// </summary>
		private float _draggingDegree;

		private Transform _draggingRegionForRotation_Tr;
		private Transform _draggingRegionForRotation5_Tr;
		private Transform _draggingRegionForRotation45_Tr;

		[SerializeField] private GameObject _flexibleButton_Go;

		[SerializeField] private GameObject _hingeButton_Go;

		/// <summary>
		/// Filled by HitTest on press and used by CalculateDegreePointPosition as the fixed
		/// reference the drag angle is measured from.
		/// </summary>
		private Vector3 _hitPoint;
		/// <summary>
		/// Gizmo collider hit at the last press. It stays until the next press and decides what
		/// OnClick, OnDrag and OnDragEnd do.
		/// </summary>
		private Transform _hitTransform;

		/// <summary>
		/// Target rotation captured at press. RepositionRotationGuide orients the circle with it
		/// while dragging, so the circle does not turn together with the bricks.
		/// </summary>
		private Quaternion _initialRotation;

		[SerializeField] private Material _innerCircleDefaultMaterial;

		[SerializeField] private Material _innerCircleHoverMaterial;

		private MeshRenderer _innerCircleMeshRenderer;

		private bool _isBlinkingArrows;
		/// <summary>
		/// Starts true and is set again by every transform-change signal, forcing the
		/// connected-parts cache to rebuild.
		/// </summary>
		private bool IsCachedConnectedPartsListForRotationDirty { get; set; } = true;

		/// <summary>
		/// Set when a typed angle rotated the bricks. ConfirmUpdateTargetBricks commits the change
		/// and clears the flag.
		/// </summary>
		private bool IsDegreeModified { get; set; }

		/// <summary>
		/// Controls whether the center cube is active in Awake and whether connected parts are
		/// selected along with the rotation.
		/// </summary>
		public bool IsForHingeTool { get; set; }

		private Viewport.Viewport _parentViewport;

		private Preferences _preferences;

		/// <summary>
		/// Last gizmo collider under the pointer. It is used to restore hover materials and as the
		/// tooltip source.
		/// </summary>
		private Transform _prevHoveredTransform;

		/// <summary>
		/// Angle correction added to the mouse angle after collision recovery. It is kept in (-180,
		/// 180].
		/// </summary>
		private float _recoverOffset;

		[SerializeField] private Material _rotateArrowHoverMaterial;

		public float ArrowScaleFactor { get; set; } = 1f;

		[SerializeField] private Color _rotateArrowXBlinkColor;
		private Color _rotateArrowXDefaultColor;
		[SerializeField] private Material _rotateArrowXDefaultMaterial;

		[SerializeField] private Color _rotateArrowYBlinkColor;
		private Color _rotateArrowYDefaultColor;
		[SerializeField] private Material _rotateArrowYDefaultMaterial;

		[SerializeField] private Color _rotateArrowZBlinkColor;
		private Color _rotateArrowZDefaultColor;

		[SerializeField] private Material _rotateArrowZDefaultMaterial;
		/// <summary>
		/// Maps every arrow collider transform to its axis, so UpdateRotationArrowMaterial can pick
		/// that axis's default material.
		/// </summary>
		private Dictionary<Transform, IRotationTool.RotationArrowAxisT> _rotationArrowAxisDic = new Dictionary<Transform, IRotationTool.RotationArrowAxisT>();

		/// <summary>
		/// Step for arrow clicks: 90 degrees, or 45 degrees while Shift is held.
		/// </summary>
		private static int RotationDegreeOnClick => KeyboardShortCutManager.IsShift ? 45 : 90;

		/// <summary>
		/// The large-gizmo preference scales the arrows by 1.6.
		/// </summary>
		private float GizmoScaleValue => _appearancePreferences.UseLargeGizmo.Value ? 1.6f : 1f;

		[SerializeField] private GameObject _rotationArrowPrefab;


		private UnityEngine.Camera _uiCamera;
		private UnityEngine.Camera _worldCamera;

		/// <summary>
		/// Index into rotationAxisQuaternionList and rotate_TrList for the active axis. It is taken
		/// from the arrow that was clicked or dragged.
		/// </summary>
		private int _rotationAxisIndex;
		private UIInput _rotationDegreeInput;
		private UILabel _rotationDegreeLabel;

		[SerializeField] private GameObject _rotationToolControlPrefab;

		private Transform _rotationToolControlTr;
		/// <summary>
		/// Snap step in degrees for ring drags. OnMouseMove sets it from the hovered region: 0.1 by
		/// default, then 1, 5 or 90.
		/// </summary>
		private float _rotationUnitForDragging = 1.0f;

		private SelectionManager _selectionManager;
		private FlexibleBrickManager _flexibleBrickManager;

		/// <summary>
		/// Every collider transform of every arrow. Membership here is how the code tests "the
		/// pointer is on an arrow".
		/// </summary>
		private List<Transform> rotate_ChildTrList = new List<Transform>();

		/// <summary>
		/// Parallel to rotationAxisQuaternionList: entry i is the arrow root for axis i. Both lists
		/// are appended together in AddRotationAxis.
		/// </summary>
		public List<Transform> rotate_TrList = new List<Transform>();

		/// <summary>
		/// Orientation of each axis. Applied to Vector3.up, it gives the rotation axis in target
		/// space.
		/// </summary>
		public List<Quaternion> rotationAxisQuaternionList = new List<Quaternion>();
		private SignalBus _signalBus;

		private IConnectivity _targetConn;

		private Vector3 _targetPosition;

		private Quaternion _targetRotation;

		private ITooltipService _tooltipService;

		private float _tooltipTime;

		/// <summary>
		/// Static, so it is shared by all instances. It is true from a press that hits the gizmo
		/// until release or drag end.
		/// </summary>
		public static bool IsOnDragging { get; private set; }

		/// <summary>
		/// Each assignment appends a Y-axis arrow and then re-places the gizmo. It needs Init to
		/// have run, because AddRotationAxis parents the arrow under the control root.
		/// </summary>
		public IConnectivity TargetConn {
			get => _targetConn;
			set {
				_targetConn = value;
				AddRotationAxis(Quaternion.identity, IRotationTool.RotationArrowAxisT.Y);
				UpdateTargetPositionNRotation();
				UpdateCenterCubeState();
			}
		}

		/// <summary>
		/// The `as` cast yields null when the connectivity's parent is not an LDrawPart.
		/// </summary>
		private LDrawPart TargetConnParentPart => _targetConn.ParentTransformable as LDrawPart;

		/// <summary>
		/// Starts at None, the enum's default value.
		/// </summary>
		private RotationToolStateT State { get; set; }

		public bool ShowPoseOfFlexToolOnNoneState { get; set; }

		public bool IsUsingGlobalRotation { get; set; }

		public event Action<IRotationTool> OnDestroyed;

		public event Action<IRotationTool> OnShowController;

		/// <summary>
		/// Reads _viewportsManager and _centerCube_Tr, which only Init sets, so injection must
		/// already have happened.
		/// </summary>
		private void Awake() {
			transform.localScale = Vector3.one;
			transform.position = _viewportsManager.CurrentViewport.transform.position;
			_centerCube_Tr.gameObject.SetActive(IsForHingeTool);
		}

		/// <summary>
		/// Maps the axis to an orientation that turns local up onto that axis. X uses
		/// Euler(0,0,90), which sends up to (-1,0,0); Z uses Euler(90,180,0), which sends up to
		/// (0,0,-1). An enum value not listed makes the switch throw.
		/// </summary>
		public void AddRotationAxis(IRotationTool.RotationArrowAxisT axisT = IRotationTool.RotationArrowAxisT.Y)
		{
			Quaternion quat = axisT switch
			{
				IRotationTool.RotationArrowAxisT.Y => Quaternion.identity,
				IRotationTool.RotationArrowAxisT.X => Quaternion.Euler(0.0f, 0.0f, 90.0f),
				IRotationTool.RotationArrowAxisT.Z => Quaternion.Euler(90.0f, 180.0f, 0.0f),
			};

			AddRotationAxis(quat, axisT);
		}

		/// <summary>
		/// On the first call it stores the three default colors and swaps the material fields for
		/// clones. It then repaints every arrow with the clones. UpdateColorBlink animates their
		/// colors each frame while _isBlinkingArrows is set.
		/// </summary>
		public void BlinkArrows() {
			if (_isBlinkingArrows) return;
			
			if (!_areMaterialsCloned) {
				_rotateArrowXDefaultColor = _rotateArrowXDefaultMaterial.color;
				_rotateArrowYDefaultColor = _rotateArrowYDefaultMaterial.color;
				_rotateArrowZDefaultColor = _rotateArrowZDefaultMaterial.color;

				_rotateArrowXDefaultMaterial = Instantiate(_rotateArrowXDefaultMaterial);
				_rotateArrowYDefaultMaterial = Instantiate(_rotateArrowYDefaultMaterial);
				_rotateArrowZDefaultMaterial = Instantiate(_rotateArrowZDefaultMaterial);
				_areMaterialsCloned = true;
			}
			
			foreach(var rotateArrowAxis in _rotationArrowAxisDic)
				UpdateRotationArrowMaterial(rotateArrowAxis.Key, false);

			_isBlinkingArrows = true;
		}

		/// <summary>
		/// Adds the axis orientation and a new arrow root at the same index. Each mesh collider in
		/// the arrow is registered in rotate_ChildTrList and _rotationArrowAxisDic and painted with
		/// its axis material.
		/// </summary>
		private void AddRotationAxis(Quaternion quat, IRotationTool.RotationArrowAxisT axisT = IRotationTool.RotationArrowAxisT.Y)
		{
			rotationAxisQuaternionList.Add(quat);

			var rotationArrow = Instantiate(_rotationArrowPrefab).transform;
			rotationArrow.SetParent(_rotationToolControlTr);
			rotate_TrList.Add(rotationArrow);

			foreach (var meshCollider in rotationArrow.GetComponentsInChildren<MeshCollider>()) {
				var meshColliderTr = meshCollider.transform;
				rotate_ChildTrList.Add(meshColliderTr);
				_rotationArrowAxisDic[meshColliderTr] = axisT;
				UpdateRotationArrowMaterial(meshColliderTr, false);
			}
		}

		/// <summary>
		/// The center cube only takes hits for BrickBrickBodyCentroid connectivities. A null
		/// TargetConn leaves the collider disabled.
		/// </summary>
		private void UpdateCenterCubeState()
		{
			_centerCube_Tr.GetComponent<Collider>().enabled = TargetConn?.ConnectivityType == ConnectivityType.BrickBrickBodyCentroid;
		}

		/// <summary>
		/// Uses the shared hover material, otherwise the axis default. A transform missing from the
		/// dictionary falls back to the Y material.
		/// </summary>
		private void UpdateRotationArrowMaterial(Transform rotationAxisTransform, bool isHover) {
			var material = isHover
				? _rotateArrowHoverMaterial
				: _rotationArrowAxisDic.GetValueOrDefault(rotationAxisTransform, IRotationTool.RotationArrowAxisT.Y) switch
				{
					IRotationTool.RotationArrowAxisT.X => _rotateArrowXDefaultMaterial,
					IRotationTool.RotationArrowAxisT.Y => _rotateArrowYDefaultMaterial,
					IRotationTool.RotationArrowAxisT.Z => _rotateArrowZDefaultMaterial,
				};

			rotationAxisTransform.GetComponent<MeshRenderer>().material = material;
		}

		/// <summary>
		/// Scales the cube and the drag region by zoom. Screen-projected points place the UI
		/// buttons: the hinge button at the target, and the assembly and flexible buttons at bounds
		/// vertex 3 of the parent part. z is zeroed so the buttons stay on the UI plane.
		/// </summary>
		private void Reposition(float zoomDistance) {
			_centerCube_Tr.localScale = _defaultCenterCubeScale * zoomDistance;
			_centerCube_Tr.position = _targetPosition;
			_centerCube_Tr.localRotation = _targetRotation;

			_draggingRegionForRotation_Tr.position = _targetPosition;
			_draggingRegionForRotation_Tr.localScale = _defaultCircleScale * zoomDistance;

			// World point to screen through the world camera, then screen to world through the UI
			// camera, which maps a 3D position onto the UI layer.
			var position = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(_targetPosition));
			position.z = 0.0f;
			_hingeButton_Go.transform.position = position;

			var parentBounds = _submodelEditingManager.ParentCombinedTransformMatrix.MultiplyPoint3x4(TargetConnParentPart.GetBoundsVertices()[3]);

			position = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(parentBounds));
			position.z = 0.0f;
			
			_assemblyButton_Go.transform.position = position;
			_flexibleButton_Go.transform.position = position;
			
			RotationToolUtility.RepositionRotationArrows(rotate_TrList, rotationAxisQuaternionList, k_ArrowDistance, _defaultRotateArrowScale * ArrowScaleFactor * GizmoScaleValue, zoomDistance, _targetPosition, _targetRotation);
		}

		/// <summary>
		/// Only OnRotation re-orients the circle and bar. In other states the circle keeps its last
		/// rotation and the drag region copies it.
		/// </summary>
		private void RepositionRotationGuide(float zoomDistance) {
			_circle_Tr.position = _targetPosition;
			_circle_Tr.localScale = _defaultCircleScale * zoomDistance;

			_draggingRegionForRotation_Tr.position = _targetPosition;
			_draggingRegionForRotation_Tr.localScale = _defaultCircleScale * zoomDistance;

			var rotation = IsOnDragging ? _initialRotation : _targetRotation;
			_currentDegreeBar_Tr.localScale = _defaultCurrentDegreeBarScale * zoomDistance;
			if (this.State == RotationToolStateT.OnRotation) {
				// Euler(0,90,0) leaves up unchanged, so the circle's up equals rotation × axis ×
				// up. RotateTargetBricks(float,bool) reads that vector as the rotation axis in
				// OnRotation.
				_circle_Tr.localRotation = rotation * rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90f);
				_currentDegreeBar_Tr.localRotation = _targetRotation * rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * -90f);
				// Puts the bar's centre scale.z × 5 along its forward from the target. At zoom 2
				// that is 4.2 × 5 = 21 units.
				_currentDegreeBar_Tr.position = _targetPosition + _currentDegreeBar_Tr.localRotation * Vector3.forward * (_currentDegreeBar_Tr.localScale.z * (float)k_DegreeBarLength);
			}

			// Keeps the drag rings in the circle's plane, so ring hits and the angle math agree.
			_draggingRegionForRotation_Tr.localRotation = _circle_Tr.localRotation;
			RotationToolUtility.RepositionRotationArrows(rotate_TrList, rotationAxisQuaternionList, k_ArrowDistance, _defaultRotateArrowScale * GizmoScaleValue, zoomDistance, _targetPosition, _targetRotation);
		}

		/// <summary>
		/// Zoom factor: screen depth / 550 for perspective, orthographicSize / 100 for
		/// orthographic, clamped to at least 1, then square-rooted. A depth of 2200 gives 4, then
		/// 2, so the gizmo draws at twice its default size.
		/// </summary>
		private void UpdateLayout() {
			var distance = (_worldCamera.WorldToScreenPoint(_targetPosition).z / 550.0f);
			if (_worldCamera.orthographic) distance = _worldCamera.orthographicSize / 100f;
			if (distance < 1.0f) distance = 1.0f;

			distance = Mathf.Sqrt(distance);

			if (_worldCamera != null) {
				Reposition(distance);
				if (State == RotationToolStateT.OnRotation) {
					RepositionRotationGuide(distance);
					RotationToolUtility.RepositionRotationArrows(rotate_TrList, rotationAxisQuaternionList, k_ArrowDistance, _defaultRotateArrowScale * GizmoScaleValue, distance, _targetPosition, _targetRotation);
				}
			}
		}

		/// <summary>
		/// The text is left alone while the field is focused, so typing is not overwritten. The
		/// backtick suffix is stripped again in OnDegreeTextFieldChanged.
		/// </summary>
		private void UpdateRotationDegreeText()
		{
			var degree = CalculateAngleOfRotationOnCurrentAxis();

			if (_rotationDegreeInput.isSelected == false) _rotationDegreeInput.text = $"{degree:f2}`";
		}

		/// <summary>
		/// Takes the axis (up) and a reference direction (forward) of the connectivity and maps
		/// both through the parent's rotation. It removes the part of the rotation that tilts the
		/// axis, reads the remaining twist angle, and signs it by whether that twist's axis points
		/// along the connectivity axis.
		/// </summary>
		private float CalculateAngleOfRotationOnCurrentAxis()
		{
			var refRotation = TargetConn.ParentTransformable.TransformMatrix.rotation;
			var connRotation = TargetConn.TransformMatrix.rotation * rotationAxisQuaternionList[_rotationAxisIndex];

			var connLocalVector = connRotation * Vector3.up;
			var connWordVector = refRotation * connLocalVector;

			var targetLocalVector = connRotation * Vector3.forward;
			var targetWordVector = refRotation * targetLocalVector;

			var quaternion = Quaternion.FromToRotation(Quaternion.FromToRotation(connLocalVector, connWordVector) * targetLocalVector, targetWordVector);
			quaternion.ToAngleAxis(out var angle, out var axis);

			if (Vector3.Dot(axis, connWordVector) < 0.0f) angle *= -1;

			angle = angle.NormalizeAngle();

			return angle;
		}

		/// <summary>
		/// Commits any pending typed angle before switching visibility, so a state change never
		/// loses an edit. Entering OnRotation also adds the connected parts to the selection.
		/// </summary>
		private void UpdateChildGameObjectState() {
			_tooltipService.HideTooltip();

			if (IsDegreeModified) ConfirmUpdateTargetBricks();

			switch (State) {
				case RotationToolStateT.None: {
					_centerCube_Tr.gameObject.SetActive(false);
					_hingeButton_Go.SetActive(true);
					// In None, the assembly and flexible buttons need
					// ShowPoseOfFlexToolOnNoneState and exactly one selected part.
					_assemblyButton_Go.SetActive(ShowPoseOfFlexToolOnNoneState && _selectionManager.SelectingCount == 1 && TargetConnParentPart.Model.IsAssembly);
					_flexibleButton_Go.SetActive(ShowPoseOfFlexToolOnNoneState && _selectionManager.SelectingCount == 1 && TargetConnParentPart.Model.IsFlexibleBrick);
					_degreeInputField_Tr.gameObject.SetActive(false);
					_circle_Tr.gameObject.SetActive(false);
					_currentDegreeBar_Tr.gameObject.SetActive(false);
					_draggingRegionForRotation_Tr.gameObject.SetActive(false);
					_draggingRegionForRotation5_Tr.gameObject.SetActive(false);
					_draggingRegionForRotation45_Tr.gameObject.SetActive(false);

					foreach (var rotateTr in rotate_TrList) rotateTr.gameObject.SetActive(false);
					break;
				}
				case RotationToolStateT.StandByRotation: {
					_centerCube_Tr.gameObject.SetActive(true);
					_hingeButton_Go.SetActive(false);
					_assemblyButton_Go.SetActive(TargetConnParentPart.Model.IsAssembly && _selectionManager.SelectingCount == 1);
					_flexibleButton_Go.SetActive(TargetConnParentPart.Model.IsFlexibleBrick && _selectionManager.SelectingCount == 1);
					_degreeInputField_Tr.gameObject.SetActive(false);
					_circle_Tr.gameObject.SetActive(false);
					_currentDegreeBar_Tr.gameObject.SetActive(false);
					_draggingRegionForRotation_Tr.gameObject.SetActive(false);
					_draggingRegionForRotation5_Tr.gameObject.SetActive(false);
					_draggingRegionForRotation45_Tr.gameObject.SetActive(false);

					foreach (var rotateTr in rotate_TrList) rotateTr.gameObject.SetActive(true);
					break;
				}
				case RotationToolStateT.OnRotation: {
					SelectConnectedPartsForRotation(_rotationAxisIndex);

					_centerCube_Tr.gameObject.SetActive(false);
					_hingeButton_Go.SetActive(false);
					_assemblyButton_Go.SetActive(false);
					_flexibleButton_Go.SetActive(false);
					_degreeInputField_Tr.gameObject.SetActive(true);
					_circle_Tr.gameObject.SetActive(true);
					_currentDegreeBar_Tr.gameObject.SetActive(true);
					_draggingRegionForRotation_Tr.gameObject.SetActive(true);
					_draggingRegionForRotation5_Tr.gameObject.SetActive(true);
					_draggingRegionForRotation45_Tr.gameObject.SetActive(true);

					foreach (var rotateTr in rotate_TrList) rotateTr.gameObject.SetActive(false);
					break;
				}
			}
		}

		/// <summary>
		/// Callback for the collision preventer's onRecover. It turns the bricks from
		/// _draggingDegree to angle, wrapping negative steps into [0,360). Example: angle 10 with
		/// _draggingDegree 30 gives -20, which becomes 340, the same turn. The added offset is
		/// folded into (-180, 180].
		/// </summary>
		private void RecoverTargetBricksToAngle(float angle, float recoverOffsetToAdd) {
			var recoverAngle = angle - _draggingDegree;
			if (recoverAngle < 0f) recoverAngle += 360.0f;

			_recoverOffset += recoverOffsetToAdd;

			while (_recoverOffset > 180.0f)
				_recoverOffset -= 360.0f;

			while (_recoverOffset <= -180.0f)
				_recoverOffset += 360.0f;

			_draggingDegree = angle;

			RotateTargetBricks(recoverAngle, false);
		}

		/// <summary>
		/// Refreshes the connectivity, then maps the world axis into the editing space using the
		/// inverse of the submodel matrix, times the active flexible brick's matrix when there is
		/// one. With a flexible brick only the target's parent part turns; otherwise the whole
		/// selection turns. The pivot is the target position, and the angle is negated.
		/// </summary>
		private void RotateTargetBricks(float degree, Vector3 rotationAxis, bool useUndo = false) {
			_targetConn.UpdateConnectivityOrientationInfo();

			var submodelMatrix = _submodelEditingManager.ParentCombinedTransformMatrix;
			
			var flexibleBrickMatrix = FlexibleBrickManager.Instance.ActiveFlexibleBrick;
			if (flexibleBrickMatrix != null) {
				submodelMatrix *= FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;
			}
			
			var inv = submodelMatrix.inverse;

			if (flexibleBrickMatrix != null)
			{
				var partList = new List<LDrawPart> { TargetConnParentPart };

				_belleMexWrapper.rotateBricks(partList, inv.MultiplyVector(rotationAxis), -degree, _targetConn.Position, useUndo);
			}
			else
			{
				_belleMexWrapper.rotateBricks(_selectionManager.SelectingList, inv.MultiplyVector(rotationAxis), -degree, _targetConn.Position, useUndo);
			}

			// After an undoable step the selection's initial transforms are refreshed, so later
			// commits measure from the new pose.
			if (useUndo) _selectionManager.updateInitialTransform();

			UpdateRotationDegreeText();
		}

		/// <summary>
		/// In OnRotation the axis is the circle's up. Otherwise it is axis 0, the first arrow
		/// added.
		/// </summary>
		private void RotateTargetBricks(float degree, bool useUndo = false) {
			var rotationAxis = _circle_Tr.up;
			if(State != RotationToolStateT.OnRotation)
				rotationAxis = _targetRotation * rotationAxisQuaternionList[0] * Quaternion.Euler(Vector3.up * 90.0f) * Vector3.up;
			
			RotateTargetBricks(degree, rotationAxis, useUndo);
		}

		/// <summary>
		/// Only colliders on the ActionPalette layer under this tool's control root count. On a
		/// miss it returns null with a zero hit point.
		/// </summary>
		private Transform HitTest(out Vector3 hitPoint) {
			if (Physics.Raycast(_worldCamera.ScreenPointToRay(Input.mousePosition), out var hitInfo, Mathf.Infinity, 1 << LayerMask.NameToLayer("ActionPalette"))) {
				var hitTransform = hitInfo.collider.transform;

				hitPoint = hitInfo.point;

				if (hitTransform.IsChildOf(_rotationToolControlTr)) return hitTransform;
			}

			hitPoint = Vector3.zero;
			return null;
		}

		/// <summary>
		/// Commits through translateSelectingBricks with the header brick. Without a header brick
		/// the flag stays set, so a later call retries.
		/// </summary>
		private void ConfirmUpdateTargetBricks() {
			if (IsDegreeModified == false) return;

			var currPart = _selectionManager.HeaderBrick;
			if (currPart == null) return;

			_belleMexWrapper.translateSelectingBricks(currPart, currPart.TransformMatrix, true, true);
			_selectionManager.updateInitialTransform();
			IsDegreeModified = false;
		}

		/// <summary>
		/// The plane faces the camera and passes through z. A ray parallel to it makes
		/// Plane.Raycast give distance 0, which returns the ray origin.
		/// </summary>
		private Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z) {
			var ray = _worldCamera.ScreenPointToRay(screenPosition);
			var plane = new Plane(_worldCamera.transform.forward, new Vector3(0, 0, z));
			plane.Raycast(ray, out var distance);
			return ray.GetPoint(distance);
		}

		/// <summary>
		/// Projects the mouse and the slider onto the camera-facing plane through the target. It
		/// measures how far the mouse lies along the slider's direction beyond the slider, and
		/// moves from the target by that amount along the slider direction. Zero-length vectors
		/// give NaN, which falls back to the slider's own position.
		/// </summary>
		private Vector3 GetTargetPositionByDrag(Transform sliderTr) {
			var rayOrigin = _targetPosition;
			var rayDir = _worldCamera.transform.forward;

			var cameraPos = _worldCamera.transform.position;

			var mousePointZ = (_targetPosition + rayDir * 10000f).z;
			var mousePoint = getWorldPositionOnPlane(Input.mousePosition, mousePointZ);

			var mousePoint1 = RotationToolUtility.LineToPlaneIntersection(rayOrigin, rayDir, cameraPos, mousePoint);

			var sliderPoint = sliderTr.position;
			var sliderPoint1 = RotationToolUtility.LineToPlaneIntersection(rayOrigin, rayDir, cameraPos, sliderPoint);

			var apDir = mousePoint1 - rayOrigin;
			var amDir = sliderPoint1 - rayOrigin;

			var angle = Mathf.Acos(Vector3.Dot(apDir, amDir) / apDir.magnitude / amDir.magnitude);

			var height = apDir.magnitude * Mathf.Cos(angle) - amDir.magnitude;

			var point = _targetPosition + (sliderPoint - rayOrigin).normalized * height;

			if (float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsNaN(point.z)) {
				point = sliderTr.position;
			}

			return point;
		}

		/// <summary>
		/// Reads the label text; a failed parse gives 0. It passes old − new, which
		/// RotateTargetBricks negates into new − old. Example: old 30, typed 45 gives -15, so
		/// rotateBricks receives 15.
		/// </summary>
		private void OnDegreeTextFieldChanged()
		{
			if (State == RotationToolStateT.OnRotation) {
				var oldDegree = CalculateAngleOfRotationOnCurrentAxis();

				float.TryParse(_rotationDegreeLabel.text.Replace("`", ""), out var newDegree);
				var degreeToRotate = -newDegree + oldDegree;
				RotateTargetBricks(degreeToRotate);
				IsDegreeModified = true;
			}
		}

		/// <summary>
		/// Starts every drag from zero applied angle and no recovery offset.
		/// </summary>
		private void OnDragStartCurrentDegreePoint() {
			_draggingDegree = 0.0f;
			_recoverOffset = 0.0f;
		}

		/// <summary>
		/// Resets the applied angle, shows the final angle, and drops the connected parts that were
		/// added for the rotation.
		/// </summary>
		private void OnDragEndCurrentDegreePoint() {
			_draggingDegree = 0.0f;
			UpdateRotationDegreeText();
			DeselectConnectedPartsForRotation();
		}

		private void OnDragCurrentDegreePoint(Vector2 delta) {
			CalculateDegreePointPosition();
		}

		/// <summary>
		/// Measures the signed angle, in the circle plane, from the press reference to the mouse,
		/// adds the recovery offset and wraps it to (-180, 180]. It snaps the angle to
		/// _rotationUnitForDragging and rotates by the difference from the angle already applied.
		/// It returns false when the angle is NaN, for example when the mouse sits on the centre.
		/// </summary>
		private bool CalculateDegreePointPosition() {
			var circleCenter = _targetPosition;
			var circleDirection = _circle_Tr.up;
			
			var mouseScreenPosition = getWorldPositionOnPlane(Input.mousePosition, circleCenter.z);
			var mouseWorldPosition = _worldCamera.ScreenPointToRay(mouseScreenPosition).origin;
			var mousePositionOnPlane = RotationToolUtility.LineToPlaneIntersection(circleCenter, circleDirection, mouseWorldPosition, mouseScreenPosition);

			var hitPositionOnPlane = RotationToolUtility.LineToPlaneIntersection(circleCenter, circleDirection, _worldCamera.ScreenPointToRay(_hitPoint).origin, _hitPoint);

			var mouseDirection = mousePositionOnPlane - circleCenter;
			var hitDirection = hitPositionOnPlane - circleCenter;
			mouseDirection.Normalize();
			hitDirection.Normalize();
			var angleRad = Mathf.Acos(Vector3.Dot(mouseDirection, hitDirection));
			var angleRight = Mathf.Rad2Deg * angleRad;

			// The sign comes from whether the cross product points along the circle normal, which
			// separates clockwise from counter-clockwise drags.
			if (Vector3.Dot(Vector3.Cross(mouseDirection, hitDirection), circleDirection) < 0.0f)
				angleRight *= -1.0f;

			angleRight += _recoverOffset;

			while (angleRight > 180.0f) angleRight -= 360.0f;
			while (angleRight <= -180.0f) angleRight += 360.0f;

			if (float.IsNaN(angleRight)) return false;

			// Example with step 5: angleRight 37.3 gives round(7.46) = 7, so 35. angleRemain is
			// -2.3, angle is 35, and with _draggingDegree 20 the delta is 15.
			var angleRemain = Mathf.Round(angleRight / _rotationUnitForDragging) * _rotationUnitForDragging - angleRight;
			var angle = angleRight + angleRemain;
			var deltaRotationDegree = angleRight - _draggingDegree + angleRemain;

			// A backward step becomes its positive equivalent: -10 becomes 350, which is the same
			// turn.
			if (deltaRotationDegree < 0.0f) deltaRotationDegree += 360.0f;

			// With collision checking on, the bricks turn and the applied angle advances only when
			// dragProcess accepts the angle.
			if (_preferences.BelleMexConfig.UseCollisionCheck) {
				if (_collisionPreventerRotation.dragProcess(angle)) {
					RotateTargetBricks(deltaRotationDegree);
					_draggingDegree = angle;
				}
			}
			else {
				RotateTargetBricks(deltaRotationDegree);
				_draggingDegree = angle;
			}

			UpdateRotationDegreeText();
			return true;
		}

		/// <summary>
		/// Acts on the collider hit at press. Drag-ring hits do nothing here. Any gizmo hit returns
		/// true, so the viewport treats the click as handled.
		/// </summary>
		public bool OnClick() {
			if (_hitTransform == null) return false;

			if (_hitTransform != _draggingRegionForRotation_Tr &&
			    _hitTransform != _draggingRegionForRotation5_Tr &&
			    _hitTransform != _draggingRegionForRotation45_Tr) {
				if (rotate_ChildTrList.Contains(_hitTransform)) {
					// Arrow colliders sit two levels below the arrow root. Their direct parent's
					// name selects clockwise, counter-clockwise, or entering OnRotation.
					_rotationAxisIndex = rotate_TrList.IndexOf(_hitTransform.parent.parent);
					if (_hitTransform.parent.name == "rotation_CW") {
						var rotationAxis = _targetRotation * rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90.0f) * Vector3.up;
						RotateTargetBricks(RotationDegreeOnClick, rotationAxis, true);
					}
					else if (_hitTransform.parent.name == "rotation_CCW") {
						var rotationAxis = _targetRotation * rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90.0f) * Vector3.up;
						RotateTargetBricks(-RotationDegreeOnClick, rotationAxis, true);
					}
					else {
						//show degree bar

						State = RotationToolStateT.OnRotation;

						UpdateChildGameObjectState();
						UpdateRotationDegreeText();
					}

					// Raised only for arrow clicks, not for center-cube or other hits.
					_signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.RotationTool));
				}
				else if (_hitTransform == _centerCube_Tr) {
					// The center cube toggles between global and connectivity-relative
					// orientation, then re-places the gizmo.
					IsUsingGlobalRotation = !IsUsingGlobalRotation;
					UpdateTargetPositionNRotation();
				}
				else {
					//restore color
					if (_prevHoveredTransform != null && _prevHoveredTransform.GetComponent<MeshRenderer>() != null)
						_prevHoveredTransform.GetComponent<MeshRenderer>().material = _degreePointDefaultMaterial;
				}
			}

			return true;
		}

		public bool OnDoubleClick() => OnClick();

		/// <summary>
		/// A press on the gizmo starts a possible drag and freezes the circle orientation. A
		/// release reports handled only if a gizmo press was active.
		/// </summary>
		public bool OnPress(bool isDown) {
			if (isDown) {
				_hitTransform = HitTest(out _hitPoint);
				if (_hitTransform != null) {
					IsOnDragging = true;
					_initialRotation = _targetRotation;
					return true;
				}
			}
			else {
				var wasDragging = IsOnDragging;
				IsOnDragging = false;
				if (wasDragging) return true;
			}

			return false;
		}

		/// <summary>
		/// A ring drag keeps the current axis. An arrow drag switches to OnRotation for that
		/// arrow's axis and lays out the guide before resetting the drag counters, so the circle
		/// exists before the first angle is read.
		/// </summary>
		public bool OnDragStart() {
			if (IsOnDragging) {
				if (_hitTransform == _draggingRegionForRotation_Tr ||
				    _hitTransform == _draggingRegionForRotation5_Tr ||
				    _hitTransform == _draggingRegionForRotation45_Tr) {
					OnDragStartCurrentDegreePoint();

					if (_preferences.BelleMexConfig.UseCollisionCheck) {
						_collisionPreventerRotation.dragStart(_draggingDegree, _targetPosition);
					}
				}
				else if (rotate_ChildTrList.Contains(_hitTransform)) {
					State = RotationToolStateT.OnRotation;

					_rotationAxisIndex = rotate_TrList.IndexOf(_hitTransform.parent.parent);

					UpdateLayout();
					UpdateChildGameObjectState();

					OnDragStartCurrentDegreePoint();

					if (_preferences.BelleMexConfig.UseCollisionCheck) {
						_collisionPreventerRotation.dragStart(_draggingDegree, _targetPosition);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Arrow drags and ring drags both go to the same angle tracking, measured against the
		/// press point.
		/// </summary>
		public bool OnDrag(Vector2 delta) {
			if (IsOnDragging) {
				if (rotate_ChildTrList.Contains(_hitTransform))
					OnDragCurrentDegreePoint(delta);
				else if (_hitTransform == _draggingRegionForRotation_Tr ||
				         _hitTransform == _draggingRegionForRotation5_Tr ||
				         _hitTransform == _draggingRegionForRotation45_Tr) {
					OnDragCurrentDegreePoint(delta);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns to StandByRotation before resetting the drag state. UpdateChildGameObjectState
		/// runs first so any pending edit is committed.
		/// </summary>
		public bool OnDragEnd() {
			if (IsOnDragging) {
				if (rotate_ChildTrList.Contains(_hitTransform) ||
				    _hitTransform == _draggingRegionForRotation_Tr ||
				    _hitTransform == _draggingRegionForRotation5_Tr ||
				    _hitTransform == _draggingRegionForRotation45_Tr) {
					State = RotationToolStateT.StandByRotation;

					UpdateChildGameObjectState();

					OnDragEndCurrentDegreePoint();

					if (_preferences.BelleMexConfig.UseCollisionCheck) {
						_collisionPreventerRotation.dragEnd();
					}
				}

				IsOnDragging = false;
				return true;
			}


			return false;
		}

		public bool OnMouseMove(Vector2 delta) => OnMouseMove();

		/// <summary>
		/// Any transform change may alter connectivity, so the connected-parts cache is invalidated
		/// before the gizmo is re-placed.
		/// </summary>
		private void HandlePrimitivesTransformChanged() {
			IsCachedConnectedPartsListForRotationDirty = true;

			UpdateTargetPositionNRotation();
		}
		
		private void HandlePrimitivesVisibilityChanged() {
			DestroyIfNoVisibleTargets();
		}
		
		/// <summary>
		/// For a MatrixItem, orientation combines the item and its parent, plus the submodel matrix
		/// while editing a submodel or assembly. Otherwise position includes the active flexible
		/// brick. Global mode on a centroid gives identity in standby, and in OnRotation a pure
		/// twist about the current axis.
		/// </summary>
		public void UpdateTargetPositionNRotation() {
			Matrix4x4 refTransform;

			if (TargetConn is MatrixItem matrixItem) {
				matrixItem.UpdateConnectivityOrientationInfo();

				_targetPosition = _submodelEditingManager.ParentCombinedTransformMatrix.MultiplyPoint3x4(matrixItem.Position);
				
				if (_submodelEditingManager.IsEditingSubmodelOrAssembly) {
					refTransform = _submodelEditingManager.ParentCombinedTransformMatrix
						* matrixItem.ParentTransformable.TransformMatrix
						* matrixItem.TransformMatrix;
				}
				else {
					refTransform = matrixItem.ParentTransformable.TransformMatrix
						* matrixItem.TransformMatrix;
				}
				
				_targetRotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(refTransform);
			}
			else {
				TargetConn.UpdateConnectivityOrientationInfo();

				var submodelMatrix = _submodelEditingManager.ParentCombinedTransformMatrix;

				if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
				{
					submodelMatrix *= FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;
				}
				
				_targetPosition = submodelMatrix.MultiplyPoint3x4(TargetConn.Position);

				if (IsUsingGlobalRotation && TargetConn.ConnectivityType == ConnectivityType.BrickBrickBodyCentroid) {
					if (State == RotationToolStateT.OnRotation) {
						var axis = rotationAxisQuaternionList[_rotationAxisIndex] * Vector3.up;
						_targetRotation = Quaternion.AngleAxis(CalculateAngleOfRotationOnCurrentAxis(), axis);
					}
					else {
						_targetRotation = Quaternion.identity;
					}
				}
				else {
					refTransform = TargetConnParentPart.TransformMatrix * _targetConn.TransformMatrix;
					submodelMatrix *= refTransform;
					_targetRotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(submodelMatrix);
				}
			}
		}

		/// <summary>
		/// Picks the snap step from the hovered region. While dragging it only highlights the
		/// rings. Otherwise it updates the cursor, hover materials, connected-part preview and
		/// tooltip timer.
		/// </summary>
		private bool OnMouseMove() {
			var hitTransform = HitTest(out var hitPoint);

			_rotationUnitForDragging = 0.1f;
			if (State == RotationToolStateT.OnRotation) {
				// In OnRotation, Ctrl or Command acts as if the pointer were on the region held in
				// _draggingRegionForRotation45_Tr, giving the 90-degree step.
				if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl) {
					hitTransform = _draggingRegionForRotation45_Tr;
				}
			}

			if (hitTransform == _draggingRegionForRotation_Tr) {
				_rotationUnitForDragging = 1.0f;
			}
			else if (hitTransform == _draggingRegionForRotation5_Tr) {
				_rotationUnitForDragging = 5.0f;
			}
			else if (hitTransform == _draggingRegionForRotation45_Tr) {
				_rotationUnitForDragging = 90.0f;
			}

			if (IsOnDragging) {
				if (hitTransform == _draggingRegionForRotation5_Tr) {
					_circleMeshRenderer.material = _circleHoverMaterial;
					_innerCircleMeshRenderer.material = _innerCircleDefaultMaterial;
				}
				else if (hitTransform == _draggingRegionForRotation45_Tr) {
					_circleMeshRenderer.material = _circleDefaultMaterial;
					_innerCircleMeshRenderer.material = _innerCircleHoverMaterial;
				}
				else {
					_circleMeshRenderer.material = _circleDefaultMaterial;
					_innerCircleMeshRenderer.material = _innerCircleDefaultMaterial;
				}

				return true;
			}

			if (hitTransform == _draggingRegionForRotation_Tr ||
				hitTransform == _draggingRegionForRotation5_Tr ||
				hitTransform == _draggingRegionForRotation45_Tr) {
				if (MouseCursorManager.Current != null)
					MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.RotatingBrick);
			}
			else {
				if (MouseCursorManager.Current != null)
					MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
			}

			// Hovering the same collider again keeps the running tooltip timer.
			if (hitTransform != null && hitTransform == _prevHoveredTransform) return true;

			_tooltipTime = Time.unscaledTime + UICamera.current.tooltipDelay;

			// Hover is undone only outside OnRotation, so the connected parts stay selected while
			// a rotation is shown.
			if (_prevHoveredTransform != null && State != RotationToolStateT.OnRotation) {
				if (rotate_ChildTrList.Contains(_prevHoveredTransform)) {
					UpdateRotationArrowMaterial(_prevHoveredTransform, false);
					DeselectConnectedPartsForRotation();
				}
				else if (_prevHoveredTransform == _centerCube_Tr) {
					_prevHoveredTransform.GetComponent<MeshRenderer>().sharedMaterial = _centerCubeDefaultMaterial;
				}
			}

			_prevHoveredTransform = hitTransform;

			if (hitTransform == null) {
				_tooltipService.HideTooltip();
				_tooltipTime = 0.0f;
				return false;
			}

			if (rotate_ChildTrList.Contains(hitTransform)) {
				var index = rotate_TrList.IndexOf(hitTransform.parent.parent);
				SelectConnectedPartsForRotation(index);

				UpdateRotationArrowMaterial(_prevHoveredTransform, true);
			}
			else if (hitTransform == _centerCube_Tr) {
				hitTransform.GetComponent<MeshRenderer>().sharedMaterial = _centerCubeHoverMaterial;
			}

			return true;
		}

		/// <summary>
		/// Toggles the tool. From None it moves to StandByRotation. From any other state it returns
		/// to None, raises Confirmed and destroys itself.
		/// </summary>
		public void ShowController() {
			OnShowController?.Invoke(this);

			if (State != RotationToolStateT.None) {
				State = RotationToolStateT.None;
				Confirmed?.Invoke();
				Destroy();
			}
			else {
				State = RotationToolStateT.StandByRotation;
			}

			UpdateChildGameObjectState();
		}

		/// <summary>
		/// The axis is computed in world space and mapped into submodel space while editing,
		/// matching what getConnectedPartsForRotation receives. The old list is deselected before
		/// it is replaced.
		/// </summary>
		private void UpdateCachedSelectedPartsListForRotation(int rotationAxisIndex) {
			if (IsCachedConnectedPartsListForRotationDirty || _rotationAxisIndexForCachedConnectedPartsListForRotation != rotationAxisIndex) {
				IsCachedConnectedPartsListForRotationDirty = false;

				DeselectConnectedPartsForRotation();

				_cachedConnectedPartsListForRotation.Clear();

				_rotationAxisIndexForCachedConnectedPartsListForRotation = rotationAxisIndex;

				var axis = _targetRotation * rotationAxisQuaternionList[rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90.0f) * Vector3.up;
				
				if (_submodelEditingManager.IsEditingSubmodelOrAssembly) {
					axis = _submodelEditingManager.ParentCombinedTransformMatrix.inverse.MultiplyVector(axis);
				}
					
				_cachedConnectedPartsListForRotation.AddRange(GlobalConnectivityManager.Instance.getConnectedPartsForRotation(_targetConn, axis));

				// Removing parts that are already selected keeps DeselectConnectedPartsForRotation
				// from dropping the user's own selection.
				_cachedConnectedPartsListForRotation.RemoveAll(part => part.IsSelected);
			}
		}

		/// <summary>
		/// Only the hinge tool pulls connected parts into the selection.
		/// </summary>
		private void SelectConnectedPartsForRotation(int rotationAxisIndex) {
			if (!IsForHingeTool) return;

			UpdateCachedSelectedPartsListForRotation(rotationAxisIndex);

			_selectionManager.addToSelection(_cachedConnectedPartsListForRotation, true);
		}

		private void DeselectConnectedPartsForRotation() {
			foreach (var part in _cachedConnectedPartsListForRotation)
				_selectionManager.removeFromSelection(part, true);
		}

		private void HandleRotationGizmoSizeChanged(bool previousValue, bool newValue) {
			UpdateLayout();
		}
		
		/// <summary>
		/// The assembly and flexible buttons act on the first selected part and then destroy this
		/// tool. The signal and preference subscriptions are removed again in OnDestroy.
		/// </summary>
		private void InitEventListener() {
			_collisionPreventerRotation.onRecover += RecoverTargetBricksToAngle;

			_hingeButton_Go.GetComponent<UIEventListener>().onClick += obj => {
				ShowController();
			};

			_assemblyButton_Go.GetComponent<UIEventListener>().onClick += obj => {
				_belleMexWrapper.EditAssemblyBrick(_selectionManager.SelectingList[0]);
				Destroy(gameObject);
			};

			_flexibleButton_Go.GetComponent<UIEventListener>().onClick += obj => {
				_belleMexWrapper.ActivateFlexibleBrick(_selectionManager.SelectingList[0]);
				Destroy(gameObject);
			};

			EventDelegate.Add(_degreeInputField_Tr.GetComponent<UIInput>().onChange, OnDegreeTextFieldChanged);
			_signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
			_signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
			_signalBus.Subscribe<PrimitivesVisibilityChangedSignal>(HandlePrimitivesVisibilityChanged);
			_appearancePreferences.UseLargeGizmo.ValueChanged += HandleRotationGizmoSizeChanged;
		}

		/// <summary>
		/// The control prefab is created at the scene root, not under this object, so OnDestroy
		/// destroys it separately. The child names looked up here must exist in the prefab, or Find
		/// returns null.
		/// </summary>
		private void InitChildComponents() {

			var rotationToolControl = Instantiate(_rotationToolControlPrefab, null);
			rotationToolControl.transform.position = Vector3.one;

			_rotationToolControlTr = rotationToolControl.transform;

			_parentViewport = _viewportsManager.CurrentViewport;
			_uiCamera = UICamera.list.buffer[0].GetComponent<UnityEngine.Camera>();
			_worldCamera = _parentViewport.ViewportCameraRig.RaycastCamera;

			_rotationDegreeInput = _degreeInputField_Tr.GetComponent<UIInput>();
			_rotationDegreeLabel = _degreeInputField_Tr.Find("Label").GetComponent<UILabel>();

			_centerCube_Tr = _rotationToolControlTr.Find("CenterCube");

			_circle_Tr = _rotationToolControlTr.Find("Circle");
			_innerCircle_Tr = _circle_Tr.Find("InnerCircle");
			_circleMeshRenderer = _circle_Tr.GetComponent<MeshRenderer>();
			_innerCircleMeshRenderer = _innerCircle_Tr.GetComponent<MeshRenderer>();
			_currentDegreeBar_Tr = _rotationToolControlTr.Find("CurrentDegree_Bar");
			_draggingRegionForRotation_Tr = _rotationToolControlTr.Find("DraggingRegionForRotation");
			_draggingRegionForRotation5_Tr = _draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 5");
			_draggingRegionForRotation45_Tr = _draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 22.5");
		}

		/// <summary>
		/// Visibility is set before layout, so the first frame shows the right parts in the right
		/// place.
		/// </summary>
		private void Start() {
			InitEventListener();
			UpdateChildGameObjectState();
			UpdateLayout();
			UpdateRotationDegreeText();

			KeyboardShortCutManager.onKey += HandleKeyNavigation;
			_parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
			
			Instantiated?.Invoke(this);
		}

		/// <summary>
		/// Slash toggles global orientation in StandByRotation. Arrow keys rotate with undo: Left
		/// or Down is negative. The step is 5 with Shift, 1 with Ctrl or Command, 0.1 with Alt, and
		/// 45 otherwise; Shift+Left gives -5.
		/// </summary>
		private void HandleKeyNavigation(KeyCode keyCode) {
			if (KeyboardShortCutManager.IsFocusInTextBox()) return;
			
			if (State == RotationToolStateT.None) return;

			if (keyCode == KeyCode.Slash && State == RotationToolStateT.StandByRotation) {
				KeyboardShortCutManager.IsKeyHandled = true;
				IsUsingGlobalRotation = !IsUsingGlobalRotation;
				UpdateTargetPositionNRotation();
				return;
			}

			var rotatingValue = 1.0f;

			// Outside OnRotation, arrow keys act only with a single axis, because
			// RotateTargetBricks then falls back to axis 0.
			if (State != RotationToolStateT.OnRotation && rotationAxisQuaternionList.Count != 1) return;

			switch (keyCode) {
				case KeyCode.DownArrow:
				case KeyCode.LeftArrow:
					rotatingValue = -1.0f;
					break;
				case KeyCode.UpArrow:
				case KeyCode.RightArrow:
					rotatingValue = 1.0f;
					break;
				default:
					return;
			}

			if (KeyboardShortCutManager.IsShift)
				rotatingValue *= 5.0f;
			else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
				rotatingValue *= 1.0f;
			else if (KeyboardShortCutManager.IsAlt)
				rotatingValue *= 0.1f;
			else
				rotatingValue *= 45;

			KeyboardShortCutManager.IsKeyHandled = true;
			RotateTargetBricks(rotatingValue, useUndo: true);
		}

		/// <summary>
		/// Shows the hovered collider's tooltip once, after the delay set in OnMouseMove. It then
		/// clears the timer.
		/// </summary>
		private void HandleShowTooltip()
		{
			if (_prevHoveredTransform != null && _tooltipTime != 0 && Time.unscaledTime > _tooltipTime)
			{
				var toolTip = _prevHoveredTransform.GetComponent<ToolTipText>();
				if (toolTip != null) toolTip.ShowTooltip();
				_tooltipTime = 0;
			}
		}

		private void UpdateColorBlink() {
			if(!_isBlinkingArrows) return;
			
			// A one-second sine wave mapped into 0..1, used to blend each arrow color toward its
			// blink color.
			var sineA = Mathf.Sin(Time.time * 2f * Mathf.PI / 1f) * 0.5f + 0.5f;
			_rotateArrowXDefaultMaterial.color = Color.Lerp(_rotateArrowXDefaultColor, _rotateArrowXBlinkColor, sineA);
			_rotateArrowYDefaultMaterial.color = Color.Lerp(_rotateArrowYDefaultColor, _rotateArrowYBlinkColor, sineA);
			_rotateArrowZDefaultMaterial.color = Color.Lerp(_rotateArrowZDefaultColor, _rotateArrowZBlinkColor, sineA);
		}

		private void HandleViewportChanged() {
			Destroy();
		}
		
		/// <summary>
		/// The target check runs first, so layout never reads a selection that is gone.
		/// </summary>
		private void Update() {
			if (DestroyIfNoVisibleTargets()) return;

			UpdateLayout();
			HandleShowTooltip();
			UpdateColorBlink();
		}

		/// <summary>
		/// Destroys the tool when nothing is selected, when an active flexible brick has no
		/// selected mass, or when every selected part and sub-brick is hidden. It returns true when
		/// it destroyed.
		/// </summary>
		private bool DestroyIfNoVisibleTargets() {
			if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingSubBrick == null) {
				Destroy();
				return true;
			}

			if (_flexibleBrickManager.ActiveFlexibleBrick != null && _flexibleBrickManager.SelectedMass == null) {
				Destroy();
				return true;
			}
			
			var parts = _selectionManager.SelectingList.Any(part => !part.IsHided) || (_selectionManager.SelectingSubBrick != null && !_selectionManager.SelectingSubBrick.IsHided);
			if (!parts) {
				Destroy();
				return true;
			}

			return false;
		}

		/// <summary>
		/// DestroyImmediate makes OnDestroy run within this call.
		/// </summary>
		public void Destroy() {
			DestroyImmediate(gameObject);
		}

		/// <summary>
		/// Unhooks the viewport, keyboard, signal and preference listeners and removes the control
		/// root. A pending typed angle is committed before teardown.
		/// </summary>
		private void OnDestroy() {
			_tooltipService.HideTooltip();
			MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);

			if (_parentViewport != null) _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
			if (_rotationToolControlTr != null) Destroy(_rotationToolControlTr.gameObject);

			KeyboardShortCutManager.onKey -= HandleKeyNavigation;

			if (IsDegreeModified) ConfirmUpdateTargetBricks();

			if (_areMaterialsCloned) {
				DestroyImmediate(_rotateArrowXDefaultMaterial);
				DestroyImmediate(_rotateArrowYDefaultMaterial);
				DestroyImmediate(_rotateArrowZDefaultMaterial);
			}
			
			_signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
			_signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
			_signalBus.TryUnsubscribe<PrimitivesVisibilityChangedSignal>(HandlePrimitivesVisibilityChanged);
			
			_appearancePreferences.UseLargeGizmo.ValueChanged -= HandleRotationGizmoSizeChanged;

			OnDestroyed?.Invoke(this);
		}
		
		public enum RotationToolStateT {
			None,
			StandByRotation,
			OnRotation,
		}

		/// <summary>
		/// Index of each arrow in rotate_TrList: the Y arrow the target adds first, then Z and X.
		/// </summary>
		public enum AxisType {
			TopArrow,
			FrontArrow,
			SideArrow,
		}

		/// <summary>
		/// Zenject injection point. It builds the child references at once, so Awake, Start and the
		/// TargetConn setter can use them.
		/// </summary>
		[Inject]
		public void Init(
			BelleMexWrapper belleMexWrapper,
			BelleMex belleMex,
			Preferences preferences,
			ITooltipService tooltipService,
			SelectionManager selectionManager,
			FlexibleBrickManager flexibleBrickManager,
			SignalBus signalBus,
			IAppearancePreferences appearancePreferences,
			SubModelEditingManager subModelEditingManager,
			ViewportsManager viewportsManager
		) {
			_belleMexWrapper = belleMexWrapper;
			_belleMex = belleMex;
			_preferences = preferences;
			_tooltipService = tooltipService;
			_selectionManager = selectionManager;
			_flexibleBrickManager = flexibleBrickManager;
			_signalBus = signalBus;
			_appearancePreferences = appearancePreferences;
			_submodelEditingManager = subModelEditingManager;
			_viewportsManager = viewportsManager;

			InitChildComponents();
		}
	}
}
