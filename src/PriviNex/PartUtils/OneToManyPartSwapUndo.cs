/*
 * Undo record for swaps where one part becomes several or several become one. Every part's step
 * and index are captured when the swap is added. Undo and redo remove one side and reinsert the
 * other side at those recorded positions.
 */
using System.Collections.Generic;


namespace PriviNex.PartUtils
{
	public class OneToManyPartSwapUndo : UndoAction
	{
		private readonly Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
		private readonly Dictionary<LDrawPart, int> partToIndexMap;
		public List<LDrawPart> fromParts;
		public List<LDrawPart> toParts;

		public OneToManyPartSwapUndo()
		{
			partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
			partToIndexMap = new Dictionary<LDrawPart, int>();

			fromParts = new List<LDrawPart>();
			toParts = new List<LDrawPart>();
		}

		/// <summary>
		/// Each replacement part is recorded at the source part's step and index; Add throws if a
		/// part is recorded twice.
		/// </summary>
		public void AddSwapedPart(LDrawPart fromPart, List<LDrawPart> toParts)
		{
			fromParts.Add(fromPart);
			this.toParts.AddRange(toParts);
			partToParentStepMap.Add(fromPart, fromPart.ParentStep);
			partToIndexMap.Add(fromPart, fromPart.Index);
			foreach (var part in toParts)
			{
				partToParentStepMap.Add(part, fromPart.ParentStep);
				partToIndexMap.Add(part, fromPart.Index);
			}
		}

		/// <summary>
		/// The merged part takes the step and index of the first source part in the list; with an
		/// empty list it gets int.MaxValue and a null step.
		/// </summary>
		public void AddSwapedPart(List<LDrawPart> fromParts, LDrawPart toPart)
		{
			this.fromParts.AddRange(fromParts);
			toParts.Add(toPart);
			var minIndex = int.MaxValue;
			LDrawStep step = null;
			foreach (var part in fromParts)
			{
				partToParentStepMap.Add(part, part.ParentStep);
				partToIndexMap.Add(part, part.Index);

				if (step == null)
				{
					minIndex = part.Index;
					step = part.ParentStep;
				}
			}
			partToIndexMap.Add(toPart, minIndex);
			partToParentStepMap.Add(toPart, step);
		}

		public override void redo()
		{
			setEditingPart();
			// Redo removes all source parts, then inserts each target at its recorded position;
			// undo does the reverse.
			BelleMexWrapper.Instance.removeBricks(fromParts, false, false, true);
			foreach (var part in toParts)
			{
				BelleMexWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false, true);
			}
		}

		public override void undo()
		{
			setEditingPart();
			BelleMexWrapper.Instance.removeBricks(toParts, false, false, true);
			foreach (var part in fromParts)
			{
				BelleMexWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false, true);
			}
		}
	}
}
