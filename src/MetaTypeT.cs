/// <summary>
/// The kind of row a step list item stands for; AddStep is the row that adds a step.
/// </summary>
public enum MetaTypeT
{
    StepItem,
    PartItem,
    SubModelItem,
    EmptyStep,
    ReferenceImageItem,
    AddStep,
}
