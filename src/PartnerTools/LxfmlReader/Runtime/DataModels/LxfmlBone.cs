using System;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    /// <summary>
    /// Placement of a part: the position and rotation read from the bone's transformation.
    /// </summary>
    public class LxfmlBone
    {
        public Guid Uuid { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// The placement as a matrix, built from Rotation and Position.
        /// </summary>
        public Matrix4x4 Transformation => Matrix4x4.TRS(Position, Rotation, Vector3.one);
    }
}
