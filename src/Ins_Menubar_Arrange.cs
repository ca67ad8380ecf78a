/*
 * Keeps the four arrange items enabled only while the current page view has a selected component
 * depth controller. Start finds them under FlowLayout and marks them disabled, and Update then
 * enables or disables all four together each frame.
 */
using UnityEngine;

public class Ins_Menubar_Arrange : MonoBehaviour 
{	
	SBMenuItem_Style6 bringForward , bringToFront , sendBackward , sendToBack;

	void Start() 
	{
		var flowItems = this.transform.Find("FlowLayout");
		bringForward = flowItems.Find("Bring Forward").GetComponent<SBMenuItem_Style6>();
		bringToFront = flowItems.Find("Bring to Front").GetComponent<SBMenuItem_Style6>();
		sendBackward = flowItems.Find("Send Backward").GetComponent<SBMenuItem_Style6>();
		sendToBack = flowItems.Find("Send to Back").GetComponent<SBMenuItem_Style6>();


		bringForward.IsDisable = true;
		bringToFront.IsDisable = true;
		sendBackward.IsDisable = true;
		sendToBack.IsDisable = true;
	}

	void Update() 
	{
        // With no page view the items keep their last state, which is disabled until a page view
        // has appeared.
        if ( Ins_PageDesign_PageView.Current == null)
        {
            return;
        }

		if(Ins_PageDesign_PageView.Current.SelectingComponentDepthController == null)	// Nothing is selected
		{
			bringForward.disable();
			bringToFront.disable();
			sendBackward.disable();
			sendToBack.disable();
		}
		else
		{
			bringForward.enable();
			bringToFront.enable();
			sendBackward.enable();
			sendToBack.enable();
		}
	}
}
