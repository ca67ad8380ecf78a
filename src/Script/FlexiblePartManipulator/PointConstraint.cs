/*
 * Pins one simulated mass to a tip part's transform. Apply places the mass at the transform's
 * local position plus its locally rotated offset, and clears its velocity and force. It does
 * nothing while inactive or while the anchor mass has an active target position.
 */
using Studio.DataModel.Physics;
using Unity.Collections;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class PointConstraint : IConstraint
    {
        public bool Active { get; set; }

        private int _anchorTargetMassIndex;
        private int _pointMassIndex;
        private Transform _pointTransform;
        private Vector3 _offset;

        public PointConstraint(int anchorTargetMassIndex, int pointMassIndex, Transform pointTrans, Vector3 offset)
        {
            _anchorTargetMassIndex = anchorTargetMassIndex;
            _pointMassIndex = pointMassIndex;
            _pointTransform = pointTrans;
            Active = true;
            _offset = offset;
        }

        public void Apply(IFlexiblePartManipulator manipulator,NativeArray<NativeFlexibleMass> buffer)
        {
            if (!Active || buffer[_anchorTargetMassIndex].IsActiveTargetPos)
            {
                return;
            }

            // Elements of a NativeArray of structs come back as copies, so the edited mass must be
            // stored back into the buffer below.
            var flexibleMass = buffer[_pointMassIndex];

            flexibleMass.Pos = _pointTransform.localPosition + _pointTransform.localRotation * _offset;
            flexibleMass.Vel = Vector3.zero;
            flexibleMass.Force = Vector3.zero;

            buffer[_pointMassIndex] = flexibleMass;
        }
    }
}
