/*
 * Poses each ribbed hose segment from the manipulator's simulated state. For every live link it
 * asks the shared base for an orientation at that link's place along the hose, turns it by a fixed
 * correction, and writes position and rotation into the link's part. It then moves the head and
 * tail parts to the manipulator's end positions.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbedMesher : FlexiblePartManipulatorMesherBase
    {
        private Hose8mmRibbedManipulator _manipulator;
        private Vector3 _linkRot = new Vector3(90, 90, 90);
        public Hose8mmRibbedMesher(Hose8mmRibbedManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        
        public override void BuildMesh()
        {
            var dummyRotQuat = Quaternion.Euler(_linkRot);
            var prevParam = 0f;
            var prevNPoint = Vector3.zero;
            var prevBPoint = Vector3.zero;
            var linkTransformList = _manipulator.LinkTransformList;
            int linkCount = linkTransformList.Count;
            for (int i = 0; i < linkCount; i++)
            {
                if (!linkTransformList[i])
                    continue;

                // Parameter runs from 1/linkCount up to 1; with 4 links it takes 0.25, 0.5, 0.75
                // and 1. A skipped link leaves prevParam at the last posed link's value.
                var param = (i+1f) / linkCount;
                
                var rotationQuat = GetLinkQuat(param,  prevParam, out prevNPoint, out prevBPoint, _manipulator);
        
                prevParam = param;
                
                // Multiplying on the right applies the fixed (90, 90, 90) turn in the segment's
                // own frame, after the curve orientation.
                rotationQuat = rotationQuat * dummyRotQuat;

                linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                    Matrix4x4.TRS(_manipulator.MassesPos[i + 2], rotationQuat, Vector3.one);
            }

            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;

        }
    }
}
