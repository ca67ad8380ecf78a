/*
 * Renders LDraw models and instruction steps into textures with a shared off-screen render world
 * camera, and renders instruction pages into thumbnails, PDF pages or PNG files with a separate
 * page camera. To frame a view, the code moves and rotates the root of the step preview world so
 * the camera target sits at the origin. It then resets the render camera to identity rotation on
 * the negative z axis. Most measuring and rendering methods first put that root back to identity.
 * Thumbnail requests are queued and drained by one async loop, while PDF and PNG exports share the
 * _isRenderingPage and _isWaitingToExport flags with it, so only one page render uses the page
 * camera at a time and a waiting export is served before the remaining thumbnails. A step's camera
 * is derived from the previous step's camera and stored on that step's item data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Zenject;

#pragma warning disable 618

/// <summary>
/// Scene component whose Start publishes it through Current, which the static camera helpers below
/// and other callers use to reach the render world and the page camera.
/// </summary>
public class Ins_RenderTextureWorldExtension : MonoBehaviour
{
    /// <summary>
    /// Receives the page meta that was rendered and the new texture; RenderPageThumbnailsAsync
    /// calls it once per dequeued request, and the receiver takes over the texture.
    /// </summary>
    public delegate void TextureDelegate(Ins_PageDesign_PageItemMeta pageItemMeta, Texture texture);

    /// <summary>
    /// Supplies the camera used for model and step renders and for every screen-space measurement
    /// in the GetScreenRect and GetScreenSpace methods.
    /// </summary>
    [SerializeField]
    RenderTextureWorld _renderTextureWorld;

    [SerializeField]
    [Tooltip("UI Prefab for items to be displayed on page view for rendering only")]
    GameObject _pageItemForRenderPrefab;

    /// <summary>
    /// Enabled for each model render pass and turned off only for the selection-frame overlay pass;
    /// during an export its LineThickness is multiplied by the export density and divided back
    /// afterwards.
    /// </summary>
    [SerializeField]
    Studio.Presentation.Rendering.ThickEdgeEffect _thickEdgeEffect;

    /// <summary>
    /// Switched off while a model is rendered at componentScale 1 and switched back on afterwards;
    /// at other scales its state is left alone.
    /// </summary>
    [SerializeField]
    Antialiasing _antialiasingEffect;

    /// <summary>
    /// Template material; InstantiateMaterials copies it, and only the copy's colour is read, as
    /// the colour of the frames drawn around selected bricks.
    /// </summary>
    [SerializeField]
    Material _materialForSelectingBricks;

    /// <summary>
    /// Template material whose instantiated copy provides the colour of the frame drawn around the
    /// pointed brick.
    /// </summary>
    [SerializeField]
    Material _materialForPointingBricks;

    /// <summary>
    /// Page camera; SetupCamera disables it so it only draws on explicit Render calls, and shifts
    /// it by _diffForInstruction so it lines up with page items placed at the same offset.
    /// </summary>
    [SerializeField]
    Camera _cameraForInstruction;



    /// <summary>
    /// Pending thumbnail requests, paired by position with _waitingQueueCallBack: both are enqueued
    /// together in RenderPageThumbnail and dequeued together in the render loop, so the nth meta
    /// always meets the nth callback.
    /// </summary>
    readonly Queue<Ins_PageDesign_PageItemMeta> _waitingQueuePageItemMeta = new Queue<Ins_PageDesign_PageItemMeta>();
    /// <summary>
    /// Callbacks for the queued metas, kept in the same order as _waitingQueuePageItemMeta.
    /// </summary>
    readonly Queue<TextureDelegate> _waitingQueueCallBack = new Queue<TextureDelegate>();
    /// <summary>
    /// Offset added to the page camera position once in SetupCamera and to every page item before
    /// it is rendered, so the page and the camera share the same shifted frame.
    /// </summary>
    readonly Vector3 _diffForInstruction = new Vector3(-200f, 0f, 0f);

    /// <summary>
    /// Static so other code can see that a PDF or PNG export is in progress; set when an export
    /// takes the page camera and cleared on every exit path.
    /// </summary>
    public static bool IsExporting { get; set; } = false;


    Ins_PageDesign_PageItem_Factory _pageItemPrefabFactory;
    Preferences _preferences;

    /// <summary>
    /// True from the moment a thumbnail loop is started until it ends, which stops Update and
    /// RenderPageThumbnail from starting a second loop.
    /// </summary>
    bool _isRenderingThumbnails = false;
    Material _materialInstanceForSelectingBricks;
    Material _materialInstanceForPointingBricks;
    Script.Services.ILoadedFileService _loadedFileService;
    /// <summary>
    /// Held by whichever page render currently owns the page camera, either the thumbnail loop or
    /// an export; others wait for it to clear.
    /// </summary>
    bool _isRenderingPage = false;
    /// <summary>
    /// Set while an export waits for the page camera; the thumbnail loop will not start and its
    /// dequeue loop stops between pages, so the export gets the camera next.
    /// </summary>
    bool _isWaitingToExport = false;
    /// <summary>
    /// Created in Start and cancelled in OnDestroy; its token is passed into every async render
    /// loop so their awaits end with cancellation once the component is destroyed.
    /// </summary>
    System.Threading.CancellationTokenSource _cancellationTokenSource;
    Studio.Application.Services.IColorLibrary _colorLibrary;

    /// <summary>
    /// Assigned in Start; GetCameraControlInfo falls back to a purely static camera when no
    /// instance has started yet.
    /// </summary>
    public static Ins_RenderTextureWorldExtension Current { get; private set; }

    /// <summary>
    /// Counts exported pages; reset to 0 and paired with InstructionRenderingTotal at the start of
    /// each PDF or PNG export.
    /// </summary>
    public int InstructionRenderingProgress { get; private set; }
    public int InstructionRenderingTotal { get; private set; }

    /// <summary>
    /// Bit mask form of the ActionPalette layer, used to add or remove that layer from a camera's
    /// culling mask; _layerForActionPalette is the layer index used to move objects onto it.
    /// </summary>
    private int _layerMaskForActionPalette;
    private int _layerForActionPalette;

    /// <summary>
    /// Zenject injection method; Start uses _preferences and _colorLibrary, so injection has to
    /// happen before Start runs.
    /// </summary>
    [Inject]
    public void Init(
        Script.Services.ILoadedFileService loadedFileService,
        Ins_PageDesign_PageItem_Factory pageItemPrefabFactory,
        Preferences preferences,
        Studio.Application.Services.IColorLibrary colorLibrary)
    {
        _loadedFileService = loadedFileService;
        _pageItemPrefabFactory = pageItemPrefabFactory;
        _preferences = preferences;
        _colorLibrary = colorLibrary;
    }

    private void Awake()
    {
        // Looked up in Awake so both layer values are ready before any render or frame overlay
        // needs them.
        _layerMaskForActionPalette = LayerMask.GetMask("ActionPalette");
        _layerForActionPalette = LayerMask.NameToLayer("ActionPalette");
    }

    // Use this for initialization
    private void Start()
    {
        // Publishes this instance for static callers; if several instances start, the last one
        // wins.
        Current = this;
        _cancellationTokenSource = new System.Threading.CancellationTokenSource();
        // Unsubscribed again in OnDestroy so the preferences object does not keep calling into a
        // destroyed component.
        _preferences.onScreenSizeChanged += HandleScreenSizeChanged;
        SetupCamera();
        InstantiateMaterials();
    }

    private void OnDestroy()
    {
        // Cancel comes before Dispose so pending awaits observe the cancellation; the field is
        // then nulled.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
        _preferences.onScreenSizeChanged -= HandleScreenSizeChanged;
    }

    // Update is called once per frame
    private void Update()
    {
        // Restarts the thumbnail loop when requests are still queued and nothing else holds the
        // page camera, for example after an export made the previous loop stop with items left in
        // the queue.
        if (!_isRenderingPage && !_isWaitingToExport && !_isRenderingThumbnails
            && _waitingQueuePageItemMeta.Count > 0)
        {
            // The returned task is not awaited; the loop manages its own flags.
            RenderPageThumbnailsAsync(_cancellationTokenSource.Token).Forget();
        }
    }

    private void HandleScreenSizeChanged()
    {
        // Lets the page camera recompute its aspect ratio from its current pixel size after the
        // screen size changes.
        _cameraForInstruction.ResetAspect();
    }

    private void SetupCamera()
    {
        // Disabled so the page camera draws nothing on its own and only renders when the page
        // loops call Render with a target texture.
        _cameraForInstruction.enabled = false;
        _cameraForInstruction.transform.position += _diffForInstruction;
    }

    private void InstantiateMaterials()
    {
        // Material copies are made so setting their colours from the colour library does not alter
        // the shared template assets.
        _materialInstanceForSelectingBricks = Instantiate(_materialForSelectingBricks);
        _materialInstanceForSelectingBricks.color = _colorLibrary.GetAppColor(Studio.DataModel.Info.AppColor.StepHighlighting);
        _materialInstanceForPointingBricks = Instantiate(_materialForPointingBricks);
        _materialInstanceForPointingBricks.color = _colorLibrary.GetAppColor(Studio.DataModel.Info.AppColor.StepHighlighting_NewPart);
    }

    /// <summary>
    /// Finds the camera for a serialized step: a camera already held by the step's item data is
    /// returned as is, otherwise one is derived and stored as the step's default. The first step,
    /// or an index outside the serialized list, gets a fresh camera targeted on the step's parts.
    /// Any other step first resolves the previous step's camera recursively and either reuses it or
    /// builds a new one from it, so consecutive steps keep the same viewing angles.
    /// </summary>
    public static Studio.DataModel.Camera.CameraControlInfo GetCameraControlInfo(Ins_SerializedLDrawStep serializedStep, int canvasWidth, int canvasHeight, int componentScale, bool adjustCameraToShowAllNewBricks, bool useCrop = false)
    {
        Ins_StepItemData data = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(serializedStep, null);
        Studio.DataModel.Camera.CameraControlInfo cameraInfo = data?.GetUsedCameraControlInfo();

        // A camera already on the step data ends the search, which also stops the recursion over
        // earlier steps.
        if (cameraInfo != null) { return cameraInfo; }

        // Without a started instance nothing can be measured on screen, so only the static target
        // and zoom calculation is available.
        if (Current == null)
        {
            return GenerateCameraControlInfoForStep(serializedStep.LDrawStep);
        }

        // Index 0 has no previous step; an index at or beyond the list count cannot be looked up,
        // e.g. Index 5 with a list of 5 entries.
        if (serializedStep.Index == 0 || InstructionMaker.IStepItemDataService.Instance.SerializedStepList.Count <= serializedStep.Index)
        {
            cameraInfo = Current.GetNewCameraInfoForStep(serializedStep.LDrawStep, null, canvasWidth, canvasHeight, true, adjustCameraToShowAllNewBricks);
        }
        else
        {
            // Resolves the previous step's camera with the same arguments, recursing further back
            // until a stored camera or index 0 is reached.
            var fatherCamera = GetCameraControlInfo(InstructionMaker.IStepItemDataService.Instance.SerializedStepList[serializedStep.Index - 1], canvasWidth, canvasHeight, componentScale, adjustCameraToShowAllNewBricks, useCrop);

            // A step that is not the first of its parent model keeps the previous camera when
            // GetAdjustedCameraInfoForStep returns null, meaning its new parts already fit (or it
            // has no primitives). The first step of a model, or a step whose parts spill out, gets
            // a camera retargeted on its own parts, zoomed out if needed.
            if (serializedStep.LDrawStep.ParentModel.Steps.IndexOf(serializedStep.LDrawStep) != 0 && Current.GetAdjustedCameraInfoForStep(serializedStep.LDrawStep, fatherCamera, canvasWidth, canvasHeight) == null)
            {
                cameraInfo = fatherCamera;
            }
            else
            {
                cameraInfo = Current.GetNewCameraInfoForStep(serializedStep.LDrawStep, fatherCamera, canvasWidth, canvasHeight, true, adjustCameraToShowAllNewBricks);
            }
        }

        // Records the derived camera as the step's default.
        data.DefaultCameraControlInfo = cameraInfo;
        return cameraInfo;
    }

    /// <summary>
    /// Builds a camera targeted on the step's parts from the old camera's settings, then, when
    /// asked, replaces it with a zoomed-out copy if the step's new parts fall outside a screen area
    /// of the texture's aspect ratio.
    /// </summary>
    Studio.DataModel.Camera.CameraControlInfo GetNewCameraInfoForStep(LDrawStep step, Studio.DataModel.Camera.CameraControlInfo old, int maxWidth, int maxHeight, bool fitCameraToStep = true, bool adjustCameraToShowAllNewBricks = true)
    {
        Studio.DataModel.Camera.CameraControlInfo newCameraInfo = Ins_RenderTextureWorldExtension.GenerateCameraControlInfoForStep(step, old);

        // グローバル視点と比べて、このステップで映る範囲（ほかの部品を含まない）は大きくなった場合はargsのフラグに従ってカメラを引く
        if (adjustCameraToShowAllNewBricks)
        {
            // A null result means the parts already fit and the unadjusted camera is returned.
            Studio.DataModel.Camera.CameraControlInfo adjustedInfo = GetAdjustedCameraInfoForStep(step, newCameraInfo, maxWidth, maxHeight, fitCameraToStep);
            if (adjustedInfo != null)
            {
                return adjustedInfo;
            }
        }

        return newCameraInfo;
    }

    /// <summary>
    /// Returns null when the step has no primitives or when all of its new parts project inside a
    /// box as tall as the screen with the texture's aspect ratio; otherwise it returns a copy of
    /// the camera. With fitCameraToStep the copy's OrthographicScale is multiplied by the larger
    /// overflow ratio; without it the copy is unscaled but still non-null, which callers read as
    /// needing a new camera.
    /// </summary>
    Studio.DataModel.Camera.CameraControlInfo GetAdjustedCameraInfoForStep(LDrawStep step, Studio.DataModel.Camera.CameraControlInfo cameraInfo, int textureWidth, int textureHeight, bool fitCameraToStep = true)
    {
        // A null step passes this check, but its screen rect is empty and therefore always fits,
        // so the result is still null.
        if (step != null && step.SubPrimitives.Count == 0)
        {
            return null;
        }

        Studio.DataModel.Camera.CameraControlInfo newCameraInfo = null;

        Rect curRect = GetScreenRectForNewPartsInStep(step, cameraInfo);
        // Holds half of the allowed width. Example: screen height 1000 and a 800x600 texture give
        // (int)(1000*800/600.0) = 1333, halved by integer division to 666.
        int screenWidth = (int)(Screen.height * 1f * textureWidth / (float)textureHeight) / 2;
        // Compares against half the width and half the screen height (Screen.height >> 1) because
        // the rect is measured from the screen centre.
        if (curRect.max.x > screenWidth || curRect.max.y > (Screen.height >> 1) ||
           curRect.min.x < -screenWidth || curRect.min.y < -(Screen.height >> 1))
        {
            newCameraInfo = new Studio.DataModel.Camera.CameraControlInfo(cameraInfo);

            if (fitCameraToStep)
            {
                // Ratio of the farthest horizontal extent to the half width; with a half width of
                // 666 and max.x 999 it is 1.5.
                float scaleToFitX = Mathf.Max(curRect.max.x, -curRect.min.x) / screenWidth;
                // Dividing by Screen.height and multiplying by 2 divides by the half height; with
                // height 1000 and max.y 300 it is 0.6.
                float scaleToFitY = Mathf.Max(curRect.max.y, -curRect.min.y) / Screen.height * 2f;

                // Takes the larger ratio so both axes fit; in the example the scale grows by 1.5.
                // The result only grows the scale, since this branch runs only when some edge is
                // outside the box.
                newCameraInfo.OrthographicScale *= Mathf.Max(scaleToFitX, scaleToFitY);
            }
        }

        return newCameraInfo;
    }

    /// <summary>
    /// Places the preview world through SetCameraForStep at componentScale 1, projects each bound
    /// vertex of each part in the step to screen space, and returns their enclosing rect in pixels
    /// with the origin moved to the screen centre. Returns an empty rect for a null step or a step
    /// without primitives, and leaves the preview root and camera in their measuring pose.
    /// </summary>
    public Rect GetScreenRectForNewPartsInStep(LDrawStep currentStep, Studio.DataModel.Camera.CameraControlInfo cameraInfo)
    {
        Rect screenRect = new Rect();

        if (currentStep == null || currentStep.SubPrimitives.Count == 0)
        {
            return screenRect;
        }

        // Resets the root so SetCameraForStep starts from identity; SetCameraForStep repeats this
        // itself.
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // A componentScale of 1 keeps the projection at the camera's plain orthographic scale, so
        // the result matches the size at which new parts are judged.
        SetCameraForStep(cameraInfo, 1);//always focus the step, regardless of the componentScale

        // A default Bounds sits at the origin with zero size; the first projected point sets the
        // centre instead of being encapsulated, otherwise the origin would be forced into the box.
        Bounds bounds = new Bounds();
        bool setCenter = true;

        foreach (LDrawPrimitive prim in currentStep.SubPrimitives)
        {
            LDrawPart curPart = prim as LDrawPart;

            // Only LDrawPart primitives have bound vertices; other primitive kinds are skipped.
            if (curPart == null) { continue; }

            Vector3[] boundVertices = curPart.GetBoundsVertices();

            for (int i = 0; i < boundVertices.Length; i++)
            {
                Vector3 curScreenPos = _renderTextureWorld.Camera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(boundVertices[i]));
                if (setCenter)
                {
                    bounds.center = curScreenPos;
                    setCenter = false;
                }
                else
                {
                    bounds.Encapsulate(curScreenPos);
                }

            }
        }

        // Bounds holds screen x and y in pixels and depth in z; building the Rect from min and
        // size drops the depth.
        screenRect = new Rect(bounds.min, bounds.size);
        // Moves the rect so screen centre becomes (0,0). Example on 1920x1080: a rect centred at
        // (1000,600) ends up centred at (40,60).
        screenRect.center -= new Vector2(Screen.width / 2, Screen.height / 2);

        return screenRect;
    }

    /// <summary>
    /// Projects one part's bound vertices, taken with an identity matrix, through a camera set up
    /// at the given componentScale. It returns their rect padded by one pixel on each side and
    /// divided by the screen height, so the rect is measured in screen heights from the bottom-left
    /// corner rather than from the centre.
    /// </summary>
    public Rect GetScreenRectForPart(LDrawPart part, Studio.DataModel.Camera.CameraControlInfo cameraInfo, int componentScale)
    {
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        SetCameraForStep(cameraInfo, componentScale);

        Bounds bounds = new Bounds();
        bool setCenter = true;

        // The vertices come from the part with an identity matrix, while the projection still
        // applies the preview root's transform.
        Vector3[] boundVertices = part.GetBoundsVertices(Matrix4x4.identity);

        for (int i = 0; i < boundVertices.Length; i++)
        {
            Vector3 curScreenPos = _renderTextureWorld.Camera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(boundVertices[i]));
            if (setCenter)
            {
                bounds.center = curScreenPos;
                setCenter = false;
            }
            else
            {
                bounds.Encapsulate(curScreenPos);
            }

        }


        // Growing size keeps the centre fixed, so the 2 pixels add 1 pixel on each side of each
        // axis.
        const float BUFFER = 2f;
        bounds.size += new Vector3(BUFFER, BUFFER, BUFFER);

        // Example with Screen.height 1000: padded min (199,299) and size (102,52) become
        // Rect(0.199, 0.299, 0.102, 0.052); both axes are divided by the height, and z is dropped.
        return new Rect(bounds.min / Screen.height, bounds.size / Screen.height);
    }

    /// <summary>
    /// Projects the parts of every step in the parent model from its first step up to and including
    /// currentStep, so the rect covers the model as built so far, measured from the screen centre
    /// in pixels. The out value is the point under the rect's centre, expressed in the preview
    /// world's local space, which a caller can use as TargetPos to centre the build.
    /// </summary>
    public Rect GetScreenRectForStep(LDrawStep currentStep, Studio.DataModel.Camera.CameraControlInfo cameraInfo, int componentScale, out Vector3 newTargetPosToSnapToCenter)
    {
        // Preset so the early return for a null step hands back the unchanged target and an empty
        // rect.
        newTargetPosToSnapToCenter = cameraInfo.TargetPos;
        Rect screenRect = new Rect();

        if (currentStep == null)
        {
            return screenRect;
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        SetCameraForStep(cameraInfo, componentScale);

        Bounds bounds = new Bounds();
        bool setCenter = true;

        // If currentStep is not found among the parent model's steps, the loop covers all of them.
        foreach (LDrawStep step in currentStep.ParentModel.Steps)
        {
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                LDrawPart curPart = prim as LDrawPart;

                if (curPart == null) { continue; }

                Vector3[] boundVertices = curPart.GetBoundsVertices();

                for (int i = 0; i < boundVertices.Length; i++)
                {
                    Vector3 curScreenPos = _renderTextureWorld.Camera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(boundVertices[i]));
                    if (setCenter)
                    {
                        bounds.center = curScreenPos;
                        setCenter = false;
                    }
                    else
                    {
                        bounds.Encapsulate(curScreenPos);
                    }

                }
            }

            // Stops after the current step so later steps' parts are not included.
            if (step == currentStep)
            {
                break;
            }
        }

        // Same centring as in GetScreenRectForNewPartsInStep: pixels measured from the screen
        // centre, depth dropped.
        screenRect = new Rect(bounds.min, bounds.size);
        screenRect.center -= new Vector2(Screen.width / 2, Screen.height / 2);
        // Uses bounds.center in raw screen pixels, before the centring shift, with its z holding
        // projected depth, so ScreenToWorldPoint lands at that depth; worldToLocalMatrix then
        // undoes the root's translation and rotation.
        newTargetPosToSnapToCenter = Ins_GameWorldForRenderStepPreview.Current.transform.worldToLocalMatrix.MultiplyPoint3x4(_renderTextureWorld.Camera.ScreenToWorldPoint(bounds.center));
        return screenRect;
    }

    /// <summary>
    /// Projects a model-space point to screen pixels without moving the preview root: the camera
    /// takes its plain transform and orthographic scale, and the model rotation is applied to the
    /// point itself around TargetPos. The orthographic size is neither divided by a component scale
    /// nor clamped, and the depth of the projected point is dropped in the Vector2 result.
    /// </summary>
    public Vector2 GetScreenSpacePosFromWorldPos(Studio.DataModel.Camera.CameraControlInfo cameraInfo, Vector3 worldPos)
    {
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // The root was just reset, so the camera pose from cameraInfo alone defines the
        // projection.
        Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(cameraInfo, _renderTextureWorld.Camera.transform);
        _renderTextureWorld.Camera.orthographicSize = cameraInfo.OrthographicScale;

        // Rotates around TargetPos by subtracting it, rotating, and adding it back; the Rad2Deg
        // conversion is needed because the stored rotations are radians while Quaternion.Euler
        // takes degrees.
        worldPos = Quaternion.Euler(cameraInfo.RotationForModelX * Mathf.Rad2Deg, cameraInfo.RotationForModelY * Mathf.Rad2Deg, cameraInfo.RotationForModelZ * Mathf.Rad2Deg) * (worldPos - cameraInfo.TargetPos) + cameraInfo.TargetPos;

        return _renderTextureWorld.Camera.WorldToScreenPoint(worldPos);
    }

    /// <summary>
    /// Converts two screen points to world space with the camera posed from cameraInfo and maps
    /// both through the inverse model rotation, so the result is the drag vector in model
    /// orientation. Both Vector2 inputs become z 0 and therefore lie at the same depth.
    /// </summary>
    public Vector3 GetWorldPosDiffFromScreenPos(Studio.DataModel.Camera.CameraControlInfo cameraInfo, Vector2 screenPosFrom, Vector2 screenPosTo)
    {
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(cameraInfo, _renderTextureWorld.Camera.transform);
        _renderTextureWorld.Camera.orthographicSize = cameraInfo.OrthographicScale;

        Quaternion fixedCameraRot = Quaternion.Euler(cameraInfo.RotationForModelX * Mathf.Rad2Deg, cameraInfo.RotationForModelY * Mathf.Rad2Deg, cameraInfo.RotationForModelZ * Mathf.Rad2Deg);
        // The matrix carries rotation only; any translation would cancel in the subtraction
        // anyway.
        Matrix4x4 camMatrix = Matrix4x4.TRS(Vector3.zero, fixedCameraRot, Vector3.one).inverse;

        // Returns to - from, so dragging right gives a vector along the model's rotated +x
        // direction.
        return camMatrix.MultiplyPoint3x4(_renderTextureWorld.Camera.ScreenToWorldPoint(screenPosTo)) - camMatrix.MultiplyPoint3x4(_renderTextureWorld.Camera.ScreenToWorldPoint(screenPosFrom));
    }

    /// <summary>
    /// Core framing step shared by the measuring methods. The camera is posed from cameraInfo with
    /// its orthographic size set to OrthographicScale / componentScale, clamped to at least 1. The
    /// preview root is then moved by -TargetPos, rotated about the origin by the model rotation,
    /// and rotated back by the camera's rotation. Finally the camera is placed at identity rotation
    /// on the negative z axis at its former distance from the origin, looking at the target.
    /// </summary>
    private void SetCameraForStep(Studio.DataModel.Camera.CameraControlInfo cameraInfo, int componentScale)
    {
        // Starting from identity keeps RotateAround calls from stacking on a previous placement.
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(cameraInfo, _renderTextureWorld.Camera.transform);
        // Marks the camera info as consumed after its transform has been applied.
        cameraInfo.IsChanged = false;

        // Example: OrthographicScale 40 with componentScale 2 gives 20; a larger componentScale
        // makes the same scene fill more of the image.
        _renderTextureWorld.Camera.orthographicSize = cameraInfo.OrthographicScale / componentScale;

        // Example: OrthographicScale 3 with componentScale 4 gives 0.75, raised to 1.
        if (_renderTextureWorld.Camera.orthographicSize < 1f)
        {
            _renderTextureWorld.Camera.orthographicSize = 1f;
        }

        // GLOBAL & (not)UI
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            // Moves the target to the world origin so the following rotations about Vector3.zero
            // turn the model around its target.
            Ins_GameWorldForRenderStepPreview.Current.transform.position = new Vector3(-cameraInfo.TargetPos.x, -cameraInfo.TargetPos.y, -cameraInfo.TargetPos.z);
            Quaternion fixedCameraRot = Quaternion.Euler(cameraInfo.RotationForModelX * Mathf.Rad2Deg, cameraInfo.RotationForModelY * Mathf.Rad2Deg, cameraInfo.RotationForModelZ * Mathf.Rad2Deg);

            float angle;
            Vector3 axis;
            fixedCameraRot.ToAngleAxis(out angle, out axis);
            // ToAngleAxis may return a non-finite axis, for example for a zero rotation; the
            // rotation is skipped then so the root is not given NaN values.
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
            {
                Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, angle);
            }

            // 本来のカメラの回転をキャンセル
            _renderTextureWorld.Camera.transform.rotation.ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
            {
                // Applying the inverse of the camera's rotation to the root makes the scene look
                // as it did from the rotated camera once the camera is set to identity below.
                Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, -angle);
            }

            // From here the camera looks straight down +z; ortho projection makes only its
            // direction and the root placement matter.
            _renderTextureWorld.Camera.transform.rotation = Quaternion.identity;
            // Keeps the camera's distance from the origin but moves it onto the negative z axis so
            // the origin, now holding the target, is straight ahead.
            _renderTextureWorld.Camera.transform.position = new Vector3(0, 0, -_renderTextureWorld.Camera.transform.position.magnitude);

        }

    }

    /// <summary>
    /// Builds a picking ray for a mouse position without moving the preview root. Instead the
    /// camera is posed from cameraInfo and rotated about TargetPos by the inverse model rotation,
    /// which gives the same relative view as rotating the model. Returns a default Ray when no
    /// preview world exists.
    /// </summary>
    public Ray GetRayForCameraInfo(Studio.DataModel.Camera.CameraControlInfo cameraInfo, Vector3 mousePos)
    {
        // The camera setup only happens when a preview world exists.
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(cameraInfo, _renderTextureWorld.Camera.transform);
            _renderTextureWorld.Camera.orthographicSize = cameraInfo.OrthographicScale;

            Quaternion fixedCameraRot = Quaternion.Euler(cameraInfo.RotationForModelX * Mathf.Rad2Deg, cameraInfo.RotationForModelY * Mathf.Rad2Deg, cameraInfo.RotationForModelZ * Mathf.Rad2Deg);

            float angle;
            Vector3 axis;
            fixedCameraRot.ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
            {
                // Rotating the camera by -angle around the target matches rotating the model by
                // +angle around it, as the render methods do.
                _renderTextureWorld.Camera.transform.RotateAround(cameraInfo.TargetPos, axis, -angle);
            }

            return _renderTextureWorld.Camera.ScreenPointToRay(mousePos);
        }

        // Default Ray has zero origin and zero direction.
        return new Ray();
    }


    /// <summary>
    /// Allocates an ARGB32 texture of maxWidth x maxHeight without mipmaps, chooses the camera, and
    /// renders into the texture, with or without new-part highlighting. newCameraInfo is non-null
    /// only when a new camera had to be made, so the caller knows to store it. The caller owns the
    /// returned texture.
    /// </summary>
    public Texture2D RenderGameWorldToRenderTexture(LDrawModel model, int maxWidth, int maxHeight, Studio.DataModel.Camera.CameraControlInfo cameraInfo, out Studio.DataModel.Camera.CameraControlInfo newCameraInfo,
        bool highlightBricksInStep = false, LDrawStep currentStep = null, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1,
        bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
    {
        newCameraInfo = null;

        // A new camera is needed when none is given, or when a step is given, auto-adjusting is
        // on, and the step's new parts do not fit the current camera. This check poses the preview
        // root as a side effect; the render call resets it.
        if (cameraInfo == null || (currentStep != null && adjustCameraToShowAllNewBricks && GetAdjustedCameraInfoForStep(currentStep, cameraInfo, maxWidth, maxHeight, fitCameraToStep) != null))
        {
            // With no camera and no step the view is framed on the whole model; with no camera but
            // a step, GetNewCameraInfoForStep starts from default angles.
            if (currentStep == null)
            {
                cameraInfo = GenerateCameraControlInfoForModel(model);
            }
            else
            {
                cameraInfo = GetNewCameraInfoForStep(currentStep, cameraInfo, maxWidth, maxHeight, fitCameraToStep, adjustCameraToShowAllNewBricks);
            }

            // Reported back so the caller can store the camera that was really used.
            newCameraInfo = cameraInfo;
        }

        // Allocated before rendering; the render methods fill it through the render world.
        Texture2D retTexture = new Texture2D(maxWidth, maxHeight, TextureFormat.ARGB32, false);

        // Both branches pass the camera's own TargetPos as the render centre, which the render
        // method writes back into cameraInfo.
        if (highlightBricksInStep)
        {
            RenderGameWorldToRenderTextureWithHighlightBricks(model, cameraInfo, retTexture, cameraInfo.TargetPos, currentStep, useCrop, componentScale, highlightSelectingBrick);
        }

        else
        {
            RenderGameWorldToRenderTexture(model, cameraInfo, retTexture, cameraInfo.TargetPos, currentStep, useCrop, componentScale, highlightSelectingBrick);
        }

        return retTexture;
    }

    /// <summary>
    /// Starts from default angles (Fai -π/6, Theta π/6) or from the old camera, then targets the
    /// model's bounds centre. Zoom distance is the larger of 100 and 4.2 times the bounds diagonal;
    /// for a bounds size of (30,40,0) the diagonal is 50 and the distance 210, while small models
    /// stay at 100.
    /// </summary>
    private static Studio.DataModel.Camera.CameraControlInfo GenerateCameraControlInfoForModel(LDrawModel model, Studio.DataModel.Camera.CameraControlInfo old = null)
    {
        Studio.DataModel.Camera.CameraControlInfo cameraInfo;

        if (old == null)
        {
            cameraInfo = new Studio.DataModel.Camera.CameraControlInfo()
            {
                Fai = -Mathf.PI / 6,
                Theta = Mathf.PI / 6
            };
        }
        else
        {
            cameraInfo = new Studio.DataModel.Camera.CameraControlInfo(old);
        }

        // The floor of 100 keeps the camera from getting too close to small models.
        cameraInfo.ZoomDistance = Mathf.Max(100f,
            model.Bounds.size.magnitude * 4.2f);
        cameraInfo.TargetPos = model.Bounds.center;

        return cameraInfo;
    }

    /// <summary>
    /// Configures the outline effect from the loaded file's instruction style, marks parts of
    /// currentStep as highlighted and other visible parts as not, then renders through
    /// RenderGameWorldToRenderTexture and finally deactivates the outline effect. Without a step or
    /// without instruction data, highlighting stays off for this render.
    /// </summary>
    private void RenderGameWorldToRenderTextureWithHighlightBricks(LDrawModel model, Studio.DataModel.Camera.CameraControlInfo cameraInfo, Texture2D resultTexture, Vector3 renderTargetPos, LDrawStep currentStep = null,
        bool userCrop = false, int componentScale = 1, bool highlightSelectingBrick = false)
    {
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        bool isHighlightNewPart = false;

        Ins_InsData insData;
        // Style data is only read when a step is given and the loaded file carries instruction
        // data.
        if (currentStep != null && Script.LDrawFiles.LDrawExtension.TryGetInsData(_loadedFileService.LoadedFile, out insData))
        {
            isHighlightNewPart = insData.StyleData.IsHighlightNewPart;

            cakeslice.OutlineEffect.Instance.lineColor0 = insData.StyleData.HighlightNewPartColor;
            // Thickness scales with componentScale so outlines keep their relative width in larger
            // renders.
            cakeslice.OutlineEffect.Instance.lineThickness = insData.StyleData.HighlightNewPartThickness * componentScale;
            // Example: thickness 2 at componentScale 2 gives 4, which turns corner outlines on; 2
            // at scale 1 leaves them off.
            cakeslice.OutlineEffect.Instance.cornerOutlines = cakeslice.OutlineEffect.Instance.lineThickness >= 3f;
        }

        if (cakeslice.OutlineEffect.Instance != null)
        {
            // Explicitly deactivated when highlighting is off, so a state left by an earlier
            // render does not show.
            cakeslice.OutlineEffect.Instance.IsActivated = isHighlightNewPart;
        }

        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    LDrawPart part = prim as LDrawPart;
                    // Hidden parts keep whatever highlight state they already had.
                    if (!part.IsHided)
                    {
                        if (part.ParentStep == currentStep)
                        {
                            if (isHighlightNewPart)
                            {
                                // Each visible part of the model needs an entry in the preview
                                // world's dictionary; a missing key makes the indexer throw.
                                Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic[part].SetHighlight(true);
                            }
                        }
                        else if (isHighlightNewPart)
                        {
                            // Clears highlights on parts of other steps so a highlight from an
                            // earlier render does not carry over.
                            Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic[part].SetHighlight(false);
                        }
                    }
                }
            }
        }

        RenderGameWorldToRenderTexture(model, cameraInfo, resultTexture, renderTargetPos, currentStep, userCrop, componentScale, highlightSelectingBrick);

        if (cakeslice.OutlineEffect.Instance != null)
        {
            // Turned off after the render so later renders without highlighting draw no outlines.
            cakeslice.OutlineEffect.Instance.IsActivated = false;
        }
    }

    /// <summary>
    /// Main model render. It returns null for a null model and otherwise returns the camera used,
    /// having written the zoom and target into it. Temporary frames for selected and pointed bricks
    /// are added on the ActionPalette layer. Under the render world lock the camera and preview
    /// root are posed and the world is drawn into resultTexture. The frames are then destroyed, the
    /// root reset, and the camera disabled again.
    /// </summary>
    public Studio.DataModel.Camera.CameraControlInfo RenderGameWorldToRenderTexture(LDrawModel model, Studio.DataModel.Camera.CameraControlInfo cameraInfo, Texture2D resultTexture, Vector3 center, LDrawStep currentStep = null,
        bool useCrop = false, int componentScale = 1, bool highlightSelectingBrick = false)
    {
        if (model == null)
        {
            return null;
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // The render camera is enabled only for the duration of this call and disabled at the end.
        _renderTextureWorld.Camera.enabled = true;
        List<GameObject> borderList = new List<GameObject>();

        // 複数選択時のサムネイルハイライト用枠
        if (highlightSelectingBrick)
        {
            // One frame per selected part, coloured like the selecting material; they all share
            // the same thickness.
            foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
            {
                Studio.Presentation.Utility.BorderGenerator borderGenerator = Studio.Presentation.Utility.BorderGenerator.Instantiate();
                // Parented to the preview root so the frames follow the translation and rotation
                // applied to the root below.
                borderGenerator.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                borderList.Add(borderGenerator.gameObject);

                // Each frame takes its size from the part's model bounds and its rotation and
                // centre from the part.
                borderGenerator.bounds = part.Model.Bounds;
                borderGenerator.transform.localRotation = part.Rotation;
                borderGenerator.transform.position = part.getCenter();
                borderGenerator.thickness = 1f;
                borderGenerator.color = _materialInstanceForSelectingBricks.color;
                borderGenerator.Generate();

                // Moving the frame onto the ActionPalette layer hides it from the main pass and
                // makes it the only thing drawn in the overlay pass.
                NGUITools.SetLayer(borderGenerator.gameObject, _layerForActionPalette);
            }

            // The pointed brick gets an extra frame with the pointing colour, even if it is also
            // selected.
            if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null)
            {
                LDrawPart part = SelectionManager.Instance.PointingBrickInfo.PointingBrick;

                Studio.Presentation.Utility.BorderGenerator borderGenerator = Studio.Presentation.Utility.BorderGenerator.Instantiate();
                borderGenerator.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                borderList.Add(borderGenerator.gameObject);

                borderGenerator.bounds = part.Model.Bounds;
                borderGenerator.transform.localRotation = part.Rotation;
                borderGenerator.transform.position = part.getCenter();
                borderGenerator.thickness = 1f;
                borderGenerator.color = _materialInstanceForPointingBricks.color;
                borderGenerator.Generate();

                NGUITools.SetLayer(borderGenerator.gameObject, _layerForActionPalette);
            }
        }

        // Holds the render world's shared lock for the whole setup, render and cleanup, so other
        // code that locks the same object cannot change the camera in between.
        lock (RenderTextureWorld.SyncRoot)
        {
            Vector3 textureSize = model.Bounds.size;

            // Fallback camera when none was passed; Theta π/4 matches
            // GenerateCameraControlInfoForStep.
            if (cameraInfo == null)
            {
                cameraInfo = new Studio.DataModel.Camera.CameraControlInfo()
                {
                    ZoomDistance = Mathf.Max(100f, textureSize.magnitude * 4.2f),
                    Fai = -Mathf.PI / 6,
                    Theta = Mathf.PI / 4
                };
            }

            // Zoom and target are always overwritten on the given cameraInfo object, so the
            // caller's camera ends up targeting center with a zoom derived from the model bounds.
            cameraInfo.ZoomDistance = Mathf.Max(100f, textureSize.magnitude * 4.2f);
            cameraInfo.TargetPos = center;

            Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(cameraInfo, _renderTextureWorld.Camera.transform);
            cameraInfo.IsChanged = false;

            // Scales the stored orthographic scale by texture height over screen height. Example:
            // scale 10, texture height 540, screen height 1080, componentScale 1 give 5.
            if (useCrop)
            {
                Debug.Log("Who use this param?");
                _renderTextureWorld.Camera.orthographicSize = cameraInfo.OrthographicScale * resultTexture.height / Screen.height / componentScale;
            }
            else if (currentStep == null)
            {
                // Whole-model render: the larger of the two texture-relative ratios picks the side
                // that sets the size. Example: a computed size (400,200) for a 256x256 texture
                // gives ratios 1.56 and 0.78, so orthographicSize becomes 400 / componentScale.
                Vector2 curTextureSize = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(model.Bounds.size, 1f);

                float widthRatio = curTextureSize.x / resultTexture.width;
                float heightRatio = curTextureSize.y / resultTexture.height;
                float maxSize = widthRatio >= heightRatio ? curTextureSize.x : curTextureSize.y;

                _renderTextureWorld.Camera.orthographicSize = maxSize / componentScale;
            }
            else
            {
                // Step renders use the camera's own scale, shrunk by componentScale.
                _renderTextureWorld.Camera.orthographicSize = cameraInfo.OrthographicScale / componentScale;
            }

            // Same lower bound of 1 as in SetCameraForStep.
            if (_renderTextureWorld.Camera.orthographicSize < 1f)
            {
                _renderTextureWorld.Camera.orthographicSize = 1f;
            }

            // GLOBAL & (not)UI
            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                Ins_GameWorldForRenderStepPreview.Current.transform.position = new Vector3(-center.x, -center.y, -center.z);
                Quaternion fixedCameraRot = Quaternion.Euler(cameraInfo.RotationForModelX * Mathf.Rad2Deg, cameraInfo.RotationForModelY * Mathf.Rad2Deg, cameraInfo.RotationForModelZ * Mathf.Rad2Deg);

                float angle;
                Vector3 axis;
                fixedCameraRot.ToAngleAxis(out angle, out axis);
                if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                {
                    Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, angle);
                }

                // 本来のカメラの回転をキャンセル
                _renderTextureWorld.Camera.transform.rotation.ToAngleAxis(out angle, out axis);
                if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                {
                    Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, -angle);
                }

                _renderTextureWorld.Camera.transform.rotation = Quaternion.identity;
                _renderTextureWorld.Camera.transform.position = new Vector3(0, 0, -_renderTextureWorld.Camera.transform.position.magnitude);
            }

            // Only turned off at scale 1; re-enabled after the render under the same condition.
            if (componentScale == 1 && _antialiasingEffect != null)
            {
                _antialiasingEffect.enabled = false;
            }

            // The delegate receives the camera to draw with and performs the actual Render calls;
            // componentScale is passed on to the render world.
            _renderTextureWorld.DivideAndMergeRender(resultTexture, delegate (Camera cam)
            {
                // Culling mask, clear flags and the outline state are saved here and restored in
                // finally, so an exception inside Render cannot leave the camera altered.
                int layerMaskBackUp = cam.cullingMask;
                // Clears the ActionPalette bit so the main pass draws the model without the
                // selection frames.
                cam.cullingMask &= ~_layerMaskForActionPalette;
                CameraClearFlags flagsBackUp = cam.clearFlags;
                // A missing outline instance counts as inactive for the restore.
                bool isActivatedOutlineEffectBackUp = cakeslice.OutlineEffect.Instance && cakeslice.OutlineEffect.Instance.IsActivated;

                try
                {
                    _thickEdgeEffect.enabled = true;
                    // Solid colour clear starts the main pass from a clean background.
                    cam.clearFlags = CameraClearFlags.SolidColor;

                    cam.Render();

                    // Render Selecting brick frame on current render
                    if (highlightSelectingBrick)
                    {
                        // Overlay pass for the selection frames: outlines and thick edges are
                        // switched off so the frames are drawn plainly.
                        if (cakeslice.OutlineEffect.Instance != null)
                        {
                            cakeslice.OutlineEffect.Instance.IsActivated = false;
                        }

                        _thickEdgeEffect.enabled = false;

                        // Clearing only depth keeps the colour from the first pass, so the frames
                        // are drawn on top of the model rather than hidden behind it.
                        cam.clearFlags = CameraClearFlags.Depth;
                        // Restricts this pass to the frame layer alone.
                        cam.cullingMask = _layerMaskForActionPalette;

                        cam.Render();
                    }
                }
                finally
                {
                    // Restores the saved clear flags and mask.
                    cam.clearFlags = flagsBackUp;
                    cam.cullingMask = layerMaskBackUp;

                    // The thick edge effect is left enabled after every render, whatever its state
                    // was before.
                    _thickEdgeEffect.enabled = true;
                    if (cakeslice.OutlineEffect.Instance != null)
                    {
                        cakeslice.OutlineEffect.Instance.IsActivated = isActivatedOutlineEffectBackUp;
                    }
                }
            }, componentScale);

            // done rendering part
            if (componentScale == 1 && _antialiasingEffect != null)
            {
                // Restores antialiasing for normal display after a scale-1 render.
                _antialiasingEffect.enabled = true;
            }


            // ハイライト用に表示した枠を削除
            foreach (GameObject border in borderList)
            {
                // DestroyImmediate removes the frames at once, so they do not appear in any other
                // camera view this frame.
                DestroyImmediate(border);
            }

            borderList.Clear();

            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                // Returns the preview root to identity so later measurements and renders start
                // from a known pose.
                Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
                Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
            }

            // Disabled again so the render camera only draws inside these calls.
            _renderTextureWorld.Camera.enabled = false;
        }

        return cameraInfo;
    }

    /// <summary>
    /// Builds a camera for a step, starting from default angles (Fai -π/6, Theta π/4) or from the
    /// old camera. Zoom comes from the parent model's bounds: the larger of 100 and 4.2 times the
    /// diagonal. The target is either the parent model's centre or the bounds centre of the step's
    /// own parts. A step without a parent model gets the starting camera unchanged.
    /// </summary>
    public static Studio.DataModel.Camera.CameraControlInfo GenerateCameraControlInfoForStep(LDrawStep step, Studio.DataModel.Camera.CameraControlInfo old = null, bool lookAtParentModelCenter = false)
    {
        Studio.DataModel.Camera.CameraControlInfo cameraInfo;

        if (old == null)
        {
            cameraInfo = new Studio.DataModel.Camera.CameraControlInfo()
            {
                Fai = -Mathf.PI / 6,
                Theta = Mathf.PI / 4
            };
        }
        else
        {
            cameraInfo = new Studio.DataModel.Camera.CameraControlInfo(old);
        }

        // Error Case handling
        if (step.ParentModel == null)
        {
            // Without a parent model there are no bounds for zoom or target, so the starting
            // camera is returned.
            return cameraInfo;
        }

        // Zoom is based on the whole parent model, not on the step, so every step of a model gets
        // the same distance.
        cameraInfo.ZoomDistance = Mathf.Max(100f,
            step.ParentModel.Bounds.size.magnitude * 4.2f);

        // Centre of the parent model; used when the whole model should stay centred.
        if (lookAtParentModelCenter)
        {
            cameraInfo.TargetPos = step.ParentModel.Bounds.center;
        }
        else
        {
            // Only LDrawPart primitives contribute to the target bounds.
            List<LDrawPart> boundsBricksList = new List<LDrawPart>();

            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                LDrawPart curPart = prim as LDrawPart;

                if (curPart != null)
                {
                    boundsBricksList.Add(curPart);
                }
            }
            // The target becomes the centre of the bounds around the step's parts.
            cameraInfo.TargetPos = SelectionManager.GetBoundsBricks(boundsBricksList).center;
        }
        return cameraInfo;
    }

    /// <summary>
    /// Queues a thumbnail request and starts the render loop if none is running; otherwise the
    /// running loop or Update picks it up later. A meta that is already waiting in the queue is
    /// ignored together with its callback, so only the first request's callback fires.
    /// </summary>
    public void RenderPageThumbnail(Ins_PageDesign_PageItemMeta pageItemMeta, TextureDelegate callback)
    {
        // Only pending items are checked; a meta that has already been dequeued for rendering can
        // be queued again.
        if (_waitingQueuePageItemMeta.Contains(pageItemMeta))
        {
            return;
        }

        // Meta and callback are enqueued together to keep the two queues aligned.
        _waitingQueuePageItemMeta.Enqueue(pageItemMeta);
        _waitingQueueCallBack.Enqueue(callback);

        // When a loop is already running, the new request is served by that loop's dequeue loop.
        if (!_isRenderingThumbnails)
        {
            RenderPageThumbnailsAsync(_cancellationTokenSource.Token).Forget();
        }
    }

    /// <summary>
    /// Single thumbnail loop. It waits until no page render or export needs the camera, takes the
    /// page camera, and creates one temporary page item reused for every queued meta. Each page is
    /// drawn into one shared render texture, copied into a new Texture2D and handed to its
    /// callback. The flags are cleared at the end however the loop exits.
    /// </summary>
    private async UniTask RenderPageThumbnailsAsync(System.Threading.CancellationToken cancellationToken)
    {
        Ins_InsData insData;
        // Without instruction data there is no page setup, so the loop returns before claiming any
        // flag and the queue stays as it is.
        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(_loadedFileService.LoadedFile, out insData))
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        // Set before waiting so no second loop is started while this one waits.
        _isRenderingThumbnails = true;

        try
        {
            // Yields one frame at a time until the page camera is free and no export is waiting.
            while (_isRenderingPage || _isWaitingToExport)
            {
                await UniTask.Yield(cancellationToken);
            }
        }
        catch
        {
            // A cancelled wait releases the flag before the exception propagates, since the
            // finally below is not reached from here.
            _isRenderingThumbnails = false;
            throw;
        }

        // Claims the page camera; an export now has to wait until this loop finishes.
        _isRenderingPage = true;
        try
        {
            // One page item is created per loop and reused for every queued page, then destroyed
            // after the loop.
            GameObject go = _pageItemPrefabFactory.Create(_pageItemForRenderPrefab).gameObject;

            // When an overlay panel exists the item is placed under it; otherwise it stays at the
            // root.
            var panelForOverlay = GameObject.Find("PanelForOverlay");
            if (panelForOverlay != null)
            {
                go.transform.SetParent(panelForOverlay.transform);
            }

            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            var pageItem = go.GetComponent<Ins_PageDesign_PageItem>();

            pageItem.transform.position = Vector3.zero;
            // Moves the item to the same offset as the page camera so the camera frames it.
            pageItem.transform.position += _diffForInstruction;
            pageItem.IsForRendering = true;

            // Waits one frame before the page is sized and started.
            await UniTask.Yield(cancellationToken);

            var pageSetupData = insData.PageSetupData;
            Vector2 originalPaperSize = pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels) * 1f;
            Vector4 originalMargins = pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * 1f;

            // One render texture of the fixed thumbnail size is reused for every page and
            // destroyed after the loop.
            RenderTexture renderTexture = RenderTextureGenerator.generateRenderTexture(
                Ins_PageDesign_PageCardList.s_TextureWidth,
                Ins_PageDesign_PageCardList.s_TextureHeight,
                8,
                24,
                FilterMode.Trilinear);

            // Thumbnails are laid out at the plain paper size with component scale 1.
            pageItem.AdjustPageSize(originalPaperSize, originalMargins);
            pageItem.SetComponentScale(1);
            pageItem.Start();

            // Stops as soon as the queue is empty or an export starts waiting; leftover requests
            // stay queued for Update to pick up after the export.
            while (_waitingQueuePageItemMeta.Count != 0 && !_isWaitingToExport)
            {
                // Both queues are dequeued in the same step, keeping meta and callback paired.
                pageItem.ItemMeta = _waitingQueuePageItemMeta.Dequeue();

                var callBack = _waitingQueueCallBack.Dequeue();

                pageItem.ForceToDraw();

                // Waits two frames after ForceToDraw so the page content is drawn before the
                // camera is sized and rendered.
                await UniTask.DelayFrame(2, PlayerLoopTiming.Update, cancellationToken);

                // Fits the camera to the page height in pixels. Example: a page height of 1000
                // with a camera pixel height of 500 gives an orthographic size of 2.
                _cameraForInstruction.orthographicSize = ((float)pageItem.PageHeight / _cameraForInstruction.pixelHeight);

                await UniTask.Yield(cancellationToken);

                // The target texture is set only for this one render and cleared afterwards, so
                // the camera does not keep drawing into it.
                _cameraForInstruction.targetTexture = renderTexture;
                _cameraForInstruction.Render();
                _cameraForInstruction.targetTexture = null;

                // A new texture per page; ownership passes to the callback.
                Texture2D myTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
                // ReadPixels reads from RenderTexture.active, so the page texture is made active
                // for the copy and the previous active texture restored after.
                RenderTexture backupActive = RenderTexture.active;
                RenderTexture.active = renderTexture;

                // Copies the full render texture to (0,0); Apply uploads the pixels so the texture
                // can be displayed.
                myTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
                myTexture.Apply();

                // Clamp and point filtering keep page edges and pixels from blending.
                myTexture.wrapMode = TextureWrapMode.Clamp;
                myTexture.filterMode = FilterMode.Point;

                RenderTexture.active = backupActive;

                // The callback receives pageItem.ItemMeta, which is the meta just dequeued.
                callBack(pageItem.ItemMeta, myTexture);
            }

            // The shared render texture and the temporary page item are destroyed once the queue
            // is drained or an export interrupts.
            DestroyImmediate(renderTexture);

            Destroy(go);
        }
        finally
        {
            // Both flags are cleared on every exit, including cancellation.
            _isRenderingThumbnails = false;
            _isRenderingPage = false;
        }
    }

    /// <summary>
    /// Public entry point that binds the export to the component's cancellation token, so
    /// destroying the component ends the export.
    /// </summary>
    public UniTask RenderInsPagesAsPdfAsync(string path, int sizeMultiplier, Ins_PageDesign_PageItem pageItem,
                                      List<Ins_PageDesign_PageItemMeta> pageMetas)
    {
        return RenderInsPagesAsPdfAsync(path, sizeMultiplier, pageItem, pageMetas, _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Exports pages into one PDF. It waits for any page render to finish and takes the page
    /// camera. Each page is laid out at density = sizeMultiplier * 2 times the paper size and
    /// rendered as density x density tiles of paper size into one large texture. That texture is
    /// JPG-encoded and added as a PDF page. A progress box allows pausing and aborting; an aborted
    /// export writes no file. The finally block restores the edge thickness, page item, texture and
    /// flags on any exit.
    /// </summary>
    private async UniTask RenderInsPagesAsPdfAsync(string path, int sizeMultiplier, Ins_PageDesign_PageItem pageItem,
                                      List<Ins_PageDesign_PageItemMeta> pageMetas,
                                            System.Threading.CancellationToken cancellationToken)
    {
        Ins_InsData insData;
        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(_loadedFileService.LoadedFile, out insData))
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        // Signals the thumbnail loop to stop between pages and not restart, so the export gets the
        // camera next.
        _isWaitingToExport = true;

        try
        {
            // Waits only for the page camera, not for the thumbnail queue.
            while (_isRenderingPage)
            {
                await UniTask.Yield(cancellationToken);
            }
        }
        finally
        {
            // Cleared whether the wait ended normally or by cancellation; a cancelled wait leaves
            // the method before the camera is taken.
            _isWaitingToExport = false;
        }

        _isRenderingPage = true;
        IsExporting = true;
        // Example: sizeMultiplier 1 gives density 2, so each page is rendered as 2 x 2 tiles at
        // twice the paper size.
        int density = sizeMultiplier * 2;
        RenderTexture renderTexture = null;
        bool isEdgeScaled = false;

        try
        {
            pageItem.transform.position = _diffForInstruction;

            // Thicker edges keep their look at the larger export size; isEdgeScaled records that
            // the division back is still owed.
            _thickEdgeEffect.LineThickness *= density;
            isEdgeScaled = true;

            var pageSetupData = insData.PageSetupData;
            Vector2 originalPaperSize = pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
            // Margins are scaled by density here; the paper size is scaled further down, after the
            // Windows adjustment.
            Vector4 originalMargins = pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * density;

            // On the Windows player each paper dimension whose integer part is odd is raised by 1,
            // e.g. 595 becomes 596.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                originalPaperSize = new Vector2(originalPaperSize.x + (int)originalPaperSize.x % 2, originalPaperSize.y + (int)originalPaperSize.y % 2);
            }

            // Full page size in pixels. Example: 600x800 paper at density 2 gives 1200x1600.
            Vector2 paperSize = originalPaperSize * density;

            // Tile-sized render texture: one paper size, reused for every tile of every page.
            renderTexture = RenderTextureGenerator.generateRenderTexture(
                (int)originalPaperSize.x,
                (int)originalPaperSize.y,
                8,
                24,
                FilterMode.Trilinear);

            // The page item is kept inactive outside exports and turned on only while exporting.
            pageItem.gameObject.SetActive(true);

            await UniTask.Yield(cancellationToken);

            // The item is laid out at full export size with its components scaled by density.
            pageItem.AdjustPageSize(paperSize, originalMargins);
            pageItem.SetComponentScale(density);

            // A completed progress box left from earlier is destroyed so a fresh one is created
            // for this export.
            if (ProgressBox.current != null
                && ProgressBox.current.State == Studio.View.Data.ProgressBoxState.Completed)
            {
                UnityEngine.Object.DestroyImmediate(ProgressBox.current.gameObject);
            }

            // An existing, unfinished progress box is reused rather than replaced.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(true, true, 13, "Export the instruction");
                ProgressBox.current.Text = "Export the instruction...";
                ProgressBox.current.setProgressInfo(0, pageMetas.Count);
            }

            bool isAborted = false;
            bool isPaused = false;

            // Abort handling: the box is hidden and the loop paused while a confirmation window is
            // shown. Confirm sets isAborted, Resume does not, and both choices show the box again
            // and resume the loop. The flags are captured locals, so the page loop sees the
            // changes.
            ProgressBox.current.Aborted += () =>
            {
                ProgressBox.current.gameObject.SetActive(false);
                isPaused = true;

                YesNoWindow popup = YesNoWindow.Instantiate("Export is still in progress. Do you really want to stop?",
                    "Warning", "Confirm", "Resume");
                // Resume clears the pause without aborting.
                popup.OnCancel += () =>
                {
                    ProgressBox.current.gameObject.SetActive(true);
                    isPaused = false;
                };
                // The submit result decides whether the export stops; either way the loop wakes
                // up.
                popup.OnSubmit += (isYes) =>
                {
                    if (isYes)
                    {
                        isAborted = true;
                    }

                    ProgressBox.current.gameObject.SetActive(true);
                    isPaused = false;
                };

                isPaused = true;
            };


            int total = pageMetas.Count;

            // Progress starts at 0 of the full page count.
            InstructionRenderingProgress = 0;
            InstructionRenderingTotal = total;


            // Export
            string fileName = "Untitled";


            // The PDF title is the file name without extension, or Untitled for an empty path.
            if (!string.IsNullOrEmpty(path))
            {
                fileName = Path.GetFileNameWithoutExtension(path);
            }

            // The document stays in memory and is only written by createPDF after the loop.
            sharpPDF.pdfDocument myDoc = new sharpPDF.pdfDocument(
                fileName,
                string.Empty,
                false);

            // Pages are exported in the order of pageMetas.
            for (int i = 0; i < total; i++)
            {
                // Pause and Stop
                while (isPaused)
                {
                    // Polls every 100 ms while paused; the cancellation token still ends the wait.
                    await UniTask.Delay(100, false, PlayerLoopTiming.Update, cancellationToken);
                }

                // Aborted (not Completed)
                if (isAborted)
                {
                    // Leaves the page loop; the code after it still runs for cleanup, but no PDF
                    // is written.
                    break;
                }

                // Frees unreferenced assets and memory before the next large page texture is
                // allocated.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();

                // Setting ItemMeta and forcing a redraw switches the reused page item to the next
                // page.
                pageItem.ItemMeta = pageMetas[i];

                pageItem.ForceToDraw();
                await UniTask.DelayFrame(3, PlayerLoopTiming.Update, cancellationToken); // Wait for PageCardList to read the pageItemMetaproperly

                // Saved so every tile offset is measured from the same start and the camera can be
                // put back afterwards.
                var originalCameraPos = _cameraForInstruction.transform.position;
                // Sizes the camera by the unscaled paper height, so one render covers one tile of
                // paper size.
                _cameraForInstruction.orthographicSize = ((float)originalPaperSize.y / _cameraForInstruction.pixelHeight);

                // Full-density page texture that the tiles are copied into.
                Texture2D myTexture = new Texture2D((int)paperSize.x, (int)paperSize.y, TextureFormat.ARGB32, false);
                RenderTexture backupActive = RenderTexture.active;

                // Tile offsets relative to the page centre are (-paperSize/2 + originalPaperSize/2
                // + originalPaperSize * index). Example: width 600 at density 2 gives -300 for x =
                // 0 and +300 for x = 1, the centres of the left and right halves.
                for (int x = 0; x < density; ++x)
                {
                    for (int y = 0; y < density; ++y)
                    {
                        // Reset before each move so ScreenToWorldPoint works from the original
                        // view, not from the previous tile's position.
                        _cameraForInstruction.transform.position = originalCameraPos;
                        // The page-pixel offset is divided by orthographicSize to get screen
                        // pixels from the screen centre; the world point under that screen
                        // position becomes the camera's new position.
                        _cameraForInstruction.transform.position = _cameraForInstruction.ScreenToWorldPoint(new Vector3(
                            Screen.width / 2f + (-paperSize.x / 2 + originalPaperSize.x / 2 + originalPaperSize.x * x) / _cameraForInstruction.orthographicSize,
                            Screen.height / 2f + (-paperSize.y / 2 + originalPaperSize.y / 2 + originalPaperSize.y * y) / _cameraForInstruction.orthographicSize, 0f));

                        _cameraForInstruction.targetTexture = renderTexture;
                        _cameraForInstruction.Render();

                        RenderTexture.active = renderTexture;
                        // Copies the tile to (originalPaperSize.x * x, originalPaperSize.y * y) in
                        // the page texture; the tile x = 1, y = 0 of a 600x800 paper lands at
                        // (600, 0).
                        myTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), (int)(originalPaperSize.x * x), (int)(originalPaperSize.y * y), false);
                        _cameraForInstruction.targetTexture = null;
                    }
                }

                // The camera returns to its saved position after the tiles.
                _cameraForInstruction.transform.position = originalCameraPos;
                myTexture.Apply();

                RenderTexture.active = backupActive;

                // Counted after the page is rendered, so the progress box shows finished pages.
                InstructionRenderingProgress++;

                // use JPG to reduce file size
                byte[] bytes = myTexture.EncodeToJPG();
                // Page and image dimensions use the undensified paper size, while the JPG holds
                // density times as many pixels.
                myDoc.addPage(
                            Mathf.CeilToInt(originalPaperSize.y),
                            Mathf.CeilToInt(originalPaperSize.x))
                        .addImage(bytes, 0, 0, myTexture.height, myTexture.width,
                                  Mathf.CeilToInt(originalPaperSize.y),
                                  Mathf.CeilToInt(originalPaperSize.x));

                if (ProgressBox.current != null)
                {
                    ProgressBox.current.setProgressInfo(InstructionRenderingProgress, InstructionRenderingTotal);
                }
            }

            // The tile texture is destroyed and nulled here, so the finally block does not destroy
            // it a second time.
            DestroyImmediate(renderTexture);
            renderTexture = null;

            // An aborted export discards the collected pages and writes no file.
            if (!isAborted)
            {
                myDoc.createPDF(path);
            }

            pageItem.gameObject.SetActive(false);

            // Undoes the edge scaling; clearing isEdgeScaled stops the finally block from dividing
            // again.
            _thickEdgeEffect.LineThickness /= density;
            isEdgeScaled = false;

            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            // Cleared here before the success window; the finally block clears it again for error
            // paths.
            IsExporting = false;

            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete("Export the instruction");
            }

            // Only a completed export offers the success window.
            if (!isAborted)
            {
                var successWin = Ins_ExportingSuccessWindow.Instantiate();

                successWin.onSubmit += (isOkay) =>
                {
                    // Opens the containing folder with the operating system's shell when the user
                    // confirms and the folder exists.
                    if (isOkay && Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        System.Diagnostics.Process.Start(Path.GetDirectoryName(path));
                    }
                };
            }
        }
        finally
        {
            // Cleanup for exceptions and cancellation: each step runs only when the normal path
            // has not already done it.
            if (renderTexture != null)
            {
                DestroyImmediate(renderTexture);
            }
            // Divides by the same density it multiplied by, returning the edge thickness to its
            // value before the export.
            if (isEdgeScaled)
            {
                _thickEdgeEffect.LineThickness /= density;
            }
            // Hides the page item again, matching the inactive state it had before the export.
            if (pageItem != null)
            {
                pageItem.gameObject.SetActive(false);
            }
            _isRenderingPage = false;
            IsExporting = false;
        }
    }

    /// <summary>
    /// Public entry point that binds the PNG export to the component's cancellation token.
    /// </summary>
    public UniTask RenderInsPagesAsPngAsync(string directory, int sizeMultiplier, bool isTransBg, Ins_PageDesign_PageItem pageItem,
                                            List<Ins_PageDesign_PageItemMeta> pageMetas)
    {
        return RenderInsPagesAsPngAsync(directory, sizeMultiplier, isTransBg, pageItem, pageMetas, _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Exports each page as its own PNG file in directory, using the same wait, density tiling,
    /// pause and abort handling as the PDF export. The page item can be switched to a transparent
    /// background for the export. Files are named after the page's 1-based position in the page
    /// card list plus the size multiplier.
    /// </summary>
    private async UniTask RenderInsPagesAsPngAsync(string directory, int sizeMultiplier, bool isTransBg, Ins_PageDesign_PageItem pageItem,
                                            List<Ins_PageDesign_PageItemMeta> pageMetas,
                                            System.Threading.CancellationToken cancellationToken)
    {
        Ins_InsData insData;
        if (!Script.LDrawFiles.LDrawExtension.TryGetInsData(_loadedFileService.LoadedFile, out insData))
        {
            Debug.LogError("No instruction data found in the loaded file.");
            return;
        }

        // Makes the thumbnail loop stop and stay idle until this export holds the camera.
        _isWaitingToExport = true;
        try
        {
            while (_isRenderingPage)
            {
                await UniTask.Yield(cancellationToken);
            }
        }
        finally
        {
            _isWaitingToExport = false;
        }

        _isRenderingPage = true;
        IsExporting = true;
        int density = sizeMultiplier * 2;
        RenderTexture renderTexture = null;
        bool isEdgeScaled = false;
        try
        {
            // Moves the page item to the camera's offset before it is laid out.
            pageItem.transform.position = _diffForInstruction;

            // Scaled by density for the export and divided back on every exit path, tracked by
            // isEdgeScaled.
            _thickEdgeEffect.LineThickness *= density;
            isEdgeScaled = true;

            var pageSetupData = insData.PageSetupData;
            Vector2 originalPaperSize = pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
            Vector4 originalMargins = pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * density;

            // Same Windows player rounding as the PDF export: odd integer parts are raised by 1.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                originalPaperSize = new Vector2(originalPaperSize.x + (int)originalPaperSize.x % 2, originalPaperSize.y + (int)originalPaperSize.y % 2);
            }

            Vector2 paperSize = originalPaperSize * density;

            // Tile-sized texture reused for every tile of every page.
            renderTexture = RenderTextureGenerator.generateRenderTexture(
                (int)originalPaperSize.x,
                (int)originalPaperSize.y,
                8,
                24,
                FilterMode.Trilinear);

            pageItem.gameObject.SetActive(true);

            await UniTask.Yield(cancellationToken);

            // Set before layout so the page draws without its background during this export; reset
            // at the end and in finally.
            pageItem.IsTransBgForExport = isTransBg;
            pageItem.AdjustPageSize(paperSize, originalMargins);
            pageItem.SetComponentScale(density);

            // An existing progress box is reused as is.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(true, true, 13, "Export the instruction");
                ProgressBox.current.Text = "Export the instruction...";
                ProgressBox.current.setProgressInfo(0, pageMetas.Count);
            }
            // Export
            bool isAborted = false;
            bool isPaused = false;

            // Same pause and abort flow as the PDF export; files already written stay on disk
            // after an abort.
            ProgressBox.current.Aborted += () =>
            {
                ProgressBox.current.gameObject.SetActive(false);
                isPaused = true;

                YesNoWindow popup = YesNoWindow.Instantiate("Export is still in progress. Do you really want to stop?",
                    "Warning", "Confirm", "Resume");
                popup.OnCancel += () =>
                {
                    ProgressBox.current.gameObject.SetActive(true);
                    isPaused = false;
                };
                popup.OnSubmit += (isYes) =>
                {
                    if (isYes)
                    {
                        isAborted = true;
                    }

                    ProgressBox.current.gameObject.SetActive(true);
                    isPaused = false;
                };

                isPaused = true;
            };


            int total = pageMetas.Count;

            InstructionRenderingProgress = 0;
            InstructionRenderingTotal = total;

            // Each iteration renders one page and writes one file.
            for (int i = 0; i < total; ++i)
            {
                // Pause and Stop
                while (isPaused)
                {
                    await UniTask.Delay(100, false, PlayerLoopTiming.Update, cancellationToken);
                }

                // Aborted (not Completed)
                if (isAborted)
                {
                    break;
                }

                // Frees unreferenced assets and memory before the next page texture is allocated.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();

                pageItem.ItemMeta = pageMetas[i];

                pageItem.ForceToDraw();
                await UniTask.DelayFrame(3, PlayerLoopTiming.Update, cancellationToken); // Wait for PageCardList to read the pageItemMetaproperly

                var originalCameraPos = _cameraForInstruction.transform.position;
                _cameraForInstruction.orthographicSize = ((float)originalPaperSize.y / _cameraForInstruction.pixelHeight);

                Texture2D myTexture = new Texture2D((int)paperSize.x, (int)paperSize.y, TextureFormat.ARGB32, false);
                RenderTexture backupActive = RenderTexture.active;

                // Same tiling as the PDF export: density x density renders of paper size, each
                // copied to its offset in the full page texture.
                for (int x = 0; x < density; ++x)
                {
                    for (int y = 0; y < density; ++y)
                    {
                        _cameraForInstruction.transform.position = originalCameraPos;
                        _cameraForInstruction.transform.position = _cameraForInstruction.ScreenToWorldPoint(new Vector3(
                            Screen.width / 2 + (-paperSize.x / 2 + originalPaperSize.x / 2 + originalPaperSize.x * x) / _cameraForInstruction.orthographicSize,
                            Screen.height / 2 + (-paperSize.y / 2 + originalPaperSize.y / 2 + originalPaperSize.y * y) / _cameraForInstruction.orthographicSize, 0f));

                        _cameraForInstruction.targetTexture = renderTexture;
                        _cameraForInstruction.Render();

                        RenderTexture.active = renderTexture;
                        // Each tile is read from the active render texture into its slot of the
                        // page texture.
                        myTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), (int)(originalPaperSize.x * x), (int)(originalPaperSize.y * y), false);
                        _cameraForInstruction.targetTexture = null;
                    }
                }

                _cameraForInstruction.transform.position = originalCameraPos;
                myTexture.Apply();

                RenderTexture.active = backupActive;

                // PNG keeps the alpha channel, which the transparent background setting relies on.
                var bytes = myTexture.EncodeToPNG();

                // Page number is the meta's 1-based index in the card list; a meta that is not in
                // the list gives 0.
                int pageNumber = Ins_PageDesign_PageCardList.Current.PageItemMetaList.IndexOf(pageMetas[i]) + 1;

                // Example: the third page exported with sizeMultiplier 2 (density 4) is written as
                // 3_2x.png; FileMode.Create replaces an existing file of that name.
                using (Stream stream = new FileStream(Path.Combine(directory, pageNumber + "_" + (density / 2) + "x.png"), FileMode.Create))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // Counted after the file is written, so the progress box only counts saved pages.
                InstructionRenderingProgress++;

                if (ProgressBox.current != null)
                {
                    ProgressBox.current.setProgressInfo(InstructionRenderingProgress, InstructionRenderingTotal);
                }
            }

            // Destroyed and nulled so the finally block skips it.
            DestroyImmediate(renderTexture);
            renderTexture = null;

            pageItem.gameObject.SetActive(false);
            // Returns the page item to its normal background.
            pageItem.IsTransBgForExport = false;

            _thickEdgeEffect.LineThickness /= density;
            isEdgeScaled = false;

            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            IsExporting = false;

            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete("Export the instruction");
            }

            // Only a completed export offers to open the output folder.
            if (!isAborted)
            {
                var successWin = Ins_ExportingSuccessWindow.Instantiate();

                successWin.onSubmit += (isOkay) =>
                {
                    // The folder is opened only if it still exists when the user confirms.
                    if (isOkay && Directory.Exists(directory))
                    {
                        System.Diagnostics.Process.Start(directory);
                    }
                };
            }
        }
        finally
        {
            // Cleanup for exceptions and cancellation, mirroring the PDF export's finally block.
            if (renderTexture != null)
            {
                DestroyImmediate(renderTexture);
            }
            if (isEdgeScaled)
            {
                _thickEdgeEffect.LineThickness /= density;
            }
            if (pageItem != null)
            {
                pageItem.gameObject.SetActive(false);
                pageItem.IsTransBgForExport = false;
            }
            _isRenderingPage = false;
            IsExporting = false;
        }
    }
}
