/*
 * Shows the rendered preview image of one instruction step on a design page and lets the user drag
 * it, snap it and pick bricks inside it. Start hooks click, double-click, hover, drag and
 * popup-menu handlers unless IsForRendering is set, and Update runs the deferred snap and texture
 * work at most once per frame. UpdateTexture renders the step through RenderTextureGenerator with
 * a camera scaled from page units to slot pixels, caches the texture at scale 1 and crops a border
 * rectangle from its alpha. Dropping a drag commits a target position offset through
 * _belleMexWrapper, using the snapped offset when UpdateSnapInGuide found one. Picked bricks are
 * mirrored into Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList, which drives
 * the action palette and arrow placement. StepItemMeta must be assigned and Init injected before
 * Start, since Start reads both.
 */
using System.Collections.Generic;
using System.Linq;
using Script.InstructionMaker;
using Script.Services;
using UnityEngine;
using Zenject;

/// <summary>
/// The Depth property required by IDepthSetter writes straight into the cached step data, so depth
/// changes outlive this component.
/// </summary>
public class Ins_PageDesign_StepItem_StepPreview : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{
    /// <summary>
    /// The value 1 marks the on-page preview: only then is a rendered texture written back to
    /// StepItemMeta and the crop rectangle recomputed, and any other value renders anew on every
    /// UpdateTexture call.
    /// </summary>
    public int ComponentScale { get; set; }

    private delegate void VoidDelegate();

    /// <summary>
    /// Signature of the local snap test in UpdateSnapInGuide: a candidate screen-pixel offset, the
    /// guide position and the guide width and height to show if the candidate wins.
    /// </summary>
    private delegate void SnapInDelegate(Vector2 newDiff, Vector2 guidePos, int guideLineWidth, int guideLinghtHeight);

    private delegate void SnapInDelegate2(Vector2 newDiff, VoidDelegate callback);

    /// <summary>
    /// Found in Awake, and used only to reach the page item when arrow points are converted to page
    /// coordinates.
    /// </summary>
    private Ins_PageDesign_StepItem _parentStepItem;

    [SerializeField] public SBPopupListRoot _previewAreaPopUpListRoot;

    [SerializeField] private ToolTipText _tooltip;

    public UIWidget m_BorderArea;

    /// <summary>
    /// World point under the mouse at drag start; each drag event places the widget at the parent
    /// origin plus the mouse travel since this point.
    /// </summary>
    private Vector3 m_dragStartPosition;

    public UIEventListener m_EventListener;

    public GameObject m_GameObject_Controller;

    /// <summary>
    /// First brick of the selection, pushed into SelectionManager.HeaderBrick before rendering and
    /// used to anchor the action palette.
    /// </summary>
    private LDrawPart m_HeaderBrickForBufferExchange;

    private bool m_isHover;

    /// <summary>
    /// Set by drag events and cleared in Update, so many drag events in one frame cost one snap
    /// computation.
    /// </summary>
    private bool m_IsNeedUpdateSnapInGuide;

    /// <summary>
    /// Set by slot resizes and cache changes and cleared in Update or at the start of
    /// UpdateTexture, so repeated requests in a frame lead to one render.
    /// </summary>
    private bool m_IsNeedUpdateTexture;

    private bool m_IsOnDragging;

    /// <summary>
    /// Written by UpdateSnapInGuide and read when a drag ends to choose between the snapped offset
    /// and the free drop offset.
    /// </summary>
    private bool m_IsSnapped;

    /// <summary>
    /// Brick under the cursor as last found by HandleMouseMove; a change triggers a redraw so the
    /// render highlights the new brick.
    /// </summary>
    private LDrawPart m_PointingBrickForBufferExchange;

    /// <summary>
    /// Palette hover result from the previous mouse move, kept so a redraw happens only when that
    /// state flips.
    /// </summary>
    private bool m_PrevActionPaletteHoverState;

    /// <summary>
    /// Bricks picked in this preview; order matters because element 0 becomes the header brick.
    /// </summary>
    private List<LDrawPart> m_SelectingBrickListForBufferExchange = new List<LDrawPart>();

    public UISprite m_SnapInGuideHorizontal;

    public UISprite m_SnapInGuideVertical;

    /// <summary>
    /// World-space target offset computed while snapped, used as-is on drag end.
    /// </summary>
    private Vector3 m_SnappedPosDiff;

    private Ins_PageDesign_StepItemMeta m_StepItemMeta;

    public UITexture m_texture;

    public UITexture m_texturePrevStep;

    public UIWidget m_Widget;

    /// <summary>
    /// Camera from the latest render, stored back in page units; arrow placement and newly created
    /// buffer-exchange items reuse it, and both UpdateTexture and UpdatePrevStepTexture overwrite
    /// it.
    /// </summary>
    private Studio.DataModel.Camera.CameraControlInfo newCameraControlInfo;

    private Ins_PageDesignZoomController _insPageDesignZoomController;

    private ILoadedFileService _loadedFileService;

    private BelleMexWrapper _belleMexWrapper;

    private SelectionManager _selectionManager;

    private Studio.Presentation.Services.ITooltipService _tooltipService;

    /// <summary>
    /// Set only by UpdateSlotSize; used as the render size in pixels and, divided by the paper
    /// height, as the page-to-slot zoom factor.
    /// </summary>
    private float SlotWidth { get; set; }

    private float SlotHeight { get; set; }

    /// <summary>
    /// Moves the preview-changed subscription from the old meta to the new one so only the current
    /// meta can request texture updates.
    /// </summary>
    public Ins_PageDesign_StepItemMeta StepItemMeta
    {
        get => m_StepItemMeta;
        set
        {
            // Returning on the same instance keeps the handler from being subscribed twice.
            if (m_StepItemMeta == value)
                return;
            if (m_StepItemMeta != null)
                m_StepItemMeta.onStepPreviewChanged -= HandleCachedStepPreviewChanged;
            m_StepItemMeta = value;
            m_StepItemMeta.onStepPreviewChanged += HandleCachedStepPreviewChanged;
        }
    }

    public bool IsForRendering { get; set; }

    public bool IsNeedToUpdateScreenRectForStep { get; set; }

    public int Depth
    {
        set => StepItemMeta.CachedStepItemData.StepPreviewDepth = value;
    }

    /// <summary>
    /// Resizes the outer widget and both textures, marks the cache dirty when its pixel size
    /// differs from the new slot and defers the render to the next Update.
    /// </summary>
    public void UpdateSlotSize(float slotWidth, float slotHeight)
    {
        SlotWidth = slotWidth;
        SlotHeight = slotHeight;

        m_Widget.SetRect(0f, 0f, SlotWidth, SlotHeight);
        m_texture.SetRect(0f, 0f, SlotWidth, SlotHeight);
        m_texturePrevStep.SetRect(0f, 0f, SlotWidth, SlotHeight);

        // Compared as truncated ints because makeTexture is called with (int)SlotWidth and
        // (int)SlotHeight; a cached 300x200 texture stays valid for a 300.7x200 slot but becomes
        // dirty for 320x200.
        if (StepItemMeta.CachedStepPreview != null)
            if (StepItemMeta.CachedStepPreview.width != (int) slotWidth ||
                StepItemMeta.CachedStepPreview.height != (int) slotHeight)
                StepItemMeta.IsCachedStepPreviewDirty = true;

        m_IsNeedUpdateTexture = true;
    }

