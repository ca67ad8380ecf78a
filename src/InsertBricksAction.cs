/*
 * Undo step for parts added to a model. Each part's parent step and index within its SubPrimitives
 * are recorded at construction. Undo and undoLocally re-record those positions just before
 * removing the parts, so a later redo restores them where they were at removal. The two differ
 * only in the last argument to removeBricks. Redo reinserts the parts in ascending index order and
 * notifies the model.
 */
using System;
using System.Collections.Generic;

public class InsertBricksAction : UndoAction {
	/// <summary>
	/// key is part, values are its original parent step and index in the parent step.
	/// </summary>
	private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;

	private Dictionary<LDrawPart, int> partToIndexMap;

	/// <summary>
	/// A list of parts to delete.
	/// </summary>
	private List<LDrawPart> partList;

	public InsertBricksAction ()
	{
		partToParentStepMap = new Dictionary<LDrawPart, LDrawStep> ();
		partToIndexMap = new Dictionary<LDrawPart, int> ();
		partList = new List<LDrawPart> ();
	}

	public InsertBricksAction (LDrawPart part) : this ()
	{
		// The part must already be in its step; otherwise ParentStep or its index lookup is not
		// usable.
		partToParentStepMap.Add (part, part.ParentStep);
		partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
		partList.Add (part);
	}

	public InsertBricksAction (List<LDrawPart> partList) : this ()
	{
		foreach (LDrawPart part in partList) {
			partToParentStepMap.Add (part, part.ParentStep);
			partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
			this.partList.Add (part);
		}
	}

	public override void undo ()
	{
		setEditingPart ();
		if (partList.Count == 0) {
			return;
		}
		// Positions are read again here, so redo uses where the parts sat at removal rather than
		// at construction.
		partToParentStepMap.Clear ();
		partToIndexMap.Clear ();
		List<LDrawPart> newList = new List<LDrawPart> ();
		foreach (LDrawPart part in partList) {
			partToParentStepMap.Add (part, part.ParentStep);
			partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
			newList.Add (part);
		}
		BelleMexWrapper.Instance.removeBricks (partList, false, false, true);
		partList = newList;
	}
	
	public void undoLocally ()
	{
		setEditingPart ();
		if (partList.Count == 0) {
			return;
		}
		partToParentStepMap.Clear ();
		partToIndexMap.Clear ();
		List<LDrawPart> newList = new List<LDrawPart> ();
		foreach (LDrawPart part in partList) {
			partToParentStepMap.Add (part, part.ParentStep);
			partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
			newList.Add (part);
		}
		BelleMexWrapper.Instance.removeBricks (partList, false, false, false);
		partList = newList;
	}

	public override void redo ()
	{
		setEditingPart ();
		if (partList.Count == 0) {
			return;
		}
		List<LDrawPart> sortedList = new List<LDrawPart> (partList);
		// Sorting ignores the step and orders by index alone. For example, parts recorded at 5 and
		// 2 are inserted at 2 first, then 5, so the lower slot is filled before the higher index
		// is used.
		sortedList.Sort ((a, b) => partToIndexMap [a].CompareTo (partToIndexMap [b]));
		foreach (LDrawPart part in sortedList) {
			BelleMexWrapper.Instance.insertBrick (
				partToParentStepMap [part],
				part,
				partToIndexMap [part],
				false,
				false
			);
		}
		// Notifies only the first part's model, so all parts are expected to belong to that model.
		partList [0].ParentStep.ParentModel.notifyModified ();
	}
}
