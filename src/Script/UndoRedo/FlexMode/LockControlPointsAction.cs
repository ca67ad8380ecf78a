/*
 * Records lock-state changes for control points of the remembered flexible brick and replays them
 * through the active manipulator after reactivating that brick.
 */
using System.Linq;
using UnityEngine;

namespace Script.UndoRedo.FlexMode
{
    public class LockControlPointsAction : FlexModeUndoAction
    {
        private readonly bool[] _oldStates;
        private readonly bool[] _newStates;
        private readonly int[]  _controlPointIndices;

        public LockControlPointsAction(FlexibleBrickManager flexibleBrickManager, int[] controlPointIndices,
            bool[] newStates) : base(flexibleBrickManager)
        {
            _controlPointIndices = controlPointIndices;
            // Old states are taken as the inverse of the new ones, so each point is assumed to
            // have toggled: indices [3, 7] with new states [true, false] give old states [false,
            // true].
            _oldStates = newStates.Select(x => !x).ToArray();
            _newStates = newStates;
        }

        public override void undo()
        {
            ActivateFlexMode();
            // Indices and state arrays are parallel by position, and the index array's length
            // drives the loop.
            for (int i = 0; i < _controlPointIndices.Length; i++)
            {
                int  pointIndex = _controlPointIndices[i];
                bool oldState = _oldStates[i];

                FlexibleBrickManager.ActiveFlexiblePartManipulator.SetMassLocked(pointIndex, oldState);
            }
        }

        public override void redo()
        {
            ActivateFlexMode();
            for (int i = 0; i < _controlPointIndices.Length; i++)
            {
                int  pointIndex = _controlPointIndices[i];
                bool newState = _newStates[i];

                FlexibleBrickManager.ActiveFlexiblePartManipulator.SetMassLocked(pointIndex, newState);
            }
        }
    }
}
