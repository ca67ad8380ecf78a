/*
 * Holds the model behind one step row: the LDraw step, its collapse state, and one part meta per
 * LDraw part in the step, some of them nested sub-model metas. Changes to the step's primitives
 * are recorded as they arrive and applied to the part metas only when ApplyChanges runs. That pass
 * rebuilds the part list in step order and reuses the metas of parts still present. Child
 * sub-model collapse changes are written into collapsingHistory so a rebuilt child can start
 * expanded again, and changes are signalled upward through onChildCollapsingStateChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class StepList_StepItemMeta : StepList_ItemMeta
{
    public VoidDelegate onChildCollapsingStateChanged;
    public StepItemMetaDelegate onCollasingStateChanged;

    #region Events

    public delegate void VoidDelegate();

    public delegate void StepItemMetaDelegate(StepList_StepItemMeta stemItemMeta);

    #endregion

    private List<StepList_PartItemMeta> m_subPartMetaList = new List<StepList_PartItemMeta>();
    /// <summary>
    /// Maps each part to its meta so ApplySubPrimitiveChanged can reuse a meta instead of
    /// rebuilding it.
    /// </summary>
    private Dictionary<LDrawPart, StepList_PartItemMeta> m_partToItemMetaDic = new Dictionary<LDrawPart, StepList_PartItemMeta>();


    private StepList_StepItem m_stepItem;
    private LDrawStep m_step;

    public StepList_SubModelItemMeta ParentModelItemMeta { get; set; }

    public StepList_StepItem StepItem
    {
        get => m_stepItem;
        set
        {
            if (m_stepItem == value)
            {
                return;
            }

            m_stepItem = value;
        }
    }

    public List<StepList_PartItemMeta> SubItemMetaList
    {
        get => m_subPartMetaList;
    }

    /// <summary>
    /// Records which sub-model parts are expanded and, for each expanded part, its own nested
    /// history. AddPart and the child collapse handler read it, so it must be set before sub-model
    /// parts are added.
    /// </summary>
    public CollapsingInfoSet collapsingHistory;

    private bool m_isCollapsed = true;
    public bool IsCollapsed
    {
        get => m_isCollapsed;
        set
        {
            if (m_isCollapsed == value)
            {
                return;
            }

            m_isCollapsed = value;

            // Listeners hear of the change before the row is flagged for a refresh.
            if (onCollasingStateChanged != null)
            {
                onCollasingStateChanged(this);
            }

            IsNeedUpdateState = true;
        }
    }

    public LDrawStep Step
    {
        get => m_step;
        set
        {
            // Moves the change subscription from the old step to the new one and drops pending
            // part invalidations, which belonged to the old step.
            if (m_step != null)
            {
                m_step.onChangedSubPrimitive -= this.OnHandleSubPrimitiveChanged;
            }

            m_step = value;
            m_step.onChangedSubPrimitive += this.OnHandleSubPrimitiveChanged;

            invalidLdrawPartSet.Clear();
        }
    }

    public StepList_StepItemMeta(LDrawStep step, int index = 0, int depth = 0, CollapsingInfoSet initialInfo = null) :
        base(MetaTypeT.EmptyStep)
    {
        MetaType = MetaTypeT.StepItem;
        Step = step;
        Depth = depth;

        Title = "Step " + index;
        collapsingHistory = initialInfo;
    }

    private void OnHandleChildCollapsingStateChanged(StepList_SubModelItemMeta subModelItemMeta)
    {
        // Mirrors the child's state into the history. Collapsing drops the part and its nested
        // history; expanding records both so AddPart can restore them later.
        if (subModelItemMeta.IsCollapsed)
        {
            collapsingHistory.ExpandingSet.Remove(subModelItemMeta.Part);
            collapsingHistory.nextInfoSet.Remove(subModelItemMeta.Part);
        }
        else
        {
            collapsingHistory.ExpandingSet.Add(subModelItemMeta.Part);
            collapsingHistory.nextInfoSet[subModelItemMeta.Part] = subModelItemMeta.collapsingHistory;
        }

        if (onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    private void OnHandleChildCollapsingStateChangedWOParam()
    {
        if (onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    public StepList_PartItemMeta AddPart(LDrawPart part, int depth = 0)
    {
        StepList_PartItemMeta partItemMeta;
        // A part whose model is missing or isn't a user-level sub-model gets a plain part meta. A
        // sub-model gets a nested meta that starts expanded with its saved history if the history
        // lists it as expanded, and otherwise starts collapsed with an empty history.
        if (part.Model == null || !part.Model.IsUserLevelSubModel)
        {
            partItemMeta = new StepList_PartItemMeta(part, depth);
        }
        else
        {
            bool isCollapsed = true;
            CollapsingInfoSet newInfo;
            if (collapsingHistory.ExpandingSet.Contains(part))
            {
                isCollapsed = false;
                newInfo = collapsingHistory.nextInfoSet[part];
            }
            else
            {
                newInfo = new CollapsingInfoSet();
            }

            partItemMeta = new StepList_SubModelItemMeta(part, depth, newInfo);

            (partItemMeta as StepList_SubModelItemMeta).IsCollapsed = isCollapsed;
            (partItemMeta as StepList_SubModelItemMeta).onCollasingStateChanged += OnHandleChildCollapsingStateChanged;
            (partItemMeta as StepList_SubModelItemMeta).onChildCollapsingStateChanged += OnHandleChildCollapsingStateChangedWOParam;
        }

        // Registers the meta in this step's map and list and in the parent model's part map, so
        // ParentModelItemMeta must be set.
        partItemMeta.ParentStepItemMeta = this;
        m_partToItemMetaDic[part] = partItemMeta;
        m_subPartMetaList.Add(partItemMeta);
        ParentModelItemMeta.m_partToItemMap[part] = partItemMeta;

        return partItemMeta;
    }

    public void OnDestroy()
    {
        if (Step != null)
        {
            Step.onChangedSubPrimitive -= OnHandleSubPrimitiveChanged;
        }
    }

    public override void UpdateState()
    {
        // The flag is cleared when no row is bound or when the row accepts the refresh; an
        // unstarted row leaves it set for a retry.
        if (StepItem != null)
        {
            if (StepItem.UpdateAll())
            {
                IsNeedUpdateState = false;
            }
        }
        else
        {
            IsNeedUpdateState = false;
        }
    }

    HashSet<LDrawPart> invalidLdrawPartSet = new HashSet<LDrawPart>();
    private bool IsInvalidAllPrimitive { get; set; }
    private void OnHandleSubPrimitiveChanged(LDrawPrimitive primitive)
    {
        // A null primitive means the whole step changed. A part is queued as possibly removed, and
        // any other primitive only marks changes as pending.
        IsNeedApplyChanges = true;

        if (primitive == null)
        {
            IsInvalidAllPrimitive = true;
        }
        else if (primitive is LDrawPart)
        {
            invalidLdrawPartSet.Add(primitive as LDrawPart);
        }

        if (onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    private void ApplySubPrimitiveChanged()
    {
        StepList_PartItemMeta tempPartItemMeta;
        List<StepList_PartItemMeta> tempSubPartMetaList = new List<StepList_PartItemMeta>();
        List<LDrawPrimitive> subPrimitives = Step.SubPrimitives;
        // Full rebuild: every old meta is removed from the parent map and destroyed, then one new
        // meta is made per part in step order.
        if (IsInvalidAllPrimitive)
        {
            foreach (var entry in m_partToItemMetaDic)
            {
                ParentModelItemMeta.m_partToItemMap.Remove(entry.Key);
                entry.Value.OnDestroy();
            }
            m_partToItemMetaDic.Clear();

            IsInvalidAllPrimitive = false;
            for (int i = 0; i < subPrimitives.Count; i++)
            {
                if (subPrimitives[i] is LDrawPart)
                {
                    LDrawPart part = subPrimitives[i] as LDrawPart;
                    tempPartItemMeta = AddPart(part, Depth + 1);
                    invalidLdrawPartSet.Remove(part);
                    tempSubPartMetaList.Add(tempPartItemMeta);
                }
            }
        }
        else
        {
            // Incremental pass: present parts keep their meta, new parts get one through AddPart,
            // and each present part leaves the invalid set. For example, with parts A and B,
            // removing B and adding C queues B and C. A is reused, C gets a new meta, and B, still
            // in the set, is removed and destroyed below, giving [A, C].
            for (int i = 0; i < subPrimitives.Count; i++)
            {
                if (subPrimitives[i] is LDrawPart)
                {
                    LDrawPart part = subPrimitives[i] as LDrawPart;
                    if (!m_partToItemMetaDic.TryGetValue(part, out tempPartItemMeta))
                    {
                        tempPartItemMeta = AddPart(part, Depth + 1);
                    }
                    invalidLdrawPartSet.Remove(part);

                    tempSubPartMetaList.Add(tempPartItemMeta);
                }
            }
        }

        foreach (var invalidLdrawPart in invalidLdrawPartSet)
        {
            ParentModelItemMeta.m_partToItemMap.Remove(invalidLdrawPart);
            if (m_partToItemMetaDic.TryGetValue(invalidLdrawPart, out tempPartItemMeta))
            {
                m_partToItemMetaDic.Remove(invalidLdrawPart);
                tempPartItemMeta.OnDestroy();
            }
        }

        invalidLdrawPartSet.Clear();

        // AddPart also appended to the old list. Replacing it with the rebuilt list keeps only the
        // present parts, in step order.
        m_subPartMetaList = tempSubPartMetaList;
    }

    public override void ApplyChanges()
    {
        IsNeedApplyChanges = false;

        ApplySubPrimitiveChanged();
    }
}
