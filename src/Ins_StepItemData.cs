/*
 * Holds one step's layout and style state for an instruction page: the step preview and submodel
 * preview cameras, the step number, the parts list, the rotation indicator rectangles and the
 * component depths. It saves that state as a Step XML element and reads it back. Style properties
 * form groups: step components, step number, parts list and submodel preview. While a group's flag
 * is on, its getters read the shared StyleData; any setter in the group first turns the flag off,
 * which copies the global values into the local fields. Changes raise VoidDelegate callbacks.
 * InitWithXml uses the same setters, so a saved local-style attribute switches its group back to
 * local.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Script.InstructionMaker.DataV2;
using UnityEngine;
using System;
using System.Linq;
using Studio.DataModel.Camera;
using Studio.Application.Utility;

/**
 *  InstructionData의 요소 중 Step에 관한 정보를 담는 클래스
 *
 *  LDrawStep에 대한 정보 뿐만 아니라 순서의 입력 순서, PartsList영역의 Rect, 스탭 넘버 숫자 보정 등등 모든 Step과 관련된 정보를 기록하고 있다.
**/

public class Ins_StepItemData : GUIDBasedItemDataBase, Ins_IContentItemData
{
    /// <summary>
    /// Element name that WriteToXml creates for each step; InitWithXml receives an element that is
    /// already selected and never checks the name.
    /// </summary>
    public const string NodeName = "Step";

    /// <summary>
    /// Index read from the SerializedIndex attribute. SerializedStepIndex returns it only while no
    /// SerializedStep is attached. It stays -1 when the attribute is missing or does not parse.
    /// </summary>
    private int m_initialSerializedStepIndex = -1;

    /// <summary>
    /// Explicit camera for the step preview. While it is null, GetUsedCameraControlInfo falls back
    /// to DefaultCameraControlInfo, and CanSnapinToPrevStepPreview may search for an earlier step
    /// to share with.
    /// </summary>
    private CameraControlInfo m_cameraControlInfo;
    private bool m_IsForcedTargetPosOffset;
    private bool m_IsInitializedSubmodelPreviewMultiplierPos;
    private bool m_isShowPartList = true;
    private bool m_isShowRotationIndicator;
    private Ins_InsData _parentInsData;
    private Rect m_PartListRect;
    private Color m_partsListBgColor;
    private Color m_partsListBorderColor;
    private int m_partsListBorderRadius;
    private int m_partsListBorderThickness;
    private Color m_partsListFontColor;
    private string m_partsListFontFamily;
    private Vector2 m_partsListFontMargin;
    private Vector2 m_partsListFontOffsetInMili;
    private int m_partsListFontSize;
    private FontStyle m_partsListFontStyle;
    private Vector4 m_partsListPaddingInMili;
    private Vector2 m_partsListSpacingInMili;
    private Rect m_RotationIndicatorRect;
    private Color m_stepNumberFontColor;
    private string m_stepNumberFontFamily;
    private int m_stepNumberFontSize;
    private FontStyle m_stepNumberFontStyle;
    private Vector4 m_stepNumberPaddingInMili;
    private Color m_submodelPreviewBgColor;
    private Color m_submodelPreviewBorderColor;
    private int m_submodelPreviewBorderRadius;
    private int m_submodelPreviewBorderThickness;
    private CameraControlInfo m_subModelPreviewCameraControlInfo;
    private Color m_submodelPreviewFontColor;
    private int m_submodelPreviewFontSize;
    private FontStyle m_submodelPreviewFontStyle;
    /// <summary>
    /// Position of the submodel preview multiplier label. The SubModelPreviewCameraControlInfo
    /// setters rescale it whenever the preview camera is replaced while an older camera exists.
    /// </summary>
    private Vector2 m_SubmodelPreviewMultiplierPos;
    private Vector4 m_submodelPreviewPaddingInMili;
    private Vector2 m_SubmodelPreviewPos;
    private Rect m_SubmodelPreviewRect;

    /// <summary>
    /// Local style values. They are consulted only while their group's flag is off, so these
    /// defaults matter only until a RevertToGlobal call or the XML overwrites them.
    /// </summary>
    private bool m_isPartsListUseBackground = true;
    private bool m_IsPartsListUseGlobalStyle = true;
    private bool m_IsShowStepNumber = true;
    private bool m_IsShowSubmodelPreview = true;
    private bool m_IsShowSubmodelPreviewMultiplier = true;
    private bool m_IsStepNumberUseGlobalStyle = true;
    private bool m_IsSubModelPreviewUseGlobalStyle = true;
    private bool m_IsSubModelUseBackground = true;
    private bool m_IsSubModelUseBorder = true;
    /// <summary>
    /// Depth defaults are kept unless the matching Depth attribute parses as an int. WriteToXml
    /// always writes all four depths back.
    /// </summary>
    private int m_PartsListDepth = -70;
    private float m_partsListPartScale = 1f;
    private bool m_partsListUseBorder = true;
    /// <summary>
    /// Buffer exchange items keyed by the part object. UpdateCachedBufferExchangeData rebuilds it
    /// and AddBufferExchange extends it. Dictionary.Add throws if the same part is added twice.
    /// </summary>
    private Dictionary<LDrawPart, BufferExchangeItemData> _cachedPartToBufferExchangeDataDic = new Dictionary<LDrawPart, BufferExchangeItemData>();
    private bool m_stepComponentsUseGlobalStyle = true;
    private int m_stepNumber = -1;
    private int m_StepNumberDepth = -30;
    private int m_StepPreivewDepth = -100;
    private int m_SubModelPreviewDepth = -80;
    /// <summary>
    /// The only local font family with an initial value; the step number and parts list families
    /// stay null until a revert or the XML fills them.
    /// </summary>
    private string m_submodelPreviewFontFamily = "Arial";
    private Vector3 m_targetPosOffset = Vector3.zero;

    /// <summary>
    /// The explicit camera starts null, so a new step uses its default camera. ParentInsData is not
    /// set here; a later read falls back to Ins_InsData.Current without subscribing to its events.
    /// </summary>
    public Ins_StepItemData()
    {
        m_rectOffset = Rect.zero;
        m_cameraControlInfo = null;
    }

    /// <summary>
    /// Assigning through the ParentInsData setter subscribes this step to the content item and
    /// callout events of insData.
    /// </summary>
    public Ins_StepItemData(Ins_InsData insData) : this()
    {
        ParentInsData = insData;
    }

    /// <summary>
    /// InitWithXml assigns ParentInsData a second time. Because the setter detaches its handlers
    /// from the old value before attaching them to the new one, each handler stays attached only
    /// once.
    /// </summary>
    public Ins_StepItemData(Ins_InsData insData, XmlElement xmlElement) : this(insData)
    {
        InitWithXml(insData, xmlElement);
    }

    #region Camera Data
    /// <summary>
    /// Each of the four depth setters skips equal values and raises only onComponentDepthChanged;
    /// depths belong to no style group and never flip a global flag.
    /// </summary>
    public int         StepPreviewDepth
    { 
        get { return this.m_StepPreivewDepth; }
        set
        {
            if (this.m_StepPreivewDepth == value) return;
            this.m_StepPreivewDepth = value;
            NotifyComponenetDepthChanged();
        }
    }

    public int         StepNumberDepth
    { 
        get { return this.m_StepNumberDepth; }
        set
        {
            if (this.m_StepNumberDepth == value) return;
            this.m_StepNumberDepth = value;
            NotifyComponenetDepthChanged();
        }
    }
    
    public int         PartsListDepth
    { 
        get { return this.m_PartsListDepth; }
        set
        {
            if (this.m_PartsListDepth == value) return;
            this.m_PartsListDepth = value;
            NotifyComponenetDepthChanged();
        }
    }
    
    public int         SubModelPreviewDepth
    { 
        get { return this.m_SubModelPreviewDepth; }
        set
        {
            if (this.m_SubModelPreviewDepth == value) return;
            this.m_SubModelPreviewDepth = value;
            NotifyComponenetDepthChanged();
        }
    }

    /// <summary>
    /// No local copy is kept: reads and writes go straight to the shared StyleData, so a change
    /// here applies to every step of the instruction.
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PaddingUnit
    {
        get { return ParentInsData.StyleData.PaddingUnit; }
        set
        {
            if (ParentInsData.StyleData.PaddingUnit == value) return;
            ParentInsData.StyleData.PaddingUnit = value;
        }
    }

    public bool IsStepComponentsUseGlobalStyle
    {
        // When the parent slot has StepItem_LayoutData, the getter reports false whatever the
        // field holds, so the visibility getters then use the local values. The setter compares
        // against the stored field, not against this getter.
        get { return ParentSlotItemData?.StepItem_LayoutData != null ? false : m_stepComponentsUseGlobalStyle; }
        set
        {
            if (m_stepComponentsUseGlobalStyle == value)
                return;

            m_stepComponentsUseGlobalStyle = value;

            // Turning local on seeds the local visibility fields from the global ones. The field
            // is already false at this point, so the nested setters' own flag assignments return
            // at once and do not recurse. For example, if the global parts list is shown and the
            // local field is false, the local field becomes true here.
            if (!m_stepComponentsUseGlobalStyle)
            {
                RevertToGlobal_StepComponents(false);
            }
            NotifyStepLayoutChanged();
        }
    }
    #endregion

    #region 콘텐츠 영역
    public Rect ContentRectOffset
    {
        /* REMARK: 스텝 정보에서 변경된 데이터만 XML에 저장하기 위해서 Default 값은 아예 없고 Rect.zero로 초기화 */
        get { return m_rectOffset; }
        // Requires ParentSlotItemData and its page to be set, because the page is told that the
        // slot size changed. Writing m_rectOffset directly, as InitWithXml does, skips this
        // notice.
        set
        {
            if (m_rectOffset == value)
                return;
            m_rectOffset = value;
            ParentSlotItemData.ParentPageItemData.NotifySlotSizeChanged();
        }
    }

    public Rect SubmodelPreviewRect
    {
        get { return m_SubmodelPreviewRect; }
        // Submodel preview rectangle changes raise onSubModelDataChanged only; Reset clears the
        // field without raising it.
        set
        {
            if (m_SubmodelPreviewRect == value) return;
            m_SubmodelPreviewRect = value;
            NotifySubModelDataChanged();
        }
    }

    /// <summary>
    /// Public backing field of ContentRectOffset. It is saved as RectOffset in xMin xMax yMin yMax
    /// order, the same order InitWithXml reads back.
    /// </summary>
    public Rect m_rectOffset;

    #endregion

    #region PartList

    public bool IsShow_PartList
    {
        // Follows the step components flag, not the parts list style flag, so the global parts
        // list style does not decide whether the list is shown.
        get
        {
            return IsStepComponentsUseGlobalStyle ? ParentInsData.StyleData.IsVisiblePartsList : m_isShowPartList;
        }
        set
        {
            // Any assignment, even of the current value, switches the step components to local
            // style before the comparison, as IsShowStepNumber and IsShowSubmodelPreview do.
            IsStepComponentsUseGlobalStyle = false;
            if (m_isShowPartList == value) return;
            m_isShowPartList = value;
            NotifyStepLayoutChanged();
        }
    }

    public Rect PartListRect
    {
        get { return m_PartListRect; }
        // Unlike most setters, there is no equality check here: every assignment raises
        // onPartListDataChanged, even if the rectangle is unchanged.
        set
        {
            m_PartListRect = value;
            NotifyPartListDataChanged();
        }
    }
    #endregion

