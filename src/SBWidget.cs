using UnityEngine;

/// <summary>
/// Empty component; it adds nothing beyond its presence on a game object.
/// </summary>
public class SBWidget : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
