/*
 * Holds one callout on an instruction page: the steps it shows, one Ins_CalloutStepItemData
 * wrapper per step, its arrow entries, its placement, and style values that either follow the
 * document's shared StyleData or override it locally. While IsUseGlobalStyle is true, most style
 * getters read ParentInsData.StyleData. Most style setters first switch the callout to local
 * values, which copies the shared values in, so untouched values keep their look. Three events
 * report changes: DepthChanged for depth, StyleChanged for most look and layout edits, and
 * DataChanged for edits that also make the cached texture size stale. WriteToXml writes root
 * attributes, then the local style elements only when styles are local, then every step and arrow
 * child; InitWithXml reads the same shape back, and Clone copies a callout this way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Studio.Application;
using Studio.Application.Utility;
using Studio.DataModel;
using Studio.DataModel.Camera;
using Script.LDrawFiles;
using Script.Services;
using UnityEngine;

public class CallOutItemData : Ins_IContentItemData
{
    /// <summary>
    /// Root attribute holding the target part's UID; it is read only when non-empty and is written
    /// on every save.
    /// </summary>
    private const string k_TargetPartUIDNodeName = "targetPartUID";

    #region XML Serialization Constants
    /// <summary>
    /// Element name that WriteToXml gives the callout; InitWithXml reads whatever element it is
    /// handed without checking this name.
    /// </summary>
    public static readonly string NodeName = "CallOutItemData";
    
    
    /// <summary>
    /// Public, like the static parser that reads it, so the same name works on an element before
    /// any callout is built from it.
    /// </summary>
    public static readonly string CachedTargetPartParentStepGUIDName = "CachedTargetPartParentStepGUID";
    private static readonly string s_DepthAttributeName = "Depth";
    private static readonly string s_RectAttributeName = "Rect";
    private static readonly string s_GridMaxPerLineAttributeName = "CalloutGridMaxPerLine";
    private static readonly string s_IsCalloutAsRowsAttributeName = "IsCalloutAsRows";
    private static readonly string s_MultiplierPositionAttributeName = "MultiplierPosition";
    private static readonly string s_MultiplierValueAttributeName = "MultiplierValue";

    // Style related root attributes
    private static readonly string s_UseGlobalStylesAttributeName = "IsUseGlobalStyle";
    /// <summary>
    /// The names from here down belong to the local style child elements, which are written and
    /// read only when IsUseGlobalStyle is false. Some strings repeat, such as FontSize and
    /// Horizontal, because they sit on different child elements.
    /// </summary>
    private static readonly string s_GlobalColorAttributeName = "Colors";
    private static readonly string s_UseBgColorAttributeName = "IsUseBgColor";
    private static readonly string s_GlobalBgColorAttributeName = "BgColor";
    private static readonly string s_UseBorderAttributeName = "IsUseBorder";
    private static readonly string s_GlobalBorderColorAttributeName = "BorderColor";
    private static readonly string s_GlobalBorderThicknessAttributeName = "BorderThickness";
    private static readonly string s_GlobalBorderRadiusAttributeName = "BorderRadius";
    private static readonly string s_DividerAttributeName = "Divider";
    private static readonly string s_ShowDividerAttributeName = "IsShowDivider";
    private static readonly string s_GlobalDividerColorAttributeName = "DividerColor";
    private static readonly string s_GlobalDividerThicknessAttributeName = "DividerThickness";
    private static readonly string s_GlobalStepNumberAttributeName = "StepNumber";
    private static readonly string s_GlobalStepFontSizeAttributeName = "FontSize";
    private static readonly string s_GlobalStepFontColorAttributeName = "FontColor";
    private static readonly string s_GlobalStepFontFamilyAttributeName = "FontFamily";
    private static readonly string s_GlobalStepFontStyleAttributeName = "FontStyle";
    private static readonly string s_MultiplierAttributeName = "Multiplier";
    private static readonly string s_ShowMultiplierAttributeName = "IsShowMultiplier";
    private static readonly string s_GlobalMultiplierFontSizeAttributeName = "FontSize";
    private static readonly string s_GlobalMultiplierFontColorAttributeName = "FontColor";
    private static readonly string s_GlobalMultiplierFontFamilyAttributeName = "FontFamily";
    private static readonly string s_GlobalMultiplierFontStyleAttributeName = "FontStyle";
    private static readonly string s_ArrowAttributeName = "Arrow";
    private static readonly string s_ArrowStyleAttributeName = "Style";
    private static readonly string s_GlobalArrowThicknessAttributeName = "Thickness";
    private static readonly string s_GlobalArrowColorAttributeName = "Color";
    private static readonly string s_PaddingAttributeName = "Padding";
    /// <summary>
    /// Padding is stored as one four-value string in x y z w order; the Horizontal and Vertical
    /// names below are the older two-value form, which is still accepted on read.
    /// </summary>
    private static readonly string s_LRBTAttributeName = "LRBT";
    private static readonly string s_GlobalLegacyPaddingHorizontalAttributeName = "Horizontal";
    private static readonly string s_GlobalLegacyPaddingVerticalAttributeName = "Vertical";
    private static readonly string s_MarginAttributeName = "Margin";
    private static readonly string s_GlobalMarginHorizontalAttributeName = "Horizontal";
    private static readonly string s_GlobalMarginVerticalAttributeName = "Vertical";
    #endregion
    
    #region Public API
    /// <summary>
    /// Raised only by the Depth setter, and only when the value actually changes.
    /// </summary>
    public Action DepthChanged;
    /// <summary>
    /// Raised by NotifyCalloutDataChanged, which first marks the cached texture size stale.
    /// ItemScale, arrow list edits and IsUseGlobalStyle changes take this path.
    /// </summary>
    public Action DataChanged;
    /// <summary>
    /// Raised for edits to look or layout that leave the texture size valid, such as colors, fonts,
    /// the rect and grid settings.
    /// </summary>
    public Action StyleChanged;

    /// <summary>
    /// False makes StepItemTextureSize recompute on its next read; NotifyCalloutDataChanged sets it
    /// back to false.
    /// </summary>
    public bool IsValidTextureSize { get; set; }
    public string TargetPartUID { get; set; }
    public Ins_InsData ParentInsData { get; set; }
    public Ins_SlotItemData ParentSlotItemData { get; set; }
    /// <summary>
    /// Each instance gets a fresh GUID, which InitWithXml replaces when it finds a GUID attribute,
    /// so a Clone carries the same GUID as its source.
    /// </summary>
    public Guid GUID { get; private set; } = Guid.NewGuid();

    /// <summary>
    /// GUID of the parent step that contains the serialized LDrawStep of the target piece.
    /// This is used to uniquely identify the step that may have been moved into the submodel as a callout step.
    /// </summary>
    public Guid CachedTargetPartParentStepGUID { get; private set; } = Guid.Empty;
    
    /// <summary>
    /// Lazy cache: the first read after invalidation runs CalculateTextureSize, which measures
    /// every step, and later reads return the stored size until NotifyCalloutDataChanged runs.
    /// </summary>
    public Vector2 StepItemTextureSize
    {
        get
        {
            if (!IsValidTextureSize)
            {
                _stepItemTextureSize = CalculateTextureSize(this);
                IsValidTextureSize = true;
            }
            
            return _stepItemTextureSize;
        }
    }
    
    /// <summary>
    /// Starts at -90 from the field default. The equality check means DepthChanged fires only on a
    /// real change, including when InitWithXml restores a stored depth.
    /// </summary>
    public int Depth
    {
        get => _depth;
        
        set
        {
            if (_depth == value) return;
            _depth = value;
            DepthChanged?.Invoke();
        }
    }

    /// <summary>
    /// Returns false with Guid.Empty for a null element or a missing attribute. If the attribute is
    /// present but malformed, Guid.Parse throws instead of the method returning false.
    /// </summary>
    public static bool TryToParseCachedTargetPartParentStepGUID(XmlElement xmlElement, out Guid parentStepGUID)
    {
        if (xmlElement == null)
        {
            parentStepGUID = Guid.Empty;
            return false;
        }

        if (xmlElement.HasAttribute(CachedTargetPartParentStepGUIDName))
        {
            parentStepGUID = Guid.Parse(xmlElement.GetAttribute(CachedTargetPartParentStepGUIDName));
            return true;
        }

        parentStepGUID = Guid.Empty;
        return false;
    }

    private Ins_SerializedLDrawStep _rootSerializedLDrawStep;
    
    /// <summary>
    /// Takes the first step, then replaces the pick with each later step for which the current
    /// pick's IsAccessPathContainAndNotEq returns true. Once found, the result is kept in the field
    /// for later reads. With no steps it stays null, and the loop runs again on every read.
    /// </summary>
    public Ins_SerializedLDrawStep RootSerializedLDrawStep
    {
        get
        {
            if (_rootSerializedLDrawStep == null)
            {
                for (int i = 0; i < _calloutSteps.Count; i++)
                {
                    if (_rootSerializedLDrawStep == null || _rootSerializedLDrawStep.IsAccessPathContainAndNotEq(_calloutSteps[i].SerializedStep))
                    {
                        _rootSerializedLDrawStep = _calloutSteps[i].SerializedStep;
                    }
                }
            }

            return _rootSerializedLDrawStep;
        }
    }

    public bool HasCalloutSteps() => GetCalloutSteps().Count > 0;
    
    /// <summary>
    /// Returns the field itself, so callers that add or remove entries change this callout's step
    /// list.
    /// </summary>
    public List<Ins_StepItemData> GetCalloutSteps() => _calloutSteps;
    public List<Ins_CalloutStepItemData> GetCalloutStepDataList() => _calloutStepDataList;
    public List<Ins_CalloutArrowItemData> GetCalloutArrowDataList() => _calloutArrowDataList;
    
    /// <summary>
    /// Plain field access that raises no event. The field default of -1 marks the value as unset,
    /// and InitWithXml replaces that with the arrow count.
    /// </summary>
    public int MultiplierValue
    {
        get => _multiplierValue;
        set => _multiplierValue = value;
    }

    public int GetCalloutNumArrows() => _calloutArrowDataList.Count;
    
    public int GetCalloutStepsCount() => _calloutStepDataList.Count;

    /// <summary>
    /// Uses the wrapped step item's own camera info, wrapped in a new CameraControlInfo, when it
    /// has one; otherwise it builds the initial camera for the callout.
    /// </summary>
    public CameraControlInfo GetCameraInfoFromStepData(Ins_CalloutStepItemData calloutStepData)
    {
        Ins_StepItemData stepItemData = calloutStepData.StepItemData;
        if (stepItemData.GetUsedCameraControlInfo() == null)
        {
            return InitialCameraControlInfo();
        }

        return new CameraControlInfo(stepItemData.GetUsedCameraControlInfo());
    }

    /// <summary>
    /// Builds camera info framing the last callout step's LDrawStep after the showAllBricks call.
    /// It needs at least one step, because with an empty list the index access throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public CameraControlInfo InitialCameraControlInfo()
    {
        BelleMex.Instance.showAllBricks();
        LDrawPart submodel = new LDrawPart();
        submodel.Model = _calloutSteps[0].SerializedStep.LDrawStep.ParentModel;
        return Ins_RenderTextureWorldExtension.GenerateCameraControlInfoForStep(_calloutSteps.Last().SerializedStep.LDrawStep, null, true);
    }

    
    /// <summary>
    /// Resolves a step's camera in this order: its own info if set, else the nearest earlier step
    /// that has one, else a fresh initial camera stored as the first step's default. In both
    /// fallback cases, the step that supplied the info calls PropagateCameraControlInfo. Example:
    /// for steps A, B and C where only A has info, asking for C scans B then A, returns A's info
    /// and calls A.PropagateCameraControlInfo.
    /// </summary>
    public CameraControlInfo GetCameraControlInfo(Ins_CalloutStepItemData calloutStepData)
    {
        var cameraControlInfo = calloutStepData.GetUsedCameraControlInfo();
        if (cameraControlInfo != null) return cameraControlInfo;
        // A step missing from the list gives IndexOf -1 and a start index of -2, so the scan is
        // skipped and the initial camera is used.
        int previousCalloutIndex = (_calloutStepDataList.IndexOf(calloutStepData) - 1);
        CameraControlInfo calloutCameraControlInfo = null;
        Ins_CalloutStepItemData calloutStepItemData = null;
        for (;previousCalloutIndex >= 0; previousCalloutIndex--)
        {
            calloutStepItemData = _calloutStepDataList[previousCalloutIndex];
            calloutCameraControlInfo = calloutStepItemData.GetUsedCameraControlInfo();
            if (calloutCameraControlInfo != null)
            {
                break;
            }
        }

        if (calloutCameraControlInfo != null)
        {
            calloutStepItemData?.PropagateCameraControlInfo();
        }
        else
        {
            calloutCameraControlInfo = InitialCameraControlInfo();
            _calloutStepDataList[0].DefaultCameraControlInfo = calloutCameraControlInfo;
            _calloutStepDataList[0].PropagateCameraControlInfo();
        }
        
        return calloutCameraControlInfo;
    }

    /// <summary>
    /// Takes the given list as _calloutSteps, appends one wrapper per step to the existing wrapper
    /// list, and appends numArrows blank arrow entries. A null list leaves everything unchanged,
    /// and a zero or negative numArrows adds no arrows.
    /// </summary>
    public void SetCalloutSteps(List<Ins_StepItemData> list, int multiplierValue, int numArrows)
    {
        if (list == null)
        {
            return;
        }

        _multiplierValue = multiplierValue;
        // Must be assigned before the loop, because the first step's camera lookup can fall back
        // to InitialCameraControlInfo, which reads _calloutSteps.
        _calloutSteps = list;
        for (int i = 0; i < list.Count; i++)
        {
            Ins_CalloutStepItemData calloutStepItemData = new Ins_CalloutStepItemData();
            calloutStepItemData.ParentCalloutItemData = this;
            calloutStepItemData.StepItemData = list[i];
            _calloutStepDataList.Add(calloutStepItemData);
            // Only the first wrapper is given an explicit camera, taken from its own step info or
            // from the initial camera, and that camera is then propagated from it.
            if (i == 0)
            {
                CameraControlInfo cameraControlInfo = new CameraControlInfo(GetCameraInfoFromStepData(calloutStepItemData));
                calloutStepItemData.CameraControlInfo = cameraControlInfo;
                calloutStepItemData.PropagateCameraControlInfo();
            }
        }

        for (int i = 0; i < numArrows; i++)
        {
            Ins_CalloutArrowItemData arrowItemData = new Ins_CalloutArrowItemData();
            arrowItemData.ParentCalloutItemData = this;
            _calloutArrowDataList.Add(arrowItemData);
        }
    }

    /// <summary>
    /// Marks the texture size stale before raising DataChanged, so handlers that read
    /// StepItemTextureSize get a recomputed value.
    /// </summary>
    public void NotifyCalloutDataChanged()
    {
        IsValidTextureSize = false;
        DataChanged?.Invoke();
    }

    public void NotifyCalloutStyleChanged()
    {
        StyleChanged?.Invoke();
    }

    /// <summary>
    /// Only forwards the change to each arrow entry; it neither raises StyleChanged nor marks the
    /// texture size stale.
    /// </summary>
    public void NotifyCalloutArrowChanged()
    {
        foreach (var arrowData in _calloutArrowDataList)
        {
            arrowData.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Reads and writes the document's shared style data rather than this callout, and ignores
    /// IsUseGlobalStyle.
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PaddingUnit
    {
        get => ParentInsData.StyleData.PaddingUnit;
        set => ParentInsData.StyleData.PaddingUnit = value;
    }

    #region Colors and Styles (Global and Local)

    /// <summary>
    /// Switching to local styles runs RevertToGlobal(false), so every local field starts as a copy
    /// of the shared values. Switching back to global only flips the flag and leaves the local
    /// fields as they were. DataChanged fires in both directions.
    /// </summary>
    public bool IsUseGlobalStyle
    {
        get => _useGlobalStyle;
        set
        {
            if (_useGlobalStyle == value) return;
            
            _useGlobalStyle = value;
            // _useGlobalStyle is already false at this point, so the setters that RevertToGlobal
            // calls hit this setter's early return instead of recursing.
            if (!_useGlobalStyle)
            {
                // Copy the global settings into the local ones
                RevertToGlobal(false);
            }
            
            NotifyCalloutDataChanged();
        }
    }
    
    /// <summary>
    /// The getter follows the shared value while styles are global. The setter switches to local
    /// styles first, even when the new value equals the stored one, and only then returns early on
    /// no change. That comparison is against the local field, not against what the getter last
    /// returned.
    /// </summary>
    public bool IsUseBackground
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.IsCallOutUseBgColor : _useBackground;
        set
        {
            IsUseGlobalStyle = false;
            if (_useBackground == value) return;
            _useBackground = value;
            NotifyCalloutStyleChanged();
        }
    }

    public bool IsShowDivider
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.IsCallOutShowDivider : _showDivider;
        set
        {
            IsUseGlobalStyle = false;
            if (_showDivider == value) return;
            _showDivider =  value;
            NotifyCalloutStyleChanged();
        }
    }

    public bool IsUseBorder
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.IsCallOutUseBorder : _useBorder;
        set
        {
            IsUseGlobalStyle = false;
            if (_useBorder == value) return;
            _useBorder = value;
            NotifyCalloutStyleChanged();
        }
    }

    /// <summary>
    /// Placement rectangle, independent of IsUseGlobalStyle; it raises StyleChanged only on a real
    /// change.
    /// </summary>
    public Rect CalloutRect
    {
        get => _calloutRect;
        set
        {
            if (_calloutRect == value) return;
            _calloutRect = value;
            NotifyCalloutStyleChanged();
        }
    }

    /// <summary>
    /// Per-callout layout value that never reads the shared style; InitWithXml turns an unparsable
    /// stored value into 0.
    /// </summary>
    public int CalloutGridMaxPerLine
    {
        get => _callOutGridMaxPerLine;
        set
        {
            if (_callOutGridMaxPerLine == value) return;
            _callOutGridMaxPerLine = value;
            NotifyCalloutStyleChanged();
        }
    }
    
    /// <summary>
    /// Copies each shared style value into the local fields through the normal setters, so
    /// StyleChanged or the arrow notifications fire once per value. If the callout is still global
    /// when this runs, the first setter flips it to local, which runs a nested
    /// RevertToGlobal(false) before this call carries on. With setUseGlobal true, the flag is set
    /// on the field directly, which skips the IsUseGlobalStyle setter and its DataChanged.
    /// </summary>
    public void RevertToGlobal(bool setUseGlobal = true)
    {
        var globalData = ParentInsData.StyleData;
        IsUseBackground = globalData.IsCallOutUseBgColor;
        BgColor = globalData.m_calloutBgColor;
        IsUseBorder = globalData.IsCallOutUseBorder;
        BorderColor = globalData.m_calloutBorderColor;
        BorderThickness = globalData.CalloutBorderThickness;
        BorderRadius = globalData.CalloutBorderRadius;
        
        // Step number font and divider visibility
        CallOutFontFamily = globalData.CallOutFontFamily;
        CallOutFontColor = globalData.CallOutFontColor;
        CallOutFontSize = globalData.CallOutFontSize;
        CallOutFontStyle = globalData.CallOutFontStyle;
        IsShowDivider = globalData.IsCallOutShowDivider;
        
        // Multiplier
        IsShowMultiplier = globalData.IsVisibleCallOutMultiplier;
        MultiplierFontColor = globalData.CallOutMultiplierFontColor;
        MultiplierFontFamily = globalData.CallOutMultiplierFontFamily;
        MultiplierFontSize = globalData.CallOutMultiplierFontSize;
        MultiplierFontStyle = globalData.CallOutMultiplierFontStyle;
        // Written to the field rather than through ItemScale, so this copy raises no DataChanged
        // and leaves the texture size marked valid.
        _calloutItemScale = globalData.CalloutItemScale;
        
        DividerColor = globalData.CalloutDividerColor;
        DividerThickness = globalData.CalloutDividerThickness;
        ArrowStyle = globalData.CalloutArrowStyle;
        ArrowThickness = globalData.CalloutArrowThickness;
        ArrowColor  = globalData.CalloutArrowColor;
        PaddingInMili = globalData.CalloutPaddingInMili;
        MarginInMili = globalData.CalloutMarginInMili;
        
        // With setUseGlobal false, the callout stays local with every local field now equal to the
        // shared value.
        if (setUseGlobal)
            _useGlobalStyle = true;
    }
    /// <summary>
    /// Unlike the other style properties, its getter never reads the shared style, yet the setter
    /// still switches the callout to local styles and always notifies.
    /// </summary>
    public bool IsCalloutAsRows
    {
        get => _isSubmodelCalloutAsRows;
        set
        {
            IsUseGlobalStyle = false;
            _isSubmodelCalloutAsRows = value;
            NotifyCalloutStyleChanged();
        }
    }

    /// <summary>
    /// The arrow setters notify the arrow entries through NotifyCalloutArrowChanged instead of
    /// raising StyleChanged, and they have no equality check.
    /// </summary>
    public Ins_StyleHelper.ArrowStyleT ArrowStyle
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutArrowStyle : _arrowStyle;
        set
        {
            IsUseGlobalStyle = false;
            _arrowStyle = value;
            NotifyCalloutArrowChanged();
        }
    }

    public int ArrowThickness
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutArrowThickness : _arrowThickness;
        set
        {
            IsUseGlobalStyle = false;
            _arrowThickness = value;
            NotifyCalloutArrowChanged();
        }
    }

    public Color ArrowColor
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutArrowColor : _arrowColor;
        set
        {
            IsUseGlobalStyle = false;
            _arrowColor = value;
            NotifyCalloutArrowChanged();
        }
    }

    /// <summary>
    /// Most setters from here on switch to local styles, store the value and raise StyleChanged
    /// without checking whether the value changed.
    /// </summary>
    public Color BgColor
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutBgColor : _calloutBgColor;
        set
        {
            IsUseGlobalStyle = false;
            _calloutBgColor = value;
            NotifyCalloutStyleChanged();
        }
    }

    public int BorderThickness
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutBorderThickness : _borderThickness;
        set
        {
            IsUseGlobalStyle = false;
            _borderThickness = value;
            NotifyCalloutStyleChanged();
        }
    }

    public Color BorderColor
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutBorderColor : _borderColor;
        set
        {
            IsUseGlobalStyle = false;
            _borderColor = value;
            NotifyCalloutStyleChanged();
        }
    }

    public int BorderRadius
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutBorderRadius : _borderRadius;
        set
        {
            IsUseGlobalStyle = false;
            _borderRadius = value;
            NotifyCalloutStyleChanged();
        }
    }
    
    public int DividerThickness
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutDividerThickness : _dividerThickness;
        set
        {
            IsUseGlobalStyle = false;
            _dividerThickness = value;
            NotifyCalloutStyleChanged();
        }
    }

    public Color DividerColor
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutDividerColor : _dividerColor;
        set
        {
            IsUseGlobalStyle = false;
            _dividerColor = value;
            NotifyCalloutStyleChanged();
        }
    }

    public int CallOutFontSize
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutFontSize : _fontSize;
        set
        {
            IsUseGlobalStyle = false;
            _fontSize = value;
            NotifyCalloutStyleChanged();
        }
    }

    public Color CallOutFontColor
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutFontColor : _fontColor;
        set
        {
            IsUseGlobalStyle = false;
            _fontColor = value;
            NotifyCalloutStyleChanged();
        }
    }

    public string CallOutFontFamily
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutFontFamily : _fontFamily ;
        set
        {
            IsUseGlobalStyle = false;
            _fontFamily = value;
            NotifyCalloutStyleChanged();
        }
    }

    public FontStyle CallOutFontStyle
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutFontStyle : _fontStyle;
        set
        {
            IsUseGlobalStyle = false;
            _fontStyle =  value;
            NotifyCalloutStyleChanged();
        }
    }

    #region Multiplier Properties
    /// <summary>
    /// Unlike the other switching setters, a value equal to the local field returns before the
    /// switch to local styles, so setting that value leaves a global callout global.
    /// </summary>
    public bool IsShowMultiplier
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.IsVisibleCallOutMultiplier : _isShowMultiplier;
        set
        {
            if (_isShowMultiplier == value) return;
            IsUseGlobalStyle = false;
            _isShowMultiplier = value;
            NotifyCalloutStyleChanged();
        }
    }

    public bool IsInitializedMultiplierPos => _isInitializedMultiplierPos;

    /// <summary>
    /// The position is per callout and never global. Every set, including the one from InitWithXml,
    /// marks it initialized and raises StyleChanged.
    /// </summary>
    public Vector2 MultiplierPos
    {
        get => _multiplierPos;
        set
        {
            _multiplierPos =  value;
            _isInitializedMultiplierPos = true;
            NotifyCalloutStyleChanged();
        }
    }

    public int MultiplierFontSize
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutMultiplierFontSize : _multiplierFontSize;
        set
        {
            IsUseGlobalStyle = false;
            _multiplierFontSize = value;
            NotifyCalloutStyleChanged();
        }
    }

    public Color MultiplierFontColor
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutMultiplierFontColor : _multiplierFontColor;
        set
        {
            IsUseGlobalStyle = false;
            _multiplierFontColor = value;
            NotifyCalloutStyleChanged();
        }
    }

    public string MultiplierFontFamily
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutMultiplierFontFamily : _multiplierFontFamily;
        set
        {
            IsUseGlobalStyle = false;
            _multiplierFontFamily = value;
            NotifyCalloutStyleChanged();
        }
    }

    public FontStyle MultiplierFontStyle
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CallOutMultiplierFontStyle : _multiplierFontStyle;
        set
        {
            IsUseGlobalStyle = false;
            _multiplierFontStyle = value;
            NotifyCalloutStyleChanged();
        }
    }
    #endregion

    /// <summary>
    /// Notifies through NotifyCalloutDataChanged rather than StyleChanged, so a scale change also
    /// marks the texture size stale.
    /// </summary>
    public float ItemScale
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutItemScale : _calloutItemScale;
        set
        {
            IsUseGlobalStyle = false;
            _calloutItemScale = value;
            NotifyCalloutDataChanged();
        }
    }

    /// <summary>
    /// Four values in millimeters, in the same order as the LRBT attribute. The legacy XML form
    /// fills x and y from Horizontal and z and w from Vertical.
    /// </summary>
    public Vector4 PaddingInMili
    {
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutPaddingInMili : _paddingInMili;
        set
        {
            IsUseGlobalStyle = false;
            _paddingInMili = value;
            NotifyCalloutStyleChanged();
        }
    }

    public Vector2 MarginInMili
    { 
        get => IsUseGlobalStyle ? ParentInsData.StyleData.CalloutMarginInMili : _marginInMili;
        set
        {
            IsUseGlobalStyle = false;
            _marginInMili = value;
            NotifyCalloutStyleChanged();
        }
    }

    /// <summary>
    /// Converted on every read from the current millimeter value, whether global or local, so
    /// nothing is cached.
    /// </summary>
    public Vector4 PaddingInPixel => Ins_StyleHelper.LengthUnit.ConvertUnits(PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters,
        Ins_StyleHelper.LengthUnitT.Pixels);

    public Vector2 MarginInPixel => Ins_StyleHelper.LengthUnit.ConvertUnits(MarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters,
        Ins_StyleHelper.LengthUnitT.Pixels);

    #endregion

    #endregion
    
    #region Private State
    
    private Rect _calloutRect;
    private int _callOutGridMaxPerLine;
    private Ins_StyleHelper.ArrowStyleT _arrowStyle;
    private int _arrowThickness;
    private Color _arrowColor;
    private Color _calloutBgColor;
    private int _borderThickness;
    private Color _borderColor;
    private int _borderRadius;
    private float _calloutItemScale;
    private int _dividerThickness;
    private Color _dividerColor;
    private Vector4 _paddingInMili;
    private Vector2 _marginInMili;
    private Vector2 _stepItemTextureSize;
    private int _fontSize;
    private Color _fontColor;
    private string _fontFamily;
    private FontStyle _fontStyle;
    private bool _isInitializedMultiplierPos;
    private Vector2 _multiplierPos;
    private int _multiplierFontSize;
    private Color _multiplierFontColor;
    private string _multiplierFontFamily;
    private FontStyle _multiplierFontStyle;
    
    /// <summary>
    /// New callouts follow the shared style. The true defaults below matter only when InitWithXml
    /// reads local styles and a matching attribute is absent.
    /// </summary>
    private bool _useGlobalStyle = true;
    private bool _useBackground = true;
    private bool _useBorder = true;
    private bool _isSubmodelCalloutAsRows = true;
    private bool _showDivider = true;
    /// <summary>
    /// Initial depth, used until a set or an XML value replaces it.
    /// </summary>
    private int _depth = -90;
    /// <summary>
    /// -1 marks the multiplier as unset until SetCalloutSteps or InitWithXml gives it a value.
    /// </summary>
    private int _multiplierValue = -1;
    
    /// <summary>
    /// The callout is a snapshot of the model. Maintaining the steps as a list of step data copies makes managing the callout easier.
    /// </summary>
    private List <Ins_StepItemData> _calloutSteps = new List<Ins_StepItemData>();
    /// <summary>
    /// Kept index-aligned with _calloutSteps, because SetCalloutSteps and InitWithXml each add one
    /// wrapper per step in the same order.
    /// </summary>
    private readonly List<Ins_CalloutStepItemData> _calloutStepDataList = new List<Ins_CalloutStepItemData>();
    private readonly List<Ins_CalloutArrowItemData> _calloutArrowDataList = new List<Ins_CalloutArrowItemData>();
    
    private bool _isShowMultiplier = true;
    #endregion
    
    #region Lifecycle
    
    /// <summary>
    /// Base constructor used by the other two; the style fields keep their defaults and the callout
    /// follows the shared style.
    /// </summary>
    public CallOutItemData(Ins_InsData insData)
    {
        _calloutRect = new Rect();
        ParentInsData = insData;
    }
    
    public CallOutItemData(Ins_InsData insData, XmlElement xmlElement)
        : this(insData)
    {
        InitWithXml(insData, xmlElement);
    }
    
    /// <summary>
    /// multiplierValue is passed as both the multiplier and the arrow count, so a callout with
    /// multiplier 3 starts with three blank arrow entries.
    /// </summary>
    public CallOutItemData(Ins_InsData insData, LDrawPart targetPart, List<Ins_StepItemData> list, int multiplierValue)
        : this(insData)
    {
        TargetPartUID = targetPart.UID;
        SetCalloutSteps(list, multiplierValue, multiplierValue);
    }
    
    /// <summary>
    /// Zeroes the rect field in place, without raising StyleChanged.
    /// </summary>
    public void Reset()
    {
        _calloutRect.Set(0,0,0,0);
    }
    
    #endregion
    
    #region Arrow Operations
    
    /// <summary>
    /// Removes the entry only when it is present, so DataChanged fires only on a real removal.
    /// </summary>
    public void RemoveArrowData(Ins_CalloutArrowItemData arrowData)
    {
        if (_calloutArrowDataList.Contains(arrowData))
        {
            _calloutArrowDataList.Remove(arrowData);
            NotifyCalloutDataChanged();
        }
    }

    /// <summary>
    /// Notifies once for the whole batch, and not at all if none of the entries belonged to this
    /// callout.
    /// </summary>
    public void RemoveArrowData(List<Ins_CalloutArrowItemData> arrowDataList)
    {
        bool isChanged = false;
        foreach (var itemData in arrowDataList)
        {
            if (_calloutArrowDataList.Contains(itemData))
            {
                _calloutArrowDataList.Remove(itemData);
                isChanged = true;
            }
        }
        if (isChanged)
            NotifyCalloutDataChanged();
    }

    /// <summary>
    /// A negative or out-of-range index appends; otherwise the entry is inserted before the one at
    /// that index. Example: with three arrows, index 5 appends the entry as the fourth, and index 1
    /// makes it the second.
    /// </summary>
    public void AddArrowData(Ins_CalloutArrowItemData arrowData, int index = -1)
    {
        arrowData.ParentCalloutItemData = this;
          
        if (index < 0 || index >= _calloutArrowDataList.Count)
        {
            _calloutArrowDataList.Add(arrowData);
        }
        else
        {
            _calloutArrowDataList.Insert(index, arrowData);
        }
        NotifyCalloutDataChanged();
    }

    /// <summary>
    /// Adds every entry without a duplicate check and notifies even when the given list is empty.
    /// </summary>
    public void AddArrowData(List<Ins_CalloutArrowItemData> arrowDataList)
    {
        foreach (var itemData in arrowDataList)
        {
            itemData.ParentCalloutItemData = this;
            _calloutArrowDataList.Add(itemData);
        }
        NotifyCalloutDataChanged();
    }
    
    #endregion

    /// <summary>
    /// Copies by writing this callout into a scratch XML document and reading it back. The copy
    /// therefore has the same GUID, step and arrow data rebuilt from XML, and the same
    /// ParentInsData.
    /// </summary>
    public CallOutItemData Clone()
    {
        XmlDocument tempDoc = new XmlDocument();
        XmlElement root = tempDoc.CreateElement("root");
        WriteToXml(tempDoc, root);
        
        CallOutItemData instance = new CallOutItemData(ParentInsData, root.FirstChild as XmlElement);
        return instance;
    }

    #region Texture Size Calculation
    
    /// <summary>
    /// Measures each step at scale 1 with its resolved camera aimed at the step's bounds center,
    /// and keeps the largest width and the largest height seen, each taken separately. Both are
    /// then scaled by paper height over screen height. Example: rects of 200x100 and 150x180 give
    /// 200x180, and a 2160-pixel paper height on a 1080-pixel screen turns that into 400x360. With
    /// no steps the result is zero.
    /// </summary>
    public static Vector2 CalculateTextureSize(CallOutItemData calloutData)
    {
        List<Ins_CalloutStepItemData> list = calloutData.GetCalloutStepDataList();
        Vector2 maxSize = Vector2.zero;

        // Calculate max size from all steps
        for (int i = 0; i < list.Count; i++)
        {
            var stepData = list[i];
            // A new CameraControlInfo is built around the resolved one, so the TargetPos set below
            // goes on this new instance rather than on the one GetCameraControlInfo returned.
            CameraControlInfo calloutCameraControlInfo = new CameraControlInfo(calloutData.GetCameraControlInfo(stepData));
            // For steps with buffer exchange entries, the displacement is applied to the parts for
            // the measurement and removed again right after it.
            if (stepData.StepItemData.BufferExchangeItemDataList.Count != 0)
            {
                Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(stepData,true);
            }
            calloutCameraControlInfo.TargetPos = stepData.StepItemData.SerializedStep.LDrawStep.CalculateBounds().center;
            Rect rect = Ins_RenderTextureWorldExtension.Current.GetScreenRectForStep(stepData.StepItemData.SerializedStep.LDrawStep, calloutCameraControlInfo, 1, out Vector3 pos);

            if (stepData.StepItemData.BufferExchangeItemDataList.Count != 0)
            {
                Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(stepData, false);
            }
            if (rect.width > maxSize.x) maxSize.x = rect.width;
            if (rect.height > maxSize.y) maxSize.y = rect.height;
        }

        // Transform to paper height
        if (!LDrawExtension.TryGetInsData(LoadedFileService.Instance.LoadedFile, out Ins_InsData insData))
        {
            // The lookup goes through the loaded file, not through calloutData.ParentInsData; if
            // it fails, the unscaled screen size is returned after an error log.
            Debug.LogError("Failed to get InsData from LoadedFileService");
            return maxSize;
        }

        Vector2 insPaperSize = insData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
        // Only the height ratio is computed, and it scales both axes.
        float coefficient = insPaperSize.y / Screen.height;
        return maxSize * coefficient;
    }
    
    #endregion

    #region XML Deserialization

    /// <summary>
    /// Reads the layout written by WriteToXml. Depth, CalloutRect and MultiplierPos go through
    /// their setters and raise their events; the other values are stored in fields without
    /// notification. Step and arrow children are appended to the current lists, and both
    /// constructors that call this start with empty lists.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        // A null element throws before any field is touched.
        if (xmlElement == null) throw new ArgumentNullException(nameof(xmlElement));

        #region Root Attributes
        // Identifiers and Position
        if (xmlElement.HasAttribute("GUID"))
            GUID = Guid.Parse(xmlElement.GetAttribute("GUID"));
        // A missing attribute leaves CachedTargetPartParentStepGUID at Guid.Empty.
        if (TryToParseCachedTargetPartParentStepGUID(xmlElement, out Guid parsedGuid))
        {
            CachedTargetPartParentStepGUID = parsedGuid;
        }

        string targetPartUIDStr = xmlElement.GetAttribute(k_TargetPartUIDNodeName);
        if (!string.IsNullOrEmpty(targetPartUIDStr))
            TargetPartUID = targetPartUIDStr;
        string str = xmlElement.GetAttribute(s_DepthAttributeName);
        
        // A missing or non-numeric Depth keeps the current depth, which is -90 on a new instance.
        if (int.TryParse(str, out var tint10))  Depth = tint10;
        str = xmlElement.GetAttribute(s_RectAttributeName);
        if (!string.IsNullOrEmpty(str))
        {
            var rectItemp = str.Split(' ');
            // Only the exact four-value x y width height form is used; other counts are ignored,
            // and a non-numeric part makes float.Parse throw.
            if(rectItemp.Length == 4)
            {
                CalloutRect = new Rect(float.Parse(rectItemp[0]), float.Parse(rectItemp[1]), float.Parse(rectItemp[2]), float.Parse(rectItemp[3]));
            }
        }

        str = xmlElement.GetAttribute(s_GridMaxPerLineAttributeName);
        if (!string.IsNullOrEmpty(str))
        {
            // A present but unparsable value becomes 0; an absent one keeps the field default.
            _callOutGridMaxPerLine = int.TryParse(str, out var maxgrid) ? maxgrid : 0;
        }
        
        str = xmlElement.GetAttribute(s_IsCalloutAsRowsAttributeName);
        if (!string.IsNullOrEmpty(str))
        {
            // A present but unparsable value becomes true; an absent one keeps the field default,
            // which is also true.
            _isSubmodelCalloutAsRows = bool.TryParse(str, out var calloutAsRows) ? calloutAsRows : true;
        }

        str = xmlElement.GetAttribute(s_MultiplierPositionAttributeName);
        if (!string.IsNullOrEmpty(str))
        {
            var multiplierPosItemp = str.Split(' ');
            // The setter already marks the position initialized. When this attribute is absent,
            // which WriteToXml causes by omitting it while the multiplier is hidden, the position
            // stays uninitialized.
            if(multiplierPosItemp.Length == 2)
            {
                MultiplierPos = new Vector2(float.Parse(multiplierPosItemp[0]),float.Parse(multiplierPosItemp[1]));
                _isInitializedMultiplierPos = true;
            }
        }

        if (int.TryParse(xmlElement.GetAttribute(s_MultiplierValueAttributeName), out var multiplierVal))
            MultiplierValue = multiplierVal;
        
        // Style Attributes
        str = xmlElement.GetAttribute(s_UseGlobalStylesAttributeName);
        
        // The next block is read only when this flag is false, matching WriteToXml, which writes
        // those elements only for local styles.
        if (bool.TryParse(str, out var useGlobalStyle)) _useGlobalStyle = useGlobalStyle;

        #endregion

        #region Global Style Elements
        Color parsedColor = default;
        if (!_useGlobalStyle)
        {
            // Colors
            var colorEle = xmlElement.SelectSingleNode(s_GlobalColorAttributeName) as XmlElement;
            str = colorEle.GetAttribute(s_UseBgColorAttributeName);
            
            if (bool.TryParse(str, out var useBg)) _useBackground = useBg;
            // The background color is read only when the background is on, because the writer
            // omits it otherwise; the border values below follow the same rule.
            if(_useBackground) 
            {
                str = colorEle.GetAttribute(s_GlobalBgColorAttributeName);
                if (StudioColorUtility.TryParseStringToColor(str, ref parsedColor)) _calloutBgColor = parsedColor;
            }
            
            str = colorEle.GetAttribute(s_UseBorderAttributeName);
            if (bool.TryParse(str, out var useBorder)) _useBorder = useBorder;
            if(_useBorder)
            {
                str = colorEle.GetAttribute(s_GlobalBorderColorAttributeName);
                if (StudioColorUtility.TryParseStringToColor(str, ref parsedColor)) _borderColor = parsedColor;
                    
                str = colorEle.GetAttribute(s_GlobalBorderThicknessAttributeName);
                if (int.TryParse(str, out var thickness)) _borderThickness = thickness;
                    
                str = colorEle.GetAttribute(s_GlobalBorderRadiusAttributeName);
                if (int.TryParse(str, out var radius)) _borderRadius = radius;
            }

            // Divider
            var dividerEle = xmlElement.SelectSingleNode(s_DividerAttributeName) as XmlElement;
            if (dividerEle != null)
            {
                    str = dividerEle.GetAttribute(s_ShowDividerAttributeName);
                    if (bool.TryParse(str, out var showDivider)) _showDivider = showDivider;
                    
                    // Divider color and thickness are read only when the divider is shown,
                    // mirroring the writer.
                    if (_showDivider)
                    {
                        str = dividerEle.GetAttribute(s_GlobalDividerColorAttributeName);
                        if (StudioColorUtility.TryParseStringToColor(str, ref parsedColor)) _dividerColor = parsedColor;
                            
                        str = dividerEle.GetAttribute(s_GlobalDividerThicknessAttributeName);
                        if (int.TryParse(str, out var divThick)) _dividerThickness = divThick;
                    }
            }

            // Step Number
            var stepEle = xmlElement.SelectSingleNode(s_GlobalStepNumberAttributeName) as XmlElement;
            str = stepEle.GetAttribute(s_GlobalStepFontFamilyAttributeName);
            if (!string.IsNullOrEmpty(str)) _fontFamily = str;
            
            str = stepEle.GetAttribute(s_GlobalStepFontStyleAttributeName);
            // An empty or unknown style name makes Enum.Parse throw; the exception is logged as a
            // warning and the previous font style is kept.
            try { _fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), str);   }
            catch (Exception e) { Debug.LogWarning($"Failed to parse FontStyle from string '{str}': {e.Message}");   }

            str = stepEle.GetAttribute(s_GlobalStepFontSizeAttributeName);
            if (int.TryParse(str, out var fSize)) _fontSize = fSize;
            
            str = stepEle.GetAttribute(s_GlobalStepFontColorAttributeName);
            if (StudioColorUtility.TryParseStringToColor(str, ref parsedColor)) _fontColor = parsedColor;
                
            // Multiplier
            var multEle = xmlElement.SelectSingleNode(s_MultiplierAttributeName) as XmlElement;
            if (multEle != null)
            {
                // Multiplier is implicitly used as long as it is existed in xml.
                str = multEle.GetAttribute(s_ShowMultiplierAttributeName);
                if (bool.TryParse(str, out var showMult)) _isShowMultiplier = showMult;
                    
                str = multEle.GetAttribute(s_GlobalMultiplierFontFamilyAttributeName);
                if (!string.IsNullOrEmpty(str)) _multiplierFontFamily = str;
                    
                str = multEle.GetAttribute(s_GlobalMultiplierFontStyleAttributeName);
                try {_multiplierFontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), str);}
                catch (Exception e) { Debug.LogWarning($"Failed to parse FontStyle from string '{str}': {e.Message}");   }

                str = multEle.GetAttribute(s_GlobalMultiplierFontSizeAttributeName);
                if (int.TryParse(str, out var mSize)) _multiplierFontSize = mSize;
                    
                str = multEle.GetAttribute(s_GlobalMultiplierFontColorAttributeName);
                if (StudioColorUtility.TryParseStringToColor(str, ref parsedColor)) _multiplierFontColor = parsedColor;
            }

            // Arrow
            var arrEle = xmlElement.SelectSingleNode(s_ArrowAttributeName) as XmlElement;
            if (arrEle != null)
            {
                str = arrEle.GetAttribute(s_ArrowStyleAttributeName);
                // Same handling as the font styles: a bad name logs a warning and keeps the
                // previous arrow style.
                try { _arrowStyle = (Ins_StyleHelper.ArrowStyleT)Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), str); }
                catch (Exception e) { Debug.LogWarning($"Failed to parse ArrowStyleT from string '{str}': {e.Message}"); }
                    
                str = arrEle.GetAttribute(s_GlobalArrowThicknessAttributeName);
                if (int.TryParse(str, out var aThick)) _arrowThickness = aThick;
                    
                str = arrEle.GetAttribute(s_GlobalArrowColorAttributeName);
                if (StudioColorUtility.TryParseStringToColor(str, ref parsedColor)) _arrowColor = parsedColor;
            }

            // Padding & Margin
            var padEle = xmlElement.SelectSingleNode(s_PaddingAttributeName) as XmlElement;
            if (padEle != null)
            {
                    str = padEle.GetAttribute(s_LRBTAttributeName);
                    if (!string.IsNullOrEmpty(str))
                    {
                        string[] parts = str.Split(' ');
                        // Only an exact four-value list is read into x, y, z and w; other counts
                        // leave the padding unchanged.
                        if (parts.Length == 4)
                        {
                            _paddingInMili.x = float.Parse(parts[0]);
                            _paddingInMili.y = float.Parse(parts[1]);
                            _paddingInMili.z = float.Parse(parts[2]);
                            _paddingInMili.w = float.Parse(parts[3]);
                        }
                    }
                    else
                    {
                        // Legacy form, used only when LRBT is empty or absent: Horizontal sets x
                        // and y, and Vertical sets z and w. Example: Horizontal 2 and Vertical 3
                        // give padding (2, 2, 3, 3).
                        str = padEle.GetAttribute(s_GlobalLegacyPaddingHorizontalAttributeName);
                        if (float.TryParse(str, out var valh)) _paddingInMili.x = _paddingInMili.y = valh;
                        str = padEle.GetAttribute(s_GlobalLegacyPaddingVerticalAttributeName);
                        if (float.TryParse(str, out var valv)) _paddingInMili.z = _paddingInMili.w = valv;
                    }
            }

            var mEle = xmlElement.SelectSingleNode(s_MarginAttributeName) as XmlElement;
            if (mEle != null)
            {
                    str = mEle.GetAttribute(s_GlobalMarginHorizontalAttributeName);
                    if (float.TryParse(str, out var vx)) _marginInMili.x = vx;
                    str = mEle.GetAttribute(s_GlobalMarginVerticalAttributeName);
                    if (float.TryParse(str, out var vy)) _marginInMili.y = vy;
            }
        }
        #endregion

        #region Child Data Nodes
        // Each step child yields a wrapper and its step item, and both are added to their lists in
        // document order so the indexes match.
        XmlNodeList stepNodes = xmlElement.SelectNodes("CallOutStepItemData");
        for (int i = 0; i < stepNodes.Count; i++)
        {
            var calloutStepData = new Ins_CalloutStepItemData(insData, stepNodes.Item(i) as XmlElement);
            calloutStepData.ParentCalloutItemData = this;
            _calloutStepDataList.Add(calloutStepData);
            _calloutSteps.Add(calloutStepData.StepItemData);
        }

        XmlNodeList arrowNodes = xmlElement.SelectNodes("CallOutArrowItemData");
        for (int j = 0; j < arrowNodes.Count; j++)
        {
            var calloutArrowData = new Ins_CalloutArrowItemData(insData, arrowNodes.Item(j) as XmlElement);
            calloutArrowData.ParentCalloutItemData = this;
            _calloutArrowDataList.Add(calloutArrowData);
        }
        // A missing or negative multiplier falls back to the arrow count; for example, three
        // CallOutArrowItemData children give a multiplier of 3.
        if(MultiplierValue < 0)  MultiplierValue = _calloutArrowDataList.Count;
        #endregion
    }
    #endregion

    #region XML Serialization

    /// <summary>
    /// Appends one CallOutItemData element to parentNode. Every root attribute is written except
    /// MultiplierPosition, which is written only while the multiplier shows. The local style
    /// elements follow only when styles are local, then every step child and every arrow child,
    /// with steps first.
    /// </summary>
    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement calloutEle = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(calloutEle);

        // GUID / IDs / Geometry
        calloutEle.SetAttribute("GUID", GUID.ToString());
        // Written even when unset, so after a reload TryToParseCachedTargetPartParentStepGUID
        // returns true for this element.
        calloutEle.SetAttribute(CachedTargetPartParentStepGUIDName, CachedTargetPartParentStepGUID.ToString());
        // A null TargetPartUID throws here, since ToString is called on it.
        calloutEle.SetAttribute(k_TargetPartUIDNodeName, TargetPartUID.ToString());
        calloutEle.SetAttribute(s_DepthAttributeName, Depth.ToString());
        // Space-separated x y width height, the form that InitWithXml splits back into four
        // numbers.
        calloutEle.SetAttribute(s_RectAttributeName, string.Format("{0} {1} {2} {3}", CalloutRect.position.x, CalloutRect.position.y, CalloutRect.width, CalloutRect.height));
        calloutEle.SetAttribute(s_GridMaxPerLineAttributeName, CalloutGridMaxPerLine.ToString());
        calloutEle.SetAttribute(s_IsCalloutAsRowsAttributeName, IsCalloutAsRows.ToString());
        if (IsShowMultiplier)
            calloutEle.SetAttribute(s_MultiplierPositionAttributeName, string.Format("{0} {1}", MultiplierPos.x, MultiplierPos.y));
        calloutEle.SetAttribute(s_MultiplierValueAttributeName, MultiplierValue.ToString());
        calloutEle.SetAttribute(s_UseGlobalStylesAttributeName, IsUseGlobalStyle.ToString());

        // Inside this block IsUseGlobalStyle is false, so every getter used here returns the local
        // field.
        if (!IsUseGlobalStyle)
        {
            // Colors
            XmlElement colorEle = xmlDoc.CreateElement(s_GlobalColorAttributeName);
            // The background color and the border values are skipped when those features are off,
            // mirroring the checks on read.
            calloutEle.AppendChild(colorEle);
            colorEle.SetAttribute(s_UseBgColorAttributeName, IsUseBackground.ToString());
            if (IsUseBackground)
                colorEle.SetAttribute(s_GlobalBgColorAttributeName,
                    StudioColorUtility.ColorToString(BgColor));

            colorEle.SetAttribute(s_UseBorderAttributeName, IsUseBorder.ToString());
            if (IsUseBorder)
            {
                colorEle.SetAttribute(s_GlobalBorderColorAttributeName,
                    StudioColorUtility.ColorToString(BorderColor));
                colorEle.SetAttribute(s_GlobalBorderThicknessAttributeName, BorderThickness.ToString());
                colorEle.SetAttribute(s_GlobalBorderRadiusAttributeName, BorderRadius.ToString());
            }

            // Divider
            XmlElement dividerEle = xmlDoc.CreateElement(s_DividerAttributeName);
            calloutEle.AppendChild(dividerEle);
            dividerEle.SetAttribute(s_ShowDividerAttributeName, IsShowDivider.ToString());
            if (IsShowDivider)
            {
                dividerEle.SetAttribute(s_GlobalDividerColorAttributeName,
                    StudioColorUtility.ColorToString(DividerColor));
                dividerEle.SetAttribute(s_GlobalDividerThicknessAttributeName, DividerThickness.ToString());
            }

            // Step Number
            XmlElement stepEle = xmlDoc.CreateElement(s_GlobalStepNumberAttributeName);
            calloutEle.AppendChild(stepEle);
            stepEle.SetAttribute(s_GlobalStepFontSizeAttributeName, CallOutFontSize.ToString());
            stepEle.SetAttribute(s_GlobalStepFontColorAttributeName,
                StudioColorUtility.ColorToString(CallOutFontColor));
            stepEle.SetAttribute(s_GlobalStepFontFamilyAttributeName, CallOutFontFamily);
            stepEle.SetAttribute(s_GlobalStepFontStyleAttributeName, CallOutFontStyle.ToString());

            // Multiplier
            XmlElement multEle = xmlDoc.CreateElement(s_MultiplierAttributeName);
            calloutEle.AppendChild(multEle);
            multEle.SetAttribute(s_ShowMultiplierAttributeName, IsShowMultiplier.ToString());
            multEle.SetAttribute(s_GlobalMultiplierFontSizeAttributeName, MultiplierFontSize.ToString());
            multEle.SetAttribute(s_GlobalMultiplierFontColorAttributeName,
                StudioColorUtility.ColorToString(MultiplierFontColor));
            multEle.SetAttribute(s_GlobalMultiplierFontFamilyAttributeName, MultiplierFontFamily);
            multEle.SetAttribute(s_GlobalMultiplierFontStyleAttributeName, MultiplierFontStyle.ToString());

            // Arrow
            XmlElement arrEle = xmlDoc.CreateElement(s_ArrowAttributeName);
            calloutEle.AppendChild(arrEle);
            arrEle.SetAttribute(s_ArrowStyleAttributeName, ArrowStyle.ToString());
            arrEle.SetAttribute(s_GlobalArrowThicknessAttributeName, ArrowThickness.ToString());
            arrEle.SetAttribute(s_GlobalArrowColorAttributeName,
                StudioColorUtility.ColorToString(ArrowColor));

            // Padding & Margin
            XmlElement padEle = xmlDoc.CreateElement(s_PaddingAttributeName);
            calloutEle.AppendChild(padEle);
            // Padding is written only as the single LRBT value; the legacy Horizontal and Vertical
            // padding attributes are never written.
            padEle.SetAttribute(s_LRBTAttributeName, 
                Ins_StyleHelper.StringFormatter.Vector4(PaddingInMili));

            XmlElement mEle = xmlDoc.CreateElement(s_MarginAttributeName);
            calloutEle.AppendChild(mEle);
            mEle.SetAttribute(s_GlobalMarginHorizontalAttributeName, MarginInMili.x.ToString());
            mEle.SetAttribute(s_GlobalMarginVerticalAttributeName, MarginInMili.y.ToString());
        }

        // Serialize Child Items
        foreach (var itemData in _calloutStepDataList)
        {
            itemData.WriteToXml(xmlDoc, calloutEle);
        }

        // Arrow children follow the step children, each group in list order, so the indexes in
        // both lists survive a round trip.
        foreach (var itemData in _calloutArrowDataList)
        {
            itemData.WriteToXml(xmlDoc, calloutEle);
        }
    }
    #endregion
}
