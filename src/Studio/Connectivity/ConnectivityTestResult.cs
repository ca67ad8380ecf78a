using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Holds transform matrix for the connection and two connectivities that was used for the calculation.
    /// </summary>
    public struct ConnectivityTestResult
    {
        /// <summary>
        /// Check IsSuccess before using NewTransform.
        /// </summary>
        public IConnectivity ConnectedFrom;
        public IConnectivity ConnectedTo;
        public Matrix4x4 NewTransform;
        public bool IsSuccess;
    }
}
