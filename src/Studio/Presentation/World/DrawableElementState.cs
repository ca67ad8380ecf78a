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

		// The names the build-mode and instruction-maker scripts use for the same states.
		Normal = Enable,
		Show = Disable,
		TransparentWhenSelected = ExitCollision,
		Colliding = Collision,
		Red = Collision,
		Invalid = Collision,
		hidden = Hide,
		transparent = StabilityTest,
		Deactivate = Disable,
		// Instruction steps: None is the current step's part, WillShow an earlier step's part
		// drawn without ghost, WillHide one drawn as ghost, IsHided a later step's part.
		None = Enable,
		WillShow = DisableWithoutGhost,
		WillHide = Disable,
		IsHided = Hide,
		InstructionStep = Enable,
		EditableForBG = Enable,
		Selected = Disable
	}
}
