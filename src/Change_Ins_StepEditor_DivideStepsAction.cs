/*
 * Records the splitting of one build step into several so it can be undone and redone. It is used
 * in two stages: the constructor takes the step before division and copies its parts, then
 * SetNewStepList records each resulting step's parts and which steps are new. Undo gives the
 * original step back its original parts and removes the new steps. Redo inserts the new steps
 * straight after the original and gives each its recorded parts. Both clear the selection and tell
 * the open step editor, if any, that its step changed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Change_Ins_StepEditor_DivideStepsAction : UndoAction
{
    private List<LDrawPart> m_originalStepInfo;
    private LDrawStep m_originalParentStep;

    private Dictionary<LDrawStep, List<LDrawPart>> m_finalStepInfoMap;
    private List<LDrawStep> m_newStepList;

    private LDrawModel parentModel;
    private int index;

    public Change_Ins_StepEditor_DivideStepsAction()
    {
        m_originalStepInfo = new List<LDrawPart>();
        m_finalStepInfoMap = new Dictionary<LDrawStep, List<LDrawPart>>();
        m_newStepList = new List<LDrawStep>();
    }
    
    public Change_Ins_StepEditor_DivideStepsAction(LDrawStep step) :this()
    {
        m_originalParentStep = step;
        var subPrimitives = step.SubPrimitives;
        for (int i = 0; i < subPrimitives.Count; ++i)
        {
            // Only LDrawPart entries are kept; other sub-primitives are not recorded.
            if(subPrimitives[i] is LDrawPart) m_originalStepInfo.Add(subPrimitives[i] as LDrawPart);
        }
    }

    public void SetNewStepList(List<LDrawStep> newStepList)
    {
        for (int i = 0; i < newStepList.Count; ++i)
        {
            var subPrimitives = newStepList[i].SubPrimitives;
            var lDrawPartList = new List<LDrawPart>();
            // Dictionary.Add throws if the same step appears twice, including across repeated
            // calls.
            m_finalStepInfoMap.Add(newStepList[i], lDrawPartList);
            for (int j = 0; j < subPrimitives.Count; ++j)
            {
                if(subPrimitives[j] is LDrawPart) lDrawPartList.Add(subPrimitives[j] as LDrawPart);
            }

            // The original step may be in the list. Its parts are recorded, but it is not treated
            // as new, so undo never removes it.
            if(newStepList[i]!=m_originalParentStep)
                m_newStepList.Add(newStepList[i]);
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        BelleMex.Instance.updateStepInfo(m_originalParentStep, m_originalStepInfo);
        BelleMex.Instance.removeSteps(m_newStepList);
        SelectionManager.Instance.clearSelection();
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
        
    }

    public override void redo()
    {
        this.setEditingPart();
        // New steps go right after the original in list order. For example, with the original at
        // index 4, two new steps go to 5 and 6.
        var oldStepIndex = m_originalParentStep.ParentModel.Steps.IndexOf(m_originalParentStep);
        for (int i = 0; i < m_newStepList.Count; i++)
        {
            BelleMex.Instance.insertStep(oldStepIndex + 1 + i, m_newStepList[i]);
            BelleMex.Instance.updateStepInfo(m_newStepList[i], m_finalStepInfoMap[m_newStepList[i]]);
        }
        SelectionManager.Instance.clearSelection();
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }
}
