/*
 * Moves parts into a submodel, optionally unlinking that submodel first, and records undo actions.
 * MovePartsIntoSubmodel drops the submodel itself and parts already inside it, then validates the
 * rest with CanMovePartsIntoSubmodel. It removes the parts, rewrites their transforms into the
 * submodel's local space and adds them to the submodel's first step. Initialize and Dispose set
 * and clear the static Instance.
 */
using System.Collections.Generic;
using Studio.Application.Actions;
using UndoRedo;
using UnityEngine;
using Zenject;

namespace Services
{
    public class SubmodelService : ISubmodelService, IInitializable, System.IDisposable
    {
        private readonly BelleMexWrapper _belleMexWrapper;
        private readonly IActionTrackingService _actionTrackingService;
        public static SubmodelService Instance { get; private set; }

        public SubmodelService(BelleMexWrapper belleMexWrapper, IActionTrackingService actionTrackingService)
        {
            _belleMexWrapper = belleMexWrapper;
            _actionTrackingService = actionTrackingService;
        }

        public bool MovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType, bool unlink)
        {
            return InternalMovePartsIntoSubmodel(GetPartsMovableIntoSubmodel(parts, submodel), submodel, undoType, unlink);
        }

        private bool InternalMovePartsIntoSubmodel(List<LDrawPart> parts, LDrawPart submodel, UndoType undoType, bool unlink)
        {
            // An invalid or empty request logs an exception instead of throwing and returns false,
            // leaving the model untouched.
            if (parts.Count == 0 || !CanMovePartsIntoSubmodel(parts, submodel))
            {
                Debug.LogException(new System.Exception("Invalid call to MovePartsIntoSubmodel."));
                return false;
            }

            if (unlink)
            {
                // The original model is captured before unlinking so the undo action can restore
                // it.
                LDrawModel originalModel = submodel.Model;
                LDrawModel unlinkedModel = _belleMexWrapper.unlinkSubModel(submodel, false);
                if (undoType != UndoType.None)
                {
                    UnlinkSubmodelAction action = new UnlinkSubmodelAction(submodel, originalModel, unlinkedModel);
                    action.IsSubAction = undoType == UndoType.SubStep;
                    _actionTrackingService.AddAction(action);
                    // Once the unlink has been recorded, the remove action that follows is
                    // recorded as a sub-action after it.
                    undoType = UndoType.SubStep;
                }
            }

            if (undoType == UndoType.None)
            {
                RemoveAndAddToSubmodel(parts, submodel);
            }
            else
            {
                RemoveAndAddToSubmodelWithUndoActions(parts, submodel, undoType);
            }

            return true;
        }

        private void RemoveAndAddToSubmodelWithUndoActions(List<LDrawPart> parts, LDrawPart submodel, UndoType undoType)
        {
            // Transforms are captured before the move because RemoveAndAddToSubmodel overwrites
            // them.
            List<Matrix4x4> transforms = new List<Matrix4x4>();
            foreach (LDrawPart part in parts)
            {
                transforms.Add(part.TransformMatrix);
            }

            // Only the remove action takes the caller's undo type; the transform and add actions
            // after it are always sub-actions.
            RemoveBricksAction removeAction = new RemoveBricksAction(parts);
            removeAction.IsSubAction = undoType == UndoType.SubStep;
            _actionTrackingService.AddAction(removeAction);

            RemoveAndAddToSubmodel(parts, submodel);

            List<Matrix4x4> newTransforms = new List<Matrix4x4>();
            foreach (LDrawPart part in parts)
            {
                newTransforms.Add(part.TransformMatrix);
            }

            TransformBricksAction transformAction = new TransformBricksAction(parts, transforms, newTransforms);
            transformAction.IsSubAction = true;
            _actionTrackingService.AddAction(transformAction);

            AddBricksAction addAction = new AddBricksAction(parts);
            addAction.IsSubAction = true;
            _actionTrackingService.AddAction(addAction);
        }

        private void RemoveAndAddToSubmodel(List<LDrawPart> parts, LDrawPart submodel)
        {
            _belleMexWrapper.removeBricks(parts, false, true, true);
            // The inverse converts world placement into the submodel's local space. Example: with
            // the submodel at (10,0,0) and a part at (12,0,0), the part becomes (2,0,0), so it
            // keeps its world placement when drawn through the submodel's transform.
            Matrix4x4 transformMatrix = submodel.TransformMatrix.inverse;
            foreach (LDrawPart part in parts)
            {
                part.TransformMatrix = transformMatrix * part.TransformMatrix;                
            }

            // Parts always go into the first step, so the submodel model must have at least one
            // step.
            _belleMexWrapper.addBricks(submodel.Model.Steps[0], parts, false);
        }

        public List<LDrawPart> GetPartsMovableIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel)
        {
            List<LDrawPart> movablePrimitives = new List<LDrawPart>();
            foreach (LDrawPart part in parts)
            {
                if (part == submodel)
                {
                    continue;
                }
                
                // Parts already in the submodel's model are skipped. A part with no parent step
                // also passes the filter.
                if (part.ParentStep?.ParentModel != submodel.Model)
                {
                    movablePrimitives.Add(part);
                }
            }

            return movablePrimitives;
        }

        public bool CanMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel)
        {
            // Only a user-level submodel can receive parts.
            if (!submodel.Model.IsUserLevelSubModel)
            {
                return false;
            }
            foreach (LDrawPart part in parts)
            {
                // This recursion refuses a move when a moved part is, or contains at any depth,
                // the target's model, because that would make a submodel contain itself. Example:
                // moving submodel A, which contains B, into B fails. Models that are not
                // user-level are not inspected.
                if (part.Model.IsUserLevelSubModel)
                {                                        
                    if (part.Model == submodel.Model)
                    {
                        return false;
                    }

                    foreach (LDrawStep subStep in part.Model.Steps)
                    {
                        if (!CanMovePartsIntoSubmodel(subStep.SubParts, submodel))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public void Initialize()
        {
            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
