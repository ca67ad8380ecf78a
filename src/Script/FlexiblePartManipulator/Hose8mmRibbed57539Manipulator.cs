/*
 * Sets up a mass-spring simulation for an 8mm ribbed hose built from separate link parts instead
 * of a generated mesh. The end parts are found by name, and each other drawable child becomes a
 * link with a free mass at its current position between fixed head and tail masses. Springs,
 * torque springs and end constraints are built by mass index, as for the 4mm hose.
 * Hose8mmRibbed57539Mesher later places each link from the padded mass positions that
 * UpdateMassesPosition fills.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbed57539Manipulator : FlexiblePartManipulatorBase
    {
        private readonly Vector3 k_TipPositionOffset = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// Its magnitude, 13.4, is the rest length of the first and last springs.
        /// </summary>
        private readonly Vector3 k_HeadAndTailSubPositionOffset = new Vector3(0f, -13.4f,
            0f);

        private const string k_TipPartName = "57539k01.dat", k_TipSubPartName = "57539k02.dat";

        /// <summary>
        /// Rest length between neighbouring link masses, editable in the Inspector.
        /// </summary>
        [SerializeField] private float linkLengthOverride = 5.2444f;

        private const float k_Radius = 2f;

        [SerializeField] private float springKOverride = 30f, torqueSpringKOverride = 90, torqueSpringKForEndMassOverride = 180f;

        public Transform HeadSubTransform { get; set; }
        public Transform TailSubTransform { get; set; }

        /// <summary>
        /// Same scan as the 4mm hose: the first matching child is the head and the last later match
        /// is the tail.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; ++i)
            {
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

        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);               

            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            // Collision is on, but the links do not collide with each other.
            SelfCollide = false;
            LinkLength = linkLengthOverride;

            Vector3 headMassPosition = _headPartTransform.localPosition + (_headPartTransform.localRotation * _headPositionOffset);
            Vector3 tailMassPosition = _tailPartTransform.localPosition + (_tailPartTransform.localRotation * _tailPositionOffset);

            // Each drawable child other than the two end parts becomes a link, in child order. The
            // first sub tip part found becomes HeadSubTransform and any later one
            // TailSubTransform, and both stay in the link list.
            LinkTransformList.Clear();
            
            for (int i = 0; i < this.gameObject.transform.childCount; i++)
            {
                GameObject child = this.gameObject.transform.GetChild(i).gameObject;

                if (child != HeadTransform.gameObject && child != TailTransform.gameObject)
                {
                    if (child.GetComponent<DrawableElement>() != null)
                    {
                        if(child.GetComponent<DrawableElement>().LDrawPart.PartName == k_TipSubPartName)
                        {
                            if(HeadSubTransform == null)
                            {
                                HeadSubTransform = child.transform;
                            }
                            else 
                            {
                                TailSubTransform = child.transform;
                            }
                        }

                        LinkTransformList.Add(child.transform);
                    }
                }
            }
            
            // As the springs below rest: 13.4 at each end and LinkLength between the links.
            // Example: 20 links give 2 * 13.4 + 19 * 5.2444 ≈ 126.44.
            TotalLength = (LinkTransformList.Count - 1) * LinkLength + 2 * k_HeadAndTailSubPositionOffset.magnitude;

            // Masses run head, then one per link at its current local position, then tail, so 20
            // links give 22 masses.
            var headMass = new Mass(_mass, headMassPosition, true);
            var tailMass = new Mass(_mass, tailMassPosition, true);
        
            _masses.Clear();
            _masses.Add(headMass);
            for (int i = 0; i < LinkTransformList.Count; i++)
            {
                var m = new Mass(_mass, LinkTransformList[i].localPosition, false);
                _masses.Add(m);
            }
            _masses.Add(tailMass);

            //Springs and Joints
            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // The two springs that touch an end mass rest at 13.4 and all others at
                // LinkLength: with 6 masses, springs 0 and 4 use 13.4 and springs 1 to 3 use
                // 5.2444.
                var s = new Spring(i, i + 1, _springK, i == 0 || i == _masses.Count -2 ? k_HeadAndTailSubPositionOffset.magnitude : LinkLength);
                Springs.Add(s);
            }
            TorqueSpringsForEndMasses.Clear();
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, -1, 0))); // Change since the mesh is formed differently
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, -1, 0)));
            
            TorqueSprings.Clear();
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring TorqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(TorqueSpring);
            }

            Constraints.Clear();
            PointConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);

            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(constraint);

            // One padding slot at each end instead of two, so the mesher finds the first link at
            // index 2.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose8mmRibbed57539Mesher(this);

            return UniTask.CompletedTask;
        }
        
        protected override void UpdateMassesPosition()
        {
            // Masses shift by one, putting the head mass at index 1 and the tail mass in the
            // second-to-last slot.
            for (int i = 0; i < _masses.Count; ++i)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // Add head and tail points
            _massesPos[0] =  _massesPos[1] + (HeadTransform.localRotation) * Vector3.down * -LinkLength;
            // The extra end points lie one LinkLength beyond each end mass along the end part's
            // rotated local +Y, because down times -LinkLength points up.
            _massesPos[^1] = _massesPos[^2] + (TailTransform.localRotation) * Vector3.down * -LinkLength;
        }
    }
}