    #region Flip/Rotation Indicator
    public bool IsShowRotationIndicator
    {
        get { return m_isShowRotationIndicator; }
        // When true, WriteToXml adds a FlipIndicator element holding RotationIndicationRect as x y
        // width height.
        set
        {
            if (m_isShowRotationIndicator == value) return;
            m_isShowRotationIndicator = value;
            NotifyRotationIndicatorDataChanged();
        }
    }

    public Rect RotationIndicationRect
    {
        get { return m_RotationIndicatorRect; }
        set
        {
            if (m_RotationIndicatorRect == value)
                return;
            m_RotationIndicatorRect = value;
            NotifyRotationIndicatorDataChanged();
        }
    }
    #endregion

    #region Step 관련

    /// <summary>
    /// Link to the serialized LDraw step. SubmMdelPreivewMultiplierCount and
    /// CanSnapinToPrevStepPreview dereference it without checking, so it must be attached before
    /// they are used.
    /// </summary>
    public Ins_SerializedLDrawStep SerializedStep { get; set; }


    public int SerializedStepIndex
    {
        // Before a SerializedStep is attached, as right after loading, this returns the index from
        // the XML. Afterwards it returns the live index, so WriteToXml records the step's current
        // position.
        get
        {
            if (SerializedStep == null)
            {
                return m_initialSerializedStepIndex;
            }

            return SerializedStep.Index;
        }
    }

    public int StepNumber // -1 이면 표시 X
    {
        get { return m_stepNumber; }
        set
        {
            if (m_stepNumber == value)
                return;

            m_stepNumber = value;
            NotifyStepNumDataChanged();
        }
    }

    #endregion
    public bool IsStepForSubmodelPreview
    {
        // Returns false both when no serialized step is attached and when the attached step is not
        // marked for submodel preview.
        get
        {
            if (SerializedStep == null)
                return false;

            return SerializedStep.IsForSubModelPreview;
        }
    }

    public int SubmMdelPreivewMultiplierCount
    {
        // Requires SerializedStep to be attached.
        get { return SerializedStep.SubModelPreviewMultiplier; }
    }
    
    public CameraControlInfo CameraControlInfo
    {
        get { return m_cameraControlInfo; }
        // Setting an explicit camera discards the default one, so WriteToXml writes only the
        // explicit set of attributes. Assigning null afterwards leaves both cameras null, and
        // GetUsedCameraControlInfo then returns null.
        set
        {
            m_cameraControlInfo = value;
            DefaultCameraControlInfo = null;
            NotifyStepDataChanged();
        }
    }

    /// <summary>
    /// Fallback camera used while CameraControlInfo is null. It is a plain auto-property with no
    /// notification. InitWithXml fills it from the DefaultCameraControlInfo_ attributes.
    /// </summary>
    public CameraControlInfo DefaultCameraControlInfo { get; set; }

    public Vector3     TargetPosOffset
    { 
        get { return m_targetPosOffset; }
        // The two target offset properties raise onDataChanged, like the camera, because they
        // change what the step preview frames.
        set
        {
            if (m_targetPosOffset == value) return;
            m_targetPosOffset = value;
            NotifyStepDataChanged();
        }
    }
    public bool        IsForcedTargetPosOffset
    { 
        get { return m_IsForcedTargetPosOffset; }
        set
        {
            if (m_IsForcedTargetPosOffset == value) return;
            m_IsForcedTargetPosOffset = value;
            NotifyStepDataChanged();
        }
    }
    #region StepNumber - Local Style Data
    public bool IsStepNumberUseGlobalStyle
    {
        get { return m_IsStepNumberUseGlobalStyle; }
        // Turning local style on copies the global step number values into the local fields
        // through RevertToGlobal_StepNumber(false). Turning it back on leaves the local fields as
        // they were, so they are stale until the next switch to local.
        set
        {
            if (m_IsStepNumberUseGlobalStyle == value)
                return;

            m_IsStepNumberUseGlobalStyle = value;

            if (!m_IsStepNumberUseGlobalStyle)
            {
                RevertToGlobal_StepNumber(false);
            }
            NotifyStepNumDataChanged();
        }
    }
    #endregion

    #region Parts List - Local Style Data
    public bool IsPartsListUseGlobalStyle
    {
        get { return m_IsPartsListUseGlobalStyle; }
        // Same pattern for the parts list: switching to local copies every parts list value from
        // StyleData before onPartListStyleDataChanged is raised.
        set
        {
            if (m_IsPartsListUseGlobalStyle == value)
                return;

            m_IsPartsListUseGlobalStyle = value;

            if (!m_IsPartsListUseGlobalStyle)
            {
                RevertToGlobal_PartsList(false);
            }
            NotifyPartListStyleDataChanged();
        }
    }
    #endregion

    #region SubModelPreview - Local Style Data
    public bool IsSubModelPreviewUseGlobalStyle
    {
        get { return m_IsSubModelPreviewUseGlobalStyle; }
        // This flag also governs IsShowSubmodelPreviewMultiplier. Whether the preview itself is
        // shown follows the step components flag.
        set
        {
            if (m_IsSubModelPreviewUseGlobalStyle == value)
                return;

            m_IsSubModelPreviewUseGlobalStyle = value;

            if (!m_IsSubModelPreviewUseGlobalStyle)
            {
                RevertToGlobal_SubModelPreview(false);
            }
            NotifySubModelDataChanged();
        }
    }
    #endregion

    public bool IsShowStepNumber
    {
        get
        {
            return IsStepComponentsUseGlobalStyle ? ParentInsData.StyleData.IsVisibleStepNumber : m_IsShowStepNumber;
        }
        // As with IsShow_PartList, any assignment switches the step components to local style
        // before the comparison.
        set
        {
            IsStepComponentsUseGlobalStyle = false;
            if (m_IsShowStepNumber == value) return;
            m_IsShowStepNumber = value;
            NotifyStepLayoutChanged();
        }
    }

    public int StepNumberFontSize
    {
        get { return m_IsStepNumberUseGlobalStyle ? ParentInsData.StyleData.StepNumberFontSize : m_stepNumberFontSize; }
        // Example: the global size is 12, the local size is 0 and the flag is on. Assigning 14
        // flips the flag, the revert copies 12 in, then 12 differs from 14, so 14 is stored and
        // notified. Assigning 12 instead returns at the comparison, but the revert has already
        // raised notifications.
        set
        {
            IsStepNumberUseGlobalStyle = false;
            if (m_stepNumberFontSize == value) return;
            m_stepNumberFontSize = value;
            NotifyStepNumDataChanged();
        }
    }

    public Color StepNumberFontColor
    {
        get { return m_IsStepNumberUseGlobalStyle ? ParentInsData.StyleData.StepNumberFontColor : m_stepNumberFontColor; }
        set
        {
            IsStepNumberUseGlobalStyle = false;
            if (m_stepNumberFontColor == value) return;
            m_stepNumberFontColor = value;
            NotifyStepNumDataChanged();
        }
    }

    public string StepNumberFontFamily
    {
        get { return m_IsStepNumberUseGlobalStyle ? ParentInsData.StyleData.StepNumberFontFamily : m_stepNumberFontFamily; }
        set
        {
            IsStepNumberUseGlobalStyle = false;
            // Font families are compared with string ==, so equal text counts as unchanged even
            // when it is a different string instance.
            if (m_stepNumberFontFamily == value) return;
            m_stepNumberFontFamily = value;
            NotifyStepNumDataChanged();
        }
    }

    public FontStyle StepNumberFontStyle
    {
        get { return m_IsStepNumberUseGlobalStyle ? ParentInsData.StyleData.StepNumberFontStyle : m_stepNumberFontStyle; }
        set
        {
            IsStepNumberUseGlobalStyle = false;
            if (m_stepNumberFontStyle == value) return;
            m_stepNumberFontStyle = value;
            NotifyStepNumDataChanged();
        }
    }

    // 숫자 주변으로 어느정도 PADDING이 있는지
    public Vector4 StepNumberPaddingInMili
    {
        get
        {
            return m_IsStepNumberUseGlobalStyle ? ParentInsData.StyleData.StepNumberPaddingInMili : m_stepNumberPaddingInMili;
        }
        set
        {
            // Padding changes the number's footprint, so this setter raises both the step number
            // change and the step layout change.
            IsStepNumberUseGlobalStyle = false;
            if (m_stepNumberPaddingInMili == value)
                return;

            m_stepNumberPaddingInMili = value;
            NotifyStepNumDataChanged();
            NotifyStepLayoutChanged();
        }
    }

    public bool IsPartsListUseBackground
    {
        get
        {
            // Reads the flag through the property, while the neighbouring getters read the field;
            // both give the same value.
            return IsPartsListUseGlobalStyle ? ParentInsData.StyleData.IsPartsListUseBgColor : m_isPartsListUseBackground;
        }

        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_isPartsListUseBackground == value)
                return;
            m_isPartsListUseBackground = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public bool IsPartsListUseBorder
    {
        get
        {
            return IsPartsListUseGlobalStyle ? ParentInsData.StyleData.IsPartsListUseBorder : m_partsListUseBorder;
        }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListUseBorder == value)
                return;
            m_partsListUseBorder = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public float PartsListPartScale
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListPartScale : m_partsListPartScale; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            // The equality check runs against the raw value before clamping. With the local scale
            // already at 0.01, assigning 0.005 passes the check, is clamped back to 0.01 and still
            // raises a notification; negative values are clamped the same way.
            if (m_partsListPartScale == value)
                return;
            m_partsListPartScale = value;

            // 파츠가 사라지지 않도록 0.01을 넘기지 않도록 대충 막는...
            if (m_partsListPartScale < 0.01f)
                m_partsListPartScale = 0.01f;

