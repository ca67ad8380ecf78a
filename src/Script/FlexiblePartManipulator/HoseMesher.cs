/*
 * Poses and stretches the plain hose's segments each time the mesh is built. A first pass orients
 * every live link along the simulated curve, places it at its padded mass position, and then moves
 * the head and tail parts to their end positions. A second pass compares each link's local
 * position with its neighbours' and scales it along its length, stretching more where the hose is
 * pulled apart or bent. The same pass also stretches the head and tail pieces from the first and
 * last links.
 */
using UnityEngine;


namespace Script.FlexiblePartManipulator
{
    public class HoseMesher : FlexiblePartManipulatorMesherBase
    {
        private HoseManipulator _hoseManipulator;
        private Vector3 _linkRot = new Vector3(90, 90, -90);
        public HoseMesher(HoseManipulator hoseManipulator)
        {
            _hoseManipulator = hoseManipulator;
        }

        public override void BuildMesh()
        {
            var dummyRotQuat = Quaternion.Euler(_linkRot);
            var prevParam = 0f;
            var prevNPoint = Vector3.zero;
            var prevBPoint = Vector3.zero;
            var linkTransformList = _hoseManipulator.LinkTransformList;
            int linkCount = linkTransformList.Count;
            for (int i = 0; i < linkCount; i++)
            {
                if (!linkTransformList[i])
                    continue;

                var param = (i+1f) / linkCount;
                
                var rotationQuat = GetLinkQuat(param, prevParam,  out prevNPoint, out prevBPoint, _hoseManipulator);
                
                prevParam = param;
                
                // The fixed (90, 90, -90) turn is applied in the segment's own frame; only its
                // last angle differs from the ribbed hose's.
                rotationQuat = rotationQuat * dummyRotQuat;

                // MassesPos[i + 2] is link i's mass, since slot 0 is padding and slot 1 is the
                // head.
                linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                    Matrix4x4.TRS(_hoseManipulator.MassesPos[i + 2], rotationQuat,
                        Vector3.one);
            }

            _hoseManipulator.HeadPart.Position = _hoseManipulator.HeadPosition;
            _hoseManipulator.TailPart.Position = _hoseManipulator.TailPosition;
            
            Vector3 prevPoint, currPoint, nextPoint;
            
            for (int i = 0; i < linkCount; i++)
            {
                if (!linkTransformList[i])
                    continue;

                // Neighbours of the first and last segments are the head and tail tips; with only
                // one segment the first branch runs and takes the tail tip as the next neighbour.
                if (i == 0)
                {
                    prevPoint = _hoseManipulator.HeadTransform.localPosition ;
                    currPoint = linkTransformList[i].localPosition ;
                    nextPoint = linkCount > 1 ? linkTransformList[i + 1].localPosition : _hoseManipulator.TailTransform.localPosition ;
                }
                else if (i == linkCount - 1)
                {
                    prevPoint = linkTransformList[i - 1].localPosition ;
                    currPoint = linkTransformList[i].localPosition ;
                    nextPoint = _hoseManipulator.TailTransform.localPosition ;
                }
                else
                {
                    prevPoint = linkTransformList[i - 1].localPosition ;
                    currPoint = linkTransformList[i].localPosition ;
                    nextPoint = linkTransformList[i + 1].localPosition ;
                }

                // Stretch ratio is the longer of the two neighbour gaps over the rest length. With
                // LinkLength 6.25 and gaps of 6.25 and 7.5 it is 1.2, and it drops below 1 when
                // both gaps are short.
                var linkLength = Mathf.Max((prevPoint - currPoint).magnitude / _hoseManipulator.LinkLength,
                    (currPoint - nextPoint).magnitude / _hoseManipulator.LinkLength);
                var extra = 0f;
                
                if (i == 0)
                {
                    // 1 + (linkLength - 1) equals the ratio, so the head piece takes it unchanged,
                    // with no bend extra and no cap of 2.
                    _hoseManipulator.HeadTransform.localScale = new Vector3(1, 1 + (linkLength - 1f), 1);
                    
                    // Bend extra grows with the angle between the first segment's direction and
                    // the head's local down axis: (1 - dot) * 10, capped at 1.5. A dot of 0.99
                    // gives 0.1, and a right angle reaches the cap.
                    extra = Mathf.Min((1 - Vector3.Dot((currPoint - prevPoint).normalized, _hoseManipulator.HeadTransform.localRotation * new Vector3(0, -1, 0))) * 10f, 1.5f);
                    
                    _hoseManipulator.HeadPart.TransformMatrix = Matrix4x4.TRS(_hoseManipulator.HeadPart.Position, _hoseManipulator.HeadPart.Rotation, _hoseManipulator.HeadTransform.localScale);
                }
                else if (i == linkCount - 1)
                {
                    // Not reached when there is only one link, so the tail then keeps its previous
                    // scale. At this end the comparison uses the tail's local up axis.
                    _hoseManipulator.TailTransform.localScale = new Vector3(1, 1 + (linkLength - 1f), 1);
                    
                    extra = Mathf.Min((1 - Vector3.Dot((nextPoint - currPoint).normalized, _hoseManipulator.TailTransform.localRotation * new Vector3(0, 1, 0))) * 10f, 1.5f);
                    
                    _hoseManipulator.TailPart.TransformMatrix = Matrix4x4.TRS(_hoseManipulator.TailPart.Position, _hoseManipulator.TailPart.Rotation, _hoseManipulator.TailTransform.localScale);
                }
                else
                {
                    // Coincident points normalise to zero, so the dot is 0 and the extra reaches
                    // the 1.5 cap.
                    extra = Mathf.Min((1 - Vector3.Dot((currPoint - prevPoint).normalized, (nextPoint - currPoint).normalized)) * 10f, 1.5f);
                }

                linkLength += extra;
                
                // Only the y scale changes, capped at 2; a ratio of 1.2 with an extra of 0.1 gives
                // 1.3.
                linkTransformList[i].localScale = new Vector3(1, Mathf.Min(1 + (linkLength - 1f), 2), 1);
                
                // Rebuilds the part matrix from its current position and rotation so the new scale
                // reaches the drawn part.
                linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.Position, linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.Rotation, linkTransformList[i].localScale);
            }
        }
    }
}
