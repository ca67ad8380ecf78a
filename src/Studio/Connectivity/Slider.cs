/*
 * Models a rail-like connection whose length and optional end caps limit where another Slider can
 * sit along it. GetProjectedDistance does the core work: it measures the offset between two
 * sliders along the target's direction, then clamps or snaps that distance according to both
 * lengths and caps. The transform tests and the camera-driven GetTransformMatrixForConnection
 * build on it, and GetRotationForConnection supplies the rotation that makes the two rails
 * parallel or opposite. The setters ignore writes once ReadOnly is set, so readers must fill the
 * fields first.
 */
using System;
using Studio.Common;
using UnityEngine;

namespace Studio.Connectivity
{
    public class Slider : Connectivity<Slider>
    {
        /// <summary>
        /// GetProjectedDistance reads the cap flags, where a capped end snaps the distance to a
        /// fixed value instead of letting it run past that end.
        /// </summary>
        private bool _isStartCapped;
        private bool _isEndCapped;
        private bool _isCylindrical;

        public bool IsStartCapped
        {
            get => _isStartCapped;
            set
            {
                // Once ReadOnly is true the assignment is silently ignored.
                if (ReadOnly) return;
                _isStartCapped = value;
            }
        }

        public bool IsEndCapped
        {
            get => _isEndCapped;
            set
            {
                if (ReadOnly) return;
                _isEndCapped = value;
            }
        }

        public bool IsCylindrical
        {
            get => _isCylindrical;
            set
            {
                if (ReadOnly)
                    return;
                _isCylindrical = value;
            }
        }

        public override ConnectivityType ConnectivityType => ConnectivityType.Slider;

        public Slider()
        {
            _isStartCapped = false;
            _isEndCapped = false;
            // A new Slider starts with zero length, no caps and not cylindrical.
            _length = 0f;
        }

        public override bool CopyInto(Slider destination)
        {
            if (!base.CopyInto(destination))
                return false;
            destination._isStartCapped = _isStartCapped;
            destination._isEndCapped = _isEndCapped;
            destination._isCylindrical = _isCylindrical;
            // Fields are copied directly, which bypasses the ReadOnly checks in the setters.
            destination._length = _length;
            return true;
        }

        public override bool IsConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
        {
            if (!IsConnectable(toConn))
                return false;

            // The threshold angle is turned into a cosine for Math.IsApproximate, so 10 degrees
            // gives about 0.985. The result is true unless the dot product of the two directions
            // is judged near 0, meaning the sliders are close to perpendicular. Parallel and
            // opposite directions both pass.
            var angleThreshold = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
            return !global::Studio.Common.Math.IsApproximate(Vector3.Dot(DirectionVector, toConn.DirectionVector), 0f, angleThreshold);
        }

        public override bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
        {
            if (!IsConnectable(toConn))
                return false;

            // This is the same test, but it rotates this slider's local direction by the candidate
            // rotation instead of using its current world direction.
            return !global::Studio.Common.Math.IsApproximate(Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector), 0f);
        }


