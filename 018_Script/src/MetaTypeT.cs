/// <summary>
/// The kind of row a step list item stands for.
/// </summary>
public enum MetaTypeT
{
    StepItem,
    PartItem,
    SubModelItem,
    EmptyStep,
    ReferenceImageItem,
}
