/*
 * At Start, disables and greys out the "Align to Previous Step Image" entry, found by GameObject
 * name, when the selected step item cannot snap into the previous step's preview.
 */
using UnityEngine;
using Studio.Application;

public class Ins_StepPreview_PopUp : MonoBehaviour
{
	void Start()
	{
		UIFlow flow = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
		// If can't snap in previous step, disable the item
		if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData.CanSnapinToPrevStepPreview() == null)
		{
			foreach (Transform t in flow.GetChildList())
			{
				// Grey it out
				if (t.name.Equals("Align to Previous Step Image"))
				{
					t.transform.GetComponent<SBButton>().isEnabled = false;
					t.transform.Find("name").GetComponent<UILabel>().color = new Color(1, 1, 1, 0.5f);
				}
			}
		}
	}
}
