/*
 * Poses each link part of hose 751 along the simulated curve. Each link is placed at its mass
 * position and turned by the orientation from GetLinkQuat plus a fixed extra rotation, one for the
 * first 25 links and another for the rest. The tip parts are then moved to the head and tail
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Hose(751) のメッシュ生成クラスです。
    /// Unity の Mesh や LDraw モデルの更新を行います。
    /// </summary>
    public class Hose_751_Mesher : FlexiblePartManipulatorMesherBase
    {
        private Hose_751_Manipulator _manipulator;
        private Vector3 _linkRot = new Vector3(0, 90, -90);
        private Vector3 _linkRot1 = new Vector3(0, 90, 90);

        public Hose_751_Mesher(Hose_751_Manipulator manipulator) { _manipulator = manipulator; }

        /// <summary>
        /// 物理シミュレーション結果をもとにメッシュの更新を行います。
        /// </summary>
        public override void BuildMesh()
        {
            var quat = Quaternion.Euler(_linkRot);
            var quat1 = Quaternion.Euler(_linkRot1);
            var preAmt = 0f;
            Vector3 position, dx;
            List<Transform> linkTransformList = _manipulator.LinkTransformList;

            // 制御点に追従させた状態で、リンクのトランスフォームを更新する
            for (int index = linkTransformList.Count, i = 0; i < index; i++)
            {//LDraw 部品側の追従
                // Each link samples the curve at (i + 1) / count, so with 51 links the first uses
                // 1/51 and the last uses 1. preAmt passes the previous placed link's sample to
                // GetLinkQuat.
                var amt = (float)(i + 1.0f) / index;

                // Missing or destroyed transforms are skipped, and preAmt then stays at the last
                // placed link.
                if (!_manipulator.LinkTransformList[i])
                    continue;

                var preQ = GetLinkQuat(amt, preAmt, out position, out dx, _manipulator);
                preAmt = amt;
                // Links 0 to 24 use the first rotation, matching the 25-link turn in the generated
                // structure.
                if (i < 25)//目分で見て25本で折り返しているため
                {
                    preQ *= quat;
                }
                else 
                {
                    preQ *= quat1;
                }

                // Link i sits at MassesPos[i + 2], which skips the outer head slot and the head
                // mass.
                linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                    Matrix4x4.TRS(_manipulator.MassesPos[i + 2], preQ, Vector3.one); ;
            }

            //チューブの先端と終端はパート
            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
        }
    }
}
