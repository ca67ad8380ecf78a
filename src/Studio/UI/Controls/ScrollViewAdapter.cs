/*
 * Exposes a UI Toolkit ScrollView through the IScrollView interface. Each property and ScrollTo is
 * forwarded straight to the wrapped instance, and the adapter keeps no state of its own. Reads
 * therefore always reflect the ScrollView's current values, and writes take effect on it at once.
 * Code written against IScrollView can be given this adapter around the real control.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    public class ScrollViewAdapter : IScrollView
    {
        /// <summary>
        /// The ScrollView is not null-checked, so every forwarding member throws
        /// NullReferenceException if it was built with null.
        /// </summary>
        public ScrollView ScrollView { get; }

        public ScrollViewAdapter(ScrollView scrollView)
        {
            ScrollView = scrollView;
        }

        public ScrollerVisibility HorizontalScrollerVisibility
        {
            get => ScrollView.horizontalScrollerVisibility;
            set => ScrollView.horizontalScrollerVisibility = value;
        }

        public ScrollerVisibility VerticalScrollerVisibility
        {
            get => ScrollView.verticalScrollerVisibility;
            set => ScrollView.verticalScrollerVisibility = value;
        }

        public Vector2 ScrollOffset
        {
            get => ScrollView.scrollOffset;
            set => ScrollView.scrollOffset = value;
        }

        public float HorizontalPageSize
        {
            get => ScrollView.horizontalPageSize;
            set => ScrollView.horizontalPageSize = value;
        }

        public float VerticalPageSize
        {
            get => ScrollView.verticalPageSize;
            set => ScrollView.verticalPageSize = value;
        }

        public float MouseWheelScrollSize
        {
            get => ScrollView.mouseWheelScrollSize;
            set => ScrollView.mouseWheelScrollSize = value;
        }

        public float ScrollDecelerationRate
        {
            get => ScrollView.scrollDecelerationRate;
            set => ScrollView.scrollDecelerationRate = value;
        }

        public float Elasticity
        {
            get => ScrollView.elasticity;
            set => ScrollView.elasticity = value;
        }

        /// <summary>
        /// This is the interval, in milliseconds, between steps of the elastic snap-back animation.
        /// </summary>
        public long ElasticAnimationIntervalMs
        {
            get => ScrollView.elasticAnimationIntervalMs;
            set => ScrollView.elasticAnimationIntervalMs = value;
        }

        /// <summary>
        /// Elasticity only applies when this behaviour is Elastic.
        /// </summary>
        public ScrollView.TouchScrollBehavior TouchScrollBehavior
        {
            get => ScrollView.touchScrollBehavior;
            set => ScrollView.touchScrollBehavior = value;
        }

        public ScrollView.NestedInteractionKind NestedInteractionKind
        {
            get => ScrollView.nestedInteractionKind;
            set => ScrollView.nestedInteractionKind = value;
        }

        /// <summary>
        /// This returns the ScrollView itself, so callers can place it in a hierarchy or style it.
        /// </summary>
        public VisualElement VisualElement => ScrollView;
        public VisualElement ContentViewport => ScrollView.contentViewport;
        /// <summary>
        /// Children added to the ScrollView end up in this container, inside ContentViewport.
        /// </summary>
        public VisualElement ContentContainer => ScrollView.contentContainer;
        public Scroller HorizontalScroller => ScrollView.horizontalScroller;
        public Scroller VerticalScroller => ScrollView.verticalScroller;

        public ScrollViewMode Mode
        {
            get => ScrollView.mode;
            set => ScrollView.mode = value;
        }

        /// <summary>
        /// The child must sit inside ContentContainer for ScrollView.ScrollTo to accept it.
        /// </summary>
        public void ScrollTo(VisualElement child)
        {
            ScrollView.ScrollTo(child);
        }
    }
}
