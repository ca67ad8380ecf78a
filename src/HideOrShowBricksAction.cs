/*
 * Reverses or repeats a hide or show of a fixed set of parts: undo makes the call opposite to the
 * recorded direction and redo repeats it.
 */
using System.Collections.Generic;

/// <summary>
/// isHide records which way the edit went; undo applies the opposite call to the same parts.
/// </summary>
public class HideOrShowBricksAction : UndoAction {
	private List<LDrawPart> partList;

	private bool isHide;

	public HideOrShowBricksAction ()
	{
		partList = new List<LDrawPart> ();
	}

	public HideOrShowBricksAction (List<LDrawPart> partList,
		bool isHide) : this ()
	{
		// The parts are copied, so later changes to the caller's list leave this action unchanged.
		foreach (LDrawPart part in partList) {
			this.partList.Add (part);
		}
		this.isHide = isHide;
	}

	public override void undo ()
	{
		setEditingPart ();
		// An empty list still sets the editing part but skips the hide or show call.
		if (partList.Count == 0) {
			return;
		}
		if (isHide) {
			BelleMexWrapper.Instance.showBricks (partList, false);
		} else {
			BelleMexWrapper.Instance.hideBricks (partList, false);
		}
	}

	public override void redo ()
	{
		setEditingPart ();
		if (partList.Count == 0) {
			return;
		}
		if (isHide) {
			BelleMexWrapper.Instance.hideBricks (partList, false);
		} else {
			BelleMexWrapper.Instance.showBricks (partList, false);
		}
	}
}
