/*
 * Shows a rendered image of a step's parent sub-model inside an NGUI widget, with an optional
 * background, a border and an "Nx" multiplier label, and keeps its hover and selection overlay in
 * step with the page view. The StepItemMeta setter subscribes to the meta's preview-changed event.
 * Start wires the drag, context-menu and page-selection handlers, then applies the stored depth.
 * UpdateStyle re-renders the texture when the cached preview is dirty or ComponentScale is not 1,
 * sizes the widget from the texture plus scaled padding, then styles the border and the label.
 * Edits are written back in unscaled units through BelleMexWrapper.
 */
using System;
using UnityEngine;
using Studio.DataModel.Camera;
using NUnit.Framework;
using Script.InstructionMaker;
using Script.Services;
using Zenject;

public class Ins_PageDesign_StepItem_SubModelPreview : MonoBehaviour, IDepthSetter
{
    #region Zenject DI
    private ILoadedFileService _loadedFileService;
    private Ins_FontManager _insFontManager;

    [Inject]
    public void Init(ILoadedFileService loadedFileService, Ins_FontManager insFontManager)
    {
        _loadedFileService = loadedFileService;
        _insFontManager = insFontManager;
    }
    #endregion

    public GameObject m_GameObject_OverlayPanel;
    public UILabel m_Label_Multiplier;
    public SBRoundedRect m_RoundedRect;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;

    /// <summary>
    /// Base edge of the rendered preview in pixels, before the camera ortho scale and
    /// ComponentScale are applied. For example, ortho scale 0.5 at scale 2 gives 2 * (int)(300 *
    /// 0.5) = 300 pixels.
    /// </summary>
    public static float ContainerWidthForSubModelPreview { get; } = 300.0f;
    public static float ContainerHeightForSubModelPreview { get; } = 300.0f;

    private bool m_isForRendering = false;
    public bool IsSelected { get; set; }
    public bool IsHover { get; set; }
    public bool IsForRendering { get{return m_isForRendering;} set{m_isForRendering=value;}}

    Ins_PageDesign_StepItemMeta m_StepItemMeta;
    public Ins_PageDesign_StepItemMeta StepItemMeta {
        get {
            return m_StepItemMeta;
        }
        set {
            // Returning early on the same meta keeps the handler from being subscribed twice to
            // one event.
            if (m_StepItemMeta == value) {
                return;
            }

            if (m_StepItemMeta != null) {
                m_StepItemMeta.onSubModelPreviewChanged -= HandleCachedSubModelPreviewChanged;
            }

            m_StepItemMeta = value;

            // The new meta must be non-null, because it is subscribed to without a check.
            m_StepItemMeta.onSubModelPreviewChanged += HandleCachedSubModelPreviewChanged;
        }
    }

    void HandleCachedSubModelPreviewChanged() {
        // Only the unscaled instance reacts. Scaled copies render their own texture in UpdateStyle
        // and never store it in the meta's cache.
        if (ComponentScale != 1) {
            return;
        }

        // Re-styles only when the shown texture differs from the meta's CachedStepPreview.
        if (gameObject.transform.Find("Texture").GetComponent<UITexture>().mainTexture != StepItemMeta.CachedStepPreview) {
            UpdateStyle();
        }
    }

    /// <summary>
    /// Multiplier for enlarged copies. Positions kept in the step data are in unscaled units, so
    /// reads multiply by this value and writes divide by it.
    /// </summary>
    int m_componentScale = 1;
    public int ComponentScale { set {m_componentScale = value;} get {return m_componentScale;}}


    // Use this for initialization
    void Start () {	
        initEventHandler();

        // Restores the saved SubModelPreviewDepth on the DepthController before the first
        // selection sync.
        GetComponent<DepthController>().Depth = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
        HandleSelectingComponentChanged();	
	}


    #region Mouse Events
    void OnHover(bool isOver) {
        IsHover = isOver;
        UpdateSelectionState();
    }

    /// <summary>
    /// Click and drag-start both make this preview the page view's selected component. They do
    /// nothing when no page view is current.
    /// </summary>
    void OnClick() {
        if (Ins_PageDesign_PageView.Current != null){
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
        }
    }

    void OnDragStart() {
        if (Ins_PageDesign_PageView.Current != null){
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
        }
    }
    #endregion

