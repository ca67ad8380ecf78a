/*
 * Sets up a plain hose as a mass–spring chain and keeps a padded copy of the mass positions for
 * its mesher. The children whose names start with the tip part name become the pinned head and
 * tail, and every other drawable child becomes one link mass between them. Configuration
 * dereferences the head and tail transforms, so they must already be found. It builds springs,
 * bend springs and end constraints from the mass order and fills the padded position array before
 * creating the HoseMesher that reads it.
 */
using Studio.Connectivity;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace Script.FlexiblePartManipulator
{
    public class HoseManipulator : FlexiblePartManipulatorBase
    {
        private readonly Vector3 k_TipPositionOffset = Vector3.zero;
        [SerializeField] private float linkLengthOverride = 6.25f;
        [SerializeField] private float springKOverride = 20f;
        [SerializeField] private float torqueSpringKOverride = 20;
        [SerializeField] private float torqueSpringKForEndMassOverride = 80f;
        private const string k_TipPartName = "79.dat";
        private const float k_Radius = 4.5f;

        /// <summary>
        /// While no head is set, the first matching child becomes the head. Each further match
        /// overwrites the tail, so with more than two tips the last one is the tail.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                Transform child = FlexiblePartTransform.GetChild(i);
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

        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = true;

            LinkLength = linkLengthOverride;

            // Mass positions are in the hose's local space: the tip's local position plus its
            // offset turned by the tip's rotation. With the zero offset this is just the tip
            // position.
            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            LinkTransformList.Clear();

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child.GetComponent<DrawableElement>() != null && child.transform != _headPartTransform && child.transform != _tailPartTransform)
                {
                    LinkTransformList.Add(child.transform);
                }
            }

            // For example, 8 links at the default 6.25 give a total length of 50.
            TotalLength = LinkTransformList.Count * LinkLength;

            Mass headMass = new Mass(_mass, headMassPosition, true);
            Mass tailMass = new Mass(_mass, tailMassPosition, true);

            _masses.Clear();
            // Mass order is head, then links in child order, then tail. Link i is therefore mass i
            // + 1, and the chain has link count + 2 masses.
            _masses.Add(headMass);

            for (int i = 0; i < LinkTransformList.Count; i++)
            {
                Mass mass = new Mass(_mass, LinkTransformList[i].localPosition, false);
                _masses.Add(mass);
            }

            _masses.Add(tailMass);

            Springs.Clear();
            // One spring joins each neighbouring pair, at rest length LinkLength; 8 links give 10
            // masses and 9 springs.
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                Spring spring = new Spring(i, (i + 1), _springK, LinkLength);
                Springs.Add(spring);
            }

            TorqueSpringsForEndMasses.Clear();
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, -1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, -1, 0)));

            TorqueSprings.Clear();
            // Each torque spring spans three consecutive masses, so there are two fewer than
            // masses: 8 in the 10-mass example.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(torqueSpring);
            }

            Constraints.Clear();
            {
                // Pins the first and last masses to the tip transforms, using the same offsets as
                // their starting positions.
                IConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
                Constraints.Add(constraint);
            }

            {
                IConstraint constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
                Constraints.Add(constraint);
            }

            // Two extra slots give every mass an entry on both sides in the padded array.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            // Created after the padded positions exist; its BuildMesh reads them two slots ahead
            // of each link index.
            _flexiblePartManipulatorMesher = new HoseMesher(this);
            return UniTask.CompletedTask;
        }

        protected override void UpdateMassesPosition()
        {
            // Mass i goes to slot i + 1. The head lands in slot 1 and link i in slot i + 2, which
            // is where the meshers read it.
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // The outer slots copy the end masses; with 10 masses, slots 0 and 1 both hold the
            // head and slots 10 and 11 both hold the tail.
            _massesPos[0] = _massesPos[1];
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2];
        }
    }
}
