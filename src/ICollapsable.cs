/// <summary>
/// An item of the step list tree that can be expanded or collapsed (a step, a submodel part);
/// CollapsingInfoSet keeps which ones are expanded.
/// </summary>
public interface ICollapsable
{
}
