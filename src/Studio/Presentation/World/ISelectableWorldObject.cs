/*
 * Links a world object to the selectable data-model item behind it.
 */
using Studio.DataModel.Model;

namespace Studio.Presentation.World
{
	public interface ISelectableWorldObject
	{
		ISelectable Selectable { get; }
	}
}
