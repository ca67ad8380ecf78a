namespace Studio.Presentation.Camera
{
	public enum CameraOrientation
	{
		/// <summary>
		/// Explicit values; changing them would alter any stored orientation numbers.
		/// </summary>
		Free = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		Bottom = 4,
		Front = 5,
		Back = 6,
		Orthogonal = 7
	}
}
