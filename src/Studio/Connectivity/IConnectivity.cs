/*
 * Defines a connection point on a part: its kind, length and subtype, paired local and unqualified
 * position, direction and forward vectors, and its parent and original parent transformables. It
 * also declares the checks that decide whether two connection points can join, with or without a
 * rotation, transform or angle threshold. The GetTransformMatrixForConnection overloads each
 * return a ConnectivityTestResult that holds the two endpoints, the new transform matrix and a
 * success flag. The two UpdateConnectivityOrientationInfo overloads take either no argument or a
 * new transform matrix.
 */
using UnityEngine;
using Common = Studio.Common;

namespace Studio.Connectivity
{
    public interface IConnectivity : IPhysics, Common.ICopier<IConnectivity>
    {
        #region Properties
        // Type
        ConnectivityType ConnectivityType { get; }
        float Length { get; }

        // Position
        Vector3 LocalPosition { get; }
        Vector3 Position { get; }

        // Direction
        Vector3 LocalDirectionVector { get; set; }
        Vector3 DirectionVector { get; }

        // Forward
        Vector3 LocalForward { get; set; }
        Vector3 Forward { get; }
        int SubType { get; }

        IConnectivity OriginalConnectivity { get; set; }

        // Parent
        Common.ITransformable ParentTransformable { get; set; }
        Common.ITransformable OriginalParentTransformable { get; set; }
        #endregion

        void UpdateConnectivityOrientationInfo();
        void UpdateConnectivityOrientationInfo(Matrix4x4 newTransform);
        bool IsConnectable(IConnectivity other);
        bool IsConnectableWithRotation(IConnectivity toConnector);
        bool IsConnectableWithRotation(IConnectivity toConnector, float angleThresholdInDegree);
        bool IsConnectableWithRotation(Quaternion testPartQuaternion, IConnectivity toConnector);
        bool IsConnectableWithTransform(Matrix4x4 testPartTransform, IConnectivity toConnector);
        bool IsConnectableWithTransform(IConnectivity toConnector);
        ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset);
        /// <summary>
        /// When callers leave out distanceTolerance it defaults to 1. This overload takes a second
        /// source and target pair, each with its own offset, alongside the first.
        /// </summary>
        ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity firstTargetConnectivity, Vector3 firstSourceOffset, Vector3 firstTargetOffset, IConnectivity secondSourceConnectivity, IConnectivity secondTargetConnectivity, Vector3 secondSourceOffset, Vector3 secondTargetOffset, float distanceTolerance = 1);
        ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn);
        ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn);
    }
}