            // Scale is reported as part list data, not as style, because it changes how big the
            // listed parts are drawn.
            NotifyPartListDataChanged();
        }
    }

    public Color PartsListBgColor
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListBgColor : m_partsListBgColor; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListBgColor == value)
                return;
            m_partsListBgColor = value;
            // Colour, border and font changes raise only the parts list style event. The offset,
            // padding and spacing setters below also raise a step layout change.
            NotifyPartListStyleDataChanged();
        }
    }
  
    public int PartsListBorderThickness
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListBorderThickness : m_partsListBorderThickness; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListBorderThickness == value)
                return;
            m_partsListBorderThickness = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public Color PartsListBorderColor
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListBorderColor : m_partsListBorderColor; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListBorderColor == value)
                return;
            m_partsListBorderColor = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public int PartsListBorderRadius
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListBorderRadius : m_partsListBorderRadius; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListBorderRadius == value)
                return;
            m_partsListBorderRadius = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public int PartsListFontSize
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListFontSize : m_partsListFontSize; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListFontSize == value)
                return;
            m_partsListFontSize = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public Color PartsListFontColor
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListFontColor : m_partsListFontColor; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListFontColor == value)
                return;
            m_partsListFontColor = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public string PartsListFontFamily
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListFontFamily : m_partsListFontFamily; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListFontFamily == value)
                return;
            m_partsListFontFamily = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public FontStyle PartsListFontStyle
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListFontStyle : m_partsListFontStyle; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListFontStyle == value)
                return;
            m_partsListFontStyle = value;
            NotifyPartListStyleDataChanged();
        }
    }

    public Vector2 PartsListFontOffsetInMili
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListFontOffsetInMili : m_partsListFontOffsetInMili; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if (m_partsListFontOffsetInMili == value)
                return;
            m_partsListFontOffsetInMili = value;
            // Font offset, padding and spacing change the list's geometry, so listeners for both
            // the parts list data and the whole step layout are told.
            NotifyPartListDataChanged();
            NotifyStepLayoutChanged();
        }
    }

    public Vector4 PartsListPaddingInMili
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListPaddingInMili : m_partsListPaddingInMili; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if(m_partsListPaddingInMili == value)
                return;
            m_partsListPaddingInMili = value;
            NotifyPartListDataChanged();
            NotifyStepLayoutChanged();
        }
    }

    public Vector2 PartsListSpacingInMili
    {
        get { return m_IsPartsListUseGlobalStyle ? ParentInsData.StyleData.PartsListSpacingInMili : m_partsListSpacingInMili; }
        set
        {
            IsPartsListUseGlobalStyle = false;
            if(m_partsListSpacingInMili == value)
                return;
            m_partsListSpacingInMili = value;
            NotifyPartListDataChanged();
            NotifyStepLayoutChanged();
        }
    }

    #region Submodel Preview - Show
    public bool IsShowSubmodelPreview
    {
        get
        {
            // Unlike the other style getters, this one checks for a missing ParentInsData or
            // StyleData and then falls back to the local field even while the global flag is on.
            if (IsStepComponentsUseGlobalStyle && ParentInsData != null && ParentInsData.StyleData!=null)
                return ParentInsData.StyleData.IsVisibleSubmodelPreview;
            return m_IsShowSubmodelPreview;
        }
        set
        {
            // Flips the step components group to local. A change raises both the submodel style
            // event and the step layout event, since showing or hiding the preview changes the
            // step layout.
            IsStepComponentsUseGlobalStyle = false;
            if (m_IsShowSubmodelPreview == value)
                return;
            m_IsShowSubmodelPreview = value;
            NotifySubModelStyleChanged();
            NotifyStepLayoutChanged();
        }
    }

    public bool IsShowSubmodelPreviewMultiplier
    {
        get
        {
            // Follows the submodel preview style flag, so multiplier visibility travels with the
            // preview's colours and fonts rather than with the component visibility flags.
            return IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.IsVisibleSubmodelPreviewMultiplier : m_IsShowSubmodelPreviewMultiplier;
        }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_IsShowSubmodelPreviewMultiplier == value)
                return;

            m_IsShowSubmodelPreviewMultiplier = value;
            NotifySubModelStyleChanged();
        }
    }

    #endregion

    #region Submodel Preview - Style
    public Vector2 SubModelPreviewPos
    {
        // Belongs to no style group: assigning it never flips a global flag and raises only the
        // submodel style event.
        get { return m_SubmodelPreviewPos; }
        set
        {
            if (m_SubmodelPreviewPos == value)
                return;
            m_SubmodelPreviewPos = value;
            NotifySubModelStyleChanged();
        }
    }
    
    //서브모델 미리보기의 배수 표시부분 초기화를 했는지 유무
    public bool IsInitializedSubModelPreviewMultiplierPos
    {
        get { return m_IsInitializedSubmodelPreviewMultiplierPos; }
    }

    public Vector2 SubModelPreviewMultiplierPos
    {
        get { return m_SubmodelPreviewMultiplierPos; }
        set
        {
            // The initialized flag is set only when the value actually changes. Assigning (0,0)
            // while the position is still the default (0,0) returns early and leaves it
            // uninitialized.
            if (m_SubmodelPreviewMultiplierPos == value)
                return;
            m_SubmodelPreviewMultiplierPos = value;
            m_IsInitializedSubmodelPreviewMultiplierPos = true;
            NotifySubModelStyleChanged();
        }
    }

    public CameraControlInfo SubModelPreviewCameraControlInfo
    {
        get { return m_subModelPreviewCameraControlInfo; }
        set
        {
            if (m_subModelPreviewCameraControlInfo == value)
                return;
            // The multiplier position is scaled by old scale over new scale. Example: an old scale
            // of 2 and a new one of 4 give 0.5, so (10, 20) becomes (5, 10). With no previous
            // camera nothing is rescaled, and the new value must be non-null whenever one existed.
            if (m_subModelPreviewCameraControlInfo != null)
            {
                float newScale = m_subModelPreviewCameraControlInfo.OrthographicScale / value.OrthographicScale;
                // The position is written to the field, so the initialized flag and the style
                // event are not touched; only onSubModelDataChanged fires.
                m_SubmodelPreviewMultiplierPos = m_SubmodelPreviewMultiplierPos * newScale;
            }
            m_subModelPreviewCameraControlInfo = value;
            NotifySubModelDataChanged();
        }
    }

    /// <summary>
    /// Write-only twin of SubModelPreviewCameraControlInfo. It does the same rescaling and
    /// assignment but raises no event, for callers that must change the camera without redrawing.
    /// </summary>
    public CameraControlInfo SubModelPreviewCameraControlInfoWONotification
    {        set
        {
            if (m_subModelPreviewCameraControlInfo == value)
                return;
            if (m_subModelPreviewCameraControlInfo != null)
            {
                float newScale = m_subModelPreviewCameraControlInfo.OrthographicScale / value.OrthographicScale;
                m_SubmodelPreviewMultiplierPos = m_SubmodelPreviewMultiplierPos * newScale;
            }
            m_subModelPreviewCameraControlInfo = value;
        }
    }

    public bool IsSubModelUseBackground
    {
        get
        {
            // The background and border flags follow the submodel preview style flag; setting
            // either one flips that group to local first.
            return IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.IsSubmodelPreviewUseBgColor : m_IsSubModelUseBackground;
        }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_IsSubModelUseBackground == value)
                return;
            m_IsSubModelUseBackground = value;
            NotifySubModelStyleChanged();
        }
    }

    public bool IsSubModelUseBorder
    {
        get
        {
            return IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.IsSubmodelPreviewUseBorderColor : m_IsSubModelUseBorder;
        }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_IsSubModelUseBorder == value)
                return;
            m_IsSubModelUseBorder = value;
            NotifySubModelStyleChanged();
        }
    }

    public Color SubmodelPreviewBgColor
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubmodelPreviewBgColor : m_submodelPreviewBgColor; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if(m_submodelPreviewBgColor == value)
                return;
            m_submodelPreviewBgColor = value;
            NotifySubModelStyleChanged();
        }
    }

    public int SubmodelPreviewBorderThickness
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubmodelPreviewBorderThickness : m_submodelPreviewBorderThickness; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewBorderThickness == value)
                return;
            m_submodelPreviewBorderThickness = value;
            NotifySubModelStyleChanged();
        }
    }

    public Color SubmodelPreviewBorderColor
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubmodelPreviewBorderColor : m_submodelPreviewBorderColor; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewBorderColor == value)
                return;
            m_submodelPreviewBorderColor = value;
            NotifySubModelStyleChanged();
        }
    }

    public int SubmodelPreviewBorderRadius
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubmodelPreviewBorderRadius : m_submodelPreviewBorderRadius; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewBorderRadius == value)
                return;
            m_submodelPreviewBorderRadius = value;
            NotifySubModelStyleChanged();
        }
    }

    public int SubModelPreviewFontSize
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubModelPreviewFontSize : m_submodelPreviewFontSize; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewFontSize == value)
                return;
            m_submodelPreviewFontSize = value;
            NotifySubModelStyleChanged();
        }
    }

    public Color SubModelPreviewFontColor
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubModelPreviewFontColor : m_submodelPreviewFontColor; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewFontColor == value)
                return;
            m_submodelPreviewFontColor = value;
            NotifySubModelStyleChanged();
        }
    }

    public string SubModelPreviewFontFamily
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubModelPreviewFontFamily : m_submodelPreviewFontFamily; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewFontFamily == value)
                return;
            m_submodelPreviewFontFamily = value;
            NotifySubModelStyleChanged();
        }
    }

    public FontStyle SubModelPreviewFontStyle
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubModelPreviewFontStyle : m_submodelPreviewFontStyle; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewFontStyle == value)
                return;
            m_submodelPreviewFontStyle = value;
            NotifySubModelStyleChanged();
        }
    }

    public Vector4 SubmodelPreviewPaddingInMili
    {
        get { return m_IsSubModelPreviewUseGlobalStyle ? ParentInsData.StyleData.SubmodelPreviewPaddingInMili : m_submodelPreviewPaddingInMili; }
        set
        {
            IsSubModelPreviewUseGlobalStyle = false;
            if (m_submodelPreviewPaddingInMili == value)
                return;
            m_submodelPreviewPaddingInMili = value;
            NotifySubModelStyleChanged();
            NotifyStepLayoutChanged();
        }
    }

    public Vector4 SubmodelPreviewPaddingInPixel
    {
        get {
            // Recomputed on every read from the millimetre padding, so it follows the current
            // global or local choice. The helper converts millimetres to pixels, with 3 passed as
            // its last argument.
            return Ins_StyleHelper.LengthUnit.ConvertUnits(SubmodelPreviewPaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3);
        }
    }
    #endregion

    public Ins_InsData ParentInsData
    {
        get
        {
            // Lazy fallback to Ins_InsData.Current. It is stored in the field directly, so this
            // path subscribes to neither the content item nor the callout events.
            if (_parentInsData == null)
            {
                _parentInsData = Ins_InsData.Current;
            }

            return _parentInsData;
        }
        set
        {
            // The old parent is detached before the new one is attached, so assigning the same
            // object again keeps one subscription, and assigning null only detaches.
            if (_parentInsData != null)
            {
                _parentInsData.ContentItemCollectionData.OnContentItemChanged -= HandleContentItemCollectionChanged;
                _parentInsData.CallOutCollectionData.OnCallOutDataChanged -= HandleCallOutDataChanged;
            }
            
            _parentInsData = value;
            
            if (_parentInsData != null)
            {
                _parentInsData.ContentItemCollectionData.OnContentItemChanged += HandleContentItemCollectionChanged;
                _parentInsData.CallOutCollectionData.OnCallOutDataChanged += HandleCallOutDataChanged;
            }
        }
    }

    private void HandleContentItemCollectionChanged(IContentItemData contentItem)
    {
        // Content item events for every item arrive here; only items whose ParentGUID matches this
        // step's GUID are passed on to the page. Requires ParentSlotItemData and its page to be
        // set.
        if (contentItem.ParentGUID == GUID)
        {
            ParentSlotItemData.ParentPageItemData.NotifyContentItemChanged();
        }
    }

    /// <summary>
    /// Slot that holds this step. ContentRectOffset, HandleContentItemCollectionChanged,
    /// CanSnapinToPrevStepPreview and GetApplyingStepLayoutData dereference it without checking.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get; set; }

    /// <summary>
    /// Reads a Step element in the form WriteToXml writes. Missing or unparsable attributes leave
    /// the current values. Most values go through the public setters, so events fire during
    /// loading, and a style attribute that is present switches its group to local style.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement parentElement)
    {
        ParentInsData = insData;

        string attr = parentElement.GetAttribute("GUID");
        if (!string.IsNullOrEmpty(attr))
        {
            // Guid.Parse throws FormatException on a malformed value that is not empty; an empty
            // or missing attribute keeps the GUID already held.
            GUID = Guid.Parse(attr);
        }

        attr = parentElement.GetAttribute("SerializedIndex");
        if (Int32.TryParse(attr, out var serializedIndex))
        {
            m_initialSerializedStepIndex = serializedIndex;
        }

        // The four numbers go straight into m_rectOffset. This avoids the setter's call through
        // ParentSlotItemData, which is still null in the XML constructor. A count other than four
        // is ignored, while a non-numeric part makes float.Parse throw.
        attr = parentElement.GetAttribute("RectOffset");
        if (!string.IsNullOrEmpty(attr))
        {
            string[] splitValue = attr.Split(' ');
            if (splitValue.Length == 4)
            {
                m_rectOffset.xMin = float.Parse(splitValue[0]);
                m_rectOffset.xMax = float.Parse(splitValue[1]);
                m_rectOffset.yMin = float.Parse(splitValue[2]);
                m_rectOffset.yMax = float.Parse(splitValue[3]);
            }
        }

        attr = parentElement.GetAttribute("IsVisibleStepNumber");
        if (bool.TryParse(attr, out var castedValue))
        {
            // These three attributes exist only when the step was saved with local component
            // visibility; each setter flips the components flag off again, restoring that state.
            IsShowStepNumber = castedValue;
        }

        attr = parentElement.GetAttribute("IsVisiblePartsList");
        if (bool.TryParse(attr, out castedValue))
        {
            IsShow_PartList = castedValue;
        }

        attr = parentElement.GetAttribute("IsVisibleSubModelPreview");
        if (bool.TryParse(attr, out castedValue))
        {
            IsShowSubmodelPreview = castedValue;
        }

        // Settings of the step's 3D preview: depth, target offset, the explicit camera and the
        // default camera.
        XmlElement sub = parentElement.SelectSingleNode("StepPreview") as XmlElement;
        if (sub != null)
        {
            attr = sub.GetAttribute("Depth");
            if (Int32.TryParse(attr, out var parsedValue))
            {
                StepPreviewDepth = parsedValue;
            }

            attr = sub.GetAttribute("targetPosOffset");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 3)
                {
                    TargetPosOffset = new Vector3(float.Parse(splitValue[0]), float.Parse(splitValue[1]),
                        float.Parse(splitValue[2]));
                }
            }

            attr = sub.GetAttribute("IsForcedTargetPosOffset");
            if (bool.TryParse(attr, out castedValue))
            {
                IsForcedTargetPosOffset = castedValue;
            }

            attr = sub.GetAttribute("cameraScale");
            if (!string.IsNullOrEmpty(attr))
            {
                // The cameraScale attribute creates the explicit camera if none exists. When
                // insData.IsOlderThan reports a project older than the given marker, the stored
                // scale is divided by a fixed factor; the default camera and submodel preview
                // scales get the same conversion.
                if (m_cameraControlInfo == null)
                {
                    m_cameraControlInfo = new CameraControlInfo();
                }

                float scale = float.Parse(attr);

                if (insData.IsOlderThan("2.0.1_75"))
                {
                    scale /= 1.7647059f;
                }

                m_cameraControlInfo.OrthographicScale = scale;
            }

            // Written by WriteToXml only together with cameraScale, so the explicit camera already
            // exists when TargetPos is present.
            attr = sub.GetAttribute("TargetPos");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 3)
                {
                    m_cameraControlInfo.TargetPos = new Vector3(float.Parse(splitValue[0]), float.Parse(splitValue[1]),
                        float.Parse(splitValue[2]));
                }
            }

            attr = sub.GetAttribute("cameraAngle");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 2)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }

                    // The first number is Fai and the second is Theta, the same order WriteToXml
                    // uses for cameraAngle.
                    m_cameraControlInfo.Fai = float.Parse(splitValue[0]);
                    m_cameraControlInfo.Theta = float.Parse(splitValue[1]);
                }
            }

            attr = sub.GetAttribute("modelAngle");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 3) // 하위 버전 호환 될 때 대비
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }

                    m_cameraControlInfo.RotationForModelX = float.Parse(splitValue[0]);
                    m_cameraControlInfo.RotationForModelY = float.Parse(splitValue[1]);
                    m_cameraControlInfo.RotationForModelZ = float.Parse(splitValue[2]);
                }
            }

            // These attributes are written only when the explicit camera was null at save time.
            // They rebuild DefaultCameraControlInfo through its auto-property, so the explicit
            // camera stays null and IsUseDefaultCameraControlInfo stays true.
            attr = sub.GetAttribute("DefaultCameraControlInfo_cameraScale");
            if (!string.IsNullOrEmpty(attr))
            {
                if (DefaultCameraControlInfo == null)
                {
                    DefaultCameraControlInfo = new CameraControlInfo();
                }

                float scale = float.Parse(attr);

                if (insData.IsOlderThan("2.0.1_75"))
                {
                    scale /= 1.7647059f;
                }

                DefaultCameraControlInfo.OrthographicScale = scale;
            }

            attr = sub.GetAttribute("DefaultCameraControlInfo_TargetPos");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 3)
                {
                    if (DefaultCameraControlInfo == null)
                    {
                        DefaultCameraControlInfo = new CameraControlInfo();
                    }

                    DefaultCameraControlInfo.TargetPos = new Vector3(float.Parse(splitValue[0]),
                        float.Parse(splitValue[1]),
                        float.Parse(splitValue[2]));
                }
            }

            attr = sub.GetAttribute("DefaultCameraControlInfo_cameraAngle");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 2)
                {
                    if (DefaultCameraControlInfo == null)
                    {
                        DefaultCameraControlInfo = new CameraControlInfo();
                    }

                    DefaultCameraControlInfo.Fai = float.Parse(splitValue[0]);
                    DefaultCameraControlInfo.Theta = float.Parse(splitValue[1]);
                }
            }

            attr = sub.GetAttribute("DefaultCameraControlInfo_modelAngle");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 3) // 하위 버전 호환 될 때 대비
                {
                    if (DefaultCameraControlInfo == null)
                    {
                        DefaultCameraControlInfo = new CameraControlInfo();
                    }

                    DefaultCameraControlInfo.RotationForModelX = float.Parse(splitValue[0]);
                    DefaultCameraControlInfo.RotationForModelY = float.Parse(splitValue[1]);
                    DefaultCameraControlInfo.RotationForModelZ = float.Parse(splitValue[2]);
                }
            }
        }

        sub = parentElement.SelectSingleNode("StepNumber") as XmlElement;
        // Shared scratch colour for every colour attribute below; each property is assigned only
        // when TryParseStringToColor succeeds.
        Color tmpColor = default;
        if (sub != null)
        {
            attr = sub.GetAttribute("Depth");
            if (Int32.TryParse(attr, out var parsedValue))
            {
                StepNumberDepth = parsedValue;
            }

            // 숫자 폰트
            XmlElement subSub_StepNumber = sub.SelectSingleNode("StepNumber") as XmlElement;
            // The inner StepNumber element is written only when the step number was local and
            // shown. Any value applied from it flips the step number group to local.
            if (subSub_StepNumber != null)
            {
                attr = subSub_StepNumber.GetAttribute("FontFamily");
                if (!string.IsNullOrEmpty(attr))
                {
                    StepNumberFontFamily = attr;
                }

                attr = subSub_StepNumber.GetAttribute("FontStyle");
                // Enum.Parse throws on an empty or unknown name; the empty catch keeps the current
                // font style in that case.
                try
                {
                    StepNumberFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), attr);
                }
                catch
                {
                }

                attr = subSub_StepNumber.GetAttribute("FontSize");
                if (Int32.TryParse(attr, out parsedValue))
                {
                    StepNumberFontSize = parsedValue;
                }

                attr = subSub_StepNumber.GetAttribute("FontColor");
                if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                {
                    StepNumberFontColor = tmpColor;
                }

            }

            // 숫자 패딩
            XmlElement subSub_NumberLayout = sub.SelectSingleNode("Padding") as XmlElement;
            if (subSub_NumberLayout != null)
            {
                // The four-value LRBT form is used when present. The older form fills x and y with
                // Horizontal and z and w with Vertical: Horizontal 3 and Vertical 1 give (3, 3, 1,
                // 1), and a missing attribute leaves its pair at 0.
                attr = subSub_NumberLayout.GetAttribute("LRBT");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 4)
                    {
                        StepNumberPaddingInMili = new Vector4(float.Parse(splitValue[0]),
                            float.Parse(splitValue[1]), float.Parse(splitValue[2]), float.Parse(splitValue[3]));
                    }
                }
                else
                {
                    Vector4 newPadding = default;

                    attr = subSub_NumberLayout.GetAttribute("Horizontal");
                    if (float.TryParse(attr, out var parsedPaddingValue))
                    {
                        newPadding.x = newPadding.y = parsedPaddingValue;
                    }

                    attr = subSub_NumberLayout.GetAttribute("Vertical");
                    if (float.TryParse(attr, out parsedPaddingValue))
                    {
                        newPadding.z = newPadding.w = parsedPaddingValue;
                    }
                    
                    // Assigned even when both older attributes are missing, which stores (0, 0, 0,
                    // 0) and flips the step number group to local.
                    StepNumberPaddingInMili = newPadding;
                }
            }
        }

        sub = parentElement.SelectSingleNode("PartList") as XmlElement;
        if (sub != null)
        {
            attr = sub.GetAttribute("Depth");
            if (Int32.TryParse(attr, out var parsedValue))
            {
                PartsListDepth = parsedValue;
            }

            attr = sub.GetAttribute("Rect");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 4)
                {
                    // The Rect attribute is read as x y width height, matching WriteToXml; the
                    // setter raises onPartListDataChanged.
                    PartListRect = new Rect(float.Parse(splitValue[0]), float.Parse(splitValue[1]),
                        float.Parse(splitValue[2]), float.Parse(splitValue[3]));
                }
            }

            // Colors
            XmlElement subSub_DashedLine = sub.SelectSingleNode("Colors") as XmlElement;
            if (subSub_DashedLine != null)
            {
                attr = subSub_DashedLine.GetAttribute("IsUseBgColor");
                if (bool.TryParse(attr, out var parsed))
                {
                    IsPartsListUseBackground = parsed;
                }

                // BgColor is read only while the local background flag is true after IsUseBgColor
                // was applied. WriteToXml likewise omits BgColor when the background is off.
                if (m_isPartsListUseBackground)
                {
                    attr = subSub_DashedLine.GetAttribute("BgColor");
                    if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                    {
                        PartsListBgColor = tmpColor;
                    }
                }

                attr = subSub_DashedLine.GetAttribute("IsUseBorder");
                if (bool.TryParse(attr, out parsed))
                {
                    IsPartsListUseBorder = parsed;
                }

                // Border colour, thickness and radius are read only while the local border flag is
                // true, mirroring WriteToXml, which writes them only in that case.
                if (m_partsListUseBorder)
                {
                    attr = subSub_DashedLine.GetAttribute("BorderColor");
                    if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                    {
                        PartsListBorderColor = tmpColor;
                    }

                    attr = subSub_DashedLine.GetAttribute("BorderThickness");
                    if (Int32.TryParse(attr, out parsedValue))
                    {
                        PartsListBorderThickness = parsedValue;
                    }

                    attr = subSub_DashedLine.GetAttribute("BorderRadius");
                    if (Int32.TryParse(attr, out parsedValue))
                    {
                        PartsListBorderRadius = parsedValue;
                    }
                }
            }

            XmlElement subSub_Scale = sub.SelectSingleNode("PartSize") as XmlElement;
            if (subSub_Scale != null)
            {
                // Size
                attr = subSub_Scale.GetAttribute("Scale");
                if (float.TryParse(attr, out var parsedScale))
                {
                    PartsListPartScale = parsedScale;
                }

                // PartCount is a sibling of PartSize under PartList, as WriteToXml writes them,
                // and is looked up only when PartSize is present.
                XmlElement subSub_Font = sub.SelectSingleNode("PartCount") as XmlElement;

                // Font Style
                attr = subSub_Font.GetAttribute("FontFamily");
                if (!string.IsNullOrEmpty(attr))
                {
                    PartsListFontFamily = attr;
                }

                attr = subSub_Font.GetAttribute("FontStyle");
                try
                {
                    PartsListFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), attr);
                }
                catch
                {
                }

                // Font Size
                attr = subSub_Font.GetAttribute("FontSize");
                if (Int32.TryParse(attr, out parsedValue))
                {
                    PartsListFontSize = parsedValue;
                }

                // Font Color
                attr = subSub_Font.GetAttribute("FontColor");
                if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                {
                    PartsListFontColor = tmpColor;
                }

                // Font Offset
                attr = subSub_Font.GetAttribute("FontOffset");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    // The font offset is read as two numbers, x then y; other counts are ignored.
                    if (splitValue.Length == 2)
                    {
                        PartsListFontOffsetInMili = new Vector2(float.Parse(splitValue[0]),
                            float.Parse(splitValue[1]));
                    }
                }
            }

            XmlElement subSub_Margin = sub.SelectSingleNode("Padding") as XmlElement;
            if (subSub_Margin != null)
            {
                // The four-value LRBT form is used when present. The older form stores half of
                // each value: Horizontal 4 and Vertical 2 give (2, 2, 1, 1). Step number and
                // submodel preview padding keep the full value instead.
                attr = subSub_Margin.GetAttribute("LRBT");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 4)
                    {
                        PartsListPaddingInMili = new Vector4(float.Parse(splitValue[0]), float.Parse(splitValue[1]),
                            float.Parse(splitValue[2]), float.Parse(splitValue[3]));
                    }
                }
                else
                {
                    Vector4 newMargin = default;

                    attr = subSub_Margin.GetAttribute("Horizontal");
                    if (float.TryParse(attr, out var parsedMarginValue))
                    {
                        newMargin.x = newMargin.y = parsedMarginValue / 2f;
                    }

                    attr = subSub_Margin.GetAttribute("Vertical");
                    if (float.TryParse(attr, out parsedMarginValue))
                    {
                        newMargin.z = newMargin.w = parsedMarginValue / 2f;
                    }
                    PartsListPaddingInMili = newMargin;
                }
            }

            XmlElement subSub_Spacing = sub.SelectSingleNode("Spacing") as XmlElement;
            if (subSub_Spacing != null)
            {
                Vector2 newSpacing = default;

                attr = subSub_Spacing.GetAttribute("Horizontal");
                if (float.TryParse(attr, out var parsedSpacingValue))
                {
                    newSpacing.x = parsedSpacingValue;
                }

                attr = subSub_Spacing.GetAttribute("Vertical");
                if (float.TryParse(attr, out parsedSpacingValue))
                {
                    newSpacing.y = parsedSpacingValue;
                }
                PartsListSpacingInMili = newSpacing;
            }
            else
            {
                // Without a Spacing element, the field is zeroed directly. No event fires and the
                // parts list group does not flip to local.
                m_partsListSpacingInMili = Vector2.zero;
            }
        }

        // This element is written only when the submodel preview was shown at save time.
        sub = parentElement.SelectSingleNode("SubmodelPreview") as XmlElement;
        if (sub != null)
        {
            attr = sub.GetAttribute("Depth");
            if (Int32.TryParse(attr, out var parsedValue))
            {
                SubModelPreviewDepth = parsedValue;
            }

            attr = sub.GetAttribute("Position");
            if (!string.IsNullOrEmpty(attr))
            {
                string[] splitValue = attr.Split(' ');
                if (splitValue.Length == 2)
                {
                    // The position goes through its setter and raises the submodel style event,
                    // but it flips no style group.
                    SubModelPreviewPos = new Vector2(float.Parse(splitValue[0]), float.Parse(splitValue[1]));
                }
            }

            XmlElement subSub_Orientation = sub.SelectSingleNode("Orientation") as XmlElement;
            if (subSub_Orientation != null)
            {
                attr = subSub_Orientation.GetAttribute("cameraScale");
                if (!string.IsNullOrEmpty(attr))
                {
                    // Orientation values are written onto the camera object directly, bypassing
                    // the SubModelPreviewCameraControlInfo setter, so the multiplier position is
                    // not rescaled and no event fires while loading.
                    if (m_subModelPreviewCameraControlInfo == null)
                    {
                        m_subModelPreviewCameraControlInfo = new CameraControlInfo();
                    }

                    float scale = float.Parse(attr);

                    if (insData.IsOlderThan("2.0.1_75"))
                    {
                        scale /= 1.7647059f;
                    }

                    m_subModelPreviewCameraControlInfo.OrthographicScale = scale;
                }

                attr = subSub_Orientation.GetAttribute("TargetPos");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 3)
                    {
                        if (m_subModelPreviewCameraControlInfo == null)
                        {
                            m_subModelPreviewCameraControlInfo = new CameraControlInfo();
                        }

                        m_subModelPreviewCameraControlInfo.TargetPos = new Vector3(float.Parse(splitValue[0]),
                            float.Parse(splitValue[1]), float.Parse(splitValue[2]));
                    }
                }

                attr = subSub_Orientation.GetAttribute("cameraAngle");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 2)
                    {
                        if (m_subModelPreviewCameraControlInfo == null)
                        {
                            m_subModelPreviewCameraControlInfo = new CameraControlInfo();
                        }

                        m_subModelPreviewCameraControlInfo.Fai = float.Parse(splitValue[0]);
                        m_subModelPreviewCameraControlInfo.Theta = float.Parse(splitValue[1]);
                    }
                }

                attr = subSub_Orientation.GetAttribute("modelAngle");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 3) // 하위 버전 호환 될 때 대비
                    {
                        if (m_subModelPreviewCameraControlInfo == null)
                        {
                            m_subModelPreviewCameraControlInfo = new CameraControlInfo();
                        }

                        m_subModelPreviewCameraControlInfo.RotationForModelX = float.Parse(splitValue[0]);
                        m_subModelPreviewCameraControlInfo.RotationForModelY = float.Parse(splitValue[1]);
                        m_subModelPreviewCameraControlInfo.RotationForModelZ = float.Parse(splitValue[2]);
                    }
                }
            }

            XmlElement subSub_Colors = sub.SelectSingleNode("Colors") as XmlElement;
            if (subSub_Colors != null)
            {
                attr = subSub_Colors.GetAttribute("IsUseBgColor");
                if (bool.TryParse(attr, out var ret))
                {
                    IsSubModelUseBackground = ret;
                }

                // BgColor, and the border values below, are read only while the matching local
                // flag is on, the same rule WriteToXml follows when saving them.
                if (m_IsSubModelUseBackground)
                {
                    attr = subSub_Colors.GetAttribute("BgColor");
                    if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                    {
                        SubmodelPreviewBgColor = tmpColor;
                    }
                }

                attr = subSub_Colors.GetAttribute("IsUseBorder");
                if (bool.TryParse(attr, out ret))
                {
                    IsSubModelUseBorder = ret;
                }

                if (m_IsSubModelUseBorder)
                {
                    attr = subSub_Colors.GetAttribute("BorderColor");
                    if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                    {
                        SubmodelPreviewBorderColor = tmpColor;
                    }

                    attr = subSub_Colors.GetAttribute("BorderThickness");
                    if (Int32.TryParse(attr, out parsedValue))
                    {
                        SubmodelPreviewBorderThickness = parsedValue;
                    }

                    attr = subSub_Colors.GetAttribute("BorderRadius");
                    if (Int32.TryParse(attr, out parsedValue))
                    {
                        SubmodelPreviewBorderRadius = parsedValue;
                    }
                }
            }

            XmlElement subSub_Multiplier = sub.SelectSingleNode("Multiplier") as XmlElement;
            if (subSub_Multiplier != null)
            {
                attr = subSub_Multiplier.GetAttribute("Position");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 2)
                    {
                        // The position goes straight into the field and the initialized flag is
                        // set, bypassing the setter and its event. In a save with global submodel
                        // style, this element carries only Position.
                        m_SubmodelPreviewMultiplierPos = new Vector2(float.Parse(splitValue[0]),
                            float.Parse(splitValue[1]));
                        m_IsInitializedSubmodelPreviewMultiplierPos = true;
                    }
                }

                attr = subSub_Multiplier.GetAttribute("IsVisible");
                if (bool.TryParse(attr, out var isVisible))
                {
                    // A saved IsVisible attribute flips the submodel preview group to local
                    // through the setter.
                    IsShowSubmodelPreviewMultiplier = isVisible;
                }

                // Font Style
                attr = subSub_Multiplier.GetAttribute("FontFamily");
                if (!string.IsNullOrEmpty(attr))
                {
                    SubModelPreviewFontFamily = attr;
                }

                attr = subSub_Multiplier.GetAttribute("FontStyle");
                try
                {
                    SubModelPreviewFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), attr);
                }
                catch
                {
                }

                // Font Size
                attr = subSub_Multiplier.GetAttribute("FontSize");
                if (Int32.TryParse(attr, out parsedValue))
                {
                    SubModelPreviewFontSize = parsedValue;
                }

                // Font Color
                attr = subSub_Multiplier.GetAttribute("FontColor");
                if (StudioColorUtility.TryParseStringToColor(attr, ref tmpColor))
                {
                    SubModelPreviewFontColor = tmpColor;
                }
            }

            XmlElement subSub_Padding = sub.SelectSingleNode("Padding") as XmlElement;
            if (subSub_Padding != null)
            {
                // Same two padding forms as for the step number: LRBT with four values, or
                // Horizontal and Vertical each copied in full to their pair.
                attr = subSub_Padding.GetAttribute("LRBT");
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] splitValue = attr.Split(' ');
                    if (splitValue.Length == 4)
                    {
                        SubmodelPreviewPaddingInMili = new Vector4(float.Parse(splitValue[0]),
                            float.Parse(splitValue[1]), float.Parse(splitValue[2]), float.Parse(splitValue[3])
                        );
                    }
                }
                else
                {
                    Vector4 newPadding = default;
                    attr = subSub_Padding.GetAttribute("Horizontal");
                    if (float.TryParse(attr, out var parsedPaddingValue))
                    {
                        newPadding.x = newPadding.y = parsedPaddingValue;
                    }

                    attr = subSub_Padding.GetAttribute("Vertical");
                    if (float.TryParse(attr, out parsedPaddingValue))
                    {
                        newPadding.z = newPadding.w = parsedPaddingValue;
                    }
                    
                    SubmodelPreviewPaddingInMili = newPadding;
                }
            }
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // Appends one Step element under parentNode. Reassigning parentNode then makes every later
        // child element a child of that Step element.
        XmlElement stepElement = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(stepElement);
        parentNode = stepElement;

        stepElement.SetAttribute("GUID", GUID.ToString());
        // Uses the live serialized index when a step is attached, otherwise the index loaded from
        // the XML.
        stepElement.SetAttribute("SerializedIndex", SerializedStepIndex.ToString());
        stepElement.SetAttribute("RectOffset",
            string.Format("{0} {1} {2} {3}", m_rectOffset.xMin, m_rectOffset.xMax, m_rectOffset.yMin,
                m_rectOffset.yMax));

        // Checks the field, not the getter. With slot layout data present the getter reports false
        // even when the field is true; then nothing is written, and reloading leaves the
        // components global.
        if (!m_stepComponentsUseGlobalStyle)
        {
            stepElement.SetAttribute("IsVisibleStepNumber", IsShowStepNumber.ToString());
            stepElement.SetAttribute("IsVisiblePartsList", IsShow_PartList.ToString());
            stepElement.SetAttribute("IsVisibleSubModelPreview", IsShowSubmodelPreview.ToString());
        }


        if (IsShowRotationIndicator)
        {
            XmlElement flipIndicatorEle = xmlDoc.CreateElement("FlipIndicator");
            parentNode.AppendChild(flipIndicatorEle);
            flipIndicatorEle.SetAttribute("rect",
                string.Format("{0} {1} {2} {3}", RotationIndicationRect.x, RotationIndicationRect.y,
                    RotationIndicationRect.width, RotationIndicationRect.height));
        }

        #region CameraInfo
        XmlElement subEle = xmlDoc.CreateElement("StepPreview"); // 3D 모델
        parentNode.AppendChild(subEle);
        subEle.SetAttribute("Depth", StepPreviewDepth.ToString());
        subEle.SetAttribute("targetPosOffset",
            string.Format("{0} {1} {2}", TargetPosOffset.x, TargetPosOffset.y, TargetPosOffset.z));
        subEle.SetAttribute("IsForcedTargetPosOffset", IsForcedTargetPosOffset.ToString());

        // At most one camera set is written: the explicit camera when present, otherwise the
        // default camera under prefixed names. When both are null, no camera attributes are
        // written.
        if (m_cameraControlInfo != null)
        {
            subEle.SetAttribute("cameraScale", m_cameraControlInfo.OrthographicScale.ToString());
            subEle.SetAttribute("TargetPos",
                string.Format("{0} {1} {2}", m_cameraControlInfo.TargetPos.x, m_cameraControlInfo.TargetPos.y,
                    m_cameraControlInfo.TargetPos.z));
            subEle.SetAttribute("cameraAngle", string.Format("{0} {1}", m_cameraControlInfo.Fai, m_cameraControlInfo.Theta));
            subEle.SetAttribute("modelAngle", string.Format("{0} {1} {2}", m_cameraControlInfo.RotationForModelX,
                m_cameraControlInfo.RotationForModelY, m_cameraControlInfo.RotationForModelZ));
        }
        else if (DefaultCameraControlInfo != null)
        {
            subEle.SetAttribute("DefaultCameraControlInfo_cameraScale",
                DefaultCameraControlInfo.OrthographicScale.ToString());
            subEle.SetAttribute("DefaultCameraControlInfo_TargetPos",
                string.Format("{0} {1} {2}", DefaultCameraControlInfo.TargetPos.x,
                    DefaultCameraControlInfo.TargetPos.y, DefaultCameraControlInfo.TargetPos.z));
            subEle.SetAttribute("DefaultCameraControlInfo_cameraAngle",
                string.Format("{0} {1}", DefaultCameraControlInfo.Fai, DefaultCameraControlInfo.Theta));
            subEle.SetAttribute("DefaultCameraControlInfo_modelAngle", string.Format("{0} {1} {2}",
                DefaultCameraControlInfo.RotationForModelX, DefaultCameraControlInfo.RotationForModelY,
                DefaultCameraControlInfo.RotationForModelZ));
        }

        #endregion

        #region NumberInfo
        // The StepNumber element is always written for its Depth. The style child is added only
        // when the step number is local and shown, so a hidden number reloads with its group still
        // global.
        subEle = xmlDoc.CreateElement("StepNumber"); // 스탭 넘버 오브젝트
        parentNode.AppendChild(subEle);
        subEle.SetAttribute("Depth", StepNumberDepth.ToString());

        // With the flag off, the getters used below return the local fields, so local values are
        // what gets saved.
        if(!m_IsStepNumberUseGlobalStyle && IsShowStepNumber)
        {
            // 숫자의 폰트 설정
            XmlElement subSub = xmlDoc.CreateElement("StepNumber");
            subEle.AppendChild(subSub);
            subSub.SetAttribute("FontFamily", StepNumberFontFamily);
            subSub.SetAttribute("FontStyle", StepNumberFontStyle.ToString());
            subSub.SetAttribute("FontColor", StudioColorUtility.ColorToString(StepNumberFontColor));
            subSub.SetAttribute("FontSize", StepNumberFontSize.ToString());

            // 숫자의 패딩
            subSub = xmlDoc.CreateElement("Padding");
            subEle.AppendChild(subSub);
            subSub.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(StepNumberPaddingInMili));
        }
        #endregion

        #region 부품 리스트 옵션

        subEle = xmlDoc.CreateElement("PartList"); // 부품 리스트 오브젝트
        parentNode.AppendChild(subEle);
        // Rect and Depth are always written; the style children below are written only when the
        // parts list is local and shown.
        subEle.SetAttribute("Rect", string.Format("{0} {1} {2} {3}", PartListRect.x, PartListRect.y, PartListRect.width,
            PartListRect.height));
        subEle.SetAttribute("Depth", PartsListDepth.ToString());

        if (!m_IsPartsListUseGlobalStyle && IsShow_PartList)
        {
            // 부품 리스트의 색상좌표
            XmlElement subMore = xmlDoc.CreateElement("Colors");
            subEle.AppendChild(subMore);
            subMore.SetAttribute("IsUseBgColor", IsPartsListUseBackground.ToString());
            if (IsPartsListUseBackground)
            {
                subMore.SetAttribute("BgColor",
                    StudioColorUtility.ColorToString(PartsListBgColor));
            }
            subMore.SetAttribute("IsUseBorder", IsPartsListUseBorder.ToString());
            if (IsPartsListUseBorder)
            {
                subMore.SetAttribute("BorderColor",
                    StudioColorUtility.ColorToString(PartsListBorderColor));
                subMore.SetAttribute("BorderThickness", PartsListBorderThickness.ToString());
                subMore.SetAttribute("BorderRadius", PartsListBorderRadius.ToString());
            }

            subMore = xmlDoc.CreateElement("PartSize");
            subEle.AppendChild(subMore);
            // The scale is saved after clamping, so it never goes below 0.01.
            subMore.SetAttribute("Scale", PartsListPartScale.ToString());

            subMore = xmlDoc.CreateElement("PartCount");
            subEle.AppendChild(subMore);
            subMore.SetAttribute("FontSize", PartsListFontSize.ToString());
            subMore.SetAttribute("FontColor",
                StudioColorUtility.ColorToString(PartsListFontColor));
            subMore.SetAttribute("FontFamily", PartsListFontFamily);
            subMore.SetAttribute("FontStyle", PartsListFontStyle.ToString());
            subMore.SetAttribute("FontOffset", Ins_StyleHelper.StringFormatter.Vector2(PartsListFontOffsetInMili));
            
            subMore = xmlDoc.CreateElement("Padding");
            subEle.AppendChild(subMore);
            subMore.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(PartsListPaddingInMili));
            
            subMore = xmlDoc.CreateElement("Spacing");
            subEle.AppendChild(subMore);
            // Spacing is written as two separate attributes, not as one formatted string, matching
            // the Horizontal and Vertical attributes InitWithXml reads.
            subMore.SetAttribute("Horizontal", PartsListSpacingInMili.x.ToString());
            subMore.SetAttribute("Vertical", PartsListSpacingInMili.y.ToString());
        }
        #endregion

        #region 서브모델 미리보기
        // The whole SubmodelPreview element, camera included, is written only while the preview is
        // shown; a hidden preview loses its depth, position and camera on reload.
        if (IsShowSubmodelPreview)
        {
            subEle = xmlDoc.CreateElement("SubmodelPreview"); // 서브모델 미리보기 오브젝트
            parentNode.AppendChild(subEle);
            subEle.SetAttribute("Depth", SubModelPreviewDepth.ToString());
            subEle.SetAttribute("Position",
                string.Format("{0} {1}", SubModelPreviewPos.x, SubModelPreviewPos.y));
            // The global branch writes the camera and the multiplier position. The local branch
            // also writes colours, multiplier visibility and font, and padding.
            if (m_IsSubModelPreviewUseGlobalStyle)
            {
                if (m_subModelPreviewCameraControlInfo != null)
                {
                    XmlElement subMore = xmlDoc.CreateElement("Orientation");
                    subEle.AppendChild(subMore);
                    subMore.SetAttribute("cameraScale", m_subModelPreviewCameraControlInfo.OrthographicScale.ToString());
                    subMore.SetAttribute("TargetPos",
                        string.Format("{0} {1} {2}", m_subModelPreviewCameraControlInfo.TargetPos.x,
                            m_subModelPreviewCameraControlInfo.TargetPos.y,
                            m_subModelPreviewCameraControlInfo.TargetPos.z));
                    subMore.SetAttribute("cameraAngle",
                        string.Format("{0} {1}", m_subModelPreviewCameraControlInfo.Fai,
                            m_subModelPreviewCameraControlInfo.Theta));
                    subMore.SetAttribute("modelAngle", string.Format("{0} {1} {2}",
                        m_subModelPreviewCameraControlInfo.RotationForModelX,
                        m_subModelPreviewCameraControlInfo.RotationForModelY,
                        m_subModelPreviewCameraControlInfo.RotationForModelZ));
                }

                XmlElement subMore2 = xmlDoc.CreateElement("Multiplier");
                subEle.AppendChild(subMore2);
                subMore2.SetAttribute("Position",
                    string.Format("{0} {1}", SubModelPreviewMultiplierPos.x, SubModelPreviewMultiplierPos.y));
            }
            else
            {
                if (m_subModelPreviewCameraControlInfo != null)
                {
                    XmlElement subMore = xmlDoc.CreateElement("Orientation");
                    subEle.AppendChild(subMore);
                    subMore.SetAttribute("cameraScale", m_subModelPreviewCameraControlInfo.OrthographicScale.ToString());
                    subMore.SetAttribute("TargetPos",
                        string.Format("{0} {1} {2}", m_subModelPreviewCameraControlInfo.TargetPos.x,
                            m_subModelPreviewCameraControlInfo.TargetPos.y,
                            m_subModelPreviewCameraControlInfo.TargetPos.z));
                    subMore.SetAttribute("cameraAngle",
                        string.Format("{0} {1}", m_subModelPreviewCameraControlInfo.Fai,
                            m_subModelPreviewCameraControlInfo.Theta));
                    subMore.SetAttribute("modelAngle", string.Format("{0} {1} {2}",
                        m_subModelPreviewCameraControlInfo.RotationForModelX,
                        m_subModelPreviewCameraControlInfo.RotationForModelY,
                        m_subModelPreviewCameraControlInfo.RotationForModelZ));
                }

                XmlElement subMore2 = xmlDoc.CreateElement("Colors");
                subEle.AppendChild(subMore2);
                // Reads the field rather than the property; in this branch the submodel flag is
                // off, so both give the same value.
                subMore2.SetAttribute("IsUseBgColor", m_IsSubModelUseBackground.ToString());
                if(m_IsSubModelUseBackground)
                {
                    subMore2.SetAttribute("BgColor",
                        StudioColorUtility.ColorToString(SubmodelPreviewBgColor));
                }
                subMore2.SetAttribute("IsUseBorder", IsSubModelUseBorder.ToString());
                if(IsSubModelUseBorder)
                {
                    subMore2.SetAttribute("BorderColor",
                        StudioColorUtility.ColorToString(SubmodelPreviewBorderColor));
                    subMore2.SetAttribute("BorderThickness", SubmodelPreviewBorderThickness.ToString());
                    subMore2.SetAttribute("BorderRadius", SubmodelPreviewBorderRadius.ToString());
                }

                subMore2 = xmlDoc.CreateElement("Multiplier");
                subEle.AppendChild(subMore2);
                // IsVisible is always written, but the position and font are written only when the
                // multiplier is visible.
                subMore2.SetAttribute("IsVisible", m_IsShowSubmodelPreviewMultiplier.ToString());
                if (m_IsShowSubmodelPreviewMultiplier)
                {
                    subMore2.SetAttribute("Position",
                        string.Format("{0} {1}", SubModelPreviewMultiplierPos.x, SubModelPreviewMultiplierPos.y));
                    subMore2.SetAttribute("FontSize", SubModelPreviewFontSize.ToString());
                    subMore2.SetAttribute("FontColor",
                        StudioColorUtility.ColorToString(SubModelPreviewFontColor));
                    subMore2.SetAttribute("FontFamily", SubModelPreviewFontFamily);
                    subMore2.SetAttribute("FontStyle", SubModelPreviewFontStyle.ToString());
                }

                subMore2 = xmlDoc.CreateElement("Padding");
                subEle.AppendChild(subMore2);
                subMore2.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(SubmodelPreviewPaddingInMili));
            }
        }
        #endregion
    }

    public void AddBufferExchange(BufferExchangeItemData bufferExchangeData)
    {
        // The item is registered in the shared collection under its target part's UID, added to
        // this step's cache keyed by the part object, and subscribed. CachedTargetPart must be
        // set. A duplicate part makes Dictionary.Add throw after the collection has already
        // received the item.
        _parentInsData.BufferExchangeCollectionData.AddItemData(bufferExchangeData.CachedTargetPart.UID, bufferExchangeData);
        _cachedPartToBufferExchangeDataDic.Add(bufferExchangeData.CachedTargetPart, bufferExchangeData);
        bufferExchangeData.OnActiveStateChanged += NotifyBufferExchangeStateChanged;
    }

    /// <summary>
    /// 해당 StepItemData가 StepData와 매핑된 시기에 등록해줘야함.
    /// </summary>
    public void NotifyBufferExchangeStateChanged()
    {
        // Raised both when a registered item's active state changes and at the end of every cache
        // rebuild.
        onBufferExchangeStateChanged?.Invoke();
    }

    public void UpdateCachedBufferExchangeData(List<LDrawPart> ldrawPartList)
    {
        // Rebuilds the cache from the given parts, keeping only those that have buffer exchange
        // data in the shared collection, looked up by UID.
        _cachedPartToBufferExchangeDataDic.Clear();
        foreach (var currPart in ldrawPartList)
        {
            if (_parentInsData.BufferExchangeCollectionData.TryGetItemDataForPart(currPart.UID, out var bufferItemData))
            {
                // Each found item is pointed back at this part and this step, so later changes
                // route to the right owner.
                bufferItemData.CachedTargetPart = currPart;
                bufferItemData.CachedParentStepItemData = this;
                // Removing before adding keeps exactly one subscription even when this step was
                // already handling the item.
                bufferItemData.OnActiveStateChanged -= NotifyBufferExchangeStateChanged;
                bufferItemData.OnActiveStateChanged += NotifyBufferExchangeStateChanged;

                // Dictionary.Add throws if ldrawPartList contains the same part twice.
                _cachedPartToBufferExchangeDataDic.Add(currPart, bufferItemData);
            }
        }

        // Raised once after the rebuild, even when no part had buffer exchange data.
        NotifyBufferExchangeStateChanged();
    }

    /// <summary>
    /// LDrawPart에 해당하는 BufferExchange를 반환
    /// </summary>
    public BufferExchangeItemData GetBufferExchange(LDrawPart part)
    {
        // Returns null for parts that are not in the cache, including before the cache has been
        // built.
        if(_cachedPartToBufferExchangeDataDic.TryGetValue(part, out var bufferItemData))
        {
            return bufferItemData;
        }

        return null;
    }
    /// <summary>
    /// A live view of the dictionary's values, so it reflects later rebuilds and additions without
    /// being fetched again.
    /// </summary>
    public ICollection<BufferExchangeItemData> BufferExchangeItemDataList => _cachedPartToBufferExchangeDataDic.Values;

    // 서브모델 미리보기 적용 조건
    public bool HasSubmodelPreview()
    {
        // The step must be marked for submodel preview, and the preview must be visible under the
        // current global or local component setting.
        return IsStepForSubmodelPreview && IsShowSubmodelPreview;
    }
    #region Local Style To Global Style

    /// <summary>
    /// Each setter first flips the components flag off, so the flag ends false unless setUseGlobal
    /// is true. The components flag setter passes false so that it does not turn itself back on.
    /// </summary>
    public void RevertToGlobal_StepComponents(bool setUseGlobal = true)
    {
        IsShowStepNumber = ParentInsData.StyleData.IsVisibleStepNumber;
        IsShow_PartList = ParentInsData.StyleData.IsVisiblePartsList;
        IsShowSubmodelPreview = ParentInsData.StyleData.IsVisibleSubmodelPreview;
        
        if (setUseGlobal)
        {
            IsStepComponentsUseGlobalStyle = true;
        }
    }

    public void UpdateToGlobal_StepComponents(bool setUseGlobal = true)
    {
        // Pushes this step's visibility into the shared StyleData, which changes every step that
        // follows the global style. The values are read through the getters, so a step that is
        // already global writes the global values back unchanged.
        ParentInsData.StyleData.IsVisibleStepNumber = IsShowStepNumber;
        ParentInsData.StyleData.IsVisiblePartsList = IsShow_PartList;
        ParentInsData.StyleData.IsVisibleSubmodelPreview = IsShowSubmodelPreview;

        if (setUseGlobal)
        {
            IsStepComponentsUseGlobalStyle = true;
        }
    }

    public void RevertToGlobal_StepNumber(bool setUseGlobal = true)
    {
        // Each assignment goes through its setter and raises its own event, so listeners may hear
        // several step number events from one revert.
        StepNumberFontFamily = ParentInsData.StyleData.StepNumberFontFamily;
        StepNumberFontColor = ParentInsData.StyleData.StepNumberFontColor;
        StepNumberFontSize = ParentInsData.StyleData.StepNumberFontSize;
        StepNumberFontStyle = ParentInsData.StyleData.StepNumberFontStyle;
        StepNumberPaddingInMili = ParentInsData.StyleData.StepNumberPaddingInMili;

        if (setUseGlobal)
        {
            IsStepNumberUseGlobalStyle = true;
        }
    }

    public void UpdateGlobal_StepNumber(bool setUseGlobal = true)
    {
        // Copies this step's effective step number style into the shared StyleData, then
        // optionally returns this step to the global style.
        ParentInsData.StyleData.StepNumberFontFamily = StepNumberFontFamily;
        ParentInsData.StyleData.StepNumberFontColor = StepNumberFontColor;
        ParentInsData.StyleData.StepNumberFontSize = StepNumberFontSize;
        ParentInsData.StyleData.StepNumberFontStyle = StepNumberFontStyle;
        ParentInsData.StyleData.StepNumberPaddingInMili = StepNumberPaddingInMili;

        if (setUseGlobal)
        {
            IsStepNumberUseGlobalStyle = true;
        }
    }

    public void RevertToGlobal_PartsList(bool setUseGlobal = true)
    {
        // Copies every parts list value from StyleData through the setters. The scale clamp
        // applies, so a global scale below 0.01 arrives here as 0.01.
        IsPartsListUseBackground = ParentInsData.StyleData.IsPartsListUseBgColor;
        PartsListBgColor = ParentInsData.StyleData.m_partsListBgColor;
        IsPartsListUseBorder = ParentInsData.StyleData.IsPartsListUseBorder;
        PartsListBorderColor = ParentInsData.StyleData.m_partsListBorderColor;
        PartsListBorderThickness = ParentInsData.StyleData.PartsListBorderThickness;
        PartsListBorderRadius = ParentInsData.StyleData.PartsListBorderRadius;
        PartsListPartScale = ParentInsData.StyleData.PartsListPartScale;
        
        PartsListFontFamily = ParentInsData.StyleData.PartsListFontFamily;
        PartsListFontColor = ParentInsData.StyleData.PartsListFontColor;
        PartsListFontSize = ParentInsData.StyleData.PartsListFontSize;
        PartsListFontStyle = ParentInsData.StyleData.PartsListFontStyle;
        PartsListFontOffsetInMili = ParentInsData.StyleData.PartsListFontOffsetInMili;
        PartsListPaddingInMili = ParentInsData.StyleData.PartsListPaddingInMili;
        PartsListSpacingInMili = ParentInsData.StyleData.PartsListSpacingInMili;
        if (setUseGlobal)
        {
            IsPartsListUseGlobalStyle = true;
        }
    }

    public void UpdateGlobal_PartsList(bool setUseGlobal = true)
    {
        // Writes this step's effective parts list style into StyleData, so every step using the
        // global style changes with it.
        ParentInsData.StyleData.IsPartsListUseBgColor = IsPartsListUseBackground;
        ParentInsData.StyleData.PartsListBgColor = PartsListBgColor;
        ParentInsData.StyleData.IsPartsListUseBorder = IsPartsListUseBorder;
        ParentInsData.StyleData.PartsListBorderColor = PartsListBorderColor;
        ParentInsData.StyleData.PartsListBorderThickness = PartsListBorderThickness;
        ParentInsData.StyleData.PartsListBorderRadius = PartsListBorderRadius;
        ParentInsData.StyleData.PartsListPartScale = PartsListPartScale;
        ParentInsData.StyleData.PartsListFontFamily = PartsListFontFamily;
        ParentInsData.StyleData.PartsListFontColor = PartsListFontColor;
        ParentInsData.StyleData.PartsListFontSize = PartsListFontSize;
        ParentInsData.StyleData.PartsListFontStyle = PartsListFontStyle;
        ParentInsData.StyleData.PartsListFontOffsetInMili = PartsListFontOffsetInMili;
        ParentInsData.StyleData.PartsListPaddingInMili = PartsListPaddingInMili;
        ParentInsData.StyleData.PartsListSpacingInMili = PartsListSpacingInMili;
        if (setUseGlobal)
        {
            IsPartsListUseGlobalStyle = true;
        }
    }

    public void RevertToGlobal_SubModelPreview(bool setUseGlobal = true)
    {
        // Includes multiplier visibility, since that value belongs to the submodel preview group
        // rather than to the step components.
        IsSubModelUseBackground = ParentInsData.StyleData.IsSubmodelPreviewUseBgColor;
        SubmodelPreviewBgColor = ParentInsData.StyleData.m_submodelPreviewBgColor ;
        IsSubModelUseBorder = ParentInsData.StyleData.IsSubmodelPreviewUseBorderColor;
        SubmodelPreviewBorderColor = ParentInsData.StyleData.m_submodelPreviewBorderColor;
        SubmodelPreviewBorderThickness = ParentInsData.StyleData.SubmodelPreviewBorderThickness;
        SubmodelPreviewBorderRadius = ParentInsData.StyleData.SubmodelPreviewBorderRadius;
        IsShowSubmodelPreviewMultiplier = ParentInsData.StyleData.IsVisibleSubmodelPreviewMultiplier;
        SubModelPreviewFontFamily = ParentInsData.StyleData.SubModelPreviewFontFamily;
        SubModelPreviewFontStyle = ParentInsData.StyleData.SubModelPreviewFontStyle;
        SubModelPreviewFontSize = ParentInsData.StyleData.SubModelPreviewFontSize;
        SubModelPreviewFontColor = ParentInsData.StyleData.SubModelPreviewFontColor;
        SubmodelPreviewPaddingInMili = ParentInsData.StyleData.SubmodelPreviewPaddingInMili;
        if (setUseGlobal)
        {
            IsSubModelPreviewUseGlobalStyle = true;
        }
    }

    public void UpdateGlobal_SubModelPreview(bool setUseGlobal = true)
    {
        // Pushes the effective submodel preview style, multiplier visibility included, into
        // StyleData before optionally switching this step back to global.
        ParentInsData.StyleData.IsSubmodelPreviewUseBgColor = IsSubModelUseBackground;
        ParentInsData.StyleData.SubmodelPreviewBgColor = SubmodelPreviewBgColor;
        ParentInsData.StyleData.IsSubmodelPreviewUseBorderColor = IsSubModelUseBorder;
        ParentInsData.StyleData.SubmodelPreviewBorderColor = SubmodelPreviewBorderColor ;
        ParentInsData.StyleData.SubmodelPreviewBorderThickness = SubmodelPreviewBorderThickness ;
        ParentInsData.StyleData.SubmodelPreviewBorderRadius = SubmodelPreviewBorderRadius;
        ParentInsData.StyleData.IsVisibleSubmodelPreviewMultiplier = IsShowSubmodelPreviewMultiplier;
        ParentInsData.StyleData.SubModelPreviewFontFamily = SubModelPreviewFontFamily;
        ParentInsData.StyleData.SubModelPreviewFontStyle = SubModelPreviewFontStyle;
        ParentInsData.StyleData.SubModelPreviewFontSize = SubModelPreviewFontSize;
        ParentInsData.StyleData.SubModelPreviewFontColor = SubModelPreviewFontColor;
        ParentInsData.StyleData.SubmodelPreviewPaddingInMili = SubmodelPreviewPaddingInMili;
        if (setUseGlobal)
        {
            IsSubModelPreviewUseGlobalStyle = true;
        }
    }
    #endregion
    #region UI Update Notifications

    public void NotifyStepDataChanged()
    {
        // Every Notify method calls its delegate only when at least one listener is attached. The
        // delegates are public fields, so a caller using = replaces all existing listeners.
        if (onDataChanged != null)
        {
            onDataChanged();
        }
    }

    public void NotifyStepLayoutChanged()
    {
        if (onStepLayoutChanged != null)
        {
            onStepLayoutChanged();
        }
    }

    public void NotifyPartListDataChanged()
    {
        if (onPartListDataChanged != null)
        {
            onPartListDataChanged();
        }
    }

    public void NotifyPartListStyleDataChanged()
    {
        if (onPartListStyleDataChanged != null)
        {
            onPartListStyleDataChanged();
        }
    }

    public void NotifyStepNumDataChanged()
    {
        if (onStepNumDataChanged != null)
        {
            onStepNumDataChanged();
        }
    }

    public void NotifySubModelDataChanged()
    {
        if (onSubModelDataChanged != null)
        {
            onSubModelDataChanged();
        }
    }

    public void NotifySubModelStyleChanged()
    {
        if (onSubModelStyleChanged != null)
        {
            onSubModelStyleChanged();
        }
    }

    public void NotifyRotationIndicatorDataChanged()
    {
        if (onRotationIndicatorChanged != null)
        {
            onRotationIndicatorChanged();
        }
    }

    public void NotifyComponenetDepthChanged()
    {
        if (onComponentDepthChanged != null)
        {
            onComponentDepthChanged();
        }
    }

    /// <summary>
    /// Separate callbacks let listeners redraw only what changed. Setters raise data events for
    /// geometry, style events for colours and fonts, and step layout events when the step's
    /// arrangement changes.
    /// </summary>
    public VoidDelegate onBufferExchangeStateChanged;
    public VoidDelegate onComponentDepthChanged;
    public VoidDelegate onDataChanged;
    public VoidDelegate onPartListDataChanged;
    public VoidDelegate onPartListStyleDataChanged;
    public VoidDelegate onRotationIndicatorChanged;
    public VoidDelegate onStepLayoutChanged;
    public VoidDelegate onStepNumDataChanged;
    public VoidDelegate onSubModelDataChanged;
    public VoidDelegate onSubModelStyleChanged;
    
    /// <summary>
    /// onCalloutDataChanged is raised through NotifyCalloutDataChanged, including whenever
    /// ClearCallout runs with notify left true.
    /// </summary>
    public VoidDelegate onCalloutDataChanged;
    public VoidDelegate onCalloutStyleChanged;

    #endregion

    public CameraControlInfo GetUsedCameraControlInfo()
    {
        // The explicit camera takes priority; DefaultCameraControlInfo is used only while no
        // explicit camera is set, and the result is null when neither exists.
        if (m_cameraControlInfo != null)
        {
            return m_cameraControlInfo;
        }
        else
        {
            return DefaultCameraControlInfo;
        }
    }

    public bool IsUseDefaultCameraControlInfo()
    {
        // True whenever no explicit camera is set, even if DefaultCameraControlInfo is also null.
        return m_cameraControlInfo == null;
    }

    private void InitPartsListLocalStyle()
    {
        // 전역 옵션에서 생성 되는것이 아니면 넘어갑니다.
        if (!m_IsPartsListUseGlobalStyle)
            return;

        m_partsListPartScale = PartsListPartScale;
        
        m_partsListBgColor = PartsListBgColor;
        m_partsListBorderThickness = PartsListBorderThickness;
        m_partsListBorderColor = PartsListBorderColor;
        m_partsListBorderRadius = PartsListBorderRadius;
        m_partsListFontFamily = PartsListFontFamily;
        m_partsListFontStyle = PartsListFontStyle;
        m_partsListFontSize = PartsListFontSize;
        m_partsListFontColor = PartsListFontColor;
    }

    /// <summary>
    /// 이전 스텝에 스냅인 할 수 있는지 체크합니다.
    /// </summary>
    public Ins_StepItemData CanSnapinToPrevStepPreview()
    {
        // 맨처음 스텝은 스냅인 할 수 없습니다.
        LDrawStep firstStep = SerializedStep.LDrawStep.ParentModel.Steps.FirstOrDefault();
        // The walk starts from this step's serialized step. The method returns the earlier step
        // whose preview this one can share, or null.
        var prevCandidateSerializedStep = SerializedStep;
        // The first step of its model has nothing to snap to, and a step with an explicit camera
        // keeps its own view.
        if (firstStep == SerializedStep.LDrawStep || IsUseDefaultCameraControlInfo() == false)
            return null;

        Ins_StepItemData bestCandidateStepItemData = null;
        do
        {
            // Walks back through Prev, skipping steps inside callouts. The loop ends with null at
            // the start of the chain, or as soon as a step has no item data.
            prevCandidateSerializedStep = prevCandidateSerializedStep.Prev;
            if(prevCandidateSerializedStep == null)
                return null;
            
            bestCandidateStepItemData = InstructionMaker.IStepItemDataService.Instance.GetStepItemData(prevCandidateSerializedStep, null);
        } while (bestCandidateStepItemData != null && bestCandidateStepItemData.IsStepInCallOut);
        
        if (bestCandidateStepItemData == null)
            return null;

        // The candidate must belong to the same parent model as this step.
        if(bestCandidateStepItemData.SerializedStep.LDrawStep.ParentModel != SerializedStep.LDrawStep.ParentModel)
            return null;

        // Normalized ortho scales must match within 0.001, and slot width and height must each
        // differ by less than 20. Widths of 300 and 315 pass; widths of 300 and 320 fail.
        if (Vertex.FastApproximately(bestCandidateStepItemData.GetUsedCameraControlInfo().NormalizedOrthoScale, GetUsedCameraControlInfo().NormalizedOrthoScale, .001f) == false
            || Mathf.Abs(bestCandidateStepItemData.ParentSlotItemData.Width - ParentSlotItemData.Width) >= 20 || Mathf.Abs(bestCandidateStepItemData.ParentSlotItemData.Height - ParentSlotItemData.Height) >= 20)
            return null;

        return bestCandidateStepItemData;
    }

    /// <summary>
    /// Layout Grid 에서 숨겨지는 페이지는 전에 계산 된 값을 그대로 쓴다. 이로 인해 배열이 이상해지는걸 방지
    /// </summary>
    public void Reset()
    {
        // Rect.Set on the fields bypasses the property setters, so no listener is told about the
        // cleared rectangles.
        m_PartListRect.Set(0,0,0,0);
        m_RotationIndicatorRect.Set(0,0,0,0);
        m_SubmodelPreviewRect.Set(0,0,0,0);
    }

    /// <summary>
    /// The copy round-trips through XML, so it gets only what WriteToXml saves and InitWithXml
    /// reads. SerializedStep, ParentSlotItemData, the rotation indicator flag and the callout and
    /// buffer exchange caches start empty. The GUID is copied, so the clone shares this step's
    /// GUID.
    /// </summary>
    public Ins_StepItemData Clone()
    {
        XmlDocument tempDoc = new XmlDocument();
        XmlElement tempElement = tempDoc.CreateElement("root");
        // WriteToXml nests a new Step element under the temporary root, and that Step element is
        // what gets passed to the constructor.
        WriteToXml(tempDoc, tempElement);
        // The clone uses the same instruction data as this step.
        return new Ins_StepItemData(ParentInsData, (XmlElement)tempElement.FirstChild);
    }

    public Ins_StepItem_LayoutData GetApplyingStepLayoutData()
    {
        // Delegates to the slot, so ParentSlotItemData must be set.
        return ParentSlotItemData.GetApplyingStepLayoutData();
    }

    /// <summary>
    /// Set from outside this class; CanSnapinToPrevStepPreview skips steps where it is true.
    /// </summary>
    public bool IsStepInCallOut { get; set; }

    public bool HasCalloutSteps()
    {
        // Builds the callout cache first if it is marked dirty.
        return GetCallouts().Count > 0;
    }

    private readonly List<CallOutItemData> _cachedCalloutItemDataList = new List<CallOutItemData>();
    /// <summary>
    /// Starts dirty, so the first GetCallouts call with a serialized step builds the list;
    /// ClearCallout marks it dirty again.
    /// </summary>
    private bool _isCachedCalloutItemDataListDirty = true;

    public System.Collections.Generic.List<CallOutItemData> GetCallouts()
    {
        // The same list instance is returned every time and is cleared and refilled in place, so
        // callers holding it see later changes. Without a serialized step it is returned unbuilt.
        if (SerializedStep == null)
        {
            return _cachedCalloutItemDataList; // when old project
        }
        
        if (_isCachedCalloutItemDataListDirty)
        {
            _isCachedCalloutItemDataListDirty = false;
            _cachedCalloutItemDataList.Clear();
            // Scans the step's sub-parts in order and keeps those that have callout item data
            // under their UID, so the callout order follows the part order.
            foreach (var part in SerializedStep.LDrawStep.SubParts)
            {
                if (ParentInsData.CallOutCollectionData.TryGetItemDataForPart(part.UID, out var calloutItem))
                {
                    _cachedCalloutItemDataList.Add(calloutItem);
                }
            }
        }

        return _cachedCalloutItemDataList;
    }

    public void ClearCallout(bool notify = true)
    {
        // Only marks the cache for rebuild; the next GetCallouts call refills it.
        _isCachedCalloutItemDataListDirty = true;
        _cachedCalloutItemDataList.Clear();
        
        if (notify)
        {
            NotifyCalloutDataChanged();
        }
    }
    
    private void HandleCallOutDataChanged()
    {
        // Subscribed through the ParentInsData setter. A callout change anywhere in the
        // instruction invalidates this step's cache and raises onCalloutDataChanged.
        ClearCallout();
    }
    public void NotifyCalloutDataChanged()
    {
        onCalloutDataChanged?.Invoke();
    }
}
