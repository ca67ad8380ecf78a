/*
 * Fills a step-selection drop-down with one "Step N" entry per step of the model being edited.
 * This is the edited part's model during submodel editing, and the active model otherwise. It can
 * add a separator and a "New Step" entry after these. When parts are selected, the list starts
 * scrolled to the average zero-based index of the steps that contain them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveBricksToStep : MonoBehaviour {
  public bool ShowNewStep = true;
  void Start() {
    SBMenuItem_Style4 dropDown = GetComponent<SBMenuItem_Style4> ();
    SBMenuItemInfo item;
    if (SubModelEditingManager.Instance.IsEditingPart) {
      // Entries are labelled from 1 while their position in subItems stays zero-based.
      for (int i = 0; i < SubModelEditingManager.Instance.EditingPart.Model.Steps.Count; i++) {
        item = new SBMenuItemInfo ("Step " + (i + 1).ToString (), false, false);
        dropDown.subItems.Add (item);
      }
    } else {
      for (int i = 0; i < Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.Steps.Count; i++) {
        item = new SBMenuItemInfo ("Step " + (i + 1).ToString (), false, false);
        dropDown.subItems.Add (item);
      }
    }
    if (ShowNewStep) {
      item = new SBMenuItemInfo ("", true, false);
      dropDown.subItems.Add (item);
      item = new SBMenuItemInfo ("New Step", false, true);
      item.Value = "New Step";
      dropDown.subItems.Add (item);
    }
    List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;
    if (selectingList.Count > 0) {
      HashSet<LDrawStep> stepSet = new HashSet<LDrawStep> ();
      foreach (var part in selectingList) {
        stepSet.Add (part.ParentStep);
      }
      int score = 0;
      foreach (var step in stepSet) {
        // Each index is looked up in the step's own parent model. For example, selected parts in
        // steps at indices 1 and 4 give 5 / 2 = 2 after integer division, which scrolls to "Step
        // 3".
        score += step.ParentModel.Steps.IndexOf (step);
      }
      // The set is never empty here, because the selection has at least one part, so the division
      // by its count is not by zero.
      score /= stepSet.Count;
      dropDown.initialScrollPosItemIndex = score;
    }

    dropDown.init ();
  }
}
