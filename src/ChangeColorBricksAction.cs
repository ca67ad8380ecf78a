/*
 * Records color changes per part so they can be undone and redone. When a recorded part is a
 * user-level sub-model, every part found recursively inside it is also recorded, with its current
 * color as the previous color and the same new color. Undo and redo then skip every entry whose
 * part is itself a user-level sub-model, and recolor only the other parts.
 */
using System.Collections.Generic;

/// <summary>
/// 벽돌의 색상을 변경하는 명령.
/// </summary>
public class ChangeColorBricksAction : UndoAction
{
	/// <summary>
	/// Keyed by part, so each part is stored once. Because TryAdd keeps the first entry, a part
	/// that is listed twice, or reached both directly and inside a sub-model, keeps its first pair
	/// of colors.
	/// </summary>
	private Dictionary<LDrawPart, BrickColorChangeData> _partTOBrickColorChangeDataDictionary;

	struct BrickColorChangeData
	{
		public LDrawPart Part;
		public int PreviousColorCode;
		public int NewColorCode;
	}

	private ChangeColorBricksAction()
	{
		_partTOBrickColorChangeDataDictionary = new Dictionary<LDrawPart, BrickColorChangeData>();
	}

	public ChangeColorBricksAction(LDrawPart part, int prevColorCode, int newColorCode) : this()
	{
		AddBrickColorChangeData(part, prevColorCode, newColorCode);
	}

	private void AddBrickColorChangeData(LDrawPart part, int prevColorCode, int newColorCode)
	{
		_partTOBrickColorChangeDataDictionary.TryAdd(part, new BrickColorChangeData
		{
			Part = part,
			PreviousColorCode = prevColorCode,
			NewColorCode = newColorCode
		});

		// SubModel에서 색상 바꾸기의 경우 하위 파츠로 내려가서 각각 다 바꿔줘야 한다.
		if (part.Model?.IsUserLevelSubModel ?? false)
		{
			foreach (var subPart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
			{
				// The previous color is read from the sub-part when the action is built. If the
				// action were created after the recolor was applied, undo would restore the new
				// color.
				_partTOBrickColorChangeDataDictionary.TryAdd(subPart, new BrickColorChangeData
				{
					Part = subPart,
					PreviousColorCode = subPart.ColorCode,
					NewColorCode = newColorCode
				});
			}
		}
	}

	/// <summary>
	/// fromColorCodes is indexed in step with partList. If it has fewer entries than partList, the
	/// indexer throws ArgumentOutOfRangeException.
	/// </summary>
	public ChangeColorBricksAction(List<LDrawPart> partList, List<int> fromColorCodes, int newColorCode) : this()
	{
		for (int i = 0; i < partList.Count; i++)
		{
			AddBrickColorChangeData(partList[i], fromColorCodes[i], newColorCode);
		}
	}

	/// <summary>
	/// Same as above, but each part gets its own target color. toColorCodes must also have at least
	/// as many entries as partList.
	/// </summary>
	public ChangeColorBricksAction(List<LDrawPart> partList, List<int> fromColorCodes, List<int> toColorCodes) : this()
	{
		for (int i = 0; i < partList.Count; i++)
		{
			AddBrickColorChangeData(partList[i], fromColorCodes[i], toColorCodes[i]);
		}
	}

	public override void undo()
	{
		setEditingPart();

		// An empty action does nothing, but setEditingPart has already been called by this point.
		if (_partTOBrickColorChangeDataDictionary.Count == 0)
		{
			return;
		}

		foreach (var brickColorChangeData in _partTOBrickColorChangeDataDictionary.Values)
		{
			// SubModel에서 색상 바꾸기의 경우 하위 파츠로 내려가서 각각 다 바꿔줘야 한다.
			// 그렇기 때문에 하위 파츠 건들지 않도록
			if (brickColorChangeData.Part.Model?.IsUserLevelSubModel ?? false)
			{
				continue;
			}
			BelleMexWrapper.Instance.changeBrickColor(brickColorChangeData.Part, brickColorChangeData.PreviousColorCode, false);
		}
	}

	public override void redo()
	{
		setEditingPart();

		if (_partTOBrickColorChangeDataDictionary.Count == 0)
		{
			return;
		}

		foreach (var brickColorChangeData in _partTOBrickColorChangeDataDictionary.Values)
		{
			// SubModel에서 색상 바꾸기의 경우 하위 파츠로 내려가서 각각 다 바꿔줘야 한다.
			// 그렇기 때문에 하위 파츠 건들지 않도록
			if (brickColorChangeData.Part.Model?.IsUserLevelSubModel ?? false)
			{
				continue;
			}
			BelleMexWrapper.Instance.changeBrickColor(brickColorChangeData.Part, brickColorChangeData.NewColorCode, false);
		}
	}
}
