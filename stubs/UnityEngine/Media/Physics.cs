// Stand-in for the game engine (UnityEngine): colliders and physics queries. Rays are tested against
// the colliders' shapes in world space (boxes, spheres, capsules, mesh triangles); overlap and
// penetration queries use the colliders' world bounds. No simulation runs; each fixed step sends the
// trigger messages of overlapping colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2,
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126,
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Vector3 barycentricCoordinate { get; set; }

        public int triangleIndex { get; set; }

        public Vector2 textureCoord { get; set; }

        /// <summary>
        /// Both textureCoord2 and lightmapCoord repeat the first UV set in this stub, whereas Unity
        /// reads them from the hit mesh's second UV set.
        /// </summary>
        public Vector2 textureCoord2 => textureCoord;

        public Vector2 lightmapCoord => textureCoord;

        public Collider collider { get; set; }

        public int colliderInstanceID => collider != null ? collider.GetInstanceID() : 0;

        public Transform transform => collider != null ? collider.transform : null;

        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;

        /// <summary>
        /// Always null in this stub. Unity gives the articulation body that the hit collider
        /// belongs to, if there is one.
        /// </summary>
        public ArticulationBody articulationBody => null;
    }

    public sealed class ArticulationBody : Behaviour
    {
    }

    public struct QueryParameters
    {
        public int layerMask;
        public bool hitMultipleFaces;
        public QueryTriggerInteraction hitTriggers;
        public bool hitBackfaces;

        public QueryParameters(int layerMask = Physics.DefaultRaycastLayers, bool hitMultipleFaces = false, QueryTriggerInteraction hitTriggers = QueryTriggerInteraction.UseGlobal, bool hitBackfaces = false)
        {
            this.layerMask = layerMask;
            this.hitMultipleFaces = hitMultipleFaces;
            this.hitTriggers = hitTriggers;
            this.hitBackfaces = hitBackfaces;
        }

        public static QueryParameters Default => new QueryParameters(Physics.DefaultRaycastLayers, false, QueryTriggerInteraction.UseGlobal, false);
    }

    // Kept as an instance id (it lives in native arrays); the collider is looked up from it.
    public struct ColliderHit
    {
        private readonly int _colliderInstanceID;

        internal ColliderHit(Collider collider)
        {
            _colliderInstanceID = collider != null ? collider.GetInstanceID() : 0;
        }

        public int instanceID => _colliderInstanceID;

        public Collider collider => Physics.ColliderById(_colliderInstanceID);
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;

        public float staticFriction { get; set; } = 0.6f;

        public float bounciness { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public float contactOffset { get; set; } = 0.01f;

        public PhysicMaterial sharedMaterial { get; set; }

        public PhysicMaterial material
        {
            // Returns the shared material itself, creating one if none is set, so edits reach
            // every collider that shares it. Unity's getter instead hands back a per-collider copy
            // of the shared material.
            get { return sharedMaterial ?? (sharedMaterial = new PhysicMaterial()); }
            set { sharedMaterial = value; }
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World-space box around the collider's shape.
        public Bounds bounds => MediaGeometry.TransformBounds(transform.localToWorldMatrix, LocalBounds);

        internal virtual Bounds LocalBounds => new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));

        internal bool IsQueryable => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsQueryable)
            {
                return false;
            }
            var dir = MediaGeometry.Normalize(ray.direction);
            if (!RaycastShape(ray.origin, dir, out hitInfo) || hitInfo.distance > maxDistance)
            {
                hitInfo = default;
                return false;
            }
            hitInfo.collider = this;
            return true;
        }

        // Ray (unit direction) against the collider's shape; fills distance, point and normal.
        internal virtual bool RaycastShape(Vector3 origin, Vector3 dir, out RaycastHit hit)
        {
            hit = default;
            var b = bounds;
            if (!MediaGeometry.RayBox(origin, dir, b.min, b.max, out var distance, out var normal))
            {
                return false;
            }
            hit.distance = distance;
            hit.point = origin + dir * distance;
            hit.normal = normal;
            return true;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var b = bounds;
            var min = b.min;
            var max = b.max;
            return new Vector3(
                Math.Max(min.x, Math.Min(max.x, position.x)),
                Math.Max(min.y, Math.Min(max.y, position.y)),
                Math.Max(min.z, Math.Min(max.z, position.z)));
        }

        /// <summary>
        /// Only clamps the point to the world bounds box. Unity returns the closest point on the
        /// collider's actual shape, so results differ for spheres, capsules, rotated boxes and
        /// convex meshes.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return ClosestPointOnBounds(position);
        }

        // Ray from local-space hit data: the ray is carried into local space, where the shape is simple.
        internal bool LocalRay(Vector3 origin, Vector3 dir, out Vector3 localOrigin, out Vector3 localDir)
        {
            var w2l = transform.worldToLocalMatrix;
            localOrigin = w2l.MultiplyPoint3x4(origin);
            localDir = w2l.MultiplyVector(dir);
            return true;
        }

        // A local normal carried to world space by the inverse transpose of the object's matrix.
        internal Vector3 WorldNormal(Vector3 localNormal)
        {
            var m = transform.worldToLocalMatrix;
            return MediaGeometry.Normalize(new Vector3(
                m.m00 * localNormal.x + m.m10 * localNormal.y + m.m20 * localNormal.z,
                m.m01 * localNormal.x + m.m11 * localNormal.y + m.m21 * localNormal.z,
                m.m02 * localNormal.x + m.m12 * localNormal.y + m.m22 * localNormal.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override Bounds LocalBounds => new Bounds(center, size);

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, out RaycastHit hit)
        {
            hit = default;
            LocalRay(origin, dir, out var lo, out var ld);
            var half = new Vector3(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f, Math.Abs(size.z) * 0.5f);
            var min = new Vector3(center.x - half.x, center.y - half.y, center.z - half.z);
            var max = new Vector3(center.x + half.x, center.y + half.y, center.z + half.z);
            if (!MediaGeometry.RayBox(lo, ld, min, max, out var t, out var localNormal))
            {
                return false;
            }
            hit.distance = t;
            hit.point = origin + dir * t;
            hit.normal = WorldNormal(localNormal);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, radius * 2f, radius * 2f));

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, out RaycastHit hit)
        {
            hit = default;
            var c = transform.TransformPoint(center);
            if (!MediaGeometry.RaySphere(origin, dir, c, WorldRadius, out var t))
            {
                return false;
            }
            hit.distance = t;
            hit.point = origin + dir * t;
            hit.normal = MediaGeometry.Normalize(hit.point - c);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds
        {
            get
            {
                var h = Math.Max(height, radius * 2f);
                var size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
                if (direction == 0)
                {
                    size.x = h;
                }
                else if (direction == 1)
                {
                    size.y = h;
                }
                else
                {
                    size.z = h;
                }
                return new Bounds(center, size);
            }
        }

        // End points of the inner segment and the radius, in world space for the given pose.
        internal void WorldSegment(Vector3 position, Quaternion rotation, out Vector3 p0, out Vector3 p1, out float r)
        {
            var s = transform.lossyScale;
            var ax = direction == 0 ? new Vector3(1f, 0f, 0f) : direction == 1 ? new Vector3(0f, 1f, 0f) : new Vector3(0f, 0f, 1f);
            var axisScale = direction == 0 ? Math.Abs(s.x) : direction == 1 ? Math.Abs(s.y) : Math.Abs(s.z);
            var radialScale = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z)) : direction == 1 ? Math.Max(Math.Abs(s.x), Math.Abs(s.z)) : Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            r = radius * radialScale;
            var half = Math.Max(0f, height * axisScale * 0.5f - r);
            var c = position + rotation * new Vector3(center.x * s.x, center.y * s.y, center.z * s.z);
            var a = rotation * ax;
            p0 = c - a * half;
            p1 = c + a * half;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, out RaycastHit hit)
        {
            hit = default;
            WorldSegment(transform.position, transform.rotation, out var pa, out var pb, out var r);
            if (!MediaGeometry.RayCapsule(origin, dir, pa, pb, r, out var t))
            {
                return false;
            }
            hit.distance = t;
            hit.point = origin + dir * t;
            var closest = MediaGeometry.ClosestOnSegment(pa, pb, hit.point);
            hit.normal = MediaGeometry.Normalize(hit.point - closest);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh _sharedMesh;
        private bool _meshSet;

        public bool convex { get; set; }

        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.Default;

        // Until a mesh is given, the collider uses its object's mesh filter mesh, as the engine does on AddComponent.
        public Mesh sharedMesh
        {
            get
            {
                if (!_meshSet)
                {
                    var filter = GetComponent<MeshFilter>();
                    return filter != null ? filter.sharedMesh : null;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _meshSet = true;
            }
        }

        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, out RaycastHit hit)
        {
            hit = default;
            var mesh = sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            // A convex mesh is tested as its world bounds box here, not as the convex hull that
            // Unity builds from the mesh.
            if (convex)
            {
                return base.RaycastShape(origin, dir, out hit);
            }
            LocalRay(origin, dir, out var lo, out var ld);
            var verts = mesh.VerticesRaw;
            var uv = mesh.Uv0Raw;
            var best = float.PositiveInfinity;
            var found = false;
            var triBase = 0;
            for (var s = 0; s < mesh.subMeshCount; s++)
            {
                if (mesh.GetTopology(s) != MeshTopology.Triangles)
                {
                    continue;
                }
                var idx = mesh.GetIndices(s);
                for (var i = 0; i + 2 < idx.Length; i += 3)
                {
                    var a = verts[idx[i]];
                    var b = verts[idx[i + 1]];
                    var c = verts[idx[i + 2]];
                    if (!MediaGeometry.RayTriangle(lo, ld, a, b, c, out var t, out var u, out var v) || t >= best)
                    {
                        continue;
                    }
                    var n = MediaGeometry.Cross(b - a, c - a);
                    if (!Physics.queriesHitBackfaces && n.x * ld.x + n.y * ld.y + n.z * ld.z > 0f)
                    {
                        continue;
                    }
                    best = t;
                    found = true;
                    hit.distance = t;
                    hit.point = origin + dir * t;
                    hit.normal = WorldNormal(MediaGeometry.Normalize(n));
                    hit.barycentricCoordinate = new Vector3(1f - u - v, u, v);
                    hit.triangleIndex = (triBase + i) / 3;
                    if (uv != null)
                    {
                        var ua = uv[idx[i]];
                        var ub = uv[idx[i + 1]];
                        var uc = uv[idx[i + 2]];
                        hit.textureCoord = new Vector2(
                            ua.x * (1f - u - v) + ub.x * u + uc.x * v,
                            ua.y * (1f - u - v) + ub.y * u + uc.y * v);
                    }
                }
                triBase += idx.Length;
            }
            return found;
        }
    }

    [Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0,
        CookForFasterSimulation = 2,
        EnableMeshCleaning = 4,
        WeldColocatedVertices = 8,
        UseFastMidphase = 16,
        Default = 30,
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public bool detectCollisions { get; set; } = true;

        public RigidbodyConstraints constraints { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 centerOfMass { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// Sets the transform at once, whereas Unity moves the body during the next physics update.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        // Forces change the velocity at once (no simulation step integrates them).
        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force * (Time.fixedDeltaTime / (mass <= 0f ? 1f : mass));
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / (mass <= 0f ? 1f : mass);
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        /// <summary>
        /// Empty: torque never changes angularVelocity in this stub, unlike Unity, where it adds
        /// angular velocity.
        /// </summary>
        public void AddTorque(Vector3 torque)
        {
        }

        public void Sleep()
        {
            velocity = new Vector3(0f, 0f, 0f);
            angularVelocity = new Vector3(0f, 0f, 0f);
        }

        public void WakeUp()
        {
        }

        /// <summary>
        /// Sleep is read from exactly zero velocities here. Unity puts a body to sleep once its
        /// energy falls below a threshold, so a slowly moving body can count as sleeping there but
        /// not here.
        /// </summary>
        public bool IsSleeping()
        {
            return velocity.sqrMagnitude == 0f && angularVelocity.sqrMagnitude == 0f;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static bool autoSyncTransforms { get; set; }

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool queriesHitBackfaces { get; set; }

        public static bool autoSimulation { get; set; } = true;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static float defaultContactOffset { get; set; } = 0.01f;

        public static void SyncTransforms()
        {
        }

        /// <summary>
        /// Empty: no time step is simulated here. Gravity, velocity, drag and constraints never
        /// move a body, unlike Unity, where this advances the simulation.
        /// </summary>
        public static void Simulate(float step)
        {
        }

        /// <summary>
        /// Empty: an ignored pair still gets trigger messages from SendTriggerMessages. In Unity,
        /// ignoring a pair stops its contacts and trigger events.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
        }

        private static readonly Dictionary<int, Collider> s_byId = new Dictionary<int, Collider>();

        internal static Collider ColliderById(int instanceId)
        {
            if (instanceId == 0)
            {
                return null;
            }
            lock (s_byId)
            {
                if (s_byId.TryGetValue(instanceId, out var known) && known != null)
                {
                    return known;
                }
            }
            foreach (var c in Object.FindObjectsOfType<Collider>(true))
            {
                if (c.GetInstanceID() == instanceId)
                {
                    return c;
                }
            }
            return null;
        }

        private static Collider[] s_Colliders;
        private static int s_CollidersVersion = -1;

        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction qti)
        {
            var hitTriggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            Collider[] colliders;
            lock (s_byId)
            {
                // The scene's colliders are listed again only once objects were made or removed.
                if (s_CollidersVersion != Object.LiveVersion)
                {
                    s_CollidersVersion = Object.LiveVersion;
                    s_Colliders = Object.FindObjectsOfType<Collider>(true);
                    foreach (var c in s_Colliders)
                    {
                        s_byId[c.GetInstanceID()] = c;
                    }
                }
                colliders = s_Colliders;
            }
            foreach (var c in colliders)
            {
                if (c.gameObject is not { } go || (layerMask & (1 << go.layer)) == 0 || !c.IsQueryable || (c.isTrigger && !hitTriggers))
                {
                    continue;
                }
                yield return c;
            }
        }

        private static HashSet<(Collider, Collider)> s_TriggerPairs = new HashSet<(Collider, Collider)>();

        // The physics step's trigger messages: each pair of colliders, one a trigger and one with a rigidbody
        // (not both on the same one), whose world bounds overlap gets OnTriggerEnter(other) on both objects on
        // the step the overlap begins and OnTriggerExit(other) on the step it ends; a disabled or destroyed
        // collider leaves its pairs with no message, as the engine does.
        internal static void SendTriggerMessages()
        {
            // OnTriggerStay and the OnCollision messages are never sent here. Unity sends
            // OnTriggerStay on every step while a pair overlaps, and sends collision messages for
            // touching non-trigger bodies.
            var colliders = new List<Collider>(Candidates(AllLayers, QueryTriggerInteraction.Collide));
            colliders.RemoveAll(c => !c.isTrigger && c.attachedRigidbody == null);
            var bounds = colliders.ConvertAll(c => c.bounds);
            var order = new List<int>(System.Linq.Enumerable.Range(0, colliders.Count));
            order.Sort((a, b) => bounds[a].min.x.CompareTo(bounds[b].min.x));
            var bodies = colliders.ConvertAll(c => c.attachedRigidbody);
            var pairs = new HashSet<(Collider, Collider)>();
            // Swept along x: only boxes that begin before this one ends on x can overlap it.
            for (var n = 0; n < order.Count; n++)
            {
                var i = order[n];
                for (var m = n + 1; m < order.Count && bounds[order[m]].min.x < bounds[i].max.x; m++)
                {
                    var j = order[m];
                    if ((colliders[i].isTrigger || colliders[j].isTrigger) && bodies[i] != bodies[j] && MediaGeometry.BoxBoxPenetration(bounds[i], bounds[j], out _, out _))
                    {
                        pairs.Add(colliders[i].GetInstanceID() < colliders[j].GetInstanceID() ? (colliders[i], colliders[j]) : (colliders[j], colliders[i]));
                    }
                }
            }
            var old = s_TriggerPairs;
            s_TriggerPairs = pairs;
            foreach (var (a, b) in pairs)
            {
                if (!old.Contains((a, b)))
                {
                    a.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
                    b.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
                }
            }
            foreach (var (a, b) in old)
            {
                if (!pairs.Contains((a, b)) && a.IsQueryable && b.IsQueryable)
                {
                    a.SendMessage("OnTriggerExit", b, SendMessageOptions.DontRequireReceiver);
                    b.SendMessage("OnTriggerExit", a, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            var dir = MediaGeometry.Normalize(direction);
            if (dir.x == 0f && dir.y == 0f && dir.z == 0f)
            {
                return hits;
            }
            foreach (var c in Candidates(layerMask, qti))
            {
                if (c.RaycastShape(origin, dir, out var hit) && hit.distance <= maxDistance)
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            var n = Math.Min(hits.Count, results.Length);
            for (var i = 0; i < n; i++)
            {
                results[i] = hits[i];
            }
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var d = end - start;
            return Raycast(start, d, d.magnitude, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        // A sphere swept along a ray, tested against the colliders' world bounds grown by the radius.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var dir = MediaGeometry.Normalize(direction);
            var best = float.PositiveInfinity;
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                var b = c.bounds;
                var grow = new Vector3(radius, radius, radius);
                if (MediaGeometry.RayBox(origin, dir, b.min - grow, b.max + grow, out var t, out var n) && t <= maxDistance && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = c, distance = t, normal = n, point = origin + dir * t - n * radius };
                }
            }
            return best < float.PositiveInfinity;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (MediaGeometry.PointBoxDistance(position, c.bounds) <= radius)
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (MediaGeometry.PointBoxDistance(position, c.bounds) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        internal static List<Collider> OverlapCapsuleList(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var result = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (MediaGeometry.SegmentBoxDistance(point0, point1, c.bounds, out _) <= radius)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapCapsuleList(point0, point1, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapCapsuleList(start, end, radius, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // A rotated query box is widened to the axis-aligned box around it, so colliders
            // beyond the real box's corners still count. Unity tests the oriented box itself.
            var box = MediaGeometry.TransformBounds(Matrix4x4.TRS(center, orientation, new Vector3(1f, 1f, 1f)), new Bounds(new Vector3(0f, 0f, 0f), halfExtents * 2f));
            var result = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.bounds.Intersects(box))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        // Separation of collider A (at the given pose) from collider B: capsules and spheres by their
        // segment and radius, other shapes by their world bounds. Gives the direction to move A and the distance.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = new Vector3(0f, 0f, 0f);
            distance = 0f;
            if (colliderA == null || colliderB == null)
            {
                return false;
            }
            var boxB = MediaGeometry.TransformBounds(Matrix4x4.TRS(positionB, rotationB, colliderB.transform.lossyScale), colliderB.LocalBounds);
            Vector3 p0, p1;
            float r;
            if (colliderA is CapsuleCollider capsule)
            {
                capsule.WorldSegment(positionA, rotationA, out p0, out p1, out r);
            }
            else if (colliderA is SphereCollider sphere)
            {
                p0 = p1 = positionA + rotationA * sphere.center;
                r = sphere.WorldRadius;
            }
            else
            {
                var boxA = MediaGeometry.TransformBounds(Matrix4x4.TRS(positionA, rotationA, colliderA.transform.lossyScale), colliderA.LocalBounds);
                return MediaGeometry.BoxBoxPenetration(boxA, boxB, out direction, out distance);
            }
            return MediaGeometry.CapsuleBoxPenetration(p0, p1, r, boxB, out direction, out distance);
        }
    }
}
