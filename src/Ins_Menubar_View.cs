/*
 * Relabels the navigator and inspector items Show or Hide to match each panel's IsHide flag,
 * checking every frame. Start runs Update once so the labels are right before the first frame.
 */
using UnityEngine;

public class Ins_Menubar_View : MonoBehaviour 
{
	SBMenuItem_Style6 navigator , inspector , preview;
	void Start() 
	{
		Transform flowItems = this.transform.Find("FlowLayout");
		navigator = flowItems.Find("Navigator").GetComponent<SBMenuItem_Style6>();
		inspector = flowItems.Find("Inspector").GetComponent<SBMenuItem_Style6>();
		preview = flowItems.Find("Preview").GetComponent<SBMenuItem_Style6>();

		Update();
	}

	void Update() 
	{
		// Both panels must exist; otherwise neither label changes.
		if (Ins_PageDesign_Navigator.Current == null || Ins_PageDesign_Properties.current == null)
			return;

		if(Ins_PageDesign_Navigator.Current.IsHide)
		{
			navigator.OriginalText = "Show Navigator";
		}
		else
		{
			navigator.OriginalText = "Hide Navigator";
		}

		if(Ins_PageDesign_Properties.current.IsHide)
		{
			inspector.OriginalText = "Show Inspector";
		}
		else
		{
			inspector.OriginalText = "Hide Inspector";
		}
	}
}
