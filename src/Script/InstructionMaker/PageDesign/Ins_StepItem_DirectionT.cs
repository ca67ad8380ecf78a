namespace Script.InstructionMaker.PageDesign
{
    /// <summary>
    /// Side of a step item a dragged component snaps to. The snap-in code casts the codes 0 to 3 to
    /// this enum, so the order is fixed: Left, Right, Bottom, Top.
    /// </summary>
    public enum Ins_StepItem_DirectionT
    {
        Left,
        Right,
        Bottom,
        Top
    }
}
