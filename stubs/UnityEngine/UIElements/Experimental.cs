// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements.Experimental), written from the program's calls:
// the link-tag events a text element sends for a <link> tag in its text. Nothing is drawn.
namespace UnityEngine.UIElements.Experimental
{
    public abstract class LinkTagEventBase<T> : PointerEventBase<T> where T : LinkTagEventBase<T>, new()
    {
        public string linkID { get; private set; }
        public string linkText { get; private set; }

        public static T GetPooled(IPointerEvent pointerEvent, string linkID, string linkText)
        {
            var evt = GetPooled(pointerEvent.position, pointerEvent.button);
            evt.linkID = linkID;
            evt.linkText = linkText;
            return evt;
        }

        public static T GetPooled(string linkID, string linkText)
        {
            var evt = GetPooled();
            evt.linkID = linkID;
            evt.linkText = linkText;
            return evt;
        }
    }

    public class PointerDownLinkTagEvent : LinkTagEventBase<PointerDownLinkTagEvent>
    {
    }

    public class PointerUpLinkTagEvent : LinkTagEventBase<PointerUpLinkTagEvent>
    {
    }

    public class PointerMoveLinkTagEvent : LinkTagEventBase<PointerMoveLinkTagEvent>
    {
    }

    public class PointerOverLinkTagEvent : LinkTagEventBase<PointerOverLinkTagEvent>
    {
    }

    public class PointerOutLinkTagEvent : LinkTagEventBase<PointerOutLinkTagEvent>
    {
    }
}
