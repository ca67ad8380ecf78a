namespace Studio.DataModel.Model
{
    /// <summary>
    /// Something the user can give a name of their own.
    /// </summary>
    public interface IRenameable
    {
        string CustomName { get; set; }
    }
}
