/*
 * Undo step for gathering parts into a new sub-model part. The constructor records each part's
 * step, index and transform. SetActionResultState records them again after the operation. NewPart
 * and RemovedStepList wrap an AddBricksAction and a RemoveStepsAction. Redo adds the new part,
 * pulls the parts out, reinserts each at its new place and transform, then removes the steps. Undo
 * restores the steps, puts the parts back at their old places, and removes the new part. Both
 * directions notify the first part's model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreateSubModelAction : UndoAction
{
    /// <summary>
    /// A part's parent step, index among that step's SubPrimitives, and transform, before and after
    /// the operation.
    /// </summary>
    private class AffectedPartInfo
    {
        public int NewIndex;

        public LDrawStep NewParentStep;

        public Matrix4x4 NewTransformMatrix;

        public int OldIndex;

        public LDrawStep OldParentStep;

        public Matrix4x4 OldTransformMatrix;
    }

    private AddBricksAction _addNewPartAction;

    private Dictionary<LDrawPart, AffectedPartInfo> _affectedPartsDictionary;

    private LDrawPart _newPart;

    private List<LDrawPart> _partList;

    private RemoveStepsAction _removeStepsAction;


    /// <summary>
    /// Replaces the empty RemoveStepsAction created by the parameterless constructor with one over
    /// the given steps.
    /// </summary>
    public ICollection<LDrawStep> RemovedStepList
    {
        set
        {
            _removeStepsAction = new RemoveStepsAction(value);
        }
    }

    public LDrawPart NewPart
    {
        get
        {
            return _newPart;
        }

        // Only this setter creates _addNewPartAction, so NewPart must be set before undo or redo
        // runs.
        set
        {
            _newPart = value;
            _addNewPartAction = new AddBricksAction(_newPart);
        }
    }

    public CreateSubModelAction()
    {
        _affectedPartsDictionary = new Dictionary<LDrawPart, AffectedPartInfo>();
        _partList = new List<LDrawPart>();
        _removeStepsAction = new RemoveStepsAction();
    }


    public CreateSubModelAction(List<LDrawPart> partList) : this()
    {
        foreach (LDrawPart ldrawPart in partList)
        {
            var AffectedPartInfo = new AffectedPartInfo
            {
                OldTransformMatrix = ldrawPart.TransformMatrix,
                OldParentStep = ldrawPart.ParentStep,
                OldIndex = ldrawPart.ParentStep.SubPrimitives.IndexOf(ldrawPart)
            };
            _affectedPartsDictionary.Add(ldrawPart, AffectedPartInfo);
            _partList.Add(ldrawPart);
        }
    }

    public void SetActionResultState()
    {
        foreach (LDrawPart ldrawPart in _partList)
        {
            var AffectedPartInfo = _affectedPartsDictionary[ldrawPart];
            AffectedPartInfo.NewTransformMatrix = ldrawPart.TransformMatrix;
            AffectedPartInfo.NewParentStep = ldrawPart.ParentStep;
            // Must run once the parts sit in their final places; until then the New fields keep
            // their defaults: index 0, a null step and an all-zero matrix.
            AffectedPartInfo.NewIndex = ldrawPart.ParentStep.SubPrimitives.IndexOf(ldrawPart);
        }
    }

    public override void undo()
    {
        setEditingPart();
        // Steps come back before the parts, so an old parent step that redo removed exists again
        // when insertBrick targets it.
        _removeStepsAction.undo();
        foreach (LDrawPart ldrawPart in _partList)
        {
            var AffectedPartInfo = _affectedPartsDictionary[ldrawPart];
            BelleMexWrapper.Instance.insertBrick(
                AffectedPartInfo.OldParentStep,
                ldrawPart,
                AffectedPartInfo.OldIndex,
                false,
                false);
            ldrawPart.TransformMatrix = AffectedPartInfo.OldTransformMatrix;
        }

        _addNewPartAction.undo();
        // Requires at least one part; after undo that part is back in its old step, so its model
        // is the one notified.
        _partList[0].ParentStep.ParentModel.notifyModified();
    }

    public override void redo()
    {
        setEditingPart();
        _addNewPartAction.redo();
        // Parts leave their current steps before being reinserted at the recorded new positions.
        BelleMexWrapper.Instance.removeBricks(_partList, false, false, true);
        foreach (LDrawPart ldrawPart in _partList)
        {
            var AffectedPartInfo = _affectedPartsDictionary[ldrawPart];
            BelleMexWrapper.Instance.insertBrick(
                AffectedPartInfo.NewParentStep,
                ldrawPart,
                AffectedPartInfo.NewIndex,
                false,
                false);
            ldrawPart.TransformMatrix = AffectedPartInfo.NewTransformMatrix;
        }

        _removeStepsAction.redo();
        _partList[0].ParentStep.ParentModel.notifyModified();
    }

}
