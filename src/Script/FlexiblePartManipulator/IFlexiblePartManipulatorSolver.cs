/*
 * Disposable solver that is initialized with a manipulator, then steps the ref buffer by dt, with
 * optional collision checks, and returns a float.
 */
using System;
using Studio.DataModel.Physics;
using Unity.Collections;

namespace Script.FlexiblePartManipulator
{
    public interface IFlexiblePartManipulatorSolver : IDisposable
    {
        void Initialize(IFlexiblePartManipulator manipulator);
        
        float DoIntegration(IFlexiblePartManipulator manipulator, float dt, ref NativeArray<NativeFlexibleMass> buffer, bool checkCollision);
    }
}
