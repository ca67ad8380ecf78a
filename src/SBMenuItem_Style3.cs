/*
 * Popup menu item with a single "Text" label and an optional highlight object. IsSelecting only
 * toggles that highlight. MainText looks the label up lazily. enable and disable switch the labels
 * between black and grey and toggle the BoxCollider. init caches the label, keeps any existing
 * originalText and then applies the disabled state if it is set.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style3 : PopUpMenu")]
public class SBMenuItem_Style3 : SBMenuItem
{
    UILabel mainTextLabel;

    /// <summary>
    /// Optional; when it is unassigned, IsSelecting has no effect.
    /// </summary>
    public GameObject m_GameObject_Highlight;
    /// <summary>
    /// This property can only be written, and the value shows or hides the highlight.
    /// </summary>
    public bool IsSelecting
    {
        set
        {
            if(m_GameObject_Highlight != null)
            {
                m_GameObject_Highlight.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Main text를 변경합니다.
    /// </summary>
    public string MainText
    {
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

    public override void enable()
    {
        UILabel[] components = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in components)
        {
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

        if (originalText == null)
        {
            originalText = mainTextLabel.text;
        }

        // Applied after the label lookup, so disable's grey overrides the prefab colour.
        if (isDisable == true)
        {
            disable();
        }
    }

    private void getComponents()
    {
        // Requires a child named "Text".
        this.mainTextLabel = this.transform.Find("Text").GetComponent<UILabel>();
    }
}
