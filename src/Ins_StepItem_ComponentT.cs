/// <summary>
/// The parts of an instruction step item that can be laid out (stored by name).
/// </summary>
public enum Ins_StepItem_ComponentT
{
    StepNumber,
    PartsList,
    StepPreview,
    SubModelPreview,
}
