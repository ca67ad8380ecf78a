/*
 * Opens the admin window when this toolbar button is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ToolBar_Admin : MonoBehaviour {
	void OnClick() {
		AdminWindow.Instantiate ();
	}
}