    /// <summary>
    /// Only the scale-1 instance shows the cached texture, so other scales ignore cache changes;
    /// the comparison skips a refresh when the new cache is already on screen.
    /// </summary>
    private void HandleCachedStepPreviewChanged()
    {
        if (ComponentScale != 1) return;

        if (m_texture.mainTexture != StepItemMeta.CachedStepPreview) m_IsNeedUpdateTexture = true;
    }

    public void SetComponentScale(int newScale)
    {
        ComponentScale = newScale;
    }

    /// <summary>
    /// Any modifier key counts: it makes clicks toggle bricks instead of replacing the selection,
    /// turns snapping off during a drag and requests the default camera on drop.
    /// </summary>
    public bool IsCombinationKeyPressed()
    {
        return Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsShift ||
               Ins_KeyboardShortCutManager.IsCtrl;
    }

    /// <summary>
    /// Done in Awake so the parent step item is known before Start wires any handler that places
    /// arrows.
    /// </summary>
    private void Awake()
    {
        _parentStepItem = GetComponentInParent<Ins_PageDesign_StepItem>();
    }

    private void Start()
    {
        // Snap guides and the previous-step overlay start hidden and only appear while a drag is
        // near a snap target.
        m_SnapInGuideHorizontal.gameObject.SetActive(false);
        m_SnapInGuideVertical.gameObject.SetActive(false);
        m_texturePrevStep.gameObject.SetActive(false);
        m_texturePrevStep.mainTexture = null;

        // Instances made for rendering get no input handlers, but still receive depth and
        // selection updates below.
        if (!IsForRendering)
        {
            m_SelectingBrickListForBufferExchange.Clear();
            m_PointingBrickForBufferExchange = null;

            Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleChange;

            // A double-click on any brick appends every sub-primitive of the step to the selection
            // list, then publishes the list and redraws.
            m_EventListener.onDoubleClick += delegate
            {
                Ray ray;
                var pointingBrick = GetPointingBrick(out ray);
                if (pointingBrick != null)
                {
                    foreach (var subPrimitive in StepItemMeta.LDrawStep.SubPrimitives)
                        m_SelectingBrickListForBufferExchange.Add(subPrimitive as LDrawPart);
                    HandleSelectingBufferExchangeItems();
                }
            };

            m_EventListener.onClick += delegate
            {
                // The action palette gets first refusal; when it takes the click, its displacement
                // is converted from grid units to world units by UnitValueXZ and applied to the
                // page's current buffer-exchange items.
                if (ActionPaletteForBufferExchange.IsInstantiated &&
                    ActionPaletteForBufferExchange.Instance.OnClick(out var displacementDiff))
                {
                    // The user data carries the world-space displacement and IsShowArrow set to
                    // true.
                    var userData = new Dictionary<string, object>();
                    userData.Add("DisplacementDiff",
                        displacementDiff * (float) Studio.Connectivity.GridExtensions.UnitValueXZ(Studio.Connectivity.GridType.WorldCoordinate));
                    userData.Add("IsShowArrow", true);
                    _belleMexWrapper.Ins_PageDesign_ChangeBufferExchanges(
                        Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList, userData);
                }
                else
                {
                    Ray ray;
                    var pointingBrick = GetPointingBrick(out ray);
                    if (pointingBrick != null)
                    {
                        // A plain click replaces the selection and a modified click toggles one
                        // brick; with {A} selected, Ctrl-click A gives {}, Ctrl-click B gives
                        // {A,B} and a plain click on B gives {B}.
                        if (!IsCombinationKeyPressed())
                            m_SelectingBrickListForBufferExchange.Clear();
                        if (m_SelectingBrickListForBufferExchange.Contains(pointingBrick))
                            m_SelectingBrickListForBufferExchange.Remove(pointingBrick);
                        else
                            m_SelectingBrickListForBufferExchange.Add(pointingBrick);
                    }
                    else
                    {
                        // Clicking empty preview area drops the brick selection and selects the
                        // preview itself as the page component.
                        m_SelectingBrickListForBufferExchange.Clear();
                        Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta,
                            Ins_PageDesign_PageView.SelectingComponentT.StepPrview);
                    }
                }

                // Runs for every click path so the page's buffer-exchange list always matches this
                // preview's selection.
                HandleSelectingBufferExchangeItems();
            };

            // Hovering switches the cursor, shows the controller object and hooks mouse moves;
            // leaving unhooks them and clears the brick highlight.
            m_EventListener.onHover += delegate(GameObject obj, bool isOver)
            {
                m_isHover = isOver;
                if (MouseCursorManager.Current != null)
                {
                    if (isOver)
                        MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.DraggingComponent);
                    else
                        MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
                }

                m_GameObject_Controller.SetActive(isOver);
                if (isOver)
                {
                    // Removing before adding keeps exactly one subscription even when hover-enter
                    // fires twice.
                    UICamera.onMouseMove -= HandleMouseMove;
                    UICamera.onMouseMove += HandleMouseMove;
                }
                else
                {
                    UICamera.onMouseMove -= HandleMouseMove;
                    if (m_PointingBrickForBufferExchange != null)
                    {
                        m_PointingBrickForBufferExchange = null;
                        // During a drag the highlight change waits, because a redraw would reset
                        // the widget position.
                        if (!m_IsOnDragging) RedrawTexture();
                    }
                }
            };

            // Each drag starts unsnapped with no pending guide update and asks for the step's
            // screen rectangle to be refreshed.
            m_EventListener.onDragStart += delegate
            {
                m_IsOnDragging = true;
                m_IsSnapped = false;
                m_IsNeedUpdateSnapInGuide = false;
                m_dragStartPosition = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                IsNeedToUpdateScreenRectForStep = true;
            };

            m_EventListener.onDrag += delegate
            {
                // 카메라 현재 줌 레벨과 시포전환 상태에 따른 이동 영역 보정.
                var diffFromOrigin = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition) - m_dragStartPosition;
                // Parent world origin plus mouse travel, so the widget's local position holds the
                // drag offset until UpdateTexture resets it to zero.
                m_Widget.transform.position = diffFromOrigin +
                                              m_Widget.parent.transform.localToWorldMatrix.MultiplyPoint3x4(
                                                  Vector3.zero);

