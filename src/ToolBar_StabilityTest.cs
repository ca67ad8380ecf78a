/*
 * Provides a toolbar button that starts or stops the stability simulation and mirrors its state. A
 * click passes the request to MenuHandler, and StabilitySimulator.onChanged then drives
 * HandleStabilityTestStateChanged. While the simulation runs, that handler shows the button as
 * pressed and listens for file loading, modification and active-model changes, each of which
 * terminates the simulation. Start fetches the components SetState needs and subscribes to
 * onChanged, while OnDestroy unsubscribes and ends the simulation.
 */
using Zenject;
using UnityEngine;

public class ToolBar_StabilityTest : MonoBehaviour {
	private Zenject.SignalBus _signalBus;

	private BoxCollider boxCollider;
	private SBButton button;
	private bool isPressed;

	/// <summary>
	/// Disabled also turns off the collider, and isPressed keeps OnHover from replacing the pressed
	/// look.
	/// </summary>
	private void SetState(SBButtonColor.State state, bool immediate) {
		if (state == SBButtonColor.State.Disabled) {
			this.boxCollider.enabled = false;
		} else {
			this.boxCollider.enabled = true;
		}
		this.button.SetState(state, immediate);
		if (state == SBButtonColor.State.Pressed) {
			this.isPressed = true;
		} else {
			this.isPressed = false;
		}
	}
	private void OnHover(bool isOver) {
		if (!this.isPressed && this.boxCollider.enabled) {
			SBButtonColor.State state;
			if (isOver) {
				state = SBButtonColor.State.Hover;
			} else {
				state = SBButtonColor.State.Normal;
			}
			this.SetState(state, false);
		}
	}
	/// <summary>
	/// A release counts as a click only while the touch still belongs to this object and, for the
	/// mouse, the pointer is still over it.
	/// </summary>
	private void OnPress(bool isPressed) {
		if (isPressed) {
			this.SetState(SBButtonColor.State.Pressed, false);
		} else if (UICamera.currentTouch.current == base.gameObject) {
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
				this.OnClickItem();
			} else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == base.gameObject) {
				this.OnClickItem();
			}
		}
	}

	/// <summary>
	/// Set up required information
	/// </summary>
	private void getComponents() {
		this.button = base.GetComponent<SBButton>();
		this.boxCollider = base.GetComponent<BoxCollider>();
	}

	/// <summary>
	/// This function is raised when user clicks the button
	/// This function will toggle the stability test
	/// </summary>
	private void OnClickItem() {
		// The button's look is not changed here; it changes only when StabilitySimulator.onChanged
		// arrives.
		MenuHandler.Current.HandleStabilityTest(0, null); 
	}

	private void HandleStabilityTestStateChanged() {
		if (StabilitySimulator.Instance.IsSimulationOn) {
			this.SetState(SBButtonColor.State.Pressed, false);
			this.AddEventListener();
		}
		else {
			this.SetState(SBButtonColor.State.Normal, false);
			this.ReleaseEventListener();
		}
	}

	private void AddEventListener() {
		// Unsubscribing first keeps a single FileLoadingSignal subscription when the simulation is
		// reported on more than once.
		_signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileLoadingSignal>(this.HandleReleaseStabilityTest);
		_signalBus.Subscribe<Studio.Application.Signals.FileState.FileLoadingSignal>(this.HandleReleaseStabilityTest);
		LDrawFile lDrawFile = Script.Services.LoadedFileService.Instance.LoadedFile;
		if (lDrawFile != null) {
			lDrawFile.OnModified += this.HandleReleaseStabilityTest;
			lDrawFile.OnActiveModelChanged += this.HandleReleaseStabilityTest;
		}
	}

	private void ReleaseEventListener() {
		_signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileLoadingSignal>(this.HandleReleaseStabilityTest);
		if (Script.Services.LoadedFileService.Instance.LoadedFile != null) {
			Script.Services.LoadedFileService.Instance.LoadedFile.OnModified -= this.HandleReleaseStabilityTest;
			Script.Services.LoadedFileService.Instance.LoadedFile.OnActiveModelChanged -= this.HandleReleaseStabilityTest;
		}
	}
	private void HandleReleaseStabilityTest()
	{
		StabilitySimulator.Instance.TerminateSimulation ();
	}

	private void OnDestroy()
	{
		StabilitySimulator.onChanged -= this.HandleStabilityTestStateChanged;
		// Destroying the button also ends the simulation.
		StabilitySimulator.Instance.TerminateSimulation ();
	}

	private void Start ()
	{
		this.getComponents();
		StabilitySimulator.onChanged += this.HandleStabilityTestStateChanged;
	}

	[Inject]
	private void Init(
		SignalBus signalBus
	) {
		_signalBus = signalBus;
	}
}
