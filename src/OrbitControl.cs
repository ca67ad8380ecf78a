/*
 * Orbit camera that places this GameObject's transform on a sphere around targetPos. The sphere is
 * described by the azimuth theta, the elevation fai and zoomDistance. UICamera press, move and
 * scroll events, and the pan and apply calls, only change these values or stage pending deltas in
 * f0Dir, loc_x and loc_y. setTransform then folds in the deltas, clamps the distance, rebuilds
 * position and rotation, and clears the deltas. Callers that do not need an immediate rebuild set
 * IsNeedToSetTransform instead, and LateUpdate does one rebuild per frame. Delegates tell
 * listeners about pan, zoom, rotation and position changes, and apply and exportTo copy the state
 * to and from CameraControlInfo.
 */
using UnityEngine;

using Studio.Presentation;
using Studio.DataModel.Camera;
using Studio.Presentation.Camera;
using Studio.Application.Utility;

public class OrbitControl : MonoBehaviour
{
#region NGUI Components
#endregion

#region Camera positions
	/// <summary>
	/// Pending rotation delta from the last mouse move, in degrees. setTransform adds x to theta
	/// and y to fai, then zeroes it, so each delta is applied once.
	/// </summary>
	Vector3 f0Dir = Vector3.zero;
	/// <summary>
	/// Elevation angle in radians. setTransform wraps it by one full turn when it passes plus or
	/// minus pi.
	/// </summary>
	public float fai = -0.7f;

#endregion

#region Camera modes
#endregion

#region Informations
#endregion

#region Callbacks
#endregion

#region Positioning tools
#endregion

#region Other Tools
	/// <summary>
	/// Lets setTransform move targetPos forward along the view when the distance drops below
	/// ZOOM_DISTANCE_MIN.
	/// </summary>
	public bool isAllowMoveTargetPos = true;
	public bool isAllowPanning = true;
	public bool isAllowRotation = true;

#endregion

#region Properties
#endregion

#region Static fields
	public delegate void VoidDelegate();

	/// <summary>
	/// Hard bounds applied to zoomDistance on every setTransform; ZOOM_DISTANCE_LIMIT can only
	/// lower the upper one.
	/// </summary>
	public const float ZOOM_DISTANCE_MIN = 10;
	public const float ZOOM_DISTANCE_MAX = 50000;

	/// <summary>
	/// Pan multiplier used by both pan paths; reset puts it back to 1.
	/// </summary>
	float panWeight = 1.0f;
#endregion

#region Fields
	/// <summary>
	/// Any value other than Free places the camera 25000 units from the target, whatever
	/// zoomDistance is.
	/// </summary>
	public CameraOrientation ViewportCameraOrientation { get; private set; }

	/// <summary>
	/// True only after a mouse move that actually rotated or panned; OnMouseMove clears it first on
	/// every call.
	/// </summary>
	public bool IsOnControlOrbitControl;
	/// <summary>
	/// Set by press events on parentGO; OnMouseMove ignores movement while it is false.
	/// </summary>
	public bool isPressed;
	public bool isViewerMode;

	/// <summary>
	/// Pending pan offsets along the camera's right and up axes. setTransform adds them to
	/// targetPos and zeroes them.
	/// </summary>
	float loc_x;
	float loc_y;

	/// <summary>
	/// Recomputed from fai in every setTransform. It picks the LookAt up hint and decides whether
	/// the 180 degree roll is applied.
	/// </summary>
	public bool m_isInverted = false;

	/// <summary>
	/// Optional transform that gets a copy of this camera's position and rotation after every
	/// rebuild.
	/// </summary>
	public Transform m_subCameraTr = null;

	public VoidDelegate onApplyOtherControl;
	public VoidDelegate onChangePan;
	public VoidDelegate onChangePosition;
	public VoidDelegate onChangeRotation;
	public VoidDelegate onChangeRotationByMouse;
	public VoidDelegate onChangeZoom;
	public VoidDelegate onSetTransform;

	/// <summary>
	/// Extra cap on the zoom distance; while it is float.MaxValue it never applies.
	/// </summary>
	public float ZOOM_DISTANCE_LIMIT = float.MaxValue;

	/// <summary>
	/// Only press and scroll events whose object is this GameObject drive the camera.
	/// </summary>
	public GameObject parentGO;
	
