/*
 * Builds the mass-spring model for a chain part. FindAndSetHeadAndTailPart picks the two tip parts
 * among the children. ConfigureManipulatorAsync then treats every other drawable child as a link.
 * It places one free mass per stored control point between two fixed masses at the tips and joins
 * neighbours with springs whose rest length is the link length. It pins the end masses to the tip
 * transforms and hands rendering to a ChainMesher. UpdateMassesPosition copies mass positions into
 * an array padded with a repeated first and last position.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Collections.Generic;

namespace Script.FlexiblePartManipulator
{
    public class ChainManipulator : FlexiblePartManipulatorBase
    {
        readonly Vector3 k_TipPositionOffset = new Vector3(0, 2, -16);
        /// <summary>
        /// Added to each link's local position when control points are rebuilt here, and applied in
        /// each link's rotated frame by ChainMesher.
        /// </summary>
        public readonly Vector3 LinkPositionOffset = new Vector3(0, 0, -2.75f); //Offset for rendering chain with real parts order

        const string k_TipPartName = "208.dat";

        const string k_TipVariantPartName = "s/15532s01.dat";

        const float k_Radius = 4.5f;

        [SerializeField] float linkLengthChainOverride = 13.75f;
        [SerializeField] float linkLengthChainShortOverride = 12.75f;
        [SerializeField] float springKOverride = 20;

        public bool IsShortChain { get; set; }

        public override UniTask InitializeAsync(LDrawPart part, Transform partTransform)
        {
            // Set before delegating to the base initialization, so any configuration that the base
            // runs already sees the chain type.
            IsShortChain = part.Model.PartInfo.FlexiblePartType == global::FlexiblePartType.ChainShortLinkType;

            return base.InitializeAsync(part, partTransform);
        }

        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                Transform child = FlexiblePartTransform.GetChild(i);
                // While no head is set, the first child whose name starts with either tip name
                // becomes the head. Every later match overwrites the tail, so with three tips the
                // last one is the tail. With only one tip, the tail is left as it was.
                if (child.gameObject.name.StartsWith(k_TipPartName) || child.gameObject.name.StartsWith(k_TipVariantPartName))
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
            LinkLength = IsShortChain ? linkLengthChainShortOverride : linkLengthChainOverride; 

            // Tip anchor points in the parent's local space: each offset is rotated by its tip's
            // local rotation before it is added to the tip's local position.
            Vector3 headPos = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailPos = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            LinkTransformList.Clear();
            for (int childIndex = 0; childIndex < gameObject.transform.childCount; childIndex++)
            {
                var child = gameObject.transform.GetChild(childIndex).gameObject;
                var drawableElement = child.GetComponent<DrawableElement>();
                // Every drawable child other than the two tips counts as a link, in sibling order.
                if (drawableElement != null && child.transform != _headPartTransform && child.transform != _tailPartTransform)
                {
                    LinkTransformList.Add(child.transform);
                }
            }

            // Example: 10 links of 13.75 give 137.5, or 127.5 with the short length of 12.75.
            TotalLength = LinkTransformList.Count * LinkLength;

            // There is one control point fewer than there are links, because the tips supply the
            // two outer masses; 10 links give 9 control points.
            int linkCount = LinkTransformList.Count - 1;

            // Stored control points are reused as they are when their count matches. Otherwise
            // they are rebuilt from the first linkCount link positions, each shifted by
            // LinkPositionOffset.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null || FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count != linkCount)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();
                for (int i = 0; i < linkCount; i++)
                {
                    FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(LinkTransformList[i].localPosition + LinkPositionOffset);
                }
            }

            Mass head = new Mass(_mass, headPos, true);
            Mass tail = new Mass(_mass, tailPos, true);

            _masses.Clear();

            // Masses are ordered head, control points, tail; 9 control points give 11 masses and
            // therefore 10 springs.
            _masses.Add(head);

            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                Mass mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
                _masses.Add(mass);
            }

            _masses.Add(tail);

            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // Each spring joins neighbouring masses i and i+1 with LinkLength as its rest
                // length.
                Spring spring = new Spring(i, i + 1, _springK, LinkLength);
                Springs.Add(spring);
            }

            Constraints.Clear();
            // Ties the first and last mass to the head and tail tip transforms at their offsets.
            PointConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(constraint);

            // Two extra slots hold copies of the end positions, so 11 masses give 13 entries.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new ChainMesher(this);

            return UniTask.CompletedTask;
        }

        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }
            // Entry 0 repeats the head and the last entry repeats the tail; for 11 masses, entries
            // 0 and 1 are equal, and so are entries 12 and 11.
            _massesPos[0] = _massesPos[1];
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2];
        }
    }
}
