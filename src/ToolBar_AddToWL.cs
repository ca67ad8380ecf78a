/*
 * Forwards a toolbar click to the menu handler's Add to Wanted List command.
 */
using UnityEngine;

public class ToolBar_AddToWL : MonoBehaviour {

	void OnClick() {
		if (MenuHandler.Current != null) {
			MenuHandler.Current.handleMenuSelection ("Add to Wanted List", null, false);
		}
	}

}
