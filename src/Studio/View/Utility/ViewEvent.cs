/*
 * Read-only pair of the view that raised an event and its payload.
 */
using Studio.UI;

namespace Studio.View.Utility
{
    public struct ViewEvent<T>
    {
        public IView View { get; }
        public T EventData { get; }
        
        public ViewEvent(IView view, T eventData)
        {
            View = view;
            EventData = eventData;
        }
    }
}
