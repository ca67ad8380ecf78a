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
		StabilityTest = 6
	}
}
