/// <summary>
/// The corner of a step item a component snaps to; the first four follow the order of the snap-in corner widgets, None means placed freely.
/// </summary>
public enum Ins_StepItem_CornerT
{
    LeftTop,
    LeftBottom,
    RightTop,
    RightBottom,
    None,
}
