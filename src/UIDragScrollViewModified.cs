using UnityEngine;

/// <summary>
/// Lets a drag or wheel over this object move the scroll view it belongs to (the given one,
/// or the nearest in its parents), as NGUI's UIDragScrollView does, for areas that also take drops.
/// </summary>
public class UIDragScrollViewModified : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start()
    {
        if (scrollView == null)
        {
            scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && NGUITools.GetActive(this))
        {
            scrollView.Drag(delta);
        }
    }

    void OnScroll(float delta)
    {
        if (scrollView != null && NGUITools.GetActive(this))
        {
            scrollView.Scroll(delta);
        }
    }
}
