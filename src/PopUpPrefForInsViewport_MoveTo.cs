/*
 * Enables this popup's Move To item at Start only when at least one part is selected.
 */
using UnityEngine;

public class PopUpPrefForInsViewport_MoveTo : MonoBehaviour {

    SBMenuItem_Style4 menuItem_MoveToStep;
    private void Start() {
        menuItem_MoveToStep = transform.Find("FlowLayout").Find("MoveTo").GetComponent<SBMenuItem_Style4>();
        if (SelectionManager.Instance.SelectingCount == 0) {
            menuItem_MoveToStep.IsDisable = true;
        }
        else {
            menuItem_MoveToStep.IsDisable = false;
        }
    }
}
