/*
 * Drives a pair of step buttons for a ScrollView along one axis and shows each button only while
 * the view can still scroll that way. A click finds the nearest child item cut off at the edge in
 * that direction and animates the scroll so the item becomes fully visible. Changes to the
 * scroller value and geometry changes of the viewport or content both re-run the edge check.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
	public class ScrollButtonsViewComponent
	{
		public enum ScrollType
		{
			Vertical = 0,
			Horizontal = 1,
			// The home screen tabs name their horizontal strips by these; each still steps one item.
			Proportional = Horizontal,
			Percentage = Horizontal
		}

		public ScrollView ScrollView { get; }
		public VisualElement ItemContainer { get; }
		public Button ScrollNegativeButton { get; }
		public Button ScrollPositiveButton { get; }
		public VisualElement ScrollNegativeButtonHideElement { get; }
		public VisualElement ScrollPositiveButtonHideElement { get; }
		public float ScrollTransitionTime { get; }
		public ScrollType Type { get; }

		/// <summary>
		/// Proportional and Percentage share Horizontal's value, so they select the x axis and the
		/// horizontal scroller here too.
		/// </summary>
		private float ScrollOffset => Type == ScrollType.Horizontal ? ScrollView.scrollOffset.x : ScrollView.scrollOffset.y;
		private Scroller Scroller => Type == ScrollType.Horizontal ? ScrollView.horizontalScroller : ScrollView.verticalScroller;

		public ScrollButtonsViewComponent(
			ScrollView scrollView,
			VisualElement itemContainer,
			Button scrollNegativeButton,
			Button scrollPositiveButton,
			VisualElement scrollNegativeButtonHideElement,
			VisualElement scrollPositiveButtonHideElement,
			float scrollTransitionTime = 0.1f,
			ScrollType type = ScrollType.Horizontal)
		{
			ScrollView = scrollView;
			ItemContainer = itemContainer;
			ScrollNegativeButton = scrollNegativeButton;
			ScrollPositiveButton = scrollPositiveButton;
			ScrollNegativeButtonHideElement = scrollNegativeButtonHideElement;
			ScrollPositiveButtonHideElement = scrollPositiveButtonHideElement;
			ScrollTransitionTime = scrollTransitionTime;
			Type = type;

			scrollNegativeButton.clicked += OnClickScrollNegative;
			scrollPositiveButton.clicked += OnClickScrollPositive;
			scrollView.contentViewport.RegisterCallback<GeometryChangedEvent>(OnScrollViewGeometryChanged);
			scrollView.contentContainer.RegisterCallback<GeometryChangedEvent>(OnScrollViewGeometryChanged);
			Scroller.valueChanged += _ => UpdateButtonsVisible();

			UpdateButtonsVisible();
		}

		public void UpdateButtonsVisible()
		{
			// An offset at or beyond a scroller limit counts as an edge. The optional hide
			// elements fade along with their button instead of leaving the layout.
			bool isAtNegativeEdge = ScrollOffset <= Scroller.lowValue;
			ScrollNegativeButton.style.display = isAtNegativeEdge ? DisplayStyle.None : DisplayStyle.Flex;
			if (ScrollNegativeButtonHideElement != null)
				ScrollNegativeButtonHideElement.style.opacity = isAtNegativeEdge ? 0f : 1f;

			bool isAtPositiveEdge = ScrollOffset >= Scroller.highValue;
			ScrollPositiveButton.style.display = isAtPositiveEdge ? DisplayStyle.None : DisplayStyle.Flex;
			if (ScrollPositiveButtonHideElement != null)
				ScrollPositiveButtonHideElement.style.opacity = isAtPositiveEdge ? 0f : 1f;
		}

		private async UniTask DelayedUpdateButtonsVisible()
		{
			// Resumes on a later player-loop step, so the check reads the scroller limits after
			// the geometry callback has returned rather than during it.
			await UniTask.Yield();
			UpdateButtonsVisible();
		}

		private void OnScrollViewGeometryChanged(GeometryChangedEvent evt)
		{
			DelayedUpdateButtonsVisible().Forget();
		}

		private void OnClickScrollNegative()
		{
			if (ScrollOffset <= Scroller.lowValue)
				return;

			var scrollDir = Type == ScrollType.Horizontal ? Vector2.left : Vector2.down;
			var transform = ScrollView.contentViewport.worldBound;
			// Walking backwards from the last child finds the nearest item whose leading edge lies
			// before the viewport's leading edge. The target offset lines up that item's far edge
			// with the viewport's far edge. Example: a viewport spanning 0 to 300, offset 500 and
			// a child spanning -80 to 20 give 500+(20-300)=220.
			for (int i = ItemContainer.childCount - 1; i >= 0; i--)
			{
				var child = ItemContainer[i];
				var childTransform = child.worldBound;
				var offsetDir = childTransform.min - transform.min;
				if (Vector2.Dot(scrollDir, offsetDir) > 0)
				{
					ScrollView.ScrollOverTime(ScrollView.scrollOffset + childTransform.max - transform.max, ScrollTransitionTime).Forget();
					break;
				}
			}
		}

		private void OnClickScrollPositive()
		{
			if (ScrollOffset >= Scroller.highValue)
				return;

			var scrollDir = Type == ScrollType.Horizontal ? Vector2.right : Vector2.up;
			var transform = ScrollView.contentViewport.worldBound;
			int count = ItemContainer.childCount;
			// Walking forwards finds the first item that sticks out past the viewport's far edge.
			// The scroll then puts that item's leading edge at the viewport's leading edge.
			// Example: a viewport spanning 0 to 300, offset 0 and a child spanning 250 to 350 give
			// 250.
			for (int i = 0; i < count; i++)
			{
				var child = ItemContainer[i];
				var childTransform = child.worldBound;
				var offsetDir = childTransform.max - transform.max;
				if (Vector2.Dot(scrollDir, offsetDir) > 0)
				{
					ScrollView.ScrollOverTime(ScrollView.scrollOffset + childTransform.min - transform.min, ScrollTransitionTime).Forget();
					break;
				}
			}
		}
	}
}
