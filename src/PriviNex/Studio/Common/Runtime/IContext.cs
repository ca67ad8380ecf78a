namespace PriviNex.Studio.Common.Runtime
{
    /// <summary>
    /// Marks a service that holds a part of the program's running state (such as the undo history).
    /// </summary>
    public interface IContext
    {
    }
}
