/*
 * Undo record for one-for-one part swaps, keyed by the replaced part.
 */
using System.Collections.Generic; 

namespace PriviNex.PartUtils
{
	public class OneToOnePartSwapUndo : UndoAction
	{
		private readonly Dictionary<LDrawPart, LDrawPart> swapedPartMap;

		public OneToOnePartSwapUndo()
		{
			swapedPartMap = new Dictionary<LDrawPart, LDrawPart>();
		}

		public void AddSwapedPart(LDrawPart fromPart, LDrawPart toPart)
		{
			swapedPartMap.Add(fromPart, toPart);
		}

		public override void redo()
		{
			setEditingPart();
			// Each new part is inserted at the old part's step and index before the old part is
			// removed, so those values are read while the old part is still in place; undo mirrors
			// this.
			foreach (var item in swapedPartMap)
			{
				var fromPart = item.Key;
				var toPart = item.Value;
				BelleMexWrapper.Instance.insertBrick(fromPart.ParentStep, toPart, fromPart.Index, false, true);
				BelleMexWrapper.Instance.removeBrick(fromPart, false);
			}
		}

		public override void undo()
		{
			setEditingPart();
			foreach (var item in swapedPartMap)
			{
				var fromPart = item.Key;
				var toPart = item.Value;
				BelleMexWrapper.Instance.insertBrick(toPart.ParentStep, fromPart, toPart.Index, false, true);
				BelleMexWrapper.Instance.removeBrick(toPart, false);
			}
		}
	}
}
