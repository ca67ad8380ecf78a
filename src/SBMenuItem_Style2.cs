/*
 * Drop-down item with two labels, a main text on the "Text" child and a sub text on the "SubText"
 * child. Both properties look the labels up on first use, so callers can read or write the text
 * before init has run. enable and disable switch the labels between black and grey and toggle the
 * collider that takes input. init caches the labels and, on its first run, records the main
 * label's text as originalText.
 */
using UnityEngine;

/// <summary>
///  @brief 서브 텍스트를지원하는 드롭다운 메뉴 아이템입니다.
/// </summary>
[AddComponentMenu("SB/Menu Item Style2 : SubModelDropDown")]
public class SBMenuItem_Style2 : SBMenuItem
{
    /// <summary>
    /// Filled by getComponents together with subTextLabel.
    /// </summary>
    UILabel mainTextLabel;

    UILabel subTextLabel;

    /// <summary>
    /// Main text를 변경합니다.
    /// </summary>
    public string MainText
    {
        // Looks the label up lazily, so reading the text works even before init.
        get
        {
            if (mainTextLabel == null)
            {
                this.getComponents();
            }

            return mainTextLabel.text;
        }
        set
        {
            if (mainTextLabel == null)
            {
                this.getComponents();
            }

            mainTextLabel.text = value;
        }
    }

    /// <summary>
    /// Sub Text를 변경합니다.
    /// </summary>
    public string SubText
    {
        get
        {
            if (subTextLabel == null)
            {
                this.getComponents();
            }

            return subTextLabel.text;
        }
        set
        {
            if (subTextLabel == null)
            {
                this.getComponents();
            }

            subTextLabel.text = value;
        }
    }

    public override void enable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            // Enabled Style2 labels are black rather than white.
            label.color = Color.black;
        }

        GetComponent<BoxCollider>().enabled = true;
    }

    public override void disable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
            label.color = Color.gray;
        }

        GetComponent<BoxCollider>().enabled = false;
    }

    public override void init()
    {
        this.getComponents();

        // Any originalText assigned earlier is kept.
        if (originalText == null)
        {
            originalText = mainTextLabel.text;
        }
    }

    private void getComponents()
    {
        // Both children must exist; a null check in either property refreshes both cached labels.
        this.mainTextLabel = this.transform.Find("Text").GetComponent<UILabel>();
        this.subTextLabel = this.transform.Find("SubText").GetComponent<UILabel>();
    }
}
