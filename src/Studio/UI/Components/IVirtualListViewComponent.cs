/*
 * Contract for an index-addressed list up to ItemCount whose items are filled through bind and
 * unbind callbacks. Scroll positions convert to and from item indices, and events report count and
 * scroll changes.
 */
namespace Studio.UI.Components
{
    using System;

    public interface IVirtualListViewComponent<T>
    {
        int ItemCount { get; set; }

        event Action<int, int> ItemCountChanged;

        event Action<float> ScrollPositionChanged;

        public float ScrollPosition { get; set; }

        Action<T, int> BindAction { get; set; }

        Action<T, int> UnbindAction { get; set; }

        void Refresh();

        void Clear();

        int GetItemIndexForScrollPosition(float scrollPosition);

        float GetScrollPositionForItemIndex(int itemIndex);

        bool IsIndexInView(int index);
    }
}
