using System.Collections.Generic;


/// <summary>
/// This is the multi-part version of PartsOutSubModelAction. The outed steps and parts are kept per
/// original part, keyed by that part.
/// </summary>
public class PartsOutSubModelsAction : UndoAction
{
    /// <summary>
    /// LDrawPart is original part, LDrawStep is original step.
    /// </summary>
    Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
    /// <summary>
    /// LDrawPart is original part, int is original part index.
    /// </summary>
    Dictionary<LDrawPart, int> partToIndexMap;
    /// <summary>
    /// Parts out as full LDrawPart.
    /// </summary>
    Dictionary<LDrawPart, List<LDrawPart>> partToPartsOutedPartListDic;
    /// <summary>
    /// Parts out as new LDrawStep.
    /// </summary>
    Dictionary<LDrawPart, List<LDrawStep>> partToPartsOutedStepListDic;
    List<LDrawPart> originalPartList;

    /// <summary>
    /// Checks if should preserve partsOutedSteps.
    /// If false, parts out to the same step as the selected manually dragged part,
    /// and delete all associated Steps after they are merged.
    /// </summary>
    bool preserveSteps;
    public PartsOutSubModelsAction()
    {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        partToIndexMap = new Dictionary<LDrawPart, int>();
        partToPartsOutedStepListDic = new Dictionary<LDrawPart, List<LDrawStep>>();
        partToPartsOutedPartListDic = new Dictionary<LDrawPart, List<LDrawPart>>();
    }

    public PartsOutSubModelsAction(List<LDrawPart> partList, bool preserveSteps = true) : this()
    {
        // The caller's list is stored as given, without being copied, and it drives the order used
        // by undo and redo.
        originalPartList = partList;

        foreach (LDrawPart part in originalPartList)
        {
            partToParentStepMap[part] = part.ParentStep;
            partToIndexMap[part] = part.ParentStep.SubPrimitives.IndexOf(part);
        }
        this.preserveSteps = preserveSteps;
    }

    /// <summary>
    /// Dictionary.Add throws if the same original part is passed twice. The parent-step and index
    /// maps are shared by the original parts and the loose parts.
    /// </summary>
    public void updatePartsOutedStep(LDrawPart originalPart, List<LDrawStep> partsOutedStepList)
    {
        List<LDrawStep> originalPartStepList = new List<LDrawStep>();
        List<LDrawPart> originalPartPartList = new List<LDrawPart>();
        // The lists are registered before they are filled. They are the same instances that are
        // populated below, so the dictionaries see the filled contents.
        partToPartsOutedStepListDic.Add(originalPart, originalPartStepList);
        partToPartsOutedPartListDic.Add(originalPart, originalPartPartList);
        foreach (LDrawStep step in partsOutedStepList)
        {
            originalPartStepList.Add(step);
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    originalPartPartList.Add(prim as LDrawPart);
                    partToParentStepMap[prim as LDrawPart] = step;
                    // The index is taken within the outed step. Redo uses it to put each loose
                    // part back at that position.
                    partToIndexMap[prim as LDrawPart] = step.SubPrimitives.IndexOf(prim);
                }
            }
        }

    }

    public override void undo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        SelectionManager.Instance.clearSelection();
        // Every loose part is removed before the steps are removed and before any original part is
        // reinserted. This keeps the recorded indexes of the original parts valid.
        foreach (KeyValuePair<LDrawPart, List<LDrawPart>> pair in partToPartsOutedPartListDic)
        {
            BelleMexWrapper.Instance.removeBricks(pair.Value, false, true, true);
        }
        if (preserveSteps)
        {
            // Delete all outed steps.
            foreach (KeyValuePair<LDrawPart, List<LDrawStep>> pair in partToPartsOutedStepListDic)
            {
                BelleMexWrapper.Instance.removeSteps(pair.Value, false);
            }
        }

        // Assemble outed Parts back to the same Step as the original Part.
        foreach (LDrawPart originalPart in originalPartList)
        {
            BelleMexWrapper.Instance.insertBrick(partToParentStepMap[originalPart], originalPart, partToIndexMap[originalPart], false, true);
            SelectionManager.Instance.addToSelection(originalPart, false);
        }
    }

    /// <summary>
    /// Local operation, no sending commands to the server to perform this action.
    /// </summary>
    public void undoLocally()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        SelectionManager.Instance.clearSelection();
        // This path goes through BelleMexWrapper for the removals, the same as undo. Only the
        // reinsertion uses BelleMex directly.
        foreach (KeyValuePair<LDrawPart, List<LDrawPart>> pair in partToPartsOutedPartListDic)
        {
            BelleMexWrapper.Instance.removeBricks(pair.Value, false, true, true);
        }
        if (preserveSteps)
        {
            // Delete all outed steps.
            foreach (KeyValuePair<LDrawPart, List<LDrawStep>> pair in partToPartsOutedStepListDic)
            {
                BelleMexWrapper.Instance.removeSteps(pair.Value, false);
            }
        }

        // Assemble outed Parts back to the same Step as the original Part.
        foreach (LDrawPart originalPart in originalPartList)
        {
            BelleMex.Instance.insertBrick(partToParentStepMap[originalPart], originalPart, partToIndexMap[originalPart], true);
            SelectionManager.Instance.addToSelection(originalPart, false);
        }
    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        SelectionManager.Instance.clearSelection();

        foreach (LDrawPart originalPart in originalPartList)
        {
            // Record step info.
            LDrawStep originalPartStep = originalPart.ParentStep;
            // The outed steps are inserted directly after this part's step. Each original part
            // computes its own insertion point, using the model's current step order at that
            // moment.
            int stepIndex = originalPartStep.ParentModel.Steps.IndexOf(originalPartStep) + 1;

            // Remove the original part.
            BelleMexWrapper.Instance.removeBrick(originalPart, false);

            if (preserveSteps)
            {
                // Insert outed steps.
                foreach (LDrawStep outedStep in partToPartsOutedStepListDic[originalPart])
                {
                    BelleMexWrapper.Instance.insertStep(stepIndex++, outedStep, false, true);
                }
                foreach (LDrawPart outedPart in partToPartsOutedPartListDic[originalPart])
                {
                    BelleMexWrapper.Instance.insertBrick(partToParentStepMap[outedPart], outedPart, partToIndexMap[outedPart], false, true);
                }
            }
            else
            {
                // Assemble outed Parts back to the same Step as the original Part.
                BelleMexWrapper.Instance.addBricks(originalPartStep, partToPartsOutedPartListDic[originalPart], false, true);
            }

            // The selection accumulates across loop iterations, so that when redo finishes all of
            // the loose parts are selected.
            SelectionManager.Instance.addToSelection(partToPartsOutedPartListDic[originalPart], false);
        }
    }
}