    void initEventHandler() {
        GetComponent<UIEventListener>().onDragEnd += (obj) => {
            // Stores the dropped position in unscaled units. A local position of (200, 100) at
            // scale 2 is saved as (100, 50).
            StepItemMeta.CachedStepItemData.SubModelPreviewPos = transform.localPosition / ComponentScale;
        };

        m_Label_Multiplier.GetComponent<UIEventListener>().onDragEnd += (obj) => {
            // Only the label position changes. Every other style value is resent from the current
            // data, and the position is converted back to unscaled units first.
            Vector3 newPos = m_Label_Multiplier.transform.localPosition / ComponentScale;

            Ins_StepItemData itemData = StepItemMeta.CachedStepItemData;

            // NOT change the offset value
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreview(
                itemData, 
                itemData.IsSubModelPreviewUseGlobalStyle, 
                itemData.IsSubModelUseBackground, itemData.SubmodelPreviewBgColor, 
                itemData.IsSubModelUseBorder, itemData.SubmodelPreviewBorderColor, itemData.SubmodelPreviewBorderThickness, itemData.SubmodelPreviewBorderRadius, 
                itemData.IsShowSubmodelPreviewMultiplier, (Vector2)newPos, itemData.SubModelPreviewFontFamily, itemData.SubModelPreviewFontStyle, itemData.SubModelPreviewFontSize, itemData.SubModelPreviewFontColor,
                itemData.SubmodelPreviewPaddingInMili, itemData.PaddingUnit, 
                true);
        };

        m_PopUpListRoot_ContextMenu.onSelectMenuItem += (item) => {
            // The depth is read before and after the menu command, so the range passed to
            // ChangeComponentDepth covers both values.
            int oldDepth = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;
            GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
            int newDepth = StepItemMeta.CachedStepItemData.SubModelPreviewDepth;

            // Apply Depth

            if (newDepth > oldDepth) {
                // Going up from 3 to 5 sends the range 2 to 6. Going down, or staying equal, takes
                // the else branch: 5 to 3 sends 6 to 2, and 3 to 3 sends 4 to 2.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.SubModelPreview, oldDepth - 1, newDepth + 1, true);
            } else {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.SubModelPreview, oldDepth + 1, newDepth - 1, true);
            }
        };