        /// <summary>
        /// From connectivity(hole in the type 'Slider') to toConn(hole in the type 'Slider'), returns the possible position data.
        /// It is calculated by projecting the local positions of the holes in the toConn onto the local coordinates of the direction vectors.
        /// Holes overlapping each other offsetting them with the offset values.
        /// </summary>
        private bool GetProjectedDistance(Matrix4x4 testTransformOfPart, IConnectivity toConn, out float outDistance, float offset = -0.001f)
        {
            // outDistance is the distance, measured along the target's direction, from the
            // target's position back to this slider's position, and a caller places the part that
            // far behind the target.
            outDistance = 0;
            if (!IsConnectable(toConn))
                return false;


            // toConn must be a Slider at this point, or the cast throws InvalidCastException.
            var toSlider = (Slider)toConn;
            float projectedDistance;

            //  Direction vectors are parallel, get the projection of the center position of the 'Slider'
            var connectedCenterPos = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
            // A value near 0 means the rails are perpendicular and no distance exists. Otherwise
            // the sign chooses between the same-direction branch and the opposite-direction branch
            // below.
            if (global::Studio.Common.Math.IsApproximate(connectedCenterPos, 0f))
                return false;

            // The offset from this slider's transformed position to the target's position is
            // measured along the target's direction, then rounded by RoundFloat with 0.01.
            var distance = toConn.Position - (testTransformOfPart.MultiplyPoint3x4(LocalPosition));
            projectedDistance = Vector3.Dot(distance, toConn.DirectionVector);
            projectedDistance = global::Studio.Common.Math.RoundFloat(projectedDistance, 0.01f);
            // For sliders pointing the same way, the accepted range runs from minus this Length to
            // the target's length, widened by offset at both ends. The default of -0.001 narrows
            // the range slightly, while the 4 passed by GetTransformMatrixForConnection widens it;
            // with lengths 50 and 100 and offset 4, anything from -54 to 104 is accepted.
            if (connectedCenterPos > 0)
            {
                if (projectedDistance > toSlider._length + offset || projectedDistance < -Length - offset)
                    return false;
                // With a start cap, a positive distance must be within offset and then snaps to 0.
                // Under the default negative offset no positive distance passes, while with offset
                // 4 a distance of 2.5 becomes 0.
                if (_isStartCapped && projectedDistance > 0f)
                {
                    if (projectedDistance > offset)
                        return false;
                    outDistance = 0;
                    return true;
                }
                // An end cap pins this slider's far end to the target's end, which gives the
                // target length minus this length, for example 100 - 50 = 50.
                if (_isEndCapped && projectedDistance + _length < toSlider._length)
                {
                    if (projectedDistance + _length < toSlider._length - offset)
                        return false;
                    outDistance = toSlider._length - _length;
                    return true;
                }
                // The target's own caps apply the same rules from its side.
                if (toSlider._isStartCapped && projectedDistance < 0)
                {
                    if (projectedDistance < -offset)
                        return false;
                    outDistance = 0;
                    return true;
                }
                if (toSlider._isEndCapped && projectedDistance + _length > toSlider.Length)
                {
                    if (projectedDistance + _length > toSlider.Length + offset)
                        return false;
                    outDistance = toSlider._length - _length;
                    return true;
                }
                // Without caps, a distance outside the range is clamped, so with offset 4 a
                // distance of 102 becomes 100 and -53 becomes -50.
                if (projectedDistance > toSlider._length)
                {
                    outDistance = toSlider._length;
                    return true;
                }
                else if (projectedDistance < -Length)
                {
                    outDistance = -Length;
                    return true;
                }
            }
            else
            {
                // For opposite directions, the range runs from 0 to the sum of both lengths, again
                // widened by offset, and the cap checks and clamping mirror the branch above. With
                // lengths 50 and 100, the result is clamped to 0..150.
                if (projectedDistance > _length + toSlider._length + offset || projectedDistance < -offset)
                    return false;
                if (_isStartCapped && projectedDistance < toSlider.Length)
                {
                    if (projectedDistance < toSlider.Length - offset)
                        return false;

                    outDistance = toSlider._length;
                    return true;
                }
                if (_isEndCapped && projectedDistance > _length)
                {
                    if (projectedDistance - _length > offset)
                        return false;

                    outDistance = _length;
                    return true;
                }
                if (toSlider._isStartCapped && projectedDistance < _length)
                {
                    if (projectedDistance < -offset + _length)
                        return false;

                    outDistance = _length;
                    return true;
                }
                if (toSlider._isEndCapped && projectedDistance > toSlider.Length)
                {
                    if (projectedDistance > toSlider.Length + offset)
                        return false;

                    outDistance = toSlider.Length;
                    return true;
                }
                if (projectedDistance > _length + toSlider._length)
                {
                    outDistance = _length + toSlider._length;
                    return true;
                }
                else if (projectedDistance < 0)
                {
                    outDistance = 0;
                    return true;
                }
            }
            // A distance inside the range that no cap caught is returned as the rounded
            // projection.
            outDistance = projectedDistance;
            return true;
        }

        public override bool IsConnectableWithTransform(IConnectivity toConn)
        {
            if (!IsConnectable(toConn))
                return false;

            // When the two positions differ by more than 0.001, the line between them must not be
            // judged perpendicular to this slider's direction, so the target has to lie roughly
            // along this rail's axis.
            var dirDot = Vector3.Dot(DirectionVector, (Position - toConn.Position).normalized);
            if ((Position - toConn.Position).magnitude > 0.001f &&
                global::Studio.Common.Math.IsApproximate(dirDot, 0f, 0.9999f))
            {
                return false;
            }

            // The rails themselves must also not be judged perpendicular.
            dirDot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
            if (global::Studio.Common.Math.IsApproximate(dirDot, 0f, 0.9999f))
            {
                return false;
            }

            // This check uses the part's current transform and the default offset, which narrows
            // the range slightly.
            return GetProjectedDistance(ParentTransformable.TransformMatrix, toConn, out var _);
        }

        public override bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
        {
            return GetProjectedDistance(testTransformOfPart, toConn, out var _);
        }

