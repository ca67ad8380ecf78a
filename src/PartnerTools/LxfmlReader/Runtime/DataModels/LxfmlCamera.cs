using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlCamera
    {
        public float Fov { get; set; }
        public float Distance { get; set; }
        /// <summary>
        /// The 12 values of the transformation attribute as read.
        /// </summary>
        public float[] Transformation { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; } = Quaternion.identity;
    }
}
