/*
 * Slides the page-design navigator panel in and out, and re-anchors its children after the screen
 * size changes. Start registers the instance as the static Current and listens to Preferences for
 * size changes. The handler only raises a flag, and Update does the re-anchoring on the next
 * frame. Hide and Show move the widget by its own width by editing its left and right anchor
 * offsets.
 */
using UnityEngine;

public class Ins_PageDesign_Navigator : MonoBehaviour
{
    public static Ins_PageDesign_Navigator Current;

    private UIWidget m_mainWidget;

    public bool IsHide { get; set; }

    private bool IsScreenSizeChanged { get; set; }

    private void Start()
    {
        this.m_mainWidget = base.GetComponent<UIWidget>();
        Preferences.Instance.onScreenSizeChanged += new Preferences.VoidDelegate(this.HandleOnScreenSizeChanged);
        Ins_PageDesign_Navigator.Current = this;
    }

    private void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= new Preferences.VoidDelegate(this.HandleOnScreenSizeChanged);
    }

    /// <summary>
    /// Only raises a flag, so several size events before the next frame lead to a single re-anchor
    /// pass.
    /// </summary>
    private void HandleOnScreenSizeChanged()
    {
        this.IsScreenSizeChanged = true;
    }

    public void Hide()
    {
        this.IsHide = true;
        // With a width of 300, the left offset becomes -300 and the right offset 0, which puts the
        // widget just off the left edge.
        this.m_mainWidget.leftAnchor.absolute = -this.m_mainWidget.width;
        this.m_mainWidget.rightAnchor.absolute = 0;
    }

    public void Show()
    {
        this.IsHide = false;
        // Reverses Hide: with a width of 300, the offsets become 0 and 300, so the widget is back
        // at full width inside its anchor.
        this.m_mainWidget.leftAnchor.absolute = 0;
        this.m_mainWidget.rightAnchor.absolute = this.m_mainWidget.width;
    }

    private void Update()
    {
        if (this.IsScreenSizeChanged)
        {
            // Cleared before broadcasting, so each size change is handled once.
            this.IsScreenSizeChanged = false;
            for (int i = 0; i < base.transform.childCount; i++)
            {
                base.transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
