/*
 * Poses the hose-with-tab segments and its k_TapPartName parts each time the mesh is built. Each
 * live link is oriented along the simulated curve, given one of two fixed corrections depending on
 * its index, and placed at its padded mass position. The head and tail parts are then moved to the
 * end positions, and the sub-transform parts are placed there with the tip rotation turned half a
 * turn about z. It needs the manipulator's HeadSubTransform and TailSubTransform to be set.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class HoseWithTabMesher : FlexiblePartManipulatorMesherBase
    {
        private HoseWithTabManipulator _manipulator;
        private Vector3 _linkRot = new Vector3(90, 90, -90);
        private Vector3 _linkRot1 = new Vector3(90, 90, 90);

        public HoseWithTabMesher(HoseWithTabManipulator manipulator)
        {
            _manipulator = manipulator;
        }
        
        public override void BuildMesh()
        {
            var dummyRotQuat = Quaternion.Euler(_linkRot);
            var dummyRotQuat1 = Quaternion.Euler(_linkRot1);
            var prevParam = 0f;
            var prevNPoint = Vector3.zero;
            var prevBPoint = Vector3.zero;
            var linkTransformList = _manipulator.LinkTransformList;
            int linkCount = linkTransformList.Count;
            for (int i = 0; i < linkCount; i++)
            {
                if (!_manipulator.LinkTransformList[i])
                    continue;

                var param = (i+1f) / linkCount;
                
                var rotationQuat = GetLinkQuat(param, prevParam, out prevNPoint, out prevBPoint, _manipulator);
        
                prevParam = param;
                
                // Segment orientation flips from index 25 on, which follows the split used when the
                // interior was rebuilt.
                if (i < 25)
                    rotationQuat = rotationQuat * dummyRotQuat ;
                else
                    rotationQuat = rotationQuat * dummyRotQuat1 ;

                // Slot i + 2 holds link i's mass, since the manipulator puts HeadPosition in slot
                // 0 and the head mass in slot 1.
                linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                    Matrix4x4.TRS(_manipulator.MassesPos[i + 2], rotationQuat, Vector3.one);

            }
            
            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;

            
            // Placed exactly at HeadPosition, with no offset, and facing the head part's rotation
            // turned 180 degrees about z; the tail side below mirrors this.
            _manipulator.HeadSubTransform.GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                Matrix4x4.TRS(_manipulator.HeadPosition, _manipulator.HeadPart.Rotation * Quaternion.Euler(0,0,180), Vector3.one);

            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
            
            _manipulator.TailSubTransform.GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                Matrix4x4.TRS(_manipulator.TailPosition, _manipulator.TailPart.Rotation * Quaternion.Euler(0,0,180), Vector3.one);

        }

    }
}
