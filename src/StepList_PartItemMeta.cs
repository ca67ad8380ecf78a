/*
 * Per-part view model for the step list. A row binds to it by calling Activate and setting
 * PartItem. Activate subscribes to the part's hide, colour and selection events and to its model's
 * meta-info event, and each of these only sets IsNeedUpdateState. UpdateState later asks the bound
 * row to redraw and clears the flag once the row reports success. InActivate or OnDestroy removes
 * the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepList_PartItemMeta : StepList_ItemMeta
{
    protected LDrawPart m_part;
    protected LDrawStep m_step;
    protected bool m_isShowWarningIcon;

    /// <summary>
    /// Back-link to the row currently showing this meta; the rows set and clear it themselves.
    /// </summary>
    IStepList_PartItem m_partItem;

    public IStepList_PartItem PartItem
    {
        get
        {
            return m_partItem;
        }
        set
        {
            if (m_partItem == value)
            {
                return;
            }
            m_partItem = value;
        }
    }

    public StepList_StepItemMeta ParentStepItemMeta { get; set; }

    public StepList_StepItem ParentStepItem
    {
        get
        {
            if (ParentStepItemMeta == null)
            {
                return null;
            }
            return ParentStepItemMeta.StepItem;
        }
        set
        {
            // Setting does nothing when there is no parent step meta.
            if(ParentStepItemMeta != null)
            {
                ParentStepItemMeta.StepItem = value;
            }
        }
    }

    public LDrawPart Part { 
        get
        {
            return m_part;
        }
        set
        {
            // The part must not be null. A null model turns the warning on here, and this setter
            // never turns it off.
            m_part = value;
            if(m_part.Model != null && m_part.Model.isNullModel)
            {
                m_isShowWarningIcon = true;
            }
        }
    }

    /// <summary>
    ///     Called when connect data with UI
    /// </summary>
    public void Activate()
    {
        // Handle the part hided
        m_part.onHideChanged += OnHandleStateChanged;
        // Each call adds the handlers again, so it has to be balanced by InActivate;
        // StepList_PartItem calls it only when its meta actually changes.
        m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;
        // Handle the part color changed
        m_part.onColorChanged += OnHandleStateChanged;
        if(m_part.Model != null)
        {
            EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
        }
        // Flags an update straight away so a newly bound row draws the part's current state.
        OnHandleStateChanged();
    }

    /// <summary>
    ///     Called when disconnect data with UI
    /// </summary>
    public void InActivate()
    {
        // Tolerates a meta with no part, unlike Activate.
        if(m_part != null)
        {
            m_part.onHideChanged -= OnHandleStateChanged;
            m_part.onColorChanged -= OnHandleStateChanged;
            m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
            if(m_part.Model != null)
            {
                EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
            }
        }
    }

    protected void OnHandleSelectionStateChanged(LDrawPart part)
    {
        // The part argument is not needed; any selection change just requests a redraw.
        IsNeedUpdateState = true;
    }

    /// <summary>
    ///     When need to update the state, set flag "IsNeedUpdateState" to true,
    ///     it need to update gameobject state on the next UI frame
    /// </summary>
    protected void OnHandleStateChanged()
    {
        IsNeedUpdateState = true;
    }
    
    protected void OnHandleMetaInfoModified()
    {
        IsNeedUpdateState = true;
    }

    public LDrawStep Step
    {
        get
        {
            return m_step;
        }
        set
        {
            m_step = value;
        }
    }

    public bool IsShowWarningIcon { 
        get { return m_isShowWarningIcon; } 
        set { m_isShowWarningIcon = value; } 
    }

    public StepList_PartItemMeta() : base(MetaTypeT.EmptyStep)
    {
        // The base constructor defaults to EmptyStep, so the type is switched to PartItem here.
        MetaType = MetaTypeT.PartItem;
    }

    public StepList_PartItemMeta(LDrawPart part, int depth = 0) : this()
    {
        Part = part;

        // With no model, the title is the part name. With a null model, it is "name: description",
        // so part a.dat with description Brick becomes "a.dat: Brick". Otherwise it is the model
        // description. The first two cases also show the warning.
        if (part.Model == null)
        {
            Title = part.PartName;
            IsShowWarningIcon = true;
        }
        else if (part.Model.isNullModel)
        {
            Title = part.PartName + ": " + part.Model.Description;
            IsShowWarningIcon = true;
        }
        else
        {
            // Title is a primitive (unchangeable string), not a reference.
            // if the Title need to be changed, "Title" property should be used,
            // in which "IsNeedUpdateState" flag will be set automatically.
            Title = part.Model.Description;
        }
        // Title and Depth go through their setters, so a changed title or depth leaves
        // IsNeedUpdateState set after construction.
        Depth = depth;
    }

    public void OnDestroy()
    {
        // The same removals as InActivate, for when the meta itself is discarded.
        if(m_part != null)
        {
            m_part.onHideChanged -= OnHandleStateChanged;
            m_part.onColorChanged -= OnHandleStateChanged;
            m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
            if (m_part.Model != null)
            {
                EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
            }
        }
    }

    public override void UpdateState()
    {
        if (PartItem != null)
        {
            // With a row bound, the flag is cleared only if UpdateAll succeeded, so a row that has
            // not started leaves it set. Without a row there is nothing to draw, so the flag is
            // cleared.
            if(PartItem.UpdateAll())
            {
                IsNeedUpdateState = false;
            }
        }
        else
        {
            IsNeedUpdateState = false;
        }
    }
}
