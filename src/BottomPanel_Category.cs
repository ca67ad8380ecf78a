/*
 * Connects the category list's scroll view to a scrollbar in a sibling overlay panel, exposes the
 * last started instance statically, and offers refresh and reset calls.
 */
using UnityEngine;
using Studio.DataModel.Model;

public class BottomPanel_Category : MonoBehaviour
{
	public static BottomPanel_Category Current;

	UIScrollBar verticalScrollBar;
	UIScrollView scrollView;

	void Start()
	{
		verticalScrollBar = transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
		scrollView = transform.GetComponent<UIScrollView>();
		Current = this;
		resetScrollBarPos();
	}

	public void updateScrollBar()
	{
		scrollView.InvalidateBounds();
		verticalScrollBar.ForceUpdate();
	}

	public void resetScrollBarPos()
	{
		// A full bar size and value 0 rewind the bar before the view itself is reset.
		verticalScrollBar.barSize = 1;
		verticalScrollBar.value = 0;
		scrollView.ResetPosition();
	}
}
