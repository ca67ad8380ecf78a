/*
 * Pairs a part's end node with its partner and turns the local anchor point into world space
 * through the part's transform.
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
            return part.TransformMatrix.MultiplyPoint3x4(localAnchorPoint);
        }
    }
}
