/*
 * Declares the copying of connectivity entries onto another transformable parent.
 */
using System.Collections.Generic;
using Studio.Common;
using Studio.Connectivity;
using UnityEngine;

namespace Studio.Application.Services.Physics
{
    /// <summary>
    /// Copies connectivity lists onto another parent.
    /// </summary>
    public interface IConnectivityCopier
    {
        /// <summary>
        /// The input is taken read-only; the result comes back as a mutable List.
        /// </summary>
        List<IConnectivity> CopyConnectivityList(IReadOnlyList<IConnectivity> connectivityList, ITransformable parent, bool setOriginalParent, Matrix4x4 matrix);
    }
}
