/*
 * Records flex-mode edits as undoable actions. A transform is captured in two steps:
 * BeginTransforming snapshots a TransformBrickInFlexModeAction while a flexible brick is active,
 * and EndTransforming fills in the new transforms, hands the action to the tracking service and
 * clears it. A second EndTransforming without a new Begin therefore does nothing. Lock changes are
 * recorded at once as a single LockControlPointsAction.
 */
using Script.UndoRedo.FlexMode;
using UndoRedo;

namespace Script.FlexibleElement
{
    public class FlexibleBrickUndoHandler : IFlexibleBrickUndoHandler
    {
        private readonly FlexibleBrickManager _flexibleBrickManager;

        private TransformBrickInFlexModeAction _lastTransformAction;

        private readonly IActionTrackingService _actionTrackingService;

        public void BeginTransforming()
        {
            if (_flexibleBrickManager.ActiveFlexibleBrick == null)
                return;

            _lastTransformAction = new TransformBrickInFlexModeAction(_flexibleBrickManager);
        }

        public void EndTransforming()
        {
            if (_lastTransformAction == null)
                return;

            _lastTransformAction.SetNewTransforms();
            _actionTrackingService.AddAction(_lastTransformAction);
            _lastTransformAction = null;
        }

        public void LockOrUnlockControlPoints(int[] controlPointIndices, bool[] newStates)
        {
            LockControlPointsAction action = new LockControlPointsAction(_flexibleBrickManager, controlPointIndices, newStates);
            _actionTrackingService.AddAction(action);
        }

        public FlexibleBrickUndoHandler(FlexibleBrickManager flexibleBrickManager,
            IActionTrackingService actionTrackingService)
        {
            _flexibleBrickManager = flexibleBrickManager;
            _actionTrackingService = actionTrackingService;
        }
    }
}
