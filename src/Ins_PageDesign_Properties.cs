/*
 * Shows the property tab that matches the kind of component selected on the page view, and
 * re-anchors the panel's children after a selection change or a screen-size change. Start
 * subscribes to the page view's static selection event and the preferences' screen-size event,
 * then runs the selection handler once so the first tabs shown match. The screen-size handler only
 * raises a flag, and the selection handler raises the same flag after switching tabs. Update
 * clears the flag and broadcasts UpdateAnchors, so several events in one frame lead to one
 * re-anchor pass.
 */
using UnityEngine;

public class Ins_PageDesign_Properties : MonoBehaviour
{
    private void Awake()
    {
        // The last instance to wake overwrites the static reference.
        current = this;
    }

    /// <summary>
    /// Set by either event handler and cleared by Update, which then runs one re-anchor pass.
    /// </summary>
    private bool IsScreenSizeChanged
    {
        get;
        set;
    }

    /// <summary>
    /// Kept in step with the GameObject's active state by Hide and Show only.
    /// </summary>
    public bool IsHide
    {
        get;
        set;
    }

    public void Hide()
    {
        IsHide = true;
        gameObject.SetActive(false);
    }

    public void Show()
    {
        IsHide = false;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Outer tab control; it is reset to its first tab on every selection change.
    /// </summary>
    public SBTabControl TabControl;
    /// <summary>
    /// Inner tab control whose tab indices are fixed by the component-type switch in the selection
    /// handler.
    /// </summary>
    public SBTabControl ProperticesTabControl;

    public static Ins_PageDesign_Properties current;

    // Use this for initialization
    void Start()
    {
        // These are static events, so the same delegates must be removed in OnDestroy, or the
        // events keep calling this destroyed component.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChangeSelectingItem;
        Preferences.Instance.onScreenSizeChanged += HandleOnScreenSizeChanged;

        // Syncs the tabs to whatever is already selected, because the event only fires on later
        // changes.
        HandleOnSelectingComponentChangeSelectingItem();
    }

    void OnDestroy()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChangeSelectingItem;
        Preferences.Instance.onScreenSizeChanged -= HandleOnScreenSizeChanged;
    }

    private void HandleOnScreenSizeChanged()
    {
        IsScreenSizeChanged = true;
    }

    private void HandleOnSelectingComponentChangeSelectingItem()
    {
        // With no page view, the tabs are left as they are and no re-anchor is requested.
        if (Ins_PageDesign_PageView.Current == null)
            return;

        TabControl.SetActiveTab(0, true);
        // Any component type without its own case falls to inner tab 0. CallOut and CallOutArrow
        // share tab 5, and Image and Text use tabs 7 and 8.
        switch (Ins_PageDesign_PageView.Current.SelectingComponentType)
        {
            default:
                ProperticesTabControl.SetActiveTab(0, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.StepPrview:   
                ProperticesTabControl.SetActiveTab(1, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.PartList:
                ProperticesTabControl.SetActiveTab(2, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.StepNumber:
                ProperticesTabControl.SetActiveTab(3, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview:
                ProperticesTabControl.SetActiveTab(4, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.Image:
                ProperticesTabControl.SetActiveTab(7, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.Text:
                ProperticesTabControl.SetActiveTab(8, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.CallOut:
            case Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow:
                ProperticesTabControl.SetActiveTab(5, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.CallOutStep:
                ProperticesTabControl.SetActiveTab(6, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.Arrow:
                ProperticesTabControl.SetActiveTab(9, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.SizeGuide:
                ProperticesTabControl.SetActiveTab(10, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.BOM:
                ProperticesTabControl.SetActiveTab(11, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.Lock:
                ProperticesTabControl.SetActiveTab(12, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.BufferExchange:
                ProperticesTabControl.SetActiveTab(13, true);
                break;
            case Ins_PageDesign_PageView.SelectingComponentT.ColorGuide:
                ProperticesTabControl.SetActiveTab(14, true);
                break;
        }


        // Switching tabs can change the layout, so the children are re-anchored on the next frame.
        IsScreenSizeChanged = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (IsScreenSizeChanged)
        {
            IsScreenSizeChanged = false;

            // Only direct children are looped over, and BroadcastMessage reaches each child's
            // whole subtree. DontRequireReceiver stops errors on objects that have no
            // UpdateAnchors method.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            }
        }


    }
}
