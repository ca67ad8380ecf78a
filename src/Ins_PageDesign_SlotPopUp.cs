/*
 * Disables alignment menu items of this slot pop-up at Start, based on the slot currently selected
 * in the page view.
 */
using UnityEngine;

public class Ins_PageDesign_SlotPopUp : MonoBehaviour
{
	[SerializeField]
	private SBMenuItem _alignToPreviousStepImageMenuItem;
	
	[SerializeField]
	private SBMenuItem _alignToCurrentStepCenterMenuItem;
	
	void Start()
	{
		Ins_PageDesign_SlotItemMeta slot = Ins_PageDesign_PageView.Current.SelectingSlotMeta;
		// A null selection makes this test false, so the else branch disables both items.
		if (slot?.IsForStep == true)
		{
			// If can't snap in previous step, disable
			if (slot.SlotData.StepItemData.CanSnapinToPrevStepPreview() == null)
			{
				_alignToPreviousStepImageMenuItem.disable();
			}
		}
		else
		{
			_alignToPreviousStepImageMenuItem.disable();
			_alignToCurrentStepCenterMenuItem.disable();
		}
	}
}
