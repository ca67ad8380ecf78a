/*
 * Advances a chain of point masses for a flexible part by one physics step. Initialize copies the
 * manipulator's springs into persistent native arrays. DoIntegration then applies constraints,
 * builds forces through three spring jobs run one after another, applies constraints again and
 * integrates; it can follow with world collision and self-collision. World collision uses a hidden
 * capsule collider parented to the given object, enabled only during DoCollisions. The caller
 * supplies the mass buffer, and self-collision can swap it for a new TempJob array, so the caller
 * must dispose whatever buffer it holds afterward.
 */
using Script.FlexiblePartManipulator;
using Studio.Application.Jobs.Physics;
using Studio.DataModel.Physics;
using System;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Profiling;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class FlexiblePartManipulatorSolver : IFlexiblePartManipulatorSolver, IDisposable
    {
        /// <summary>
        /// Profiler markers wrap each stage so that the five stages appear as separate samples in
        /// the Unity Profiler.
        /// </summary>
        private static readonly ProfilerMarker s_IntegratePositionsMarker = new ProfilerMarker("FlexiblePartManipulatorSolver.IntegratePositions");
        private static readonly ProfilerMarker s_DoCalculateForcesMarker = new ProfilerMarker("FlexiblePartManipulatorSolver.DoCalculateForces");
        private static readonly ProfilerMarker s_DoConstraintsMarker = new ProfilerMarker("FlexiblePartManipulatorSolver.DoConstraints");
        private static readonly ProfilerMarker s_DoCollisionsMarker = new ProfilerMarker("FlexiblePartManipulatorSolver.DoCollisions");
        private static readonly ProfilerMarker s_SelfCollideMarker = new ProfilerMarker("FlexiblePartManipulatorSolver.SelfCollide");
        /// <summary>
        /// Used as the query shape for Physics.ComputePenetration. It stays disabled outside
        /// DoCollisions, so it takes no part in scene physics or other queries.
        /// </summary>
        private readonly CapsuleCollider _colliderForPhysicsQueries;
        /// <summary>
        /// Its UseCollisionCheck flag is a global switch, checked together with the per-call
        /// checkCollision argument.
        /// </summary>
        private readonly BelleMexConfig _belleMexConfig;
        /// <summary>
        /// Filled by Initialize in the same index order as the manipulator's lists, so the mass
        /// indices inside each spring address the same masses in the buffer. Allocated with
        /// Allocator.Persistent and released only by Dispose.
        /// </summary>
        private NativeArray<NativeTorqueSpring> _torqueSprings;
        private NativeArray<NativeTorqueSpringForEndMass> _torqueSpringsForEndMasses;
        private NativeArray<NativeSpring> _springs;

        /// <summary>
        /// Creates the query collider as a child with zero local offset and identity rotation. Its
        /// radius, height and direction are set again on every DoCollisions call, so only the
        /// parent placement matters here.
        /// </summary>
        public FlexiblePartManipulatorSolver(GameObject parentObject, BelleMexConfig belleMexConfig)
        {
            var colliderForPhysicsQueries = new GameObject("PhysicsTestCollider");
            colliderForPhysicsQueries.transform.SetParent(parentObject.transform, false);
            colliderForPhysicsQueries.transform.localPosition = Vector3.zero;
            colliderForPhysicsQueries.transform.localRotation = Quaternion.identity;
            _colliderForPhysicsQueries = colliderForPhysicsQueries.AddComponent<CapsuleCollider>();
            // Disabled at once so that the collider does not affect the simulation until
            // collisions are computed.
            _colliderForPhysicsQueries.enabled = false;
            _belleMexConfig = belleMexConfig;
        }

        /// <summary>
        /// Must run before the first DoIntegration, because the force jobs read these arrays. Array
        /// sizes come from the list counts at this moment, so later list changes are not seen until
        /// Initialize runs again.
        /// </summary>
        public void Initialize(IFlexiblePartManipulator manipulator)
        {
            _torqueSprings = new NativeArray<NativeTorqueSpring>(manipulator.TorqueSprings.Count, Allocator.Persistent);
            _torqueSpringsForEndMasses = new NativeArray<NativeTorqueSpringForEndMass>(manipulator.TorqueSpringsForEndMasses.Count, Allocator.Persistent);
            _springs = new NativeArray<NativeSpring>(manipulator.Springs.Count, Allocator.Persistent);

            for (var i = 0; i < manipulator.TorqueSpringsForEndMasses.Count; i++)
            {
                _torqueSpringsForEndMasses[i] = manipulator.TorqueSpringsForEndMasses[i].MapToNative();
            }

            for (var i = 0; i < manipulator.TorqueSprings.Count; i++)
            {
                _torqueSprings[i] = manipulator.TorqueSprings[i].MapToNative();
            }

            for (var i = 0; i < manipulator.Springs.Count; i++)
            {
                _springs[i] = manipulator.Springs[i].MapToNative();
            }
        }

        /// <summary>
        /// Constraints run before the force pass, so forces are computed from constrained
        /// positions, and again just before integration. Returns dt unchanged. Because buffer is
        /// passed by ref, self-collision can dispose the caller's array and hand back a new
        /// Allocator.TempJob array, which the caller then owns.
        /// </summary>
        public float DoIntegration(IFlexiblePartManipulator manipulator, float dt, ref NativeArray<NativeFlexibleMass> buffer, bool checkCollision)
        {
            DoConstraints(manipulator, buffer);
            DoCalculateForces(manipulator, buffer);
            DoConstraints(manipulator, buffer);
            IntegratePositions(manipulator, dt, buffer);
            // Collision needs both the config switch and the caller's flag. World collision and
            // self-collision are then each gated by the manipulator's own setting.
            if (_belleMexConfig.UseCollisionCheck && checkCollision)
            {
                if (manipulator.DoCollide)
                {
                    DoCollisions(manipulator, dt, buffer);
                }

                if (manipulator.SelfCollide)
                {
                    // Self-collision reads the old buffer and writes a separate one, so the old
                    // array is disposed only after the job has completed.
                    var newBuffer = new NativeArray<NativeFlexibleMass>(buffer.Length, Allocator.TempJob);
                    SelfCollide(manipulator, buffer, newBuffer);
                    buffer.Dispose();
                    buffer = newBuffer;
                }
            }

            return dt;
        }

        /// <summary>
        /// Semi-implicit Euler: velocity is updated from force first, and the new velocity then
        /// moves the position. Example: Force (0, 10, 0) with MassValue 2 and dt 0.1 adds (0, 0.5,
        /// 0) to Vel. A MassValue of zero gives an infinite or NaN velocity.
        /// </summary>
        private static void IntegratePositions(IFlexiblePartManipulator manipulator, float dt, NativeArray<NativeFlexibleMass> buffer)
        {
            using var __ = s_IntegratePositionsMarker.Auto();

            // Integrate physics
            for (var i = 0; i < buffer.Length; ++i)
            {
                var mass = buffer[i];

                // Update speeds based on force
                mass.Vel += mass.Force / mass.MassValue * dt;

                // Velocity damping
                mass.Vel = Vector3.ClampMagnitude(mass.Vel, manipulator.MaxVelocity);
                // Clamping comes before drag, so for AirDrag between 0 and 1 the stored speed is
                // at most MaxVelocity * (1 - AirDrag). With AirDrag 0.1 the velocity keeps 90
                // percent.
                mass.Vel *= 1 - manipulator.AirDrag;

                // Last keeps the position from before this step.
                mass.Last = mass.Pos;
                mass.Pos += mass.Vel * dt;

                // A forced mass snaps to TargetPos after integration, but its velocity is kept, so
                // the snap itself adds no speed.
                if (mass.IsForceToTargetPos)
                {
                    mass.Pos = mass.TargetPos;
                }

                buffer[i] = mass;
            }
        }

        /// <summary>
        /// Rebuilds each mass's Force from scratch, then runs three spring jobs on the same buffer.
        /// Each job is completed before the next one is created, because all of them write Masses.
        /// Unity's job safety checks reject two unfinished jobs that write one NativeArray without
        /// a dependency.
        /// </summary>
        private void DoCalculateForces(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer)
        {
            using var __ = s_DoCalculateForcesMarker.Auto();

            // Calculate forces
            for (var i = 0; i < buffer.Length; ++i)
            {
                var mass = buffer[i];

                // Only masses with an active target get a pull, and the force is the offset
                // itself, capped in length. Example: offset (30, 0, 0) with MaxDragForce 10 gives
                // Force (10, 0, 0), while offset (4, 0, 0) stays (4, 0, 0).
                if (mass.IsActiveTargetPos)
                {
                    var distance = mass.TargetPos.xyz - mass.Pos.xyz;
                    mass.Force = Vector3.ClampMagnitude(distance, manipulator.MaxDragForce);
                }
                else
                {
                    mass.Force = float3.zero;
                }

                buffer[i] = mass;
            }

            // HandleFlexiblePartSprings
            {
                var job = new HandleFlexiblePartSpringsJob
                {
                    Masses = buffer,
                    Springs = _springs
                };
                // A default JobHandle means the job has no dependency, and Complete blocks until
                // the job has finished.
                var springHandle = new JobHandle();
                springHandle = job.Schedule(springHandle);
                springHandle.Complete();
            }

            // HandleFlexiblePartTorqueSprings
            {
                var job = new HandleFlexiblePartTorqueSpringsJob
                {
                    Masses = buffer,
                    Springs = _torqueSprings
                };
                var torqueSpringHandle = new JobHandle();
                torqueSpringHandle = job.Schedule(torqueSpringHandle);
                torqueSpringHandle.Complete();
            }

            // HandleFlexiblePartTorqueSpringsForEndMass
            {
                // The end-mass job also receives the local rotations of the head and tail
                // transforms. These are read on the main thread, because jobs cannot access
                // Transform objects.
                var job = new HandleFlexiblePartTorqueSpringsForEndMassJob
                {
                    Masses = buffer,
                    Springs = _torqueSpringsForEndMasses,
                    ManipulatorHeadRotation = manipulator.HeadTransform.localRotation,
                    ManipulatorTailRotation = manipulator.TailTransform.localRotation
                };
                var torqueSpringHandle = new JobHandle();
                torqueSpringHandle = job.Schedule(torqueSpringHandle);
                torqueSpringHandle.Complete();
            }
        }

        /// <summary>
        /// Applies every constraint in list order, and repeats the whole pass Iterations times.
        /// With Iterations 0 or an empty list, nothing changes.
        /// </summary>
        private void DoConstraints(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer)
        {
            using var __ = s_DoConstraintsMarker.Auto();

            for (var i = 0; i < manipulator.Iterations; ++i)
            {
                for (var j = 0; j < manipulator.Constraints.Count; ++j)
                {
                    manipulator.Constraints[j].Apply(manipulator, buffer);
                }
            }
        }

        /// <summary>
        /// Treats each pair of neighbouring masses as a capsule of RadiusForExternalCollision and
        /// finds overlapping scene colliders with a batched OverlapCapsuleCommand. For each capsule
        /// it keeps the deepest penetration whose push-out clears the scene. Corrections are summed
        /// in world space and then mapped back into local space. Needs at least one mass, since a
        /// negative capsuleCount fails in the NativeArray constructor.
        /// </summary>
        private void DoCollisions(IFlexiblePartManipulator manipulator, float dt, NativeArray<NativeFlexibleMass> buffer)
        {
            using var __ = s_DoCollisionsMarker.Auto();

            var transform = manipulator.FlexiblePartTransform;
            // Built with unit scale, so mass positions are treated as unscaled offsets from the
            // part's position and rotation.
            var localToWorldMatrix = (float4x4)Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            var worldToLocal = math.inverse(localToWorldMatrix);

            _colliderForPhysicsQueries.radius = manipulator.RadiusForExternalCollision;
            // Direction 2 is the collider's Z axis, which LookRotation below aligns with each
            // segment.
            _colliderForPhysicsQueries.direction = 2;
            _colliderForPhysicsQueries.enabled = true;
            // Automatic transform syncing is turned off and a single SyncTransforms is done, so
            // the query collider's new state is visible to the queries. The previous setting is
            // restored at the end.
            var autoSync = Physics.autoSyncTransforms;
            Physics.autoSyncTransforms = false;
            Physics.SyncTransforms();

            var capsuleCount = buffer.Length - 1;
            var capsuleCommands = new NativeArray<OverlapCapsuleCommand>(capsuleCount, Allocator.TempJob);
            // Each command gets 16 result slots, matching the maxHits argument of ScheduleBatch.
            // Slot i * 16 + k holds hit k of capsule i.
            var results = new NativeArray<ColliderHit>(capsuleCount * 16, Allocator.TempJob);
            var queryParameters = new QueryParameters(manipulator.CollisionLayerMask, false, QueryTriggerInteraction.Ignore);

            for (var i = 0; i < capsuleCount; i++)
            {
                capsuleCommands[i] = new OverlapCapsuleCommand
                {
                    queryParameters = queryParameters,
                    point0 = math.mul(localToWorldMatrix, new float4(buffer[i].Pos, 1)).xyz,
                    point1 = math.mul(localToWorldMatrix, new float4(buffer[i + 1].Pos, 1)).xyz,
                    radius = manipulator.RadiusForExternalCollision
                };
            }

            // Uses 16 commands per job batch and at most 16 hits per command.
            var commandHandle = OverlapCapsuleCommand.ScheduleBatch(capsuleCommands, results, 16, 16);
            commandHandle.Complete();

            for (var i = 0; i < buffer.Length; i++)
            {
                var mass = buffer[i];
                buffer[i] = mass;
            }

            // 合計バウンド值
            var bounceDeltaVel = new NativeArray<float3>(buffer.Length, Allocator.Temp);
            // Sums are kept per mass, because an interior mass belongs to two capsules and can be
            // pushed by both. Allocator.Temp fits arrays that are freed before this method
            // returns.
            var bounceDeltaPos = new NativeArray<float3>(buffer.Length, Allocator.Temp);

            for (var capsuleIndex = 0; capsuleIndex < capsuleCount; capsuleIndex++)
            {
                var mass0 = buffer[capsuleIndex];
                var mass1 = buffer[capsuleIndex + 1];

                // A segment whose two ends are both locked cannot move, so its hits are ignored.
                if (mass0.IsLocked && mass1.IsLocked)
                {
                    continue;
                }

                var pos0 = (math.mul(localToWorldMatrix, new float4(mass0.Pos, 1))).xyz;
                var pos1 = (math.mul(localToWorldMatrix, new float4(mass1.Pos, 1))).xyz;
                // カプセルの中点
                var center = (pos0 + pos1) * 0.5f;

                // Tracks the deepest accepted penetration for this capsule. Starting at 0 means a
                // zero-depth result can still be accepted.
                var hitNormal = float3.zero;
                var hitMaxPenetration = 0f;
                var hit = false;

                for (var hitCount = 0; hitCount < 16; ++hitCount)
                {
                    // Hits fill the slots from the front, so the first null collider ends this
                    // capsule's list.
                    var raycastHit = results[capsuleIndex * 16 + hitCount].collider;

                    if (raycastHit == null)
                    {
                        break;
                    }

                    if (raycastHit == _colliderForPhysicsQueries)
                    {
                        continue;
                    }

                    // Colliders under the part's own transform are not treated as obstacles.
                    if (raycastHit.transform.IsChildOf(manipulator.FlexiblePartTransform))
                    {
                        continue;
                    }

                    // CapsuleCollider height includes both end caps, so segment length plus two
                    // radii spans exactly from mass0 to mass1. Example: masses 14 apart with
                    // radius 2.5 give height 19.
                    _colliderForPhysicsQueries.height = math.distance(mass0.Pos, mass1.Pos) + manipulator.RadiusForExternalCollision * 2;


                    // LookRotation points the collider's Z axis from pos0 to pos1, so a collider
                    // centred at the midpoint covers the whole segment.
                    var normal = Quaternion.LookRotation(pos1 - pos0);

                    // A candidate is dropped when there is no penetration or when it is shallower
                    // than the deepest one kept so far.
                    if (!Physics.ComputePenetration
                        ( _colliderForPhysicsQueries
                        , center
                        , normal
                        , raycastHit
                        , raycastHit.transform.position
                        , raycastHit.transform.rotation
                        , out var direction
                        , out var distance) || distance < hitMaxPenetration) {
                            continue;
                        }

                    // The capsule is moved out by the full penetration and checked at 95 percent
                    // radius against layer mask 1. If it still overlaps something, this push-out
                    // does not free the segment, and the candidate is rejected.
                    var wholeDirection = direction * distance;
                    if (Physics.CheckCapsule
                        ( (Vector3)pos0 + wholeDirection
                        , (Vector3)pos1 + wholeDirection
                        , manipulator.RadiusForExternalCollision * 0.95f
                        , 1
                        , QueryTriggerInteraction.Ignore))
                    {                               // 完全に食い込まなくなる最初値をもとめる
                        continue;
                    }

                    hitNormal = direction;
                    hitMaxPenetration = distance;
                    hit = true;
                }

                // Only the velocity component heading into the surface is corrected. Example: Vel
                // (0, -3, 0) with normal (0, 1, 0) gives dot 3 and adds (0, 3 * Bounce, 0). Bounce
                // 1 cancels the inward motion, and Bounce 2 reverses it.
                if (hit)
                {
                    // With w = 0, velocity is transformed as a direction, without the translation.
                    var vel0 = (math.mul(localToWorldMatrix, new float4(mass0.Vel, 0))).xyz;
                    var vel1 = (math.mul(localToWorldMatrix, new float4(mass1.Vel, 0))).xyz;
                    var dot0 = math.max(0, math.dot(vel0, -hitNormal));
                    var dot1 = math.max(0, math.dot(vel1, -hitNormal));
                    if (dot0 > 0)
                    {
                        bounceDeltaVel[capsuleIndex] += hitNormal * dot0 * manipulator.Bounce;
                    }

                    if (dot1 > 0)
                    {
                        bounceDeltaVel[capsuleIndex + 1] += hitNormal * dot1 * manipulator.Bounce;
                    }

                    // Both ends get the full push-out, and sums from neighbouring capsules add up
                    // on shared masses. A NaN push is dropped instead of being written into
                    // positions.
                    var deltaPos = hitNormal * hitMaxPenetration;
                    if (float.IsNaN(deltaPos.x) || float.IsNaN(deltaPos.y) || float.IsNaN(deltaPos.z))
                    {
                        deltaPos = float3.zero;
                    }

                    bounceDeltaPos[capsuleIndex] += deltaPos;
                    bounceDeltaPos[capsuleIndex + 1] += deltaPos;
                }
            }

            // Deltas go back to local space through the inverse matrix, again with w = 0 so no
            // translation applies. Locked masses keep their state even when a neighbouring capsule
            // was hit.
            for (var i = 0; i < buffer.Length; i++)
            {
                var mass = buffer[i];
                if (!mass.IsLocked)
                {
                    mass.Pos += math.mul(worldToLocal, new float4(bounceDeltaPos[i], 0)).xyz;
                    mass.Vel += math.mul(worldToLocal, new float4(bounceDeltaVel[i], 0)).xyz;
                    buffer[i] = mass;
                }
            }

            bounceDeltaVel.Dispose();
            bounceDeltaPos.Dispose();

            capsuleCommands.Dispose();
            results.Dispose();
            // Restores the caller's sync setting and disables the query collider again, so it
            // stays out of scene physics.
            Physics.autoSyncTransforms = autoSync;
            _colliderForPhysicsQueries.enabled = false;
        }

        /// <summary>
        /// Runs a parallel-for job over Masses.Count indices in batches of 8. It reads InputMasses
        /// and writes OutputMasses, so all workers read the same pre-collision state while writing
        /// results.
        /// </summary>
        private void SelfCollide(
            IFlexiblePartManipulator manipulator,
            NativeArray<NativeFlexibleMass> inputBuffer,
            NativeArray<NativeFlexibleMass> outputBuffer)
        {
            using var __ = s_SelfCollideMarker.Auto();

            var job = new HandleFlexiblePartSelfCollisionJob
            {
                InputMasses = inputBuffer,
                OutputMasses = outputBuffer,
                SelfCollisionRadius = manipulator.RadiusForSelfCollision
            };
            var arrayCount = manipulator.Masses.Count;
            var batchCount = 8;
            var jobHandle = new JobHandle();

            jobHandle = job.Schedule(arrayCount, batchCount, jobHandle);
            jobHandle.Complete();
} // SelfCollide

        /// <summary>
        /// Each array is reset to a default value after disposal, so IsCreated becomes false and a
        /// second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_torqueSpringsForEndMasses.IsCreated)
            {
                _torqueSpringsForEndMasses.Dispose();
                _torqueSpringsForEndMasses = new NativeArray<NativeTorqueSpringForEndMass>();
            }

            if (_torqueSprings.IsCreated)
            {
                _torqueSprings.Dispose();
                _torqueSprings = new NativeArray<NativeTorqueSpring>();
            }

            if (_springs.IsCreated)
            {
                _springs.Dispose();
                _springs = new NativeArray<NativeSpring>();
            }
        }
    }
}
