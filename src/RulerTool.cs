/*
 * Shows a ruler between two world points in the current viewport, with a start cube, an arrow, a
 * shaft and a length label. Instace builds it on first use from two prefabs: a panel anchored to
 * the viewport that holds the label, and a separate root-level object that holds the 3D parts.
 * Start caches those parts and the cameras, then Update calls repositionComponent every frame.
 * State drives the layout: None hides everything, KnowFromPos makes the end follow the pointer,
 * and KnowToPos is laid out once and then frozen as StandBy.
 */
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

public class RulerTool : MonoBehaviour {

	public static bool IsInstantiated {
		get {
			return (current != null);
		}
	}

	public enum RulerStateT { None, KnowFromPos, KnowToPos, StandBy };
	private Vector3 defaultCubeScale = new Vector3 (2.0f, 2.0f, 2.0f);
	private static RulerTool current;
	private Transform arrow_Tr, arrowCylinder_Tr;
	private Transform fromCube_Tr;
	private Transform labelTr;
	private UILabel lengthLabelX;

	private Transform mControlTr;

	/// <summary>
	/// Builds the ruler lazily and caches it in current, so repeated calls return the same
	/// instance. The RulerTool comes from the panel's first child. The control prefab is left at
	/// the scene root and linked through mControlTr.
	/// </summary>
	public static RulerTool Instace {
		get {
			if (current == null) {
				GameObject rulerPanel = Instantiate (Resources.Load ("RulerTool/Ruler Tool Panel")) as GameObject;
				UIPanel panel = rulerPanel.GetComponent<UIPanel> ();
				panel.transform.SetParent (ViewportsManager.Instance.CurrentViewport.transform);
				panel.SetAnchor (ViewportsManager.Instance.CurrentViewport.transform);
				rulerPanel.transform.localScale = Vector3.one;
				rulerPanel.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position * 1.0f;
				RulerTool rt = rulerPanel.transform.GetChild (0).GetComponent<RulerTool> ();
				rt.parentViewport = ViewportsManager.Instance.CurrentViewport;
				rt.State = RulerStateT.None;
				rulerPanel = (GameObject)Instantiate (Resources.Load ("RulerTool/RulerToolControl"));
				rulerPanel.transform.SetParent(null);
				rulerPanel.transform.position = Vector3.one;
				rt.mControlTr = rulerPanel.transform;
				panel.UpdateAnchors ();
				current = rt;
			}
			return current;
		}
	}

	public Vector3 FromPosInWorld {
		get;
		set;
	}
	
	public Vector3 ToPosInWorld {
		get;
		set;
	}
	
	public RulerStateT State {
		get;
		set;
	}

	private bool IsDestroyed {
		get;
		set;
	}


	public Script.UI_Script.Viewport.Viewport parentViewport;
	private Camera targetCamera;
	private Camera uiCamera;
	private UIPanel uiPanel;

