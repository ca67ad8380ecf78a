/*
 * Shows a rotation gizmo for the current selection in a viewport and turns the selected objects
 * when the user clicks or drags its arrows, drags its ring, types a degree, or presses arrow keys.
 * Init runs on injection and builds the control hierarchy from a prefab. Start then wires events,
 * sets visibility for the state and adds this object to the viewport's event handler list, so the
 * viewport delivers OnPress, OnDragStart, OnDrag, OnDragEnd, OnClick and OnMouseMove. A state of
 * None, StandByRotation or OnRotation decides which parts are shown: dragging an arrow enters
 * OnRotation, and drag end returns to StandByRotation. All rotation goes through
 * RotateTargetSelectables, and Update re-lays out the gizmo every frame and destroys it once the
 * selection is empty.
 */
using System;
using System.Collections.Generic;
using Studio.Application.Actions;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using Studio.DataModel.Model;
using Studio.Presentation.Services;
using Studio.UI.Handler;
using Studio.View.Data;
using Script.Services;
using Script.UI_Script.RotationTool;
using UnityEngine;
using Zenject;
using RotationArrowAxisT = Script.UI_Script.RotationTool.IRotationToolSelectable.RotationArrowAxisT;

public class RotationToolSelectable : MonoBehaviour, IViewportEventHandler, Script.UI_Script.RotationTool.IRotationToolSelectable
{
    /// <summary>
    /// Raised as the last step of OnDestroy, after every unsubscription and the pending commit.
    /// </summary>
    public event Action OnDestroyed;
    /// <summary>
    /// DestroyImmediate runs OnDestroy before this call returns, so cleanup and OnDestroyed finish
    /// synchronously.
    /// </summary>
    public void Destroy()
    {
        DestroyImmediate(gameObject);
    }
    
    #region Field
    /// <summary>
    /// Multiplies the degree bar's scaled z length to get its offset from the center, e.g. 3.75 * 1
    /// * 5 = 18.75 units at zoom 1.
    /// </summary>
    private const int k_DegreeBarLength = 5;  // 디그리 바 간격
    /// <summary>
    /// Passed as the spacing to RotationToolUtility when the arrow sets are laid out.
    /// </summary>
    private const float k_ArrowDistance = 25f; // 화살표 간격

    [SerializeField] private GameObject _controlPrefab;
    [SerializeField] private GameObject _arrowPrefab;
    [SerializeField] private Material _circleDefaultMaterial;
    [SerializeField] private Material _circleHoverMaterial;
    [SerializeField] private Material _innerCircleDefaultMaterial;
    [SerializeField] private Material _innerCircleHoverMaterial;
    [SerializeField] private Material _degreePointDefaultMaterial;
    [SerializeField] private Material _rotateArrowHoverMaterial;
    [SerializeField] private Material _rotateArrowXDefaultMaterial;
    [SerializeField] private Material _rotateArrowYDefaultMaterial;
    [SerializeField] private Material _rotateArrowZDefaultMaterial;
    /// <summary>
    /// Parallel to _rotationTrList: entry i is the base rotation of arrow set i, and
    /// _rotationAxisIndex indexes both lists.
    /// </summary>
    private readonly List<Quaternion> _rotationAxisQuaternionList = new List<Quaternion>();
    private readonly List<Transform> _rotationTrList = new List<Transform>();
    /// <summary>
    /// Holds every MeshCollider transform of every arrow set and is used to tell arrow hits apart
    /// from ring hits.
    /// </summary>
    private readonly List<Transform> _rotationChildTrList = new List<Transform>();
    /// <summary>
    /// Gives each collider transform its axis, which picks the collider's default colored material.
    /// </summary>
    private Dictionary<Transform, RotationArrowAxisT> _rotationArrowAxisDic = new Dictionary<Transform, RotationArrowAxisT>();

    private RotationTool.RotationToolStateT _state;
    /// <summary>
    /// Set from IndexOf(hit.parent.parent), so an arrow collider must sit exactly two levels below
    /// its arrow set root.
    /// </summary>
    private int _rotationAxisIndex;

    /// <summary>
    /// True from a press that hit the gizmo until release or drag end.
    /// </summary>
    private bool _isOnDrag;
    private Transform _hitTransform;
    /// <summary>
    /// World point of the press, used as the zero reference when the drag angle is measured.
    /// </summary>
    private Vector3 _hitPoint;
    private ISelectable _targetObject;
    /// <summary>
    /// Rotation captured at press; the ring keeps this orientation during a drag so it does not
    /// turn with the objects.
    /// </summary>
    private Quaternion _initialRotation;
    private Quaternion _targetRotation;
    private Vector3 _targetPosition;
    /// <summary>
    /// Set once a degree is typed and never cleared; it makes UpdateChildGameObjectState and
    /// OnDestroy commit the transforms.
    /// </summary>
    private bool _isDegreeModified;

    /// <summary>
    /// Default sizes; the layout methods multiply each one by the zoom factor.
    /// </summary>
    private readonly Vector3 _defaultCenterCubeScale = new Vector3(4f, 4f, 4f);
    private readonly Vector3 _defaultRotateArrowScale = new Vector3(1.25f, 1.25f, 1.25f);
    private readonly Vector3 _defaultCircleScale = new Vector3(8f, 8f, 8f);
    private readonly Vector3 _defaultCurrentDegreeBarScale = new Vector3(0.1f, 0.5f, 3.75f);

    private Transform _rotationToolControlTr;
    private Transform _centerCubeTr;

    private Transform _circleTr;
    private Transform _innerCircleTr;
    private Transform _confirmTr;
    private Transform _currentDegreeBarTr;

