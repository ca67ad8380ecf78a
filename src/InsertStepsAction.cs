/*
 * Undo step for inserted steps. Each step's index in its model is recorded at construction. Undo
 * removes every step. Redo reinserts them in ascending recorded index, so steps recorded at 3 and
 * 1 go back at 1 first, then 3.
 */
using System;

using System.Collections.Generic;

public class InsertStepsAction : UndoAction {
	private Dictionary<LDrawStep, int> stepToIndexDic;

	public InsertStepsAction ()
	{
		stepToIndexDic = new Dictionary<LDrawStep, int> ();
	}

	public InsertStepsAction (LDrawStep step) : this ()
	{
		// The step must already be in its model; List.IndexOf returns -1 otherwise.
		stepToIndexDic.Add (step, step.ParentModel.Steps.IndexOf (step));
	}

	public InsertStepsAction (ICollection<LDrawStep> steps) : this ()
	{
		foreach (LDrawStep step in steps) {
			// A step that appears twice in the collection makes Add throw.
			stepToIndexDic.Add (step, step.ParentModel.Steps.IndexOf (step));
		}
	}

	public override void undo ()
	{
		setEditingPart ();
		foreach (LDrawStep step in stepToIndexDic.Keys) {
			BelleMexWrapper.Instance.removeStep (step, false);
		}
	}

	public override void redo ()
	{
		setEditingPart ();
		List<KeyValuePair<LDrawStep, int>> sortedSteps = new List<KeyValuePair<LDrawStep, int>> (stepToIndexDic);
		sortedSteps.Sort ((a, b) => a.Value.CompareTo (b.Value));
		foreach (KeyValuePair<LDrawStep, int> pair in sortedSteps) {
			BelleMexWrapper.Instance.insertStep (pair.Value, pair.Key, false, true);
		}
	}
}
