/*
 * Virtualises a long list of equally sized items. Items are laid out in rows of ColumnCount, and
 * only the rows that overlap the scroll viewport are kept alive. Rows are absolutely positioned
 * inside a content container whose height covers every row, so the scroll range matches the full
 * list. Scrolling and geometry changes call UpdateView, which returns rows that left the viewport
 * to a pool and takes rows for newly exposed indices. Each row binds its items through BindAction
 * and UnbindAction. Refresh rereads columns and item size from the sizing provider and rebuilds
 * every row; ItemCount itself only raises an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.UI.Controls;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Pool;

namespace Studio.UI.Components
{
    /// <summary>
    /// A virtual list view component.
    /// Arranges items into left-to-right rows, wrapping onto the next row when no more items
    /// fit horizontally.
    /// </summary>
    public class WrappingVirtualListViewComponent<TAbstract, TConcrete> : IVirtualListViewComponent<TAbstract> where TConcrete : class, IToolkitViewComponent, TAbstract
    {
        private int _itemCount;
        /// <summary>
        /// Setting the current value again raises no event. Otherwise ItemCountChanged receives the
        /// old and new counts.
        /// </summary>
        public int ItemCount
        {
            get => _itemCount;
            set
            {
                if (_itemCount == value) return;
                var previous = _itemCount;
                _itemCount = value;
                ItemCountChanged?.Invoke(previous, _itemCount);
            }
        }
        public event Action<int, int> ItemCountChanged;

        public event Action<float> ScrollPositionChanged;

        public float ScrollPosition
        {
            get => ScrollView.VerticalScroller.value;
            set => ScrollView.VerticalScroller.value = value;
        }

        public Vector2 Spacing { get; set; }

        public Vector2 ItemSize { get; private set; }

        public Vector2 ItemSizeWithSpacing => ItemSize + Spacing;

        /// <summary>
        /// Extra height added to the content container below the last row.
        /// </summary>
        public float ExtraTrailingSize { get; set; }
        
        /// <summary>
        /// Items per row, written only by Refresh from the sizing provider.
        /// </summary>
        public int ColumnCount { get; private set; }


        public IScrollView ScrollView { get; }

        public VisualElement ContentContainer { get; }

        public IEnumerable<TConcrete> VisibleItems => _visibleRows.SelectMany(r => r.Items);

        public Action<TAbstract, int> BindAction { get; set; }

        public Action<TAbstract, int> UnbindAction { get; set; }

        private readonly ObjectPool<Row> _rowPool;
        private readonly IListViewItemSizing _itemSizing;
        
        private readonly Func<TConcrete> _createAction;
        
        /// <summary>
        /// A contiguous run of live rows in ascending row order. The first element is row
        /// _minVisibleIndex.
        /// </summary>
        private readonly List<Row> _visibleRows = new List<Row>();
        private Action<float> _prefetchScrollEventHandler;
        
        private int _minVisibleIndex = 0;
        /// <summary>
        /// Number of rows needed for ItemCount at the current column count. Rows are never added
        /// past it.
        /// </summary>
        private int _totalRowCount = 0;

        public WrappingVirtualListViewComponent(ScrollView scrollView, VisualElement contentContainer, IListViewItemSizing itemSizing, Vector2 spacing, Func<TConcrete> createAction, float extraTrailingSize = 0f) : this(new ScrollViewAdapter(scrollView), contentContainer, itemSizing, spacing, createAction, extraTrailingSize)
        {
        }
        
        public WrappingVirtualListViewComponent(IScrollView scrollView, VisualElement contentContainer, IListViewItemSizing itemSizing, Vector2 spacing, Func<TConcrete> createAction, float extraTrailingSize = 0f)
        {
            _createAction = createAction;
            _itemSizing = itemSizing;
            Spacing = spacing;
            ScrollView = scrollView;
            ContentContainer = contentContainer;
            ExtraTrailingSize = extraTrailingSize;
            
            // A size change of the scroll view and a scroll move both lead to UpdateView; the
            // geometry handler may rebuild first.
            ScrollView.VisualElement.RegisterCallback<GeometryChangedEvent>(HandleScrollViewGeometryChanged);
            ScrollView.VerticalScroller.valueChanged += HandleVerticalScrollerValueChanged;
            // Get resizes a row and attaches it to the content container. Release unbinds the
            // row's items and detaches it, while the row keeps its item elements for reuse.
            _rowPool = new ObjectPool<Row>(CreateRow, GetRow, ReleaseRow);
        }

        private void ReleaseRow(Row row)
        {
            row.Unbind();
            ContentContainer.Remove(row);
        }

        private void GetRow(Row row)
        {
            row.UpdateItemSize();
            ContentContainer.Add(row);
        }

        private Row CreateRow()
        {
            // Rows span the full container width and are placed vertically by the top offset set
            // in CreateRowForIndex.
            var row = new Row(this)
            {
                style =
                {
                    position = Position.Absolute,
                    left = new StyleLength(0),
                    right = new StyleLength(0),
                    bottom = new StyleLength(StyleKeyword.Auto),
                }
            };
            return row;
        }
        

        private void HandleScrollViewGeometryChanged(GeometryChangedEvent evt)
        {
            // If the column count and item size are unchanged, only the visible range is
            // recomputed. Any change needs a full Refresh so every row is rebuilt at the new
            // layout.
            _itemSizing.GetItemSizingInfo(ContentContainer.worldBound.width, Spacing, out var newItemsPerRow, out var newItemSize);
            if (newItemsPerRow == ColumnCount && newItemSize == ItemSize)
            {
                UpdateView();
                return;
            }
            
            Refresh();
        }

        private void HandleVerticalScrollerValueChanged(float obj)
        {
            UpdateView();
            ScrollPositionChanged?.Invoke(obj);
        }

        /// <summary>
        /// Removes all elements and resets the total elements to 0.
        /// </summary>
        public void Clear()
        {
            ItemCount = 0;
            _totalRowCount = 0;
            DestroyRows();
            // Once the list is empty, the container keeps only the trailing space.
            ContentContainer.style.height = new StyleLength(ExtraTrailingSize);
        }

        private void DestroyRows()
        {
            foreach (var row in _visibleRows)
            {
                _rowPool.Release(row);
            }

            _visibleRows.Clear();
            _minVisibleIndex = 0;
        }

        /// <summary>
        /// Destroys all existing rows and updates the content height, then updates the view with new rows.
        /// </summary>
        public void Refresh()
        {
            DestroyRows();

            _itemSizing.GetItemSizingInfo(ContentContainer.worldBound.width, Spacing, out var newItemsPerRow, out var newItemSize);
            ColumnCount = newItemsPerRow;
            ItemSize = newItemSize;
            // For example, 10 items at 3 per row need ceil(10/3) = 4 rows. With a row height of
            // 110 including spacing, the container becomes 440 plus the trailing size.
            _totalRowCount = Mathf.CeilToInt((float) ItemCount / ColumnCount);
            var totalHeight = _totalRowCount * ItemSizeWithSpacing.y;
            ContentContainer.style.height = new StyleLength(totalHeight + ExtraTrailingSize);
            UpdateView();
        }

        /// <summary>
        /// Releases rows outside the view and creates new rows inside the view.
        /// </summary>
        private void UpdateView()
        {
            var viewRect = ScrollView.ContentViewport.worldBound;
            var contentRect = ContentContainer.worldBound;
            // The viewport edges are converted into offsets from the content's top, so row n
            // starts at n times the row height.
            var viewMin = viewRect.yMin - contentRect.yMin;
            var viewMax = viewRect.yMax - contentRect.yMin;

            var rowHeight = ItemSizeWithSpacing.y;

            // For example, a viewport covering offsets 250 to 600 with row height 110 spans rows 2
            // to 5, a view count of 4.
            var viewMinIndex = Mathf.FloorToInt(viewMin / rowHeight);
            var viewMaxIndex = Mathf.FloorToInt(viewMax / rowHeight);
            var viewCount = viewMaxIndex - viewMinIndex + 1;

            // Releasing runs first, so the additions below start from a run of rows that lies
            // inside the view.
            ReleaseVisibleRowsOutsideOfView(viewMinIndex, viewMaxIndex);
            AddRowsInViewBeforeMinVisibleRow(viewMinIndex, viewCount);
            AddRowsInViewAfterMaxVisibleRow(viewMaxIndex, viewCount);
        }

        private void ReleaseVisibleRowsOutsideOfView(int viewMinIndex, int viewMaxIndex)
        {
            int maxVisibleIndex;
            
            if (viewMinIndex > _minVisibleIndex)
            {
                // Rows above the view are dropped from the front. The count is capped at the list
                // length, so a jump far downward empties the list rather than overrunning it.
                var indexDiff = Mathf.Min(viewMinIndex - _minVisibleIndex, _visibleRows.Count);
                for (var i = 0; i < indexDiff; i++)
                {
                    _rowPool.Release(_visibleRows[i]);
                }

                _visibleRows.RemoveRange(0, indexDiff);
                _minVisibleIndex = viewMinIndex;
            }

            maxVisibleIndex = _minVisibleIndex + _visibleRows.Count - 1;
            
            if (viewMaxIndex < maxVisibleIndex)
            {
                // Rows below the view are dropped from the back, with the same cap.
                var indexDiff = Mathf.Min(maxVisibleIndex - viewMaxIndex, _visibleRows.Count);
                for (var i = 0; i < indexDiff; i++)
                {
                    _rowPool.Release(_visibleRows[_visibleRows.Count - indexDiff + i]);
                }

                _visibleRows.RemoveRange(_visibleRows.Count - indexDiff, indexDiff);
            }
        }

        private void AddRowsInViewBeforeMinVisibleRow(int viewMinIndex, int viewCount)
        {
            // Rows are added only when the view starts above the first live row and that row is
            // not already row 0.
            if (viewMinIndex >= _minVisibleIndex || _minVisibleIndex <= 0) return;
            
            var minViewIndex = Mathf.Max(0, viewMinIndex);
            // The count is the smallest of three values: the gap up to the first live row, the
            // rows the view can hold, and the rows that exist from the start index. For example,
            // live rows from 6 and a view from row 2 with count 4 give rows 2 to 5.
            var count = Mathf.Min(new[] {_minVisibleIndex - minViewIndex, viewCount, _totalRowCount - minViewIndex});
            for (var i = 0; i < count; i++)
            {
                var index = minViewIndex + i;
                CreateRowForIndex(index, i);
            }

            _minVisibleIndex = minViewIndex;
        }

        private void AddRowsInViewAfterMaxVisibleRow(int viewMaxIndex, int viewCount)
        {
            var maxVisibleIndex = _minVisibleIndex + _visibleRows.Count - 1;
            // Returns when the view ends at or above the last live row, or when that row is
            // already the final row of the list.
            if (viewMaxIndex <= maxVisibleIndex || maxVisibleIndex >= _totalRowCount - 1) return;
            
            var maxIndex = Mathf.Min(_totalRowCount - 1, viewMaxIndex);
            var count = Mathf.Min(maxIndex - maxVisibleIndex, viewCount);
            for (var i = 0; i < count; i++)
            {
                var index = maxVisibleIndex + i + 1;
                CreateRowForIndex(index, _visibleRows.Count);
            }

            // The first live row is recomputed by counting back from maxIndex by the number of
            // live rows.
            _minVisibleIndex = maxIndex - _visibleRows.Count + 1;
        }

        private void CreateRowForIndex(int index, int listIndex)
        {
            // Row n sits at n times the row height including vertical spacing. For example, row 3
            // with height 110 has a top of 330.
            var rowTop = index * ItemSizeWithSpacing.y;
            var row = _rowPool.Get();
            _visibleRows.Insert(listIndex, row);
            row.style.top = new StyleLength(rowTop);
            row.Bind(index);
        }

        
        /// <summary>
        /// Determines the top item index for a given content scroll position.
        /// </summary>
        public int GetItemIndexForScrollPosition(float scrollPosition)
        {
            // Whole rows are counted from the scroll position and turned into the index of that
            // row's first item. For example, position 250, row height 110 and 4 columns give row 2
            // and item 8.
            return Mathf.FloorToInt(scrollPosition / ItemSizeWithSpacing.y) * ColumnCount;
        }

        /// <summary>
        /// Determines the content scroll position for a given top item index.
        /// </summary>
        public float GetScrollPositionForItemIndex(int itemIndex)
        {
            // Integer division first snaps the index to the start of its row. For example, item 10
            // with 4 columns is row 2, at scroll position 220 when the row height is 110.
            return itemIndex / ColumnCount * ItemSizeWithSpacing.y;
        }

        /// <summary>
        /// Returns whether a given item index is in the current scroll view.
        /// </summary>
        public bool IsIndexInView(int index)
        {
            var row = index / ColumnCount;
            // The row is checked against the live run of rows, which can differ from the exact
            // viewport.
            return row >= _minVisibleIndex && row < _minVisibleIndex + _visibleRows.Count;
        }

        private class Row : VisualElement
        {
            public const string ClassName = "wrapping-list-view__row";

            private readonly WrappingVirtualListViewComponent<TAbstract, TConcrete> _owner;

            public TConcrete[] Items => _items;

            private TConcrete[] _items;
            private int _startIndex;
            private bool _isBound;
            
            public Row(WrappingVirtualListViewComponent<TAbstract, TConcrete> owner)
            {
                _owner = owner;
                style.flexDirection = FlexDirection.Row;
                // Height follows the owner's current item size, which UpdateItemSize re-applies
                // each time the pool hands the row out.
                style.height = _owner.ItemSize.y;
                AddToClassList(ClassName);
            }

            public void UpdateItemSize()
            {
                style.height = _owner.ItemSize.y;
                if (_items == null) return;
                
                for (var i = 0; i < _items.Length; i++)
                {
                    UpdateBoundsOfItem(_items[i], i);
                }
            }

            private void UpdateBoundsOfItem(TConcrete item, int index)
            {
                item.RootElement.style.width = _owner.ItemSize.x;
                item.RootElement.style.height = _owner.ItemSize.y;
                item.RootElement.style.position = Position.Absolute;
                item.RootElement.style.left = index * _owner.ItemSizeWithSpacing.x;
            }
            
            public void Unbind()
            {
                // This guard keeps a row that was never bound, or is released twice, from calling
                // UnbindAction.
                if (!_isBound) return;
                
                for (var i = 0; i < _items.Length; i++)
                {
                    _owner.UnbindAction.Invoke(_items[i], _startIndex + i);
                }

                _isBound = false;
            }
            
            private void CreateItem(int index)
            {
                var item = _owner._createAction();
                _items[index] = item;
                UpdateBoundsOfItem(item, index);
                Add(item.RootElement);
            }

            public void Bind(int index)
            {
                Unbind();
                
                // Index of the row's first item. The last row may be short: with 10 items and 3
                // columns, row 3 starts at 9 and holds one item.
                _startIndex = index * _owner.ColumnCount;
                var count = Mathf.Min(_owner.ColumnCount, _owner.ItemCount - _startIndex);
                // Item elements are reused across bindings. The array is created on first use,
                // trimmed by removing surplus elements, or extended with new ones from the create
                // callback.
                if (_items == null)
                {
                    _items = new TConcrete[count];
                    for (var i = 0; i < count; i++)
                    {
                        CreateItem(i);
                    }
                }
                else if (_items.Length > count)
                {
                    for (var i = count; i < _items.Length; i++)
                    {
                        Remove(_items[i].RootElement);
                    }
                    Array.Resize(ref _items, count);
                }
                else if (_items.Length < count)
                {
                    var previousLength = _items.Length;
                    Array.Resize(ref _items, count);

                    for (var i = previousLength; i < count; i++)
                    {
                        CreateItem(i);
                    }
                }
                
                for (var i = 0; i < _items.Length; i++)
                {
                    // Each item is bound with its absolute index in the list.
                    _owner.BindAction.Invoke(_items[i], _startIndex + i);
                }

                _isBound = true;
            }
        }
    }
}
