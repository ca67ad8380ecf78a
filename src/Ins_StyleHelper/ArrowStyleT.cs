namespace Ins_StyleHelper
{
    /// <summary>
    /// Arrow head styles. The arrow style pop-up offers the values 0 to 7 (the drawn heads); None
    /// (also spelled NONE) means no arrow at all and is never offered there.
    /// </summary>
    public enum ArrowStyleT
    {
        NoHeads,
        TriangleEmpty,
        TriangleFilled,
        RectangleEmpty,
        RectangleFilled,
        CircleEmpty,
        CircleFilled,
        Line,
        None,
        NONE = None
    }
}
