/*
 * Sets the reference-image submenu items once in Start. Overlay follows the first selected
 * ReferenceImage. Lock and Scale depend on the first selectable of any type, and Lock shows that
 * selectable's locked state.
 */
using System.Linq;
using Studio.DataModel.Model;
using UnityEngine;

public class PopUpForViewport_ReferenceImageSubMenu : MonoBehaviour
{
	[SerializeField]
	SBMenuItem_Style4 _lockMenuItem;

	[SerializeField]
	SBMenuItem_Style4 _overlayMenuItem;

	[SerializeField]
	SBMenuItem_Style4 _scaleMenuItem;

	void Start()
	{
		var refImage = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>().FirstOrDefault();
		SBButton sbButton = _overlayMenuItem.GetComponent<SBButton>();
		if (refImage == null)
		{
			_overlayMenuItem.disable();
			sbButton.IsChecked = false;
		}
		else
		{
			sbButton.IsChecked = refImage.IsOverlay;
		}

		var refImage2 = SelectionManager.Instance.SelectingListSelectables.FirstOrDefault();
		SBButton sbButton2 = _lockMenuItem.GetComponent<SBButton>();
		if (refImage2 == null)
		{
			_lockMenuItem.disable();
			sbButton2.IsChecked = false;
		}
		else
		{
			sbButton2.IsChecked = refImage2.IsLocked;
		}

		// Scale shares Lock's condition: it is disabled only when no selectable is selected.
		if (refImage2 == null)
		{
			_scaleMenuItem.disable();
		}
	}
}
