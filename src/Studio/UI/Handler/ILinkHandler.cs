/*
 * Contract for opening a link given as a string.
 */
namespace Studio.UI.Handler
{
    public interface ILinkHandler
    {
        void OpenLink(string link);
    }
}