	public Vector3 targetPos;
	/// <summary>
	/// Azimuth around the world up axis in radians, wrapped the same way as fai.
	/// </summary>
	public float theta;
	float zoomDistance = 400;
#endregion

#region Public properties
	public Vector3 TargetPos
	{
		get { return this.targetPos; }
		// Rebuilds and notifies only when the value actually differs from the current target.
		set
		{
			if (value != this.targetPos)
			{
				this.targetPos = value;
				setTransform();
				if (onChangePosition != null) onChangePosition();
			}
		}
	}

	public Quaternion TargetRotation
	{
		get
		{
			// Converts both angles to degrees and adds 180 to the pitch. The defaults, fai -0.7
			// and theta 0, give Euler angles of about (220.1, 0, 0).
			return Quaternion.Euler(-fai * Mathf.Rad2Deg + 180, theta * Mathf.Rad2Deg, 0);
		}
	}

	public float ZoomDistance
	{
		get { return this.zoomDistance; }
		set
		{
			// Equal values skip both the rebuild and the callback. setTransform may clamp the new
			// value, so reading it back can give a different number: 60000 becomes 50000.
			if (this.zoomDistance == value) return;

			this.zoomDistance = value;
			setTransform();
			if (onChangeZoom != null) onChangeZoom();
		}
	}

	public float ZoomScale
	{
		// A distance of 800 units is a scale of 1, so the default distance of 400 reads as 0.5.
		get { return this.zoomDistance / 800; }
		set { this.ZoomDistance = value * 800; }
	}

	/// <summary>
	/// Static forms of the same factor of 800, usable without an instance.
	/// </summary>
	public static float ConvertZoomScaleToZoomDistance(float zoomScale)
	{
		return zoomScale * 800;
	}

	public static float ConvertZoomDistanceToZoomScale(float zoomDist)
	{
		return zoomDist / 800;
	}

	public bool IsNeedToSetTransform { get; set; }
#endregion

#region Public functions

	/// <summary>
	/// With onlyAngle, the target and zoom are kept. Angles, pending pan and pan weight always
	/// return to their defaults. A non-Free orientation then overrides the angles, and the rebuild
	/// is deferred to LateUpdate.
	/// </summary>
	public void reset (bool onlyAngle = false)
	{
		if (!onlyAngle)
		{
			zoomDistance = 400;
			targetPos = Vector3.zero;
		}
		theta = 0;
		fai = -0.7f;
		loc_x = 0;
		loc_y = 0;
		panWeight = 1;

		setFromPosByCameraOrientation(ViewportCameraOrientation);
		IsNeedToSetTransform = true;
	}

	/// <summary>
	/// Each preset sets fixed angles; for example, Right gives theta pi/2 and fai 0. Free keeps the
	/// current angles. In every case the orientation is stored and the rebuild waits for
	/// LateUpdate.
	/// </summary>
	public void setFromPosByCameraOrientation (CameraOrientation orientation)
	{
		switch (orientation)
		{
			// 하
			case CameraOrientation.Bottom:
			{
				theta = 0.0f;
				fai = 0.0f;
				break;
			}
			// 상
			case CameraOrientation.Top:
			{
				theta = Mathf.PI;
				fai = 0.0f;
				break;
			}
			// 우
			case CameraOrientation.Right:
			{
				theta = Mathf.PI*0.5f;
				fai = 0;
				break;
			}
			//좌
			case CameraOrientation.Left:
			{
				theta = -Mathf.PI*0.5f;
				fai = 0;
				break;
			}
			// 앞
			case CameraOrientation.Front:
			{
				theta = 0;
				fai = -Mathf.PI*0.5f;
				break;
			}
			// 뒤
			case CameraOrientation.Rear:
			{
				theta = 0;
				fai = Mathf.PI*0.5f;
				break;
			}
			case CameraOrientation.Free:
				break;
		}

		ViewportCameraOrientation = orientation;
		IsNeedToSetTransform = true;
	}
#endregion

#region Unity funtions
	/// <summary>
	/// Subscribes to NGUI's global input events; OnDestroy removes the same three handlers.
	/// </summary>
	void Start ()
	{
		UICamera.onPress += OnPress;
		UICamera.onMouseMove += OnMouseMove;
		UICamera.onScroll += OnScroll;

		setTransform();
	}

