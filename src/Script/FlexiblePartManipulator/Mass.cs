/*
 * Managed state of one point mass in the flexible-part simulation, copied into a
 * NativeFlexibleMass for the native buffer and read back from it afterward.
 */
using Studio.DataModel.Physics;
using Unity.Mathematics;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Mass
    {
        public Vector3 Pos;
        public Vector3 Last;
        public Vector3 Force;
        public Vector3 Vel;
        public Vector3 TargetPos;
        public bool IsActiveTargetPos;
        public bool IsForceToTargetPos; // true면 시뮬레이션 세팅 차원에서 active 하지 않은 것으로 간주할 점들(control point와 head/tail part attachment, 그리고 aux point).
        public float MassValue;

        public bool IsEndNode { get; }
        public bool IsLocked { get; set; }
        /// <summary>
        /// Defaults to true; the hose manipulator clears it on selected masses.
        /// </summary>
        public bool IsControllable { get; set; } = true;

        public Mass(float m, Vector3 p, bool isEndNode = false)
        {
            MassValue = m;
            Pos = p;
            // Last starts equal to Pos and is not part of the native mapping in either direction.
            Last = p;
            IsEndNode = isEndNode;
            Force = Vector3.zero;
            Vel = Vector3.zero;
        }

        public NativeFlexibleMass MapToNative()
        {
            return new NativeFlexibleMass
            {
                Pos = Pos,
                Force = Force,
                Vel = Vel,
                TargetPos = TargetPos,
                IsEndNode = IsEndNode,
                IsLocked = IsLocked,
                IsControllable = IsControllable,
                IsActiveTargetPos = IsActiveTargetPos,
                IsForceToTargetPos = IsForceToTargetPos,
                MassValue = MassValue,
            };
        }

        /// <summary>
        /// Reads back only position, force, velocity, target position and the lock flag; every
        /// other flag and MassValue keeps its managed value.
        /// </summary>
        public void UpdateFromNative(in NativeFlexibleMass mass)
        {
            Pos = mass.Pos.xyz;
            Force = mass.Force.xyz;
            Vel = mass.Vel.xyz;
            TargetPos = mass.TargetPos.xyz;
            IsLocked = mass.IsLocked;
        }
    }
}
