// Stand-in for the engine's Unity.Mathematics package (the implicit conversions to and from the
// engine's Vector2/3/4, Quaternion and Matrix4x4), written from the program's calls.
using UnityEngine;

namespace Unity.Mathematics
{
    public partial struct float2
    {
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);

        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
    }

    public partial struct float3
    {
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
    }

    public partial struct float4
    {
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);

        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
    }

    public partial struct quaternion
    {
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }

    public partial struct float4x4
    {
        public static implicit operator Matrix4x4(float4x4 m) => new Matrix4x4(m.c0, m.c1, m.c2, m.c3);

        public static implicit operator float4x4(Matrix4x4 m) => new float4x4(
            m.m00, m.m01, m.m02, m.m03,
            m.m10, m.m11, m.m12, m.m13,
            m.m20, m.m21, m.m22, m.m23,
            m.m30, m.m31, m.m32, m.m33);
    }
}
