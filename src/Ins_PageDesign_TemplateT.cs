/// <summary>
/// The slot layout of an instruction page (stored by name).
/// </summary>
public enum Ins_PageDesign_TemplateT
{
    Empty,
    OneByOne,
    OneByTwo,
    OneByThree,
    TwoByOne,
    TwoByTwo,
    TwoByTwo_Col,
    TwoByThree,
    ThreeByOne,
    ThreeByTwo,
    Custom,
    CustomPreset,
}
