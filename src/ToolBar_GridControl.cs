/*
 * Puts the SBButtonColor on this object into its Normal look once at start, without an immediate
 * transition.
 */
using UnityEngine;
using Studio.Connectivity;

public class ToolBar_GridControl : MonoBehaviour {
    // Use this for initialization
    void Start() {
		updateIcons();
    }

	private void updateIcons(){
		SBButtonColor buttonColor = GetComponent<SBButtonColor>();
		buttonColor.SetState(SBButtonColor.State.Normal, false);
	}
}
