/*
 * Renders LDraw models, single parts or another camera's view into textures and PNG bytes through
 * its own camera. That camera stays disabled except while a render method is running. Part renders
 * put the geometry at an x offset of -200000, away from the main world, and frame it from the
 * model bounds. The geometry is drawn either by queuing meshes with Graphics.DrawMesh or by
 * instantiating a prefab that draws the part. Both part paths hold a static lock while geometry
 * exists and the camera renders. DivideAndMergeRender splits any texture larger than the screen or
 * 2048 pixels into overlapping tiles and stitches them together.
 */
using System;
using System.Linq;
using Script;
using Script.LDrawFiles;
using Script.Services;
using Services.LDraw;
using Studio.DataModel.Camera;
using Studio.DataModel.Info;
using Studio.Presentation.Utility;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Zenject;
using Object = System.Object;

public class RenderTextureWorld : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares it. Both part-rendering paths lock it from when the
    /// geometry is created until the camera has rendered it.
    /// </summary>
    public static readonly Object SyncRoot = new Object();
    /// <summary>
    /// Assigned in Start, so it is null until an instance has started. The last instance to start
    /// replaces any earlier one.
    /// </summary>
    public static RenderTextureWorld Current { get; private set; }

    [SerializeField] private Camera _camera;

    public Camera Camera => _camera;

    private GameObject _partGameObject;
    private GameObject _partPrefab;
    private GameObject _partPrefabForRender;
    private Ins_DrawableElement _de;

    private ILoadedFileService _loadedFileService;
    private Studio.Presentation.Services.IBrickMaterialService _brickMaterialService;
    private ILDrawModelMeshService _meshService;

    /// <summary>
    /// Filled in by Zenject injection. DrawMesh needs the material and mesh services, and the
    /// useSameScale path needs the loaded file service.
    /// </summary>
    [Inject]
    public void Init(
        ILoadedFileService loadedFileService,
        Studio.Presentation.Services.IBrickMaterialService brickMaterialService,
        ILDrawModelMeshService meshService)
    {
        _loadedFileService = loadedFileService;
        _brickMaterialService = brickMaterialService;
        _meshService = meshService;
    }

    private void Start()
    {
        Current = this;
        SetupCamera();
    }

    private void SetupCamera()
    {
        // Disabled so the camera renders only on an explicit Camera.Render. Each render method
        // enables it for its work and disables it again.
        Camera.enabled = false;
    }

    private void RenderToRenderTexture(LDrawModel model, Studio.DataModel.Camera.CameraControlInfo cameraInfo, RenderTexture renderTexture, bool drawEdge)
    {
        // Wraps a bare model in a temporary part so the part overload can draw it. A new
        // LDrawPart's ColorCode becomes the draw color.
        var part = new LDrawPart()
        {
            Model = model,
            PartName = model.FileName,
        };
        RenderToRenderTexture(part, cameraInfo, renderTexture, drawEdge);
    }

    /// <summary>
    /// Queues face, edge and colored-face draws for this camera only, all at combinedMatrix. It
    /// then draws the dividing-vertex sub-parts and, for models rendered as sub-models, recurses
    /// into each child part with the child's transform multiplied onto the parent matrix.
    /// </summary>
    private void DrawMesh(LDrawPart part, int colorCode, Matrix4x4 combinedMatrix, bool drawEdge)
    {
        var brickMaterialService = _brickMaterialService;
        var matParameter = new Studio.Presentation.World.BrickMaterialParameters()
        {
            State = Studio.Presentation.World.DrawableElementState.Normal,
            ColorCode = colorCode,
            IsString = part.Model.IsModelForGeneratedString,
            ExistsInWorld = false,
            HasFace = true,
            HasColoredFace = true,
            HasEdge = drawEdge,
        };
        // If the lookup fails, the error is logged and neither this part nor its children are
        // drawn. The message reports part.ColorCode, which can differ from the requested
        // colorCode.
        if (!brickMaterialService.TryGetBrickMaterials(ref matParameter, out var materials))
        {
            Debug.LogException(new Exception($"Failed to get materials for part: {part.PartName}, color: {part.ColorCode}"));
            return;
        }

        var meshSet = _meshService.GetMeshSetForModel(part.Model);
        if (meshSet.FaceMesh != null)
        {
            Graphics.DrawMesh(meshSet.FaceMesh, combinedMatrix, materials.MaterialForFace, 0, Camera);
        }

        if (drawEdge && meshSet.EdgeMesh != null)
        {
            Graphics.DrawMesh(meshSet.EdgeMesh, combinedMatrix, materials.MaterialForEdge, 0, Camera);
        }

        if (meshSet.ColoredFaceMesh != null)
        {
            Graphics.DrawMesh(meshSet.ColoredFaceMesh, combinedMatrix, materials.MaterialForColoredFace, 0, Camera);
        }

        // These sub-parts reuse the parent's matrix and materials, so they are drawn in the same
        // place and color as the parent.
        if (part.Model.subPartsForDividingVertex != null)
        {
            foreach (var subPart in part.Model.subPartsForDividingVertex)
            {
                var subMeshSet = _meshService.GetMeshSetForModel(subPart.Model);
                if (subMeshSet.FaceMesh != null)
                {
                    Graphics.DrawMesh(subMeshSet.FaceMesh, combinedMatrix, materials.MaterialForFace, 0, Camera);
                }

                if (drawEdge && subMeshSet.EdgeMesh != null)
                {
                    Graphics.DrawMesh(subMeshSet.EdgeMesh, combinedMatrix, materials.MaterialForEdge, 0, Camera);
                }

                if (subMeshSet.ColoredFaceMesh != null)
                {
                    Graphics.DrawMesh(subMeshSet.ColoredFaceMesh, combinedMatrix, materials.MaterialForColoredFace, 0, Camera);
                }
            }
        }

        if (part.Model.IsRenderedAsSubModel)
        {
            foreach (var steps in part.Model.Steps)
            {
                foreach (var primitive in steps.SubPrimitives)
                {
                    var subPart = primitive as LDrawPart;
                    if (subPart != null)
                    {
                        // A child using the sub-model colour code is drawn in the parent's colour;
                        // the child itself keeps the code.
                        int subPartColorCode = subPart.ColorCode == LDrawColor.MainColorCode ? colorCode : subPart.ColorCode;

                        // Matrices compose through the recursion, so a grandchild is drawn at
                        // parent * child * grandchild transform.
                        DrawMesh(subPart, subPartColorCode, combinedMatrix * subPart.TransformMatrix, drawEdge);
                    }
                }
            }
        }
    }

    private void RenderToRenderTexture(
        LDrawPart part,
        CameraControlInfo cameraInfo,
        RenderTexture renderTexture,
        bool drawEdge)
    {
        // A null part, or a part without a model, returns before the camera is enabled or moved.
        if (part?.Model == null) return;

        Camera.enabled = true;

        lock (SyncRoot)
        {
            // 외부 GameWorld에서 벗어난 곳에 파츠 그리도록
            var partWorldOffset = new Vector3(-200000, 0, 0);

            // Graphics.DrawMesh only queues the draws. The Camera.Render below consumes them,
            // which is why both happen inside the same lock.
            DrawMesh(part, part.ColorCode, Matrix4x4.TRS(partWorldOffset, Quaternion.identity, Vector3.one), drawEdge);

            var size = part.Model.Bounds.size;
            var center = part.Model.Bounds.center;

            // Without camera info, the zoom is 1.2 times the bounds diagonal, never below 0.6. For
            // example, bounds of 1 by 2 by 2 have a diagonal of 3, giving a zoom of 3.6.
            if (cameraInfo == null)
            {
                cameraInfo = new Studio.DataModel.Camera.CameraControlInfo()
                {
                    ZoomDistance = Mathf.Max(0.6f, size.magnitude * 1.2f),
                };
            }

            // TargetPos is overwritten even on caller-supplied info. It aims at the bounds center
            // moved by the same offset as the geometry.
            cameraInfo.TargetPos = center + partWorldOffset;

            CameraInfoUtility.UpdateCameraTransform(cameraInfo, Camera.transform, 10000);
            cameraInfo.IsChanged = false;

            // The target texture is set only for this render and cleared right after, so the
            // camera never keeps a target between calls.
            Camera.targetTexture = renderTexture;
            Camera.Render();
            Camera.targetTexture = null;
        }

        Camera.enabled = false;
    }

    /// <summary>
    /// Returns PNG bytes. Without targetCamera, the model is rendered with this camera. With
    /// targetCamera, this camera copies that camera's settings and renders everything on three
    /// layers with a transparent background, and the output is widened or cropped to 1.37 times the
    /// camera's pixel height. In that case the model, camera info and edge flag are not used.
    /// </summary>
    public byte[] RenderToTextureAndEncodeToPng(LDrawModel model, RenderTexture renderTexture, bool drawEdge,
        CameraControlInfo cameraInfo = null,
        Camera targetCamera = null)
    {
        Camera.enabled = true;

        int margin = 0;
        Texture2D result;
        if (targetCamera == null)
        {
            RenderToRenderTexture(model, cameraInfo, renderTexture, drawEdge);
            result = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        }
        else
        {
            // CopyFrom overwrites this camera's background, so it is saved first. targetCamera's
            // clearFlags is forced to SolidColor only while its settings are copied, then put
            // back.
            var bgColor = Camera.backgroundColor;
            var clearFlags = targetCamera.clearFlags;
            targetCamera.clearFlags = CameraClearFlags.SolidColor;

            Camera.CopyFrom(targetCamera);
            Camera.cullingMask = LayerMask.GetMask("Default", "Ignore Raycast",
                "GameWorldForStepPreview_Edge");
            Camera.backgroundColor = Color.clear;
            Camera.targetTexture = renderTexture;
            Camera.Render();
            Camera.targetTexture = null;

            Camera.rect = new Rect(0, 0, 1f, 1f);
            Camera.backgroundColor = bgColor;

            targetCamera.clearFlags = clearFlags;

            var width = 0;
            var height = 0;
            // Both branches compute the same values. Width is pixelHeight * 1.37 truncated, and
            // margin is half the difference from pixelWidth, truncated toward zero. For example, a
            // 1000 by 500 camera gives width 685 and margin -157, and a 500 by 500 camera gives
            // width 685 and margin 92.
            if (targetCamera.pixelHeight * 1.37f < targetCamera.pixelWidth)
            {
                width = (int) (targetCamera.pixelHeight * 1.37f);
                height = targetCamera.pixelHeight;
                margin = (width - targetCamera.pixelWidth) / 2;
            }
            else
            {
                width = (int) (targetCamera.pixelHeight * 1.37f);
                height = targetCamera.pixelHeight;
                margin = (width - targetCamera.pixelWidth) / 2;
            }

            result = new Texture2D(width, height, TextureFormat.ARGB32, false);
            // Fills the texture with transparent pixels so any side strips that ReadPixels does
            // not cover stay clear. These writes are uploaded by the later Apply.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    result.SetPixel(i, j, Color.clear);
                }
            }
        }

        // ReadPixels reads from RenderTexture.active, so the render texture is made active here
        // and the previous one is restored afterwards.
        var prev = RenderTexture.active;
        RenderTexture.active = renderTexture;

        if (targetCamera == null)
        {
            result.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        }
        else
        {
            // A negative margin means the camera is wider than the result. The read then starts
            // -margin pixels into the camera rect and takes the result's size, cropping both sides
            // equally. Otherwise the whole camera rect is read and written margin pixels from the
            // left, centering it in the wider texture.
            if (margin < 0)
            {
                result.ReadPixels(new Rect(targetCamera.pixelRect.x - margin, targetCamera.pixelRect.y,
                    result.width, result.height), 0, 0);
            }
            else
            {
                result.ReadPixels(targetCamera.pixelRect, margin, 0);
            }
        }

        result.Apply();

        RenderTexture.active = prev;
        Camera.enabled = false;

        var png = result.EncodeToPNG();
        // Destroyed right after encoding, because only the PNG bytes leave this method.
        DestroyImmediate(result);
        return png;
    }

    /// <summary>
    /// Renders targetCamera's view through this camera, using the given background and the same
    /// three layers as above. It returns a new Texture2D that nothing here destroys, so the caller
    /// owns it.
    /// </summary>
    public Texture2D RenderToTexture(Color bgColor, RenderTexture renderTexture, Camera targetCamera = null)
    {
        Camera.enabled = true;

        var prevBgColor = Camera.backgroundColor;

        Camera.CopyFrom(targetCamera);
        Camera.rect = new Rect(0, 0, 1f, 1f);
        // The same layers as the name-based mask above, built here as a bit mask from layer
        // indices.
        Camera.cullingMask = (1 << LayerMask.NameToLayer("Default") |
                              1 << LayerMask.NameToLayer("Ignore Raycast") |
                              1 << LayerMask.NameToLayer("GameWorldForStepPreview_Edge"));
        Camera.backgroundColor = bgColor;
        Camera.targetTexture = renderTexture;
        Camera.Render();
        Camera.targetTexture = null;

        Camera.rect = new Rect(0, 0, 1f, 1f);
        Camera.backgroundColor = prevBgColor;

        Texture2D result = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        var prev = RenderTexture.active;
        RenderTexture.active = renderTexture;
        result.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        result.Apply();
        RenderTexture.active = prev;
        Camera.enabled = false;

        return result;
    }

    // 프리뷰 등 게임 월드를 변경하면 안되는 경우, 로컬 게임 월드를 생성해 텍스쳐 만들기
    // 그렇지만 자동으로 섬네일을 만들 때에는 스텝 파츠가 개수가 적어 게임 월드에서 생성하도록 함.
    public Studio.DataModel.Camera.CameraControlInfo RenderPartToTextureInWorld(LDrawPart part,
        Studio.DataModel.Camera.CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge,
        bool useSameScale = false, float partScale = 1.5f)
    {
        // Returns null for a null part or a part without a model. Otherwise it returns the camera
        // info it used, either the caller's or one built from the part's preview angle, so a
        // caller can pass it back in later.
        if (part == null)
        {
            return null;
        }

        // This happens before the model check, and the part stays unhidden after the render.
        if (part.IsHided)
        {
            part.IsHided = false;
        }

        if (part.Model == null)
        {
            return null;
        }

        // Forces an orthographic projection for this render. The previous mode is restored at the
        // end.
        var prevCamerOrthographic = Camera.orthographic;
        Camera.orthographic = true;
        Camera.enabled = true;

        lock (SyncRoot)
        {
            var partWorldOffset = new Vector3(-200000, 0, 0);

            // Each prefab is loaded once and cached in a field. Which one is instantiated depends
            // on whether GameWorld.Current exists.
            if (_partPrefab == null)
            {
                _partPrefab =
                    Resources.Load("InstructionMaker/PartForRenderStepPreview") as GameObject;
            }

            if (_partPrefabForRender == null)
            {
                _partPrefabForRender =
                    Resources.Load("PartForRender") as GameObject;
            }

            if (GameWorld.Current == null)
            {
                _partGameObject = Instantiate(_partPrefab);
            }
            else
            {
                _partGameObject = Instantiate(_partPrefabForRender);
            }

            _partGameObject.name = "Part for texture for part";
            // Parented to this object at the offset in local space, so the part is drawn far from
            // the main world.
            _partGameObject.transform.SetParent(transform);;
            _partGameObject.transform.localScale = Vector3.one;
            _partGameObject.tag = "RenderTextureWorld";
            _partGameObject.transform.localPosition = partWorldOffset;
            _de = _partGameObject.GetComponent(typeof(Ins_DrawableElement)) as Ins_DrawableElement;
            _de.Draw(part, false, drawEdge);

            {
                var size = part.Model.Bounds.size;
                var center = part.Model.Bounds.center;

                if (cameraInfo == null)
                {
                    cameraInfo = new Studio.DataModel.Camera.CameraControlInfo();
                    // Takes the angle offsets from the model's PartInfo, falling back to a lookup
                    // by part name. The offsets are in degrees and are converted to radians.
                    var partInfo = part.Model.PartInfo ??
                                   PartInfoService.Instance.GetCustomPreviewAngleFromLDrawItemNo(part.PartName);
                    cameraInfo.RotationForModelX = partInfo.RenderAngleOffset.x * Mathf.Deg2Rad;
                    cameraInfo.RotationForModelY = partInfo.RenderAngleOffset.y * Mathf.Deg2Rad;
                    cameraInfo.RotationForModelZ = partInfo.RenderAngleOffset.z * Mathf.Deg2Rad;
                    // The zoom is 4.2 times the bounds diagonal, or that times 1.5 / partScale
                    // when useSameScale is false, and never below 100. For example, a diagonal of
                    // 50 with the default partScale of 1.5 gives 210.
                    cameraInfo.ZoomDistance = Mathf.Max(100f,
                        useSameScale
                            ? size.magnitude * 4.2f
                            : size.magnitude * 4.2f * 1.5f / partScale);
                }

                // The orthographic size per pixel then works out to 550 / partScale /
                // DocumentHeight, which is the same for every part. For example, partScale 1.5,
                // texture height 300 and document height 1100 give 100.
                if (useSameScale && _loadedFileService.LoadedFile.TryGetInsData(out var insData))
                {
                    Camera.orthographicSize = (550f / partScale) * resultTexture.height * 1f / insData.DocumentHeight;
                }
                else
                {
                    // The cast truncates only the diagonal, before the float division. For
                    // example, a diagonal of 40.9 with partScale 1.5 gives 40 / 1.5, about 26.7.
                    Camera.orthographicSize = (int) size.magnitude / partScale;
                }

                cameraInfo.TargetPos = center + partWorldOffset;

                CameraInfoUtility.UpdateCameraTransform(cameraInfo, Camera.transform,
                    Mathf.CeilToInt(Camera.orthographicSize * 10f));
                // The model rotation is applied to the part object itself, turned around the
                // target point by the equivalent angle and axis. If ToAngleAxis yields an infinite
                // or NaN axis component, the rotation is skipped.
                var rotation = Quaternion.Euler(
                    cameraInfo.RotationForModelX * Mathf.Rad2Deg,
                    cameraInfo.RotationForModelY * Mathf.Rad2Deg,
                    cameraInfo.RotationForModelZ * Mathf.Rad2Deg);
                rotation.ToAngleAxis(out var angle, out var axis);

                if (!Single.IsInfinity(axis.x) && !Single.IsInfinity(axis.y) && !Single.IsInfinity(axis.z)
                                               && !Single.IsNaN(axis.x) && !Single.IsNaN(axis.y) &&
                                               !Single.IsNaN(axis.z))
                {
                    _partGameObject.transform.RotateAround(cameraInfo.TargetPos, axis, angle);
                }

                cameraInfo.IsChanged = false;

                // Renders into resultTexture, tiling if the texture exceeds the screen or the
                // 2048-pixel limit.
                DivideAndMergeRender(resultTexture);
            }

            var meshes = _de.GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter meshFilter in meshes)
            {
                meshFilter.mesh = null;
            }

            DestroyImmediate(_partGameObject);

            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
                Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
            }
        }

        Camera.enabled = false;
        Camera.orthographic = prevCamerOrthographic;

        return cameraInfo;
    }
    
    public delegate void RenderDelegate(Camera camera);

    /// <summary>
    /// Fills resultTexture from the camera, calling renderDelegate in place of Camera.Render when
    /// one is given. If the texture fits within min(screen, 2048) on both axes and componentScale
    /// is 1, it is rendered once into an 8x antialiased temporary texture. Otherwise the camera
    /// steps across a grid of tiles. Each tile is rendered 40 pixels larger than the area it
    /// contributes, and the 20-pixel border on each side is discarded.
    /// </summary>
    public void DivideAndMergeRender(Texture2D resultTexture, RenderDelegate renderDelegate = null, int componentScale = 1)
    {
        int maxRenderTextureWidth = Mathf.Min(Screen.width, 2048);
        int maxRenderTextureHeight = Mathf.Min(Screen.height, 2048);

        if (resultTexture.width <= maxRenderTextureWidth && resultTexture.height <= maxRenderTextureHeight && componentScale == 1)
        {
            var renderTempTexture = RenderTexture.GetTemporary(resultTexture.width, resultTexture.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 8);
            Camera.targetTexture = renderTempTexture;
            if (renderDelegate != null)
            {
                renderDelegate(Camera);
            }
            else
            {
                Camera.Render();
            }
            Camera.targetTexture = null;

            var prevActiveTexture = RenderTexture.active;
            RenderTexture.active = renderTempTexture;

            resultTexture.ReadPixels(new Rect(0, 0, resultTexture.width, resultTexture.height), 0, 0);
            resultTexture.Apply();

            RenderTexture.active = prevActiveTexture;
            RenderTexture.ReleaseTemporary(renderTempTexture);

            return;
        }
        
        var widthDivideCount = 1;
        var heightDivideCount = 1;
        var renderWidth = resultTexture.width;
        var renderHeight = resultTexture.height;

        if (resultTexture.width > maxRenderTextureWidth)
        {
            // For example, a width of 5000 with a 2048 limit gives a ratio of 5000 / 2008, about
            // 2.49, so 3 tiles. Tile width is then ceil(2008 * 2.49 / 3) + 40 = 1707, made even as
            // 1708. The count is recomputed as ceil(5000 / 1668) = 3.
            float ratio = (float) resultTexture.width / (maxRenderTextureWidth - 40);
            widthDivideCount = Mathf.CeilToInt(ratio);

            renderWidth = Mathf.CeilToInt((float) (maxRenderTextureWidth - 40) * ratio / widthDivideCount) + 40;
            if (renderWidth % 2 == 1)
            {
                renderWidth += 1;
            }

            widthDivideCount = Mathf.CeilToInt((float) resultTexture.width / (renderWidth - 40));
        }

        if (resultTexture.height > maxRenderTextureHeight)
        {
            float ratio = (float) resultTexture.height / (maxRenderTextureHeight - 40);
            heightDivideCount = Mathf.CeilToInt(ratio);
            
            renderHeight = Mathf.CeilToInt((float) (maxRenderTextureHeight - 40) * ratio / heightDivideCount) + 40;
            if (renderHeight % 2 == 1)
            {
                renderHeight += 1;
            }

            heightDivideCount = Mathf.CeilToInt((float) resultTexture.height / (renderHeight - 40));
        }

        var renderWidthPart = renderWidth - 40;
        var renderHeightPart = renderHeight - 40;

        {
            // Scales the orthographic size from the full texture height to one tile's height,
            // times componentScale, so each tile keeps the full texture's pixel scale. This new
            // size stays on the camera after the method returns.
            Camera.orthographicSize = Camera.orthographicSize * renderHeight / resultTexture.height * componentScale;
            // With only one tile on an axis there is no overlap, so the whole render size counts.
            if (widthDivideCount == 1)
            {
                renderWidthPart = renderWidth;
            }

            if (heightDivideCount == 1)
            {
                renderHeightPart = renderHeight;
            }
        }

        var renderTexture = RenderTexture.GetTemporary(renderWidth, renderHeight, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 8);
        Camera.targetTexture = renderTexture;

        var cameraPos = Camera.transform.position;
        var prevRenderTexture = RenderTexture.active;

        for (int i = 0; i < widthDivideCount; i++)
        {
            for (int j = 0; j < heightDivideCount; j++)
            {
                // Pixel offsets from the texture center to this tile's center. For example, 2
                // tiles contributing 1000 pixels each over a 2000-wide texture give offsets of
                // -500 and 500.
                var x = -resultTexture.width / 2f + renderWidthPart / 2 + (renderWidthPart * i);
                var y = -resultTexture.height / 2f + renderHeightPart / 2 + (renderHeightPart * j);

                Camera.transform.position = cameraPos;
                // The camera returns to its original position first, so ScreenToWorldPoint
                // measures each offset from the unmoved view. It then moves to the tile center.
                Camera.transform.position = Camera.ScreenToWorldPoint(new Vector3(Camera.pixelRect.center.x + x, Camera.pixelRect.center.y + y, 0));
                if (renderDelegate != null)
                {
                    renderDelegate(Camera);
                }
                else
                {
                    Camera.Render();
                }

                RenderTexture.active = renderTexture;
                // Skips the 20-pixel border (none on a single-tile axis) and writes the tile at
                // its offset. The last tile on each axis reads only the remaining width or height.
                // The true argument recalculates mip maps.
                resultTexture.ReadPixels(new Rect(widthDivideCount == 1 ? 0 : 20, heightDivideCount == 1 ? 0 : 20, i == widthDivideCount - 1 ? resultTexture.width - (renderWidthPart * i) : renderWidthPart, j == heightDivideCount - 1 ? resultTexture.height - (renderHeightPart * j) : renderHeightPart), i * renderWidthPart, j * renderHeightPart, true);
                
                // Clears the active render texture to transparent before the next tile renders
                // into it.
                GL.Clear(true, true, Color.clear);
            }
        }

        Camera.targetTexture = null;
        RenderTexture.active = prevRenderTexture;

        resultTexture.Apply();

        // Puts back the camera position that the tile loop moved.
        Camera.transform.position = cameraPos;

        RenderTexture.active = prevRenderTexture;

        RenderTexture.ReleaseTemporary(renderTexture);
    }
}