        // This is a static event. OnDestroy removes it so a destroyed component is no longer
        // called.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
    }

    void OnDestroy(){
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;

        if (m_StepItemMeta != null) {
            m_StepItemMeta.onSubModelPreviewChanged -= HandleCachedSubModelPreviewChanged;
        }
    }

    void HandleSelectingComponentChanged() {
        // Render-only instances skip selection tracking entirely.
        if (IsForRendering == false) {
            // The item counts as selected only when both the meta and the component type match the
            // page view's selection.
            IsSelected = Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview;
            if (IsSelected) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            } else {
                // The shared depth controller is cleared only if it still points at this
                // component, so another component's registration is not wiped.
                if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>()) {
                    Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
                }
            }
            UpdateSelectionState();
        }
    }

	/**
	 * Update Component
	 */
	public void UpdateAll(){
        UpdateStyle();
	}

    public void UpdateStyle() {
        Ins_StepItemData stepItemData = StepItemMeta.CachedStepItemData;
        UITexture textureComponent = transform.Find("Texture").GetComponent<UITexture>();

        // Update Texture
        Texture tempTexture = StepItemMeta.CachedSubModelPreview;

        UIWidget widget = GetComponent<UIWidget>();
        Vector4 tSPaddingInPx = stepItemData.SubmodelPreviewPaddingInPixel;
        // A new render is needed when the cache is dirty, or for scaled copies, which need a
        // larger texture than the cache holds.
        if (StepItemMeta.IsCachedSubModelPreviewDirty || ComponentScale != 1) {
            CameraControlInfo prevCameraControlInfo = stepItemData.SubModelPreviewCameraControlInfo;

            // Without saved camera info the ortho scale stays 1, so an unscaled render is 300x300
            // pixels.
            float orthoScale = 1;
            if (prevCameraControlInfo != null) {
                orthoScale = prevCameraControlInfo.NormalizedOrthoScale;
            }

            // The parent model is made active and all its bricks are shown before the texture is
            // rendered.
            _loadedFileService.LoadedFile.ActiveModel = StepItemMeta.LDrawStep.ParentModel;
            BelleMex.Instance.showAllBricks();
            tempTexture = RenderTextureGenerator.makeTextureForSubModelPreview(StepItemMeta.LDrawStep.ParentModel, 
                                                                             ComponentScale * (int)(ContainerWidthForSubModelPreview * orthoScale), 
                                                                             ComponentScale * (int)(ContainerHeightForSubModelPreview * orthoScale), 
                                                                             prevCameraControlInfo,
                                                                             out prevCameraControlInfo);
            // The first render's camera info is saved without a notification, so later renders
            // reuse the same framing.
            if (stepItemData.SubModelPreviewCameraControlInfo == null) {
                stepItemData.SubModelPreviewCameraControlInfoWONotification = prevCameraControlInfo;
            }

            // Only unscaled renders are cached. A scaled render is used once and dropped.
            if (ComponentScale == 1) {
                StepItemMeta.CachedSubModelPreview = tempTexture;
            }
        }
        textureComponent.mainTexture = tempTexture;

        // Set the widget
        UIWidget tUIWidgetSubModelPreview = GetComponent<UIWidget>();
        // Widget size is the texture size plus scaled padding (x and y are left and right, z and w
        // are bottom and top). A 300-pixel texture with 10 pixels of padding on each side at scale
        // 1 gives a width of 320.
        tUIWidgetSubModelPreview.SetRect(stepItemData.SubModelPreviewPos.x * ComponentScale, stepItemData.SubModelPreviewPos.y * ComponentScale, textureComponent.mainTexture.width + ComponentScale * (int)(tSPaddingInPx.x + tSPaddingInPx.y), textureComponent.mainTexture.height + ComponentScale * (int)(tSPaddingInPx.z + tSPaddingInPx.w));

        // Let texture be in padded area
        textureComponent.leftAnchor.absolute = m_componentScale * (int)tSPaddingInPx.x;
        // The right and top insets are negated, because those anchor offsets count outward from
        // the opposite edges.
        textureComponent.rightAnchor.absolute = m_componentScale * (int)(-tSPaddingInPx.y);
        textureComponent.bottomAnchor.absolute = m_componentScale * (int)tSPaddingInPx.z;
        textureComponent.topAnchor.absolute = m_componentScale * (int)(-tSPaddingInPx.w);

        // When a style is turned off it is drawn in Color.clear or at zero thickness. Border
        // thickness and radius follow ComponentScale.
        m_RoundedRect.UpdateTexture(widget.width, widget.height,
            stepItemData.IsSubModelUseBackground ? stepItemData.SubmodelPreviewBgColor : Color.clear,
            stepItemData.IsSubModelUseBorder ? (stepItemData.SubmodelPreviewBorderThickness * ComponentScale) : 0,
            stepItemData.IsSubModelUseBorder ? stepItemData.SubmodelPreviewBorderColor : Color.clear,
            stepItemData.SubmodelPreviewBorderRadius * ComponentScale);
        // The border object is hidden only when both the background and the border are off.
        if(!stepItemData.IsSubModelUseBackground && !stepItemData.IsSubModelUseBorder) {
            m_RoundedRect.gameObject.SetActive(false);
        } else {
            m_RoundedRect.gameObject.SetActive(true);
        }

        // The label appears only when the count is above 1 and the option is on. A count of 3
        // shows "3x".
        if(stepItemData.SubmMdelPreivewMultiplierCount > 1 && stepItemData.IsShowSubmodelPreviewMultiplier) {
            m_Label_Multiplier.gameObject.SetActive(true);
            m_Label_Multiplier.text = stepItemData.SubmMdelPreivewMultiplierCount.ToString() + "x";

            int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(stepItemData.SubModelPreviewFontSize) * ComponentScale;

            // The font is reloaded only when the family, style or pixel size differs from what the
            // label already has.
            if (m_Label_Multiplier.ambigiousFont.name.Equals(stepItemData.SubModelPreviewFontFamily) == false
                || m_Label_Multiplier.fontStyle != stepItemData.SubModelPreviewFontStyle
                || m_Label_Multiplier.fontSize != fontSize) {
                _insFontManager.ChangeFontForLabel(m_Label_Multiplier, stepItemData.SubModelPreviewFontFamily, stepItemData.SubModelPreviewFontStyle, fontSize);
            }

            if (m_Label_Multiplier.fontSize != fontSize) {
                m_Label_Multiplier.fontSize = fontSize;
            }

            m_Label_Multiplier.color = stepItemData.SubModelPreviewFontColor;
            // On first use the label goes to the widget's bottom-right corner, pulled in by its
            // printed size plus 4 extra pixels at the bottom. The result is stored so later
            // updates reuse it.
            if (!stepItemData.IsInitializedSubModelPreviewMultiplierPos) {
                // The corner is derived from the pivot offset, so it is correct for any widget
                // pivot.
                Vector3 labelPos  = new Vector3(widget.localSize.x * (1 - widget.pivotOffset.x), widget.localSize.y * (-widget.pivotOffset.y));
                Vector2 prefPrintableSize = m_Label_Multiplier.printedSize;
                int extraBottomInset = 4;
                labelPos -= new Vector3(prefPrintableSize.x * (1 - m_Label_Multiplier.pivotOffset.x), prefPrintableSize.y * (1 - m_Label_Multiplier.pivotOffset.y) + extraBottomInset);
                stepItemData.SubModelPreviewMultiplierPos = labelPos;
            }
            m_Label_Multiplier.transform.localPosition = stepItemData.SubModelPreviewMultiplierPos * ComponentScale;
        } else {
            m_Label_Multiplier.gameObject.SetActive(false);
        }

        // Styling ends by re-syncing selection, which also refreshes the overlay.
        HandleSelectingComponentChanged();
    }

	void UpdateSelectionState() {
        if (IsForRendering == false) {
            // The overlay is visible while the item is selected or hovered. Render-only instances
            // leave the overlay untouched.
            if (IsSelected || IsHover) {
                m_GameObject_OverlayPanel.SetActive(true);
            } else {
                m_GameObject_OverlayPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Depth writes go straight into the step data's SubModelPreviewDepth.
    /// </summary>
    public int Depth {set{
        StepItemMeta.CachedStepItemData.SubModelPreviewDepth = value;
    }}

}
