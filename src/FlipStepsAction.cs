/*
 * Undo step for merging a list of steps. The constructor records each step's index in its model
 * and the LDrawPart entries among its sub-primitives. Redo calls mergeSteps with the whole list.
 * Undo takes each step after the first, removes its recorded parts, reinserts the step at its
 * recorded index, and adds the parts back to it.
 */
using System;
using System.Collections.Generic;

public class FlipStepsAction : UndoAction {
	private List<LDrawStep> stepList;

	private Dictionary<LDrawStep, int> stepToIndexMap;

	private Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;

	public FlipStepsAction ()
	{
		stepList = new List<LDrawStep> ();
		stepToIndexMap = new Dictionary<LDrawStep, int> ();
		stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>> ();
	}

	public FlipStepsAction (List<LDrawStep> stepList) : this ()
	{
		foreach (LDrawStep step in stepList) {
			this.stepList.Add (step);
			stepToIndexMap [step] = step.ParentModel.Steps.IndexOf (step);
			stepToPartMap[step] = new List<LDrawPart>();
			// Only LDrawPart sub-primitives are recorded, so other primitive types are not moved
			// back on undo.
			foreach (LDrawPrimitive primitive in step.SubPrimitives) {
				if (primitive is LDrawPart) {
					stepToPartMap [step].Add (primitive as LDrawPart);
				}
			}
		}
	}

	public override void undo ()
	{
		setEditingPart ();
		// Starts at 1: the first step stays where it is and only the later steps are re-created.
		for (int i = 1; i < stepList.Count; i++) {
			LDrawStep step = stepList [i];
			BelleMexWrapper.Instance.removeBricks (stepToPartMap [step], false, true, true);
			BelleMexWrapper.Instance.insertStep (stepToIndexMap [step], step, false, true);
			BelleMexWrapper.Instance.addBricks (step, stepToPartMap [step], false, true);
		}
	}

	public override void redo ()
	{
		setEditingPart ();
		foreach (LDrawStep step in stepList) {
			BelleMexWrapper.Instance.mergeSteps (stepList, false);
		}
	}
}
