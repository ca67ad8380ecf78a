using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// In-place edits of the frame matrices the flexible-part meshers build.
    /// </summary>
    public static class MatrixUtility
    {
        /// <summary>
        /// Applies a rotation of angle radians about the X axis after the matrix's own transform.
        /// </summary>
        public static void RotateX(ref Matrix4x4 matrix, float angle)
        {
            var cos = Mathf.Cos(angle);
            var sin = Mathf.Sin(angle);
            var rotation = Matrix4x4.identity;
            rotation[1, 1] = cos;
            rotation[1, 2] = -sin;
            rotation[2, 1] = sin;
            rotation[2, 2] = cos;
            matrix = rotation * matrix;
        }

        /// <summary>
        /// Replaces the translation part of the matrix.
        /// </summary>
        public static void SetTrans(ref Matrix4x4 matrix, Vector3 translation)
        {
            matrix[0, 3] = translation.x;
            matrix[1, 3] = translation.y;
            matrix[2, 3] = translation.z;
        }
    }
}
