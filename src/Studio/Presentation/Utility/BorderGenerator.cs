/*
 * Positions and scales twelve child transforms so they form the edges of a box-shaped wireframe
 * the size of `bounds`, each edge a bar `thickness` thick, and tints the border material.
 * Instances come from a prefab loaded from Resources on first use and cached in a static field.
 * Callers set thickness, color and bounds and then call Generate. Only bounds.size is used, so
 * edges are placed around the object's own origin and the bounds center is ignored.
 */
using UnityEngine;

namespace Studio.Presentation.Utility
{
    public class BorderGenerator : MonoBehaviour
    {
        public float thickness;
        public Color color;
        public Bounds bounds;

        public Transform
            TopFront, TopBack, TopLeft, TopRight,
            BottomFront, BottomBack, BottomLeft, BottomRight,
            LeftBack, LeftFront, RightFront, RightBack;

        public Material BorderMaterial;

        public static GameObject Prefab;

        public static BorderGenerator Instantiate()
        {
            if (Prefab == null)
            {
                Prefab = Resources.Load("BorderGenerator") as GameObject;
            }

            return Instantiate(Prefab).GetComponent<BorderGenerator>();
        }

        public void Generate()
        {
            BorderMaterial.color = color;

            var half = thickness / 2;
            // `size` holds half-extents; each edge center is inset by half a thickness so the
            // bar's outer face lies flush with the bounds.
            var size = bounds.size / 2;

            //Size
            var vert = new Vector3(thickness, bounds.size.y, thickness);
            // X-running bars are shortened by two thicknesses so they stop where the corner posts
            // begin, e.g. width 10 and thickness 1 gives a bar 8 long spanning x from -4 to 4.
            var hori = new Vector3(bounds.size.x - thickness * 2, thickness, thickness);

            // These bars run along Z but their length goes on local X, so they lie along Z only if
            // the prefab rotates those transforms.
            var depthLength = bounds.size.z - thickness * 2;
            var depth = new Vector3(depthLength, thickness, thickness);

            TopFront.localPosition = new Vector3(0, size.y - half, size.z - half);
            TopBack.localPosition = new Vector3(0, size.y - half, -(size.z - half));
            TopLeft.localPosition = new Vector3(-(size.x - half), size.y - half, 0);
            TopRight.localPosition = new Vector3(size.x - half, size.y - half, 0);

            BottomFront.localPosition = new Vector3(0, -(size.y - half), size.z - half);
            BottomBack.localPosition = new Vector3(0, -(size.y - half), -(size.z - half));
            BottomLeft.localPosition = new Vector3(-(size.x - half), -(size.y - half), 0);
            BottomRight.localPosition = new Vector3(size.x - half, -(size.y - half), 0);

            TopFront.localScale = BottomFront.localScale = TopBack.localScale = BottomBack.localScale = hori;
            TopLeft.localScale = TopRight.localScale = BottomLeft.localScale = BottomRight.localScale = depth;

            // The four vertical posts take the full height at the corners, filling the ends that
            // the shortened horizontal bars leave open.
            LeftBack.localPosition = new Vector3(-(size.x - half), 0, -(size.z - half));
            LeftFront.localPosition = new Vector3(-(size.x - half), 0, size.z - half);
            RightFront.localPosition = new Vector3(size.x - half, 0, size.z - half);
            RightBack.localPosition = new Vector3(size.x - half, 0, -(size.z - half));
            LeftBack.localScale = LeftFront.localScale = RightFront.localScale = RightBack.localScale = vert;
        }
    }
}
