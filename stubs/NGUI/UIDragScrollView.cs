// Stand-in for the NGUI asset's UIDragScrollView, written from the program's calls: dragging or scrolling over this
// object drags or scrolls the scroll view it is in.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    protected virtual void Start()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled && NGUITools.GetActive(scrollView)) scrollView.Drag(delta);
    }

    protected virtual void OnScroll(float delta)
    {
        if (scrollView != null && enabled && NGUITools.GetActive(scrollView)) scrollView.Scroll(delta);
    }
}
