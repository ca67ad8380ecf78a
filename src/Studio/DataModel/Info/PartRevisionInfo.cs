using UnityEngine;

namespace Studio.DataModel.Info
{
    /// <summary>
    /// A part file changed in a parts database version, with the transform that maps placements
    /// made before that version onto the revised part.
    /// </summary>
    public class PartRevisionInfo
    {
        public string Filename { get; set; }
        public int PartDBVersion { get; set; }
        public Matrix4x4 Transform { get; set; }
    }
}
