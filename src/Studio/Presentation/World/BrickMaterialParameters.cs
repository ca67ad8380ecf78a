/*
 * Two plain value structs. One gathers per-brick inputs: element state, color code, face and edge
 * flags, and a separate color code for stability tests. The other holds face, colored-face and
 * edge materials plus a texture flag.
 */
using Studio.DataModel.Model;
using UnityEngine;

namespace Studio.Presentation.World
{
    public struct BrickMaterialParameters
    {
        public DrawableElementState State { get; set; }
        public int ColorCode { get; set; }
        public bool IsString { get; set; }
        public bool ExistsInWorld { get; set; }
        public bool HasFace { get; set; }
        public bool HasColoredFace { get; set; }
        public bool HasEdge { get; set; }
        public int ColorCodeForStabilityTest { get; set; }
    }

    public struct BrickMaterials
    {
        public Material MaterialForFace { get; set; }
        public Material MaterialForColoredFace { get; set; }
        public Material MaterialForEdge { get; set; }
        public bool AllowTexture { get; set; }
    }
}
