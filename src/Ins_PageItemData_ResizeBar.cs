using System;

/// <summary>
/// A bar between the slots of an instruction page that resizes them: vertical or horizontal, the
/// indexes of the bars it is bounded by (-1 for the page edge), and its position as a fraction of
/// the space between them.
/// </summary>
[Serializable]
public class Ins_PageItemData_ResizeBar
{
    public bool isVertical;
    public int refIndex1;
    public int refIndex2;
    public float offset;

    public Ins_PageItemData_ResizeBar()
    {
    }

    public Ins_PageItemData_ResizeBar(bool isVertical, int refIndex1, int refIndex2, float offset)
    {
        this.isVertical = isVertical;
        this.refIndex1 = refIndex1;
        this.refIndex2 = refIndex2;
        this.offset = offset;
    }
}
