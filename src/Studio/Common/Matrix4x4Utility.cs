/*
 * Helpers for affine 4x4 transform matrices: rotating in place, composing with a forced affine
 * bottom row, rounded multiplication, and splitting a matrix into translation, rotation and scale.
 * GetTRS relies on GetTRSS, which normalizes the homogeneous row, strips the translation and hands
 * the linear part to QRDecomposition. QRDecomposition builds three Householder reflections from
 * GetLowerMatrix and GetHouseholderTransformation to factor the matrix into an orthogonal q and an
 * upper-triangular scale/shear r. Failures come back as a false return, not as an exception.
 */
using UnityEngine;

namespace Studio.Common
{
    public static class Matrix4x4Utility
    {
        /// <summary>
        /// Rotates the matrix relative to the object's indigenous axis.
        /// The rotation center remains the reference.
        /// </summary>
        public static Matrix4x4 Rotate(Matrix4x4 m1, Vector3 axis, float degree)
        {
            var copy = Copy(m1);
            // The translation column is saved and cleared so the rotation only turns the 3x3 part,
            // then restored, so the position does not change.
            var translation = new Vector3(copy.m03, copy.m13, copy.m23);
            copy.m03 = copy.m13 = copy.m23 = 0;
            // The rotation multiplies from the left, so axis is read in the same frame as the
            // matrix's columns; degree is in degrees, as Quaternion.AngleAxis takes it.
            copy = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(degree, axis), Vector3.one) * copy;
            copy.m03 = translation.x;
            copy.m13 = translation.y;
            copy.m23 = translation.z;
            return copy;
        }
        
        public static Matrix4x4 Copy(Matrix4x4 m1)
        {
            var result = new Matrix4x4()
            {
                m00 = m1.m00, m01 = m1.m01, m02 = m1.m02, m03 = m1.m03,
                m10 = m1.m10, m11 = m1.m11, m12 = m1.m12, m13 = m1.m13,
                m20 = m1.m20, m21 = m1.m21, m22 = m1.m22, m23 = m1.m23,
                m30 = m1.m30, m31 = m1.m31, m32 = m1.m32, m33 = m1.m33,
            };
            
            return result;
        }

        /// <summary>
        /// Computes m1 * m2 for affine matrices: the 3x3 parts are multiplied, the translation is
        /// m2's translation carried through m1, and the bottom row is forced to 0,0,0,1, so
        /// projective values in either input are ignored.
        /// </summary>
        public static void CombineMatrix(ref Matrix4x4 result, ref Matrix4x4 m1, ref Matrix4x4 m2)
        {
            result.m00 = m1.m00 * m2.m00 + m1.m01 * m2.m10 + m1.m02 * m2.m20;
            result.m01 = m1.m00 * m2.m01 + m1.m01 * m2.m11 + m1.m02 * m2.m21;
            result.m02 = m1.m00 * m2.m02 + m1.m01 * m2.m12 + m1.m02 * m2.m22;

            result.m10 = m1.m10 * m2.m00 + m1.m11 * m2.m10 + m1.m12 * m2.m20;
            result.m11 = m1.m10 * m2.m01 + m1.m11 * m2.m11 + m1.m12 * m2.m21;
            result.m12 = m1.m10 * m2.m02 + m1.m11 * m2.m12 + m1.m12 * m2.m22;

            result.m20 = m1.m20 * m2.m00 + m1.m21 * m2.m10 + m1.m22 * m2.m20;
            result.m21 = m1.m20 * m2.m01 + m1.m21 * m2.m11 + m1.m22 * m2.m21;
            result.m22 = m1.m20 * m2.m02 + m1.m21 * m2.m12 + m1.m22 * m2.m22;

            var m2Translation = new Vector3(m2.m03, m2.m13, m2.m23);
            // If m1 translates by (1,0,0) and m2 by (0,2,0), both with identity rotation, the
            // combined translation is (1,2,0).
            var m1Multiply = m1.MultiplyPoint3x4(m2Translation);
            
            result.m30 = 0;
            result.m31 = 0;
            result.m32 = 0;
            result.m33 = 1;
            result.m03 = m1Multiply.x;
            result.m13 = m1Multiply.y;
            result.m23 = m1Multiply.z;
        }

