/*
 * Shows or clears the selected state of one recent-image tile: a highlight object and a bold
 * label.
 */
using UnityEngine;

public class Mosaic_LeftPanel_ImageItem : MonoBehaviour
{
    public UILabel m_UILabel_label;

    public GameObject m_GameObject_Highlight;

    public void SetHighlight(bool enable)
    {
        this.m_GameObject_Highlight.SetActive(enable);
        if (enable)
        {
            this.m_UILabel_label.fontStyle = FontStyle.Bold;
            return;
        }
        this.m_UILabel_label.fontStyle = FontStyle.Normal;
    }
}
