/*
 * Turns orbit state held in CameraControlInfo into a camera transform and clip planes: yaw Theta
 * and pitch Fai in radians, a zoom distance and a target point. UpdateFromMouseDrag converts a
 * mouse delta into angle changes and sets IsChanged. UpdateCameraTransform then wraps the pitch,
 * clamps zoom, orbits and orients the camera, sets its clip planes and clears the pending delta in
 * F0Dir. Both methods mutate the CameraControlInfo they are given.
 */
using System;
using Studio.Application.Utility;
using Studio.DataModel.Camera;
using UnityEngine;

namespace Studio.Presentation.Utility
{
    public static class CameraInfoUtility
    {
        public static void UpdateCameraTransform(CameraControlInfo cameraControl, Transform cameraTransform,
            int clippingDistance = 10000)
        {
            // 角度修正
            if (cameraControl.Fai >= 180.0f * Mathf.Deg2Rad)
            {
                // Wraps Fai by a single turn, e.g. 200° becomes -160°; a value more than one extra
                // turn out of range is only moved one turn.
                cameraControl.Fai = cameraControl.Fai - 360.0f * Mathf.Deg2Rad;
            }
            else if (cameraControl.Fai <= -180.0f * Mathf.Deg2Rad)
            {
                cameraControl.Fai = cameraControl.Fai + 360.0f * Mathf.Deg2Rad;
            }

            // dirFlg marks a pitch at or beyond ±90°, past straight up or down; it decides the
            // up-vector sign below and whether the 180° roll is applied.
            var dirFlg = Mathf.Abs(cameraControl.Fai) >= 90.0 * Mathf.Deg2Rad;

            // Adds the pending horizontal delta, stored in degrees in F0Dir.x, to yaw in radians.
            cameraControl.Theta = cameraControl.Theta + Mathf.Deg2Rad * cameraControl.F0Dir.x;
            if (dirFlg)
            {
                cameraControl.F0Dir.x = -cameraControl.F0Dir.x;
            }

			// Zoom distance is clamped to the range 10 to 50000 and written back into the control
			// state.
			if (cameraControl.ZoomDistance < 10)
				cameraControl.ZoomDistance = 10;
			if (cameraControl.ZoomDistance > 50000)
				cameraControl.ZoomDistance = 50000;

            // 座標更新
            cameraTransform.position = cameraControl.TargetPos + cameraControl.ZoomDistance * Vector3.forward;

            // Starting from the target plus ZoomDistance along +Z with no rotation, the two
            // RotateAround calls move the camera on a sphere of that radius: first yaw about world
            // up, then pitch about the camera's own right axis.
            cameraTransform.rotation = Quaternion.identity;
            cameraTransform.RotateAround(cameraControl.TargetPos, Vector3.up, cameraControl.Theta * Mathf.Rad2Deg);
            cameraTransform.RotateAround(cameraControl.TargetPos, cameraTransform.right,
                cameraControl.Fai * -Mathf.Rad2Deg);

            var cameraUp = Vector3.up;
            // f is Fai reduced by whole turns toward zero, e.g. Fai = 7 rad gives aiDivide 1 and f
            // ≈ 0.717.
            var aiDivide = (int)Math.Truncate(cameraControl.Fai / 2.0f / Mathf.PI);
            var f = cameraControl.Fai - aiDivide * 2.0f * Mathf.PI;
            // At exactly ±90° pitch the view direction is parallel to world up, so LookAt needs
            // another up vector; one is built along the yaw-rotated Z axis, with its sign chosen
            // by dirFlg.
            if (FloatUtility.IsFloatEqual(f, -Mathf.PI / 2)
                || FloatUtility.IsFloatEqual(f, 3 * Mathf.PI))
            {
                cameraUp = Quaternion.Euler(0, Mathf.Rad2Deg * cameraControl.Theta, 0) * new Vector3(0, 0, dirFlg ? -1 : 1);
            }
            else if (FloatUtility.IsFloatEqual(f, Mathf.PI / 2)
                     || FloatUtility.IsFloatEqual(f, -3 * Mathf.PI))
            {
                cameraUp = Quaternion.Euler(0, Mathf.Rad2Deg * cameraControl.Theta, 0) * new Vector3(0, 0, dirFlg ? 1 : -1);
            }

            cameraTransform.LookAt(cameraControl.TargetPos, cameraUp);

            if (!dirFlg)
                cameraTransform.RotateAround(cameraControl.TargetPos, cameraTransform.forward, 180.0f);

            var cameraComponent = cameraTransform.GetComponent<UnityEngine.Camera>();
            if (cameraComponent != null)
            {
                // Clip planes bracket a slab of depth clippingDistance around the target distance,
                // with the near plane at least 5; e.g. zoom 100 and the default 10000 give far
                // 5100 and near max(-4900, 5) = 5. The halving is integer division.
                cameraComponent.farClipPlane = cameraControl.ZoomDistance + clippingDistance / 2;
                cameraComponent.nearClipPlane = Mathf.Max(cameraComponent.farClipPlane - clippingDistance, 5.0f);
            }

            // Clears the pending drag delta so it is not applied again on the next update.
            cameraControl.F0Dir.x = 0.0f;
            cameraControl.F0Dir.y = 0.0f;
        }

        /// <summary>
        /// Pitch grows by mouseDelta.y degrees and yaw changes by -mouseDelta.x degrees, with the
        /// sign reversed when the wrapped pitch is at or beyond ±90°; e.g. a delta of (5, 3) adds
        /// 3° to Fai and subtracts 5° from Theta.
        /// </summary>
        public static void UpdateFromMouseDrag(CameraControlInfo cameraControl, Vector2 mouseDelta)
        {
            cameraControl.F0Dir = new Vector3(-mouseDelta.x, -mouseDelta.y, 0);
            cameraControl.Fai += -Mathf.Deg2Rad * cameraControl.F0Dir.y;

            // 角度修正
            if (cameraControl.Fai >= 180.0f * Mathf.Deg2Rad)
            {
                cameraControl.Fai = cameraControl.Fai - 360.0f * Mathf.Deg2Rad;
            }
            else if (cameraControl.Fai <= -180.0f * Mathf.Deg2Rad)
            {
                cameraControl.Fai = cameraControl.Fai + 360.0f * Mathf.Deg2Rad;
            }

            var dirFlg = Mathf.Abs(cameraControl.Fai) >= 90.0 * Mathf.Deg2Rad;
            if (dirFlg)
            {
                cameraControl.F0Dir.x = -cameraControl.F0Dir.x;
            }
            cameraControl.Theta = cameraControl.Theta + Mathf.Deg2Rad * cameraControl.F0Dir.x;
            cameraControl.F0Dir.x = 0.0f;

            cameraControl.IsChanged = true;
        }
    }
}
