/*
 * Sets the enabled state of the Hide, Show and Move To items of a step-list part popup from the
 * selection when the popup starts.
 */
using UnityEngine;

public class PopUpListForStepListPartItem : MonoBehaviour {

    private SBMenuItem_Style3 menuItem_Hide, menuItem_Show;
    private SBMenuItem_Style4 menuItem_MoveToStep;

    private void Start() {
        menuItem_Hide = transform.Find("FlowLayout").Find("Hide").GetComponent<SBMenuItem_Style3>();
        menuItem_Show = transform.Find("FlowLayout").Find("Show").GetComponent<SBMenuItem_Style3>();
        menuItem_MoveToStep = transform.Find("FlowLayout").Find("MoveTo").GetComponent<SBMenuItem_Style4>();
        // Both LDraw parts and other selectables count: Hide stays enabled if any selected item is
        // shown and Show if any is hidden, so a mixed selection enables both and an empty one
        // disables both.
        bool existsShownLDrawPart = false, existsHiddenLDrawPart = false;
        foreach (var select in SelectionManager.Instance.SelectingList) {
            if (select.IsHided) {
                existsHiddenLDrawPart = true;
            }
            else {
                existsShownLDrawPart = true;
            }
        }
        foreach (var selectable in SelectionManager.Instance.SelectingListSelectables) {
            if (selectable.IsHidden) {
                existsHiddenLDrawPart = true;
            } else {
                existsShownLDrawPart = true;
            }
        }
        if (!existsShownLDrawPart) {
            menuItem_Hide.IsDisable = true;
        }

        if (!existsHiddenLDrawPart) {
            menuItem_Show.IsDisable = true;
        }

        // Move To depends only on selected parts, not on other selectables.
        if (SelectionManager.Instance.SelectingCount == 0) {
            menuItem_MoveToStep.IsDisable = true;
        }
        else {
            menuItem_MoveToStep.IsDisable = false;
        }
    }
}
