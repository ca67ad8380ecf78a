/*
 * Creates an EmptyPanel instance from a prefab loaded once and cached. The instance goes under
 * PanelForOverlay when that object exists, with the given panel depth.
 */
using UnityEngine;

public class EmptyPanel : MonoBehaviour {

	static GameObject _prefab = null;

	static public GameObject Instantiate(int depth = 0) {
		if (_prefab == null) {
			_prefab = Resources.Load("UI Elements/EmptyPanel") as GameObject;
		}

		GameObject emptyPanel = GameObject.Instantiate(_prefab);


		//add to the panel for overlay on the canvas.
		GameObject panel = null;
		panel = GameObject.Find("PanelForOverlay");
		if (panel != null) {
			emptyPanel.transform.SetParent(panel.transform);
		}
		emptyPanel.transform.localScale = Vector3.one;
		emptyPanel.transform.localPosition = Vector3.zero;
		emptyPanel.GetComponent<UIPanel>().depth = depth;
		return emptyPanel;
	}




}
