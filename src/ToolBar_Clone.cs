/*
 * Toolbar button for the clone tool. A click sets IsCloneOn and switches the preferences' tool
 * mode to Clone. Tool-mode change events then reach HandleChangeToolMode, which syncs the button
 * state and, for Clone, calls PerformClone to paste a copy and start dragging it. SetState keeps
 * the collider and the pressed flag in step with the button's look. Start relies on the
 * dependencies that Init supplies.
 */
using UnityEngine;
using Zenject;

public class ToolBar_Clone : MonoBehaviour {

	public static ToolBar_Clone Current;


	private BoxCollider boxCollider;
	private SBButton button;

	private bool isPressed;

	private bool m_isCloneOn;

	private Preferences _preferences;
	private BelleMex _belleMex;
	private SelectionManager _selectionManager;
	private Script.Supports.IBuildModeCopyNPasteService _buildModeCopyNPasteService;

	/// <summary>
	/// Setting the same value does nothing. A real change shows the button as pressed or normal.
	/// </summary>
	public bool IsCloneOn{ 
		get {
			return m_isCloneOn;
		}
		set {
			if (m_isCloneOn == value) {
				return;
			}
			m_isCloneOn = value;
			if (m_isCloneOn) {
				SetState (SBButtonColor.State.Pressed, false);
			} else {
				SetState (SBButtonColor.State.Normal, false);
			}
		}
	}


	/// <summary>
	/// A Disabled state turns off the collider, so the button gets no input. isPressed records the
	/// Pressed state for OnHover.
	/// </summary>
	private void SetState (SBButtonColor.State state, bool immediate) {
		if (state == SBButtonColor.State.Disabled) {
			boxCollider.enabled = false;		
		} else {
			boxCollider.enabled = true;
		}
		button.SetState (state, immediate);
		if (state == SBButtonColor.State.Pressed) {
			isPressed = true;
		} else {
			isPressed = false;
		}
	}

	/// <summary>
	/// Hover is ignored while the button is pressed or disabled, so the pressed look is kept.
	/// </summary>
	void OnHover (bool isOver) {
		if (isPressed == true) {
			return;
		}
		if (boxCollider.enabled == false) {
			return;
		}
		SetState (isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
	}

	/// <summary>
	/// A release counts as a click only on this object. The mouse scheme also requires it to still
	/// be hovered, while the controller scheme does not.
	/// </summary>
	void OnPress (bool isPressed) {
		if (isPressed == true) {
			SetState (SBButtonColor.State.Pressed, false);
		}
		else{ 
			if(UICamera.currentTouch.current==this.gameObject){
				if(UICamera.currentScheme==UICamera.ControlScheme.Controller){
					OnClickItem ();
				}
				else if(UICamera.currentScheme==UICamera.ControlScheme.Mouse  && UICamera.hoveredObject==this.gameObject){
					OnClickItem ();
				}
			}
		}
	}


	private void getComponents () {
		button = GetComponent<SBButton> ();
		boxCollider = GetComponent<BoxCollider> ();
	}

	private void OnClickItem () {
		IsCloneOn = true;
		// Setting the mode to Clone leads to PerformClone through HandleChangeToolMode when
		// onChangedToolMode fires.
		_preferences.BelleMexConfig.ToolMode = ToolModeT.Clone;
	}

	/// <summary>
	/// Does nothing with an empty selection. After a successful paste, the first selected brick
	/// becomes the dragged brick, both the start-hit and pointing positions become the selection
	/// centre, and the flags mark a drag started by a paste.
	/// </summary>
	public void PerformClone() {
		if (_selectionManager.SelectingCount == 0) {
			return;
		}

		if (_buildModeCopyNPasteService.ClonePaste()) {
			_selectionManager.DraggingBrick = _selectionManager.SelectingList [0];
			_selectionManager.StartHitPosInWorld = _selectionManager.CenterOfSelectingList;
			_selectionManager.StartBrickPosInWorld = _selectionManager.DraggingBrick.Position;
			_selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld;
			_selectionManager.IsOnDraggingBrick = true;
			_selectionManager.IsOnDraggingBrickByPaste = true;
		}
	}

	private void HandleChangeToolMode (ToolModeT changedToolMode) {
		// Any mode other than Clone clears the clone state.
		IsCloneOn = (changedToolMode == ToolModeT.Clone);
		if (IsCloneOn == true) {
			PerformClone ();
		}
	}

	private void OnDestroy () {
		_preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
	}


	private void Start () {
		getComponents ();
		_preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
		Current = this;
	}

	[Inject]
	public void Init(
		Preferences preferences,
		BelleMex belleMex,
		SelectionManager selectionManager,
		Script.Supports.IBuildModeCopyNPasteService buildModeCopyNPasteService
	) {
		_preferences = preferences;
		_belleMex = belleMex;
		_selectionManager = selectionManager;
		_buildModeCopyNPasteService = buildModeCopyNPasteService;
	}
}
