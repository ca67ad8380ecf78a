using Studio.DataModel.Camera;
using UnityEngine;

namespace Script.InstructionMaker
{
    /// <summary>
    /// Target offsets for the step preview's align commands, computed the way the preview snaps
    /// while it is dragged: a screen gap is turned into a world delta with the step's camera and
    /// taken off the current offset.
    /// </summary>
    public static class Ins_PageDesign_StepPreviewUtility
    {
        /// <summary>
        /// Offset that puts the model where the previous step's image shows it; the current offset
        /// when the step cannot snap to a previous one. cameraInfo defaults to the step's camera
        /// with its current offset.
        /// </summary>
        public static Vector3 GetSnapToPrevStepTargetPosOffset(Ins_PageDesign_StepItemMeta stepItemMeta, CameraControlInfo cameraInfo = null)
        {
            var stepData = stepItemMeta.CachedStepItemData;
            var prevStepData = stepData.CanSnapinToPrevStepPreview();
            if (prevStepData == null)
            {
                return stepData.TargetPosOffset;
            }

            var usedCameraControlInfo = stepData.GetUsedCameraControlInfo();
            cameraInfo ??= GetCameraWithOffset(stepData);

            var prevCameraInfo = new CameraControlInfo(prevStepData.GetUsedCameraControlInfo());
            prevCameraInfo.TargetPos += prevStepData.TargetPosOffset;

            var world = Ins_RenderTextureWorldExtension.Current;
            var prevStepTargetPosOnTheScreen = world.GetScreenSpacePosFromWorldPos(prevCameraInfo, prevCameraInfo.TargetPos);
            var curPosOnTheScreen = world.GetScreenSpacePosFromWorldPos(cameraInfo, prevCameraInfo.TargetPos);
            var diffOnScreen = curPosOnTheScreen - prevStepTargetPosOnTheScreen;

            return stepData.TargetPosOffset - world.GetWorldPosDiffFromScreenPos(usedCameraControlInfo, Vector2.zero, diffOnScreen);
        }

        /// <summary>
        /// Offset that centres the step's model in the preview. cameraInfo defaults to the step's
        /// camera with its current offset.
        /// </summary>
        public static Vector3 GetSnapToCenterTargetPosOffset(Ins_PageDesign_StepItemMeta stepItemMeta, int componentScale, CameraControlInfo cameraInfo = null)
        {
            var stepData = stepItemMeta.CachedStepItemData;
            var usedCameraControlInfo = stepData.GetUsedCameraControlInfo();
            cameraInfo ??= GetCameraWithOffset(stepData);

            var world = Ins_RenderTextureWorldExtension.Current;
            // The rect centre is the gap from the screen centre; zero means the model is centred.
            var rect = world.GetScreenRectForStep(stepData.SerializedStep.LDrawStep, cameraInfo, componentScale, out _);

            return stepData.TargetPosOffset - world.GetWorldPosDiffFromScreenPos(usedCameraControlInfo, Vector2.zero, rect.center);
        }

        private static CameraControlInfo GetCameraWithOffset(Ins_StepItemData stepData)
        {
            var cameraInfo = new CameraControlInfo(stepData.GetUsedCameraControlInfo());
            cameraInfo.TargetPos += stepData.TargetPosOffset;
            return cameraInfo;
        }
    }
}
