/*
 * Holds a spring for an end mass: whether it is the head end, its stiffness and a direction
 * vector. The +z field initializer is always replaced by the constructor's argument. MapToNative
 * copies these values into a NativeTorqueSpringForEndMass, converting the direction to a
 * Unity.Mathematics float3.
 */
using Studio.DataModel.Physics;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class TorqueSpringForEndMass
    {
        private readonly bool _isHead;
        private readonly float _k;
        private Vector3 _directionVector = new Vector3(0, 0, 1);

        public TorqueSpringForEndMass(bool isHead, float springK, Vector3 directionVector)
        {
            _isHead = isHead;
            _k = springK;
            _directionVector = directionVector;
        }

        public NativeTorqueSpringForEndMass MapToNative()
        {
            NativeTorqueSpringForEndMass nativeTorqueSpringForEndMass = new NativeTorqueSpringForEndMass
                { IsHead = _isHead, K = _k, DirectionVector = (Unity.Mathematics.float3)_directionVector };
            return nativeTorqueSpringForEndMass;
        }
    }
}