    /// <summary>
    /// The outer drag region; the 5 and 45 regions are found as its children, and OnMouseMove picks
    /// the snap unit by which one the pointer is over.
    /// </summary>
    private Transform _draggingRegionForRotationTr;
    private Transform _draggingRegionForRotation5Tr;
    private Transform _draggingRegionForRotation45Tr;

    private Transform _degreeInputFieldTr;
    private UIInput _rotationDegreeInput;
    private UILabel _rotationDegreeLabel;

    private Script.UI_Script.Viewport.Viewport _parentViewport;
    private Camera _worldCamera;
    private Camera _uiCamera;

    /// <summary>
    /// Snapped angle already applied in the current drag, so each drag step applies only the
    /// difference.
    /// </summary>
    private float _draggingDegree;
    /// <summary>
    /// Added to the measured drag angle before wrapping; drag start resets it to 0.
    /// </summary>
    private float _recoverOffset;
    /// <summary>
    /// Snap unit for drag angles, in degrees; OnMouseMove sets it to 0.1, 1, 5 or 90.
    /// </summary>
    private float _rotationUnitByDragging = 1f;

    /// <summary>
    /// Last transform under the pointer; drives the arrow hover material and the tooltip target.
    /// </summary>
    private Transform _prevHoveredTransform;
    /// <summary>
    /// Unscaled time after which the hover tooltip appears; 0 means no tooltip is pending.
    /// </summary>
    private float _tooltipTime;

    private ITooltipService _tooltipService;
    private SelectionManager _selectionManager;
    private SignalBus _signalBus;
    private IAppearancePreferences _appearancePreferences;
    private ViewportsManager _viewportsManager;
    #endregion
    
    #region Property

    /// <summary>
    /// Angle for one click on a CW or CCW arrow: 45 with Shift held, 90 otherwise.
    /// </summary>
    private static int RotationDegreeOnClick =>
        KeyboardShortCutManager.IsShift
            ? 45
            : 90;


    public ISelectable TargetObject
    {
        get => _targetObject;

        set
        {
            // Reassigning the same object is a no-op, so it does not subscribe twice or add
            // another arrow set.
            if (ReferenceEquals(_targetObject, value))
                return;

            if (_targetObject != null)
                _targetObject.TransformUpdated -= OnTargetTransformUpdated;

            _targetObject = value;

            if (_targetObject != null)
            {
                _targetObject.TransformUpdated += OnTargetTransformUpdated;
                // Each non-null assignment of a different object appends one more Y arrow set;
                // existing sets stay in the lists.
                AddRotationAxis(Quaternion.identity, RotationArrowAxisT.Y);
                // Copies the pose at once so layout and ExtractDegree have it before the first
                // TransformUpdated.
                UpdateTargetPositionNRotation();
            }
        }
    }

    /// <summary>
    /// Arrow scale factor: 1.6 with the large gizmo preference on, 1 otherwise.
    /// </summary>
    private float GizmoScaleValue => _appearancePreferences.UseLargeGizmo.Value ? 1.6f : 1;

    #endregion

    #region Method
    
    /// <summary>
    /// Maps an axis to the base rotation of the arrow prefab: Y uses identity, X is rolled 90
    /// degrees about z, and Z turns 90 about x and 180 about y.
    /// </summary>
    public void AddRotationAxis(RotationArrowAxisT axisT = RotationArrowAxisT.Y)
    {
        var rotation = axisT switch
        {
            RotationArrowAxisT.Y => Quaternion.identity,
            RotationArrowAxisT.X => Quaternion.Euler(0, 0, 90),
            RotationArrowAxisT.Z => Quaternion.Euler(90, 180, 0)
        };
        
        AddRotationAxis(rotation, axisT);
    }

    /// <summary>
    /// Appends the base rotation and a new arrow instance at the same index of both lists, then
    /// registers every collider of that instance. _rotationToolControlTr must already exist, so
    /// this must run after InitChildComponents.
    /// </summary>
    private void AddRotationAxis(Quaternion rotation, RotationArrowAxisT axisT = RotationArrowAxisT.Y)
    {
        _rotationAxisQuaternionList.Add(rotation);

        var rotationAxisTr = Instantiate(_arrowPrefab).transform;
        rotationAxisTr.SetParent(_rotationToolControlTr);
        _rotationTrList.Add(rotationAxisTr);

        foreach (var meshCollider in rotationAxisTr.GetComponentsInChildren<MeshCollider>())
        {
            var childTr = meshCollider.transform;
            _rotationChildTrList.Add(childTr);
            _rotationArrowAxisDic[childTr] = axisT;
            // Gives each collider its axis color at once, before any hover occurs.
            UpdateRotationArrowMaterial(childTr, false);
        }
    }

