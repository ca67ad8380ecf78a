/*
 * Places each chain link part along the simulated curve. For each link, BuildMesh asks the
 * manipulator for a rotation and a point at that link's progress, then writes the point back into
 * the part's control points. It offsets the point in the link's frame and alternates two fixed
 * rotations, so consecutive links turn across each other. Finally it moves the head and tail parts
 * to the manipulator's end positions.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class ChainMesher : FlexiblePartManipulatorMesherBase
    {
        ChainManipulator _chainManipulator;

        /// <summary>
        /// The two rotations differ only by 90 degrees in the X angle.
        /// </summary>
        Vector3 _linkRot = new Vector3(90f, 270f, -90f);
        Vector3 _linkRot1 = new Vector3(0f, 270f, -90f);

        public ChainMesher(ChainManipulator chainManipulator)
        {
            _chainManipulator = chainManipulator;
        }

        public override void BuildMesh()
        {
            Quaternion axisLinkRotation = Quaternion.Euler(_linkRot);
            Quaternion linkRotation = Quaternion.Euler(_linkRot1);

            float previousProgress = 0;
            Vector3 pos;
            Vector3 tan;
            var linkTransformList = _chainManipulator.LinkTransformList;
            var listSize = linkTransformList.Count;
            for (int i = 0; i < listSize; i++)
            {
                // Destroyed or missing link transforms are skipped, and previousProgress is not
                // advanced for them.
                if (!_chainManipulator.LinkTransformList[i])
                {
                    continue;
                }
                // If MassesPos is the padded array of masses + 2 entries, then Length - 3 equals
                // the link count; with 10 links, progress runs 0.1, 0.2, ..., 1.0.
                float progress = (float)(i + 1) / (_chainManipulator.MassesPos.Length - 3);

                Quaternion rotation = GetLinkQuat(progress, previousProgress, out pos, out tan, _chainManipulator);
                previousProgress = progress;

                // The last link gets no control point, since there is one fewer control point than
                // there are links.
                if (i != listSize - 1)
                {
                    _chainManipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart[i] = tan;
                }

                tan += rotation * _chainManipulator.LinkPositionOffset;
                

                if ((i & 1) == 1)
                {
                    rotation *= axisLinkRotation;
                }
                else
                {
                    rotation *= linkRotation;
                }

                linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(tan, rotation, Vector3.one);
            }

            _chainManipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.HeadPosition;
            _chainManipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.TailPosition;
        }
    }
}
