using UnityEngine;

/// <summary>
/// Placeholder component; its handlers are empty.
/// </summary>
public class BrickInfo_PointingBrickView : MonoBehaviour {
	void initEventHandler(){
	}
	
	void getComponents(){
	}
	
	// Use this for initialization
	void Start () {
		getComponents ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
