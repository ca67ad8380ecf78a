/*
 * Builds a mass-spring chain between the two tip parts of a flexible 6981 assembly and hands it to
 * Chain_6981_Mesher for drawing. The base class first calls FindAndSetHeadAndTailPart to pick the
 * tip children. It then calls ConfigureManipulatorAsync, which sets the physics parameters,
 * collects the link parts, creates masses at the link boundaries, joins neighbouring masses with
 * springs and pins both ends to the tip transforms. After the solver runs each frame,
 * UpdateMassesPosition refreshes the padded position array that the mesher reads to place the
 * links.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    ///     Flexible parts manipulator for 6981
    /// </summary>
    public class Chain_6981_Manipulator : FlexiblePartManipulatorBase
    {
        private const string k_TipPartName = "6981k01.dat";
        private const float  k_Radius      = 4.5f;

        /// <summary>
        /// Head and tail share this offset, given in the tip part's local frame, from the tip
        /// part's origin to its end mass.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new(0f, 13f, 0f);

        [SerializeField]
        private float linkLengthOverride = 13.75f;

        [SerializeField]
        private float springKOverride = 20f;

        protected override void FindAndSetHeadAndTailPart()
        {
            for (var i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var child = FlexiblePartTransform.GetChild(i);
                // find Tip parts
                var isTipPart = child.gameObject.name.StartsWith(k_TipPartName);
                // The first matching child becomes the head, and every later match overwrites the
                // tail, so with more than two tips the last one in child order is the tail.
                if (isTipPart)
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
            DoCollide = true;
            SelfCollide = true;
            LinkLength = linkLengthOverride;

            // Each end mass starts at the tip origin plus the rotated offset, which
            // HeadPositionWorldOffset and TailPositionWorldOffset subtract again later.
            var headPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            var tailPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // find link parts
            LinkTransformList.Clear();
            // Links come from this component's own children, not from FlexiblePartTransform, and
            // any child with a DrawableElement other than the two tips counts as a link.
            foreach (Transform childTransform in gameObject.transform)
            {
                var go = childTransform.gameObject;
                var hasDrawableElement = go.GetComponent<DrawableElement>() != null;
                if (hasDrawableElement && go.transform != _headPartTransform && go.transform != _tailPartTransform)
                    LinkTransformList.Add(go.transform);
            }

            TotalLength = LinkTransformList.Count * LinkLength;

            // Initialize step 1 : Create masses
            var headMass = new Mass(_mass, headPosition, true);
            var tailMass = new Mass(_mass, tailPosition, true);

            _masses.Clear();
            _masses.Add(headMass);

            // Only the first Count - 1 links seed a mass, so 10 links give head + 9 + tail = 11
            // masses and, below, 10 springs of rest length LinkLength, one per link.
            for (var i = 0; i < LinkTransformList.Count - 1; i++)
            {
                var mass = new Mass(_mass, LinkTransformList[i].localPosition, false);
                _masses.Add(mass);
            }

            _masses.Add(tailMass);

            // Initialize step 2 : Create springs between masses
            Springs.Clear();
            for (var i = 0; i < _masses.Count - 1; i++)
            {
                var spring = new Spring(i, i + 1, _springK, LinkLength);
                Springs.Add(spring);
            }

            // Initialize step 3 : Set constraints
            Constraints.Clear();
            // Mass index 0 and the last mass index are tied to their tip transforms at the same
            // offset used to compute the initial positions.
            IConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform,
                _tailPositionOffset);
            Constraints.Add(constraint);

            // Initialize step 4: Set Masses position
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            // Instantiate Mesher
            _flexiblePartManipulatorMesher = new Chain_6981_Mesher(this);

            return UniTask.CompletedTask;
        }

        protected override void UpdateMassesPosition()
        {
            for (var i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // With 3 masses the array becomes [m0, m0, m1, m2, m2], so Interp sees 2 segments and
            // its curve starts exactly at m0 and ends exactly at m2.
            _massesPos[0] = _massesPos[1];
            _massesPos[^1] = _massesPos[^2];
        }
    }
}
