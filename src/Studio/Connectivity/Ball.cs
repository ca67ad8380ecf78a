/*
 * Ball connectors mate whenever the base ConnectivityType and paired SubType rule allows, with no
 * angle limit. They are placed by moving the part so the connector lands on the target point while
 * the part keeps its current rotation. A placement is valid when the target lies at most one fine
 * grid unit ahead of the connector along its direction.
 */
using UnityEngine;
using Studio.Common;

namespace Studio.Connectivity
{
    public class Ball : Connectivity<Ball>
    {
        // Flex attribute for ball type connectivity
        private float[] _flexAttributes = null;
        /// <summary>
        /// The setter stores the given array itself rather than a copy, and is ignored on a
        /// ReadOnly connector.
        /// </summary>
        public float[] FlexAttributes
        {
            get { return _flexAttributes; }
            set
            {
                if (ReadOnly) return;
                _flexAttributes = value;
            }
        }

        // Ball type
        public override ConnectivityType ConnectivityType { get { return ConnectivityType.Ball; } }


        public override bool CopyInto(Ball destination)
        {
            if (!base.CopyInto(destination)) return false;
            // A null source leaves the destination's existing array untouched; otherwise the
            // destination gets its own element-by-element copy.
            if (_flexAttributes == null) return true;
            destination._flexAttributes = new float[_flexAttributes.Length];
            for (int i = 0; i < _flexAttributes.Length; ++i)
                destination._flexAttributes[i] = _flexAttributes[i];
            return true;
        }


        /// <summary>
        /// angleThresholdInDegree is ignored; only the type rule decides.
        /// </summary>
        public override bool IsConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
        {
            if (!IsConnectable(toConn))
                return false;

            // Connections between balls are all success
            return true;
        }

        public override bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
        {
            return IsConnectableWithRotation(toConn);
        }

        // Position test
        public override bool IsConnectableWithTransform(IConnectivity toConn)
        {
            // Only the component along the direction is bounded, so a target behind or beside the
            // connector passes; e.g. a component of -3 passes, while one above the fine unit
            // fails.
            if (!IsConnectable(toConn))
                return false;

            // Connectable position test
            return Vector3.Dot(toConn.Position - Position, DirectionVector) <= GridType.Fine.UnitValueXZ();
        }

        public override bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
        {
            // Uses the current-axis check, then bounds the same forward component measured with
            // the candidate matrix.
            if (!IsConnectableWithRotation(toConn))
                return false;

            // Connectable position test
            return Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), testTransformOfPart.MultiplyVector(LocalDirectionVector)) <= GridType.Fine.UnitValueXZ();
        }

        // Transform matrix pointing at toConnectivity
        public override ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
        {
            ConnectivityTestResult current = new ConnectivityTestResult();

            current.ConnectedFrom = this;
            current.ConnectedTo = toConn;
            current.IsSuccess = true;

            // Camera, depth and combined transform are not used; the part keeps its initial
            // rotation and is only translated, then validated before the inverse initial transform
            // is applied.
            Quaternion parentInitialQuat = parentInitialTransform.GetQuaternionFromTransformMatrix();
            Vector3 originalPosToPut = toConn.Position - parentInitialQuat * LocalPosition;

            current.NewTransform = Matrix4x4.TRS(originalPosToPut, parentInitialQuat, Vector3.one);

            // Validation
            if (!IsConnectableWithTransform(current.NewTransform, toConn))
            {
                current.IsSuccess = false;
            }
            else
            {
                // Try connect 
                current.NewTransform *= parentInitialTransform.inverse;
            }

            return current;
        }


        public override ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn)
        {
            ConnectivityTestResult current = new ConnectivityTestResult();
            current.ConnectedFrom = this;
            current.ConnectedTo = toConn;

            if (!IsConnectableWithRotation(toConn))
            {
                return current;
            }

            // Requires ParentTransformable; the result is absolute, with no inverse-initial step
            // and no position validation.
            Quaternion parentInitialQuat = ParentTransformable.TransformMatrix.GetQuaternionFromTransformMatrix();
            Vector3 originalPosToPut = toConn.Position - parentInitialQuat * LocalPosition;

            Matrix4x4 retMat = Matrix4x4.TRS(originalPosToPut, parentInitialQuat, Vector3.one);

            current.IsSuccess = true;
            current.NewTransform = retMat;

            return current;
        }
    }
}
