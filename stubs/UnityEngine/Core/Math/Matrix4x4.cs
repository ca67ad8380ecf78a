// Stand-in for the game engine (UnityEngine): Matrix4x4 with real math (column vectors, index = row + column * 4).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Matrix4x4, this stub has no decomposeProjection property.
    /// </summary>
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
            m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
            m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
            m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
        }

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 identity => new Matrix4x4(new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f));

        public bool isIdentity => this == identity;

        public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
        public Vector4 GetRow(int index) => new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

        public void SetColumn(int index, Vector4 column)
        {
            this[0, index] = column.x;
            this[1, index] = column.y;
            this[2, index] = column.z;
            this[3, index] = column.w;
        }

        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x;
            this[index, 1] = row.y;
            this[index, 2] = row.z;
            this[index, 3] = row.w;
        }

        public Vector3 GetPosition() => new Vector3(m03, m13, m23);

        public Vector3 MultiplyPoint(Vector3 point)
        {
            var x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            var y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            var z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            var w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            w = 1f / w;
            return new Vector3(x * w, y * w, z * w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        public Plane TransformPlane(Plane plane)
        {
            var ittrans = inverse;
            var x = plane.normal.x;
            var y = plane.normal.y;
            var z = plane.normal.z;
            var w = plane.distance;
            var xx = ittrans.m00 * x + ittrans.m10 * y + ittrans.m20 * z + ittrans.m30 * w;
            var yy = ittrans.m01 * x + ittrans.m11 * y + ittrans.m21 * z + ittrans.m31 * w;
            var zz = ittrans.m02 * x + ittrans.m12 * y + ittrans.m22 * z + ittrans.m32 * w;
            var ww = ittrans.m03 * x + ittrans.m13 * y + ittrans.m23 * z + ittrans.m33 * w;
            return new Plane(new Vector3(xx, yy, zz), ww);
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            var res = new Matrix4x4();
            for (var r = 0; r < 4; r++)
            {
                for (var c = 0; c < 4; c++)
                {
                    res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
                }
            }
            return res;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            return new Vector4(
                lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w,
                lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w,
                lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w,
                lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w);
        }

        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
            => lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1) && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);

        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

        public static Matrix4x4 Translate(Vector3 vector)
        {
            var m = identity;
            m.m03 = vector.x;
            m.m13 = vector.y;
            m.m23 = vector.z;
            return m;
        }

        public static Matrix4x4 Scale(Vector3 vector)
        {
            var m = identity;
            m.m00 = vector.x;
            m.m11 = vector.y;
            m.m22 = vector.z;
            return m;
        }

        public static Matrix4x4 Rotate(Quaternion q)
        {
            var x = q.x * 2f;
            var y = q.y * 2f;
            var z = q.z * 2f;
            var xx = q.x * x;
            var yy = q.y * y;
            var zz = q.z * z;
            var xy = q.x * y;
            var xz = q.x * z;
            var yz = q.y * z;
            var wx = q.w * x;
            var wy = q.w * y;
            var wz = q.w * z;
            var m = identity;
            m.m00 = 1f - (yy + zz); m.m01 = xy - wz; m.m02 = xz + wy;
            m.m10 = xy + wz; m.m11 = 1f - (xx + zz); m.m12 = yz - wx;
            m.m20 = xz - wy; m.m21 = yz + wx; m.m22 = 1f - (xx + yy);
            return m;
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            return m;
        }

        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) => this = TRS(pos, q, s);

        public static bool ValidTRS(Matrix4x4 m)
            => m.m30 == 0f && m.m31 == 0f && m.m32 == 0f && m.m33 == 1f && Math.Abs(m.determinant) > 1e-12f;

        public bool ValidTRS() => ValidTRS(this);

        public Matrix4x4 transpose => Transpose(this);

        public static Matrix4x4 Transpose(Matrix4x4 m)
        {
            var res = new Matrix4x4();
            for (var r = 0; r < 4; r++)
            {
                for (var c = 0; c < 4; c++)
                {
                    res[r, c] = m[c, r];
                }
            }
            return res;
        }

        public float determinant => Determinant(this);

        public static float Determinant(Matrix4x4 m)
        {
            var a = m;
            var s0 = a.m00 * a.m11 - a.m10 * a.m01;
            var s1 = a.m00 * a.m12 - a.m10 * a.m02;
            var s2 = a.m00 * a.m13 - a.m10 * a.m03;
            var s3 = a.m01 * a.m12 - a.m11 * a.m02;
            var s4 = a.m01 * a.m13 - a.m11 * a.m03;
            var s5 = a.m02 * a.m13 - a.m12 * a.m03;
            var c5 = a.m22 * a.m33 - a.m32 * a.m23;
            var c4 = a.m21 * a.m33 - a.m31 * a.m23;
            var c3 = a.m21 * a.m32 - a.m31 * a.m22;
            var c2 = a.m20 * a.m33 - a.m30 * a.m23;
            var c1 = a.m20 * a.m32 - a.m30 * a.m22;
            var c0 = a.m20 * a.m31 - a.m30 * a.m21;
            return s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
        }

        public Matrix4x4 inverse => Inverse(this);

        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            var a = m;
            var s0 = a.m00 * a.m11 - a.m10 * a.m01;
            var s1 = a.m00 * a.m12 - a.m10 * a.m02;
            var s2 = a.m00 * a.m13 - a.m10 * a.m03;
            var s3 = a.m01 * a.m12 - a.m11 * a.m02;
            var s4 = a.m01 * a.m13 - a.m11 * a.m03;
            var s5 = a.m02 * a.m13 - a.m12 * a.m03;
            var c5 = a.m22 * a.m33 - a.m32 * a.m23;
            var c4 = a.m21 * a.m33 - a.m31 * a.m23;
            var c3 = a.m21 * a.m32 - a.m31 * a.m22;
            var c2 = a.m20 * a.m33 - a.m30 * a.m23;
            var c1 = a.m20 * a.m32 - a.m30 * a.m22;
            var c0 = a.m20 * a.m31 - a.m30 * a.m21;
            var det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            if (Math.Abs(det) < 1e-30f) return zero;
            var invdet = 1f / det;
            var b = new Matrix4x4();
            b.m00 = (a.m11 * c5 - a.m12 * c4 + a.m13 * c3) * invdet;
            b.m01 = (-a.m01 * c5 + a.m02 * c4 - a.m03 * c3) * invdet;
            b.m02 = (a.m31 * s5 - a.m32 * s4 + a.m33 * s3) * invdet;
            b.m03 = (-a.m21 * s5 + a.m22 * s4 - a.m23 * s3) * invdet;
            b.m10 = (-a.m10 * c5 + a.m12 * c2 - a.m13 * c1) * invdet;
            b.m11 = (a.m00 * c5 - a.m02 * c2 + a.m03 * c1) * invdet;
            b.m12 = (-a.m30 * s5 + a.m32 * s2 - a.m33 * s1) * invdet;
            b.m13 = (a.m20 * s5 - a.m22 * s2 + a.m23 * s1) * invdet;
            b.m20 = (a.m10 * c4 - a.m11 * c2 + a.m13 * c0) * invdet;
            b.m21 = (-a.m00 * c4 + a.m01 * c2 - a.m03 * c0) * invdet;
            b.m22 = (a.m30 * s4 - a.m31 * s2 + a.m33 * s0) * invdet;
            b.m23 = (-a.m20 * s4 + a.m21 * s2 - a.m23 * s0) * invdet;
            b.m30 = (-a.m10 * c3 + a.m11 * c1 - a.m12 * c0) * invdet;
            b.m31 = (a.m00 * c3 - a.m01 * c1 + a.m02 * c0) * invdet;
            b.m32 = (-a.m30 * s3 + a.m31 * s1 - a.m32 * s0) * invdet;
            b.m33 = (a.m20 * s3 - a.m21 * s1 + a.m22 * s0) * invdet;
            return b;
        }

        public static bool Inverse3DAffine(Matrix4x4 input, ref Matrix4x4 result)
        {
            if (Math.Abs(input.determinant) < 1e-30f)
            {
                result = zero;
                return false;
            }
            result = Inverse(input);
            return true;
        }

        public Vector3 lossyScale => new Vector3(((Vector3)GetColumn(0)).magnitude * (determinant < 0f ? -1f : 1f), ((Vector3)GetColumn(1)).magnitude, ((Vector3)GetColumn(2)).magnitude);

        public Quaternion rotation
        {
            get
            {
                var c0 = ((Vector3)GetColumn(0)).normalized;
                var c1 = ((Vector3)GetColumn(1)).normalized;
                var c2 = ((Vector3)GetColumn(2)).normalized;
                if (determinant < 0f) c0 = -c0;
                return Quaternion.FromMatrix(c0.x, c1.x, c2.x, c0.y, c1.y, c2.y, c0.z, c1.z, c2.z);
            }
        }

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            var m = identity;
            m.m00 = 2f / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m22 = -2f / (zFar - zNear);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            return m;
        }

        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            var f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            var m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (zFar + zNear) / (zNear - zFar);
            m.m23 = 2f * zFar * zNear / (zNear - zFar);
            m.m32 = -1f;
            return m;
        }

        public static Matrix4x4 Frustum(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            var m = new Matrix4x4();
            m.m00 = 2f * zNear / (right - left);
            m.m02 = (right + left) / (right - left);
            m.m11 = 2f * zNear / (top - bottom);
            m.m12 = (top + bottom) / (top - bottom);
            m.m22 = -(zFar + zNear) / (zFar - zNear);
            m.m23 = -2f * zFar * zNear / (zFar - zNear);
            m.m32 = -1f;
            return m;
        }

        public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
        {
            var rot = Quaternion.LookRotation(to - from, up);
            return TRS(from, rot, Vector3.one);
        }

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
        public bool Equals(Matrix4x4 other)
            => GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1)) && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
        public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            var sb = new System.Text.StringBuilder();
            for (var r = 0; r < 4; r++)
            {
                sb.Append(this[r, 0].ToString(format, formatProvider)).Append('\t')
                    .Append(this[r, 1].ToString(format, formatProvider)).Append('\t')
                    .Append(this[r, 2].ToString(format, formatProvider)).Append('\t')
                    .Append(this[r, 3].ToString(format, formatProvider)).Append('\n');
            }
            return sb.ToString();
        }
    }
}
