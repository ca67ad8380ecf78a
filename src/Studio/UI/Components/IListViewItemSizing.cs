/*
 * Computes a column count and item size from container width and spacing.
 */
namespace Studio.UI.Components
{
    using UnityEngine;

    public interface IListViewItemSizing
    {
        void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize);
    }
}
