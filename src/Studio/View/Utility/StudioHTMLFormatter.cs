/*
 * Ties the generic HTML formatter to the studio cursor states, with CursorState.Link as the state
 * for links.
 */
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;

namespace Studio.View.Utility
{
    public class StudioHTMLFormatter : HTMLToVisualElementFormatter<CursorState>
    {
        public StudioHTMLFormatter(ILinkHandler linkHandler, ICursorHandler<CursorState> cursorHandler) : base(linkHandler, cursorHandler, CursorState.Link)
        {
        }
    }
}
