/*
 * Contract for a flexible part modeled as lists of Mass, Spring, TorqueSpring and
 * TorqueSpringForEndMass objects plus IConstraint entries, with collision, drag, radius, bounce
 * and iteration settings for a solver to read. An implementation is set up asynchronously from a
 * part and its Transform. Callers then sample it along its length by a float alpha, getting a
 * position, a point index, a velocity or a deformation matrix.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using Studio.DataModel.Model;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public interface IFlexiblePartManipulator
    {
        LDrawPart FlexiblePart { get; }
        Transform FlexiblePartTransform { get; }
        UniTask InitializeAsync(LDrawPart part, Transform partTransform);
        
        LDrawPart HeadPart { get; }
        LDrawPart TailPart { get; }
        
        bool Enabled { get; set; }
        bool DoCollide { get; }
        bool SelfCollide { get; }
        float AirDrag { get; }
        float Radius { get; }
        float RadiusForSelfCollision { get; }
        float RadiusForExternalCollision { get; }
        Vector3 RopeUp { get; }
        Vector3 HeadPositionWorldOffset { get; }
        Vector3 TailPositionWorldOffset { get; }
        Vector3 HeadPosition { get; }
        Vector3 TailPosition { get; }
        
        Transform HeadTransform { get; }
        Transform TailTransform { get; }
        
        Vector3[] MassesPos { get; }

        // masses
        Mass HeadMass { get; }
        
        Mass TailMass { get; }
        
        List<Mass> Masses { get; }
        float LinkLength { get; }
        float TotalLength { get; }
        float MaxVelocity { get; }
        float MaxDragForce { get; }

        // springs
        List<Spring> Springs { get; }
        
        List<TorqueSpring> TorqueSprings { get; }
        List<TorqueSpringForEndMass> TorqueSpringsForEndMasses { get; }

        List<IConstraint> Constraints { get; }
        int Iterations { get; }
        LayerMask CollisionLayerMask { get; }
        float Bounce { get; }

        Vector3 Interp(float alpha);
        int GetCurrentPoint(float alpha);
        Vector3 Velocity(float alpha);

        Matrix4x4 GetDeformMat(float alpha);
        /// <summary>
        /// N and B are passed by ref, so the caller's normal and binormal are read and may be
        /// rewritten while the frame for tangent T is built.
        /// </summary>
        Matrix4x4 CalcFrame(Vector3 T, ref Vector3 N, ref Vector3 B);

        /// <summary>
        /// The mass is chosen by int index here, while other members take a Mass instance.
        /// </summary>
        void SetMassLocked(int mass, bool isLocked);
        bool TryGetConnectivity(Mass mass, out IConnectivity conn);
        /// <summary>
        /// Head and tail each get their own rotation, while every mass position comes from the
        /// single array.
        /// </summary>
        void SetMassesTransform(Quaternion rotationForHead, Quaternion rotationForTail, Vector3[] massPositions);
        
        void AddConstraint(IConstraint constraint);
        void RemoveConstraint(IConstraint constraint);
    }
}
