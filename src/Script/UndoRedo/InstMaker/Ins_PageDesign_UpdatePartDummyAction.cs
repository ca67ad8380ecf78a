/*
 * Undo and redo do the same thing: clear the part's cached render texture and tell the current
 * step editor that its step changed; the action stores nothing but the part.
 */
using UnityEngine;

namespace Script.UndoRedo.InstMaker
{
    public class Ins_PageDesign_UpdatePartDummyAction : UndoAction
    {
        private readonly LDrawPart _targetPart;

        public Ins_PageDesign_UpdatePartDummyAction(LDrawPart targetPart)
        {
            _targetPart = targetPart;
        }

        public override void undo()
        {
            RenderTextureGenerator.ClearTextureCache(_targetPart);
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }

        public override void redo()
        {
            RenderTextureGenerator.ClearTextureCache(_targetPart);
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }
}
