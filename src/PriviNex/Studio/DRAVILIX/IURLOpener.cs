namespace PriviNex.Studio.DRAVILIX
{
    /// <summary>
    /// Opens a link outside the program.
    /// </summary>
    public interface IURLOpener
    {
        void OpenURL(string url);
    }
}
