/*
 * Sets up a ribbed hose as a chain of point masses. The two end fittings are found by part name,
 * every other drawable child becomes one link, and a chain is built of a head mass, one mass per
 * link and a tail mass. Springs, bending torque springs and end torque springs join the masses,
 * and point constraints pin the ends and the first and last links to offsets from the fittings.
 * ConfigureManipulatorAsync reads the fitting transforms, so both must already be set.
 * UpdateMassesPosition then copies positions into an array padded with one extrapolated point at
 * each end.
 */
using UnityEngine;
using Studio.Connectivity;
using Cysharp.Threading.Tasks;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Ribbed hose whose first and last links sit on fixed offsets from their end fittings.
    /// </summary>
    public class Hose8mmRibbedManipulator : FlexiblePartManipulatorBase
    {
        private readonly Vector3 k_TipPositionOffset = new Vector3(0f, 0f, 0f);
        
        /// <summary>
        /// The magnitudes of these two offsets, 7.2903 and 14.8889, are the rest lengths of the
        /// first and last springs. The same offsets also place the first and last links relative to
        /// their fittings.
        /// </summary>
        private readonly Vector3 k_HeadSubPositionOffset = new Vector3(0f, 7.2903f , 0f);
        private readonly Vector3 k_TailSubPositionOffset = new Vector3(0f, 14.8889f, 0f);

        private const string k_TipPartName = "14301k01.dat";
        
        [SerializeField] private float linkLengthOverride = 5.2444f;

        private const float k_Radius = 2f;

        [SerializeField] private float springKOverride = 30f, torqueSpringKOverride = 240f, torqueSpringKForEndMassOverride = 720f;

        /// <summary>
        /// The head is set only while _headPartTransform is still null. Every later match
        /// overwrites the tail, so with three matching children the last one becomes the tail.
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

        /// <summary>
        /// Runs synchronously and returns a completed task.
        /// </summary>
        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);               

            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = false;
            LinkLength = linkLengthOverride;

            // The tip offset is zero, so both end masses start exactly at their fitting origins.
            Vector3 headMassPosition = _headPartTransform.localPosition + (_headPartTransform.localRotation * _headPositionOffset);
            Vector3 tailMassPosition = _tailPartTransform.localPosition + (_tailPartTransform.localRotation * _tailPositionOffset);

            LinkTransformList.Clear();
            
            // Links are taken in child order, and that order becomes the mass order along the
            // hose.
            for (int i = 0; i < this.gameObject.transform.childCount; i++)
            {
                GameObject child = this.gameObject.transform.GetChild(i).gameObject;

                if (child != HeadTransform.gameObject && child != TailTransform.gameObject)
                {
                    if (child.GetComponent<DrawableElement>() != null)
                    {
                        LinkTransformList.Add(child.transform);
                    }
                }
            }
            
            // The two end offsets replace one link length at each end. Example: 10 links give 9 *
            // 5.2444 + 7.2903 + 14.8889 ≈ 69.38.
            TotalLength = (LinkTransformList.Count - 1) * LinkLength + k_HeadSubPositionOffset.magnitude + k_TailSubPositionOffset.magnitude;

            // Only the two end masses are created with the flag set to true.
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
            // Spring i joins mass i to mass i + 1, so there is one spring fewer than masses.
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                float length = LinkLength;
                // End springs take the distance from the fitting to its sub-link as their rest
                // length. With a single link, the tail check runs second and wins.
                if(i == 0)
                {
                    length = k_HeadSubPositionOffset.magnitude;
                }
                if(i == _masses.Count -2)
                {
                    length = k_TailSubPositionOffset.magnitude;
                }

                var s = new Spring(i, i + 1, _springK, length);
                Springs.Add(s);
            }
            TorqueSpringsForEndMasses.Clear();
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));

            TorqueSprings.Clear();
            // Torque spring i bends around mass i + 1, using its two neighbours.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring TorqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(TorqueSpring);
            }

            Constraints.Clear();
            // Pins the head mass to the head fitting and the last mass to the tail fitting, both
            // with the zero tip offset.
            PointConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(constraint);

            // Add sub link constraint
            constraint = new PointConstraint(0, 1, _headPartTransform, k_HeadSubPositionOffset);
            // This constraint and the next tie mass 1, the first link, to the head fitting with
            // the head sub offset. They also tie the second-to-last mass, the last link, to the
            // tail fitting with the tail sub offset.
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count -2, _tailPartTransform, k_TailSubPositionOffset);
            Constraints.Add(constraint);
            
            // There is one padding slot at each end, so mass i is stored at index i + 1.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose8mmRibbedMesher(this);

            return UniTask.CompletedTask;
        }
        
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // Add head and tail points
            _massesPos[0] =  _massesPos[1] + (HeadTransform.localRotation) * Vector3.up * -LinkLength;
            // Each padding point lies one LinkLength beyond its end mass, along the fitting's
            // local down axis. Example: with identity rotation and the tail mass at (0, 20, 0),
            // the tail point becomes (0, 14.7556, 0).
            _massesPos[^1] = _massesPos[^2] + (TailTransform.localRotation) * Vector3.up * -LinkLength;
        }
    }
}
