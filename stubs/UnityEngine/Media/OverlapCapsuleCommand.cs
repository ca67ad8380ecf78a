// Stand-in for the game engine (UnityEngine): the batched capsule overlap query. The batch runs at
// once when scheduled (against the colliders' world bounds) and returns a completed handle.
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public struct OverlapCapsuleCommand
    {
        public OverlapCapsuleCommand(Vector3 point0, Vector3 point1, float radius, QueryParameters queryParameters)
        {
            this.point0 = point0;
            this.point1 = point1;
            this.radius = radius;
            this.queryParameters = queryParameters;
        }

        public Vector3 point0 { get; set; }

        public Vector3 point1 { get; set; }

        public float radius { get; set; }

        public QueryParameters queryParameters;

        // Command i writes its hits to results[i * maxHits ...]; unused slots are left empty (no collider).
        public static JobHandle ScheduleBatch(NativeArray<OverlapCapsuleCommand> commands, NativeArray<ColliderHit> results, int minCommandsPerJob, int maxHits, JobHandle dependsOn = default)
        {
            dependsOn.Complete();
            for (var i = 0; i < commands.Length; i++)
            {
                var command = commands[i];
                var hits = Physics.OverlapCapsuleList(command.point0, command.point1, command.radius, command.queryParameters.layerMask, command.queryParameters.hitTriggers);
                for (var k = 0; k < maxHits; k++)
                {
                    var slot = i * maxHits + k;
                    if (slot >= results.Length)
                    {
                        break;
                    }
                    results[slot] = k < hits.Count ? new ColliderHit(hits[k]) : default;
                }
            }
            return default;
        }
    }
}
