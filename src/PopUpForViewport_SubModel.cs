/*
 * Sets up the viewport's submodel context menu. Start enables or disables View, Create, Edit,
 * Release, Unlink and Link from the selection, then fills the Move To submenu with the subparts
 * that the injected submodel service accepts as targets. Init is called through Zenject's Inject
 * attribute and must have run before Start, because Start uses _submodelService. Choosing a Move
 * To entry looks up the stored part by UID, moves the selected parts into it through the
 * interaction service and leaves only that part selected.
 */
using ISubmodelService = Services.ISubmodelService;
using ISubmodelInteractionService = Services.ISubmodelInteractionService;
using System.Collections.Generic;
using Studio.Application.Actions;
using Studio.Application.Services;
using UnityEngine;
using Zenject;

public class PopUpForViewport_SubModel : MonoBehaviour {
#pragma warning disable 649
    [SerializeField] private SBMenuItem _moveToMenu;
#pragma warning restore 649

    private ISubmodelService _submodelService;
    private ISubmodelInteractionService _submodelInteractionService;

    private SBMenuItem_Style4 viewMenu,
        createMenu,
        editMenu,
        releaseMenu,
        unlinkMenu,
        linkMenu;

    /// <summary>
    /// Maps each Move To entry's value, the subpart UID, to its part so that the click handler can
    /// find the destination.
    /// </summary>
    private readonly Dictionary<string, LDrawPart> _submodels = new Dictionary<string, LDrawPart>();
        
    private void getChildComponents() {

        Transform FlowLayout = transform.Find("FlowLayout");

        viewMenu = FlowLayout.Find("View").GetComponent<SBMenuItem_Style4>();
        createMenu = FlowLayout.Find("Create").GetComponent<SBMenuItem_Style4>();
        editMenu = FlowLayout.Find("Edit").GetComponent<SBMenuItem_Style4>();
        releaseMenu = FlowLayout.Find("Release").GetComponent<SBMenuItem_Style4>();
        unlinkMenu = FlowLayout.Find("Unlink").GetComponent<SBMenuItem_Style4>();
        linkMenu = FlowLayout.Find("Link").GetComponent<SBMenuItem_Style4>();
    }

    private void Start() {
        getChildComponents();

        if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null && SelectionManager.Instance.SelectingList.Count == 0) {
            SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrickInfo.PointingBrick,false);
        }


        // With one part selected, Create and Link are off, and Unlink stays on only for a
        // user-level submodel with more than one assigned part in the world.
        if (SelectionManager.Instance.SelectingCount == 1) { 

            createMenu.disable();

            if (SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel) {
                if (!SelectionManager.Instance.SelectingList[0].Model.IsHaveMoreThanOneAssignedPartInWorld) {
                    unlinkMenu.disable();
                }
            }
            else {// 下位itemないのでできない
                viewMenu.disable();
                editMenu.disable();
                releaseMenu.disable();
                unlinkMenu.disable();
            }
            linkMenu.disable();
        }
        else {
            viewMenu.disable();
            editMenu.disable();
            releaseMenu.disable();
            unlinkMenu.disable();
        }

        // Link is disabled unless every selected part is a user-level submodel and at least one
        // differs in model from the first, so two copies of the same submodel leave it off.
        if (SelectionManager.Instance.SelectingCount > 1) {
            bool isAllSubModels = true;
            for (int i = 0; i < SelectionManager.Instance.SelectingCount; i++) {
                if (!SelectionManager.Instance.SelectingList[i].Model.IsUserLevelSubModel) {
                    isAllSubModels = false;
                    break;
                }
            }
            if (!isAllSubModels) {
                linkMenu.disable();
            }
            else {
                bool is_Same_SubModel = true;
                for (int i = 1; i < SelectionManager.Instance.SelectingCount; i++) {
                    if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model) {
                        is_Same_SubModel = false;
                        break;
                    }
                }
                if (is_Same_SubModel) {
                    linkMenu.disable();
                }
            }
        }

        // Submodel move to
        if (SelectionManager.Instance.SelectingCount > 0) {
            // The candidates are every subpart in every step of the model that owns the first
            // selected part's step; each one the service accepts becomes an entry that shows its
            // part name.
            foreach (LDrawStep step in SelectionManager.Instance.SelectingList[0].ParentStep.ParentModel.Steps) {
                foreach (LDrawPart subpart in step.SubParts) {
                    // submodel item contains movable object with given part as parent should be added.
                    if (_submodelService.CanMovePartsIntoSubmodel(SelectionManager.Instance.SelectingList, subpart)) {
                        var info = new SBMenuItemInfo(subpart.PartName, false, false);
                        string theKey = subpart.UID;
                        info.Value = theKey;
                        _submodels.Add(theKey, subpart);

                        _moveToMenu.subItems.Add(info);
                    }
                }
            }

            _moveToMenu.onClickItem += MoveToSubmodelMenuItemClicked;

            // If no subpart qualified, Move To is disabled; with nothing selected, it is disabled
            // without being filled.
            if (_moveToMenu.subItems.Count == 0) {
                _moveToMenu.disable();
            }
        }
        else {
            _moveToMenu.disable();
        }
    }

    private void MoveToSubmodelMenuItemClicked(SBMenuItem item) {
        if (!_submodels.TryGetValue(item.mValue, out var dest)) return;

        // The destination leaves the selection before the selected list is copied, so it is not
        // passed among the parts to move; afterwards only the destination is selected.
        SelectionManager.Instance.removeFromSelection(dest, false);
        _submodelInteractionService.MovePartsIntoSubmodelWithDialog(
            // All selectable parts should be able to move into that submodel
            new List<LDrawPart>(SelectionManager.Instance.SelectingList), dest,
            UndoType.ExcludeLastUndo);
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(dest, false);
    }

    [Inject]
    public void Init(ISubmodelService submodelService, ISubmodelInteractionService submodelInteractionService) {
        _submodelService = submodelService;
        _submodelInteractionService = submodelInteractionService;
    }
}
