using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Undo entry for removing bricks. It stores each part's step, its index and, for user-level
/// submodels, the model, so that undo can rebuild them.
/// </summary>
public class RemoveBricksAction : UndoAction
{
    Dictionary<LDrawPart, LDrawStep> partToParentStepMap;

    Dictionary<LDrawPart, int> partToIndexMap;

    List<LDrawPart> partList;

    /// <summary>
    /// This holds only the parts whose model is a user-level submodel. Undo restores part.Model for
    /// those parts before reinserting them.
    /// </summary>
    Dictionary<LDrawPart, LDrawModel> partToModelMap = new Dictionary<LDrawPart, LDrawModel>();
    public RemoveBricksAction()
    {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        partToIndexMap = new Dictionary<LDrawPart, int>();
        partList = new List<LDrawPart>();
    }
    public RemoveBricksAction(LDrawPart part) : this()
    {
        // Add throws if the same part appears twice in the list.
        partToParentStepMap.Add(part, part.ParentStep);
        partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
        partList.Add(part);
        if (part.Model != null && part.Model.IsUserLevelSubModel)
        {
            partToModelMap.Add(part,  part.Model);
        }
    }
    public RemoveBricksAction(List<LDrawPart> partList) : this()
    {

        foreach (LDrawPart part in partList)
        {
            partToParentStepMap.Add(part, part.ParentStep);
            partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            this.partList.Add(part);
            if (part.Model != null && part.Model.IsUserLevelSubModel) 
            {
                partToModelMap.Add(part,  part.Model);
            }
        }
    }

    public override void undo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();

        // Empty list: there is nothing to restore, and partList[0] below would throw.
        if (partList.Count == 0)
        {
            return;
        }

        foreach (LDrawPart part in partList.OrderBy(p => partToIndexMap[p]))
        {
            if (partToModelMap.TryGetValue(part, out var modelToInsertBack))
            {
                part.Model = modelToInsertBack;
                
            }
            // Only insert missing parts back to last step.
            BelleMexWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false, false);
        }

        // Force re-sort steps for models that have missing parts inserted back but no orders are preserved.
        partList[0].ParentStep.ParentModel.notifyModified();
    }

    /// <summary>
    /// Local operation, no sending commands to the server to perform this action.
    /// </summary>
    public void undoLocally()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();

        if (partList.Count == 0)
        {
            return;
        }

        foreach (LDrawPart part in partList.OrderBy(p => partToIndexMap[p]))
        {
            if (partToModelMap.TryGetValue(part, out var modelToInsertBack))
            {
                part.Model = modelToInsertBack;
                
            }
            // Only insert missing parts back to last step.
            BelleMex.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], true);
        }

        // Force re-sort steps for models that have missing parts inserted back but no orders are preserved.
        partList[0].ParentStep.ParentModel.notifyModified();

    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        if (partList.Count == 0)
        {
            return;
        }

        // The positions are recaptured on redo because undo may have placed the parts at different
        // indexes. A later undo then restores the current positions.
        partToParentStepMap.Clear();
        partToIndexMap.Clear();
        List<LDrawPart> tempPartList = new List<LDrawPart>();
        foreach (LDrawPart part in partList)
        {
            partToParentStepMap.Add(part, part.ParentStep);
            partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            tempPartList.Add(part);
        }
        // The recapture must run before removeBricks, because removal detaches each part from its
        // step.
        BelleMexWrapper.Instance.removeBricks(partList, false, false, true);
        partList = tempPartList;
    }
}
