/*
 * Keeps two collapsible sections, suggested and all parts, in step inside a flow layout. Each is
 * sized to the container height minus 32, and when either finishes a tween the other expands or
 * collapses to match. Every change resizes the children to the parent's width and repositions the
 * flow.
 */
using UnityEngine;

public class FlowLayoutHandlerForReplace : MonoBehaviour
{
    public UIWidget container;
    public CollapsableWidget suggested;
    public CollapsableWidget allParts;
    void Start()

    {
        allParts.ChangeOriginalHeight(container.height - 32 );
        suggested.ChangeOriginalHeight(container.height - 32);

        suggested.onFinishTween += HandleCollapsableWidgetChanged_Suggested;
        allParts.onFinishTween += HandleCollapsableWidgetChanged_AllParts;

        UpdateAnchors();
    }
    /// <summary>
    /// Removes the handlers Start added, so the widgets stop calling a destroyed instance.
    /// </summary>
    void OnDestroy()
    {
        suggested.onFinishTween -= HandleCollapsableWidgetChanged_Suggested;
        allParts.onFinishTween -= HandleCollapsableWidgetChanged_AllParts;
    }
    void HandleCollapsableWidgetChanged_Suggested(bool state)
    {
        if (state)
        {
            allParts.expand();
        }
        else
        {

            allParts.collapse();
        }
        UpdateAnchors();
    }
    void HandleCollapsableWidgetChanged_AllParts(bool state)
    {

        if (state)
        {

            suggested.expand();
        }
        else
        {

            suggested.collapse();

        }
        UpdateAnchors();
    }

    /// <summary>
    /// Heights are refreshed on each call. Every child of this transform needs a UIWidget and gets
    /// the parent's width, then UIFlow repositions and both sections re-anchor by broadcast.
    /// </summary>
    void UpdateAnchors()
    {
        allParts.ChangeOriginalHeight(container.height - 32);
        suggested.ChangeOriginalHeight(container.height - 32);

        int width = transform.parent.GetComponent<UIWidget>().width;

        // update width
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<UIWidget>().width = width;
        }
        GetComponent<UIFlow>().Reposition(); // repostion         
        suggested.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        allParts.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }
}
