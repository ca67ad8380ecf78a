/*
 * Base for flex-mode undo actions: it remembers the flexible brick that is active at construction,
 * and ActivateFlexMode switches back to that brick before a subclass uses the active manipulator.
 */
using UnityEngine;

namespace Script.UndoRedo.FlexMode
{
    public abstract class FlexModeUndoAction : UndoAction
    {
        protected readonly FlexibleBrickManager FlexibleBrickManager;
        protected readonly LDrawPart TargetFlexiblePart;

        protected FlexModeUndoAction(FlexibleBrickManager flexibleBrickManager)
        {
            this.FlexibleBrickManager = flexibleBrickManager;
            TargetFlexiblePart = flexibleBrickManager.ActiveFlexibleBrick;
        }

        protected void ActivateFlexMode()
        {
            if (TargetFlexiblePart != this.FlexibleBrickManager.ActiveFlexibleBrick)
            {
                this.FlexibleBrickManager.ActivateFlexibleBrick(TargetFlexiblePart);
            }
        }
    }
}
