/*
 * Helpers for a rotation gizmo. RepositionRotationArrows scales the three axis arrows with the
 * camera zoom. For each arrow it then picks a spin about the arrow's own up axis, in steps of 90
 * degrees, from how the target's local up, forward and left directions line up with the world
 * axes. It then places the arrow at a zoom-scaled distance from the target.
 * LineToPlaneIntersection is a separate helper that returns where the line through two points
 * meets a plane, or the second point when it cannot.
 */
using RotationTool = Script.UI_Script.RotationTool.RotationTool;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handle utility functions for RotationTool.
/// </summary>
public static class RotationToolUtility
{

    /// <summary>
    /// Reposition the arrow position and rotation.
    /// </summary>
    /// <param name="rotationTrList">List to handle each axis arrows as a list index.</param>
    /// <param name="rotationAxisQuaternionList">List to hold an axis quaternion as a list index.</param>
    /// <param name="arrowDistance">Distance between the arrow based on the target.</param>
    /// <param name="defaultRotateArrowScale">Default arrow scale of an axis.</param>
    /// <param name="zoomDistance">Multiples of the distance for camera to the target.</param>
    /// <param name="targetPosition">target transform.</param>
    /// <param name="targetRotation">target transform.</param>
    public static void RepositionRotationArrows(List<Transform> rotationTrList, List<Quaternion> rotationAxisQuaternionList,
        float arrowDistance, Vector3 defaultRotateArrowScale, float zoomDistance, Vector3 targetPosition, Quaternion targetRotation)
    {

        // Arrows scale linearly with zoomDistance; for example, a default scale of (1,1,1) at zoom
        // 2 gives (2,2,2).
        Vector3 tempScale = defaultRotateArrowScale * zoomDistance;
        foreach (var go in rotationTrList)
        {
            go.localScale = tempScale;
        }

        // These are the target's local up, forward and left axes in world space. Their dots with
        // world left, down, up and forward are direction cosines from -1 to 1, and the largest
        // absolute value shows which world axis each local axis is closest to.
        Vector3 selectionUp = targetRotation * Vector3.up;
        Vector3 selectionForward = targetRotation * Vector3.forward;
        Vector3 selectionLeft = targetRotation * Vector3.left;

        // With an identity rotation selectionUp is (0,1,0), so upDownDot is -1 and upLeftDot and
        // upForwardDot are 0.
        float upLeftDot = Vector3.Dot(Vector3.left, selectionUp);
        float upDownDot = Vector3.Dot(Vector3.down, selectionUp);
        float upForwardDot = Vector3.Dot(Vector3.forward, selectionUp);
        float upLeftDotAbs = Mathf.Abs(upLeftDot);
        float upDownDotAbs = Mathf.Abs(upDownDot);
        float upForwardDotAbs = Mathf.Abs(upForwardDot);

        float forwardForwardDot = Vector3.Dot(Vector3.forward, selectionForward);
        float forwardUpDot = Vector3.Dot(Vector3.up, selectionForward);
        float forwardLeftDot = Vector3.Dot(Vector3.left, selectionForward);
        float forwardForwardDotAbs = Mathf.Abs(forwardForwardDot);
        float forwardUpDotAbs = Mathf.Abs(forwardUpDot);
        float forwardLeftDotAbs = Mathf.Abs(forwardLeftDot);

        float sideForwardDot = Vector3.Dot(Vector3.forward, selectionLeft);
        float sideUpDot = Vector3.Dot(Vector3.up, selectionLeft);
        float sideLeftDot = Vector3.Dot(Vector3.left, selectionLeft);
        float sideForwardDotAbs = Mathf.Abs(sideForwardDot);
        float sideUpDotAbs = Mathf.Abs(sideUpDot);
        float sideLeftDotAbs = Mathf.Abs(sideLeftDot);

        // Index i must match the RotationTool.AxisType values, and rotationAxisQuaternionList
        // needs at least as many entries; an index that matches no axis keeps roundValue 0.
        for (int i = 0; i < rotationTrList.Count; i++)
        {
            float roundValue = 0; // outer round value

            // Branches on the world axis closest to the target's up, and with >= a tie goes to the
            // earlier branch. Identity trace: down dominates and forward faces forward, so
            // roundValue is 0. upDownDot is negative, so there is no flip, then +90 gives 90 and
            // the arrow spins 180 degrees.
            if (i == (int)RotationTool.AxisType.TopArrow)
            {
                if (upDownDotAbs >= upLeftDotAbs && upDownDotAbs >= upForwardDotAbs)
                {
                    {
                        if (forwardForwardDotAbs >= forwardLeftDotAbs)
                        {
                            roundValue = forwardForwardDot > 0f ? 0 : 180;
                        }
                        else
                        {
                            roundValue = forwardLeftDot > 0f ? 90 : -90;
                        }
                        // Flips the angle when the target's up points along world down, that is,
                        // when the target is upside down.
                        if (upDownDot > 0f)
                        {
                            roundValue *= -1;
                        }
                    }
                }
                else if (upLeftDotAbs >= upDownDotAbs && upLeftDotAbs >= upForwardDotAbs)
                {
                    if (forwardForwardDotAbs >= forwardUpDotAbs)
                    {
                        roundValue = forwardForwardDot > 0f ? 0 : 180;
                    }
                    else
                    {
                        roundValue = forwardUpDot > 0f ? 90 : -90;
                    }
                    if (upLeftDot > 0f)
                    {
                        roundValue *= -1;
                    }
                }
                else
                {
                    if (forwardUpDotAbs >= forwardLeftDotAbs)
                    {
                        roundValue = forwardUpDot > 0f ? 180 : 0;
                    }
                    else
                    {
                        roundValue = forwardLeftDot > 0f ? -90 : 90;
                    }
                    roundValue += 180;

                    if (upForwardDot > 0f)
                    {
                        roundValue *= -1;
                    }
                }
                roundValue += 90;
            }
            else if (i == (int)RotationTool.AxisType.FrontArrow)
            {
                // Branches on the world axis closest to the target's forward; the middle branch
                // uses strict >, so ties there fall to the last branch. Identity trace: forward
                // dominates and down beats left. upDownDot is negative, so the angle is 0, and a
                // positive forwardForwardDot keeps it 0, giving a 90-degree spin.
                if (forwardForwardDotAbs >= forwardUpDotAbs && forwardForwardDotAbs >= forwardLeftDotAbs)
                {
                    if (upDownDotAbs >= upLeftDotAbs)
                    {
                        roundValue = upDownDot > 0f ? 180 : 0;
                    }
                    else
                    {
                        roundValue = upLeftDot > 0f ? -90 : 90;
                    }
                    // A positive forward alignment mirrors the angle; otherwise the arrow is
                    // turned half around instead.
                    if (forwardForwardDot > 0f)
                    {
                        roundValue *= -1;
                    }
                    else
                    {
                        roundValue += 180;
                    }
                }
                else if ((forwardUpDotAbs > forwardForwardDotAbs && forwardUpDotAbs > forwardLeftDotAbs))
                {
                    if (upForwardDotAbs >= upLeftDotAbs)
                    {
                        roundValue = upForwardDot > 0f ? 180 : 0;
                    }
                    else
                    {
                        roundValue = upLeftDot > 0f ? -90 : 90;
                    }
                    if (forwardUpDot > 0f)
                    {
                        roundValue *= -1;
                    }
                    else
                    {
                        roundValue += 180;
                    }
                }
                else
                {
                    if (upDownDotAbs >= upForwardDotAbs)
                    {
                        roundValue = upDownDot > 0f ? 0 : 180;
                    }
                    else
                    {
                        roundValue = -upForwardDot > 0f ? 90 : -90;
                    }

                    if (forwardLeftDot > 0) roundValue *= -1; else roundValue += 180;
                }
            }

            else if (i == (int)RotationTool.AxisType.SideArrow)
            {
                // Branches on the world axis closest to the target's left. Identity trace: left
                // dominates and down beats forward. upDownDot is negative, so the angle is 180, a
                // positive sideLeftDot makes it -180, then +180 gives 0 and a 90-degree spin.
                if (sideLeftDotAbs >= sideUpDotAbs && sideLeftDotAbs >= sideForwardDotAbs)
                {
                    if (upDownDotAbs >= upForwardDotAbs)
                    {
                        roundValue = upDownDot > 0f ? 0 : 180;
                    }
                    else
                    {
                        roundValue = upForwardDot > 0f ? 90 : -90;
                    }
                    if (sideLeftDot > 0f)
                    {
                        roundValue *= -1;
                    }
                }
                else if (sideUpDotAbs >= sideLeftDotAbs && sideUpDotAbs >= sideForwardDotAbs)
                {
                    if (upLeftDotAbs >= upForwardDotAbs)
                    {
                        roundValue = upLeftDot > 0f ? 0 : 180;
                    }
                    else
                    {
                        roundValue = upForwardDot > 0f ? 90 : -90;
                    }
                    if (sideUpDot > 0f)
                    {
                        roundValue *= -1;
                    }
                }
                else
                {
                    if (upDownDotAbs >= upLeftDotAbs)
                    {
                        roundValue = upDownDot > 0f ? 0 : 180;
                    }
                    else
                    {
                        roundValue = -upLeftDot > 0f ? 90 : -90;
                    }
                    if (sideForwardDot > 0f)
                    {
                        roundValue *= -1;
                    }
                }
                roundValue += 180;
            }

            // Combines the target rotation, the arrow's own axis rotation and the snapped spin
            // about local up; every arrow gets the base 90.
            rotationTrList[i].localRotation = targetRotation * rotationAxisQuaternionList[i] * Quaternion.Euler(Vector3.up * (90 + roundValue));
            // Moves the arrow out along its rotated back direction, arrowDistance × zoomDistance
            // from the target; for example, 2 × 1.5 puts it 3 units away.
            rotationTrList[i].position = targetPosition + rotationTrList[i].localRotation * Vector3.back * arrowDistance * zoomDistance;
        }
    }
    #region calculate

