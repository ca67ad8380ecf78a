/*
 * When the flow content is shorter than the visible area, this recomputes the scroll view's bounds
 * and forces the scroll bar to refresh.
 */
using UnityEngine;

namespace PriviNex.UI
{
	public class ScrollViewControllerBehaviour : MonoBehaviour
	{
		[SerializeField] private UIFlow scrollViewFlow;
		[SerializeField] private UIWidget scrollViewArea;
		[SerializeField] private UIScrollBar uiScrollBar;
		[SerializeField] private UIScrollView scrollView; 

		private void UpdateScrollSize()
		{
			if (scrollViewFlow.height < scrollViewArea.height)
			{
				scrollView.InvalidateBounds();
				uiScrollBar.ForceUpdate();
			}
		}
	}
}
