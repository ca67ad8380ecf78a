/*
 * Estimates the on-page size of a part's preview image and the orthographic camera size for it.
 * The part overload builds a camera setup from the model's bounds and a preview angle, asks the
 * render-texture world for the part's screen rect at unit scale, and multiplies that by the
 * document height. The other two methods use fixed weights on the bound axes instead of rendering.
 */
using global::Script.Services;
using UnityEngine;

namespace Ins_StyleHelper
{
    public class PreviewTexture
    {
        public static Vector2 CalculateTextureSize(LDrawPart part, float scale)
        {
            var model = part.Model;
            var controlInfo = new Studio.DataModel.Camera.CameraControlInfo();
        
            // The bounds are padded by 4 on every axis before the diagonal is measured for the
            // zoom distance.
            var modelSize = model.Bounds.size + new Vector3(4, 4, 4);

            // A non-zero angle stored in the model's part info takes priority; otherwise the
            // per-part custom preview angle is looked up by part name. Angles arrive in degrees
            // and are stored in radians.
            if (model.PartInfo != null && model.PartInfo.RenderAngleOffset != Vector3.zero)
            {
                controlInfo.RotationForModelX = model.PartInfo.RenderAngleOffset.x * Mathf.Deg2Rad;
                controlInfo.RotationForModelY = model.PartInfo.RenderAngleOffset.y * Mathf.Deg2Rad;
                controlInfo.RotationForModelZ = model.PartInfo.RenderAngleOffset.z * Mathf.Deg2Rad;
            }
            else
            {
                var customAngleOffset = PartInfoService.Instance.GetCustomPreviewAngleFromLDrawItemNo(part.PartName);

                controlInfo.RotationForModelX = customAngleOffset.RenderAngleOffset.x * Mathf.Deg2Rad;
                controlInfo.RotationForModelY = customAngleOffset.RenderAngleOffset.y * Mathf.Deg2Rad;
                controlInfo.RotationForModelZ = customAngleOffset.RenderAngleOffset.z * Mathf.Deg2Rad;
            }
            
            controlInfo.TargetPos = model.Bounds.center;
            // The camera stays at least 100 away, or ten times the padded diagonal when that is
            // larger.
            controlInfo.ZoomDistance = Mathf.Max(100f, modelSize.magnitude * 10f);
            // Divides inversely by scale: scale 2 gives 275, and a zero scale gives infinity.
            controlInfo.OrthographicScale = 550f / scale;

            // 요청이 들어와서 렌더 사이즈에 비례해 크기값을 지정함
            var renderSize = Ins_InsData.Current.DocumentHeight;
            
            var rect = Ins_RenderTextureWorldExtension.Current.GetScreenRectForPart(part, controlInfo, 1);
            return rect.size * renderSize;
        }

        public static Vector2 CalculateTextureSize(Vector3 size, float scale)
        {
            // Applies fixed weights to width and depth, plus height for y. For a 10×10×10 box at
            // scale 1 this gives 12.5 by 13.7, and each side is at least 2.
            var x = System.Math.Max((size.x * 0.85f + size.z * 0.4f) * scale, 2f);
            var y = System.Math.Max((size.x * 0.35f + size.z * 0.42f + size.y * 0.6f) * scale,
                2f);

            return new Vector2(x, y);
        }

        public static float CalculateCameraOrthographicSize(LDrawPart part, float orthographicScale = 1f)
        {
            var boundSize = part.Model.Bounds.size;
            // For a 10×10×10 bound with orthographicScale 1, this gives 3.5 + 3.5 + 5 = 12.
            return (boundSize.x * 0.35f + boundSize.z * 0.35f + boundSize.y *
                    0.5f) /
                orthographicScale;
        }
    }
}
