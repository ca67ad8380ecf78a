using System.Collections.Generic;
using UnityEngine;

public interface IStepList_ItemMeta
{
    MetaTypeT MetaType { get; }

    int Index { get; }

    bool IsNeedUpdateState { get; }

    void UpdateState();
}

/// <summary>
/// Each state setter raises IsNeedUpdateState only when its value actually changes.
/// </summary>
public class StepList_ItemMeta : IStepList_ItemMeta
{
    public delegate void VoidDelegate();

    public MetaTypeT MetaType { get; set; }

    /// <wm>
    ///     Called when IsNeedUpdateState is set to true
    /// </wm>
    public VoidDelegate onNeedUpdateState;

    bool m_isNeedUpdateState = false;

    /// <summary>
    ///     If true, on the next UI frame, invoke OnNeedUpdate function
    /// </summary>
    public bool IsNeedUpdateState
    {
        get
        {
            return m_isNeedUpdateState;
        }
        set
        {
            // Repeated sets are ignored. While the flag is already true, further changes do not
            // call onNeedUpdateState again.
            if (m_isNeedUpdateState == value)
            {
                return;
            }
            m_isNeedUpdateState = value;
            if (value && onNeedUpdateState != null)
            {
                onNeedUpdateState();
            }
        }
    }

    /// <summary>
    ///     Explicitly notify Specifying UI item need an update on the next frame
    /// </summary>
    /// <wm>
    ///     This needs an update in the case that
    ///       1. this class does not handle the relevant field (e.g. List.index),
    ///       2. no details update need to apply to this class
    ///     For example, when renumber function is called
    /// </wm>
    public void NotifyUpdateState()
    {
        // Unlike the setter, this calls the callback even when the flag is already true.
        if (onNeedUpdateState != null)
            onNeedUpdateState();
    }

    bool m_isNeedApplyChanges = false;

    public bool IsNeedApplyChanges
    {
        get
        {
            return m_isNeedApplyChanges;
        }
        set
        {
            if (m_isNeedApplyChanges == value)
            {
                return;
            }
            m_isNeedApplyChanges = value;
            // Any change, including a reset to false by ApplyChanges, also asks for a UI update.
            IsNeedUpdateState = true;
        }
    }

    bool m_isSelected = false;

    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            if (m_isSelected == value)
            {
                return;
            }
            m_isSelected = value;
            IsNeedUpdateState = true;
        }
    }

    bool m_isEnabled = false;

    public bool IsEnabled
    {
        get
        {
            return m_isEnabled;
        }
        set
        {
            if (m_isEnabled == value)
            {
                return;
            }
            m_isEnabled = value;
            IsNeedUpdateState = true;
        }
    }

    string m_title;

    public string Title
    {
        get
        {
            return m_title;
        }
        set
        {
            if (m_title == value)
            {
                return;
            }
            m_title = value;
            IsNeedUpdateState = true;
        }
    }

    int m_depth;

    public int Depth
    {
        get
        {
            return m_depth;
        }
        set
        {
            if (m_depth == value)
            {
                return;
            }
            m_depth = value;
            IsNeedUpdateState = true;
        }
    }

    int m_index = 0;

    public int Index
    {
        get
        {
            return m_index;
        }
        // Unlike the other fields, Index does not raise the update flag; callers rely on
        // NotifyUpdateState after renumbering.
        set
        {
            m_index = value;
        }
    }

    /// <summary>
    ///     Called to update all UI items about the state flag of this class.
    ///     After finish the update, it needs to reset the flag of "IsNeedUpdateState" to false manually
    /// </summary>
    public virtual void UpdateState()
    {
        IsNeedUpdateState = false;
    }

    /// <summary>
    ///     Called to update this class about the state of UI items.
    /// </summary>
    public virtual void ApplyChanges()
    {
        IsNeedApplyChanges = false;
    }

    public StepList_ItemMeta(MetaTypeT type = MetaTypeT.EmptyStep) : base()
    {
        this.MetaType = type;
    }

    public StepList_ItemMeta(MetaTypeT type, int index) : base()
    {
        this.MetaType = type;
        this.Index = index;
    }
}
