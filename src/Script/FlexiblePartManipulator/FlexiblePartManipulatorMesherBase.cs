/*
 * Base class for meshers that place parts along a manipulator's spline.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public abstract class FlexiblePartManipulatorMesherBase : IFlexiblePartManipulatorMesher
    {
        public abstract void BuildMesh();

        /// <summary>
        /// Samples the curve at last and at alpha, returns both samples, and gives a rotation
        /// facing from the first sample to the second with RopeUp as the up direction.
        /// </summary>
        protected Quaternion GetLinkQuat(float alpha, float last, out Vector3 ps, out Vector3 ps1,
            IFlexiblePartManipulator manipulator)
        {
            ps = manipulator.Interp(last);
            ps1 = manipulator.Interp(alpha);
            return Quaternion.LookRotation(ps1 - ps, manipulator.RopeUp);
        }
    }
}
