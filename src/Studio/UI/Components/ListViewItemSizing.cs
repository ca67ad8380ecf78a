/*
 * Three interchangeable strategies each answer the same question for a grid-style list: given the
 * container width and the spacing, how many columns fit and how big each item is. One keeps the
 * item size fixed and derives the column count. One keeps the column count fixed and stretches the
 * widths. One derives both while keeping a base aspect ratio.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
	public class FixedItemSizeItemSizing : IListViewItemSizing
	{
		private readonly Vector2 _itemSize;

		public FixedItemSizeItemSizing(Vector2 itemSize)
		{
			_itemSize = itemSize;
		}

		public void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize)
		{
			itemSize = _itemSize;
			// Adding one spacing to the width accounts for having one gap fewer than columns.
			// Example: width 500, spacing 10 and item 150 give floor(510/160)=3, and the item size
			// is not stretched to fill the row.
			columnCount = Mathf.Max(1, Mathf.FloorToInt((containerWidth + spacing.x) / (_itemSize.x + spacing.x)));
		}
	}

	public class FixedColumnCountItemSizing : IListViewItemSizing
	{
		private readonly int _columnCount;
		private readonly float _itemHeight;

		public FixedColumnCountItemSizing(int columnCount, float itemHeight)
		{
			_columnCount = columnCount;
			_itemHeight = itemHeight;
		}

		public void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize)
		{
			columnCount = _columnCount;
			// The row width minus the gaps between columns is shared equally. Example: width 500,
			// 4 columns and spacing 10 give (500-30)/4=117.5.
			float width = (containerWidth - (columnCount - 1) * spacing.x) / columnCount;
			itemSize = new Vector2(width, _itemHeight);
		}
	}

	public class ResponsiveItemSizing : IListViewItemSizing
	{
		private readonly Vector2 _baseSize;
		private readonly float _minColumnWidth;

		public ResponsiveItemSizing(Vector2 baseSize, float minColumnWidth)
		{
			_baseSize = baseSize;
			_minColumnWidth = minColumnWidth;
		}

		public void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize)
		{
			// Example: width 500, spacing 10, minimum 110 gives floor(510/120)=4 columns. At least
			// one column is always used.
			columnCount = Mathf.Max(1, Mathf.FloorToInt((containerWidth + spacing.x) / (_minColumnWidth + spacing.x)));
			float width = (containerWidth - (columnCount - 1) * spacing.x) / columnCount;
			float ratio = _baseSize.x / _baseSize.y;
			// Height follows the base aspect ratio. Example: a 160x90 base with width 117.5 gives
			// a height of about 66.1.
			itemSize = new Vector2(width, width / ratio);
		}
	}
}
