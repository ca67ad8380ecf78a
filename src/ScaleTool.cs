/*
 * Shows eight scale handles around a selected object in the current viewport and turns handle
 * drags into uniform scaling. Reading Instance builds a new tool and a separate handle control;
 * Start registers the tool for viewport events, Update re-places the handles each frame, and
 * deselecting the target destroys both. A press on a handle records the reference scale, center
 * and the corner opposite it. Drags then scale about that fixed corner inside a transform session
 * opened at drag start and closed at drag end.
 */
using Script.Services;
using Studio.Presentation.Services;
using Studio.DataModel.Model;
using UnityEngine;

public class ScaleTool : MonoBehaviour, IViewportEventHandler
{
    private Script.UI_Script.Viewport.Viewport _parentViewport;
    private ISelectable _targetObject;
    private ScaleToolControl _control;
    private Camera _uiCamera;
    private Camera _targetCamera;
    private Quaternion _targetRotation;
    private Vector3 _targetPosition;
    private Vector3 _targetScale;
    private int _actionPaletteLayerMask;
    private ScaleHandle _hoveredHandle;
    private ScaleHandle _draggingHandle;
    private Vector3 _referenceScale;
    private Vector3 _referenceCenter;
    private Vector3 _referenceCorner;

    /// <summary>
    /// Each read instantiates a fresh tool and control; TargetObject must be set before Start runs,
    /// since Start reads the target's pose.
    /// </summary>
    public static ScaleTool Instance
    {
        get
        {
            ScaleTool instance = Instantiate(
                    Resources.Load<ScaleTool>("ScaleTool/Scale Tool"),
                    ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs,
                    false)
                .GetComponent<ScaleTool>();

            instance.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position;
            instance._parentViewport = ViewportsManager.Instance.CurrentViewport;

            ScaleToolControl control = Instantiate(
                    Resources.Load<ScaleToolControl>("ScaleTool/Scale Tool Control"))
                .GetComponent<ScaleToolControl>();
            instance._control = control;

            return instance;
        }
    }
    public ISelectable TargetObject
    {
        get
        {
            return _targetObject;
        }
        set
        {
            _targetObject = value;
        }
    }

    private void Start()
    {
        _actionPaletteLayerMask = LayerMask.GetMask("ActionPalette");
        GetChildComponents();
        SetTargetPositionAndRotation();
        UpdateLayout();
        // Joining the viewport's handler list routes press, drag and mouse-move events to this
        // tool.
        _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
    }

    private void OnDestroy()
    {
        _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
        Destroy(_control.gameObject);
    }

    private void Update()
    {
        UpdateLayout();

        // Deselecting the target makes the tool destroy itself, and OnDestroy then removes the
        // control as well.
        if (!_targetObject.IsSelected)
        {
            Destroy(gameObject);
        }
    }

    private void GetChildComponents()
    {
        _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
        _targetCamera = _parentViewport.transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>().RaycastCamera;
    }

    private void SetTargetPositionAndRotation()
    {
        _targetPosition = _targetObject.Position;
        _targetRotation = _targetObject.Rotation;
        _targetScale = _targetObject.Scale;
    }

    private void UpdateLayout()
    {
        if (_targetCamera == null)
        {
            GetChildComponents();
        }

        // Example: a target 1100 units deep in a perspective view gives 2; orthographic cameras
        // use size / 100 instead, and values below 1 are raised to 1 so handles never drop below
        // their base size.
        float zoomDistance = _targetCamera.WorldToScreenPoint(_targetPosition).z / 550f;

        if (_targetCamera.orthographic)
        {
            zoomDistance = _targetCamera.orthographicSize / 100f;
        }

        if (zoomDistance < 1)
        {
            zoomDistance = 1;
        }

        SetTargetPositionAndRotation();

        if (_targetCamera != null)
        {
            RepositionScaleGuide(zoomDistance);
        }
    }

    private void RepositionScaleGuide(float zoomDistance)
    {
        // The square root damps growth: zoom 4 gives a handle scale of 10, zoom 1 gives 5.
        float handleScale = Mathf.Sqrt(zoomDistance) * 5f;
        // Half the scaled local size, so unit offsets per axis land on the box's faces and
        // corners.
        Vector3 extents = Vector3.Scale(_targetObject.LocalSize, _targetScale) * 0.5f;

        _control.transform.SetPositionAndRotation(_targetPosition, _targetRotation);
        _control.UpdateHandleTransforms(handleScale, extents);
    }

    Transform HitTest(out Vector3 hitPoint)
    {
        Ray ray = _targetCamera.ScreenPointToRay(Input.mousePosition);
        // Only colliders on the ActionPalette layer are hit, and only those under the control
        // count as handles.
        if (Physics.Raycast(ray, out RaycastHit rayHit, float.PositiveInfinity, _actionPaletteLayerMask))
        {
            Transform hitTransform = rayHit.collider.transform;
            hitPoint = rayHit.point;

            if (hitTransform.IsChildOf(_control.transform))
            {
                return hitTransform;
            }
        }

        hitPoint = Vector3.zero;
        return null;
    }

