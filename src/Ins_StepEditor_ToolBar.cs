using UnityEngine;

//This script is for the upper tool bar above the animation play control bar
public class Ins_StepEditor_ToolBar : MonoBehaviour {
	
	[SerializeField] SBButton button_ZoomIn;
	[SerializeField] SBButton button_ZoomOut;


	private void InitEventHandler() {
		EventDelegate.Add(button_ZoomIn.onClick, () => {
			// Zoom is forwarded to the current viewport, so one must exist when a button is
			// clicked.
			Ins_StepEditor_Viewport.Current.zoomIn();
		});
		EventDelegate.Add(button_ZoomOut.onClick, () => {
			Ins_StepEditor_Viewport.Current.zoomOut();
		});
	}

	void Start () {
		InitEventHandler();
	}	
}
