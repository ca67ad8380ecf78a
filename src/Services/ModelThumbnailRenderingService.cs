/*
 * Renders a file's active model into a screen-sized render texture and stores the encoded PNG
 * bytes as that file's thumbnail. When a viewport is open, its raycast camera and a snapshot of
 * its orbit control are passed to the renderer so the thumbnail follows the current view. Its
 * bounding-box drawer is turned off for the render and turned back on afterwards.
 */
using UnityEngine;

namespace Services
{
    public class ModelThumbnailRenderingService : IModelThumbnailRenderingService
    {
        private readonly ViewportsManager _viewportsManager;

        public ModelThumbnailRenderingService(ViewportsManager viewportsManager)
        {
            _viewportsManager = viewportsManager;
        }

        public void GenerateThumbnail(LDrawFile targetFile)
        {
            Camera camera = null;

            if (_viewportsManager.CurrentViewport != null)
            {
                camera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera;
                // The box is hidden before rendering so its outline does not show up in the
                // thumbnail.
                _viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;
            }

            var renderTexture = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);
            targetFile.ActiveModel.IsSubModel = true;
            Studio.DataModel.Camera.CameraControlInfo cameraControlInfo = null;

            if (_viewportsManager.CurrentViewport != null)
            {
                cameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo();
                _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraControlInfo);
            }

            var buffer = RenderTextureWorld.Current.RenderToTextureAndEncodeToPng(targetFile.ActiveModel, renderTexture, false, cameraControlInfo, camera);
            targetFile.ThumbnailBytes = buffer;

            // The texture is released as soon as the PNG bytes have been stored on the file.
            renderTexture.Release();

            if (_viewportsManager.CurrentViewport != null)
            {
                _viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
            }
        }
    }
}
