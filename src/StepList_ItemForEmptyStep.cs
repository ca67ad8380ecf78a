/*
 * List row for an empty step: it binds to a StepList_PartItemMeta like a part row but has no part,
 * and only indents its title by the meta's depth once Start has cached the label.
 */
using UnityEngine;

public class StepList_ItemForEmptyStep : MonoBehaviour, IStepList_PartItem
{
    bool m_isStarted = false;

    StepList_PartItemMeta m_partItemMeta;
    UILabel m_titleLabel;

    public Transform Transform
    {
        get
        {
            return transform;
        }
    }

    public StepList_PartItemMeta PartItemMeta
    {
        get
        {
            return m_partItemMeta;
        }
        set
        {
            // Assigning the same meta is a no-op; the old meta's back-link is cleared only if it
            // still points here, and the new meta is linked and flagged for a redraw.
            if(m_partItemMeta == value)
            {
                return;
            }
            if(m_partItemMeta != null && m_partItemMeta.PartItem == this)
            {
                m_partItemMeta.PartItem = null;
            }
            m_partItemMeta = value;
            if(m_partItemMeta != null)
            {
                m_partItemMeta.PartItem = this;
                m_partItemMeta.IsNeedUpdateState = true;
            }
        }
    }

    public LDrawPart Part
    {
        get
        {
            return null;
        }
    }

    // Empty step
    public string Title { get; set; }
    

    private void UpdateLayout()
    {
        // The indent is 24 + 15 × depth, so depth 2 gives 54.
        m_titleLabel.leftAnchor.absolute = 24 + 15 * PartItemMeta.Depth;
        m_titleLabel.UpdateAnchors();
    }

    public bool UpdateAll()
    {
        // Returns false before Start, so the meta keeps its update pending.
        if(!m_isStarted)
        {
            return false;
        }
        UpdateLayout();
        return true;
    }

    void Start()
    {
        m_titleLabel = transform.Find("Container").Find("Label").GetComponent<UILabel>();
        m_isStarted = true;
    }

    private void OnDestroy()
    {
        if (m_partItemMeta != null && m_partItemMeta.PartItem == this)
        {
            m_partItemMeta.PartItem = null;
        }
    }
}
