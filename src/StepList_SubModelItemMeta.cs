/*
 * Holds the state of one submodel row, or of the root model, in the step list, and builds a child
 * StepList_StepItemMeta for each step of its model. Assigning Part subscribes to the part's and
 * model's change events, whose handlers mostly just raise IsNeedUpdateState or IsNeedApplyChanges.
 * UpdateState and ApplyChanges then do the work, the latter rebuilding the step list in model
 * order. Expanded children are recorded in collapsingHistory so that rebuilt step metas reopen as
 * before, and relocking clears that record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.Supports;

public class StepList_SubModelItemMeta:StepList_PartItemMeta
{
    /// <summary>
    /// Child step metas in display order; ApplyStepIndexModified replaces the whole list.
    /// </summary>
    List<StepList_StepItemMeta> m_stepMetaList = new List<StepList_StepItemMeta>();

    public List<StepList_StepItemMeta> StepMetaList
    {
        get => m_stepMetaList;
    }

    // Mapping from LDrawStep to StepList_StepItemMeta
    public Dictionary<LDrawStep, StepList_StepItemMeta> m_stepToStepItemMap=new Dictionary<LDrawStep, StepList_StepItemMeta>();

    // Mapping from LDrawPart to StepList_PartItemMeta
    public Dictionary<LDrawPart, StepList_PartItemMeta> m_partToItemMap = new Dictionary<LDrawPart, StepList_PartItemMeta>();

    /// <summary>
    /// Rows for a placed submodel take the model from Part; a meta without a Part uses the model
    /// set through this setter, as the LDrawModel constructor does.
    /// </summary>
    public LDrawModel Model
    {
        get
        {
            if(this.Part != null)
            {
                return this.Part.Model;
            }
            else
            {
                return m_Model;
            }
        }

        set
        {
            m_Model = value;
        }
    }

    /// <summary>
    /// Setting the same value is ignored, so listeners fire only on a real change.
    /// </summary>
    public bool IsCollapsed
    {
        get
        {
            return m_isCollaped;
        }
        set
        {
            if (m_isCollaped == value)
            {
                return;
            }
            m_isCollaped = value;
            IsNeedUpdateState = true;

           if(onCollasingStateChanged != null)
            {
                onCollasingStateChanged(this);
            }
        }
    }
    /// <summary>
    /// Subscribes to the part's hide, selection, colour and rename events and, when a model is
    /// present, to the model's meta-info and step-index lists. It then requests a refresh and turns
    /// on the warning icon for a null-model placeholder.
    /// </summary>
    public LDrawPart Part
    {
        get => m_part;
        set
        {
            m_part = value;

            m_part.onHideChanged += OnHandleStateChanged;
            m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;
            m_part.onColorChanged += OnHandleStateChanged;
            m_part.onModelRenamed += OnHandleModelNameChanged;
            

            if (m_part.Model != null)
            {
                EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                EventDelegate.Add(m_part.Model.onStepIndexModified, OnHandleStepIndexModified);
            }

            OnHandleStateChanged();
        
            if(m_part.Model.isNullModel)
            {
                m_isShowWarningIcon = true;
            }
        }
    }
    /// <summary>
    /// Rows start locked. Relocking clears the expansion record and collapses the row; unlocking
    /// leaves the record as is.
    /// </summary>
    bool m_IsLock = true;
    public bool IsLock
    {
        get => m_IsLock;
        set
        {
            if (m_IsLock == value)
            {
                return;
            }
            m_IsLock = value;

            this.IsNeedUpdateState = true;

            if (this.m_IsLock && collapsingHistory != null)
            {
                collapsingHistory.clear();
                this.IsCollapsed = true;
            }
        }
    }

    bool m_isCollaped = true;

    public delegate void SubModelItemDelegate(StepList_SubModelItemMeta submodelItemMeta);
    public delegate void VoidDelegate();
    public VoidDelegate onChildCollapsingStateChanged;
    public SubModelItemDelegate onCollasingStateChanged;
    private LDrawModel m_Model;
    public CollapsingInfoSet collapsingHistory;
    /// <summary>
    /// Rename events switch the title to the model's new name.
    /// </summary>
    void OnHandleModelNameChanged(LDrawPart part)
    {
        Title = part.Model.ModelName;
        IsNeedUpdateState = true;
    }

    void OnHandleStateChanged(LDrawPart part)
    {
        IsNeedUpdateState = true;
    }

    void OnModelRenamed(LDrawPart part)
    {
        this.Title = part.PartName;
    }

    /// <summary>
    /// Undoes the subscriptions made when Part was set.
    /// </summary>
    protected void OnDestroy()
    {
        if (m_part != null)
        {
            this.m_part.onHideChanged -= OnHandleStateChanged;
            this.m_part.onColorChanged -= OnHandleStateChanged;
            m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
            this.m_part.onModelRenamed -= OnHandleModelNameChanged;
            m_part.onModelModified -= OnHandleStateChanged;
            if (m_part.Model != null)
            {
                EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                EventDelegate.Remove(m_part.Model.onStepIndexModified, OnHandleStepIndexModified);
            }
        }
    }

    private void OnHandleChildCollapsingStateChangedWOParam()
    {
        if(onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

 
    /// <summary>
    /// Keeps collapsingHistory in step with each child: expanding records the step and its own
    /// history, collapsing removes both, then parents are notified.
    /// </summary>
    private void OnHandleChildCollapsingStateChanged(StepList_StepItemMeta stepItemMeta)
    {
        if (stepItemMeta.IsCollapsed)
        {
            collapsingHistory.ExpandingSet.Remove(stepItemMeta.Step);
            collapsingHistory.nextInfoSet.Remove(stepItemMeta.Step);
        }
        else
        {
            collapsingHistory.ExpandingSet.Add(stepItemMeta.Step);
            collapsingHistory.nextInfoSet[stepItemMeta.Step] = stepItemMeta.collapsingHistory;
        }

        if(onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    /// <summary>
    /// Only flags the rebuild for ApplyChanges, so several index changes before the next
    /// ApplyChanges lead to one rebuild.
    /// </summary>
    void OnHandleStepIndexModified()
    {
        IsNeedApplyChanges = true;

        if (onChildCollapsingStateChanged != null)
        {
           onChildCollapsingStateChanged();
        }
    }

    void ApplyStepIndexModified()
    {
        // Walks the model's current step order, reusing metas by step, creating missing ones and
        // renumbering titles. If step B moves ahead of A, B becomes 'Step 1'. AddStep also appends
        // to the old list, which is replaced at the end.
        List<LDrawStep> stepSequence = Model.Steps;

        StepList_StepItemMeta tempItemMeta;

        List<StepList_StepItemMeta> newStepMetaList = new List<StepList_StepItemMeta>();
        for (int i = 0; i < stepSequence.Count; i++)
        {
            if(!m_stepToStepItemMap.TryGetValue(stepSequence[i], out tempItemMeta))
            {
                tempItemMeta = AddStep(stepSequence[i], i + 1, this.Depth);
            }
            tempItemMeta.Title = "Step " + (i + 1);

            newStepMetaList.Add(tempItemMeta);
        }

        // Metas whose step left the model are collected first and then unhooked and destroyed,
        // since the map cannot change while it is being enumerated.
        List<StepList_StepItemMeta> missingStepMetaList = new List<StepList_StepItemMeta>();
        foreach (var entry in m_stepToStepItemMap)
        {
            if (!stepSequence.Contains(entry.Key))
            {
                missingStepMetaList.Add(entry.Value);
            }
        }

        foreach (var itemMeta in missingStepMetaList)
        {
            m_stepToStepItemMap.Remove(itemMeta.Step);
            itemMeta.onCollasingStateChanged -= OnHandleChildCollapsingStateChanged;
            itemMeta.onChildCollapsingStateChanged -= OnHandleChildCollapsingStateChangedWOParam;
            itemMeta.OnDestroy();
        }

        m_stepMetaList = newStepMetaList;
    }

    /// <summary>
    /// A meta without a Part has no row to draw, so the flag is simply cleared; otherwise it stays
    /// set until the row's UpdateAll succeeds.
    /// </summary>
    public override void UpdateState()
    {
        if (this.Part != null)
        {
            if ((this.PartItem as StepList_SubModelItem).UpdateAll())
            {
                this.IsNeedUpdateState = false;
            }
        }
        else
        {
            this.IsNeedUpdateState = false;
        }
    }

    public override void ApplyChanges()
    {
        IsNeedApplyChanges = false;

        ApplyStepIndexModified();
    }

    /// <summary>
    /// Needs collapsingHistory set. A step listed as expanded reopens with its saved child history,
    /// and other steps start collapsed with a fresh one. Adding a step already in the map throws
    /// from Dictionary.Add. Only LDrawPart primitives become children, one level deeper.
    /// </summary>
    public StepList_StepItemMeta AddStep(LDrawStep step, int index = 0, int depth = 0)
    {
        CollapsingInfoSet childCollapsingInfoSet;

        bool collapsingState = true;
        if (collapsingHistory.ExpandingSet.Contains(step))
        {
            collapsingState = false;
            childCollapsingInfoSet = collapsingHistory.nextInfoSet[step];
        }
        else
        {
            childCollapsingInfoSet = new CollapsingInfoSet();
        }


        StepList_StepItemMeta newMeta = new StepList_StepItemMeta(step, index, depth, childCollapsingInfoSet);

        newMeta.IsCollapsed = collapsingState;

        newMeta.onChildCollapsingStateChanged += OnHandleChildCollapsingStateChangedWOParam;
        newMeta.onCollasingStateChanged += OnHandleChildCollapsingStateChanged;

        newMeta.ParentModelItemMeta = this;
        m_stepMetaList.Add(newMeta);
        m_stepToStepItemMap.Add(step, newMeta);

        var primList = step.SubPrimitives;

        foreach (var prim in primList)
        {
            if (prim is LDrawPart)
            {
                newMeta.AddPart(prim as LDrawPart, depth + 1);
            }
        }

        return newMeta;
    }

    public StepList_SubModelItemMeta()
    {
        MetaType = MetaTypeT.SubModelItem;
    }

    /// <summary>
    /// The title is the part name when there is no model, the model name for user-level submodels,
    /// and otherwise the model description. Steps are numbered from 1.
    /// </summary>
    public StepList_SubModelItemMeta(LDrawPart part, int depth = 0, CollapsingInfoSet initialCollapsingInfoSet= null):this()
    {
        this.Part = part;
        this.Depth = depth;

        this.collapsingHistory = initialCollapsingInfoSet;

        if (part.Model == null)
        {
            this.Title = part.PartName;
        }
        else
        {
            
            if (part.Model.IsUserLevelSubModel)
            {
                this.Title = part.Model.ModelName;
            }
            else
            {
                this.Title = part.Model.Description;
            }
        }

        var stepList = part.Model.Steps;

        for (int i = 0; i < stepList.Count; i++)
        {
            AddStep(stepList[i], i + 1, this.Depth);
        }
    }

    /// <summary>
    /// Root meta at depth 0 with no Part; it subscribes to step-index changes itself because the
    /// Part setter never runs.
    /// </summary>
    public StepList_SubModelItemMeta(LDrawModel model, CollapsingInfoSet initialCollapsingInfoSet): this()
    {
        this.Depth = 0;

        var stepList = model.Steps;
        this.Model = model;

        this.collapsingHistory = initialCollapsingInfoSet;

        for (int i = 0; i < stepList.Count; i++)
        {
            AddStep(stepList[i], i + 1, 0);
        }

        EventDelegate.Add(model.onStepIndexModified, OnHandleStepIndexModified);
    }

}
