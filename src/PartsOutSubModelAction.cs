using System.Collections.Generic;


/// <summary>
/// Undo entry for breaking one submodel part into its loose parts. The loose parts are recorded
/// later, through updatePartsOutedStep, once the parts-out operation has created them.
/// </summary>
public class PartsOutSubModelAction : UndoAction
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
    List<LDrawPart> partsOutedPartList;
    /// <summary>
    /// Parts out as new LDrawStep.
    /// </summary>
    List<LDrawStep> partsOutedStepList;
    LDrawPart originalPart;

    /// <summary>
    /// Checks if should preserve partsOutedSteps.
    /// If false, parts out to the same step as the selected manually dragged part,
    /// and delete all associated Steps after they are merged.
    /// </summary>
    bool preserveSteps;
    public PartsOutSubModelAction()
    {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        partToIndexMap = new Dictionary<LDrawPart, int>();
        partsOutedStepList = new List<LDrawStep>();
        partsOutedPartList = new List<LDrawPart>();

    }

    /// <summary>
    /// The original part's step and its index are captured before the part is removed, so that undo
    /// can put it back in the same place.
    /// </summary>
    public PartsOutSubModelAction(LDrawPart part, bool preserveSteps = true) : this()
    {
        originalPart = part;
        partToParentStepMap[originalPart] = part.ParentStep;
        partToIndexMap[originalPart] = part.ParentStep.SubPrimitives.IndexOf(originalPart);
        this.preserveSteps = preserveSteps;
    }

    /// <summary>
    /// This must be called after the parts-out has produced its steps. Until then the outed lists
    /// are empty, and undo or redo would only move the original part.
    /// </summary>
    public void updatePartsOutedStep(List<LDrawStep> partsOutedStepList)
    {
        foreach (LDrawStep step in partsOutedStepList)
        {
            this.partsOutedStepList.Add(step);
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    partsOutedPartList.Add(prim as LDrawPart);
                    partToParentStepMap[prim as LDrawPart] = step;
                    // The index is taken within the new step, so redo can place each loose part at
                    // the same position inside that step.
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
        // The third argument differs between the two branches. When steps are preserved the outed
        // steps are removed separately afterwards; otherwise the outed parts sit in the original
        // part's step.
        if (preserveSteps)
        {
            BelleMexWrapper.Instance.removeBricks(partsOutedPartList, false, true, true);
        }
        else
        {
            BelleMexWrapper.Instance.removeBricks(partsOutedPartList, false, false, true);
        }

        // Delete all outed steps.
        if (preserveSteps)
        {
            BelleMexWrapper.Instance.removeSteps(partsOutedStepList, false);
        }

        // The original part is reinserted only after the loose parts are gone, so its recorded
        // index refers to the step as it was before the parts-out.
        BelleMexWrapper.Instance.insertBrick(partToParentStepMap[originalPart], originalPart, partToIndexMap[originalPart], false, true);

        SelectionManager.Instance.addToSelection(originalPart, false);
    }
    /// <summary>
    /// Local operation, no sending commands to the server to perform this action.
    /// </summary>
    public void undoLocally()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        SelectionManager.Instance.clearSelection();

        // This uses BelleMex directly instead of BelleMexWrapper, and it removes the outed steps
        // whatever the value of preserveSteps.
        BelleMex.Instance.removeBricks(partsOutedPartList);

        // Delete all outed steps.
        BelleMex.Instance.removeSteps(partsOutedStepList);

        BelleMex.Instance.insertBrick(partToParentStepMap[originalPart], originalPart, partToIndexMap[originalPart], true);

        SelectionManager.Instance.addToSelection(originalPart, false);
    }
    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        SelectionManager.Instance.clearSelection();

        // Record step info.
        LDrawStep originalPartStep = originalPart.ParentStep;

        // Remove the original part.
        BelleMexWrapper.Instance.removeBricks(new List<LDrawPart> { originalPart }, false, false, true);

        if (preserveSteps)
        {
            // The outed steps go directly after the original part's step and stay in their
            // recorded order. For example, if the original step is at index 3, the outed steps are
            // inserted at 4, 5 and so on.
            int stepIndex = originalPartStep.ParentModel.Steps.IndexOf(originalPartStep) + 1;
            foreach (LDrawStep outedStep in partsOutedStepList)
            {
                BelleMexWrapper.Instance.insertStep(stepIndex++, outedStep, false, true);
            }
            // The bricks are inserted after all of their steps exist, because each brick targets
            // the step recorded for it.
            foreach (LDrawPart outedPart in partsOutedPartList)
            {
                BelleMexWrapper.Instance.insertBrick(partToParentStepMap[outedPart], outedPart, partToIndexMap[outedPart], false, true);
            }
        }
        else
        {
            // Assemble outed Parts back to the same Step as the original Part.
            BelleMexWrapper.Instance.addBricks(originalPartStep, partsOutedPartList, false, true);
        }

        SelectionManager.Instance.addToSelection(partsOutedPartList, false);
    }
}
