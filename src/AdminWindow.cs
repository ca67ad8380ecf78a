/*
 * Opens a draggable admin window with one button that walks every entry in PartInfoService's
 * mapping. For each part it asks IBrickMetaInfoService for the meta info, and asks for a price for
 * the first available color when the part has any colors. Instantiate builds and places the
 * window, Start hooks up the button, and a click starts a coroutine that handles one part per
 * frame.
 */
using System.Collections;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using UnityEngine;

	
public class AdminWindow : MonoBehaviour
{
	private bool isAlreadyStartUpdate;

	public static AdminWindow Instantiate()
	{
		GameObject prefObj = (GameObject)Resources.Load("AdminWindow");
		GameObject windowObject = GameObject.Instantiate(prefObj);
		
		// GameObject.Find must return the overlay panel here; if it is absent, the .transform
		// access throws.
		windowObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		windowObject.transform.localScale = Vector3.one;
		windowObject.transform.localPosition = Vector3.zero;
		// Dragging works through the Title child and stays inside the first UIRoot's panel.
		UIDragObject uiDragObject = windowObject.transform.Find ("Title").GetComponent<UIDragObject>();
		uiDragObject.restrictWithinPanel = true;
		uiDragObject.contentRect = windowObject.GetComponent<UIWidget>();
		uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		
		return windowObject.GetComponent<AdminWindow>();
	}

	void OnHandleClickUpdateBrickMetaInfo (GameObject obj)
	{
		// The flag is set here and is cleared by the coroutine as its first step.
		if (isAlreadyStartUpdate) {
			return;
		}
		isAlreadyStartUpdate = true;
		// The coroutine is started by name, so renaming updateBrickMetaInfo_CO without changing
		// this string stops the update from running.
		StartCoroutine ("updateBrickMetaInfo_CO");
	}

	IEnumerator updateBrickMetaInfo_CO() {
		isAlreadyStartUpdate = false;
		foreach(var partInfo in PartInfoService.Instance.mappingMap.Values) {
			NGUIDebug.Log(partInfo.BLItemNo);
			BrickMetaInfo brickMetaInfo = IBrickMetaInfoService.Instance.GetMetaInfo(partInfo.BLItemNo);
			if (brickMetaInfo.AvailableColors != null && brickMetaInfo.AvailableColors.Length != 0) {
				IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(partInfo.BLItemNo, brickMetaInfo.AvailableColors[0].ColorId);
			}
			// Yielding null after each part spreads the requests over frames, one part per frame.
			yield return null;
		}
		NGUIDebug.Log("done");
	}

	void initEventHandler ()
	{
		transform.Find ("Contents").Find ("UpdateMetaInfo").GetComponent<UIEventListener> ().onClick = OnHandleClickUpdateBrickMetaInfo;
	}

	// Use this for initialization
	void Start ()
	{
		initEventHandler ();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
