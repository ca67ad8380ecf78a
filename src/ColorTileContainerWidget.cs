/*
 * Builds a titled, collapsible section that lays out tiles in a UIFlow. Most public methods look
 * up children on demand, so callers can add tiles, set the arrangement or set the title before
 * Start runs. UpdateFlowLayout repositions the flow and sets the collapsible height to the flow
 * height plus 30 px for the title. It then raises onResizeWidget. After Start, that happens on
 * every UIWidget change. Clicking the collapse icon toggles the section, swaps the icon sprite and
 * raises onResizeWidget.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorTileContainerWidget : MonoBehaviour
{
    public delegate void VoidDelegator();

    public VoidDelegator onResizeWidget;

    // widgets
    private UISprite uiSprite_CollapseIcon;
    private UILabel titleLabel;
    private UIFlow flowLayout;
    private CollapsableWidget collapsableWidget;

    //====================== methods ========================//
    private void OnFinishTweenCollapsableWidget(bool state)
    {
        // The state argument is ignored; the icon follows collapsableWidget.isCollapsed.
        if (collapsableWidget.isCollapsed)
        {
            uiSprite_CollapseIcon.spriteName = "steps-right";
        }
        else
        {
            uiSprite_CollapseIcon.spriteName = "steps-down";
        }
        if (onResizeWidget != null) onResizeWidget.Invoke();
    }

    public void addTileGO(GameObject tileGO)
    {
        if (flowLayout == null) getComponents();

        flowLayout.AddChild(tileGO.transform);
        tileGO.transform.localScale = Vector3.one;
    }
    public List<Transform> getChildList()
    {
        if (flowLayout == null) getComponents();
        return flowLayout.GetChildList();
    }
    public void setArrangement(UIFlow.Arrangement arrangement)
    {
        if (flowLayout == null) getComponents();
        flowLayout.arrangement = arrangement;
    }

    /// <summary>
    /// No on-demand lookup here, so it depends on fields already set by Start or an earlier call.
    /// </summary>
    public void UpdateFlowLayout()
    {
        flowLayout.Reposition();
        collapsableWidget.ChangeOriginalHeight(flowLayout.height + 30); // 30px is for title
        if (onResizeWidget != null) onResizeWidget.Invoke();
    }

    public void setTitle(string newTitle)
    {
        if (titleLabel == null) getComponents();
        titleLabel.text = newTitle;
    }

    private void OnClickCollapseIcon(GameObject obj)
    {
        collapsableWidget.CollapseNExpansion();
        // Refreshes the icon and resize right after toggling, without waiting for the tween to
        // finish.
        OnFinishTweenCollapsableWidget (false);
    }

    /// <summary>
    /// Get child components
    /// </summary>
    private void getComponents()
    {
        titleLabel = transform.Find("Title").GetComponentInChildren<UILabel>();
        flowLayout = transform.Find("Container").GetComponent<UIFlow>();
        collapsableWidget = transform.GetComponent<CollapsableWidget>();
        uiSprite_CollapseIcon = transform.Find("Title").Find("CollapseIcon").GetComponent<UISprite>();
    }
    #region MonoBehaviour Methods
    

    /// <summary>
    /// Initialize components
    /// </summary>
    private void Start()
    {
        // Skips the lookup if an earlier public call already did it.
        if (titleLabel == null) getComponents();
        // Assignment replaces any other onFinishTween handler on the collapsible widget.
        collapsableWidget.onFinishTween = OnFinishTweenCollapsableWidget;
        GetComponent<UIWidget>().onChange += UpdateFlowLayout;
        uiSprite_CollapseIcon.GetComponent<UIEventListener>().onClick += OnClickCollapseIcon;
    }

    #endregion
}
