/// <summary>
/// The direction a resize corner drags.
/// </summary>
public enum DirectionT
{
    Horizontal,
    Vertical,
    Diagonal_LeftTop,
    Diagonal_RightTop,
}
