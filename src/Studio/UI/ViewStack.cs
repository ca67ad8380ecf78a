/*
 * Keeps open views in the order they were added and drops each one when it raises Closed. Lookups
 * by type scan from the oldest view, while custom events go from the newest down until one view
 * handles them.
 */
using System.Collections.Generic;

namespace Studio.UI
{
    public class ViewStack : IViewStack
    {
        private readonly List<IView> _viewStack = new List<IView>();

        public void AddView(IView view)
        {
            _viewStack.Add(view);
            // The lambda captures view, so the handler removes that exact instance when it closes.
            view.Closed += () => View_Closed(view);
        }

        public bool GetView<T>(out T view)
        {
            // Scans from the bottom, so when two views match T the older one is returned.
            for (int i = 0; i < _viewStack.Count; i++)
            {
                var cachedView = _viewStack[i];
                if (cachedView is T tView)
                {
                    view = tView;
                    return true;
                }
            }

            view = default;
            return false;
        }

        public IView GetViewAtTop()
        {
            if (_viewStack.Count <= 0)
            {
                return null;
            }
            // The view added last is the top.
            return _viewStack[^1];
        }
        
        public bool HandleCustomEvent<T>(T evt, out IView handlingView)
        {
            // Newest first, so the topmost view gets the first chance to handle the event.
            for (int i = _viewStack.Count - 1; i >= 0; i--)
            {
                if (_viewStack[i].HandleCustomEvent(evt))
                {
                    handlingView = _viewStack[i];
                    return true;
                }
            }
            handlingView = null;
            return false;
        }

        private void View_Closed(IView view)
        {
            _viewStack.Remove(view);
        }
    }
}