    /// <summary>
    /// Puts the center cube at the target pose and sizes the drag region. It also moves the confirm
    /// button over the target on the UI layer and lays out the arrows.
    /// </summary>
    private void RepositionTranslationGuide(float zoomDistance)
    {
        _centerCubeTr.localScale = _defaultCenterCubeScale * zoomDistance;
        _centerCubeTr.position = _targetPosition;
        _centerCubeTr.localRotation = _targetRotation;

        _draggingRegionForRotationTr.position = _targetPosition;
        _draggingRegionForRotationTr.localScale = _defaultCircleScale * zoomDistance;

        // Projects world to screen with the world camera and back to world with the UI camera; z
        // is zeroed to keep the button on the UI plane.
        var targetPosition = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(_targetPosition));
        targetPosition.z = 0;
        _confirmTr.position = targetPosition;
        RotationToolUtility.RepositionRotationArrows(_rotationTrList, _rotationAxisQuaternionList, k_ArrowDistance, _defaultRotateArrowScale * GizmoScaleValue, zoomDistance, _targetPosition, _targetRotation);
    }

    private void RepositionRotationGuide(float zoomDistance)
    {
        _circleTr.position = _targetPosition;
        _circleTr.localScale = _defaultCircleScale * zoomDistance;

        _draggingRegionForRotationTr.position = _targetPosition;
        _draggingRegionForRotationTr.localScale = _defaultCircleScale * zoomDistance;

        // During a drag the ring keeps the press rotation, while the degree bar below uses the
        // live rotation, so the bar visibly sweeps around the still ring.
        var rotation = _isOnDrag ? _initialRotation : _targetRotation;

        _currentDegreeBarTr.localScale = _defaultCurrentDegreeBarScale * zoomDistance;
        if (_state == RotationTool.RotationToolStateT.OnRotation)
        {
            // Ring orientation is the pose times the active axis base, times a 90 degree turn
            // about local Y.
            _circleTr.localRotation = rotation * _rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90);
            _currentDegreeBarTr.localRotation = _targetRotation * _rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * -90);
            // The bar sits along its own forward at scale.z * k_DegreeBarLength from the center,
            // e.g. 3.75 * 5 = 18.75 at zoom 1.
            _currentDegreeBarTr.position = _targetPosition + _currentDegreeBarTr.localRotation * Vector3.forward * (_currentDegreeBarTr.localScale.z * k_DegreeBarLength);
        }
        // The drag region always copies the ring's orientation, so its colliders lie in the ring
        // plane.
        _draggingRegionForRotationTr.localRotation = _circleTr.localRotation;
        RotationToolUtility.RepositionRotationArrows(_rotationTrList, _rotationAxisQuaternionList, k_ArrowDistance, _defaultRotateArrowScale * GizmoScaleValue, zoomDistance, _targetPosition, _targetRotation);
    }

    private void UpdateLayout()
    {
        // The zoom factor comes from the target's depth over 550, or from orthographicSize / 100
        // for an orthographic camera. It is clamped to at least 1 and square-rooted: a depth of
        // 2200 gives 4 and then 2, while a depth of 300 gives 0.55, which clamps to 1.
        var zoomDistance = _worldCamera.WorldToScreenPoint(_targetPosition).z / 550f;

        if (_worldCamera.orthographic)
            zoomDistance = _worldCamera.orthographicSize / 100;

        if (zoomDistance < 1)
            zoomDistance = 1;

        zoomDistance = Mathf.Sqrt(zoomDistance);

        if (_worldCamera != null)
        {
            RepositionTranslationGuide(zoomDistance);
            // The ring and degree bar are placed only while rotating; the arrows are placed in
            // every state.
            if (_state == RotationTool.RotationToolStateT.OnRotation)
            {
                RepositionRotationGuide(zoomDistance);
                RotationToolUtility.RepositionRotationArrows(_rotationTrList, _rotationAxisQuaternionList, k_ArrowDistance, _defaultRotateArrowScale * GizmoScaleValue, zoomDistance, _targetPosition, _targetRotation);
            }
        }
    }

    private void UpdateRotationDegreeText()
    {
        var degree = ExtractDegree();
        // The label is not rewritten while the input is selected, so text being typed is not
        // replaced; the value is shown with two decimals.
        if(_rotationDegreeInput.isSelected == false)
            _rotationDegreeLabel.text = $"{degree:f2}`";
    }

    /// <summary>
    /// Returns the target's twist about the active axis in [0, 360). It takes the axis set's local
    /// up and forward and turns both by the target rotation. It removes the swing that carries the
    /// local up onto the turned up, then measures the rotation left between the swung forward and
    /// the actual turned forward.
    /// </summary>
    private float ExtractDegree()
    {
        var referVectorInRotationSpace = _rotationAxisQuaternionList[_rotationAxisIndex] * Vector3.up;
        var referVector = _targetObject.Rotation * referVectorInRotationSpace;

        var targetVectorInRotationSpace = _rotationAxisQuaternionList[_rotationAxisIndex] * Vector3.forward;
        var targetVector = _targetObject.Rotation * targetVectorInRotationSpace;

        var fromRotationSpaceToReferVector = Quaternion.FromToRotation(referVectorInRotationSpace, referVector);
        var fromReferVectorInInitPoseToTargetVector = Quaternion.FromToRotation(fromRotationSpaceToReferVector * targetVectorInRotationSpace, targetVector);

        fromReferVectorInInitPoseToTargetVector.ToAngleAxis(out var angle, out var axis);

        // ToAngleAxis yields a non-negative angle, so an axis pointing against the reference flips
        // it: 30 about the reversed axis becomes 330.
        if (Vector3.Dot(axis, referVector) < 0)
        {
            angle = 360.0f - angle;
        }

        // Maps a full 360 to 0.
        angle %= 360.0f;
        return angle;
    }

    /// <summary>
    /// Hides the tooltip and commits any typed change, then shows the parts of the current state.
    /// None shows only the confirm button; StandByRotation shows the center cube and arrows;
    /// OnRotation shows the input, ring, degree bar and drag regions.
    /// </summary>
    private void UpdateChildGameObjectState()
    {
        _tooltipService.HideTooltip();

        if (_isDegreeModified)
        {
            // The flag stays set once raised, so this commit repeats on every later call.
            ConfirmUpdateTargetBricks();
        }

        switch (_state)
        {
            case RotationTool.RotationToolStateT.None:
                _centerCubeTr.gameObject.SetActive(false);
                _confirmTr.gameObject.SetActive(true);
                _confirmTr.GetComponent<UISprite>().spriteName = "hinge-pivot-hover";
                _confirmTr.gameObject.SetActive(true);

                _degreeInputFieldTr.gameObject.SetActive(false);

                _circleTr.gameObject.SetActive(false);
                _currentDegreeBarTr.gameObject.SetActive(false);

                _draggingRegionForRotationTr.gameObject.SetActive(false);
                _draggingRegionForRotation5Tr.gameObject.SetActive(false);
                _draggingRegionForRotation45Tr.gameObject.SetActive(false);

                foreach (var rotationAxisTr in _rotationTrList)
                {
                    rotationAxisTr.gameObject.SetActive(false);
                }
                break;

            case RotationTool.RotationToolStateT.StandByRotation:
                _centerCubeTr.gameObject.SetActive(true);
                _confirmTr.gameObject.SetActive(false);
                // The sprite is swapped while the button is hidden, so it is ready when the button
                // shows again.
                _confirmTr.GetComponent<UISprite>().spriteName = "confirm-hover 24";

                _degreeInputFieldTr.gameObject.SetActive(false);

                _circleTr.gameObject.SetActive(false);
                _currentDegreeBarTr.gameObject.SetActive(false);

                _draggingRegionForRotationTr.gameObject.SetActive(false);
                _draggingRegionForRotation5Tr.gameObject.SetActive(false);
                _draggingRegionForRotation45Tr.gameObject.SetActive(false);

                foreach (var rotationAxisTr in _rotationTrList)
                {
                    rotationAxisTr.gameObject.SetActive(true);
                }
                break;

            case RotationTool.RotationToolStateT.OnRotation:
                _centerCubeTr.gameObject.SetActive(false);
                _confirmTr.gameObject.SetActive(false);

                _degreeInputFieldTr.gameObject.SetActive(true);

                _circleTr.gameObject.SetActive(true);
                _currentDegreeBarTr.gameObject.SetActive(true);

                _draggingRegionForRotationTr.gameObject.SetActive(true);
                _draggingRegionForRotation5Tr.gameObject.SetActive(true);
                _draggingRegionForRotation45Tr.gameObject.SetActive(true);

                foreach (var rotationAxisTr in _rotationTrList)
                {
                    rotationAxisTr.gameObject.SetActive(false);
                }

                break;
        }
    }

    /// <summary>
    /// While rotating, the axis is the ring's normal. Otherwise it comes from arrow set 0 and the
    /// live pose, with the same expression that orients the ring.
    /// </summary>
    private void RotateTargetSelectables(float degree, bool useUndo = false)
    {
        var rotationAxis = _circleTr.up;
        if (_state != RotationTool.RotationToolStateT.OnRotation)
        {
            rotationAxis = _targetRotation * _rotationAxisQuaternionList[0] * Quaternion.Euler(Vector3.up * 90) * Vector3.up;
        }

        RotateTargetSelectables(degree, rotationAxis, useUndo);
    }

    /// <summary>
    /// Turns every selected object about the position of the first one. Each rotation is
    /// premultiplied, so deltaQ acts in world space, and each offset from the pivot is turned by
    /// the same deltaQ. The degree is negated before Quaternion.AngleAxis.
    /// </summary>
    private void RotateTargetSelectables(float degree, Vector3 rotationAxis, bool useUndo = false)
    {
        // Needs at least one selected selectable. The pivot is read once before anything moves, so
        // the first object's offset is zero and it stays in place.
        var center = _selectionManager.SelectingListSelectables[0].Position;

        // With useUndo the call brackets its own change and commits. Other callers either bracket
        // it themselves (typed degree, drag) or only commit (arrow clicks).
        if (useUndo)
            SelectableTransformService.Instance.BeginTransformingSelectables(_selectionManager.SelectingListSelectables);

        var deltaQ = Quaternion.AngleAxis(-degree, rotationAxis);
        foreach (var targetObj in _selectionManager.SelectingListSelectables)
        {
            var rotation = deltaQ * targetObj.Rotation;
            targetObj.Rotation = rotation;

            // For a 180 degree turn, an object at pivot + (2,0,0) moves to pivot + deltaQ *
            // (2,0,0), the point mirrored through the pivot on the plane normal to the axis.
            var offset = targetObj.Position - center;
            targetObj.Position -= offset;
            targetObj.Position += deltaQ * offset;
        }

        if (useUndo)
        {
            SelectableTransformService.Instance.EndTransformingSelectables(UndoType.Append);
            ConfirmUpdateTargetBricks();
        }
        
        UpdateRotationDegreeText();

        // Marks the loaded file modified on every call, including a zero turn.
        LoadedFileService.Instance.LoadedFile.IsModified = true;
    }

    private Transform HitTest(out Vector3 hitPoint)
    {
        // Physics.Raycast returns only the nearest hit on the ActionPalette layer. If that hit is
        // outside the control hierarchy, the result is null even when the gizmo lies behind it.
        var layerMask = 1 << LayerMask.NameToLayer("ActionPalette");
        if (Physics.Raycast(_worldCamera.ScreenPointToRay(Input.mousePosition), out var hit, float.PositiveInfinity, layerMask))
        {
            Transform hitTransform = hit.collider.transform;
            hitPoint = hit.point;

            if (hitTransform.IsChildOf(_rotationToolControlTr))
            {
                return hitTransform;
            }
        }
        hitPoint = Vector3.zero;
        return null;
    }

    /// <summary>
    /// Commits the current transforms as the new initial ones in the selection manager.
    /// </summary>
    private void ConfirmUpdateTargetBricks()
    {
        _selectionManager.updateInitialTransform();
    }

    /// <summary>
    /// Casts the screen ray onto a plane that faces the camera and passes through (0, 0, z). The
    /// Raycast result is not checked: for a ray parallel to the plane the distance stays 0, so the
    /// ray origin is returned.
    /// </summary>
    private Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        var ray = _worldCamera.ScreenPointToRay(screenPosition);
        var xy = new Plane(_worldCamera.transform.forward, new Vector3(0, 0, z));
        xy.Raycast(ray, out float distance);

        return ray.GetPoint(distance);
    }
    #endregion

    #region EventHandler

    /// <summary>
    /// Applies a typed angle as a delta from the current one. With 30 extracted and 45 typed, the
    /// call passes -45 + 30 = -15. If parsing fails, the current angle itself is passed, e.g. 30.
    /// Outside OnRotation nothing turns, but the bracket still opens and closes and the modified
    /// flag is set.
    /// </summary>
    private void OnDegreeTextFieldChanged()
    {
        SelectableTransformService.Instance.BeginTransformingSelectables(_selectionManager.SelectingListSelectables);

        _isDegreeModified = true;

        float degree = 0;
        try
        {
            switch (_state)
            {
                case RotationTool.RotationToolStateT.OnRotation:
                    // Parses the label's text, not the input's value.
                    degree = float.Parse(_rotationDegreeLabel.text);
                    RotateTargetSelectables(-degree + ExtractDegree(), false);
                    break;
            }
        }
        catch (Exception)
        {
            degree = 0;
            RotateTargetSelectables(ExtractDegree(), false);
        }

        SelectableTransformService.Instance.EndTransformingSelectables(UndoType.Append);
    }

    /// <summary>
    /// Opens a transform bracket for the whole drag and resets the applied angle, so the first drag
    /// step measures from the press point.
    /// </summary>
    private void OnDragStartCurrentDegreePoint()
    {
        SelectableTransformService.Instance.BeginTransformingSelectables(_selectionManager.SelectingListSelectables);

        _draggingDegree = 0;
        _recoverOffset = 0;
    }

    /// <summary>
    /// Closes the drag's bracket, then refreshes the label and commits.
    /// </summary>
    private void OnDragEndCurrentDegreePoint()
    {
        _draggingDegree = 0;

        SelectableTransformService.Instance.EndTransformingSelectables(UndoType.Append);

        UpdateRotationDegreeText();
        ConfirmUpdateTargetBricks();
    }

    /// <summary>
    /// The delta is unused; the angle comes from the absolute mouse position.
    /// </summary>
    private void OnDragCurrentDegreePoint(Vector2 delta)
    {
        CalculateDegreePointPosition();
    }

    /// <summary>
    /// Projects the current mouse point and the press point onto the ring plane and takes the
    /// signed angle between them. It wraps that angle to (-180, 180], snaps it to
    /// _rotationUnitByDragging and applies only the change since the last step. Returns false
    /// without rotating when the angle is NaN.
    /// </summary>
    private bool CalculateDegreePointPosition()
    {
        var circleCenter = _targetPosition;
        var currentPosition = getWorldPositionOnPlane(Input.mousePosition, _targetPosition.z);
        var up = _circleTr.up;
        var worldMousePosOrigin = _worldCamera.ScreenPointToRay(Input.mousePosition).origin;
        // Intersects the line from the ray origin through the camera-facing plane point with the
        // ring plane.
        var touchOnCirclePlane = RotationToolUtility.LineToPlaneIntersection(circleCenter, up, worldMousePosOrigin, currentPosition);

        var referTouch = _hitPoint;
        // Derives the press point's ray origin the same way, so both points are projected by the
        // same rule.
        var worldReferTouchPosOrigin = _worldCamera.ScreenPointToRay(_worldCamera.WorldToScreenPoint(_hitPoint)).origin;
        var referTouchOnCirclePlane = RotationToolUtility.LineToPlaneIntersection(circleCenter, up, worldReferTouchPosOrigin, referTouch);

        var v1 = touchOnCirclePlane - circleCenter;
        var v2 = referTouchOnCirclePlane - circleCenter;

        v1.Normalize();
        v2.Normalize();

        var costheta = Vector3.Dot(v1, v2);
        // Acos returns NaN when rounding pushes the dot product just past 1 or -1; the NaN check
        // below catches that.
        var theta = Mathf.Acos(costheta);

        // Converts radians to degrees.
        var degree = 360 / (2 * Mathf.PI) * theta;

        // The sign comes from which side of the ring normal the cross product falls on.
        if (Vector3.Dot(Vector3.Cross(v1, v2), up) < 0)
            degree *= -1.0f;

        degree += _recoverOffset;

        // Wraps into (-180, 180], e.g. 190 becomes -170 and -180 becomes 180.
        while (degree > 180)
            degree -= 360;

        while (degree <= -180)
            degree += 360;

        if (float.IsNaN(degree))
        {
            return false;
        }

        // Snap correction: with unit 5 and 33.4 measured, Round(6.68) * 5 = 35, so remain is 1.6.
        var remain = Mathf.Round(degree / _rotationUnitByDragging) * _rotationUnitByDragging - degree;

        var restoredDegree = degree + remain;

        // With 30 already applied in the example above, this is 33.4 - 30 + 1.6 = 5, and
        // _draggingDegree becomes 35.
        var rotationDegree = degree - _draggingDegree + remain;

        // A step of -5 becomes 355, the same turn expressed as a non-negative angle.
        if (rotationDegree < 0)
            rotationDegree += 360;

        RotateTargetSelectables(rotationDegree, false);
        _draggingDegree = restoredDegree;
        UpdateRotationDegreeText();
        return true;
    }

    /// <summary>
    /// A double click is handled as a single click.
    /// </summary>
    public bool OnDoubleClick()
    {
        return OnClick();
    }

    /// <summary>
    /// Acts on the transform hit at press. Drag region hits are consumed with no action. An arrow
    /// click on rotation_CW or rotation_CCW turns by the click angle about that arrow set's axis
    /// and commits; any other arrow part enters OnRotation. Any other hit restores the previous
    /// hover material.
    /// </summary>
    public bool OnClick()
    {
        if (_hitTransform == null)
        {
            return false;
        }

        if (_hitTransform == _draggingRegionForRotationTr ||
            _hitTransform == _draggingRegionForRotation5Tr ||
            _hitTransform == _draggingRegionForRotation45Tr)
        {
            return true;
        }

        if (_rotationChildTrList.Contains(_hitTransform))
        {
            // If the collider's grandparent is not a registered arrow root, IndexOf gives -1 and
            // the list lookups below throw.
            _rotationAxisIndex = _rotationTrList.IndexOf(_hitTransform.parent.parent);

            if (_hitTransform.parent.name == "rotation_CW")
            {
                // A 90 degree turn about Y leaves Vector3.up unchanged, so the axis is the pose
                // times the axis base, applied to up.
                RotateTargetSelectables(RotationDegreeOnClick, _targetRotation * _rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90) * Vector3.up);
                ConfirmUpdateTargetBricks();
            }
            else if (_hitTransform.parent.name == "rotation_CCW")
            {
                RotateTargetSelectables(-RotationDegreeOnClick, _targetRotation * _rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90) * Vector3.up);
                ConfirmUpdateTargetBricks();
            }
            else
            {
                _state = RotationTool.RotationToolStateT.OnRotation;
                UpdateChildGameObjectState();
                UpdateRotationDegreeText();
            }
        }
        else
        {
            if (_prevHoveredTransform != null && _prevHoveredTransform.GetComponent<MeshRenderer>() != null)
            {
                // The previously hovered part gets the degree point default material.
                _prevHoveredTransform.GetComponent<MeshRenderer>().material = _degreePointDefaultMaterial;
            }
        }
        return true;
    }

    /// <summary>
    /// A press that hits the gizmo claims the event, starts a possible drag and snapshots the
    /// target rotation. A release only clears the drag flag and always returns false.
    /// </summary>
    public bool OnPress(bool isDown)
    {
        if (isDown)
        {
            _hitTransform = HitTest(out _hitPoint);
            if (_hitTransform != null)
            {
                _isOnDrag = true;
                _initialRotation = _targetRotation;
                return true;
            }
        }
        else
        {
            _isOnDrag = false;
        }

        return false;
    }

    /// <summary>
    /// Dragging a region starts measuring at once. Dragging an arrow first switches to OnRotation
    /// about that arrow set.
    /// </summary>
    public bool OnDragStart()
    {
        if (_isOnDrag)
        {
            if (_hitTransform == _draggingRegionForRotationTr ||
                _hitTransform == _draggingRegionForRotation5Tr ||
                _hitTransform == _draggingRegionForRotation45Tr)
            {
                OnDragStartCurrentDegreePoint();
            }
            else if (_rotationChildTrList.Contains(_hitTransform))
            {
                _state = RotationTool.RotationToolStateT.OnRotation;
                _rotationAxisIndex = _rotationTrList.IndexOf(_hitTransform.parent.parent);
                // Layout runs before the angle math, so the ring, and the _circleTr.up used while
                // dragging, already match the chosen axis.
                UpdateLayout();
                UpdateChildGameObjectState();

                OnDragStartCurrentDegreePoint();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Arrow and region drags take the same path; the event is consumed whenever the press hit the
    /// gizmo.
    /// </summary>
    public bool OnDrag(Vector2 delta)
    {
        if (_isOnDrag)
        {
            if (_rotationChildTrList.Contains(_hitTransform))
            {
                OnDragCurrentDegreePoint(delta);
            }

            else if (_hitTransform == _draggingRegionForRotationTr ||
                     _hitTransform == _draggingRegionForRotation5Tr ||
                     _hitTransform == _draggingRegionForRotation45Tr)
            {
                OnDragCurrentDegreePoint(delta);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns to StandByRotation, which hides the ring, and then closes the bracket opened at drag
    /// start.
    /// </summary>
    public bool OnDragEnd()
    {
        if (_isOnDrag)
        {
            if (_rotationChildTrList.Contains(_hitTransform) ||
                _hitTransform == _draggingRegionForRotationTr ||
                _hitTransform == _draggingRegionForRotation5Tr ||
                _hitTransform == _draggingRegionForRotation45Tr)
            {
                _state = RotationTool.RotationToolStateT.StandByRotation;
                UpdateChildGameObjectState();

                OnDragEndCurrentDegreePoint();
            }

            _isOnDrag = false;
            return true;
        }

        return false;
    }

    private void OnTargetTransformUpdated()
    {
        UpdateTargetPositionNRotation();
    }

    /// <summary>
    /// Copies the pose from the target; it needs a non-null TargetObject.
    /// </summary>
    public void UpdateTargetPositionNRotation()
    {
        _targetPosition = _targetObject.Position;
        _targetRotation = _targetObject.Rotation;
    }

    /// <summary>
    /// A hovered part gets the shared hover material; otherwise it gets its axis color, with Y for
    /// a transform missing from the map. The transform must have a MeshRenderer.
    /// </summary>
    private void UpdateRotationArrowMaterial(Transform rotationAxisTransform, bool isHover)
    {
        Material material;

        if (isHover)
        {
            material = _rotateArrowHoverMaterial;
        }
        else
        {
            if (!_rotationArrowAxisDic.TryGetValue(rotationAxisTransform, out var axisT))
            {
                axisT = RotationArrowAxisT.Y;
            }

            material = axisT switch
            {
                RotationArrowAxisT.X => _rotateArrowXDefaultMaterial,
                RotationArrowAxisT.Y => _rotateArrowYDefaultMaterial,
                RotationArrowAxisT.Z => _rotateArrowZDefaultMaterial
            };
        }

        rotationAxisTransform.GetComponent<MeshRenderer>().material = material;
    }

    /// <summary>
    /// Sets the snap unit, updates the ring highlight or cursor, and handles hover materials and
    /// the tooltip timer. It returns true when the pointer is over the gizmo or a drag is active.
    /// </summary>
    public bool OnMouseMove(Vector2 delta)
    {
        Transform hitTransform = HitTest(out _);

        // Reset first, so a pointer over no drag region ends with a 0.1 degree unit.
        _rotationUnitByDragging = 0.1f;
        if (_state == RotationTool.RotationToolStateT.OnRotation)
        {
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
            {
                // While rotating, Ctrl or Command act as if the pointer were on the 45 region,
                // giving the 90 unit and its highlight wherever the pointer is.
                hitTransform = _draggingRegionForRotation45Tr;
            }
        }

        if (hitTransform == _draggingRegionForRotationTr)
        {
            _rotationUnitByDragging = 1f;
        }
        else if (hitTransform == _draggingRegionForRotation5Tr)
        {
            _rotationUnitByDragging = 5f;
        }
        else if (hitTransform == _draggingRegionForRotation45Tr)
        {
            _rotationUnitByDragging = 90f;
        }

        // During a drag only the ring highlight changes; the hover and tooltip logic below is
        // skipped.
        if (_isOnDrag)
        {
            if (hitTransform == _draggingRegionForRotation5Tr)
            {
                _circleTr.GetComponent<MeshRenderer>().material = _circleHoverMaterial;
                _innerCircleTr.GetComponent<MeshRenderer>().material = _innerCircleDefaultMaterial;
            }
            else if (hitTransform == _draggingRegionForRotation45Tr)
            {
                _circleTr.GetComponent<MeshRenderer>().material = _circleDefaultMaterial;
                _innerCircleTr.GetComponent<MeshRenderer>().material = _innerCircleHoverMaterial;
            }
            else
            {
                _circleTr.GetComponent<MeshRenderer>().material = _circleDefaultMaterial;
                _innerCircleTr.GetComponent<MeshRenderer>().material = _innerCircleDefaultMaterial;
            }
            return true;
        }
        else
        {
            if (hitTransform == _draggingRegionForRotationTr ||
                hitTransform == _draggingRegionForRotation5Tr ||
                hitTransform == _draggingRegionForRotation45Tr)
            {
                if (MouseCursorManager.Current != null)
                    MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.RotatingBrick);
            }
            else
            {
                if (MouseCursorManager.Current != null)
                    MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }
        }

        // Staying on the same part returns early, so the tooltip timer keeps running instead of
        // restarting.
        if (hitTransform != null && hitTransform == _prevHoveredTransform)
            return true;

        // Restarts the tooltip countdown with the UI camera's delay.
        _tooltipTime = Time.unscaledTime + UICamera.current.tooltipDelay;

        if (_prevHoveredTransform != null && _rotationChildTrList.Contains(_prevHoveredTransform))
        {
            UpdateRotationArrowMaterial(_prevHoveredTransform, false);
        }

        _prevHoveredTransform = hitTransform;

        if (hitTransform == null)
        {
            _tooltipService.HideTooltip();
            _tooltipTime = 0;
            return false;
        }

        if (_rotationChildTrList.Contains(hitTransform))
        {
            UpdateRotationArrowMaterial(_prevHoveredTransform, true);
        }

        return true;
    }
    #endregion

    #region EventTrigger
    /// <summary>
    /// Clicking the confirm button removes the tool.
    /// </summary>
    private void OnClickConfirm(GameObject obj)
    {
        DestroySelf();
    }
    #endregion
    /// <summary>
    /// Stores the injected services and builds the child hierarchy at once, so a TargetObject
    /// assigned after injection has a parent for its arrows.
    /// </summary>
    [Inject]
    public void Init(ITooltipService tooltipService, SelectionManager selectionManager, SignalBus signalBus, IAppearancePreferences appearancePreferences, ViewportsManager viewportsManager)
    {
        _tooltipService = tooltipService;
        _selectionManager = selectionManager;
        _signalBus = signalBus;
        _appearancePreferences = appearancePreferences;
        _viewportsManager = viewportsManager;
        InitChildComponents();
    }
    
    #region SignalHandler
    private void HandleViewportChanged()
    {
        DestroySelf();
    }

    private void DestroySelf()
    {
        DestroyImmediate(gameObject);
    }

    /// <summary>
    /// The values are not used; a re-layout picks up the new scale factor from GizmoScaleValue.
    /// </summary>
    private void HandleRotationGizmoSizeChanged(bool prevValue, bool newValue)
    {
        UpdateLayout();
    }
    #endregion

    #region LifeCycle Event Handler

    /// <summary>
    /// The selection, signal and preference subscriptions made here are removed again in OnDestroy.
    /// </summary>
    private void InitEventListener()
    {
        _confirmTr.GetComponent<UIEventListener>().onClick = OnClickConfirm;
        EventDelegate.Add(_degreeInputFieldTr.GetComponent<UIInput>().onChange, OnDegreeTextFieldChanged);


        EventDelegate.Add(_selectionManager.onCleared, DestroySelf);
        _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
        _appearancePreferences.UseLargeGizmo.ValueChanged += HandleRotationGizmoSizeChanged;
    }

    private void InitChildComponents()
    {
        // The control root is created at scene root, apart from this UI object, so OnDestroy must
        // destroy it explicitly.
        var rotationToolControl = Instantiate(_controlPrefab, null);
        rotationToolControl.transform.position = Vector3.one;
        _rotationToolControlTr = rotationToolControl.transform;

        _state = RotationTool.RotationToolStateT.StandByRotation;

        _confirmTr = transform.Find("Rotation");
        _degreeInputFieldTr = transform.Find("InputTextField");

        _parentViewport = _viewportsManager.CurrentViewport;
        // The UI camera is the first entry in UICamera.list, and raycasts and projections use the
        // viewport rig's RaycastCamera.
        _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
        var viewportCameraRig = _parentViewport.transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>();
        _worldCamera = viewportCameraRig.RaycastCamera;

        _rotationDegreeInput = _degreeInputFieldTr.GetComponent<UIInput>();
        _rotationDegreeLabel = _degreeInputFieldTr.Find("Label").GetComponent<UILabel>();

        _centerCubeTr = _rotationToolControlTr.Find("CenterCube");

        _circleTr = _rotationToolControlTr.Find("Circle");
        _innerCircleTr = _circleTr.Find("InnerCircle");
        _currentDegreeBarTr = _rotationToolControlTr.Find("CurrentDegree_Bar");

        _draggingRegionForRotationTr = _rotationToolControlTr.Find("DraggingRegionForRotation");
        _draggingRegionForRotation5Tr = _draggingRegionForRotationTr.Find("DraggingRegionForRotation 5");
        _draggingRegionForRotation45Tr = _draggingRegionForRotationTr.Find("DraggingRegionForRotation 22.5");
    }

    /// <summary>
    /// Runs after Init, which set the child references. UpdateRotationDegreeText reads axis entry 0
    /// and the target's rotation, so TargetObject must be set before the first frame.
    /// </summary>
    private void Start()
    {
        transform.localScale = Vector3.one;
        transform.position = _viewportsManager.CurrentViewport.transform.position;

        InitEventListener();
        UpdateChildGameObjectState();
        UpdateLayout();
        UpdateRotationDegreeText();

        KeyboardShortCutManager.onKey += HandleKeyNavigation;

        // Registration is what routes the viewport's pointer events to this handler.
        _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
    }

    /// <summary>
    /// Ignored while a text box has focus, and acts only while rotating or when exactly one arrow
    /// set exists. Down and Left turn negatively, Up and Right positively. The step is 5 with
    /// Shift, 1 with Ctrl or Command, 0.1 with Alt and 45 otherwise, so Shift+Left gives -5.
    /// </summary>
    private void HandleKeyNavigation(KeyCode keyCode)
    {
        if (KeyboardShortCutManager.IsFocusInTextBox())
            return;

        var rotateAngle = 1f;
        if (_state != RotationTool.RotationToolStateT.OnRotation && _rotationAxisQuaternionList.Count != 1)
            return;

        switch (keyCode)
        {
            case KeyCode.DownArrow:
            case KeyCode.LeftArrow:
                rotateAngle = -1f;
                break;

            case KeyCode.UpArrow:
            case KeyCode.RightArrow:
                rotateAngle = 1f;
                break;

            default:
                return;
        }

        if (KeyboardShortCutManager.IsShift)
        {
            rotateAngle *= 5f;
        }
        else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
        {
            rotateAngle *= 1f;
        }
        else if (KeyboardShortCutManager.IsAlt)
        {
            rotateAngle *= 0.1f;
        }
        else
        {
            rotateAngle *= 45f;
        }

        KeyboardShortCutManager.IsKeyHandled = true;
        // The key event is marked handled, and the turn brackets and commits itself because
        // useUndo is true.
        RotateTargetSelectables(rotateAngle, true);
    }

    private void HandleShowTooltip()
    {
        // Shows the hovered part's tooltip once its delay has passed, then zeroes the timer so it
        // shows only once per hover.
        if (_prevHoveredTransform != null && _tooltipTime != 0 && Time.unscaledTime > _tooltipTime)
        {
            var toolTipText = _prevHoveredTransform.GetComponent<ToolTipText>();
            if (toolTipText != null)
            {
                toolTipText.ShowTooltip();
            }

            _tooltipTime = 0;
        }
    }

    private void Update()
    {
        // Both selection lists empty destroys the tool immediately; the return skips layout on the
        // destroyed object.
        if (_selectionManager.SelectingList.Count == 0 && _selectionManager.SelectingListSelectables.Count == 0)
        {
            Destroy();
            return;
        }

        this.UpdateLayout();
        HandleShowTooltip();
    }

    private void OnDestroy()
    {
        _tooltipService.HideTooltip();
        MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);

        // Assigning null only unhooks TransformUpdated; no arrow set is added.
        TargetObject = null;

        if (_rotationToolControlTr != null)
            Destroy(_rotationToolControlTr.gameObject);

        EventDelegate.Remove(_selectionManager.onCleared, DestroySelf);
        KeyboardShortCutManager.onKey -= HandleKeyNavigation;

        // Commits a typed change that no state change has committed yet.
        if (_isDegreeModified)
        {
            ConfirmUpdateTargetBricks();
        }

        if (_parentViewport != null)
        {
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
        }

        _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
        _appearancePreferences.UseLargeGizmo.ValueChanged -= HandleRotationGizmoSizeChanged;

        OnDestroyed?.Invoke();
    }
    #endregion
}