	void OnDestroy ()
	{
		UICamera.onPress -= OnPress;
		UICamera.onMouseMove -= OnMouseMove;
		UICamera.onScroll -= OnScroll;
	}
#endregion

#region Priviate functions
	/// <summary>
	/// The zoom step scales with the current distance, so each scroll notch changes the distance by
	/// the same fraction.
	/// </summary>
	void OnScroll (GameObject obj, float delta)
	{
		if (obj != parentGO) return;

		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			// On macOS the step is a fifth as large and at least 0.005 in size. A delta of zero
			// falls into the negative branch and moves out by 0.005. Example: delta 0.1 at
			// distance 400 gives a hop of 8, so the distance becomes 392.
			float zoomHop = delta * 0.2f * zoomDistance;

			if (zoomHop > 0)
			{
				zoomHop = Mathf.Max(zoomHop, 0.005f);
			}
			else
			{
				zoomHop = Mathf.Min(zoomHop, -0.005f);
			}

			zoomDistance -= zoomHop;
		}
		else
		{
			// Elsewhere the whole fraction applies: delta 0.1 at distance 400 leaves 360.
			// setTransform clamps the result below.
			float zoomHop = delta * zoomDistance;

			zoomDistance -= zoomHop;
		}

		setTransform();

		if (onChangeZoom != null) onChangeZoom();
	}

	void OnPress (GameObject obj, bool isPress)
	{
		// Only presses on parentGO itself get past this check, so the loop matches on its first
		// pass and records the press state.
		if (obj != parentGO) return;

		GameObject p = obj;

		do
		{
			if (p == parentGO) {
				isPressed = isPress;
				return; 
			}

			if (p.transform.parent == null) break;
			p = p.transform.parent.gameObject;
		}
		while (p.transform.parent != null);
	}

	/// <summary>
	/// Stages a pan offset that grows with the zoom: delta (10, 0) at distance 800 with panWeight 1
	/// gives loc_x 5. Unlike the mouse path, the delta is not negated. Setting the flag also makes
	/// LateUpdate rebuild again and raise onSetTransform.
	/// </summary>
	public void pan (Vector2 delta)
	{
		loc_x = delta.x * panWeight * zoomDistance * 0.5f / 800f;
		loc_y = delta.y * panWeight * zoomDistance * 0.5f / 800f;
		setTransform();
		if (onChangePan != null) onChangePan();
		if (onChangePosition != null) onChangePosition();
		this.IsNeedToSetTransform = true;
	}

	public void OnMouseMove (Vector2 delta)
	{
		// Cleared first so that it stays false on every early return.
		IsOnControlOrbitControl = false;

		if (!isPressed) return;
		
		bool reqUpdating = false;
		bool isRotating = false;
		// Rotation is the right button without Shift or Space, or the left button with Ctrl.
		if ((Input.GetMouseButton(1) && (!KeyboardShortCutManager.IsShift) && (!Input.GetKey(KeyCode.Space))) ||
			Input.GetMouseButton(0) && KeyboardShortCutManager.IsCtrl)
		{
			if (!this.isAllowRotation)
			{
				// Returns before setTransform, so nothing is rebuilt or reported while rotation is
				// locked.
				ProgressMsg.Show("The viewport rotation lock is on.", 0.3f);
				return;
			}

			// The delta is negated. For delta.x of 10, setTransform changes theta by about -0.1745
			// radians, and fai rises by delta.y degrees.
			f0Dir = new Vector3(-delta.x, -delta.y, 0.0f);
			if (f0Dir.magnitude > 0)
			{
				reqUpdating = true;  
				isRotating = true;  
			}
		}
		else if (Input.GetMouseButton(2) || (KeyboardShortCutManager.IsShift && (Input.GetMouseButton(1) || Input.GetMouseButton (0))) ||
			this.isViewerMode && Input.GetMouseButton(0) || (Input.GetKey(KeyCode.Space) && (Input.GetMouseButton(1) || Input.GetMouseButton (0))) )
		{
			// Pan is the middle button; Shift or Space with the left or right button; or the left
			// button in viewer mode. A locked pan returns without a message.
			if (!this.isAllowPanning)
			{
				return;
			}

			// Opposite to the mouse delta and scaled by zoomDistance/800. setTransform applies it
			// once.
			loc_x = -delta.x * panWeight * zoomDistance * 0.5f / 800f;
			loc_y = -delta.y * panWeight * zoomDistance * 0.5f / 800f;
			reqUpdating = true;
			if (onChangePan != null) onChangePan();
		}

		// Also runs when no button combination matched; it then rebuilds the pose from unchanged
		// values.
		setTransform();
		
		if (isRotating)
		{
			if (onChangeRotation != null) onChangeRotation();
			if (onChangeRotationByMouse != null) this.onChangeRotationByMouse();
		}
		if (onChangePosition != null && reqUpdating) onChangePosition();
		
		IsOnControlOrbitControl = reqUpdating;
	}
	
	/// <summary>
	/// Clears the flag before rebuilding, so several requests in one frame cost a single rebuild. A
	/// callback that sets the flag again is served next frame.
	/// </summary>
	void LateUpdate ()
	{
		if (this.IsNeedToSetTransform)
		{
			IsNeedToSetTransform = false;

			setTransform();
			if (onSetTransform != null) this.onSetTransform();
		}
	}
