/*
 * Enables or disables the View, Create, Release and Link items of a submodel context menu
 * according to the selection when the popup starts. If nothing is selected but a brick is under
 * the pointer, that brick is selected first so the rules below see it.
 */
using UnityEngine;

public class PopUpForInsViewport_SubModel : MonoBehaviour {

    private SBMenuItem_Style4 viewMenu, createMenu, releaseMenu, linkMenu; 
	
    private void getChildComponents() {

        Transform FlowLayout = transform.Find("FlowLayout");

        viewMenu = FlowLayout.Find("View").GetComponent<SBMenuItem_Style4>();
        createMenu = FlowLayout.Find("Create").GetComponent<SBMenuItem_Style4>();
        releaseMenu = FlowLayout.Find("Release").GetComponent<SBMenuItem_Style4>();
        linkMenu = FlowLayout.Find("Link").GetComponent<SBMenuItem_Style4>();
    }

    private void Start() {
        getChildComponents();

        if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null && SelectionManager.Instance.SelectingList.Count == 0) {
            SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrickInfo.PointingBrick, false);
        }


        // With one part selected, Create and Link are off, and View and Release stay on only for a
        // user-level submodel; zero or several selected parts turn View and Release off.
        if (SelectionManager.Instance.SelectingCount == 1) {

            createMenu.disable();

            if (!SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel) {
                viewMenu.disable();
                releaseMenu.disable();
            }
            linkMenu.disable();
        }
        else {
            viewMenu.disable();
            releaseMenu.disable();
        }

        // Link stays on only when every selected part is a user-level submodel and they do not all
        // share one model: two copies of submodel A disable it, while A plus B leaves it on.
        if (SelectionManager.Instance.SelectingCount > 1) {
            bool isAllSubModels = true;
            for (int i = 0; i < SelectionManager.Instance.SelectingCount; i++) {
                if (!SelectionManager.Instance.SelectingList[i].Model.IsUserLevelSubModel) {
                    isAllSubModels = false;
                    break;
                }
            }
            if (isAllSubModels) {
                bool is_Same_SubModel = true;
                for (int i = 1; i < SelectionManager.Instance.SelectingCount; i++) {
                    if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model) {
                        is_Same_SubModel = false;
                        break;
                    }
                }
                if (is_Same_SubModel) {
                    isAllSubModels = false;
                }
            }
            if (!isAllSubModels) {
                linkMenu.disable();
            }
        }
    }
}