        public static Matrix4x4 CombineMatrix(Matrix4x4 m1, Matrix4x4 m2)
        {
            Matrix4x4 result;
            
            result.m00 = m1.m00 * m2.m00 + m1.m01 * m2.m10 + m1.m02 * m2.m20;
            result.m01 = m1.m00 * m2.m01 + m1.m01 * m2.m11 + m1.m02 * m2.m21;
            result.m02 = m1.m00 * m2.m02 + m1.m01 * m2.m12 + m1.m02 * m2.m22;

            result.m10 = m1.m10 * m2.m00 + m1.m11 * m2.m10 + m1.m12 * m2.m20;
            result.m11 = m1.m10 * m2.m01 + m1.m11 * m2.m11 + m1.m12 * m2.m21;
            result.m12 = m1.m10 * m2.m02 + m1.m11 * m2.m12 + m1.m12 * m2.m22;

            result.m20 = m1.m20 * m2.m00 + m1.m21 * m2.m10 + m1.m22 * m2.m20;
            result.m21 = m1.m20 * m2.m01 + m1.m21 * m2.m11 + m1.m22 * m2.m21;
            result.m22 = m1.m20 * m2.m02 + m1.m21 * m2.m12 + m1.m22 * m2.m22;

            var m2Translation = new Vector3(m2.m03, m2.m13, m2.m23);
            var m1Multiply = m1.MultiplyPoint3x4(m2Translation);
            
            result.m30 = 0;
            result.m31 = 0;
            result.m32 = 0;
            result.m33 = 1;
            result.m03 = m1Multiply.x;
            result.m13 = m1Multiply.y;
            result.m23 = m1Multiply.z;

            return result;
        }

        /// <summary>
        /// Full 4x4 product, bottom rows included, with each entry rounded to a multiple of
        /// 10^-decimalPlaces. For 6 places, a sum of 0.49999996 becomes Round(499999.96) * 1e-6 =
        /// 0.5.
        /// </summary>
        public static Matrix4x4 MultiplyMatrixWithRound(Matrix4x4 m1, Matrix4x4 m2, int decimalPlaces = 6)
        {
            Matrix4x4 result = new Matrix4x4();
            
            // Perform matrix multiplication as usual
            double roundingFactor = System.Math.Pow(10, -decimalPlaces);
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += m1[row, k] * m2[k, col];
                    }

