/*
 * Changes the cursor through an injected handler while the pointer is over the target. In link
 * mode it reacts only to pointer over and out on text link tags; otherwise it uses mouse enter and
 * leave on the whole element. Leaving always sets the handler's default cursor, not the cursor
 * that was there before.
 */
using Studio.UI.Handler;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Studio.UI.Manipulators
{
    public class CursorManipulator<T> : Manipulator
    {
        readonly T _cursorType;
        /// <summary>
        /// Fixed at construction, so unregistering always removes the same pair of callbacks that
        /// registering added.
        /// </summary>
        readonly bool _onlyOnTextLink;
        readonly ICursorHandler<T> _cursorHandler;

        public CursorManipulator(ICursorHandler<T> cursorHandler, T cursorType, bool onlyOnTextLink = false)
        {
            _cursorHandler = cursorHandler;
            _cursorType = cursorType;
            _onlyOnTextLink = onlyOnTextLink;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            if (_onlyOnTextLink)
            {
                target.RegisterCallback<PointerOverLinkTagEvent>(HyperlinkOnPointerOver);
                target.RegisterCallback<PointerOutLinkTagEvent>(HyperlinkOnPointerOut);
                // The early return keeps link mode from also reacting to the whole element.
                return;
            }

            target.RegisterCallback<MouseEnterEvent>(MouseEnter);
            target.RegisterCallback<MouseLeaveEvent>(MouseLeave);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            if (_onlyOnTextLink)
            {
                target.UnregisterCallback<PointerOverLinkTagEvent>(HyperlinkOnPointerOver);
                target.UnregisterCallback<PointerOutLinkTagEvent>(HyperlinkOnPointerOut);
                return;
            }

            target.UnregisterCallback<MouseEnterEvent>(MouseEnter);
            target.UnregisterCallback<MouseLeaveEvent>(MouseLeave);
        }

        void MouseEnter(MouseEnterEvent e)
        {
            _cursorHandler.SetCursor(_cursorType);
        }

        void MouseLeave(MouseLeaveEvent e)
        {
            _cursorHandler.SetDefaultCursor();
        }

        void HyperlinkOnPointerOver(PointerOverLinkTagEvent e)
        {
            _cursorHandler.SetCursor(_cursorType);
        }

        void HyperlinkOnPointerOut(PointerOutLinkTagEvent e)
        {
            _cursorHandler.SetDefaultCursor();
        }
    }
}
