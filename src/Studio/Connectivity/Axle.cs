/*
 * Lets linear connectors of many AxleType kinds slide into each other along a shared line. A
 * static table decides which kinds may mate. GetProjectedDistance measures how far the target's
 * start lies from this connector's start along the target's axis, then clamps or rejects that
 * distance using both lengths, the end caps and the grabbing flags. Both transform checks end in
 * that measurement. The camera-driven GetTransformMatrixForConnection aligns the axes with
 * GetRotationForConnection and shifts the part by a screen depth change. It then snaps the slide
 * distance using the injected preferences and key state, and re-validates the result with the
 * strict 0.01 tolerance.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Studio.Common;

#pragma warning disable CS0162

namespace Studio.Connectivity
{
    // Axle type Connectivity
    public class Axle : Connectivity<Axle>
    {
        /// <summary>
        /// Tolerance passed to GetProjectedDistance when validating a finished placement; a slide
        /// distance may overshoot a length or a cap by at most this much.
        /// </summary>
        private const float OVERLAP_THRESHOLD = 0.01f;
        /// <summary>
        /// Distance kept from each end when a TechnicPin pairs with a partner other than
        /// TechnicPinSocket, TechnicPinWOHole or RoundHole. GetTransformMatrixForConnection also
        /// passes it as the looser overlap tolerance while dragging.
        /// </summary>
        private const float NEIGHBOR_SNAP_THRESHOLD = 4.0f;

        // Dependency
        private readonly IConnectivityInput _input;
        /// <summary>
        /// The preferences are read only for UseAxlePinSnapIn; the input is queried for Shift, Ctrl
        /// and Cmd to choose how the slide distance is rounded.
        /// </summary>
        private readonly IConnectivityPreferences _preferences;

        /// <summary>
        /// GetProjectedDistance uses the caps as hard stops: a distance within its tolerance of a
        /// capped end snaps onto it, and one further past is rejected.
        /// </summary>
        private bool _isStartCapped = false;
        private bool _isEndCapped = false;
        private bool _isGrabbing = false;
        private bool _isGrabbingRequired = false;
        private bool _isCrossType = false;

        private AxleType _axleType;
        /// <summary>
        /// Maps each AxleType to the mask of types that may mate with it. IsConnectable tests this
        /// connector's type against the mask stored under the other's type, so a type without a key
        /// makes that lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<AxleType, AxleType> s_ConnectableMap = new Dictionary<AxleType, AxleType>();

        private readonly float[] _distTemp = new float[4];
        
        static Axle()
        {
            // Masks are built with |, and IsConnectable tests them with &, so each AxleType member
            // needs its own bit to be told apart.
            s_ConnectableMap.Add(AxleType.TechnicPinSocket, AxleType.TechnicPin | AxleType.TechnicPinWOHole | AxleType.Axle | AxleType.AxleWithGuard);
            s_ConnectableMap.Add(AxleType.TechnicPin, AxleType.TechnicPinSocket | AxleType.RoundHole | AxleType.Bar | AxleType.BarWithPinSocket);
            s_ConnectableMap.Add(AxleType.TechnicPinWOHole, AxleType.TechnicPinSocket | AxleType.RoundHole);
            s_ConnectableMap.Add(AxleType.AxleSocket, AxleType.Axle | AxleType.AxleWithGuard | AxleType.Bar | AxleType.BarWithPinSocket);
            s_ConnectableMap.Add(AxleType.Axle, AxleType.TechnicPinSocket | AxleType.AxleSocket | AxleType.RoundHole);
            s_ConnectableMap.Add(AxleType.AxleWithGuard, AxleType.TechnicPinSocket | AxleType.AxleSocket | AxleType.RoundHole);
            s_ConnectableMap.Add(AxleType.RoundHole, AxleType.TechnicPin | AxleType.TechnicPinWOHole | AxleType.Axle | AxleType.AxleWithGuard | AxleType.BarForRoundHole);
            s_ConnectableMap.Add(AxleType.BarForRoundHole, AxleType.RoundHole);
            s_ConnectableMap.Add(AxleType.Clip, AxleType.Bar | AxleType.BarWithPinSocket);
            s_ConnectableMap.Add(AxleType.Bar, AxleType.TechnicPin | AxleType.AxleSocket | AxleType.Clip);
            s_ConnectableMap.Add(AxleType.PinSocket, AxleType.Pin);
            s_ConnectableMap.Add(AxleType.BarWithPinSocket, AxleType.TechnicPin | AxleType.AxleSocket | AxleType.Clip| AxleType.Pin);
            s_ConnectableMap.Add(AxleType.Pin, AxleType.PinSocket| AxleType.BarWithPinSocket);
        }

        public Axle(IConnectivityInput input, IConnectivityPreferences preferences)
        {
            _input = input;
            _preferences = preferences;
            _isStartCapped = false;
            _isEndCapped = false;
            _length = 0f;
            _isGrabbing = false;
            _isGrabbingRequired = false;
            _isCrossType = false;
        }

        /// <summary>
        /// Setting either SubType or AxleType updates both backing fields so they stay equal; on a
        /// ReadOnly connector the write is silently dropped.
        /// </summary>
        public override int SubType
        {
            get { return _subType; }
            set
            {
                if (ReadOnly) return;
                _subType = value;
                _axleType = (AxleType)_subType;
            }
        }

        public AxleType AxleType
        {
            get { return _axleType; }
            set
            {
                if (ReadOnly) return;
                _axleType = value;
                _subType = (int)_axleType;
            }
        }

        // Axel type
        public override ConnectivityType ConnectivityType { get { return ConnectivityType.Axle; } }

        /// <summary>
        /// GetRotationForConnection reads this flag on both connectors to decide whether to snap
        /// the roll about the axis.
        /// </summary>
        public bool IsCrossType
        {
            get { return _isCrossType; }
            set
            {
                if (ReadOnly) return;
                _isCrossType = value;
            }
        }

        public bool IsStartCapped
        {
            get { return _isStartCapped; }
            set
            {
                if (ReadOnly) return;
                _isStartCapped = value;
            }
        }

        public bool IsEndCapped
        {
            get { return _isEndCapped; }
            set
            {
                if (ReadOnly) return;
                _isEndCapped = value;
            }
        }

        public bool IsGrabbing
        {
            get { return _isGrabbing; }
            set
            {
                if (ReadOnly) return;
                _isGrabbing = value;
            }
        }

        public bool IsGrabbingRequired
        {
            get { return _isGrabbingRequired; }
            set
            {
                if (ReadOnly) return;
                _isGrabbingRequired = value;
            }
        }

        /// <summary>
        /// The base copy does not include _length, so it is copied here along with the axle flags.
        /// These writes go straight to the fields, regardless of the destination's ReadOnly.
        /// </summary>
        public override bool CopyInto(Axle destination)
        {
            if (!base.CopyInto(destination)) return false;
            destination._isStartCapped = _isStartCapped;
            destination._isEndCapped = _isEndCapped;
            destination._length = _length;
            destination._isGrabbing = _isGrabbing;
            destination._isGrabbingRequired = _isGrabbingRequired;
            destination._isCrossType = _isCrossType;
            destination._axleType = _axleType;
            return true;
        }


        /// <summary>
        /// Any non-Axle connector is refused; the base even/odd SubType rule is not used for axles.
        /// </summary>
        public override bool IsConnectable(IConnectivity other)
        {
            var otherAxle = other as Axle;
            if (otherAxle == null) return false;

            // Example: this is Axle and the other is AxleSocket; the AxleSocket mask contains
            // Axle, so the AND is nonzero and they connect.
            return (this.AxleType & s_ConnectableMap[otherAxle.AxleType]) != 0;
        }

        /// <summary>
        /// After the type check, a pair is refused when Math.IsApproximate judges the axis dot
        /// product close to zero (axes near perpendicular). The cosine of the threshold is its
        /// tolerance, about 0.70 for the base default of 45.57 degrees.
        /// </summary>
        public override bool IsConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
        {
            if (!this.IsConnectable(toConn))
                return false;

            // Rotation Test
            float angleThresholdTest = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
            float axleDotTest = Vector3.Dot(DirectionVector, toConn.DirectionVector);
            if (Math.IsApproximate(axleDotTest, 0.0f, angleThresholdTest))
                return false;

            return true;
        }

        /// <summary>
        /// Runs the one-argument overload (base default angle) on the current axes first. It then
        /// repeats the near-perpendicular test on the axis the part would have under
        /// testQuaternionOfPart, with Math.IsApproximate's default tolerance.
        /// </summary>
        public override bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
        {
            if (!IsConnectableWithRotation(toConn))
                return false;

            Vector3 transformedDirectionVector = testQuaternionOfPart * LocalDirectionVector;

            float axleDotTest = Vector3.Dot(transformedDirectionVector, toConn.DirectionVector);
            if (Math.IsApproximate(axleDotTest, 0.0f))
                return false;

            return true;
        }

        // Connectable position check
        // Based on transform of this and position of connecting object
        public override bool IsConnectableWithTransform(IConnectivity toConn)
        {
            // Requires ParentTransformable, since the measurement at the end uses its current
            // matrix.
            if (!IsConnectable(toConn))
                return false;

            // Non-parallel test
            Vector3 d1 = DirectionVector;
            float dot = Vector3.Dot(d1, (Position - toConn.Position).normalized);
            // The offset direction is tested only when the points are more than 0.001 apart; for
            // coincident points normalized gives a zero vector and a dot of 0.
            if ((Position - toConn.Position).magnitude > 0.001f &&
                Math.IsApproximate(dot, 0.9f))
                return false;

            // Directional test
            dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
            if (Math.IsApproximate(dot, 0.9f))
                return false;

            float dist;
            bool isSameDirection;
            // Only the success flag is used; the distance and direction outputs are discarded.
            if (!GetProjectedDistance(ParentTransformable.TransformMatrix, toConn, out dist, out isSameDirection, 0.01f))
                return false;

            return true;
        }

        /// <summary>
        /// No axis or offset tests run first here; GetProjectedDistance itself does the type,
        /// grabbing and perpendicular checks with the strict OVERLAP_THRESHOLD.
        /// </summary>
        public override bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
        {
            float dist;
            bool isSameDirection;

            if (!GetProjectedDistance(testTransformOfPart, toConn, out dist, out isSameDirection, OVERLAP_THRESHOLD))
                return false;

            return true;
        }

        // Return True: isConnectable
        // Output param: outDistance - distance between begin point (0) and projected point of head point (toConn) on this axle
        //               outIsSameDir - direction compare between this and toConn axle in connecting point
        private bool GetProjectedDistance(Matrix4x4 testTransformOfPart, IConnectivity toConn, out float outDistance, out bool isSameDirection, float offset = 0.01f)
        {
            // Outputs are set first, so every rejection returns distance 0 and isSameDirection
            // false.
            outDistance = 0f;
            isSameDirection = false;

            if (!IsConnectable(toConn))
                return false;

            // The cast cannot fail because IsConnectable accepted only Axle connectors.
            Axle axle = (Axle)toConn;

            // A connector that requires grabbing mates only with one flagged as grabbing, checked
            // in both directions.
            if ((_isGrabbingRequired && !axle._isGrabbing) || (axle._isGrabbingRequired && !_isGrabbing))      // Only grabbed parts can locate on the grabbing hole
                return false;

            // Rotation Test
            float dot = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
            // Perpendicular axes cannot share a line, so they are rejected before any distance is
            // measured.
            if (Math.IsApproximate(dot, 0.0f))
                return false;

            // Distance between projected points
            float distOfProj = Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), toConn.DirectionVector);
            // distOfProj is the signed distance from this connector's start, placed by
            // testTransformOfPart, to the target's start, measured along the target's axis. It
            // then goes through Math.RoundFloat with 0.01.
            distOfProj = Math.RoundFloat(distOfProj, 0.01f);

            // Capped value adjust
            // Minus value is upper adjustment (Decrease)
            float fromLength = _length;
            float toLength = axle._length;
            bool fromIsEndCapped = _isEndCapped;
            bool toIsEndCapped = axle._isEndCapped;
            // An AxleWithGuard always counts as end-capped, and its usable length shrinks by 2
            // unless the partner is a TechnicPinSocket; e.g. length 8 against AxleSocket gives 6.
            // The next block applies the same rule to the partner.
            if (_axleType == AxleType.AxleWithGuard)
            {
                fromIsEndCapped = true;
                if (axle._axleType != AxleType.TechnicPinSocket)
                    fromLength -= 2.0f;
            }
            if (axle._axleType == AxleType.AxleWithGuard)
            {
                toIsEndCapped = true;
                if (_axleType != AxleType.TechnicPinSocket)
                    toLength -= 2.0f;
            }

            // new algorithm ("distOfProj")
            if (dot > 0f)   // same direction
            {
                isSameDirection = true;

                // Same direction: the slide range is -fromLength to toLength, widened by offset on
                // both sides. With fromLength 4, toLength 8 and offset 0.01, a distance of 8.005
                // passes and 8.02 is rejected.
                if (distOfProj > toLength + offset || distOfProj < -fromLength - offset)
                    return false;

                // Caps are tried in this order and the first that applies decides the result, so
                // later caps and clamps are skipped.
                if (_isStartCapped && distOfProj > 0f)      // Keep value 0f at standard position
                {
                    if (distOfProj > offset)
                        return false;
                    outDistance = 0f;
                    return true;
                }
                
                // Example: fromLength 4, toLength 8, end-capped, distOfProj 3.995. The sum 7.995
                // is below 8 but within 0.01, so the result snaps to 8 - 4 = 4.
                if (fromIsEndCapped && distOfProj + fromLength < toLength)
                {
                    if (distOfProj + fromLength < toLength - offset)
                        return false;
                    outDistance = toLength - fromLength;
                    return true;
                }

                if (axle._isStartCapped && distOfProj < 0f)
                {
                    if (distOfProj < -offset)
                        return false;
                    outDistance = 0f;
                    return true;
                }

                if (toIsEndCapped && distOfProj + fromLength > toLength)
                {
                    if (distOfProj + fromLength > toLength + offset)
                        return false;
                    outDistance = toLength - fromLength;
                    return true;
                }

                // A TechnicPin against a partner outside the listed hole types is held
                // NEIGHBOR_SNAP_THRESHOLD inside both ends; e.g. toLength 8 with distOfProj 6
                // yields 4. Values already inside that band fall through unchanged.
                if ((SubType == (int)AxleType.TechnicPin && toConn.SubType != (int)AxleType.TechnicPinSocket && toConn.SubType != (int)AxleType.TechnicPinWOHole && toConn.SubType != (int)AxleType.RoundHole)
                    || (toConn.SubType == (int)AxleType.TechnicPin && SubType != (int)AxleType.TechnicPinSocket && SubType != (int)AxleType.TechnicPinWOHole && SubType != (int)AxleType.RoundHole))
                {
                    if (distOfProj > toLength - NEIGHBOR_SNAP_THRESHOLD)
                    {
                        outDistance = toLength - NEIGHBOR_SNAP_THRESHOLD;
                        return true; 
                    }
                    if (distOfProj < -fromLength + NEIGHBOR_SNAP_THRESHOLD)
                    {
                        outDistance = -fromLength + NEIGHBOR_SNAP_THRESHOLD;
                        return true;
                    }

                }
                else
                {
                    // Other pairs clamp to the plain range; this only changes the value when
                    // offset let it overshoot slightly.
                    if (distOfProj > toLength)
                    {
                        outDistance = toLength;
                        return true;
                    }

                    if (distOfProj < -fromLength)
                    {
                        outDistance = -fromLength;
                        return true;
                    }
                }
            }
            else
            {
                // Opposite direction: the valid range is 0 to fromLength + toLength, widened by
                // offset. The cap checks below clamp to toLength or fromLength instead of 0 and
                // toLength - fromLength.
                if (distOfProj > (fromLength + toLength) + offset || distOfProj < 0.0f - offset)
                    return false;

                if (_isStartCapped && distOfProj < toLength)
                {
                    if (distOfProj < toLength - offset)
                        return false;
                    outDistance = toLength;
                    return true;
                }

                if (fromIsEndCapped && distOfProj > fromLength)
                {
                    if (distOfProj - fromLength > offset)
                        return false;

                    outDistance = fromLength;
                    return true;
                }

                if (axle._isStartCapped && distOfProj < fromLength)
                {
                    if (distOfProj < -offset + fromLength)
                        return false;
                    outDistance = fromLength;
                    return true;
                }

                if (toIsEndCapped && distOfProj > toLength)
                {
                    if (distOfProj > toLength + offset)
                        return false;
                    outDistance = toLength;
                    return true;
                }

                // Same neighbour band as the same-direction case, but AxleSocket is also excluded
                // here; e.g. fromLength 4, toLength 8 and distOfProj 2 gives 4.
                if ((SubType == (int)AxleType.TechnicPin && toConn.SubType != (int)AxleType.TechnicPinSocket && toConn.SubType != (int)AxleType.TechnicPinWOHole && toConn.SubType != (int)AxleType.RoundHole && toConn.SubType != (int)AxleType.AxleSocket)
                    || (toConn.SubType == (int)AxleType.TechnicPin && SubType != (int)AxleType.TechnicPinSocket && SubType != (int)AxleType.TechnicPinWOHole && SubType != (int)AxleType.RoundHole && SubType != (int)AxleType.AxleSocket))
                {
                    if (distOfProj > fromLength + toLength - NEIGHBOR_SNAP_THRESHOLD)
                    {
                        outDistance = fromLength + toLength - NEIGHBOR_SNAP_THRESHOLD;
                        return true;
                    }
                    if (distOfProj < NEIGHBOR_SNAP_THRESHOLD)
                    {
                        outDistance = NEIGHBOR_SNAP_THRESHOLD;
                        return true;
                    }
                }
                else
                {
                    if (distOfProj > fromLength + toLength)
                    {
                        outDistance = fromLength + toLength;
                        return true;
                    }

                    if (distOfProj < 0f)
                    {
                        outDistance = 0f;
                        return true;
                    }
                }
            }

            // ignore capping
            outDistance = distOfProj;
            return true;
        }

        // Transform matrix pointing at toConn's connectivity direction
        public override ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
        {
            // The result starts as a success; later failures clear IsSuccess on this same object.
            var current = new ConnectivityTestResult { ConnectedFrom = this, ConnectedTo = toConn, IsSuccess = true };

            var toAxle = toConn as Axle;
            // A non-Axle target returns default(ConnectivityTestResult), not the result prepared
            // above.
            if (toAxle == null)
                return default(ConnectivityTestResult);

            Quaternion parentInitialQuat = parentInitialTransform.GetQuaternionFromTransformMatrix();
            // The rotation that aligns the axis with the target's is applied after the parent's
            // initial rotation.
            Quaternion quat = GetRotationForConnection(parentInitialQuat, toAxle) * parentInitialQuat;

            Vector3 posCurrent = parentCombinedTransform.MultiplyPoint3x4(parentInitialTransform.MultiplyPoint3x4(LocalPosition));
            Vector3 posPointingAt;

            Matrix4x4 transTemp = parentCombinedTransform * parentInitialTransform;
            // Moves the part along the camera ray. The connector's world point is projected to the
            // screen, its depth is reduced by screenDepthDiff and it is projected back. That world
            // shift is added to the translation column of the combined matrix.
            Vector3 screenPosCurrent = camera.WorldToScreenPoint(posCurrent);
            screenPosCurrent.z -= screenDepthDiff;
            posPointingAt = (Vector3)transTemp.GetColumn(3) + (camera.ScreenToWorldPoint(screenPosCurrent) - posCurrent);
            transTemp.SetColumn(3, new Vector4(posPointingAt.x, posPointingAt.y, posPointingAt.z, 1.0f));

            // Removing parentCombinedTransform again leaves a matrix in the same space as
            // parentInitialTransform, which is how GetProjectedDistance applies it to
            // LocalPosition and LocalDirectionVector.
            transTemp = parentCombinedTransform.inverse * transTemp;

            float requestDist;
            bool isSameDirection;
            // While dragging, the looser NEIGHBOR_SNAP_THRESHOLD tolerance is used, so a slightly
            // out-of-range drag still yields a clamped distance.
            if (!GetProjectedDistance(transTemp, toAxle, out requestDist, out isSameDirection, NEIGHBOR_SNAP_THRESHOLD))
            {
                current.IsSuccess = false;
                return current;
            }

            // Coarse grain hole
            if ((_axleType == AxleType.TechnicPin && toAxle._axleType == AxleType.TechnicPinSocket) ||
                (_axleType == AxleType.TechnicPinWOHole && toAxle._axleType == AxleType.TechnicPinSocket) ||
                (_axleType == AxleType.TechnicPinSocket && toAxle._axleType == AxleType.TechnicPin) ||
                (_axleType == AxleType.TechnicPinSocket && toAxle._axleType == AxleType.TechnicPinWOHole))
            {
                // Pin-in-socket pairs snap to whole coarse grid steps when UseAxlePinSnapIn is on
                // and neither Cmd nor Ctrl is held.
                if (_preferences.UseAxlePinSnapIn && !_input.IsCmdPressed() && !_input.IsCtrlPressed())
                {
                    // Minimum length support
                    if (toAxle._length < GridType.Coarse.UnitValueXZ() || _length < GridType.Coarse.UnitValueXZ())
                    {
                        // If either length is below one coarse unit, steps of the shorter length
                        // are used instead. E.g. a shorter length of 4 and requestDist 5.1 give
                        // 5.1 / 4 = 1.275, rounded to 1, so 4.
                        float minLength = Mathf.Min(toAxle._length, _length);
                        requestDist = Mathf.Round(requestDist / minLength) * minLength;
                    }
                    else
                    {
                        // Default distance
                        requestDist = Mathf.Round(requestDist / GridType.Coarse.UnitValueXZ()) * GridType.Coarse.UnitValueXZ();
                    }
                }
            }
            else
            {
                // Axel _preferences.UseAxlePinSnapIn
                if (_preferences.UseAxlePinSnapIn)
                {
                    // distOfProj calculated by local transform.
                    // It is changed by non-uniform scale
                    float from, to, roundUnit;
                    // Candidate stops in the same direction are 0 (starts aligned) and toLength -
                    // length (ends aligned); in the opposite direction they are the two lengths.
                    // The coarse grid value of requestDist is the third candidate.
                    if (isSameDirection)
                    {
                        from = 0;
                        to = (toAxle._length - _length);
                        roundUnit = GridType.Coarse.RoundToGridUnit(requestDist);
                    }
                    else
                    {
                        from = toAxle._length;
                        to = _length;
                        roundUnit = GridType.Coarse.RoundToGridUnit(requestDist);
                    }
                    float diffFrom = Mathf.Abs(from - requestDist), diffTo = Mathf.Abs(to - requestDist), diffRoundUnit = Mathf.Abs(roundUnit - requestDist);

                    // The nearest candidate wins only if it is closer than one fine grid unit;
                    // ties go to from, then to, then the grid value.
                    float diffMin = Mathf.Min(diffFrom, diffTo, diffRoundUnit);
                    if (diffMin < GridType.Fine.UnitValueXZ())
                    {
                        if (diffMin == diffFrom)
                            requestDist = from;
                        else if (diffMin == diffTo)
                            requestDist = to;
                        else
                            requestDist = roundUnit;
                    }
                }

                // Rounding when shift key is held
                int round = 1;
                // Shift rounds to half a coarse unit and Ctrl or Cmd to a quarter, by integer
                // division. A step of 1 means no rounding, so a quarter that works out to 1 also
                // leaves requestDist as it is.
                if (_input.IsShiftPressed())
                    round = GridType.Coarse.UnitValueXZ() / 2;
                else if (_input.IsCtrlPressed() || _input.IsCmdPressed())
                    round = GridType.Coarse.UnitValueXZ() / 4;

                if (round != 1)
                    requestDist = Mathf.Round(requestDist / round) * round;
            }

            Vector3 offsetFromPointing = toAxle.DirectionVector * requestDist;
            // Places the part so this connector's start sits requestDist behind the target's start
            // along the target axis: the target point, minus the slide offset, minus the rotated
            // local position.
            Vector3 originalPosToPut = toAxle.Position - offsetFromPointing - quat * LocalPosition;

            // The matrix has unit scale. It is re-validated with the strict OVERLAP_THRESHOLD,
            // because the snapping above can move requestDist beyond the range accepted with the
            // looser tolerance.
            current.NewTransform = Matrix4x4.TRS(originalPosToPut, quat, Vector3.one);

            // Validation
            if (!IsConnectableWithTransform(current.NewTransform, toConn))
            {
                // On failure NewTransform stays the absolute placement. On success it is
                // right-multiplied by the inverse initial transform, so NewTransform *
                // parentInitialTransform reproduces that placement.
                current.IsSuccess = false;
            }
            else
            {
                // Try connect 
                current.NewTransform = current.NewTransform * parentInitialTransform.inverse;
            }

            return current;
        }


        /// <summary>
        /// Does no snapping and no validation beyond IsConnectable, which also guarantees the cast
        /// to Axle below; requires ParentTransformable.
        /// </summary>
        public override ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
        {
            // Define default value for return
            var current = new ConnectivityTestResult { ConnectedFrom = this, ConnectedTo = toConn };
    
            if (!IsConnectable(toConn))
                return current;
    
            Quaternion parentInitialQuat = ParentTransformable.TransformMatrix.GetQuaternionFromTransformMatrix();
            Quaternion quat = GetRotationForConnection(parentInitialQuat, toConn as Axle) * parentInitialQuat;
            
            // fromOffset is a world offset at the current rotation: the inverse initial rotation
            // turns it into part space, and it is then rotated with the part. toOffset is added in
            // world space.
            Matrix4x4 retMat = Matrix4x4.TRS(toConn.Position + toOffset - quat * (LocalPosition + Quaternion.Inverse(parentInitialQuat) * fromOffset), quat, Vector3.one);
                       
            current.IsSuccess = true;
            current.NewTransform = retMat;
            
            return current;
        }

        // Quaternion which makes parameterized initial part to connection posture
        public override Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
        {
            // A non-Axle target yields identity, meaning no rotation.
            var toAxle = toConn as Axle;
            if (toAxle == null)
                return Quaternion.identity;

            Vector3 axisDir = initialPartQuaternion * LocalDirectionVector;
            // There are two candidates: turn the axis onto the target direction, or turn its
            // reverse onto it, so the part may enter from either end.
            Quaternion quaternion1 = Quaternion.FromToRotation(axisDir, toAxle.DirectionVector), quaternion2 = Quaternion.FromToRotation(-axisDir, toAxle.DirectionVector);

            // Picks the candidate that moves the axis least; e.g. an axis already opposite the
            // target makes quaternion2 identity, so the part is not flipped.
            Quaternion quaternion = (quaternion1 * axisDir - axisDir).magnitude < (quaternion2 * axisDir - axisDir).magnitude ? quaternion1 : quaternion2 ;

            // When both connectors are cross-shaped, the roll about the axis is snapped to the
            // nearest multiple of 90 degrees.
            if (IsCrossType && toAxle.IsCrossType)
            {
                Vector3 axisForward = quaternion * initialPartQuaternion * LocalForward; ;
                float cos = Mathf.Clamp(Vector3.Dot(axisForward, toAxle.Forward), -1f, 1f);
                Vector3 tangentVector = Vector3.Cross(axisForward, toAxle.Forward);
                // Example: forwards 100 degrees apart give 100 % 90 = 10, turning toward the
                // target's forward to leave 90. At 80 degrees the value exceeds 45 and becomes
                // -10, turning away to leave 90. The clamp keeps Acos from returning NaN, and
                // parallel forwards give angle 0.
                float angle = Mathf.Acos(cos) * Mathf.Rad2Deg % 90;
                if (angle > 45)
                    angle = -(90 - angle);
                quaternion = Quaternion.AngleAxis(angle, tangentVector) * quaternion;
            }

            return quaternion;
        }
    }
}
