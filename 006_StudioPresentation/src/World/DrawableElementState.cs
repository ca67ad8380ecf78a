namespace Studio.Presentation.World
{
	public enum DrawableElementState
	{
		/// <summary>
		/// Values are set explicitly and are not in declaration order; keep the numbers when
		/// reordering.
		/// </summary>
		Enable = 0,
		Disable = 1,
		Collision = 4,
		ExitCollision = 3,
		Hide = 2,
		DisableWithoutGhost = 5,
		StabilityTest = 6,

		// States the 018 drawables set only to force the next state to be applied afresh, and the
		// first state of a step editor's drawable.
		Invalid = 7,
		Selected = 8,
		InstructionStep = 9,

		// Names the 018 drawables use for the states above: editable (Normal, None, EditableForBG),
		// greyed or ghosted (Show, WillHide), shown without ghost (WillShow), hidden and deactivated
		// (IsHided, hidden, Deactivate), colliding (Red, Colliding), out of a collision
		// (TransparentWhenSelected), and the stability test's colouring (transparent).
		Normal = Enable,
		None = Enable,
		EditableForBG = Enable,
		Show = Disable,
		WillHide = Disable,
		WillShow = DisableWithoutGhost,
		IsHided = Hide,
		hidden = Hide,
		Deactivate = Hide,
		Red = Collision,
		Colliding = Collision,
		TransparentWhenSelected = ExitCollision,
		transparent = StabilityTest
	}
}