    public bool OnPress(bool isDown)
    {
        if (isDown)
        {
            Transform hitTarget = HitTest(out _);
            if (hitTarget == null || !_control.Handles.TryGetValue(hitTarget, out _draggingHandle))
            {
                return false;
            }

            _referenceScale = _targetScale;
            _referenceCenter = _targetPosition;
            // Example: for the TR handle (1,1,0) on an object of local size (2,4,1) at scale 1,
            // the corner is the center minus rotation*(1,2,0). That is the bottom-left corner,
            // which stays fixed during the drag.
            _referenceCorner = _referenceCenter - _targetRotation * Vector3.Scale(
                Vector3.Scale(_draggingHandle.DefaultOffset, _targetObject.LocalSize * 0.5f), _referenceScale);

            return true;
        }
        else
        {
            bool draggingHandle = _draggingHandle != null;
            _draggingHandle = null;
            return draggingHandle;
        }
    }

    public bool OnClick()
    {
        return false;
    }

    public bool OnDoubleClick()
    {
        return false;
    }

    public bool OnDragStart()
    {
        if (_draggingHandle == null)
        {
            return false;
        }

        // Opens a transform session over the whole selection; OnDragEnd closes it as a new undo
        // entry.
        SelectableTransformService.Instance.BeginTransformingSelectables(SelectionManager.Instance.SelectingListSelectables);
        return true;
    }

    public bool OnDrag(Vector2 delta)
    {
        if (_draggingHandle == null)
        {
            return false;
        }

        Ray ray = _targetCamera.ScreenPointToRay(Input.mousePosition);
        // Get raycast intersection with plane perpendicular to object local-forward
        Plane littlePoorPlane = new(_targetRotation * Vector3.forward, _referenceCenter);
        // A ray parallel to the plane changes nothing, but the drag event is still claimed.
        if (littlePoorPlane.Raycast(ray, out float enter))
        {
            Vector3 localOffset = Vector3.Scale(_draggingHandle.DefaultOffset, _targetObject.LocalSize);
            Vector3 intersection = ray.GetPoint(enter);

            Debug.DrawLine(_referenceCorner, intersection, Color.magenta);
            Debug.DrawLine(_referenceCorner, _referenceCorner + _targetRotation * localOffset, Color.green);

            Vector3 localVec = intersection - _referenceCorner;
            Vector3 rotatedVec = Quaternion.Inverse(_targetRotation) * localVec;
            Vector3 projectedRotatedVec = Vector3.Project(rotatedVec, localOffset);
            // Projecting onto the handle's local offset keeps only movement along that direction.
            // Example: offset (2,4) and a point at (3,6) from the corner give √45/√20 = 1.5. Being
            // a magnitude, the factor is never negative.
            float newScale = projectedRotatedVec.magnitude / localOffset.magnitude;
            // The same factor goes to all three axes, so the result is always uniform and replaces
            // any earlier non-uniform scale.
            Vector3 leftRightNewScale = Vector3.one * newScale;

            Vector3 scaleDiff = leftRightNewScale - _referenceScale;
            // Moving the center by half the size change along the handle direction keeps the
            // reference corner in place; scale 1 to 1.5 with offset (2,4) moves it by
            // rotation*(0.5,1,0).
            Vector3 cornerOffset = _targetObject.Rotation * Vector3.Scale(localOffset, scaleDiff * 0.5f);

                    _targetObject.Scale = leftRightNewScale;
            _targetObject.Position = _referenceCenter + cornerOffset;
            LoadedFileService.Instance.LoadedFile.IsModified = true;
        }

        return true;
    }

    public bool OnDragEnd()
    {
        if (_draggingHandle == null)
        {
            return false;
        }

        SelectableTransformService.Instance.EndTransformingSelectables(Studio.Application.Actions.UndoType.New);
        // If the pointer is still over a handle, the resize cursor stays.
        if (_hoveredHandle == null)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }

        return true;
    }

    public bool OnMouseMove(Vector2 delta)
    {
        // While dragging, hover state is frozen and the event is claimed.
        if (_draggingHandle != null)
        {
            return true;
        }

        Transform hitTarget = HitTest(out _);

        if (hitTarget != null)
        {
            if (hitTarget == _hoveredHandle?.Transform)
            {
                return true;
            }
        }

        bool handleHovered = _hoveredHandle != null;

        if (_hoveredHandle != null)
        {
            _hoveredHandle.Hovered = false;
        }

        _hoveredHandle = null;

        if (hitTarget != null && _control.Handles.TryGetValue(hitTarget, out _hoveredHandle))
        {
            _hoveredHandle.Hovered = true;
        }

        // The cursor goes back to normal only when leaving a handle; entering one picks a resize
        // cursor for its direction.
        if (handleHovered && _hoveredHandle == null && _draggingHandle == null)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
        else if (_draggingHandle != null || _hoveredHandle != null)
        {
            MouseCursorManager.Current.UpdateState(GetCurrentResizeMouseState());
        }

        return hitTarget != null;
    }

    MouseCursorManager.MouseState GetCurrentResizeMouseState()
    {
        ScaleHandle handle = _draggingHandle ?? _hoveredHandle;

        // The handle's offset from the target, expressed in camera space, gives its on-screen
        // direction.
        Vector3 relationalPosition = handle.Transform.position - _targetPosition;
        return MouseCursorManager.GetResizeMouseState(
            _targetCamera.transform.InverseTransformVector(relationalPosition),
            handle.DefaultOffset.x == 0 || handle.DefaultOffset.y == 0);
    }
}
