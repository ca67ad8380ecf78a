/*
 * Links an end node to another end node and locates its anchor through the part's transform
 * matrix.
 */
using UnityEngine;

public class FlexibleEndNode : MonoBehaviour
{
    public FlexibleEndNode other;

    public LDrawPart part;

    public Vector3 localAnchorPoint;

    public Vector3 AnchorPosition
    {
        get
        {
            // MultiplyPoint3x4 applies rotation, scale and translation to the anchor but skips any
            // projective part.
            return part.TransformMatrix.MultiplyPoint3x4(localAnchorPoint);
        }
    }
}
