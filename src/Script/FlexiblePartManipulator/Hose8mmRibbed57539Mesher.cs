/*
 * Places each link part of the ribbed hose along the simulated spine, then moves the two end parts
 * to the head and tail positions.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbed57539Mesher : FlexiblePartManipulatorMesherBase
    {
        private Hose8mmRibbed57539Manipulator _manipulator;

        // alter this to join hoses up at different angles.
        private Vector3 _linkRot = new Vector3(90f, 90f, 90f);


        public Hose8mmRibbed57539Mesher(Hose8mmRibbed57539Manipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            Quaternion lnkqW = Quaternion.Euler(_linkRot);
            float at = 0;

            Vector3 norm = Vector3.zero, bin = Vector3.zero;
            var lnks = _manipulator.LinkTransformList;
            int numLnks = lnks.Count;
            for (int ls = 0; ls < numLnks; ++ls)
            {
                // Unity's object check skips destroyed or missing link transforms.
                if (lnks[ls])
                {
                    // Link ls spans parameters at to lt = (ls + 1) / count and sits at padded
                    // index ls + 2; with 4 links the first spans 0 to 0.25.
                    float lt = (ls + 1) / (float)numLnks;
                    Quaternion lnkqR = GetLinkQuat(lt, at, out norm, out bin, _manipulator);
                    at = lt;
                    // The fixed Euler offset is applied on top of the spine rotation.
                    lnkqR *= lnkqW;

                    lnks[ls].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(_manipulator.MassesPos[ls + 2], lnkqR,
                        Vector3.one);
                }
            }

            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
        }
    }
}