	public void repositionComponent () {
		switch (State) {
		case RulerStateT.None:
			mControlTr.gameObject.SetActive (false);
			labelTr.gameObject.SetActive (false);
			break;
		case RulerStateT.KnowFromPos:
		case RulerStateT.KnowToPos:
			mControlTr.gameObject.SetActive (true);
			labelTr.gameObject.SetActive (true);
			arrow_Tr.gameObject.SetActive (true);
			arrowCylinder_Tr.gameObject.SetActive (true);
			break;
		}
		if (State == RulerStateT.None) {
			return;
		}
		if (State == RulerStateT.KnowFromPos) {
			// While only the start is known, the end follows the last hit position under the
			// pointer, so the reading tracks the cursor.
			ToPosInWorld = ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHitPos;
		}
		Vector3 interval = ToPosInWorld - FromPosInWorld;

			if (State != RulerStateT.StandBy) {
				// While Command or Ctrl is held, the interval is cut down to its largest axis,
				// with ties going to x and then y. For example, (30, -40, 10) becomes (0, -40, 0),
				// and the end is moved to match.
				if(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl) {
					if (Mathf.Abs (interval.x) >= Mathf.Abs (interval.y) && Mathf.Abs (interval.x) >= Mathf.Abs (interval.z)) {
						interval.y = interval.z = 0.0f;
					}
					else if (Mathf.Abs (interval.y) >= Mathf.Abs (interval.x) && Mathf.Abs (interval.y) >= Mathf.Abs (interval.z)) {
						interval.x = interval.z = 0.0f;
					}
					else {
						interval.x = interval.y = 0.0f;
					}
					ToPosInWorld = FromPosInWorld + interval;
				}
			}

		// After one snapped layout the ruler switches to StandBy, so later frames skip snapping
		// and keep the end fixed.
		if (State == RulerStateT.KnowToPos) {
			State = RulerStateT.StandBy;
		}

		fromCube_Tr.position = FromPosInWorld;
		
		// A zero-length interval hides the arrow, shaft and label. The early return also avoids
		// dividing by a zero magnitude below.
		if (interval.magnitude == 0.0f) {
			arrow_Tr.gameObject.SetActive (false);
			arrowCylinder_Tr.gameObject.SetActive(false);
			labelTr.gameObject.SetActive (false);
			return;
		}
		
		Vector3 intervalPos = (FromPosInWorld + ToPosInWorld) / 2.0f;
		Vector3 intervalPosInScreen = targetCamera.WorldToScreenPoint (intervalPos);
		
		float actualLength = interval.magnitude;
		// Dividing by 20 turns world units into studs, so 60 units shows "3.0 in Stud".
		lengthLabelX.text = string.Format ("{0:f1} in Stud", actualLength / 20.0f);

		// Places the arrow head 2 units back from the end along the interval and turns its up axis
		// to point along it.
		arrow_Tr.position = ToPosInWorld + (-2.0f * interval / interval.magnitude);
		arrow_Tr.rotation = Quaternion.FromToRotation (new Vector3 (0, 1, 0), interval / actualLength);
		
		// Sets the shaft's y scale to half of (length minus 2), never below 0. A length of 60
		// gives 29, and the shaft is centred on the midpoint.
		float cylinderScaleZ = (actualLength - 2.0f) / 2.0f;
		if (cylinderScaleZ < 0.0f) {
			cylinderScaleZ = 0.0f;
		}
		arrowCylinder_Tr.position = intervalPos;
		arrowCylinder_Tr.localScale = new Vector3 (1, cylinderScaleZ, 1);
		arrowCylinder_Tr.rotation = arrow_Tr.rotation;
		
		// The label sits 9 screen pixels above the midpoint's projection, mapped back into the UI
		// camera's space.
		labelTr.position = uiCamera.ScreenToWorldPoint (intervalPosInScreen + new Vector3 (0.0f, 9.0f, 0.0f));
	}

	private void UpdateAnchors () {
		if (parentViewport == null) {
			return;
		}
		// Zero anchor offsets make the panel fill its parent viewport.
		uiPanel.bottomAnchor.absolute = uiPanel.topAnchor.absolute = 0;
		uiPanel.leftAnchor.absolute = uiPanel.rightAnchor.absolute = 0;
		uiPanel.UpdateAnchors ();	
	}
	
	private void getChildComponents () {
		uiPanel = transform.parent.GetComponent<UIPanel> ();
		// Relies on parentViewport and mControlTr, which Instace sets before Start runs. It uses
		// the first registered UI camera.
		uiCamera = UICamera.list [0].GetComponent<Camera> ();
		targetCamera = 	parentViewport.transform.Find ("ViewportCamera").GetComponent<Camera> ();
		fromCube_Tr = mControlTr.Find ("FromCube");
		arrow_Tr = mControlTr.Find ("Arrow");
		arrowCylinder_Tr = mControlTr.Find ("ArrowCylinder");
		labelTr = transform.Find ("Label");
		lengthLabelX = labelTr.GetComponent<UILabel> ();
	}
	
	private void Start () {
		getChildComponents ();
		UpdateAnchors ();
		repositionComponent ();
		current = this;
	}
	
	void Update () {
		repositionComponent ();
	}

	void OnDestroy () {
		// The control object is not a child of this object, so it is destroyed here explicitly;
		// the mouse cursor is also reset.
		MouseCursorManager.Current.UpdateState (MouseCursorManager.MouseState.Normal);
		if (mControlTr != null) {
			Destroy (mControlTr.gameObject);
		}
	}

	/// <summary>
	/// Removes the current ruler at once and clears the cache, so the next Instace call builds a
	/// new one. It does nothing extra when no ruler exists.
	/// </summary>
	public static void Destroy () {
		if (IsInstantiated) {
			current.IsDestroyed = true;
			DestroyImmediate(current.gameObject);
		}

		current = null;
	}
}
