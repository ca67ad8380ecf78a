/*
 * Places each link part of the chain along the spline through the manipulator's masses and moves
 * the tip parts to the end masses. BuildMesh runs each frame after the masses are updated; for
 * each link it samples the curve at the link's midpoint and orients the link along the chord from
 * the previous sample.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Chain_6981_Mesher : FlexiblePartManipulatorMesherBase
    {
        private readonly Chain_6981_Manipulator _chainManipulator;

        /// <summary>
        /// A fixed Euler correction, applied in the link's local frame after the curve rotation.
        /// </summary>
        private Vector3 _linkRot = new(90, 270, -90);

        public Chain_6981_Mesher(Chain_6981_Manipulator chainManipulator) => _chainManipulator = chainManipulator;

        public override void BuildMesh()
        {
            var linkRot = Quaternion.Euler(_linkRot);
            var lastAlpha = 0f;
            var ps = Vector3.zero;
            var ps1 = Vector3.zero;
            var linkTransformList = _chainManipulator.LinkTransformList;
            var total = linkTransformList.Count;
            for (var i = 0; i < total; i++)
            {
                var linkTransform = _chainManipulator.LinkTransformList[i];
                // Unity's overloaded bool check also skips links whose object has been destroyed.
                if (!linkTransform)
                    continue;


                // MassesPos.Length - 3 is the segment count, which equals the link count, so alpha
                // lands in the middle of link i; with 10 links, link 0 samples t = 0.05 and link 1
                // samples t = 0.15.
                var alpha = (i + 0.5f) / (_chainManipulator.MassesPos.Length - 3);
                var rot = GetLinkQuat(alpha, lastAlpha, out ps, out ps1, _chainManipulator);

                // set link part rotation
                var data = rot * linkRot;
                // set or update DrawableElement variable
                lastAlpha = alpha;
                // The link sits at the sample ps1 and faces along the chord from the previous
                // sample; for the first link that previous sample is t = 0.
                linkTransform.GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                    Matrix4x4.TRS(ps1, data, Vector3.one);
            }

            // set head & tail
            _chainManipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position =
                _chainManipulator.HeadPosition;
            // As with the head, TailPosition removes the tip offset from the end mass, which gives
            // the tip part's origin.
            _chainManipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position =
                _chainManipulator.TailPosition;
        }
    }
}