#endregion

#region Getter & Setter
	/// <summary>
	/// Copies angles, distance and target, but not the orientation, pan weight or locks, and
	/// rebuilds at once.
	/// </summary>
	public void apply (OrbitControl other)
	{
		this.fai = other.fai;
		this.zoomDistance = other.zoomDistance;
		this.theta = other.theta;
		this.targetPos = other.targetPos;
		setTransform();
		if (onApplyOtherControl != null) onApplyOtherControl();
	}

	/// <summary>
	/// Angles and the rotation lock are always taken. A zero or negative ZoomDistance keeps the
	/// current distance, and onlyRotation keeps both distance and target. forceToUpdate rebuilds
	/// now instead of in LateUpdate.
	/// </summary>
	public void apply (CameraControlInfo other, bool onlyRotation = false, bool forceToUpdate = false)
	{
		this.fai = other.Fai;
		this.theta = other.Theta;
		this.isAllowRotation = other.IsAllowRotation;

		if (!onlyRotation)
		{
			if (other.ZoomDistance > 0)
			{
				this.zoomDistance = other.ZoomDistance;     
			}

			this.targetPos = other.TargetPos;
		}

		if (forceToUpdate == false)
		{
			this.IsNeedToSetTransform = true; 
		}
		else
		{
			setTransform();   
		}

		if (onApplyOtherControl != null) onApplyOtherControl();
	}

	/// <summary>
	/// Writes the four values that apply reads back; the rotation lock is not exported.
	/// </summary>
	public void exportTo (CameraControlInfo cameraInfo)
	{
		cameraInfo.Fai = this.fai;
		cameraInfo.ZoomDistance = this.zoomDistance;
		cameraInfo.Theta = this.theta;
		cameraInfo.TargetPos = this.targetPos;
	}

	/// <summary>
	/// Rebuilds the camera pose from theta, fai, zoomDistance, targetPos and the pending deltas,
	/// then clears the deltas. Every path that moves the camera ends here.
	/// </summary>
	void setTransform ()
	{
		// The constant converts degrees to radians. The wrap subtracts or adds one full turn, so
		// 3.2 becomes about -3.08.
		fai += -0.0174532925f * f0Dir.y;
		if (fai >= Mathf.PI)
		{
			fai = fai - 2.0f * Mathf.PI;
		}
		else if (fai <= -Mathf.PI)
		{
			fai = fai + 2.0f * Mathf.PI;
		}

		// From plus or minus pi/2 outward the view counts as inverted. This changes the up hint
		// and skips the roll near the end.
		if (Mathf.Abs(fai) >= (Mathf.PI / 2.0f))
		{
			m_isInverted = true;
		}
		else
		{
			m_isInverted = false;
		}

		theta += 0.0174532925f * f0Dir.x;
		if (theta >= Mathf.PI)
		{
			theta = theta - 2.0f * Mathf.PI;
		}
		else if (theta <= -Mathf.PI)
		{
			theta = theta + 2.0f * Mathf.PI;
		}

		if (m_isInverted)
		{
			f0Dir.x = f0Dir.x * -1.0f;
		}

		// 시선 방향으로 이동시에 끝까지 가지 않음
		if (zoomDistance < ZOOM_DISTANCE_MIN && this.isAllowMoveTargetPos)
		{
			// Casts from the camera toward the target on the GameWorld, Default and Ignore Raycast
			// layers. A hit becomes the new target, and the distance is measured again to it.
			Vector3 targetMoveTo = Vector3.zero;

			RaycastHit hit;
			Ray ray = new Ray(transform.position, (targetPos - transform.position).normalized);
			int rayOnLayer = 1 << LayerMask.NameToLayer("GameWorld") | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast");
			if (Physics.Raycast(ray, out hit, Mathf.Infinity, rayOnLayer))
			{
				targetMoveTo = hit.point;

				targetPos = targetMoveTo;
				zoomDistance = (transform.position - targetPos).magnitude;
			}
			else
			{
				// Without a hit, the view line, 500000 units long, is intersected with the
				// horizontal plane through the origin. A result equal to the line end, or within
				// ZOOM_DISTANCE_MIN of the target, only pins the distance at the minimum.
				Vector3 planeOrigin = Vector3.zero;
				Vector3 lineEnd = transform.position + (targetPos - transform.position).normalized * 500000.0f;

				var success = false; 
				Vector3 intersection = UI_Script.Viewport.Viewport_BrickControl.LineToPlaneIntersection(planeOrigin, Vector3.down, transform.position, lineEnd, out success);
				if (intersection == lineEnd || (intersection - targetPos).magnitude < ZOOM_DISTANCE_MIN)
				{
					zoomDistance = ZOOM_DISTANCE_MIN;
				}
				else
				{
					targetPos = intersection;
					zoomDistance = (transform.position - targetPos).magnitude;
				}
			}
		}

		// Clamps in order: minimum, maximum, then the instance limit, so a limit below 10 wins
		// over the minimum.
		if (zoomDistance < ZOOM_DISTANCE_MIN)
		{
			zoomDistance = ZOOM_DISTANCE_MIN;
		}
		if (zoomDistance > ZOOM_DISTANCE_MAX)
		{
			zoomDistance = ZOOM_DISTANCE_MAX;
		}

		if (zoomDistance > this.ZOOM_DISTANCE_LIMIT)
		{
			this.zoomDistance = this.ZOOM_DISTANCE_LIMIT;
		}

		// Pan uses the right and up axes of the previous pose, because the transform is rebuilt
		// only below.
		Vector3 transVec = this.transform.up * loc_y + this.transform.right * loc_x;  
		targetPos += transVec;

		// Starts the camera on the target's +Z side and orbits it by theta around world up, then
		// by -fai around its own right axis.
		transform.position = targetPos + ((ViewportCameraOrientation == CameraOrientation.Free) ? zoomDistance : 25000f) * Vector3.forward;
		transform.rotation = new Quaternion();
		transform.RotateAround(targetPos, Vector3.up, theta * Mathf.Rad2Deg);
		transform.RotateAround(targetPos, transform.right, -fai * Mathf.Rad2Deg);

		//look at 회전시 Y축 회전 방지
		Vector3 tempvec = Vector3.up;

		// f is fai reduced by whole turns toward zero, so it keeps its sign. Near plus or minus
		// pi/2 the view is vertical, so the up hint becomes the horizontal direction given by
		// theta instead of world up.
		var div = (int)System.Math.Truncate(fai / (2* Mathf.PI));
		var f = fai - div * Mathf.PI * 2;
		if (FloatUtility.IsFloatEqual(f, -Mathf.PI/2, 1e-5f) || FloatUtility.IsFloatEqual(f, 3 * Mathf.PI, 1e-5f))
		{
			tempvec = Quaternion.Euler(0, theta * Mathf.Rad2Deg, 0) * new Vector3(0, 0, (m_isInverted ? -1 : 1));
		}
		else if (FloatUtility.IsFloatEqual(f, Mathf.PI / 2, 1e-5f) || FloatUtility.IsFloatEqual(f, -3 * Mathf.PI, 1e-5f))
		{
			tempvec = Quaternion.Euler(0, theta * Mathf.Rad2Deg, 0) * new Vector3(0, 0, (m_isInverted ? 1 : -1));
		}

		transform.LookAt(targetPos, tempvec);

		// Non-inverted views get a 180 degree roll around the view axis after LookAt.
		if (!m_isInverted)
		{
			transform.RotateAround(targetPos, transform.forward, 180);
		}
		
		// Pending pan and rotation are cleared so the next rebuild does not apply them again.
		loc_x = loc_y = 0;

		f0Dir.x = 0;
		f0Dir.y = 0;

		if (this.m_subCameraTr != null)
		{
			this.m_subCameraTr.position = this.transform.position;
			this.m_subCameraTr.rotation = this.transform.rotation;
		}
	}
#endregion
}
