/*
 * Adds an empty step after the current one whenever the child Container is clicked; both OnClick
 * overloads do the same thing.
 */
using UnityEngine;

public class StepList_AddStep : MonoBehaviour {

    private void OnClick(){
        BelleMexWrapper.Instance.addEmptyStepAfterTheCurrentStep();
    }

    private void OnClick(GameObject obj) {
        BelleMexWrapper.Instance.addEmptyStepAfterTheCurrentStep();
    }

    void Start () {
        transform.Find("Container").GetComponent<UIEventListener>().onClick += OnClick;
    }
}