    /// <summary>
    /// Calculator intersection point between plane and line.
    /// </summary>
    /// <param name="pOrigin">plane center</param>
    /// <param name="pn">plane normal</param>
    /// <param name="lineFrom">line vector from</param>
    /// <param name="lineTo">line vecto to</param>
    /// <returns>intersection point</returns>
    public static Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
    {
        // Uses the line through the two points: point = lineFrom + u·t, with t = -(n·w)/(n·u).
        Vector3 u = lineTo - lineFrom;
        Vector3 w = lineFrom - pOrigin;
        float dot = Vector3.Dot(pn, u);
        float fac = -Vector3.Dot(pn, w);

        // check that the line and plane intercept.
        const float zeroThreshod = 0.0001f;
        // A near-zero n·u means the line runs parallel to the plane, so lineTo is returned instead
        // of dividing.
        if (Mathf.Abs(dot) < zeroThreshod)
        {
            return lineTo;
        }
        // check that the intercept is not behind lineFrom.
        float tmpRate = fac / dot;
        // t < 0 means the plane lies behind lineFrom. For example, plane y=0 with an up normal,
        // from (0,2,0) to (0,3,0), gives t = -2, and lineTo is returned.
        if (tmpRate < 0)
        {
            return lineTo;
        }
        // t is not capped at 1, so the point can lie beyond lineTo; for example, from (0,2,0) to
        // (0,1,0) gives t = 2 and returns (0,0,0).
        return lineFrom + u * tmpRate;
    }
    #endregion
}
