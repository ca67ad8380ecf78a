/*
 * Contract that exposes the settings of a UI Toolkit ScrollView: scroller visibility, offset, page
 * sizes, wheel step, deceleration, elasticity with its animation interval in milliseconds, touch
 * and nested-interaction behavior, and mode. It also exposes the underlying elements, including
 * the viewport, the content container and both scrollers, and it can scroll a given child element
 * into view.
 */
namespace Studio.UI.Controls
{
    using UnityEngine;
    using UnityEngine.UIElements;

    public interface IScrollView
    {
        ScrollerVisibility HorizontalScrollerVisibility { get; set; }
        ScrollerVisibility VerticalScrollerVisibility { get; set; }
        Vector2 ScrollOffset { get; set; }
        float HorizontalPageSize { get; set; }
        float VerticalPageSize { get; set; }
        float MouseWheelScrollSize { get; set; }
        float ScrollDecelerationRate { get; set; }
        float Elasticity { get; set; }
        long ElasticAnimationIntervalMs { get; set; }
        ScrollView.TouchScrollBehavior TouchScrollBehavior { get; set; }
        ScrollView.NestedInteractionKind NestedInteractionKind { get; set; }
        
        VisualElement VisualElement { get; }
        VisualElement ContentViewport { get; }
        VisualElement ContentContainer { get; }
        Scroller HorizontalScroller { get; }
        Scroller VerticalScroller { get; }
        
        ScrollViewMode Mode { get; set; }

        void ScrollTo(VisualElement child);
    }
}
