/*
 * Passes the ID of a text link tag to an injected link handler when the pointer is released over
 * that link. The callback is added and removed as the manipulator is attached to and detached from
 * its target.
 */
using Studio.UI.Handler;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Studio.UI.Manipulators
{
    public class LinkClickManipulator : Manipulator
    {
        readonly ILinkHandler _handler;

        public LinkClickManipulator(ILinkHandler handler)
        {
            _handler = handler;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerUpLinkTagEvent>(HyperlinkOnPointerUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerUpLinkTagEvent>(HyperlinkOnPointerUp);
        }

        void HyperlinkOnPointerUp(PointerUpLinkTagEvent evt)
        {
            _handler.OpenLink(evt.linkID);
        }
    }
}
