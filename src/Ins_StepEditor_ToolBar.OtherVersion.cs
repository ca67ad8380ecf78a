/*
 * Wires the toolbar's zoom in and zoom out buttons in Start to whichever step editor viewport is
 * current at click time.
 */
using UnityEngine;

public class Ins_StepEditor_ToolBar : MonoBehaviour {

	[SerializeField]
	private SBButton button_ZoomIn;

	[SerializeField]
	private SBButton button_ZoomOut;

	void InitEventHandler()
	{
		EventDelegate.Add(button_ZoomIn.onClick, delegate ()
		{
			Ins_StepEditor_Viewport.Current.zoomIn();
		});

		EventDelegate.Add(button_ZoomOut.onClick, delegate ()
		{
			Ins_StepEditor_Viewport.Current.zoomOut();
		});
	}

	// Use this for initialization
	void Start () {

		InitEventHandler();

	}
	
}
