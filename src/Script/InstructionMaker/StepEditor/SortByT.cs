/*
 * Sort orders: chronological, or by color size or part size, ascending or descending.
 */
namespace Script.InstructionMaker.StepEditor
{
    public enum SortByT
    {
        Chronological,
        ColorSizeAsc,
        ColorSizeDesc,
        PartSizeAsc,
        PartSizeDesc,
    }
}
