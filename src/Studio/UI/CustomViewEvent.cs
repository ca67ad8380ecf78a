/*
 * A pooled UI Toolkit event that carries an arbitrary payload, which GetPooled attaches after
 * taking an instance from the pool.
 */
using UnityEngine.UIElements;

namespace Studio.UI
{
    public class CustomViewEvent : EventBase<CustomViewEvent>
    {
        public object Data { get; private set; }

        public static CustomViewEvent GetPooled(object data)
        {
            var evt = GetPooled();
            evt.Data = data;
            return evt;
        }
    }
}
