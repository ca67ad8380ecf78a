/*
 * Sets up the hose-with-tab as a mass–spring chain, first rebuilding its interior parts when a
 * child with the check part name is present. Tip parts by either of two names become the pinned
 * head and tail. k_TapPartName parts become the head and tail sub-transforms that the mesher
 * places, and every other drawable child becomes a link mass. A rebuild replaces all interior
 * parts with two k_TapPartName parts and a row of 51 tubes, and awaits the physics load for them
 * before the chain is built. The padded position array ends with HeadPosition and TailPosition.
 * This hose reports no connectivity and makes the masses beside its ends non-controllable.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class HoseWithTabManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Puts each end mass 2.44 below its tip part along y in the tip's own frame.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, -2.44f, 0);
        /// <summary>
        /// Offsets for the rebuilt tube row: it starts 5 units along +x from the head, and tubes
        /// from index 25 on sit 2 further.
        /// </summary>
        private readonly Vector3 k_OffsetForFirstHalf = new Vector3(5f, 0f, 0);
        private readonly Vector3 k_OffsetforSecondHalf = new Vector3(2, 0.0f, 0);
        /// <summary>
        /// Holds each link's LDrawPart in the same order as LinkTransformList; cleared at the start
        /// of each configuration.
        /// </summary>
        private List<LDrawPart> _linkLDrawPartList = new List<LDrawPart>();

        [SerializeField] private float linkLengthOverride = 2.56f;
        [SerializeField] private float springKOverride = 20f;
        [SerializeField] private float torqueSpringKOverride = 40f;
        [SerializeField] private float torqueSpringKForEndMassOverride = 80f;
        private const string k_TipPartName = "750.dat";
        private const string k_TipVariantPartName = "752.dat";
        private const string k_TapPartName = "755.dat";
        private const string k_CenterTubePartName = "756.dat";
        private const string k_TubePartName = "754.dat";
        private const string k_PartNameToCheckInnerStructure = "751.dat";
        private const float k_Radius = 2f;

        public Transform HeadSubTransform { get; set; }
        public Transform TailSubTransform { get; set; }


        /// <summary>
        /// Same selection as the plain hose but accepting either tip name: the first match is the
        /// head while none is set, and later matches overwrite the tail.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                Transform child = FlexiblePartTransform.GetChild(i);
                if (child.gameObject.name.StartsWith(k_TipPartName) ||
                    child.gameObject.name.StartsWith(k_TipVariantPartName))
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

        protected override async UniTask ConfigureManipulatorAsync()
        {
            _linkLDrawPartList.Clear();
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            Radius = k_Radius;
            _springK = springKOverride;
            DoCollide = true;
            SelfCollide = false;

            LinkLength = linkLengthOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;

            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // Any non-tip child named by the check constant marks the interior for rebuilding; one
            // is enough, so the scan stops there.
            bool outdatedInnerStructureFound = false;
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child == _headPartTransform.gameObject
                    || child == _tailPartTransform.gameObject
                    || child.GetComponent<DrawableElement>() == null) continue;

                if (child.GetComponent<DrawableElement>().LDrawPart.PartName == k_PartNameToCheckInnerStructure)
                {
                    outdatedInnerStructureFound = true;
                    break;
                }
            }

            if (outdatedInnerStructureFound)
            {
                // Awaited before the link scan below, so that scan reads the children as they
                // stand after the rebuild.
                await GenerateInnerStructure();
            }

            LinkTransformList.Clear();

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                var drawableElement = child.GetComponent<DrawableElement>();

                if (child == HeadTransform.gameObject || child == TailTransform.gameObject || drawableElement == null)
                {
                    continue;
                }

                // Every drawable non-tip child that is not a k_TapPartName part becomes a link,
                // tubes and center tube alike.
                if (drawableElement.LDrawPart.PartName != k_TapPartName)
                {
                    LinkTransformList.Add(child.transform);
                    _linkLDrawPartList.Add(drawableElement.LDrawPart);
                }
                else
                {
                    // HeadSubTransform is set only while it is null; any later k_TapPartName child
                    // overwrites TailSubTransform. Neither is cleared here.
                    if (HeadSubTransform == null)
                    {
                        HeadSubTransform = child.transform;
                    }
                    else
                    {
                        TailSubTransform = child.transform;
                    }
                }
            }

            // For the 51 rebuilt tubes at the default 2.56 this is 130.56.
            TotalLength = LinkTransformList.Count * LinkLength;

            Mass headMass = new Mass(_mass, headMassPosition, true);
            Mass tailMass = new Mass(_mass, tailMassPosition, true);

            _masses.Clear();
            // Same layout as the plain hose (head, links, tail): 51 links give 53 masses, 52
            // springs and 51 torque springs.
            _masses.Add(headMass);

            for (int i = 0; i < LinkTransformList.Count; i++)
            {
                Mass mass = new Mass(_mass, LinkTransformList[i].localPosition, false);
                _masses.Add(mass);
            }

            _masses.Add(tailMass);

            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                Spring spring = new Spring(i, (i + 1), _springK, LinkLength);
                Springs.Add(spring);
            }

            TorqueSpringsForEndMasses.Clear();
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, -1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, -1, 0)));

            TorqueSprings.Clear();
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(torqueSpring);
            }

            Constraints.Clear();
            {
                IConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
                Constraints.Add(constraint);
            }

            {
                IConstraint constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
                Constraints.Add(constraint);
            }

            _massesPos = new Vector3[_masses.Count + 2];

            UpdateMassesPosition();

            // Created after the positions and sub-transforms are set, since its BuildMesh reads
            // both.
            _flexiblePartManipulatorMesher = new HoseWithTabMesher(this);
        }

        /// <summary>
        /// Removes every drawable interior part from its step, adds two k_TapPartName parts and 51
        /// tube parts to the model's first step, and awaits the physics load for them.
        /// </summary>
        private async UniTask GenerateInnerStructure()
        {
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child != HeadTransform.gameObject && child != TailTransform.gameObject &&
                    child.GetComponent<DrawableElement>() != null)
                {
                    // Head and tail parts are kept; every other drawable child is removed,
                    // including old tubes and k_TapPartName parts.
                    child.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(
                        child.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            // These parts sit at the head and tail positions, turned -90 and +90 degrees about z,
            // so they face opposite ways.
            LDrawPart p1 = new LDrawPart(k_TapPartName);
            p1.TransformMatrix = Matrix4x4.TRS(
                HeadTransform.localPosition,
                Quaternion.Euler(0, 0, -90),
                Vector3.one);

            LDrawPart p2 = new LDrawPart(k_TapPartName);
            p2.TransformMatrix = Matrix4x4.TRS(
                TailTransform.localPosition,
                Quaternion.Euler(0, 0, 90),
                Vector3.one);

            FlexiblePart.Model.Steps[0].addSubPrimitive(p1, true);
            FlexiblePart.Model.Steps[0].addSubPrimitive(p2, true);

            LDrawPart m = null;
            // Tube p sits p * LinkLength along +x from the head, plus the first-half offset. With
            // the default 2.56, p = 24 is at 66.44, p = 25 at 71 because of the extra 2, and p =
            // 50 at 135.
            for (int p = 0; p < 51; p++)
            {
                // Index 24 is the center tube and the last one turned +90; indices 0 to 23 are
                // plain tubes turned the same way.
                if (p == 24)
                {
                    m = new LDrawPart(k_CenterTubePartName);
                    m.TransformMatrix = Matrix4x4.TRS(
                        HeadTransform.localPosition + Vector3.right * p * LinkLength + k_OffsetForFirstHalf,
                        Quaternion.Euler(0, 0, 90),
                        Vector3.one);
                }
                else if (p < 25)
                {
                    m = new LDrawPart(k_TubePartName);
                    m.TransformMatrix = Matrix4x4.TRS(
                        HeadTransform.localPosition + Vector3.right * p * LinkLength + k_OffsetForFirstHalf,
                        Quaternion.Euler(0, 0, 90),
                        Vector3.one);
                }
                else
                {
                    // Indices 25 to 50 are turned -90 instead, matching the mesher's change of
                    // orientation at link 25.
                    m = new LDrawPart(k_TubePartName);
                    m.TransformMatrix = Matrix4x4.TRS(
                        HeadTransform.localPosition + Vector3.right * p * LinkLength + k_OffsetForFirstHalf + k_OffsetforSecondHalf,
                        Quaternion.Euler(0, 0, -90),
                        Vector3.one);
                }

                FlexiblePart.Model.Steps[0].addSubPrimitive(m, true);
            }

            await LoadPhysicsForInnerStructureAsync();
        }

        protected override void UpdateMassesPosition()
        {
            // Link i still lands in slot i + 2, but the outer slots take HeadPosition and
            // TailPosition rather than copies of the end masses.
            for (int index = 0; index < _masses.Count; index++)
            {
                _massesPos[index + 1] = _masses[index].Pos;
            }

            _massesPos[0] = HeadPosition;
            _massesPos[_massesPos.Length - 1] = TailPosition;
        }

        /// <summary>
        /// No mass of this hose reports a connection, and conn is always null.
        /// </summary>
        public override bool TryGetConnectivity(Mass mass, out IConnectivity conn)
        {
            conn = null;
            return false;
        }

        protected override void ConfigureControlPointsVisibility()
        {
            // Masses 1 and Count - 2 are the first and last link masses, next to the pinned ends.
            _masses[1].IsControllable = false;
            _masses[_masses.Count - 2].IsControllable = false;
        }
    }
}
