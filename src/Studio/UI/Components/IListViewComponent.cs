/*
 * Contract for a list of components created from data items that also reads as a list of
 * components. Items can be created, found or removed by data or by component, and ListChanged
 * announces changes.
 */
namespace Studio.UI.Components
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.UIElements;

    public interface IListViewComponent<TData, TComponent> : IReadOnlyList<TComponent>
    {
        event Action ListChanged;

        TComponent CreateItem(TData data = default);

        bool TryGetItem(TData data, out TComponent item);

        bool RemoveItem(TComponent item);

        bool RemoveItem(TData data, out TComponent removedItem);

        void RemoveRange(int index, int count);

        void ClearItems();

        bool Contains(TComponent item);

        int IndexOf(TComponent item);
    }
}
