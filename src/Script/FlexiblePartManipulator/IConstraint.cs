/*
 * Constraint that can be switched on or off and applied to a manipulator's native buffer of
 * NativeFlexibleMass values.
 */
using Script.FlexiblePartManipulator;
using Studio.DataModel.Physics;
using Unity.Collections;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public interface IConstraint
    {
        bool Active { get; set; }
        void Apply(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer);
    }
}