                // The snap test runs in the next Update instead of per drag event.
                m_IsNeedUpdateSnapInGuide = true;
            };

            m_EventListener.onDragEnd += delegate
            {
                m_IsOnDragging = false;
                // 높이 넓이가 0은 아니기 때문에 스냅에 걸리지 않았더라도, 기존 guide가 보여 있으면, 꺼준다.
                m_SnapInGuideHorizontal.gameObject.SetActive(false);
                // Guides and overlay are hidden on every drop, snapped or not, since they may
                // still be showing from the last drag frame.
                m_SnapInGuideVertical.gameObject.SetActive(false);
                m_texturePrevStep.gameObject.SetActive(false);

                // Without a usable camera the drop commits nothing.
                var stepData = StepItemMeta.ContentsItemData as Ins_StepItemData;
                var usedCameraControlInfo = stepData.GetUsedCameraControlInfo();
                if (usedCameraControlInfo == null) return;

                // Offsets under 0.1 world units count as none, the same threshold UpdateTexture
                // uses; the copy leaves the stored camera untouched.
                if (StepItemMeta.CachedStepItemData.TargetPosOffset.magnitude > 0.1f)
                {
                    usedCameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo(usedCameraControlInfo);
                    usedCameraControlInfo.TargetPos += StepItemMeta.CachedStepItemData.TargetPosOffset;
                }

                // The default camera is requested when the preview snapped or a modifier key is
                // held.
                var isUseDefaultCameraControlInfo = m_IsSnapped || IsCombinationKeyPressed();

                Vector3 targetPosOffset;

                if (m_IsSnapped)
                {
                    targetPosOffset = m_SnappedPosDiff;
                }
                else
                {
                    // The free drop converts the widget offset from page units to screen pixels
                    // with Screen.height over paper height, then to a world shift added to the old
                    // offset; with an 800 px screen, a 1000 px paper and a 50-unit drag, the shift
                    // is taken for 40 pixels.
                    targetPosOffset = stepData.TargetPosOffset +
                                      Ins_RenderTextureWorldExtension.Current.GetWorldPosDiffFromScreenPos(
                                          usedCameraControlInfo, Vector2.zero,
                                          (Vector2) m_Widget.transform.localPosition *
                                          Screen.height /
                                          StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
                                              .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y);
                }

                // The widget itself snaps back only on the next render, once the new offset is
                // part of the camera.
                _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview(stepData, targetPosOffset,
                    isUseDefaultCameraControlInfo);
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta,
                    Ins_PageDesign_PageView.SelectingComponentT.StepPrview);
            };

            // Menu entries are matched by their untranslated text; the two alignment entries move
            // the preview with the default camera, and any other text is handed to the depth
            // controller.
            _previewAreaPopUpListRoot.onSelectMenuItem += delegate(SBMenuItem item)
            {
                var rawText = item.OriginalText;
                switch (rawText)
                {
                    case "Align to Previous Step Image":
                        _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview(StepItemMeta.CachedStepItemData, Script.InstructionMaker.Ins_PageDesign_StepPreviewUtility.GetSnapToPrevStepTargetPosOffset(StepItemMeta), true);
                        break;
                    case "Align to Current Step Center":
                        _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview(StepItemMeta.CachedStepItemData, Script.InstructionMaker.Ins_PageDesign_StepPreviewUtility.GetSnapToCenterTargetPosOffset(StepItemMeta, ComponentScale), true);
                        break;
                    case "Apply Current Camera to the Followings":
                        ApplyCurrentCameraToFollowings();
                        break;
                    default:
                        {
                            // Depth is read before and after the controller runs so the change can
                            // be recorded as a single step.
                            var prevDepth = StepItemMeta.CachedStepItemData.StepPreviewDepth;

                            GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);

                            var curDepth = StepItemMeta.CachedStepItemData.StepPreviewDepth;

                            // The range passed brackets both depths: moving from 3 to 5 passes 2
                            // and 6, and moving from 5 to 3 passes 6 and 2.
                            if (curDepth > prevDepth)
                            {
                                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepPreview, prevDepth - 1, curDepth + 1);
                            }
                            else
                            {
                                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepPreview, prevDepth + 1, curDepth - 1);
                            }
                            break;
                        }
                }
            };
        }

        // Every instance applies the stored depth to its DepthController, so StepItemMeta must
        // already be set when Start runs.
        GetComponent<DepthController>().Depth = StepItemMeta.CachedStepItemData.StepPreviewDepth;

        EventDelegate.Add(_selectionManager.onChanged, HandleSelectionChanged);
        // Called once directly so tooltip state matches a selection made before this component
        // started.
        HandleSelectionChanged();
    }

    private void OnDestroy()
    {
        // Removed unconditionally because the pointer may still be over the preview when it is
        // destroyed.
        UICamera.onMouseMove -= HandleMouseMove;
        if (!IsForRendering)
        {
            if (StepItemMeta != null)
            {
                // The cached texture may show selection or hover highlights, so it is marked dirty
                // to make the next view render without them.
                if (m_SelectingBrickListForBufferExchange.Count != 0 || m_PointingBrickForBufferExchange != null)
                    StepItemMeta.IsCachedStepPreviewDirty = true;

                foreach (var bufferExchangeItemData in StepItemMeta.CachedStepItemData.BufferExchangeItemDataList)
                    bufferExchangeItemData.OnDataChanged -= HandleBufferExchangeItemDataChanged;
            }

            // The page view event is static, so it must be dropped here or it would keep calling
            // into this destroyed instance.
            Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleChange;

            if (ActionPaletteForBufferExchange.IsInstantiated) ActionPaletteForBufferExchange.Destroy();
        }

        if (StepItemMeta != null)
            StepItemMeta.onStepPreviewChanged -= HandleCachedStepPreviewChanged;

        EventDelegate.Remove(_selectionManager.onChanged, HandleSelectionChanged);
    }

    /// <summary>
    /// Handles each flag at most once per frame, snapping first so any widget correction is in
    /// place before a render resets the widget position.
    /// </summary>
    private void Update()
    {
        if (m_IsNeedUpdateSnapInGuide)
        {
            UpdateSnapInGuide();
            m_IsNeedUpdateSnapInGuide = false;
        }

        if (m_IsNeedUpdateTexture)
        {
            UpdateTexture();
            m_IsNeedUpdateTexture = false;
        }
    }

    /// <summary>
    /// Renders at once rather than in Update, after refreshing the action palette; mouse moves pass
    /// notifyEvent false so hover changes do not notify the page.
    /// </summary>
    private void RedrawTexture(bool notifyEvent = true)
    {
        if (!IsForRendering) HandleDrawActionPaletteForBufferExchange();

        StepItemMeta.IsCachedStepPreviewDirty = true;
        UpdateTexture();

        if (notifyEvent) StepItemMeta.ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    /// <summary>
    /// Only activated buffer exchanges whose arrow is shown get their arrow points moved for the
    /// given camera.
    /// </summary>
    private void UpdateBufferExchangeArrows(Studio.DataModel.Camera.CameraControlInfo cameraControlInfo)
    {
        foreach (var bufferExchangeItemData in StepItemMeta.CachedStepItemData.BufferExchangeItemDataList)
            if (bufferExchangeItemData.IsActivated && bufferExchangeItemData.IsShowArrow)
                ApplyBufferExchangeArrowPosition(StepItemMeta.CachedStepItemData, bufferExchangeItemData,
                    cameraControlInfo);
    }

    /// <summary>
    /// A clean cache at scale 1 reuses the stored texture and crop; otherwise the step is rendered
    /// again, and both paths end by applying the crop and moving arrows.
    /// </summary>
    public void UpdateTexture()
    {
        if (StepItemMeta == null || StepItemMeta.CachedStepItemData == null ||
            StepItemMeta.CachedStepItemData.SerializedStep == null) return;

        m_IsNeedUpdateTexture = false;
        var texture = StepItemMeta.CachedStepPreview;
        var borderRect = StepItemMeta.CachedStepPreviewBorderRect;
        // Scales other than 1 always render, because the cache holds only the scale-1 image.
        if (StepItemMeta.IsCachedStepPreviewDirty || ComponentScale != 1)
        {
            // A step whose model is gone cannot be rendered, so the current image stays as it is.
            if (StepItemMeta.CachedStepItemData.SerializedStep.LDrawStep.ParentModel == null) return;

            // Displacements are added to parts for the render and taken off at 441, so the image
            // shows exchanged positions while the stored positions stay unchanged.
            SetBufferExchangeDisplacementToPart(true);
            var cameraControlInfo = Ins_RenderTextureWorldExtension.GetCameraControlInfo(
                StepItemMeta.CachedStepItemData.SerializedStep, m_texture.width, m_texture.height,
                ComponentScale, !StepItemMeta.CachedStepItemData.IsForcedTargetPosOffset);
            // Copied so the offset and zoom below never change the step's stored camera.
            cameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo(cameraControlInfo);
            var tranPosForWidget = StepItemMeta.CachedStepItemData.TargetPosOffset;
            if (tranPosForWidget.magnitude > 0.1f)
                cameraControlInfo.TargetPos +=
                    StepItemMeta.CachedStepItemData.TargetPosOffset;
            // Converts zoom from page units to slot pixels: a 300 px slot on a 1200 px paper at
            // scale 1 multiplies the scale by 0.25, and the stored camera is divided by the same
            // factor afterwards.
            cameraControlInfo.OrthographicScale *= SlotHeight /
                                                   StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
                                                       .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y / ComponentScale;
            // For Loading when exchanging Branch who have own group(submodel)
            if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.CurrentStep != StepItemMeta.LDrawStep)
                Ins_StepEditor.Current.CurrentStep = StepItemMeta.LDrawStep;
            // The step editor is pointed at this step and its model first, since the render and
            // the brick lookups work on the editor's current step.
            if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != StepItemMeta.LDrawStep.ParentModel)
                Ins_StepEditor.Current.ActiveModel = StepItemMeta.LDrawStep.ParentModel;

            // The shared SelectionManager is loaded with this preview's selection, hovered brick
            // and header so the render can highlight them; this replaces whatever it held before.
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(m_SelectingBrickListForBufferExchange);
            SelectionManager.Instance.PointingBrickInfo = new Script.Supports.PointingBrickInfo(m_PointingBrickForBufferExchange);
            SelectionManager.Instance.HeaderBrick = m_HeaderBrickForBufferExchange;

            // Suppose that, when having group(or multi group), step preview always rendered in Active Model.
            // We assum that, so it makes texture together.(If not, draw texture each group)
            texture = RenderTextureGenerator.makeTexture(StepItemMeta.LDrawStep, (int) SlotWidth, (int) SlotHeight,
                cameraControlInfo, out newCameraControlInfo,
                StepItemMeta.CachedStepItemData.SerializedStep.LDrawStep.ParentModel.Steps.IndexOf(
                    StepItemMeta.CachedStepItemData.SerializedStep.LDrawStep) != 0,
                (StepItemMeta.ContentsItemData as Ins_StepItemData).IsUseDefaultCameraControlInfo(),
                componentScale: ComponentScale, highlightSelectingBrick: !IsForRendering,
                adjustCameraToShowAllNewBricks: !StepItemMeta.CachedStepItemData.IsForcedTargetPosOffset);
            // Undoes the displacement added at 409 right after the render, before anything else
            // reads part positions.
            SetBufferExchangeDisplacementToPart(false);
            if (newCameraControlInfo != null)
            {
                // The reported camera is converted back to page units and stored as the step's
                // camera, and as its default camera when that one is in use.
                newCameraControlInfo.OrthographicScale /=
                    SlotHeight / StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
                                    .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y
                    / ComponentScale;
                // Cleared because the new camera already includes the old offset.
                StepItemMeta.CachedStepItemData.TargetPosOffset = Vector3.zero;
                StepItemMeta.CachedStepItemData.CameraControlInfo =
                    new Studio.DataModel.Camera.CameraControlInfo(newCameraControlInfo);
                if ((StepItemMeta.ContentsItemData as Ins_StepItemData).IsUseDefaultCameraControlInfo())
                    (StepItemMeta.ContentsItemData as Ins_StepItemData).DefaultCameraControlInfo =
                        StepItemMeta.CachedStepItemData.CameraControlInfo;
            }

            // For Pre&Next Step Preview. We do not create More texture instead, use first texture,
            // and Just move the widget. So when number of steps are few, there is no need to clipping.
            if (ComponentScale == 1) StepItemMeta.CachedStepPreview = texture;

            // The widget returns to its rest position now that the image reflects the committed
            // move.
            m_Widget.transform.localPosition = Vector3.zero;

            // When the render reports no camera, the camera passed in is kept and converted back
            // to page units the same way.
            if (newCameraControlInfo == null)
            {
                newCameraControlInfo = cameraControlInfo;
                newCameraControlInfo.OrthographicScale /=
                    SlotHeight / StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
                                    .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y
                    / ComponentScale;
            }

            // Crops to the opaque pixels: each side is the first column or row with alpha above
            // zero, widened by 1 and then by 10 px, clamped to the texture; on a 300 px wide image
            // with opaque columns 50 to 249, x runs from 39 to 260, clamped to 260.
            if (ComponentScale == 1)
            {
                var origWidth = texture.width;
                var origHeight = texture.height;

                // -10 marks "not found"; a fully transparent image ends with every bound clamped
                // to 0, giving an empty rectangle.
                var clippingMargin = -10;
                var border_minX = clippingMargin;
                var border_minY = clippingMargin;
                var border_maxX = clippingMargin;
                var border_maxY = clippingMargin;

                // The cast requires the render to return a Texture2D; pixels come row by row from
                // the bottom-left, at index y * width + x.
                var scanned = ((Texture2D) texture).GetPixels();

                // Scan for min X.
                for (var x = 0; x < origWidth; x++)
                {
                    for (var y = 0; y < origHeight; y++)
                        if (scanned[y * origWidth + x].a > 0)
                        {
                            border_minX = x - 1;
                            break;
                        }
                    if (border_minX != clippingMargin) break;
                }

                border_minX = Mathf.Max(border_minX - 10, 0);

                // Scan for max X.
                for (var x = origWidth - 1; x >= border_minX; x--)
                {
                    for (var y = 0; y < origHeight; y++)
                        if (scanned[y * origWidth + x].a > 0)
                        {
                            border_maxX = x + 1;
                            break;
                        }
                    if (border_maxX >= 0) break;
                }

                border_maxX = Mathf.Min(border_maxX + 10, origWidth);

                // Scan for min Y.
                for (var y = 0; y < origHeight; y++)
                {
                    // Row scans only cover the columns already found, so the vertical bounds
                    // ignore pixels cut by the horizontal crop.
                    for (var x = border_minX; x < border_maxX; x++)
                        if (scanned[y * origWidth + x].a > 0)
                        {
                            border_minY = y - 1;
                            break;
                        }
                    if (border_minY != clippingMargin) break;
                }

                border_minY = Mathf.Max(border_minY - 10, 0);

                // Scan for max Y.
                for (var y = origHeight - 1; y >= border_minY; y--)
                {
                    for (var x = border_minX; x < border_maxX; x++)
                        if (scanned[y * origWidth + x].a > 0)
                        {
                            border_maxY = y + 1;
                            break;
                        }
                    if (border_maxY >= 0) break;
                }

                border_maxY = Mathf.Min(border_maxY + 10, origHeight);
                // Stored in scale-1 units using integer division; at scale 1 the division changes
                // nothing, and 548 multiplies back by the current scale.
                borderRect = new Rect(border_minX / ComponentScale, border_minY / ComponentScale,
                    (border_maxX - border_minX) / ComponentScale, (border_maxY - border_minY) / ComponentScale);

                StepItemMeta.CachedStepPreviewBorderRect = borderRect;
            }
        }

        // The cached crop is applied even when no render happened, so a texture reused from the
        // cache keeps its rectangle.
        if (texture != null)
        {
            m_BorderArea.SetRect(borderRect.x * ComponentScale, borderRect.y * ComponentScale,
                borderRect.width * ComponentScale, borderRect.height * ComponentScale);
            m_texture.mainTexture = texture;
            m_texture.gameObject.SetActive(true);
        }

        // Arrows follow the latest camera even when the cached image was reused.
        UpdateBufferExchangeArrows(newCameraControlInfo);
    }

    /// <summary>
    /// Renders the previous step at scale 1, without highlight, into the overlay shown while
    /// dragging near the previous-step snap; it is cleared when no previous step qualifies.
    /// </summary>
    private void UpdatePrevStepTexture()
    {
        if (StepItemMeta == null || StepItemMeta.CachedStepItemData == null ||
            StepItemMeta.CachedStepItemData.SerializedStep == null) return;

        var prevStepData = StepItemMeta.CachedStepItemData.CanSnapinToPrevStepPreview();

        if (prevStepData == null)
        {
            m_texturePrevStep.mainTexture = null;
            return;
        }

        if (prevStepData.SerializedStep.LDrawStep.ParentModel == null) return;

        Texture tempTexture = null;
        if (prevStepData == null || tempTexture == null)
        {
            const int scale = 1;

            var defaultStep = prevStepData.SerializedStep.LDrawStep;

            var cameraControlInfo =
                Ins_RenderTextureWorldExtension.GetCameraControlInfo(prevStepData.SerializedStep,
                    m_texture.width,
                    m_texture.height, scale, !prevStepData.IsForcedTargetPosOffset);
            cameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo(cameraControlInfo);
            var tranPosForWidget = prevStepData.TargetPosOffset;
            if (tranPosForWidget.magnitude > 0.1f)
                cameraControlInfo.TargetPos +=
                    prevStepData.TargetPosOffset;
            // Same page-to-pixel zoom as in UpdateTexture, but based on the main texture height
            // and a fixed scale of 1.
            cameraControlInfo.OrthographicScale *= m_texture.height /
                                                   prevStepData.ParentInsData.PageSetupData
                                                       .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y / scale;

            // For Loading when exchanging Branch who have own group(submodel)
            _loadedFileService.LoadedFile.ActiveModel = defaultStep.ParentModel;

            // The selection is cleared so no brick is highlighted in the overlay.
            SelectionManager.Instance.clearSelection();

            // Suppose that, when having group(or multi group), step preview prev always rendered in Active Model.
            // We assum that, so it makes texture together.(If not, draw texture each group)
            tempTexture = RenderTextureGenerator.makeTexture(defaultStep, (int) SlotWidth,
                (int) SlotHeight, cameraControlInfo, out newCameraControlInfo,
                false, prevStepData.IsUseDefaultCameraControlInfo(), false, scale, highlightSelectingBrick: false, adjustCameraToShowAllNewBricks: false);
        }

        // Also overwrites newCameraControlInfo through the render's out parameter.
        m_texturePrevStep.mainTexture = tempTexture;
    }

    /// <summary>
    /// On each mouse move over the preview, finds the brick under the cursor, lets the action
    /// palette test its hover, redraws on any change and updates the controller object and the
    /// cursor.
    /// </summary>
    private void HandleMouseMove(Vector2 delta)
    {
        // Mouse moves are ignored while an export is running.
        if (Ins_RenderTextureWorldExtension.IsExporting) return;

        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            // The world that holds the action palette is set back to the origin before the palette
            // tests the ray.
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        Ray ray;
        var pointingBrick = GetPointingBrick(out ray);

        var actionPaletteHoverState = false;
        if (ActionPaletteForBufferExchange.IsInstantiated)
        {
            ActionPaletteForBufferExchange.Instance.targetRay = ray;
            actionPaletteHoverState = ActionPaletteForBufferExchange.Instance.OnMouseMove();
        }

        var needRedraw = false;

        // A redraw happens only when palette hover or the pointed brick changes, not on every
        // move.
        if (actionPaletteHoverState != m_PrevActionPaletteHoverState)
        {
            needRedraw = true;
            m_PrevActionPaletteHoverState = actionPaletteHoverState;
        }

        if (m_PointingBrickForBufferExchange != pointingBrick)
        {
            m_PointingBrickForBufferExchange = pointingBrick;
            // During a drag the pointed brick is still recorded but not redrawn, since a render
            // would reset the dragged widget.
            if (!m_IsOnDragging) needRedraw = true;
        }

        if (needRedraw) RedrawTexture(false);

        // The drag controller shows only while the cursor is over neither a brick nor the palette,
        // and always during a drag.
        m_GameObject_Controller.SetActive(pointingBrick == null && !actionPaletteHoverState || m_IsOnDragging);

        // Because | binds tighter than &&, this reads "not dragging and (over a brick or the
        // palette)", which gives the normal cursor for picking.
        if (!m_IsOnDragging && pointingBrick != null | actionPaletteHoverState)
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        else if (m_isHover || m_IsOnDragging)
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.DraggingComponent);
        else
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
    }

    /// <summary>
    /// Adds or removes each activated exchange's displacement on the step's parts; calls must come
    /// in true/false pairs, with no change to activation or displacement between them, or positions
    /// drift.
    /// </summary>
    private void SetBufferExchangeDisplacementToPart(bool isApplying)
    {
        var allPartList = StepItemMeta.LDrawStep.SubParts;

        if (isApplying)
        {
            foreach (var ldrawPart in allPartList)
            {
                var bufferExchangeItemData = StepItemMeta.CachedStepItemData.GetBufferExchange(ldrawPart);
                if (bufferExchangeItemData != null && bufferExchangeItemData.IsActivated)
                    ldrawPart.Position += bufferExchangeItemData.Displacement;
            }
        }
        else
        {
            foreach (var ldrawPart in allPartList)
            {
                var bufferExchangeItemData = StepItemMeta.CachedStepItemData.GetBufferExchange(ldrawPart);
                if (bufferExchangeItemData != null && bufferExchangeItemData.IsActivated)
                    ldrawPart.Position -= bufferExchangeItemData.Displacement;
            }
        }
    }

    /// <summary>
    /// The tooltip works only while nothing is selected, and any visible tooltip is hidden once a
    /// selection exists.
    /// </summary>
    private void HandleSelectionChanged()
    {
        _tooltip.enabled = _selectionManager.SelectingCount == 0;
        if (_selectionManager.SelectingCount > 0)
            _tooltipService.HideTooltip();
    }

    private void HandleChange()
    {
        // Unity's == is true for a destroyed component, so the static page event does nothing once
        // this instance is gone.
        if (this == null) return;

        // When the page selects something other than a buffer exchange, this preview drops its
        // brick selection and palette and redraws without highlight.
        if (m_SelectingBrickListForBufferExchange.Count != 0 &&
            Ins_PageDesign_PageView.Current.SelectingComponentType !=
            Ins_PageDesign_PageView.SelectingComponentT.BufferExchange)
        {
            m_SelectingBrickListForBufferExchange.Clear();
            if (ActionPaletteForBufferExchange.IsInstantiated) ActionPaletteForBufferExchange.Destroy();
            RedrawTexture();

            m_texturePrevStep.mainTexture = null;
        }
    }

    /// <summary>
    /// Picks the header brick and shows the palette only for a non-empty selection in which no
    /// picked brick has a deactivated exchange; bricks without an exchange do not block it, so {A
    /// activated, B none} shows the palette and {A activated, B deactivated} removes it.
    /// </summary>
    private void HandleDrawActionPaletteForBufferExchange()
    {
        if (m_SelectingBrickListForBufferExchange.Count > 0)
            m_HeaderBrickForBufferExchange = m_SelectingBrickListForBufferExchange[0];
        else m_HeaderBrickForBufferExchange = null;

        SelectionManager.Instance.HeaderBrick = m_HeaderBrickForBufferExchange;

        var needActionPalette = true;
        foreach (var selectingBrick in m_SelectingBrickListForBufferExchange)
        {
            var bufferExchangeData = StepItemMeta.CachedStepItemData.GetBufferExchange(selectingBrick);
            if (bufferExchangeData != null && bufferExchangeData.IsActivated == false) needActionPalette = false;
        }

        if (m_SelectingBrickListForBufferExchange.Count == 0) needActionPalette = false;

        if (needActionPalette)
        {
            // The palette is placed only when a camera exists, parented to the preview render
            // world with its transform reset.
            if (StepItemMeta.CachedStepItemData.GetUsedCameraControlInfo() != null &&
                m_HeaderBrickForBufferExchange != null)
            {
                ActionPaletteForBufferExchange.Instance.transform.SetParent(
                    Ins_GameWorldForRenderStepPreview.Current.transform);
                ActionPaletteForBufferExchange.Instance.transform.localRotation = Quaternion.identity;
                ActionPaletteForBufferExchange.Instance.transform.localPosition = Vector3.zero;
                ActionPaletteForBufferExchange.Instance.repositionMoveGuide(3f);

                var bufferExchangeData =
                    StepItemMeta.CachedStepItemData.GetBufferExchange(m_HeaderBrickForBufferExchange);
                if (bufferExchangeData != null)
                {
                    // The palette sits at the header brick's bottom center shifted by its current
                    // displacement, so it follows the displaced brick.
                    ActionPaletteForBufferExchange.Instance.targetPosition =
                        m_HeaderBrickForBufferExchange.getBottomCenter()
                        + bufferExchangeData.Displacement;
                    ActionPaletteForBufferExchange.Instance.targetRotation = Quaternion.identity;
                    ActionPaletteForBufferExchange.Instance.repositionMoveGuide(3f);
                }
            }
        }
        else if (!needActionPalette && ActionPaletteForBufferExchange.IsInstantiated)
        {
            ActionPaletteForBufferExchange.Destroy();
        }
    }

    /// <summary>
    /// Converts an exchange's start and end to page coordinates; the first call sets the arrow's
    /// end points, and later calls on the interactive scale-1 preview shift the points by how far
    /// those positions moved on screen.
    /// </summary>
    private void ApplyBufferExchangeArrowPosition(Ins_StepItemData stepData,
        BufferExchangeItemData bufferExchangeData, Studio.DataModel.Camera.CameraControlInfo cameraControlInfo)
    {
        // Without a camera or a target part there is nothing to project, so the arrow is left as
        // it is.
        if (cameraControlInfo == null) return;

        if (bufferExchangeData.CachedTargetPart == null) return;

        // Copied and scaled by slot height over paper height so the caller's page-unit camera
        // stays unchanged.
        cameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo(cameraControlInfo);
        cameraControlInfo.OrthographicScale *= SlotHeight /
                                               StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
                                                   .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;

        var pageItem = _parentStepItem.ParentSlot.ParentPageItem;

        Vector2 posStart;
        Vector2 posEnd;
        bufferExchangeData.GetPointsRelativeToPage(cameraControlInfo, m_texture, pageItem, out posStart, out posEnd);

        if (bufferExchangeData.IsInitializedArrowPosition == false)
        {
            bufferExchangeData.IsInitializedArrowPosition = true;

            // The first arrow point takes posEnd and the last takes posStart, and the previous
            // positions are stored with the same pairing so later differences compare like with
            // like.
            bufferExchangeData.ArrowItemData.ReplacePoint(0, posEnd);
            bufferExchangeData.ArrowItemData.ReplacePoint(bufferExchangeData.ArrowItemData.PointList.Count - 1,
                posStart);
            bufferExchangeData.PrevScreenSpacePartStart = posEnd;
            bufferExchangeData.PrevScreenSpacePartEnd = posStart;
            bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
        }
        else if (ComponentScale == 1 && IsForRendering == false)
        {
            // 장난감 블럭의 위치 변화가 화살표에 비례하여 나타나도록 변경
            // 무빙 카운트 화살표 부분.
            Vector2 diffStart;
            Vector2 diffEnd;
            Vector2 randomMoveDiff;
            // Example: if posEnd moved by (10,0) and posStart by (0,4), the first point shifts by
            // (10,0), the last by (0,4) and each middle point by the average (5,2).
            if (bufferExchangeData.IsInitializedPrevScrrenSpacePart)
            {
                diffStart = posEnd - bufferExchangeData.PrevScreenSpacePartStart;
                diffEnd = posStart - bufferExchangeData.PrevScreenSpacePartEnd;
                randomMoveDiff = (diffStart + diffEnd) / 2;
            }
            else
            {
                // Without a stored previous position nothing moves, and the current one becomes
                // the baseline.
                diffStart = Vector2.zero;
                diffEnd = Vector2.zero;
                randomMoveDiff = Vector2.zero;
                bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
            }

            bufferExchangeData.PrevScreenSpacePartStart = posEnd;
            bufferExchangeData.PrevScreenSpacePartEnd = posStart;

            for (var pointIndex = 0; pointIndex < bufferExchangeData.ArrowItemData.PointList.Count; ++pointIndex)
                if (pointIndex == 0)
                    bufferExchangeData.ArrowItemData.MovePoint(pointIndex, diffStart);
                else if (pointIndex == bufferExchangeData.ArrowItemData.PointList.Count - 1)
                    bufferExchangeData.ArrowItemData.MovePoint(pointIndex, diffEnd);
                else
                    bufferExchangeData.ArrowItemData.MovePoint(pointIndex, randomMoveDiff);
        }

        // Arrows are hidden for zero displacement and shown otherwise, whichever branch ran.
        bufferExchangeData.ArrowItemData.IsVisible = bufferExchangeData.IsZeroDisplacement == false;
    }

    /// <summary>
    /// Rebuilds the page's shared list from this preview's bricks, creating exchange items for
    /// bricks that have none, then selects them on the page and redraws.
    /// </summary>
    private void HandleSelectingBufferExchangeItems()
    {
        // Handlers are removed before the list is cleared so dropped items stop triggering redraws
        // of this preview.
        foreach (var bufferExchangeItemData in Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList)
            bufferExchangeItemData.OnDataChanged -= HandleBufferExchangeItemDataChanged;
        Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Clear();
        foreach (var selectingBrick in m_SelectingBrickListForBufferExchange)
        {
            var bufferExchangeItemData = StepItemMeta.CachedStepItemData.GetBufferExchange(selectingBrick);
            if (bufferExchangeItemData == null)
            {
                bufferExchangeItemData =
                    new BufferExchangeItemData(StepItemMeta.CachedStepItemData.ParentInsData, selectingBrick,
                        StepItemMeta.CachedStepItemData);
                StepItemMeta.CachedStepItemData.AddBufferExchange(bufferExchangeItemData);
                // New items get their arrow placed at once using the camera from the latest
                // render.
                ApplyBufferExchangeArrowPosition(StepItemMeta.CachedStepItemData, bufferExchangeItemData,
                    newCameraControlInfo);
            }

            Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Add(bufferExchangeItemData);
            bufferExchangeItemData.OnDataChanged += HandleBufferExchangeItemDataChanged;
        }

        // An empty selection leaves the page's selected component unchanged, but listeners are
        // still notified.
        if (Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Count != 0)
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta,
                Ins_PageDesign_PageView.SelectingComponentT.BufferExchange);
        Ins_PageDesign_PageView.Current.NotifySelectingBufferExchangeItemData();

        RedrawTexture();
    }

    private void HandleBufferExchangeItemDataChanged()
    {
        RedrawTexture();
    }

    /// <summary>
    /// Builds a ray from the mouse through the step's camera and returns the first step-editor
    /// brick it hits, or null when there is no camera or no hit.
    /// </summary>
    private LDrawPart GetPointingBrick(out Ray ray)
    {
        ray = new Ray();

        // For Loading when exchanging Branch who have own group(submodel)
        if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.CurrentStep != StepItemMeta.LDrawStep)
            Ins_StepEditor.Current.CurrentStep = StepItemMeta.LDrawStep;

        if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != StepItemMeta.LDrawStep.ParentModel)
            Ins_StepEditor.Current.ActiveModel = StepItemMeta.LDrawStep.ParentModel;

        var stepData = StepItemMeta.ContentsItemData as Ins_StepItemData;
        var usedCameraControlInfo = stepData.GetUsedCameraControlInfo();
        if (usedCameraControlInfo == null)
        {
            return null;
        }

        var cameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo(usedCameraControlInfo);
        cameraControlInfo.ZoomDistance = 100000f;
        // Dividing by the page zoom keeps the pick in line with what the zoomed page shows.
        cameraControlInfo.OrthographicScale /= _insPageDesignZoomController.ZoomValue;
        cameraControlInfo.TargetPos += stepData.TargetPosOffset;
        var screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        var worldCameraWidgetPos =
            UICamera.current.cachedCamera.WorldToScreenPoint(GetComponent<UIWidget>().worldCenter);
        var diffMouseAndCenter = Input.mousePosition - screenCenter;
        var pageHeight = StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
            .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        // Simplifies to screenCenter + k·(mouse − widgetCenter) with k = Screen.height / page
        // height; with k = 0.8, a mouse 50 px right of the widget center maps to 40 px right of
        // screen center.
        var cameraLike = diffMouseAndCenter * Screen.height / pageHeight + screenCenter
                         - (worldCameraWidgetPos - screenCenter) * Screen.height / pageHeight;
        // 이동량 만큼 보정해 준다.
        SetBufferExchangeDisplacementToPart(true);

        // Displacements were applied just before this, so colliders match the rendered exchanged
        // positions; every return path below removes them again.
        ray = Ins_RenderTextureWorldExtension.Current.GetRayForCameraInfo(cameraControlInfo, cameraLike);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity,
                1 << LayerMask.NameToLayer("GameWorldForStepEditor")))
        {
            // Climbs from the hit collider through its parents to the first drawable element whose
            // part the step editor knows, stopping at the step editor world's root.
            var t = hit.collider.transform;
            do
            {
                LDrawPart hitBrick = null;
                if (t.GetComponent<Ins_DrawableElement>() != null)
                    hitBrick = t.GetComponent<Ins_DrawableElement>().LDrawPart;
                if (hitBrick != null &&
                    Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.ContainsKey(hitBrick))
                {
                    SetBufferExchangeDisplacementToPart(false);
                    return hitBrick;
                }

                if (t.parent.name.Equals("GameWorldForStepEditor")) break;
                t = t.parent;
            } while (true);
        }

        SetBufferExchangeDisplacementToPart(false);
        return null;
    }

    /// <summary>
    /// Tests the dragged preview against the previous step's view and the step's own center,
    /// applies the closest snap per axis, moves the widget to match and shows the guides and
    /// overlay.
    /// </summary>
    private void UpdateSnapInGuide()
    {
        m_SnapInGuideHorizontal.gameObject.SetActive(false);
        m_SnapInGuideVertical.gameObject.SetActive(false);
        m_texturePrevStep.gameObject.SetActive(false);

        // A held modifier key turns snapping off for this frame.
        if (IsCombinationKeyPressed())
        {
            m_IsSnapped = false;
            return;
        }

        // Despite its name this is a ratio, screen pixels per page unit, and it converts widget
        // offsets to screen pixels.
        var pageHeight = (float) Screen.height / StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData
            .GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        var stepData = StepItemMeta.CachedStepItemData;
        var usedCameraControlInfo = stepData.GetUsedCameraControlInfo();
        var cameraInfo = new Studio.DataModel.Camera.CameraControlInfo(usedCameraControlInfo);

        // Converts the current drag offset to a world shift and moves the test camera there, so
        // the candidates below are measured at the dragged position.
        var diffOrigin = Ins_RenderTextureWorldExtension.Current.GetWorldPosDiffFromScreenPos(cameraInfo, Vector2.zero,
            (Vector2) m_Widget.transform.localPosition * pageHeight);
        cameraInfo.TargetPos += stepData.TargetPosOffset + diffOrigin;

        m_IsSnapped = false;
        m_SnappedPosDiff = Vector3.zero;

        // Snap radius in screen pixels; the previous-step overlay appears within five times this
        // distance.
        var maxDistanceToSnapIn = 20f;

        bool isSnappedVertical = false;
        var guidePositionDiffVertical = Vector2.zero;
        var guideLineLengthVertical = 0;
        var snappedWidgetX = 0f;
        bool isSnappedHorizontal = false;
        var guidePositionDiffHorizontal = Vector2.zero;
        var guideLineLengthHorizontal = 0;
        var snappedWidgetY = 0f;
        var snapedDiffOnScreen = Vector2.zero;
        var snappedHorizontal = false;
        var snappedVertical = false;

        SnapInDelegate snapAction = delegate(Vector2 newDiff, Vector2 guidePos, int guideLineWidth, int guideLineHeight)
        {
            // Each axis keeps a candidate only if it is closer than the current snap on that axis,
            // or within the radius when none exists yet, so later candidates can only win by being
            // closer.
            snappedVertical = Mathf.Abs(newDiff.x) < (isSnappedVertical ? Mathf.Abs(snappedWidgetX) : maxDistanceToSnapIn);
            snappedHorizontal = Mathf.Abs(newDiff.y) < (isSnappedHorizontal ? Mathf.Abs(snappedWidgetY) : maxDistanceToSnapIn);

            if (snappedVertical)
            {
                isSnappedVertical = true;
                snappedWidgetX = newDiff.x;
                guidePositionDiffVertical = guidePos;
                guideLineLengthVertical = guideLineHeight;
            }

            if (snappedHorizontal)
            {
                isSnappedHorizontal = true;
                snappedWidgetY = newDiff.y;
                guidePositionDiffHorizontal = guidePos;
                guideLineLengthHorizontal = guideLineWidth;
            }
        };


        // 이전 스텝에 스냅인
        var hasPrevStepSnapedIn = false;
        var prevStepData = stepData.CanSnapinToPrevStepPreview();
        if (prevStepData != null)
        {
            snapedDiffOnScreen = SnapToPrevStep_ScreenDiff(prevStepData, cameraInfo);
            // Within 100 px the previous-step overlay is rendered if needed and shown; the snap
            // itself needs x and y each below the radius and comes with no guide line.
            if (snapedDiffOnScreen.magnitude < maxDistanceToSnapIn * 5)
            {
                hasPrevStepSnapedIn = true;

                if (m_texturePrevStep.mainTexture == null) UpdatePrevStepTexture();

                if (snapedDiffOnScreen.x < maxDistanceToSnapIn && snapedDiffOnScreen.y < maxDistanceToSnapIn)
                    snapAction(snapedDiffOnScreen, Vector2.zero, 0, 0);
            }
        }
        
        // 현재 스텝에서 중앙에 스냅인
        snapedDiffOnScreen = SnapToCenter_ScreenDiff(cameraInfo);
        // The center candidate brings guides sized to the widget; with a previous step at (12,8)
        // and center at (5,15), x snaps to 5 with a vertical guide and y keeps 8 with no
        // horizontal guide.
        snapAction(snapedDiffOnScreen, (Vector2) Vector3.zero, m_Widget.width, m_Widget.height);

        if (isSnappedHorizontal || isSnappedVertical)
        {
            m_IsSnapped = true;

            var diffOnScreen = Vector3.zero;
            var newDiffOnWorld = Vector3.zero;

            if (isSnappedVertical)
            {
                diffOnScreen.x = snappedWidgetX;
                // A guide appears only when the winning candidate had a length, so previous-step
                // snaps move the widget without showing lines.
                if (guideLineLengthVertical > 0)
                {
                    m_SnapInGuideVertical.gameObject.SetActive(true);
                    m_SnapInGuideVertical.height = guideLineLengthVertical;
                }
            }

            if (isSnappedHorizontal)
            {
                diffOnScreen.y = snappedWidgetY;
                if (guideLineLengthHorizontal > 0)
                {
                    m_SnapInGuideHorizontal.gameObject.SetActive(true);
                    m_SnapInGuideHorizontal.width = guideLineLengthHorizontal;
                }
            }

            
            // 이동 방식을 변경하면서, 초기 시점 위치에서의 차이를 더하도록 수식 변경.
            newDiffOnWorld = Ins_RenderTextureWorldExtension.Current.GetWorldPosDiffFromScreenPos(usedCameraControlInfo, Vector2.zero,
                diffOnScreen);
            // Old offset plus drag shift minus the snap correction in world units; a drop while
            // snapped commits this value.
            m_SnappedPosDiff = stepData.TargetPosOffset + diffOrigin - newDiffOnWorld;

            // The correction is taken back from pixels to page units so the widget shows where the
            // snapped drop will land.
            m_Widget.transform.localPosition -= diffOnScreen / pageHeight;

            // Places both guides relative to the border area and the widget center, adding each
            // winner's guide position.
            var gap = -m_BorderArea.transform.localPosition - m_Widget.transform.localPosition +
                      new Vector3(m_Widget.width, m_Widget.height, 0f) / 2f;
            m_SnapInGuideHorizontal.transform.localPosition = gap + (Vector3) guidePositionDiffHorizontal;
            m_SnapInGuideVertical.transform.localPosition = gap + (Vector3) guidePositionDiffVertical;
        }

        if (hasPrevStepSnapedIn)
        {
            m_texturePrevStep.gameObject.SetActive(true);
            // Subtracting the widget offset keeps the overlay fixed over the main texture's rest
            // position while the widget moves.
            m_texturePrevStep.transform.localPosition = m_texture.transform.localPosition -
                                                        m_Widget.transform.localPosition;
        }
    }

    /// <summary>
    /// Projects the previous step's target point through the previous camera and through the
    /// current camera; the difference in screen pixels is the shift that aligns the two views, or
    /// zero without a previous step.
    /// </summary>
    private Vector2 SnapToPrevStep_ScreenDiff(Ins_StepItemData prevStepData,
        Studio.DataModel.Camera.CameraControlInfo cameraInfo = null)
    {
        var stepData = StepItemMeta.CachedStepItemData;
        if (prevStepData == null)
            // no need to update
            return Vector3.zero;
        // need to update screen rect
        if (cameraInfo == null)
        {
            // Without a camera supplied, the step's used camera plus its stored offset is used,
            // i.e. the undragged position.
            cameraInfo = new Studio.DataModel.Camera.CameraControlInfo(stepData.GetUsedCameraControlInfo());
            cameraInfo.TargetPos += stepData.TargetPosOffset;
        }

        var cameraInfo2 = new Studio.DataModel.Camera.CameraControlInfo(prevStepData.GetUsedCameraControlInfo());
        cameraInfo2.TargetPos += prevStepData.TargetPosOffset;

        var prevStepTargetPosOnTheScreen =
            Ins_RenderTextureWorldExtension.Current.GetScreenSpacePosFromWorldPos(cameraInfo2, cameraInfo2.TargetPos);
        var curPosOnTheScreen =
            Ins_RenderTextureWorldExtension.Current.GetScreenSpacePosFromWorldPos(cameraInfo, cameraInfo2.TargetPos);

        return curPosOnTheScreen - prevStepTargetPosOnTheScreen;
    }

    /// <summary>
    /// Returns the center of the screen rectangle the step's bricks occupy under the given camera,
    /// which UpdateSnapInGuide treats directly as the offset to the centered position.
    /// </summary>
    private Vector2 SnapToCenter_ScreenDiff(Studio.DataModel.Camera.CameraControlInfo cameraInfo = null)
    {
        var stepData = StepItemMeta.CachedStepItemData;

        // need to update screen rect
        if (cameraInfo == null)
        {
            cameraInfo = new Studio.DataModel.Camera.CameraControlInfo(stepData.GetUsedCameraControlInfo());
            cameraInfo.TargetPos += stepData.TargetPosOffset;
        }

        var rect = Ins_RenderTextureWorldExtension.Current.GetScreenRectForStep(stepData.SerializedStep.LDrawStep,
            cameraInfo, ComponentScale, out _);
        return rect.center;
    }

    private void ApplyCurrentCameraToFollowings()
    {
    }

    #region Don'touch Me (Call by UI, DefferFunc)

    /// <summary>
    /// Zenject method injection; the services it stores are read from Start onward, including the
    /// selection manager hooked at the end of Start.
    /// </summary>
    [Inject]
    public void Init(Ins_PageDesignZoomController insPageDesignZoomController, ILoadedFileService loadedFileService,
        BelleMexWrapper belleMexWrapper, SelectionManager selectionManager, Studio.Presentation.Services.ITooltipService tooltipService)
    {
        _insPageDesignZoomController = insPageDesignZoomController;
        _loadedFileService = loadedFileService;
        _belleMexWrapper = belleMexWrapper;
        _selectionManager = selectionManager;
        _tooltipService = tooltipService;
    }

    #endregion
}
