/*
 * Shows "Flexing <model name>: <description>" for the single selected part, and refreshes that
 * text whenever FlexibleBrickManager raises Activated or Deactivated. Awake finds the "BrickInfo"
 * child label first and then subscribes, so the label is known before the first event arrives.
 */
using UnityEngine;

public class BrickInfo_FlexibleElementSelectionView : MonoBehaviour {

	private UILabel labelBrickInfo;

	void getComponents(){
		labelBrickInfo = transform.Find ("BrickInfo").GetComponent<UILabel> ();
	}

	void initEventHandler(){
		FlexibleBrickManager.Instance.Activated += changeInfo;
		FlexibleBrickManager.Instance.Deactivated += changeInfo;
	}

	// Use this for initialization
	void Awake () {
		getComponents ();
		initEventHandler ();
	}

	void Start(){

	}

	void Destory(){
		FlexibleBrickManager.Instance.Activated -= changeInfo;
		FlexibleBrickManager.Instance.Deactivated -= changeInfo;
	}

	private string strBricksInfo = "";
	public void changeInfo()
	{
		var part = SelectionManager.Instance.HeaderBrick;
		if (labelBrickInfo != null) {
			getInfo ();
			labelBrickInfo.text = strBricksInfo;
		}
	}

	void getInfo(){
		// With no part or several parts selected, the previous text is written to the label again
		// unchanged.
		if (SelectionManager.Instance.SelectingList.Count != 1) {
			return;
		}
		strBricksInfo = "Flexing " + SelectionManager.Instance.SelectingList [0].Model.ModelName + ": " +
			SelectionManager.Instance.SelectingList [0].Model.Description;
	}
}
