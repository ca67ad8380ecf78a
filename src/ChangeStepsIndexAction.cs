/*
 * Undo step for moving several steps to one target index. The constructor records each step's
 * Index in list order. Redo moves them all at once with changeStepsIndex. Undo moves them back one
 * at a time, adjusting each recorded index for the steps still waiting to be moved.
 */
using System;

using System.Collections.Generic;

public class ChangeStepsIndexAction : UndoAction {
	private List<LDrawStep> sortedStepList;

	private int toIndex;

	private List<int> fromIndex = new List<int>();

	public ChangeStepsIndexAction ()
	{
	}

	public ChangeStepsIndexAction (List<LDrawStep> sortedStepList,
		int toIndex) : this ()
	{
		this.sortedStepList = sortedStepList;
		for (int i = 0; i < sortedStepList.Count; i++) {
			fromIndex.Add (sortedStepList [i].Index);
		}
		this.toIndex = toIndex;
	}

	public override void undo ()
	{
		setEditingPart ();
		// Uses the first step's model for every lookup, so the list must be non-empty and all its
		// steps must belong to that model.
		List<LDrawStep> steps = sortedStepList [0].ParentModel.Steps;
		List<LDrawStep> tempList = new List<LDrawStep> (sortedStepList);
		for (int i = 0; i < sortedStepList.Count; i++) {
			int currIndex = steps.IndexOf (sortedStepList [i]);
			int actualInsertIndex = fromIndex [i];
			// When the recorded index lies after the current one, the code walks forward and
			// counts only steps not still waiting in tempList. For example, with current order
			// A,B,X,Y and A recorded at 1, B is skipped and X counts, which gives an insert index
			// of 2. If the walk reaches the end first, the last index is used.
			if (actualInsertIndex > currIndex) {
				int interval = fromIndex [i] - currIndex;
				for (int idx = currIndex + 1; idx < steps.Count; idx++) {
					actualInsertIndex = idx;
					if (!tempList.Contains (steps [idx])) {
						interval--;
					}
					if (interval <= 0) {
						break;
					}
				}
			}
			// Drops the step just handled, so tempList holds only the steps the next scans must
			// skip.
			tempList.RemoveAt(0);
			BelleMexWrapper.Instance.changeStepIndex (sortedStepList [i], actualInsertIndex, false);
		}
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.NotifyCurrentStepModified();
		}
	}

	public override void redo ()
	{
		setEditingPart ();
		BelleMexWrapper.Instance.changeStepsIndex (sortedStepList, toIndex, false);
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.NotifyCurrentStepModified();
		}
	}
}
