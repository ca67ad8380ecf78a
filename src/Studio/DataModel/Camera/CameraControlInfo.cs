using System.Globalization;
using UnityEngine;

namespace Studio.DataModel.Camera
{
    /// <summary>
    /// An orbit camera pose: the target point, the yaw (Theta) and pitch (Fai) in radians around
    /// it, the distance to it, and the orthographic settings. Its text form (WriteToString, read
    /// back by the string constructor) holds no ',' or '?', so it can sit inside the recent-files
    /// list.
    /// </summary>
    public class CameraControlInfo
    {
        private const char k_Separator = ';';

        public Vector3 TargetPos;
        public float Theta;
        public float Fai = -0.7f;
        public float ZoomDistance = 400f;

        /// <summary>
        /// The last drag step (x turns yaw, y pitch, in degrees), used while updating the pose.
        /// </summary>
        public Vector3 F0Dir;

        public bool IsChanged;
        public bool IsAllowRotation = true;
        public bool IsOrthographicMode;
        public float OrthographicScale = 1f;
        public float NormalizedOrthoScale = 1f;
        public float RotationForModelX;
        public float RotationForModelY;
        public float RotationForModelZ;

        public CameraControlInfo()
        {
        }

        public CameraControlInfo(CameraControlInfo other)
        {
            TargetPos = other.TargetPos;
            Theta = other.Theta;
            Fai = other.Fai;
            ZoomDistance = other.ZoomDistance;
            F0Dir = other.F0Dir;
            IsChanged = other.IsChanged;
            IsAllowRotation = other.IsAllowRotation;
            IsOrthographicMode = other.IsOrthographicMode;
            OrthographicScale = other.OrthographicScale;
            NormalizedOrthoScale = other.NormalizedOrthoScale;
            RotationForModelX = other.RotationForModelX;
            RotationForModelY = other.RotationForModelY;
            RotationForModelZ = other.RotationForModelZ;
        }

        /// <summary>
        /// Reads the text of WriteToString. Values missing at the end keep their defaults.
        /// </summary>
        public CameraControlInfo(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var values = text.Split(k_Separator);
            float F(int i, float fallback) => i < values.Length && float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
            bool B(int i, bool fallback) => i < values.Length && bool.TryParse(values[i], out var v) ? v : fallback;

            TargetPos = new Vector3(F(0, 0f), F(1, 0f), F(2, 0f));
            Theta = F(3, Theta);
            Fai = F(4, Fai);
            ZoomDistance = F(5, ZoomDistance);
            IsOrthographicMode = B(6, IsOrthographicMode);
            OrthographicScale = F(7, OrthographicScale);
            NormalizedOrthoScale = F(8, NormalizedOrthoScale);
            RotationForModelX = F(9, RotationForModelX);
            RotationForModelY = F(10, RotationForModelY);
            RotationForModelZ = F(11, RotationForModelZ);
            IsAllowRotation = B(12, IsAllowRotation);
        }

        public string WriteToString()
        {
            string F(float v) => v.ToString("R", CultureInfo.InvariantCulture);
            return string.Join(k_Separator.ToString(),
                F(TargetPos.x), F(TargetPos.y), F(TargetPos.z),
                F(Theta), F(Fai), F(ZoomDistance),
                IsOrthographicMode.ToString(), F(OrthographicScale), F(NormalizedOrthoScale),
                F(RotationForModelX), F(RotationForModelY), F(RotationForModelZ),
                IsAllowRotation.ToString());
        }

        public override string ToString()
        {
            return WriteToString();
        }

        /// <summary>
        /// The camera's rotation for this pose (yaw Theta, pitch Fai), with the given extra angles
        /// in degrees added.
        /// </summary>
        public Quaternion GetRotation(float extraX, float extraY, float extraZ)
        {
            return Quaternion.Euler(-Fai * Mathf.Rad2Deg + extraX, Theta * Mathf.Rad2Deg + extraY, extraZ);
        }

        /// <summary>
        /// Where the camera stands: ZoomDistance from the target along the rotated forward axis.
        /// </summary>
        public Vector3 GetCameraPosition(Quaternion rotation)
        {
            return TargetPos + rotation * (Vector3.forward * ZoomDistance);
        }
    }
}