        public override ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
        {
            // A target that is not a Slider returns a default result, whose IsSuccess is false.
            var toSlider = toConn as Slider;
            if (toSlider == null)
            {
                return default(ConnectivityTestResult);
            }

            var result = new ConnectivityTestResult()
            {
                ConnectedFrom = this,
                ConnectedTo = toConn,
                IsSuccess = true,
            };

            var initialQuaternion = parentInitialTransform.GetQuaternionFromTransformMatrix();
            // The new rotation turns the part so that this rail runs parallel or opposite to the
            // target.
            var newQuaternion = GetRotationForConnection(initialQuaternion, toSlider) * initialQuaternion;
            var finalTransform = parentCombinedTransform * parentInitialTransform;
            // Connection between two sliders could cause a little change of general transform position, because even after they are connected,
            // there could exist some in-front or behind for the rail.

            //  Determine transform rotation at 'from' hole, I temporarily settled that the default connecting vector for the Slider hole is the forward(0,0,1).
            var currentHole = parentCombinedTransform.MultiplyPoint3x4(parentInitialTransform.MultiplyPoint3x4(LocalPosition));
            // The hole keeps its screen position while its depth shifts by screenDepthDiff. The
            // resulting world-space shift is added to the translation column, so the part moves
            // along the view ray.
            var fixScreenPos = camera.WorldToScreenPoint(currentHole);
            fixScreenPos.z -= screenDepthDiff;
            var diff = (Vector3)finalTransform.GetColumn(3) + (camera.ScreenToWorldPoint(fixScreenPos) - currentHole);
            finalTransform.SetColumn(3, new Vector4(diff.x, diff.y, diff.z, 1f));
            // Removing parentCombinedTransform leaves the moved transform in the same frame as
            // parentInitialTransform, and that is the frame the projection is measured in.
            finalTransform = parentCombinedTransform.inverse * finalTransform;
            // Offset 4 gives the drag a snapping margin, so a near miss is clamped or snapped onto
            // the rail instead of failing.
            if (!GetProjectedDistance(finalTransform, toSlider, out var projectedDistance, 4f))
            {
                result.IsSuccess = false;
                return result;
            }

            var offset = toSlider.DirectionVector * projectedDistance;
            // This places the part so its hole sits projectedDistance behind the target's position
            // along the target's direction, with the hole's local offset rotated into the new
            // orientation.
            var position = toSlider.Position - offset - newQuaternion * LocalPosition;
            result.NewTransform = Matrix4x4.TRS(position, newQuaternion, Vector3.one);

            // The placement is checked again with the narrower default offset. Only on success is
            // parentInitialTransform removed, which makes NewTransform relative to the initial
            // transform.
            if (!IsConnectableWithTransform(result.NewTransform, toConn))
                result.IsSuccess = false;
            else
                result.NewTransform *= parentInitialTransform.inverse;

            return result;
        }

        public override ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
        {
            var result = new ConnectivityTestResult { ConnectedFrom = this, ConnectedTo = toConn };
            // When the single-argument rotation check fails, the result keeps its default false
            // IsSuccess.
            if (!IsConnectableWithRotation(toConn))
                return result;
            var parentQuat = ParentTransformable.TransformMatrix.GetQuaternionFromTransformMatrix();
            var newQuaternion = GetRotationForConnection(parentQuat, toConn as Slider) * parentQuat;
            // fromOffset is turned from world space into part-local space by the inverse parent
            // rotation. The hole plus that offset then lands on the target position plus toOffset,
            // and no distance clamping or caps apply here.
            var position = toConn.Position + toOffset - newQuaternion * (LocalPosition + Quaternion.Inverse(parentQuat) * fromOffset);
            var newTransform = Matrix4x4.TRS(position, newQuaternion, Vector3.one);
            result.IsSuccess = true;
            result.NewTransform = newTransform;
            return result;
        }

        public override Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
        {
            var toSlider = toConn as Slider;
            if (toSlider == null) return Quaternion.identity;
            // "positiveDirection" means that the two directional vector is pointing to the same direction
            // "stripDirection" means that the two directional vector is pointing to the different direction
            var transformedLocalDirectionVector = initialPartQuaternion * LocalDirectionVector;
            var quaternionIfpositiveDirection = Quaternion.FromToRotation(transformedLocalDirectionVector, toSlider.DirectionVector);
            var quaternionIfstripDirection = Quaternion.FromToRotation(-transformedLocalDirectionVector, toSlider.DirectionVector);

            // The rotation that moves the direction least is chosen. For a direction of (0,0,1)
            // and a target of (0,0,-1), the first rotation is a half turn that moves the vector by
            // 2, while the second is the identity and moves it by 0, so the part keeps its
            // orientation and the rails run opposite.
            if ((quaternionIfpositiveDirection * transformedLocalDirectionVector - transformedLocalDirectionVector).magnitude <
                (quaternionIfstripDirection * transformedLocalDirectionVector - transformedLocalDirectionVector).magnitude)
            {
                return quaternionIfpositiveDirection;
            }

            return quaternionIfstripDirection;
        }
    }
}