                    result[row, col] = (float)Math.RoundDouble(sum, roundingFactor);
                }
            }

            return result;
        }

        /// <summary>
        /// Column 2 is taken as forward and column 1 as up. LookRotation normalizes both, so
        /// scaling these columns does not change the result, and column 0 is not read.
        /// </summary>
        public static Quaternion GetQuaternionFromTransformMatrix(this Matrix4x4 m)
        {
            return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
        }
        
        /// <summary>
        /// Splits m into translation t, rotation r and an upper-triangular scaleShear whose product
        /// with the rotation gives the 3x3 part. The outputs are preset, so every false return
        /// leaves defined values.
        /// </summary>
        public static bool GetTRSS(Matrix4x4 m, out Vector3 t, out Quaternion r, out Matrix4x4 scaleShear)
        {
            t = Vector3.zero;
            r = Quaternion.identity;
            scaleShear = Matrix4x4.identity;
            
            // A nonzero entry here means a projective matrix, which has no TRS form.
            for (int i = 0; i < 3; i++)
            {
                if (m[3, i] != 0.0f)
                {
                    return false;
                }
            }
            
            if (m[3, 3] == 0.0f)
            {
                return false;
            }

            // Normalize the matrix.
            if (m[3, 3] != 1.0f)
            {
                // Dividing by m33 makes it 1; for example, m33 = 2 with m03 = 4 gives a
                // translation of 2. m is the caller's struct passed by value, so the caller's
                // matrix is unchanged.
                var inversedValue = 1.0f / m[3, 3];
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                    {
                        m[i, j] *= inversedValue;
                    }
                }
            }

            // Translate component
            t = m.GetColumn(3);
            // GetColumn(3) drops w for t. Clearing the column and resetting m33 leaves only the
            // linear part for the QR step.
            m.SetColumn(3, Vector4.zero);
            m[3, 3] = 1.0f;

            // QR decomposition
            if (!QRDecomposition(m, out var q, out scaleShear))
            {
                // On this failure t still holds the translation found above.
                return false;
            }
            
            // Rotation component
            r = GetQuaternionFromTransformMatrix(q);
            return true;
        }
        
        /// <summary>
        /// Only the diagonal of scaleShear becomes the scale, so any shear in its upper entries is
        /// dropped; s stays (1,1,1) on failure.
        /// </summary>
        public static bool GetTRS(Matrix4x4 m, out Vector3 t, out Quaternion r, out Vector3 s)
        {
            t = Vector3.zero;
            r = Quaternion.identity;
            s = Vector3.one;

            if (!GetTRSS(m, out t, out r, out var scaleShear)) 
            {
                return false;
            }
            
            // Scale component
            s.x = scaleShear[0, 0];
            s.y = scaleShear[1, 1];
            s.z = scaleShear[2, 2];

            return true;
        }

        public static bool QRDecomposition(Matrix4x4 m, out Matrix4x4 q, out Matrix4x4 r)
        {
            Matrix4x4[] transformations = new Matrix4x4[3];
            Matrix4x4 a_k = m;
            
            try
            {
                for (int k = 0; k < 3; k++)
                {
                    // GetLowerMatrix hides the rows and columns already reduced, so column k has
                    // zeros above index k and this step's reflection leaves those indices alone.
                    a_k = GetLowerMatrix(a_k, k);
                    
                    // Calculate v_k
                    var A_k = a_k.GetColumn(k);
                    float magnitudeA_k = A_k.magnitude;
                    
                    // e_k vector.
                    Vector4 E_k = Vector4.zero;
                    // Reflecting along A_k - E_k maps the column onto its length at index k. For
                    // column (3,4,0,0) at k = 0, E_k is (5,0,0,0) and the reflection yields
                    // (5,0,0,0).
                    E_k[k] = magnitudeA_k;

                    // Equal to v_k / ||v_k|| 
                    var subtractResult = A_k - E_k;
                    // If the column already lies on the axis, the difference is zero, and a zero
                    // v_k makes the reflection the identity.
                    var v_k = subtractResult.normalized;
                    
                    // Calculate Qk
                    transformations[k] = GetHouseholderTransformation(v_k);

                    // new A_k = Qk * old A_k
                    a_k = transformations[k] * a_k;
                }
                
                // Acquire Q
                q = transformations[0];
                // Accumulating on the left gives H2 * H1 * H0, which is Q transposed. r = q * m is
                // then upper triangular, and q.transpose is Q itself, so m = q * r.
                for (var i = 1; i < 3; i++)
                {
                    q = transformations[i] * q;
                }

                // Calculate R
                r = q * m;
                
                // Calculate Q transpose
                q = q.transpose;

                // Negating a 3x3 block flips its determinant, which turns q into a proper
                // rotation. r's block is negated with it, so the product of the two blocks is
                // unchanged.
                if (q.determinant < 0f)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        for (var j = 0; j < 3; j++)
                        {
                            q[i, j] = -q[i, j];
                            r[i, j] = -r[i, j];
                        }
                    }
                }
            }
            catch
            {
                q = Matrix4x4.identity;
                r = Matrix4x4.identity;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies rows and columns k..3 and fills the rest from identity; for k = 1, row 0 and
        /// column 0 become (1,0,0,0).
        /// </summary>
        private static Matrix4x4 GetLowerMatrix(Matrix4x4 x, int k)
        {
            Matrix4x4 result = Matrix4x4.identity;
            for (int i = k; i < 4; i++)
            {
                for (int j = k; j < 4; j++)
                {
                    result[i, j] = x[i, j];
                }
            }

            return result;
        }

        /// <summary>
        /// Builds I - 2uu^T, which reflects across the plane orthogonal to a unit-length u and is
        /// the identity when u is zero.
        /// </summary>
        private static Matrix4x4 GetHouseholderTransformation(Vector4 u)
        {
            Matrix4x4 result = Matrix4x4.identity;
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    result[i, j] -= 2 * u[i] * u[j];
                }
            }

            return result;
        }
        
        public static string ToStringMatrix4x4(Matrix4x4 matrix)
        {
            return $"{matrix.m00},{matrix.m01},{matrix.m02},{matrix.m03}\n{matrix.m10},{matrix.m11},{matrix.m12},{matrix.m13}\n{matrix.m20},{matrix.m21},{matrix.m22},{matrix.m23}\n{matrix.m30},{matrix.m31},{matrix.m32},{matrix.m33}";
        }
    }
}
