/*
 * Drives hose part 751 as a chain of masses, with one mass per inner tube part, between two tip
 * parts. FindAndSetHeadAndTailPart must run first. ConfigureManipulatorAsync then checks whether
 * the model already holds the inner tube parts. If not, it removes old drawable children, adds 51
 * new parts and waits for their physics to load. Each remaining non-tip drawable child becomes a
 * link transform and a mass, and springs, torque springs and four constraints are built over the
 * masses in that order. Hose_751_Mesher later poses each link part from the simulated positions.
 */
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Hose (751) の柔軟パーツマニピュレータです。
    /// 1つのチューブで構成されています。
    /// Studio 用で使われています。
    /// </summary>
    public class Hose_751_Manipulator : FlexiblePartManipulatorBase
    {
        // チューブ先端のパーツの名前
        private const string k_TipPartName = "755.dat";
        private const string k_CenterTubePartName = "756.dat";
        private const string k_TubePartName = "754.dat";
        private const string k_PartNameToCheckInnerStructure = "756.dat";

        // チューブの半径
        private const float k_Radius = 2f;

        // 先端のパーツのオフセット
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 0, 0);

        // 1～25番目のチュービング内部パーツと、26～51番目のチュービング内部パーツの位置違いに対応する
        private readonly Vector3 k_OffsetForFirstHalf = new Vector3(0, 5, 0);
        private readonly Vector3 k_OffsetforSecondHalf = new Vector3(0, 2, 0);

        [SerializeField] private float springKOverride = 20f;
        [SerializeField] private float torqueSpringKOverride = 80f;
        [SerializeField] private float torqueSpringKForEndMassOverride = 160f;
        [SerializeField] private float linkLengthOverride = 2.56f;


        /// <summary>
        /// LDraw の部品から先端と終端を見つけて _headTransform および _tailTransform にセットします。
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            // The first matching child becomes the head, and every later match overwrites the
            // tail, so the last match wins.
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {//チューブは必ずパート名 "755.dat" で始まる
                var child = FlexiblePartTransform.GetChild(i);
                if (child.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = child;
                        HeadPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = child;
                        TailPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        /// <summary>
        /// チュービングマニピュレータを設定します。
        /// 剛体ばね数理モデル 
        /// </summary>
        protected override async UniTask ConfigureManipulatorAsync()
        {
            // "755.dat" と "755.dat" の位置関係を定める
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            // Both offsets are zero, so the end masses sit exactly on the tip parts.
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            // その他の各種パラメータを設定
            Radius = k_Radius;
            _springK = springKOverride;
            DoCollide = true;
            SelfCollide = false;
            // LinkLength must be set here, before GenerateInnerStructureAsync, which spaces the
            // new parts by it.
            LinkLength = linkLengthOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;

            // 先端の位置、終端の位置
            var headMassPosition = _headPartTransform.localPosition
                + _headPartTransform.localRotation * _headPositionOffset;
            var tailMassPosition = _tailPartTransform.localPosition
                + _tailPartTransform.localRotation * _tailPositionOffset;

            // インナーストラクチャの有無を確認する
            bool isInnerStructureExist = false;
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject childObject = gameObject.transform.GetChild(i).gameObject;
                // Only a center tube part found past child index 5 counts as existing inner
                // structure.
                if (childObject.GetComponent<DrawableElement>() != null
                    && childObject.GetComponent<DrawableElement>().LDrawPart.PartName == k_PartNameToCheckInnerStructure
                    && i > 5)
                {//インナーストラクチャを発見
                    isInnerStructureExist = true;
                    break;
                }
            }

            if (!isInnerStructureExist)
            {// パート追加直後など、LDraw モデル内にインナーストラクチャが存在しない状態の場合、
             // LDraw モデルにインナーストラクチャを追加する
                await GenerateInnerStructureAsync();
            }

            // リンクトランスフォームリストの生成
            LinkTransformList.Clear();
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject childObject = gameObject.transform.GetChild(i).gameObject;
                // Every drawable child other than the head, the tail and any tip-named part
                // becomes a link, in child order, and that order sets the mass order below.
                if (childObject != HeadTransform.gameObject
                    && childObject != TailTransform.gameObject
                    && childObject.GetComponent<DrawableElement>() != null
                    && childObject.GetComponent<DrawableElement>().LDrawPart.PartName != k_TipPartName)
                {
                    LinkTransformList.Add(childObject.transform);
                }
            }

            // チュービングの全長
            TotalLength = LinkTransformList.Count * LinkLength;


            // 質点を作る
            // まず、末端の質点
            var headMass = new Mass(_mass, headMassPosition, true);
            var tailMass = new Mass(_mass, tailMassPosition, true);
            // 次に可動の質点
            _masses.Clear();
            _masses.Add(headMass);
            // One mass per link at the link's local position, between the head and tail masses, so
            // 51 links give 53 masses. TotalLength above is then 51 * 2.56 = 130.56 with the
            // default link length.
            for (int i = 0; i < LinkTransformList.Count; i++)
            {
                Mass mass = new Mass(_mass, LinkTransformList[i].localPosition, false);
                _masses.Add(mass);
            }
            _masses.Add(tailMass);

            // バネを作る
            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // The two springs that touch an end mass have rest length 1, and all others use
                // LinkLength; 53 masses give 52 springs.
                var s = new Spring(
                    i, i + 1, _springK, (i == 0 || i == _masses.Count - 2) ? 1 : LinkLength);
                Springs.Add(s);
            }

            // 捩じりバネの作成: 2630Manipulator のように末端の質点２つの捩じりバネを組み込まないと、
            // チュービングの端が、自然に（頂点インデックス: 1と 最後 - 1、自由度を拘束せずに）回転してしまい、
            // 紐で固定した状態を再現することができなくなる。
            // 配列 TorqueSpringsForEndMasses に格納
            TorqueSpringsForEndMasses.Clear();
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));

            // 捩じりバネを作る: 配列 _torqueSprings に格納
            TorqueSprings.Clear();
            // Each torque spring spans three consecutive masses, so 53 masses give 51 torque
            // springs.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                var ts = new TorqueSpring(
                    i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(ts);
            }

            // 位置拘束を作る: 配列 _constraints に格納
            Constraints.Clear();
            var c = new PointConstraint(0, 0,
                _headPartTransform, _headPositionOffset);
            Constraints.Add(c);
            c = new PointConstraint(_masses.Count - 1, _masses.Count - 1,
                _tailPartTransform, _tailPositionOffset);
            Constraints.Add(c);
            // 先頭と末尾のリンクへの追従拘束を追加
            c = new PointConstraint(0, 1, LinkTransformList[0], Vector3.zero);
            Constraints.Add(c);
            c = new PointConstraint(_masses.Count - 1, _masses.Count - 2, LinkTransformList[LinkTransformList.Count - 1], Vector3.zero);
            Constraints.Add(c);

            // 配列 _massesPos を更新
            _massesPos = new Vector3[_masses.Count + 2];
            // The two extra slots hold the end points that UpdateMassesPosition writes.
            UpdateMassesPosition();

            // The mesher is created last, after LinkTransformList and the masses exist.
            _flexiblePartManipulatorMesher = new Hose_751_Mesher(this);
        }

        /// <summary>
        /// パート追加直後、LDraw モデル内にインナーストラクチャが存在しない状態の場合、
        /// インナーストラクチャのパーツを生成します。
        /// </summary>
        private async UniTask GenerateInnerStructureAsync()
        {
            //古いLDrawメッシュを削除
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                // Removes every drawable child except the head and tail from its parent step
                // before the new tube parts are added.
                GameObject childObject = gameObject.transform.GetChild(i).gameObject;
                if (childObject != HeadTransform.gameObject
                    && childObject != TailTransform.gameObject
                    && childObject.GetComponent<DrawableElement>() != null)
                {
                    childObject.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(childObject.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }
            LDrawPart newPart = null;
            // Stacks 51 parts along local up from the head, LinkLength apart. Index 24 is the
            // center part, indices below 25 are tube parts turned +90 degrees about Z, and the
            // rest are turned -90 with 2 extra units of height. Example with LinkLength 2.56:
            // index 10 sits 30.6 above the head, and index 30 sits 83.8 above it.
            for (int i = 0; i < 51; i++)
            {
                if (i == 24)
                {
                    newPart = new LDrawPart(k_CenterTubePartName);
                    var quat = Quaternion.Euler(0, 0, 90);
                    var pos = HeadTransform.localPosition
                        + Vector3.up * i * LinkLength
                        + k_OffsetForFirstHalf;
                    newPart.TransformMatrix = Matrix4x4.TRS(
                        pos, quat, Vector3.one);
                }
                else
                    if (i < 25)// LDraw要素に変わり、新規作成する
                {
                    newPart = new LDrawPart(k_TubePartName);
                    var quat = Quaternion.Euler(0, 0, 90);//ビューにおける「上下方向」
                    var pos = HeadTransform.localPosition
                        + Vector3.up * i * LinkLength
                        + k_OffsetForFirstHalf;
                    newPart.TransformMatrix = Matrix4x4.TRS(
                        pos, quat, Vector3.one);
                }
                else
                {
                    newPart = new LDrawPart(k_TubePartName);
                    var quat = Quaternion.Euler(0, 0, -90);
                    var pos = HeadTransform.localPosition
                        + Vector3.up * i * LinkLength
                        + k_OffsetForFirstHalf
                        + k_OffsetforSecondHalf;
                    newPart.TransformMatrix = Matrix4x4.TRS(
                        pos, quat, Vector3.one);
                }

                // Whichever branch ran, the part goes into the first step of the hose model.
                FlexiblePart.Model.Steps[0].addSubPrimitive(newPart, true);

            }
            // Physics for the inner structure is loaded once, after all 51 parts have been added.
            await LoadPhysicsForInnerStructureAsync();
        }

        /// <summary>
        /// Hose_751 の場合、最適化された vector_massesPosを代入
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            // _masses の各要素にある _pos を取得、_massesPos に格納していく
            for (int i = 0; i < _masses.Count; i++) _massesPos[i + 1] = _masses[i].Pos;
            // Because the tip offsets are zero, the outer slots are simply the head and tail
            // positions.
            _massesPos[0] = HeadPosition;
            _massesPos[_massesPos.Length - 1] = TailPosition;
        }
    }
}
