/*
 * Drives the snap tool button and moves the selected bricks so a From connectivity joins a To
 * connectivity, optionally using a second point pair and a hinge rotation first. Callers set the
 * connectivities, offsets and FromPart, then call PerformSnap, while HandleChangedToolMode ties
 * the on/off state to the preferences' tool mode. A selection change clears the hinge check, and
 * IsHingeable redoes it lazily through getRotatibleConnectivities, which also stores
 * HingeableConn. Start fetches the components that SetState needs and assigns Current, which
 * PerformSnap's hinge branch reads.
 */
using Studio.Connectivity;
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;
using Script.UI_Script.ActionPalette;
using UnityEngine;
using Zenject;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class ToolBar_SnapTool : MonoBehaviour
{
	public bool IsMultiPointConnect {
		set {
			m_IsMultiPointConnect = value;
			// Changing the mode invalidates the cached From distance, and the -1 makes
			// FromConnDistance recompute it on its next read.
			m_FromConnDistance = -1.0f;
		}
		get { return m_IsMultiPointConnect; }
	}
	public bool IsIgnoreHinge {
		get { return KeyboardShortCutManager.IsShift; }
	}
	/// <summary>
	/// Hinge axis that getRotatibleConnectivities sets only when exactly one candidate remains;
	/// otherwise it keeps its last value.
	/// </summary>
	public IConnectivity HingeableConn { set; get; }
	public bool IsHingeable {
		set { m_IsHingeable = value; }
		get {
			// Computed once, then reused until handleSelectingBrickChanged clears
			// IsCheckedHingeable on a selection change.
			if (!IsCheckedHingeable) {
				m_IsHingeable = this.getRotatibleConnectivities ().Count == 1;
				IsCheckedHingeable = true;
			}
			return m_IsHingeable;
		}
	}
	public bool IsCheckedHingeable { set; get; }

	public float FromConnDistance {
		get {
			// Distance between the two From points including their offsets; for example, points at
			// (0,0,0) and (3,4,0) with zero offsets give 5. The value is cached and is only
			// computed in multi-point mode.
			if (m_FromConnDistance < 0.0f && IsMultiPointConnect) {
				m_FromConnDistance = (FromConnectivity.Position + FromOffset - (FromConnectivity_SecondPoint.Position + FromOffset_SecondPoint)).magnitude;
			}
			return m_FromConnDistance;
		}
	}
	public float ToConnDistance {
		get {
			if (IsMultiPointConnect) {
				return (ToConnectivity.Position + ToOffset - (ToConnectivity_SecondPoint.Position + ToOffset_SecondPoint)).magnitude;
			}
			else {
				return -1.0f;
			}
		}
	}

	public IConnectivity FromConnectivity { get; set; }
	public IConnectivity ToConnectivity { get; set; }
	public Vector3 FromOffset { get; set; }
	public Vector3 ToOffset { get; set; }
	public float DistanceAlongDir  { get; set;}

	public IConnectivity FromConnectivity_SecondPoint  { get; set; }
	public IConnectivity ToConnectivity_SecondPoint  { get; set; }
	public Vector3 FromOffset_SecondPoint  { get; set; }
	public Vector3 ToOffset_SecondPoint  { get; set; }
	public float DistanceAlongDir_SecondPoint  { get; set; }

	public bool IsSecondClick  { get; set; }

	public LDrawPart FromPart {get; set;}

	public bool IsToolOn {
		set {
			// Setting the same value returns early, so a snap in progress is left untouched.
			if (m_isToolOn == value) {
				return;
			}
			// A real switch drops the pending second click, both chosen connectivities and
			// multi-point mode, and leaving multi-point mode also clears the cached From distance.
			IsSecondClick = false;
			m_isToolOn = value;
			if (m_isToolOn) {
				this.SetState(SBButtonColor.State.Pressed, false);
			}
			else {
				this.SetState(SBButtonColor.State.Normal, false);
			}
			FromConnectivity = ToConnectivity = null;
			IsMultiPointConnect = false;
		}
		get {
			return m_isToolOn;
		}
	}

	public static ToolBar_SnapTool Current;

	private IActionPaletteService _actionPaletteService;
	private BelleMexWrapper _belleMexWrapper;
	private Preferences _preferences;
	private SelectionManager _selectionManager;
	private IBrickConnectivityService _brickConnectivityService;

	private BoxCollider boxCollider;
	private SBButton button;
	private SBButtonColor buttonColor;
	private bool isPressed;
	private float m_FromConnDistance = -1.0f;
	private bool m_IsHingeable;
	private bool m_IsMultiPointConnect;
	private bool m_isToolOn;

	[Inject]
	public void Init(
		IActionPaletteService actionPaletteService,
		Preferences preferences,
		SelectionManager selectionManager,
		BelleMexWrapper belleMexWrapper,
		IBrickConnectivityService brickConnectivityService
	)
	{
		_actionPaletteService = actionPaletteService;
		_preferences = preferences;
		_selectionManager = selectionManager;
		_belleMexWrapper = belleMexWrapper;
		_brickConnectivityService = brickConnectivityService;
	}

	/// <summary>
	/// Disabled turns the collider off so that no hover or press arrives, and isPressed lets
	/// OnHover leave the pressed look alone.
	/// </summary>
	private void SetState(SBButtonColor.State state, bool immediate) {
		if (state == SBButtonColor.State.Disabled) {
			this.boxCollider.enabled = false;
		}
		else {
			this.boxCollider.enabled = true;
		}
		this.button.SetState(state, immediate);
		this.buttonColor.SetState(state, immediate);
		if (state == SBButtonColor.State.Pressed) {
			this.isPressed = true;
		}
		else {
			this.isPressed = false;
		}
	}
	private void OnHover(bool isOver) {
		if (!isPressed && boxCollider.enabled) {
			SBButtonColor.State state;
			if (isOver) {
				state = SBButtonColor.State.Hover;
				this.SetState(state, false);
			}
			else {
				state = SBButtonColor.State.Normal;
				this.SetState(state, false);
			}
		}
	}
	/// <summary>
	/// A release counts as a click only if the touch still belongs to this object and, with a
	/// mouse, the pointer is still over it; other control schemes never produce a click.
	/// </summary>
	private void OnPress(bool isPressed) {
		if (isPressed) {
			this.SetState(SBButtonColor.State.Pressed, false);
		}
		else if (UICamera.currentTouch.current == this.gameObject) {
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
				this.OnClickItem();
			}
			else if ((UICamera.currentScheme == UICamera.ControlScheme.Mouse) && (UICamera.hoveredObject == this.gameObject))
				this.OnClickItem();
		}
	}
	public bool PerformSnap ()
	{
		bool result = false;
		// The result is true whenever both ends are set, even if the connection test below fails
		// and nothing moves.
		if (FromConnectivity != null && this.ToConnectivity != null) {
			result = true;
			ConnectivityTestResult connectivityTestResult = new ConnectivityTestResult ();
			if (IsMultiPointConnect) {
				// Before the two-point join, the parts at the hinge are rotated so the spacing of
				// the From points can approach ToConnDistance.
				if (IsHingeable) {
					// Both From points, taken relative to the hinge and flattened onto the plane
					// across its axis, give the two radii and the current angle between the
					// points.
					Vector3 temp = Vector3.ProjectOnPlane (ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset - ToolBar_SnapTool.Current.HingeableConn.Position,
					                                       HingeableConn.DirectionVector);
					Vector3 temp1 = Vector3.ProjectOnPlane (ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position + ToolBar_SnapTool.Current.FromOffset_SecondPoint - ToolBar_SnapTool.Current.HingeableConn.Position,
					                                        HingeableConn.DirectionVector);
					float angleBetweenPoints = Vector3.SignedAngle (temp, temp1, HingeableConn.DirectionVector);
					// Law of cosines: with radii a and b and wanted chord c, the angle is
					// acos((a²+b²-c²)/2ab); e.g. a=b=1, c=√2 gives 90°. If c cannot be reached,
					// the argument is clamped to [-1,1] so the nearest reachable angle is used.
					float cosArg = (Mathf.Pow (temp.magnitude, 2) + Mathf.Pow (temp1.magnitude, 2) - Mathf.Pow (ToConnDistance, 2)) / (2 * temp.magnitude * temp1.magnitude);
					// A zero radius makes the quotient NaN or infinite, and using
					// |angleBetweenPoints| then sets finalAngle to zero below; for example, -40
					// gives 40 + (-40) = 0, so nothing rotates.
					float angle = (float.IsNaN (cosArg) || float.IsInfinity (cosArg)) ? Mathf.Abs (angleBetweenPoints) : Mathf.Acos (Mathf.Clamp (cosArg, -1.0f, 1.0f)) * Mathf.Rad2Deg;
					float finalAngle = 0;
					// finalAngle is the signed gap between the current and target angles: a
					// current angle of -30 with a target of 90 gives 60, while +30 gives -60.
					if (angleBetweenPoints < 0) {
						finalAngle = angle + angleBetweenPoints;
					}
					else {
						finalAngle = -angle + angleBetweenPoints;
					} 
					List<LDrawPart> list = new List<LDrawPart> (GlobalConnectivityManager.Instance.getConnectedPartsForRotation (HingeableConn));
					// When the parts to rotate include the From part, the sign is reversed before
					// rotateBricks receives -finalAngle.
					if (list.Contains (FromConnectivity.ParentTransformable as LDrawPart)) {
						finalAngle *= -1;
					}
					this._belleMexWrapper.rotateBricks (list, HingeableConn.DirectionVector,
					                              -finalAngle,
					                              HingeableConn.Position, true);
					
					// The rotation moved the From points, so their orientation data and the cached
					// distance are refreshed before the transform is computed.
					FromConnectivity.UpdateConnectivityOrientationInfo ();
					FromConnectivity_SecondPoint.UpdateConnectivityOrientationInfo ();
					m_FromConnDistance = -1.0f;
				}
				connectivityTestResult = this.FromConnectivity.GetTransformMatrixForConnection (this.ToConnectivity,
				                                                                                this.FromOffset, this.ToOffset, this.FromConnectivity_SecondPoint, this.ToConnectivity_SecondPoint, this.FromOffset_SecondPoint, this.ToOffset_SecondPoint
				);
			}
			else {
				// A To connectivity of zero length is connected without offsets.
				if (this.ToConnectivity.Length != 0) {
					connectivityTestResult = this.FromConnectivity.GetTransformMatrixForConnection (this.ToConnectivity,
					                                                                                this.FromOffset, this.ToOffset);
				}
				else {
					connectivityTestResult = this.FromConnectivity.GetTransformMatrixForConnection (this.ToConnectivity);
				}
			}
			// Only a successful test moves the selection, after which the selection manager is
			// notified of the dragging-state change.
			if (connectivityTestResult.IsSuccess) {
				_belleMexWrapper.translateSelectingBricks (this.FromPart, connectivityTestResult.NewTransform, true);
				_selectionManager.NotifyonChangeDraggingState ();
			}
		}
		return result;
	}
	
	/// <summary>
	/// Set up required information
	/// </summary>
	private void getComponents() {
		this.button = this.GetComponent<SBButton>();
		this.buttonColor = this.GetComponent<SBButtonColor>();
		this.boxCollider = this.GetComponent<BoxCollider>();
	}

	// Click on Snap tool
	private void OnClickItem() {
		// IsToolOn is set first, so if HandleChangedToolMode then receives ConnectTool, the setter
		// sees no change.
		this.IsToolOn = true;
		this._preferences.BelleMexConfig.ToolMode = ToolModeT.ConnectTool;
	}

	void handleSelectingBrickChanged ()
	{
		IsCheckedHingeable = false;
		// An empty selection also drops the pending second click.
		if (this._selectionManager.SelectingCount == 0) {
			this.IsSecondClick = false;
		}
	}


	private void Start() {
		this.getComponents ();
		this._preferences.BelleMexConfig.onChangedToolMode += this.HandleChangedToolMode;
		EventDelegate.Add (this._selectionManager.onChanged, new EventDelegate.Callback (this.handleSelectingBrickChanged));
		Current = this;
	}

	private void OnDestroy() {
		this._preferences.BelleMexConfig.onChangedToolMode -= this.HandleChangedToolMode;
		EventDelegate.Remove (this._selectionManager.onChanged, new EventDelegate.Callback (this.handleSelectingBrickChanged));
	}

	void HandleChangedToolMode(ToolModeT changedToolMode) {
		// Any mode other than ConnectTool turns the tool off and clears its state, and turning it
		// on closes all action palettes.
		IsToolOn = (changedToolMode == ToolModeT.ConnectTool);
		if (IsToolOn) {
			this._actionPaletteService.DestroyAllActionPalettes ();
		}
	}

	private ICollection<IConnectivity> getRotatibleConnectivities() {
		if (this._selectionManager.SelectingCount == 0){
			return new List<IConnectivity>();
		}

		// A selection is considered only if its count equals the number of parts connected to its
		// first part; otherwise there are no candidates.
		if (this._selectionManager.SelectingCount != GlobalConnectivityManager.Instance.getConnectedParts (this._selectionManager.SelectingList [0]).Count) {
			return new List<IConnectivity> (); 
		}
		Dictionary<IConnectivity, ICollection<IConnectivity>> dic = new Dictionary<IConnectivity, ICollection<IConnectivity>>();

		// The candidates are each axle hole, hinge connector or axle pin, and each stud and
		// anti-stud matrix item, that has directly connected connectivities; only the dictionary
		// keys are used later.
		foreach (var part in this._selectionManager.SelectingList) {
			this._brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);
			
			// Find the connectivities connected to the selecting bricks
			foreach (Studio.Connectivity.Connectivity currentConnectivity in part.CachedConnectivityList) {
				if (currentConnectivity.ConnectivityType == ConnectivityType.AXLE_HOLE || currentConnectivity.ConnectivityType == ConnectivityType.HINGE_CONNECTOR || currentConnectivity.ConnectivityType == ConnectivityType.AXLE_PIN) {
					var con = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesOfSelectingBricks (currentConnectivity);
					if (con != null && con.Count != 0) {
						dic.Add (currentConnectivity, con);
					}
				}
			}
			
			// Find every stud matrix items connected to the selecting bricks
			foreach (MatrixItem currentConnectivity in part.CachedStudMatrixItemList) {
				var con = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesOfSelectingBricks (currentConnectivity);
				if (con != null && con.Count != 0) {
					dic.Add (currentConnectivity, con);
				}
			}
			
			// Find every antistud matrix items connected to the selecting bricks
			foreach (MatrixItem currentConnectivity in part.CachedAntiStudMatrixItemList) {
				var con = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesOfSelectingBricks (currentConnectivity);
				if (con != null && con.Count != 0) {
					dic.Add (currentConnectivity, con);
				}
			}
		}

		// Check if the connected connectivity also belongs to selecting bricks
		HashSet<IConnectivity> temp = new HashSet<IConnectivity> ();
		foreach (var con in dic.Keys) {
			// Drops any candidate whose rotation would move exactly as many parts as are selected.
			if (GlobalConnectivityManager.Instance.getConnectedPartsForRotation (con).Count == this._selectionManager.SelectingCount)
				temp.Add (con);
		}
		foreach (var con in temp) {
			dic.Remove (con);
		}
		temp.Clear ();

		// If there is still more than one connectivity in dic, select one which is not orthogonally connected with From Connectivity
		if (dic.Keys.Count > 1) {
			// Drops a candidate when either From point lies within 0.01 of it, or when the
			// direction to that point is nearly parallel to its axis (|dot| ≥ 0.999), since such
			// an axis cannot swing the point. Both From points must be set at this step.
			foreach (var toConnectivity in dic.Keys) {
				var toCon1 = FromConnectivity.Position - toConnectivity.Position;
				var toCon2 = FromConnectivity_SecondPoint.Position - toConnectivity.Position;
				if (!(toCon1.magnitude > 0.01f && Mathf.Abs (Vector3.Dot (toCon1.normalized, toConnectivity.DirectionVector)) < 0.999f  &&
				    toCon2.magnitude > 0.01f && Mathf.Abs (Vector3.Dot (toCon2.normalized, toConnectivity.DirectionVector)) < 0.999f)){
					temp.Add (toConnectivity);
				}
			}
		}
		foreach (var toConnectivity in temp) {
			dic.Remove (toConnectivity);
		}
		temp.Clear ();
		
		// If there is still more than one connectivity in dic, select one which is orthogonally connected with From Connectivity
		if (dic.Keys.Count > 1) {
			IConnectivity replacement = null;
			foreach (var toConnectivity in dic.Keys) {
				// The first candidate is the reference. A later one is dropped if it is within
				// 0.01 of the reference, or if its axis is nearly parallel and its offset along
				// the reference axis is at least 0.999, for example a parallel hinge one unit
				// along that axis.
				if (replacement == null) {
					replacement = toConnectivity;
				}
				else if (!((replacement.Position - toConnectivity.Position).magnitude > 0.01f) || 
				       (!(Mathf.Abs(Vector3.Dot (replacement.DirectionVector, toConnectivity.DirectionVector)) < 0.999f) && !(Mathf.Abs(Vector3.Dot (replacement.Position - toConnectivity.Position, replacement.DirectionVector)) < 0.999f))
				       ){
					temp.Add (toConnectivity);
				}
			}
		}
		foreach (var toConnectivity in temp) {
			dic.Remove (toConnectivity);
		}
		temp.Clear ();
		
		// Select the connectivity only if there is only one connectivity left in the dic
		if (dic.Keys.Count == 1) {
			foreach (var toConnectivity in dic.Keys) {
				this.HingeableConn = toConnectivity;
				break;
			}
		}
		
		return dic.Keys;
	}
}
