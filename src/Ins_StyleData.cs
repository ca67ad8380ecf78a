/*
 * Holds one complete instruction-page style: page background, border and line separators, step
 * item layout, step number, parts list, new-part highlight, submodel preview, part size guide,
 * part color guide and callouts. The parameterless constructor copies every default field into its
 * live m_ field, and the two other constructors chain to it, run InitWithXml so only values the
 * XML actually supplies replace those defaults, and then look up the page background image bytes
 * in a resource collection or on disk. Each property setter stores a value only when it differs
 * from the current one and then runs one of the static EventDelegate lists, so listeners are
 * shared by every instance. WriteToXML and WriteToExternalXML write back the same element and
 * attribute names that InitWithXml reads, gated by the same on/off flags.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;

/// <summary>
/// Most settings come as a pair: a default field that the parameterless constructor copies, and a
/// live m_ field behind a property that sends out change notifications. A few settings (line
/// separators, new-part highlight, callout item scale, submodel callout rows) have no default twin,
/// and their field initializers serve as the defaults instead.
/// </summary>
public class Ins_StyleData
{
    #region definitions
    
    /// <summary>
    /// Shared by every instance because it is static; Vector4 is a struct, so any reader gets a
    /// copy and cannot change the stored value, though the readonly modifier already stops anyone
    /// reassigning the field.
    /// </summary>
    public static readonly Vector4 defaultCalloutArrowPosition = new Vector4(-1,-1,-1,-1);

    /// <summary>
    /// The string representing a default style is NOT customized by users before.
    /// </summary>
    public static string INS_STYLEDATA_STYLE_NAME_DEFAULT = "Default Style";
    /// <summary>
    /// GetDefaultStyleId joins this number to INS_STYLEDATA_STYLE_NAME_DEFAULT, so with the value 1
    /// the default style id is "Default Style_1". Changing the number changes that id, and every
    /// new instance gets the new id from its constructor.
    /// </summary>
    public static int INS_STYLEDATA_STYLE_NAME_DEFAULT_VERSION = 1;//To update default style if there are upgrades
    /// <summary>
    /// The string representing a style is NOT saved as Xml file yet.
    /// </summary>
    public static string INS_STYLEDATA_STYLE_NAME_TEMP = "(Unknown)";
    public static string INS_STYLEDATA_STYLE_NAME_UNTITLED = "Untitled Style";

    #endregion

    #region EventDelegate-broadcasting methods

    /// <summary>
    /// All of these lists are static, so they are shared across instances: a listener added once is
    /// run by property changes on every Ins_StyleData, and a setter on any instance runs every
    /// listener of its section. onChanged is run by NotifyChanged, which the IsModified setter
    /// calls when the flag flips and which NotifyChangedAll calls first.
    /// </summary>
    public static List<EventDelegate> onChanged = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedStyleName, which the ID and Name setters call. That includes the
    /// renaming done by UpdateStyleNameToSave at the start of every WriteToXML on a modified style.
    /// </summary>
    public static List<EventDelegate> onChangedStyleName = new List<EventDelegate>();
    /// <summary>
    /// Run by the three new-part highlight setters through NotifyChangedStepPreview.
    /// </summary>
    public static List<EventDelegate> onChangedStepPreview = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyStepLayoutChanged. Besides the StepItemLayoutData setter, the step number
    /// padding setter and the parts list font offset, padding and spacing setters also call it,
    /// because those values take up room in the step layout.
    /// </summary>
    public static List<EventDelegate> onChangedStepLayout = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedPageBackground for every page setting: colors, image, border, separators
    /// and slot spacing. The same call also raises the ImageDataChanged event.
    /// </summary>
    public static List<EventDelegate> onChangedPageBackground = new List<EventDelegate>();
    public static List<EventDelegate> onChangedStepNumber = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedPartList(false), which the scale, font offset, padding and spacing
    /// setters call and which NotifyChangedAll also calls.
    /// </summary>
    public static List<EventDelegate> onChangedPartList = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedPartList(true), which the visibility, color, border and font setters of
    /// the parts list call. NotifyChangedAll never runs this list.
    /// </summary>
    public static List<EventDelegate> onChangedPartListStyle = new List<EventDelegate>();
    /// <summary>
    /// Run only by NotifyChangedSubModel(false). Among the shown members, only NotifyChangedAll
    /// makes that call, because every submodel setter passes true.
    /// </summary>
    public static List<EventDelegate> onChangedSubModel = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedSubModel(true), which every submodel preview setter calls.
    /// </summary>
    public static List<EventDelegate> onChangedSubModelStyle = new List<EventDelegate>();
    public static List<EventDelegate> onChangedPartSizeGuide = new List<EventDelegate>();
    public static List<EventDelegate> onChangedPartColorGuide = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedCallout(false), which CalloutItemScale and NotifyChangedAll call.
    /// </summary>
    public static List<EventDelegate> onChangedCallout = new List<EventDelegate>();
    /// <summary>
    /// Run by NotifyChangedCallout(true), which every other callout setter calls, and also the
    /// IsSubmodelCalloutAsRows setter.
    /// </summary>
    public static List<EventDelegate> onChangedCalloutStyle = new List<EventDelegate>();
    /// <summary>
    /// Run only when the PaddingUnit setter stores a new unit, or by NotifyChangedAll.
    /// </summary>
    public static List<EventDelegate> onChangedPaddingUnit = new List<EventDelegate>();

    /// <summary>
    /// Sets the id and name read from an XML style. An id that Preferences does not know as a
    /// custom style is dropped to an empty string, and in that case a name that is empty or equals
    /// the default style name is replaced by "(Unknown)". For example, id "x7" that is not
    /// registered, with name "Default Style", ends as id "" and name "(Unknown)". The same unknown
    /// id with the name "Blue" keeps "Blue". A registered id keeps both values as given. Both
    /// arguments come from GetAttribute, which returns an empty string rather than null, so
    /// name.Equals is safe to call before the empty check.
    /// </summary>
    private void LoadIdAndName(string id, string name)
    {
        if (!Preferences.Instance.InstructionMakerPref.IsExistCustomStyleId(id))
        {
            id = "" ;
            if(name.Equals(INS_STYLEDATA_STYLE_NAME_DEFAULT) || string.IsNullOrEmpty(name) )
            {
                name = INS_STYLEDATA_STYLE_NAME_TEMP;
            }
            
        }
        // These assignments write the fields directly instead of going through the ID and Name
        // setters, so loading fires no style-name notification.
        m_id = id;
        m_name = name;
    }

    #endregion

    #region private varaiables

    /// <summary>
    /// Starts as GetDefaultStyleId() and is set to an empty string by LoadIdAndName or
    /// UpdateStyleNameToSave. The ID setter calls m_id.Equals, so this field must never hold null;
    /// every assignment shown gives it a non-null string.
    /// </summary>
    private string m_id;
    private string m_name;
    /// <summary>
    /// Read by UpdateStyleNameToSave: a modified style is renamed to "(Unknown)" and loses its id
    /// when it is written. Its setter runs onChanged only when the value actually flips.
    /// </summary>
    private bool m_IsModified;

    //the unit of used by all values
    private Ins_StyleHelper.LengthUnitT defaultPaddingUnit;
    /// <summary>
    /// The Pixels initializer is overwritten in the constructor by defaultPaddingUnit, which
    /// nothing shown ever assigns, so a new instance holds LengthUnitT's zero value. InitWithXml
    /// falls back to Pixels only when the PaddingUnit attribute cannot be parsed.
    /// </summary>
    private Ins_StyleHelper.LengthUnitT m_paddingUnit = Ins_StyleHelper.LengthUnitT.Pixels;

    //page
    private bool defaultIsPageUseBackground = true;
    /// <summary>
    /// Copied into m_pageBgColor by the constructor. The PageBgColor getter still returns white
    /// whenever IsPageUseBgColor is false, whatever this value is.
    /// </summary>
    private Color defaultPageBackgroundColor = Color.white;
    private const string k_DefaultPageBackgroundImageId = "";
    /// <summary>
    /// A const of an array type can only be null, so this stands for "no image". The constructor
    /// copies it into _pageBgImageData, and only the file-path and resource constructors replace
    /// it, and only when image bytes are found.
    /// </summary>
    private const byte[] k_DefaultPageBackgroundImageData = null;

    /// <summary>
    /// Nothing assigns this field, so it holds the zero value of Ins_ImageDisplayT. InitWithXml
    /// uses Center instead when BgImageDisplayT cannot be parsed, so a fresh style and one read
    /// from XML without that attribute can end up with different display types.
    /// </summary>
    private Ins_ImageDisplayT defaultPageBackgroundImageDisplayType;//page background picture
    private float defaultPageBackgroundImageScale = 1.0f;
    private bool defaultIsPageUseBorder = false;
    private Color defaultPageBorderColor = Color.black;
    private int defaultPageBorderThickness = 8;
    private int defaultPageBorderRadius = 0;
    private bool m_isPageUseBgColor;
    /// <summary>
    /// This color and the other public m_ color fields can be written directly from outside, which
    /// skips the matching property setter and so sends out no change notification.
    /// </summary>
    public Color m_pageBgColor;
    private Ins_ImageDisplayT m_pageBgImageDisplayType;
    private float m_pageBgImageScale;
    private bool m_isPageUseBorder;
    public Color m_pageBorderColor;
    private int m_pageBorderThickness;
    private int m_pageBorderRadius;
    /// <summary>
    /// The row and column separator flags have no default twins. The constructor leaves them at
    /// these initializers, and either one being true makes InitWithXml and WriteToXML handle the
    /// separator color and thickness.
    /// </summary>
    private bool m_isPageUseLineSeparator_Rows = false;
    private bool m_isPageUseLineSeparator_Columns = false;

    private Color defaultPageLineSepratorColor = Color.black;//line separator for pages:Should always show if multiple page in one rows
    private int defaultPageLineSeparatorThickness = 4;
    /// <summary>
    /// Copied into m_pageSlotSpacingInMili. The SlotSpacing attribute replaces it only when the
    /// attribute splits into exactly two values.
    /// </summary>
    private Vector2 defaultPageSlotSpacingInMili = new Vector2(0f, 0f);// page spacing
    public Color m_pageLineSepratorColor;
    private int m_pageLineSeparatorThickness;
    private Vector2 m_pageSlotSpacingInMili;
    /// <summary>
    /// Raw image bytes that are never decoded here. They come from disk or from the instruction's
    /// image resources, are replaced through PageBgImageData, and are written out as bg.png by
    /// WriteToExternalXML.
    /// </summary>
    private byte[] _pageBgImageData;
    /// <summary>
    /// The constructor assigns this object as it is to m_stepItemLayoutData. InitWithXml replaces
    /// it with a new Ins_StepItem_LayoutData only when the XML has a StepItemLayout element with a
    /// StepCompLayout child.
    /// </summary>
    private Ins_StepItem_LayoutData defaultStepItemLayout = Ins_StepItem_LayoutData.DefaultLayoutData;
    private Ins_StepItem_LayoutData m_stepItemLayoutData;


    private bool defaultIsVisibleStepNumber = true;
    private int defaultStepNumberFontSize = 60;
    private Color defaultStepNumberFontColor = Color.black;
    private string defaultStepNumberFontFamily = "Arial";
    private FontStyle defaultStepNumberFontStyle = FontStyle.Bold;
    /// <summary>
    /// All four sides are zero. InitWithXml replaces them only when the step number is visible and
    /// a Padding element is present.
    /// </summary>
    private Vector4 defaultStepNumberPaddingInMili = new Vector4(0f, 0f, 0f, 0f);
    private bool m_isVisibleStepNumber;
    private int m_stepNumberFontSize;
    private Color m_stepNumberFontColor;
    private string m_stepNumberFontFamily;
    private FontStyle m_stepNumberFontStyle;
    private Vector4 m_stepNumberPaddingInMili;


    private bool defaultIsVisiblePartsList = true;
    private bool defaultIsPartsListUseBackground = true;
    private Color defaultPartsListBgColor = new Color(0.839f, 0.937f, 1f,1f);
    private bool defaultIsPartsListUseBorder = true;
    private Color defaultPartsListBorderColor = Color.black;
    private int defaultPartsListBorderThickness = 2;
    private int defaultPartsListBorderRadius = 0;
    /// <summary>
    /// Copied into m_partsListPartScale. The 0.1 floor of PartsListPartScale applies only through
    /// that setter.
    /// </summary>
    private float defaultPartsListPartScale = 1.0f;
    private int defaultPartsListFontSize = 14;
    private Color defaultPartsListFontColor = Color.black;
    private string defaultPartsListFontFamily = "Arial";
    private Vector2 defaultPartsListFontOffsetInMili = new Vector2(0f, 0f);
    private FontStyle defaultPartsListFontStyle = FontStyle.Normal;
    /// <summary>
    /// Four equal sides. A Padding element written in the older Horizontal/Vertical form is halved
    /// for the parts list before it replaces these, unlike the other sections.
    /// </summary>
    private Vector4 defaultPartsListPaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
    private Vector2 defaultPartsListSpacingInMili = new Vector2(0f, 0f);
    private bool m_isVisiblePartsList;
    private bool m_isPartsListUseBackground;
    public Color m_partsListBgColor;
    private bool m_isPartsListUseBorder;
    public Color m_partsListBorderColor;
    private int m_partsListBorderThickness;
    private int m_partsListBorderRadius;
    private int m_partsListFontSize;
    private Color m_partsListFontColor;
    private string m_partsListFontFamily;
    private FontStyle m_partsListFontStyle;
    private Vector2 m_partsListFontOffsetInMili;
    private Vector4 m_partsListPaddingInMili;
    private Vector2 m_partsListSpacingInMili;

    /// <summary>
    /// The initializer of 1 is overwritten by defaultPartsListPartScale in the constructor.
    /// InitWithXml stores the Scale attribute here directly, so the 0.1 floor in the
    /// PartsListPartScale setter does not apply to values loaded from XML.
    /// </summary>
    private float m_partsListPartScale = 1f;

    /// <summary>
    /// Gets its value from defaultCalloutDividerThickness in the constructor, and from the
    /// DividerThickness attribute only while the divider is visible.
    /// </summary>
    private int m_calloutDividerThickness;
    public Color m_calloutDividerColor;

    /// <summary>
    /// Not read from or written to XML, so it stays 1 until CalloutItemScale sets it. That setter
    /// reports the change through the non-style callout list.
    /// </summary>
    private float m_calloutPreviewItemScale = 1f;

    //highlight new part
    private bool m_isHighlightNewPart = true;
    /// <summary>
    /// The highlight values have no default twins, so these initializers are their defaults and the
    /// constructor leaves them alone. When XML turns highlighting on but leaves out Thickness,
    /// InitWithXml stores 1, not this 2.
    /// </summary>
    private int m_highlightNewPartThickness = 2;
    private Color m_highlightNewPartColor = Color.red;

    //submodel preview
    private bool defaultIsVisibleSubmodelPreview = true;
    private bool defaultIsSubmodelPreviewUseBackground = true;
    private Color defaultSubmodelPreviewBgColor = new Color(1f, 0.96f, 0.855f, 1f);
    private bool defaultIsSubmodelPreviewUseBorder = true;
    private Color defaultSubmodelPreviewBorderColor = Color.black;
    private int defaultSubmodelPreviewBorderThickness = 2;
    /// <summary>
    /// No initializer, so the default submodel border radius is 0.
    /// </summary>
    private int defaultSubmodelPreviewBorderRadius;
    private bool defaultIsVisibleSubmodelPreviewMultiplier = true;
    private int defaultSubmodelPreviewFontSize = 28;
    private Color defaultSubmodelPreviewFontColor = Color.black;
    private string defaultSubmodelPreviewFontFamily = "Arial";
    private FontStyle defaultSubmodelPreviewFontStyle = FontStyle.Bold;
    private Vector4 defaultSubmodelPreviewPaddingInMili = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);
    private bool m_isVisibleSubmodelPreview;
    /// <summary>
    /// The initializer is overwritten in the constructor by
    /// defaultIsVisibleSubmodelPreviewMultiplier. InitWithXml reads the Multiplier IsVisible
    /// attribute only while the submodel preview itself is visible.
    /// </summary>
    private bool m_isVisibleSubmodelPreviewMultiplier = true;

    private bool m_isSubmodelPreviewUseBackground;
    public Color m_submodelPreviewBgColor;
    private bool m_isSubmodelPreviewUseBorder;
    public Color m_submodelPreviewBorderColor;
    private int m_submodelPreviewBorderThickness;
    /// <summary>
    /// Unlike its neighbours this int is public, so outside code can change the radius without the
    /// submodel style notification.
    /// </summary>
    public int m_submodelPreviewBorderRadius;
    private int m_submodelPreviewFontSize;
    private Color m_submodelPreviewFontColor;
    private string m_submodelPreviewFontFamily;
    private FontStyle m_submodelPreviewFontStyle;
    private Vector4 m_submodelPreviewPaddingInMili;
    /// <summary>
    /// Not part of the XML format: it stays false on load and is left out when saving. Its setter
    /// runs the callout style list, not a submodel list.
    /// </summary>
    private bool m_isSubmodelCalloutAsRows;

    //part size guide
    private bool defaultIsPartSizeGuideUseLengthBackground;
    /// <summary>
    /// The length-indicator background default above has no initializer, so it is false, while the
    /// length border defaults to true.
    /// </summary>
    private bool defaultIsPartSizeGuideUseLengthBorder = true;
    private int defaultPartSizeGuideLengthBorderThickness = 2;
    private int defaultPartSizeGuideLengthFontSize = 18;
    private bool defaultIsPartSizeGuideUseBackground = true;
    private Color defaultPartSizeGuideBgColor = new Color(1f, 1f, 1f, 1f);
    private bool defaultIsPartSizeGuideUseBorder = true;
    private Color defaultPartSizeGuideBorderColor = Color.black;
    private int defaultPartSizeGuideBorderThickness = 2;
    private int defaultPartSizeGuideBorderRadius = 0;
    private int defaultPartSizeGuideFontSize = 24;
    private Color defaultPartSizeGuideFontColor = Color.black;
    private string defaultPartSizeGuideFontFamily = "Arial";
    private FontStyle defaultPartSizeGuideFontStyle = FontStyle.Normal;
    private Vector4 defaultPartSizeGuidePaddingInMili = new Vector4(2.54f,2.54f, 2.54f,2.54f);
    private Vector2 defaultPartSizeGuideAssemblyMarginInMili = new Vector2(2.54f,2.54f);
    private bool defaultIsPartSizeGuideUseLengthIndicator = true;
    private Color defaultPartSizeGuideLengthBgColor = new Color(1f, 1f, 1f, 1f);
    private Color defaultPartSizeGuideLengthBorderColor = Color.black;
    private int defaultPartSizeGuideLengthBorderRadius = 0;
    /// <summary>
    /// Copied into m_PartSizeGuideLengthFontColor. InitWithXml reads the length font attributes
    /// only while the length indicator is on.
    /// </summary>
    private Color defaultPartSizeGuideLengthFontColor = new Color(0f, 0.57f, 1f);
    private string defaultPartSizeGuideLengthFontFamily = "Arial";
    private FontStyle defaultPartSizeGuideLengthFontStyle = FontStyle.Normal;
    private bool m_isPartSizeGuideUseBackground;
    public Color m_PartSizeGuideBgColor;
    private bool m_isPartSizeGuideUseBorder;
    public Color m_PartSizeGuideBorderColor;
    private int m_PartSizeGuideBorderThickness;
    private int m_PartSizeGuideBorderRadius;
    private int m_PartSizeGuideFontSize;
    private Color m_PartSizeGuideFontColor;
    private string m_PartSizeGuideFontFamily;
    private FontStyle m_PartSizeGuideFontStyle;
    private Vector4 m_PartSizeGuidePaddingInMili;
    private Vector2 m_PartSizeGuideAssemblyMarginInMili;
    private bool m_isPartSizeGuideUseLengthIndicator;
    private bool m_isPartSizeGuideUseLengthBackground;
    public Color m_PartSizeGuideLengthBgColor;
    private bool m_isPartSizeGuideUseLengthBorder;
    public Color m_PartSizeGuideLengthBorderColor;
    private int m_PartSizeGuideLengthBorderThickness;
    private int m_PartSizeGuideLengthFontSize;
    private Color m_PartSizeGuideLengthFontColor;
    private string m_PartSizeGuideLengthFontFamily;
    private FontStyle m_PartSizeGuideLengthFontStyle;

    //part color guide
    private bool defaultIsPartColorGuideUseBackground = true;
    private Color defaultPartColorGuideBgColor = new Color(1f, 1f, 1f, 1f);
    private bool defaultIsPartColorGuideUseBorder = true;
    private Color defaultPartColorGuideBorderColor = Color.black;
    private int defaultPartColorGuideBorderThickness = 2;
    private int defaultPartColorGuideBorderRadius = 0;
    private bool defaultIsVisiblePartColorGuideColorName = true;
    private int defaultPartColorGuideFontSize = 14;
    private Color defaultPartColorGuideFontColor = Color.black;
    private string defaultPartColorGuideFontFamily = "Arial";
    private FontStyle defaultPartColorGuideFontStyle = FontStyle.Normal;
    /// <summary>
    /// Four equal sides. The color guide Padding element, in either the LRBT or the
    /// Horizontal/Vertical form, replaces these values without scaling.
    /// </summary>
    private Vector4 defaultPartColorGuidePaddingInMili = new Vector4(2.54f,2.54f, 2.54f,2.54f);
    private Vector2 defaultPartColorGuideAssemblyMarginInMili = new Vector2(2.54f,2.54f);
    private bool m_isPartColorGuideUseBackground;
    public Color m_PartColorGuideBgColor;
    private bool m_isPartColorGuideUseBorder;
    public Color m_PartColorGuideBorderColor;
    private int m_PartColorGuideBorderThickness;
    private int m_PartColorGuideBorderRadius;
    private bool m_IsVisiblePartColorGuideColorName;
    private int m_PartColorGuideFontSize;
    private Color m_PartColorGuideFontColor;
    private string m_PartColorGuideFontFamily;
    private FontStyle m_PartColorGuideFontStyle;
    private Vector4 m_PartColorGuidePaddingInMili;
    private Vector2 m_PartColorGuideAssemblyMarginInMili;

    //callout
    private bool defaultIsCalloutUseBackground = true;
    private Color defaultCalloutBgColor = new Color(1f, 0.96f, 0.855f, 1f); 
    private bool defaultIsCalloutUseBorder = true;
    private Color defaultCalloutBorderColor = Color.black;
    private int defaultCalloutBorderThickness = 2;
    /// <summary>
    /// The constructor copies this into m_calloutBorderRadius, and the BorderRadius attribute of
    /// the callout Colors element replaces it whether or not the border is on.
    /// </summary>
    private int defaultCalloutBorderRaidus = 0;
    private bool defaultIsCalloutShowDivider = true; 
    private Color defaultCalloutDividerColor = Color.black;
    private int defaultCalloutDividerThickness = 2;
    private int defaultCalloutFontSize = 28;
    private Color defaultCalloutFontColor = Color.black;
    private string defaultCalloutFontFamily = "Arial";
    private FontStyle defaultCalloutFontStyle = FontStyle.Bold;
    private bool defaultIsVisibleCalloutMultiplier = true;
    private int defaultCalloutMultiplierFontSize = 28;
    private Color defaultCalloutMultiplierFontColor = Color.black;
    private string defaultCalloutMultiplierFontFamily = "Arial";
    private FontStyle defaultCalloutMultiplierFontStyle = FontStyle.Bold;
    /// <summary>
    /// Also used by InitWithXml as the fallback when the ArrowStyle Style attribute is missing or
    /// is not an ArrowStyleT name, so an unreadable style resets to TriangleEmpty.
    /// </summary>
    private Ins_StyleHelper.ArrowStyleT defaultCalloutArrowStyle = Ins_StyleHelper.ArrowStyleT.TriangleEmpty;
    private int defaultCalloutArrowThickness = 2;
    private Color defaultCalloutArrowColor = Color.black;
    private Vector4 defaultCalloutPaddingInMili = new Vector4(2.54f,2.54f,2.54f, 2.54f);
    private Vector2 defaultCalloutMarginInMili = new Vector2(0f,0f);
    private bool m_isCallOutUseBackground;
    public Color m_calloutBgColor;
    private bool m_isCallOutUseBorder;
    public Color m_calloutBorderColor;
    private int m_calloutBorderThickness;
    private int m_calloutBorderRadius;
    /// <summary>
    /// The initializer is overwritten by defaultIsCalloutShowDivider in the constructor. When a
    /// Divider element sets IsVisible to false, the divider color and thickness are not read.
    /// </summary>
    private bool m_isCallOutShowDivider = true;
    private int m_callOutFontSize;
    private Color m_callOutFontColor;
    private string m_callOutFontFamily;
    private FontStyle m_callOutFontStyle;
    private bool m_isVisibleCallOutMultiplier;
    private int m_callOutMultiplierFontSize;
    private Color m_callOutMultiplierFontColor;
    private string m_callOutMultiplierFontFamily;
    private FontStyle m_callOutMultiplierFontStyle;
    private Ins_StyleHelper.ArrowStyleT m_calloutArrowStyle;
    private int m_calloutArrowThickness;
    private Color m_CalloutArrowColor;
    private Vector4 m_calloutPaddingInMili;
    private Vector2 m_calloutMarginInMili;
    
    #endregion

    #region private methods

    /// <summary>
    /// Builds a complete default style that the other constructors then start from. IsModified is
    /// set through its property, but m_IsModified already starts false, so the setter sees no
    /// change and no listener runs. PageBgImageId goes through its auto-property and the other
    /// values are written straight to their fields, so no notification fires while the object is
    /// built. The id becomes "Default Style_1" and the name "Default Style".
    /// </summary>
    public Ins_StyleData()
    {
        IsModified = false;
        m_id = GetDefaultStyleId();
        m_name = INS_STYLEDATA_STYLE_NAME_DEFAULT;
        m_paddingUnit = defaultPaddingUnit;

        //page
        m_isPageUseBgColor = defaultIsPageUseBackground;
        m_pageBgColor = defaultPageBackgroundColor;
        // An empty id means there is no background image. Both loading constructors check for an
        // empty id before trying to find image bytes.
        PageBgImageId = k_DefaultPageBackgroundImageId;
        _pageBgImageData = k_DefaultPageBackgroundImageData;
        m_pageBgImageDisplayType = defaultPageBackgroundImageDisplayType;
        m_pageBgImageScale = defaultPageBackgroundImageScale;
        m_isPageUseBorder = defaultIsPageUseBorder;
        m_pageBorderColor = defaultPageBorderColor;
        m_pageBorderThickness = defaultPageBorderThickness;
        m_pageBorderRadius = defaultPageBorderRadius;
        m_pageLineSepratorColor = defaultPageLineSepratorColor;
        m_pageLineSeparatorThickness = defaultPageLineSeparatorThickness;
        m_pageSlotSpacingInMili = defaultPageSlotSpacingInMili;
        // Fields that have no default twin (separator flags, highlight values, callout scale,
        // callout rows) are left at their initializers rather than being reset here.
        m_stepItemLayoutData = defaultStepItemLayout;

        //step number
        m_isVisibleStepNumber = defaultIsVisibleStepNumber;
        m_stepNumberFontSize = defaultStepNumberFontSize;
        m_stepNumberFontColor = defaultStepNumberFontColor;
        m_stepNumberFontFamily = defaultStepNumberFontFamily;
        m_stepNumberFontStyle = defaultStepNumberFontStyle;
        m_stepNumberPaddingInMili = defaultStepNumberPaddingInMili;

        //parts list
        m_isVisiblePartsList = defaultIsVisiblePartsList;
        m_isPartsListUseBackground = defaultIsPartsListUseBackground;
        m_partsListBgColor = defaultPartsListBgColor;
        m_isPartsListUseBorder = defaultIsPartsListUseBorder;
        m_partsListBorderColor = defaultPartsListBorderColor;
        m_partsListBorderThickness = defaultPartsListBorderThickness;
        m_partsListBorderRadius = defaultPartsListBorderRadius;
        m_partsListPartScale = defaultPartsListPartScale;
        m_partsListFontSize = defaultPartsListFontSize;
        m_partsListFontColor = defaultPartsListFontColor;
        m_partsListFontFamily = defaultPartsListFontFamily;
        m_partsListFontStyle = defaultPartsListFontStyle;
        m_partsListFontOffsetInMili = defaultPartsListFontOffsetInMili;
        m_partsListPaddingInMili = defaultPartsListPaddingInMili;
        m_partsListSpacingInMili = defaultPartsListSpacingInMili;

        //submodel preview
        m_isVisibleSubmodelPreview = defaultIsVisibleSubmodelPreview;
        m_isSubmodelPreviewUseBackground = defaultIsSubmodelPreviewUseBackground;
        m_submodelPreviewBgColor = defaultSubmodelPreviewBgColor;
        m_isSubmodelPreviewUseBorder = defaultIsSubmodelPreviewUseBorder;
        m_submodelPreviewBorderColor = defaultSubmodelPreviewBorderColor;
        m_submodelPreviewBorderThickness = defaultSubmodelPreviewBorderThickness;
        m_submodelPreviewBorderRadius = defaultSubmodelPreviewBorderRadius;
        m_isVisibleSubmodelPreviewMultiplier = defaultIsVisibleSubmodelPreviewMultiplier;
        m_submodelPreviewFontColor = defaultSubmodelPreviewFontColor;
        m_submodelPreviewFontFamily = defaultSubmodelPreviewFontFamily;
        m_submodelPreviewFontSize = defaultSubmodelPreviewFontSize;
        m_submodelPreviewFontStyle = defaultSubmodelPreviewFontStyle;
        m_submodelPreviewPaddingInMili = defaultSubmodelPreviewPaddingInMili;

        //part size guide
        m_isPartSizeGuideUseBackground = defaultIsPartSizeGuideUseBackground;
        m_PartSizeGuideBgColor = defaultPartSizeGuideBgColor;
        m_isPartSizeGuideUseBorder = defaultIsPartSizeGuideUseBorder;
        m_PartSizeGuideBorderColor = defaultPartSizeGuideBorderColor;
        m_PartSizeGuideBorderThickness = defaultPartSizeGuideBorderThickness;
        m_PartSizeGuideBorderRadius = defaultPartSizeGuideBorderRadius;
        m_PartSizeGuideFontSize = defaultPartSizeGuideFontSize;
        m_PartSizeGuideFontColor = defaultPartSizeGuideFontColor;
        m_PartSizeGuideFontFamily = defaultPartSizeGuideFontFamily;
        m_PartSizeGuideFontStyle = defaultPartSizeGuideFontStyle;
        m_PartSizeGuidePaddingInMili = defaultPartSizeGuidePaddingInMili;
        m_PartSizeGuideAssemblyMarginInMili = defaultPartSizeGuideAssemblyMarginInMili;
        m_isPartSizeGuideUseLengthIndicator = defaultIsPartSizeGuideUseLengthIndicator;
        m_isPartSizeGuideUseLengthBackground = defaultIsPartSizeGuideUseLengthBackground;
        m_PartSizeGuideLengthBgColor = defaultPartSizeGuideLengthBgColor;
        m_isPartSizeGuideUseLengthBorder = defaultIsPartSizeGuideUseLengthBorder;
        m_PartSizeGuideLengthBorderColor = defaultPartSizeGuideLengthBorderColor;
        m_PartSizeGuideLengthBorderThickness = defaultPartSizeGuideLengthBorderThickness;
        m_PartSizeGuideLengthFontSize = defaultPartSizeGuideLengthFontSize;
        m_PartSizeGuideLengthFontColor = defaultPartSizeGuideLengthFontColor;
        m_PartSizeGuideLengthFontFamily = defaultPartSizeGuideLengthFontFamily;
        m_PartSizeGuideLengthFontStyle = defaultPartSizeGuideLengthFontStyle;

        //part color guide
        m_isPartColorGuideUseBackground = defaultIsPartColorGuideUseBackground;
        m_PartColorGuideBgColor = defaultPartColorGuideBgColor;
        m_isPartColorGuideUseBorder = defaultIsPartColorGuideUseBorder;
        m_PartColorGuideBorderColor = defaultPartColorGuideBorderColor;
        m_PartColorGuideBorderThickness = defaultPartColorGuideBorderThickness;
        m_PartColorGuideBorderRadius = defaultPartColorGuideBorderRadius;
        m_IsVisiblePartColorGuideColorName = defaultIsVisiblePartColorGuideColorName;
        m_PartColorGuideFontSize = defaultPartColorGuideFontSize;
        m_PartColorGuideFontColor = defaultPartColorGuideFontColor;
        m_PartColorGuideFontFamily = defaultPartColorGuideFontFamily;
        m_PartColorGuideFontStyle = defaultPartColorGuideFontStyle;
        m_PartColorGuidePaddingInMili = defaultPartColorGuidePaddingInMili;
        m_PartColorGuideAssemblyMarginInMili = defaultPartColorGuideAssemblyMarginInMili;

        //callout
        m_isCallOutUseBackground = defaultIsCalloutUseBackground;
        m_calloutBgColor = defaultCalloutBgColor;
        m_isCallOutUseBorder = defaultIsCalloutUseBorder;
        m_calloutBorderColor = defaultCalloutBorderColor;
        m_calloutBorderThickness = defaultCalloutBorderThickness;
        m_calloutBorderRadius = defaultCalloutBorderRaidus;
        m_isCallOutShowDivider = defaultIsCalloutShowDivider;
        m_calloutDividerColor = defaultCalloutDividerColor;
        m_calloutDividerThickness = defaultCalloutDividerThickness;
        m_callOutFontColor = defaultCalloutFontColor;
        m_callOutFontFamily = defaultCalloutFontFamily;
        m_callOutFontSize = defaultCalloutFontSize;
        m_callOutFontStyle = defaultCalloutFontStyle;
        m_isVisibleCallOutMultiplier = defaultIsVisibleCalloutMultiplier;
        m_callOutMultiplierFontColor = defaultCalloutMultiplierFontColor;
        m_callOutMultiplierFontFamily = defaultCalloutMultiplierFontFamily;
        m_callOutMultiplierFontSize = defaultCalloutMultiplierFontSize;
        m_callOutMultiplierFontStyle = defaultCalloutMultiplierFontStyle;
        m_calloutArrowStyle = defaultCalloutArrowStyle;
        m_calloutArrowThickness = defaultCalloutArrowThickness;
        m_CalloutArrowColor = defaultCalloutArrowColor;
        m_calloutPaddingInMili = defaultCalloutPaddingInMili;
        m_calloutMarginInMili = defaultCalloutMarginInMili;
    }

    // wrapper to handle directly reading older styles with external style image files
    public Ins_StyleData(string filePath) : this()
    {
        // Reads the whole file into memory before parsing. File.ReadAllBytes runs outside the try
        // block, so a missing or unreadable file throws to the caller, while XML and parsing
        // errors are caught below.
        XmlDocument xmlDoc = new XmlDocument();
        using (var ms = new MemoryStream(File.ReadAllBytes(filePath)))
        {
            try
            {
                xmlDoc.Load(ms);
                // A query on the document with a bare name matches only a root element named
                // GlobalStyle. Unless exactly one is found, nothing is parsed and the instance
                // keeps the defaults from the chained constructor, with nothing logged.
                XmlNodeList styleNodeList = xmlDoc.SelectNodes("GlobalStyle");
                if (styleNodeList.Count == 1)
                {
                    var styleNode = styleNodeList.Item(0) as XmlElement;
                    InitWithXml(styleNode);
                }
                
            }
            catch (System.Exception e)
            {
                // Values parsed before the exception, for example by a float.Parse on bad padding
                // text, stay set; everything after keeps its default. The image lookup below still
                // runs.
                Debug.LogException(e);
            }
        }

        //try loading external image file
        if (!string.IsNullOrEmpty(PageBgImageId))
        {
            //the PageBgImageId could be the streamresource path or external file path before, we jsut need the file name now
            if (File.Exists(PageBgImageId))
            {
                // Older styles may store a full path as the image id, so an existing file at that
                // path is read first.
                _pageBgImageData = File.ReadAllBytes(PageBgImageId);
            }
            else
            {
                // Otherwise only the file name of the id is kept and looked up in the sidecar
                // folder next to the style file. For style "styles/Blue.xml" and id
                // "old/dir/bg.png" the lookup is "styles/Blue_Images/bg.png". If neither file
                // exists, the image data stays null.
                string externalImagePath = Path.Combine(GetExternalStyleImageDirectory(filePath),Path.GetFileName(PageBgImageId));
                if (File.Exists(externalImagePath))
                {
                    _pageBgImageData = File.ReadAllBytes(externalImagePath);
                }
            }
        }
    }

    /// <summary>
    /// Reads a style embedded in an instruction. InitWithXml is not wrapped in a try here, so a
    /// parse exception such as bad padding text reaches the caller.
    /// </summary>
    public Ins_StyleData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
        InitWithXml(xmlElement);

        //try loading the image from the instruction's resources first
        if (!string.IsNullOrEmpty(PageBgImageId))
        {
            byte[] imageData;
            // The instruction's own image resources take priority over the file system, so an
            // image stored in the instruction wins even if a file with the same path exists.
            if (insData.ImageResourceCollection.TryGetImageData(PageBgImageId, out imageData))
            {
                _pageBgImageData = imageData;
            }
            else if (File.Exists(PageBgImageId))
            {
                _pageBgImageData = File.ReadAllBytes(PageBgImageId);
            }
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Overwrites only the values the element supplies. It must run after the parameterless
    /// constructor, because every failed lookup keeps whatever the field already holds. A missing
    /// attribute comes back from GetAttribute as an empty string, so TryParse fails and the value
    /// is kept, whereas Enum.Parse throws on empty text and its catch installs a fixed fallback.
    /// Flags are read before the values they gate, and the gate checks the property, so an absent
    /// flag falls back to the default flag.
    /// </summary>
    private void InitWithXml(XmlElement parentElement)
    {
        LoadIdAndName(parentElement.GetAttribute("ID"), parentElement.GetAttribute("Name"));
        string padding_unitStr = parentElement.GetAttribute("PaddingUnit");
        try
        {
            // Enum.Parse accepts a member name or a numeric string. An empty or unknown value
            // lands in the catch, which sets Pixels.
            m_paddingUnit = (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), padding_unitStr);
        }
        catch
        {
            m_paddingUnit = Ins_StyleHelper.LengthUnitT.Pixels;
        }

        //page
        XmlElement pageNode = parentElement.SelectSingleNode("Page") as XmlElement;
        // Without a Page element the page colors, image, border, separators and slot spacing all
        // keep their defaults.
        if (pageNode != null)
        {
            //colors
            XmlElement pageColorNode = pageNode.SelectSingleNode("Colors") as XmlElement;
            if (pageColorNode != null)
            {
                // These temporaries are shared by all attributes in this block. colorTmp is passed
                // by ref, so a later color parse starts from whatever an earlier one left in it.
                bool bTmp;
                float fTmp;
                int iTmp;
                Color colorTmp = new Color();
                string strTmp = pageColorNode.GetAttribute("IsUseBgColor");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPageUseBgColor = bTmp;
                }
                // Checks the property, so the flag just read, or the default true when the
                // attribute is missing, decides whether the background color and image attributes
                // are read. When it is false they keep their defaults, which matches WriteToXML
                // leaving them out.
                if (IsPageUseBgColor)
                {

                    strTmp = pageColorNode.GetAttribute("BgColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_pageBgColor = colorTmp;
                    }

                    strTmp = pageColorNode.GetAttribute("BgImage");
                    // Only a non-empty BgImage replaces PageBgImageId. The constructors use the id
                    // afterwards to find the image bytes.
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        PageBgImageId = strTmp;
                    }

                    strTmp = pageColorNode.GetAttribute("BgImageDisplayT");
                    try
                    {
                        // An empty or unknown BgImageDisplayT throws in Enum.Parse, and the catch
                        // picks Center rather than the unassigned default field.
                        Ins_ImageDisplayT tmp = (Ins_ImageDisplayT)System.Enum.Parse(typeof(Ins_ImageDisplayT), strTmp);
                        m_pageBgImageDisplayType = tmp;
                    }
                    catch
                    {
                        m_pageBgImageDisplayType = Ins_ImageDisplayT.Center;
                    }

                    strTmp = pageColorNode.GetAttribute("BgImageScale");
                    if (System.Single.TryParse(strTmp, out fTmp))
                    {
                        m_pageBgImageScale = fTmp;
                    }
                }
                strTmp = pageColorNode.GetAttribute("IsUseBorder");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPageUseBorder = bTmp;
                }
                // Border color and thickness are read only when the border is on, but BorderRadius
                // below is read either way, matching WriteToXML, which always writes the radius.
                if (IsPageUseBorder)
                {
                    strTmp = pageColorNode.GetAttribute("BorderColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_pageBorderColor = colorTmp;
                    }

                    strTmp = pageColorNode.GetAttribute("BorderThickness");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_pageBorderThickness = iTmp;
                    }
                }

                strTmp = pageColorNode.GetAttribute("BorderRadius");
                if (System.Int32.TryParse(strTmp, out iTmp))
                {
                    m_pageBorderRadius = iTmp;
                }

                strTmp = pageColorNode.GetAttribute("IsUseLineSeparatorColumns");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPageUseLineSeparator_Columns = bTmp;
                }
                strTmp = pageColorNode.GetAttribute("IsUseLineSeparatorRows");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPageUseLineSeparator_Rows = bTmp;
                }
                // Either separator direction being on is enough to read the shared separator color
                // and thickness. The attribute names are spelled Seperator and must match
                // WriteToXML.
                if ((IsPageUseLineSeparator_Columns || IsPageUseLineSeparator_Rows)) 
                {
                    strTmp = pageColorNode.GetAttribute("LineSeperatorColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_pageLineSepratorColor = colorTmp;
                    }

                    strTmp = pageColorNode.GetAttribute("LineSeperatorThickness");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_pageLineSeparatorThickness = iTmp;
                    }
                }
            }

            //page margin
            string slot_spacingStr = pageNode.GetAttribute("SlotSpacing");
            // SlotSpacing holds two numbers separated by a single space. For example "3 4" gives x
            // = 3 and y = 4. An empty value or any other number of pieces, including one made by a
            // double space, leaves the default spacing.
            if (!string.IsNullOrEmpty(slot_spacingStr))
            {
                string[] marginValuesStr = slot_spacingStr.Split(' ');
                if (marginValuesStr.Length == 2)
                {
                    // float.Parse throws on non-numeric text instead of skipping it, so the
                    // exception leaves InitWithXml and stops the rest of the parsing.
                    m_pageSlotSpacingInMili.x = float.Parse(marginValuesStr[0]);
                    m_pageSlotSpacingInMili.y = float.Parse(marginValuesStr[1]);

                }
            }
        }

        //new step item layout
        pageNode = parentElement.SelectSingleNode("StepItemLayout") as XmlElement;
        if (pageNode != null)
        {
            // The layout is nested two levels deep: StepItemLayout must contain StepCompLayout,
            // and if either element is missing the default layout object stays.
            pageNode = pageNode.SelectSingleNode("StepCompLayout") as XmlElement;
            if (pageNode != null)
            {
                m_stepItemLayoutData = new Ins_StepItem_LayoutData(pageNode);
            }
        }

        //step number
        pageNode = parentElement.SelectSingleNode("StepNumber") as XmlElement;
        if (pageNode != null)
        {
            //---is visible
            string strTmp = pageNode.GetAttribute("IsVisible");
            bool bTmp;
            if (System.Boolean.TryParse(strTmp, out bTmp))
            {
                m_isVisibleStepNumber = bTmp;
            }
            // Font and padding are read only when the step number is visible, matching WriteToXML,
            // which writes neither child when it is hidden.
            if (IsVisibleStepNumber)
            {
                //font
                XmlElement stepNumComLayout = pageNode.SelectSingleNode("StepNumber") as XmlElement;
                if (stepNumComLayout != null)
                {
                    strTmp = stepNumComLayout.GetAttribute("FontFamily");

                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        m_stepNumberFontFamily = strTmp;
                    }

                    strTmp = stepNumComLayout.GetAttribute("FontStyle");
                    try
                    {
                        // When the FontStyle attribute is missing or invalid the catch sets
                        // Normal, not the Bold default, so a font element without FontStyle turns
                        // the step number style to Normal.
                        m_stepNumberFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                    }
                    catch
                    {
                        m_stepNumberFontStyle = FontStyle.Normal;
                    }

                    int iTmp;
                    strTmp = stepNumComLayout.GetAttribute("FontSize");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_stepNumberFontSize = iTmp;
                    }

                    Color colorTmp = new Color();
                    strTmp = stepNumComLayout.GetAttribute("FontColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_stepNumberFontColor = colorTmp;
                    }
                }

                //margin
                stepNumComLayout = pageNode.SelectSingleNode("Padding") as XmlElement;
                if (stepNumComLayout != null)
                {
                    //try read with numbers representing [left, right, top , bottom]
                    strTmp = stepNumComLayout.GetAttribute("LRBT");
                    // The four space-separated numbers go to x, y, z, w in order. For example "1 2
                    // 3 4" gives x = 1, y = 2, z = 3, w = 4. A non-empty value that splits into
                    // anything other than four pieces is ignored, and the Horizontal/Vertical form
                    // is not tried then.
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        string[] marginValuesStr = strTmp.Split(' ');
                        if (marginValuesStr.Length == 4)
                        {
                            m_stepNumberPaddingInMili.x = float.Parse(marginValuesStr[0]);
                            m_stepNumberPaddingInMili.y = float.Parse(marginValuesStr[1]);
                            m_stepNumberPaddingInMili.z = float.Parse(marginValuesStr[2]);
                            m_stepNumberPaddingInMili.w = float.Parse(marginValuesStr[3]);
                        }
                    }
                    else
                    {
                        //first read with H/V
                        strTmp = stepNumComLayout.GetAttribute("Horizontal");
                        float fTmp;
                        if (float.TryParse(strTmp, out fTmp))
                        {
                            m_stepNumberPaddingInMili.x = m_stepNumberPaddingInMili.y = fTmp;
                        }

                        strTmp = stepNumComLayout.GetAttribute("Vertical");
                        if (float.TryParse(strTmp, out fTmp))
                        {
                            m_stepNumberPaddingInMili.z = m_stepNumberPaddingInMili.w = fTmp;
                        }
                    }
                }
            }
        }



        //parts list
        pageNode = parentElement.SelectSingleNode("PartsList") as XmlElement;
        if (pageNode != null)
        {
            

            //---is visible
            string strTmp = pageNode.GetAttribute("IsVisible");
            bool bTmp;
            if (System.Boolean.TryParse(strTmp, out bTmp))
            {
                m_isVisiblePartsList = bTmp;
            }
            // The Colors, PartSize, PartCount, Padding and Spacing children are read only when the
            // parts list is visible, matching what WriteToXML writes.
            if (IsVisiblePartsList)
            {
                //colors
                XmlElement stepNumComLayout = pageNode.SelectSingleNode("Colors") as XmlElement;
                if (stepNumComLayout != null)
                {
                    
                    strTmp = stepNumComLayout.GetAttribute("IsUseBgColor");
                    if (System.Boolean.TryParse(strTmp, out bTmp))
                    {
                        m_isPartsListUseBackground = bTmp;
                    }
                    // Checks the flag just read, or the default true, before reading BgColor, so a
                    // hidden background keeps the default color.
                    if (IsPartsListUseBgColor)
                    {
                        Color colorTmp = new Color();
                        strTmp = stepNumComLayout.GetAttribute("BgColor");
                        if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                        {
                            m_partsListBgColor = colorTmp;
                        }
                    }

                    strTmp = stepNumComLayout.GetAttribute("IsUseBorder");
                    if (System.Boolean.TryParse(strTmp, out bTmp))
                    {
                        m_isPartsListUseBorder = bTmp;
                    }
                    // Border color and thickness need the border on; BorderRadius, read after this
                    // block, does not.
                    if (IsPartsListUseBorder)
                    {
                        Color colorTmp = new Color();
                        strTmp = stepNumComLayout.GetAttribute("BorderColor");
                        if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                        {
                            m_partsListBorderColor = colorTmp;
                        }

                        int iTmp;
                        strTmp = stepNumComLayout.GetAttribute("BorderThickness");
                        if (System.Int32.TryParse(strTmp, out iTmp))
                        {
                            m_partsListBorderThickness = iTmp;
                        }
                    }

                    int iTmp2;
                    strTmp = stepNumComLayout.GetAttribute("BorderRadius");
                    if (System.Int32.TryParse(strTmp, out iTmp2))
                    {
                        m_partsListBorderRadius = iTmp2;
                    }
                }

                //part size
                stepNumComLayout = pageNode.SelectSingleNode("PartSize") as XmlElement;
                if (stepNumComLayout != null)
                {
                    float fTmp;

                    // Stored directly in the field without the 0.1 floor that the
                    // PartsListPartScale setter enforces.
                    strTmp = stepNumComLayout.GetAttribute("Scale");
                    if (System.Single.TryParse(strTmp, out fTmp))
                    {
                        m_partsListPartScale = fTmp;
                    }
                }

                //part count text
                stepNumComLayout = pageNode.SelectSingleNode("PartCount") as XmlElement;
                if (stepNumComLayout != null)
                {
                    strTmp = stepNumComLayout.GetAttribute("FontFamily");

                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        m_partsListFontFamily = strTmp;
                    }

                    strTmp = stepNumComLayout.GetAttribute("FontStyle");
                    try
                    {
                        m_partsListFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                    }
                    catch
                    {
                        m_partsListFontStyle = FontStyle.Normal;
                    }

                    int iTmp;
                    strTmp = stepNumComLayout.GetAttribute("FontSize");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_partsListFontSize = iTmp;
                    }

                    Color colorTmp = new Color();
                    strTmp = stepNumComLayout.GetAttribute("FontColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_partsListFontColor = colorTmp;
                    }

                    // FontOffset works like SlotSpacing: exactly two space-separated numbers, or
                    // the attribute is ignored. float.Parse throws on text that is not a number.
                    strTmp = stepNumComLayout.GetAttribute("FontOffset");
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        string[] marginValuesStr = strTmp.Split(' ');
                        if (marginValuesStr.Length == 2)
                        {
                            m_partsListFontOffsetInMili.x = float.Parse(marginValuesStr[0]);
                            m_partsListFontOffsetInMili.y = float.Parse(marginValuesStr[1]);
                        }
                    }
                }

                //part item padding
                stepNumComLayout = pageNode.SelectSingleNode("Padding") as XmlElement;
                if (stepNumComLayout != null)
                {
                    //try read with numbers representing [left, right, top , bottom]
                    strTmp = stepNumComLayout.GetAttribute("LRBT");
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        string[] marginValuesStr = strTmp.Split(' ');
                        if (marginValuesStr.Length == 4)
                        {
                            m_partsListPaddingInMili.x = float.Parse(marginValuesStr[0]);
                            m_partsListPaddingInMili.y = float.Parse(marginValuesStr[1]); 
                            m_partsListPaddingInMili.z = float.Parse(marginValuesStr[2]);
                            m_partsListPaddingInMili.w = float.Parse(marginValuesStr[3]);
                        }
                    }
                    else
                    {
                        //first read with H/V
                        strTmp = stepNumComLayout.GetAttribute("Horizontal");
                        float fTmp;
                        if (float.TryParse(strTmp, out fTmp))
                        {
                            // Only the parts list halves the older form. Horizontal 5 sets x and y
                            // to 2.5, and Vertical 4 sets z and w to 2.
                            m_partsListPaddingInMili.x = m_partsListPaddingInMili.y = fTmp / 2;
                        }

                        strTmp = stepNumComLayout.GetAttribute("Vertical");
                        if (float.TryParse(strTmp, out fTmp))
                        {
                            m_partsListPaddingInMili.z = m_partsListPaddingInMili.w = fTmp / 2;
                        }
                    }
                }

                //spacing
                stepNumComLayout = pageNode.SelectSingleNode("Spacing") as XmlElement;
                // Horizontal and Vertical are parsed on their own, so a Spacing element with only
                // one of them changes only that axis.
                if (stepNumComLayout != null)
                {
                    float fTmp;
                    strTmp = stepNumComLayout.GetAttribute("Horizontal");
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_partsListSpacingInMili.x = fTmp;
                    }

                    strTmp = stepNumComLayout.GetAttribute("Vertical");
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_partsListSpacingInMili.y = fTmp;
                    }
                }
            }
        }

        //highlight new part
        pageNode = parentElement.SelectSingleNode("NewPartHighlight") as XmlElement;
        // A missing NewPartHighlight element, or one without a Highlight child, leaves the
        // highlight initializers as they are.
        XmlElement highlightNode = pageNode != null ? pageNode.SelectSingleNode("Highlight") as XmlElement : null;
        if (highlightNode != null)
        {
            string strTmpHi = highlightNode.GetAttribute("IsUseHighlight");
            bool bTmpHi;
            if (System.Boolean.TryParse(strTmpHi, out bTmpHi))
            {
                m_isHighlightNewPart = bTmpHi;
            }
            if (IsHighlightNewPart)
            {
                strTmpHi = highlightNode.GetAttribute("Thickness");
                int iTmpHi;
                // A missing or non-numeric Thickness falls back to 1, not to the field initializer
                // of 2.
                if (!System.Int32.TryParse(strTmpHi, out iTmpHi))
                {
                    iTmpHi = 1;
                }
                m_highlightNewPartThickness = iTmpHi;

                strTmpHi = highlightNode.GetAttribute("Color");
                Color colorTmp = new Color();
                if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmpHi, ref colorTmp))
                {
                    m_highlightNewPartColor = colorTmp;
                }
            }
        }

        //submodel preview
        pageNode = parentElement.SelectSingleNode("SubModelPreview") as XmlElement;
        if (pageNode != null)
        {
            string strTmp = pageNode.GetAttribute("IsVisible");
            bool bTmp;
            if (System.Boolean.TryParse(strTmp, out bTmp))
            {
                m_isVisibleSubmodelPreview = bTmp;
            }
            
            // Colors, Multiplier and Padding are read only for a visible submodel preview.
            if (IsVisibleSubmodelPreview)
            {
                //colors
                XmlElement stepNumComLayout = pageNode.SelectSingleNode("Colors") as XmlElement;
                if (stepNumComLayout != null)
                {
                    strTmp = stepNumComLayout.GetAttribute("IsUseBgColor");
                    if (System.Boolean.TryParse(strTmp, out bTmp))
                    {
                        m_isSubmodelPreviewUseBackground = bTmp;
                    }
                    if (IsSubmodelPreviewUseBgColor)
                    {
                        Color colorTmp = new Color();
                        strTmp = stepNumComLayout.GetAttribute("BgColor");
                        if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                        {
                            m_submodelPreviewBgColor = colorTmp;
                        }
                    }

                    strTmp = stepNumComLayout.GetAttribute("IsUseBorder");
                    if (System.Boolean.TryParse(strTmp, out bTmp))
                    {
                        m_isSubmodelPreviewUseBorder = bTmp;
                    }
                    // IsSubmodelPreviewUseBorderColor wraps m_isSubmodelPreviewUseBorder, the flag
                    // just read from IsUseBorder, so this gates the border color and thickness.
                    if (IsSubmodelPreviewUseBorderColor)
                    {
                        Color colorTmp = new Color();
                        strTmp = stepNumComLayout.GetAttribute("BorderColor");
                        if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                        {
                            m_submodelPreviewBorderColor = colorTmp;
                        }

                        int iTmp;
                        strTmp = stepNumComLayout.GetAttribute("BorderThickness");
                        if (System.Int32.TryParse(strTmp, out iTmp))
                        {
                            m_submodelPreviewBorderThickness = iTmp;
                        }
                    }

                    int iTmp2;
                    strTmp = stepNumComLayout.GetAttribute("BorderRadius");
                    if (System.Int32.TryParse(strTmp, out iTmp2))
                    {
                        m_submodelPreviewBorderRadius = iTmp2;
                    }
                }

                //multiplier
                stepNumComLayout = pageNode.SelectSingleNode("Multiplier") as XmlElement;
                // The Multiplier element holds the multiplier visibility and also the submodel
                // preview font. The font attributes are read even when the multiplier is hidden.
                if (stepNumComLayout != null)
                {
                    strTmp = stepNumComLayout.GetAttribute("IsVisible");
                    bool bTmp2;
                    if (System.Boolean.TryParse(strTmp, out bTmp2))
                    {
                        m_isVisibleSubmodelPreviewMultiplier = bTmp2;
                    }

                    strTmp = stepNumComLayout.GetAttribute("FontFamily");

                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        m_submodelPreviewFontFamily = strTmp;
                    }
                    strTmp = stepNumComLayout.GetAttribute("FontStyle");
                    try
                    {
                        m_submodelPreviewFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                    }
                    catch
                    {
                        m_submodelPreviewFontStyle = FontStyle.Normal;
                    }

                    int iTmp;
                    strTmp = stepNumComLayout.GetAttribute("FontSize");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_submodelPreviewFontSize = iTmp;
                    }

                    Color colorTmp = new Color();
                    strTmp = stepNumComLayout.GetAttribute("FontColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_submodelPreviewFontColor = colorTmp;
                    }
                }

                //submodel preview margin
                stepNumComLayout = pageNode.SelectSingleNode("Padding") as XmlElement;
                if (stepNumComLayout != null)
                {
                    //try read with numbers representing [left, right, top , bottom]
                    strTmp = stepNumComLayout.GetAttribute("LRBT");
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        string[] marginValuesStr = strTmp.Split(' ');
                        if (marginValuesStr.Length == 4)
                        {
                            m_submodelPreviewPaddingInMili.x = float.Parse(marginValuesStr[0]);
                            m_submodelPreviewPaddingInMili.y = float.Parse(marginValuesStr[1]);
                            m_submodelPreviewPaddingInMili.z = float.Parse(marginValuesStr[2]);
                            m_submodelPreviewPaddingInMili.w = float.Parse(marginValuesStr[3]);
                        }
                    }
                    else
                    {
                        //first read with H/V
                        strTmp = stepNumComLayout.GetAttribute("Horizontal");
                        float fTmp;
                        if (float.TryParse(strTmp, out fTmp))
                        {
                            // No halving here: Horizontal 3 sets x and y to 3.
                            m_submodelPreviewPaddingInMili.x = m_submodelPreviewPaddingInMili.y = fTmp;
                        }

                        strTmp = stepNumComLayout.GetAttribute("Vertical");
                        if (float.TryParse(strTmp, out fTmp))
                        {
                            m_submodelPreviewPaddingInMili.z = m_submodelPreviewPaddingInMili.w = fTmp;
                        }
                    }
                }
            }
        }

        //part size guide
        pageNode = parentElement.SelectSingleNode("SizeGuide") as XmlElement;
        // The size guide has no visibility flag, so each child that is present is read. The
        // Colors, Font, Padding and AssemblyMargin children do not depend on one another.
        if (pageNode != null)
        {
            //global colors
            XmlElement colorNode = pageNode.SelectSingleNode("Colors") as XmlElement;
            if (colorNode != null)
            {
                //---read background
                string strTmp = colorNode.GetAttribute("IsUseBgColor");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPartSizeGuideUseBackground = bTmp;
                }
                if (IsPartSizeGuideUseBgColor)
                {
                    Color colorTmp = new Color();
                    strTmp = colorNode.GetAttribute("BgColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_PartSizeGuideBgColor = colorTmp;
                    }
                }

                //---read border
                strTmp = colorNode.GetAttribute("IsUseBorder");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPartSizeGuideUseBorder = bTmp;
                }
                if (IsPartSizeGuideUseBorder)
                {
                    Color colorTmp = new Color();
                    strTmp = colorNode.GetAttribute("BorderColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_PartSizeGuideBorderColor = colorTmp;
                    }

                    int iTmp;
                    strTmp = colorNode.GetAttribute("BorderThickness");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_PartSizeGuideBorderThickness = iTmp;
                    }
                }
                
                //read radius
                int iTmp2;
                strTmp = colorNode.GetAttribute("BorderRadius");
                if (System.Int32.TryParse(strTmp, out iTmp2))
                {
                    m_PartSizeGuideBorderRadius = iTmp2;
                }
            }

            //text
            XmlElement textNode = pageNode.SelectSingleNode("Font") as XmlElement;
            if (textNode != null)
            {
                //read font
                string strTmp = textNode.GetAttribute("FontFamily");

                if (!string.IsNullOrEmpty(strTmp))
                {
                    m_PartSizeGuideFontFamily = strTmp;
                }
                strTmp = textNode.GetAttribute("FontStyle");
                try
                {
                    m_PartSizeGuideFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                }
                catch
                {
                    m_PartSizeGuideFontStyle = FontStyle.Normal;
                }

                int iTmp;
                strTmp = textNode.GetAttribute("FontSize");
                if (System.Int32.TryParse(strTmp, out iTmp))
                {
                    m_PartSizeGuideFontSize = iTmp;
                }

                Color colorTmp = new Color();
                strTmp = textNode.GetAttribute("FontColor");
                if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                {
                    m_PartSizeGuideFontColor = colorTmp;
                }
            }

            //padding
            textNode = pageNode.SelectSingleNode("Padding") as XmlElement;
            if (textNode != null)
            {
                //try read with numbers representing [left, right, top , bottom]
                string strTmp = textNode.GetAttribute("LRBT");
                if (!string.IsNullOrEmpty(strTmp))
                {
                    string[] marginValuesStr = strTmp.Split(' ');
                    if (marginValuesStr.Length == 4)
                    {
                        m_PartSizeGuidePaddingInMili.x = float.Parse(marginValuesStr[0]);
                        m_PartSizeGuidePaddingInMili.y = float.Parse(marginValuesStr[1]);
                        m_PartSizeGuidePaddingInMili.z = float.Parse(marginValuesStr[2]);
                        m_PartSizeGuidePaddingInMili.w = float.Parse(marginValuesStr[3]);
                    }
                }
                else
                {
                    //first read with H/V
                    strTmp = textNode.GetAttribute("Horizontal");
                    float fTmp;
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_PartSizeGuidePaddingInMili.x = m_PartSizeGuidePaddingInMili.y = fTmp;
                    }

                    strTmp = textNode.GetAttribute("Vertical");
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_PartSizeGuidePaddingInMili.z = m_PartSizeGuidePaddingInMili.w = fTmp;
                    }
                }
            }

            //margin
            textNode = pageNode.SelectSingleNode("AssemblyMargin") as XmlElement;
            if (textNode != null)
            {
                float fTmp;
                string strTmp = textNode.GetAttribute("Horizontal");
                if (float.TryParse(strTmp, out fTmp))
                {
                    m_PartSizeGuideAssemblyMarginInMili.x = fTmp;
                }

                strTmp = textNode.GetAttribute("Vertical");
                if (float.TryParse(strTmp, out fTmp))
                {
                    m_PartSizeGuideAssemblyMarginInMili.y = fTmp;
                }
            }

            //length indicator
            textNode = pageNode.SelectSingleNode("LengthIndicator") as XmlElement;
            if (textNode != null)
            {
                //visibility
                string strTmp = textNode.GetAttribute("IsUseIndicator");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPartSizeGuideUseLengthIndicator = bTmp;
                }
                // The length colors, border and font are read only when the indicator is on,
                // matching WriteToXML.
                if (IsPartSizeGuideUseLengthIndicator)
                {
                    //colors
                    strTmp = textNode.GetAttribute("IsUseLengthBgColor");
                    // The length background flag is read from IsUseLengthBgColor. Only when that
                    // attribute is missing or empty does it fall back to IsUseBgColor on the same
                    // element.
                    if (string.IsNullOrEmpty(strTmp))
                    {
                        strTmp = textNode.GetAttribute("IsUseBgColor");
                    }
                    if (System.Boolean.TryParse(strTmp, out bTmp))
                    {
                        m_isPartSizeGuideUseLengthBackground = bTmp;
                    }
                    if (IsPartSizeGuideUseLengthBgColor)
                    {
                        Color colorTmp = new Color();
                        strTmp = textNode.GetAttribute("BgColor");
                        if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                        {
                            m_PartSizeGuideLengthBgColor = colorTmp;
                        }
                    }

                    strTmp = textNode.GetAttribute("IsUseBorder");
                    if (System.Boolean.TryParse(strTmp, out bTmp))
                    {
                        m_isPartSizeGuideUseLengthBorder = bTmp;
                    }
                    // The length border color and thickness need the length border on. The length
                    // font attributes below are read whenever the indicator is on.
                    if (IsPartSizeGuideUseLengthBorder)
                    {
                        Color colorTmp = new Color();
                        strTmp = textNode.GetAttribute("BorderColor");
                        if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                        {
                            m_PartSizeGuideLengthBorderColor = colorTmp;
                        }

                        int iTmp;
                        strTmp = textNode.GetAttribute("BorderThickness");
                        if (System.Int32.TryParse(strTmp, out iTmp))
                        {
                            m_PartSizeGuideLengthBorderThickness = iTmp;
                        }
                    }

                    //font
                    strTmp = textNode.GetAttribute("FontFamily");

                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        m_PartSizeGuideLengthFontFamily = strTmp;
                    }

                    strTmp = textNode.GetAttribute("FontStyle");
                    try
                    {
                        m_PartSizeGuideLengthFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                    }
                    catch
                    {
                        m_PartSizeGuideLengthFontStyle = FontStyle.Normal;
                    }

                    int iTmp2;
                    strTmp = textNode.GetAttribute("FontSize");
                    if (System.Int32.TryParse(strTmp, out iTmp2))
                    {
                        m_PartSizeGuideLengthFontSize = iTmp2;
                    }

                    Color colorTmp2 = new Color();
                    strTmp = textNode.GetAttribute("FontColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp2))
                    {
                        m_PartSizeGuideLengthFontColor = colorTmp2;
                    }
                }
            }
        }

        //part color guide
        pageNode = parentElement.SelectSingleNode("ColorGuide") as XmlElement;
        // Like the size guide, the color guide has no overall visibility flag, so each child that
        // is present is read.
        if (pageNode != null)
        {
            //global colors
            XmlElement colorNode = pageNode.SelectSingleNode("Colors") as XmlElement;
            if (colorNode != null)
            {
                //---read background
                string strTmp = colorNode.GetAttribute("IsUseBgColor");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPartColorGuideUseBackground = bTmp;
                }
                if (IsPartColorGuideUseBgColor)
                {
                    Color colorTmp = new Color();
                    strTmp = colorNode.GetAttribute("BgColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_PartColorGuideBgColor = colorTmp;
                    }
                }

                //---read border
                strTmp = colorNode.GetAttribute("IsUseBorder");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isPartColorGuideUseBorder = bTmp;
                }
                if (IsPartColorGuideUseBorder)
                {
                    Color colorTmp = new Color();
                    strTmp = colorNode.GetAttribute("BorderColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_PartColorGuideBorderColor = colorTmp;
                    }

                    int iTmp;
                    strTmp = colorNode.GetAttribute("BorderThickness");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_PartColorGuideBorderThickness = iTmp;
                    }
                }

                //read radius
                int iTmp2;
                strTmp = colorNode.GetAttribute("BorderRadius");
                if (System.Int32.TryParse(strTmp, out iTmp2))
                {
                    m_PartColorGuideBorderRadius = iTmp2;
                }
            }

            //color name text
            XmlElement textNode = pageNode.SelectSingleNode("Font") as XmlElement;
            if (textNode != null)
            {
                // The color-name IsVisible flag is stored but does not gate the font attributes
                // that follow; they are read either way.
                string strTmp = textNode.GetAttribute("IsVisible");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_IsVisiblePartColorGuideColorName = bTmp;
                }

                //read font
                strTmp = textNode.GetAttribute("FontFamily");

                if (!string.IsNullOrEmpty(strTmp))
                {
                    m_PartColorGuideFontFamily = strTmp;
                }

                strTmp = textNode.GetAttribute("FontStyle");
                try
                {
                    m_PartColorGuideFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                }
                catch
                {
                    m_PartColorGuideFontStyle = FontStyle.Normal;
                }

                int iTmp;
                strTmp = textNode.GetAttribute("FontSize");
                if (System.Int32.TryParse(strTmp, out iTmp))
                {
                    m_PartColorGuideFontSize = iTmp;
                }

                Color colorTmp = new Color();
                strTmp = textNode.GetAttribute("FontColor");
                if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                {
                    m_PartColorGuideFontColor = colorTmp;
                }
            }

            //padding
            textNode = pageNode.SelectSingleNode("Padding") as XmlElement;
            if (textNode != null)
            {
                //try read with numbers representing [left, right, top , bottom]
                string strTmp = textNode.GetAttribute("LRBT");
                if (!string.IsNullOrEmpty(strTmp))
                {
                    string[] marginValuesStr = strTmp.Split(' ');
                    if (marginValuesStr.Length == 4)
                    {
                        m_PartColorGuidePaddingInMili.x = float.Parse(marginValuesStr[0]);
                        m_PartColorGuidePaddingInMili.y = float.Parse(marginValuesStr[1]);
                        m_PartColorGuidePaddingInMili.z = float.Parse(marginValuesStr[2]);
                        m_PartColorGuidePaddingInMili.w = float.Parse(marginValuesStr[3]);
                    }
                }
                else
                {
                    //first read with H/V
                    strTmp = textNode.GetAttribute("Horizontal");
                    float fTmp;
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_PartColorGuidePaddingInMili.x = m_PartColorGuidePaddingInMili.y = fTmp;
                    }

                    strTmp = textNode.GetAttribute("Vertical");
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_PartColorGuidePaddingInMili.z = m_PartColorGuidePaddingInMili.w = fTmp;
                    }
                }
            }

            //margin
            textNode = pageNode.SelectSingleNode("AssemblyMargin") as XmlElement;
            if (textNode != null)
            {
                float fTmp;
                string strTmp = textNode.GetAttribute("Horizontal");
                if (float.TryParse(strTmp, out fTmp))
                {
                    m_PartColorGuideAssemblyMarginInMili.x = fTmp;
                }

                strTmp = textNode.GetAttribute("Vertical");
                if (float.TryParse(strTmp, out fTmp))
                {
                    m_PartColorGuideAssemblyMarginInMili.y = fTmp;
                }
            }
        }
        
        //callout
        pageNode = parentElement.SelectSingleNode("CallOut") as XmlElement;
        // Colors, Divider, StepNumber, Multiplier, ArrowStyle, Padding and Margin are each
        // optional and are handled on their own.
        if (pageNode != null)
        {
            //colors
            XmlElement colorNode = pageNode.SelectSingleNode("Colors") as XmlElement;
            if (colorNode != null)
            {
                //---read background
                string strTmp = colorNode.GetAttribute("IsUseBgColor");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isCallOutUseBackground = bTmp;
                }
                if (IsCallOutUseBgColor)
                {
                    
                    Color colorTmp = new Color();
                    strTmp = colorNode.GetAttribute("BgColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_calloutBgColor = colorTmp;
                    }
                }

                //---read border
                strTmp = colorNode.GetAttribute("IsUseBorder");
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isCallOutUseBorder = bTmp;
                }
                if (IsCallOutUseBorder)
                {
                    Color colorTmp = new Color();
                    strTmp = colorNode.GetAttribute("BorderColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_calloutBorderColor = colorTmp;
                    }

                    int iTmp;
                    strTmp = colorNode.GetAttribute("BorderThickness");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_calloutBorderThickness = iTmp;
                    }

                }
                
                //read radius
                int iTmp2;
                strTmp = colorNode.GetAttribute("BorderRadius");
                if (System.Int32.TryParse(strTmp, out iTmp2))
                {
                    m_calloutBorderRadius = iTmp2;
                }
                
            }

            //divider
            XmlElement richtextNode = pageNode.SelectSingleNode("Divider") as XmlElement;
            if (richtextNode != null)
            {
                //---read background
                string strTmp = richtextNode.GetAttribute("IsVisible");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isCallOutShowDivider = bTmp;
                }
                // Divider color and thickness are read only while the divider is shown; a hidden
                // divider keeps the default or initializer values.
                if (IsCallOutShowDivider)
                {
                    Color colorTmp = new Color();
                    strTmp = richtextNode.GetAttribute("DividerColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_calloutDividerColor = colorTmp;
                    }

                    int iTmp;
                    strTmp = richtextNode.GetAttribute("DividerThickness");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_calloutDividerThickness = iTmp;
                    }

                }
            }

            //font
            XmlElement stepNumComLayout = pageNode.SelectSingleNode("StepNumber") as XmlElement;
            // The callout font is stored in a child named StepNumber under CallOut, the same name
            // WriteToXML uses.
            if (stepNumComLayout != null)
            {
                string strTmp = stepNumComLayout.GetAttribute("FontFamily");

                if (!string.IsNullOrEmpty(strTmp))
                {
                    m_callOutFontFamily = strTmp;
                }

                strTmp = stepNumComLayout.GetAttribute("FontStyle");
                try
                {
                    m_callOutFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                }
                catch
                {
                    m_callOutFontStyle = FontStyle.Normal;
                }

                int iTmp;
                strTmp = stepNumComLayout.GetAttribute("FontSize");
                if (System.Int32.TryParse(strTmp, out iTmp))
                {
                    m_callOutFontSize = iTmp;
                }

                Color colorTmp = new Color();
                strTmp = stepNumComLayout.GetAttribute("FontColor");
                if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                {
                    m_callOutFontColor = colorTmp;
                }
            }

            //multiplier
            stepNumComLayout = pageNode.SelectSingleNode("Multiplier") as XmlElement;
            if (stepNumComLayout != null)
            {
                string strTmp = stepNumComLayout.GetAttribute("IsVisible");
                bool bTmp;
                if (System.Boolean.TryParse(strTmp, out bTmp))
                {
                    m_isVisibleCallOutMultiplier = bTmp;
                }

                // The multiplier font is read only when the callout multiplier is visible, unlike
                // the submodel Multiplier element, where the font is read either way.
                if(IsVisibleCallOutMultiplier)
                {
                    strTmp = stepNumComLayout.GetAttribute("FontFamily");

                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        m_callOutMultiplierFontFamily = strTmp;
                    }

                    strTmp = stepNumComLayout.GetAttribute("FontStyle");
                    try
                    {
                        m_callOutMultiplierFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strTmp);
                    }
                    catch
                    {
                        m_callOutMultiplierFontStyle = FontStyle.Normal;
                    }

                    int iTmp;
                    strTmp = stepNumComLayout.GetAttribute("FontSize");
                    if (System.Int32.TryParse(strTmp, out iTmp))
                    {
                        m_callOutMultiplierFontSize = iTmp;
                    }

                    Color colorTmp = new Color();
                    strTmp = stepNumComLayout.GetAttribute("FontColor");
                    if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                    {
                        m_callOutMultiplierFontColor = colorTmp;
                    }
                }
            }
            
            //arrow
            XmlElement arrowNode = pageNode.SelectSingleNode("ArrowStyle") as XmlElement;
            if (arrowNode != null)
            {
                //read style
                string strTmp = arrowNode.GetAttribute("Style");
                try
                {
                    // An empty or unknown Style throws in Enum.Parse and resets the arrow to
                    // defaultCalloutArrowStyle, even if an earlier value had been set.
                    m_calloutArrowStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), strTmp);
                }
                catch
                {
                    m_calloutArrowStyle = defaultCalloutArrowStyle;
                }

                int iTmp;
                strTmp = arrowNode.GetAttribute("Thickness");
                if (System.Int32.TryParse(strTmp, out iTmp))
                {
                    m_calloutArrowThickness = iTmp;
                }

                Color colorTmp = new Color();
                strTmp = arrowNode.GetAttribute("Color");
                if (Studio.Application.Utility.StudioColorUtility.TryParseStringToColor(strTmp, ref colorTmp))
                {
                    m_CalloutArrowColor = colorTmp;
                }
            }

            //padding
            arrowNode = pageNode.SelectSingleNode("Padding") as XmlElement;
            if (arrowNode != null)
            {
                //try read with numbers representing [left, right, top , bottom]
                string strTmp = arrowNode.GetAttribute("LRBT");
                if (!string.IsNullOrEmpty(strTmp))
                {
                    string[] marginValuesStr = strTmp.Split(' ');
                    if (marginValuesStr.Length == 4)
                    {
                        m_calloutPaddingInMili.x = float.Parse(marginValuesStr[0]);
                        m_calloutPaddingInMili.y = float.Parse(marginValuesStr[1]);
                        m_calloutPaddingInMili.z = float.Parse(marginValuesStr[2]);
                        m_calloutPaddingInMili.w = float.Parse(marginValuesStr[3]);
                    }
                }
                else
                {
                    //first read with H/V
                    strTmp = arrowNode.GetAttribute("Horizontal");
                    float fTmp;
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_calloutPaddingInMili.x = m_calloutPaddingInMili.y = fTmp;
                    }

                    strTmp = arrowNode.GetAttribute("Vertical");
                    if (float.TryParse(strTmp, out fTmp))
                    {
                        m_calloutPaddingInMili.z = m_calloutPaddingInMili.w = fTmp;
                    }
                }
            }

            //margin
            arrowNode = pageNode.SelectSingleNode("Margin") as XmlElement;
            if (arrowNode != null)
            {
                float fTmp;
                string strTmp = arrowNode.GetAttribute("Horizontal");
                if (float.TryParse(strTmp, out fTmp))
                {
                    m_calloutMarginInMili.x = fTmp;
                }

                strTmp = arrowNode.GetAttribute("Vertical");
                if (float.TryParse(strTmp, out fTmp))
                {
                    m_calloutMarginInMili.y = fTmp;
                }
            }
        }
        
    }

    /// <summary>
    /// Called at the start of WriteToXML. A modified style is saved as an unnamed style with the
    /// name "(Unknown)" and an empty ID. The change goes through the ID and Name setters, so
    /// style-name listeners run, and it stays on the object after saving. IsModified itself is left
    /// unchanged.
    /// </summary>
    private void UpdateStyleNameToSave()
    {
        if(IsModified)
        {
            Name = INS_STYLEDATA_STYLE_NAME_TEMP;
            ID = ""; 
        }
    }

    #endregion

    #region Properties
    /// <summary>
    /// Only a real change stores the value and runs onChanged, so setting false on a new instance
    /// does nothing.
    /// </summary>
    public bool IsModified
    {
        get
        {
            return m_IsModified;
        }
        set
        {
            if (m_IsModified != value)
            {
                m_IsModified = value;
                NotifyChanged();
            }
        }
    }
    public string ID
    {
        get
        {
            return m_id;
        }
        set
        {
            // Calls Equals on the current id, which relies on m_id never being null.
            if (!m_id.Equals(value))
            {
                m_id = value;
                NotifyChangedStyleName();
            }
        }
    }
    public string Name
    {
        get
        {
            return m_name;
        }
        set
        {
            if (!m_name.Equals(value))
            {
                m_name = value;
                NotifyChangedStyleName();
            }
        }
    }
    public Ins_StyleHelper.LengthUnitT PaddingUnit
    {
        get
        {
            return m_paddingUnit;
        }
        set
        {
            if (m_paddingUnit != value)
            {
                m_paddingUnit = value;
                NotifyChangedPaddingUnit();
            }
        }
    }
    public bool IsPageUseBgColor
    {
        get
        {
            return m_isPageUseBgColor;
        }
        set
        {
            if (m_isPageUseBgColor != value)
            {
                m_isPageUseBgColor = value;
                NotifyChangedPageBackground();
            }
        }
    }
    /// <summary>
    /// The getter returns white whenever the page background is off, while the setter still stores
    /// the color. For example, setting red with IsPageUseBgColor false stores red but reads back
    /// white until the flag is turned on.
    /// </summary>
    public Color PageBgColor
    {
        get
        {
            if (IsPageUseBgColor)
            {
                return m_pageBgColor;
            }
            else
            {
                return Color.white;
            }
        }
        set
        {
            if (m_pageBgColor != value)
            {
                m_pageBgColor = value;
                NotifyChangedPageBackground();
            }
        }
    }
    /// <summary>
    /// A plain auto-property: setting it fires no notification. WriteToExternalXML swaps it for
    /// "bg.png" for the length of one write and then restores it.
    /// </summary>
    public string PageBgImageId { get; set; }

    /// <summary>
    /// Raised from NotifyChangedPageBackground, so any page background, border, separator or
    /// spacing change raises it, not only new image bytes.
    /// </summary>
    public event System.Action ImageDataChanged;

    public byte[] PageBgImageData
    {
        get { return _pageBgImageData; }
        set
        {
            // Array != compares references, so assigning a different array with the same bytes
            // still notifies, while changing the contents of the current array in place does not.
            if (_pageBgImageData != value)
            {
                _pageBgImageData = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public Ins_ImageDisplayT PageBgImageDisplayType
    {
        get
        {
            return m_pageBgImageDisplayType;
        }
        set
        {
            if (m_pageBgImageDisplayType != value)
            {
                m_pageBgImageDisplayType = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public float PageBgImageScale
    {
        get
        {
            return m_pageBgImageScale;
        }
        set
        {
            if (m_pageBgImageScale != value)
            {
                m_pageBgImageScale = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public bool IsPageUseBorder
    {
        get
        {
            return m_isPageUseBorder;
        }
        set
        {
            if (m_isPageUseBorder != value)
            {
                m_isPageUseBorder = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public Color PageBorderColor
    {
        get
        {
            return m_pageBorderColor;
        }
        set
        {
            if (m_pageBorderColor != value)
            {
                m_pageBorderColor = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public int PageBorderThickness
    {
        get
        {
            return m_pageBorderThickness;
        }
        set
        {
            if (m_pageBorderThickness != value)
            {
                m_pageBorderThickness = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public int PageBorderRadius
    {
        get
        {
            return m_pageBorderRadius;
        }
        set
        {
            if (m_pageBorderRadius != value)
            {
                m_pageBorderRadius = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public bool IsPageUseLineSeparator_Columns
    {
        get
        {
            return m_isPageUseLineSeparator_Columns;
        }
        set
        {
            if (m_isPageUseLineSeparator_Columns != value)
            {
                m_isPageUseLineSeparator_Columns = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public bool IsPageUseLineSeparator_Rows
    {
        get
        {
            return m_isPageUseLineSeparator_Rows;
        }
        set
        {
            if (m_isPageUseLineSeparator_Rows != value)
            {
                m_isPageUseLineSeparator_Rows = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public Color PageLineSeparatorColor
    {
        get
        {
            return m_pageLineSepratorColor;
        }
        set
        {
            if (m_pageLineSepratorColor != value)
            {
                m_pageLineSepratorColor = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public int PageLineSeparatorThickness
    {
        get
        {
            return m_pageLineSeparatorThickness;
        }
        set
        {
            if (m_pageLineSeparatorThickness != value)
            {
                m_pageLineSeparatorThickness = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public Vector2 PageSlotSpacingInMili
    {
        get
        {
            return m_pageSlotSpacingInMili;
        }
        set
        {
            if (m_pageSlotSpacingInMili != value)
            {
                m_pageSlotSpacingInMili = value;
                NotifyChangedPageBackground();
            }
        }
    }
    public Ins_StepItem_LayoutData StepItemLayoutData
    {
        get
        {
            return m_stepItemLayoutData;
        }
        set
        {
            // Compares with the != operator of Ins_StepItem_LayoutData, and a change runs only the
            // step layout list.
            if (m_stepItemLayoutData != value)
            {
                m_stepItemLayoutData = value;
                NotifyStepLayoutChanged();
            }
        }
    }
    public bool IsVisibleStepNumber
    {
        get
        {
            return m_isVisibleStepNumber;
        }
        set
        {
            if (m_isVisibleStepNumber != value)
            {
                m_isVisibleStepNumber = value;
                NotifyChangedStepNumber();
            }
        }
    }
    public int StepNumberFontSize
    {
        get
        {
            return m_stepNumberFontSize;
        }
        set
        {
            if (m_stepNumberFontSize != value)
            {
                m_stepNumberFontSize = value;
                NotifyChangedStepNumber();
            }
        }
    }
    public Color StepNumberFontColor
    {
        get
        {
            return m_stepNumberFontColor;
        }
        set
        {
            if (m_stepNumberFontColor != value)
            {
                m_stepNumberFontColor = value;
                NotifyChangedStepNumber();
            }
        }
    }
    public string StepNumberFontFamily
    {
        get
        {
            return m_stepNumberFontFamily;
        }
        set
        {
            if (m_stepNumberFontFamily != value)
            {
                m_stepNumberFontFamily = value;
                NotifyChangedStepNumber();
            }
        }
    }
    public FontStyle StepNumberFontStyle
    {
        get
        {
            return m_stepNumberFontStyle;
        }
        set
        {
            if (m_stepNumberFontStyle != value)
            {
                m_stepNumberFontStyle = value;
                NotifyChangedStepNumber();
            }
        }
    }
    public Vector4 StepNumberPaddingInMili
    {
        get
        {
            return m_stepNumberPaddingInMili;
        }
        set
        {
            if (m_stepNumberPaddingInMili != value)
            {
                m_stepNumberPaddingInMili = value;
                NotifyChangedStepNumber();
                // Runs two lists: the step number list for its own display and the step layout
                // list, because the padding changes the step layout.
                NotifyStepLayoutChanged();//need to update layout as step number's space is resevered in layout
            }
        }
    }
    public bool IsVisiblePartsList
    {
        get
        {
            return m_isVisiblePartsList;
        }
        set
        {
            if (m_isVisiblePartsList != value)
            {
                m_isVisiblePartsList = value;
                NotifyChangedPartList(true);//this change can affect the layout, so it is a style change
            }
        }
    }
    //0.0001f scale can cause part disappear
    public float PartsListPartScale
    {
        get
        {
            return m_partsListPartScale;
        }
        set
        {
            if (m_partsListPartScale != value)
            {
                m_partsListPartScale = value;
                // The new value is stored first and then raised to 0.1 if below it. For example,
                // setting 0.05 stores 0.1. The comparison is made before the clamp, so setting
                // 0.05 when the scale is already 0.1 still notifies.
                if (m_partsListPartScale < 0.1f)
                {
                    m_partsListPartScale = 0.1f;
                }
                NotifyChangedPartList(false);//this change does not affect the layout, so it is not a style change
            }
        }
    }

    public bool IsPartsListUseBgColor
    {
        get
        {
            return m_isPartsListUseBackground;
        }
        set
        {
            if (m_isPartsListUseBackground != value)
            {
                m_isPartsListUseBackground = value;
                NotifyChangedPartList(true);//this change can affect the layout, so it is a style change
            }
        }
    }
    public bool IsPartsListUseBorder
    {
        get
        {
            return m_isPartsListUseBorder;
        }
        set
        {
            if (m_isPartsListUseBorder != value)
            {
                m_isPartsListUseBorder = value;
                NotifyChangedPartList(true);
            }
        }
    }
    public Color PartsListBgColor
    {
        get
        {
            return m_partsListBgColor;
        }
        set
        {
            if (m_partsListBgColor != value)
            {
                m_partsListBgColor = value;
                NotifyChangedPartList(true);
            }
        }
    }
    public int PartsListBorderThickness
    {
        get
        {
            return m_partsListBorderThickness;
        }
        set
        {
            if (m_partsListBorderThickness != value)
            {
                m_partsListBorderThickness = value;
                NotifyChangedPartList(true);
            }
        }
    }
    public Color PartsListBorderColor
    {
        get
        {
            return m_partsListBorderColor;
        }
        set
        {
            if (m_partsListBorderColor != value)
            {
                m_partsListBorderColor = value;
                NotifyChangedPartList(true);
            }
        }
    }
    public int PartsListBorderRadius
    {
        get
        {
            return m_partsListBorderRadius;
        }
        set
        {
            if (m_partsListBorderRadius != value)
            {
                m_partsListBorderRadius = value;
                NotifyChangedPartList(true);
            }
        }
    }
    public int PartsListFontSize
    {
        get
        {
            return m_partsListFontSize;
        }
        set
        {
            if (m_partsListFontSize != value)
            {
                m_partsListFontSize = value;
                NotifyChangedPartList(true);//both font size and binding scale can affect layout
            }
        }
    }
    public Color PartsListFontColor
    {
        get
        {
            return m_partsListFontColor;
        }
        set
        {
            if (m_partsListFontColor != value)
            {
                m_partsListFontColor = value;
                NotifyChangedPartList(true);
            }
        }
    }
    public string PartsListFontFamily
    {
        get
        {
            return m_partsListFontFamily;
        }
        set
        {
            if (m_partsListFontFamily != value)
            {
                m_partsListFontFamily = value;
                NotifyChangedPartList(true);//both font family and binding scale can affect layout
            }
        }
    }
    public FontStyle PartsListFontStyle
    {
        get
        {
            return m_partsListFontStyle;
        }
        set
        {
            if (m_partsListFontStyle != value)
            {
                m_partsListFontStyle = value;
                NotifyChangedPartList(true);//both font family and binding scale can affect layout
            }
        }
    }
    public Vector2 PartsListFontOffsetInMili
    {
        get
        {
            return m_partsListFontOffsetInMili;
        }
        set
        {
            if (m_partsListFontOffsetInMili != value)
            {
                m_partsListFontOffsetInMili = value;
                // Runs both the non-style parts list list and the step layout list.
                NotifyChangedPartList(false);//font offset does not affect layout, so it is not a style change
                NotifyStepLayoutChanged();
            }
        }
    }
    public Vector4 PartsListPaddingInMili
    {
        get
        {
            return m_partsListPaddingInMili;
        }
        set
        {
            if (m_partsListPaddingInMili != value)
            {
                m_partsListPaddingInMili = value;
                NotifyChangedPartList(false);
                NotifyStepLayoutChanged();//need to update layout as padding changed
            }
        }
    }
    public Vector2 PartsListSpacingInMili
    {
        get
        {
            return m_partsListSpacingInMili;
        }
        set
        {
            if (m_partsListSpacingInMili != value)
            {
                m_partsListSpacingInMili = value;
                NotifyChangedPartList(false);
                NotifyStepLayoutChanged();//need to update layout as spacing changed
            }
        }
    }
    public bool IsHighlightNewPart
    {
        get
        {
            return m_isHighlightNewPart;
        }
        set
        {
            if (m_isHighlightNewPart != value)
            {
                m_isHighlightNewPart = value;
                // All three highlight setters report through the step preview list only.
                NotifyChangedStepPreview();
            }
        }
    }
    public Color HighlightNewPartColor
    {
        get
        {
            return m_highlightNewPartColor;
        }
        set
        {
            if (m_highlightNewPartColor != value)
            {
                m_highlightNewPartColor = value;
                NotifyChangedStepPreview();
            }
        }
    }
    
    public int HighlightNewPartThickness
    {
        get
        {
            return m_highlightNewPartThickness;
        }
        set
        {
            if (m_highlightNewPartThickness != value)
            {
                m_highlightNewPartThickness = value;
                NotifyChangedStepPreview();
            }
        }
    }
    
    
    public bool IsVisibleSubmodelPreview
    {
        get
        {
            return m_isVisibleSubmodelPreview;
        }
        set
        {
            if (m_isVisibleSubmodelPreview != value)
            {
                m_isVisibleSubmodelPreview = value;
                // Every submodel preview setter passes true, so all of them run
                // onChangedSubModelStyle.
                NotifyChangedSubModel(true);
            }
        }
    }
    public bool IsVisibleSubmodelPreviewMultiplier
    {
        get
        {
            return m_isVisibleSubmodelPreviewMultiplier;
        }
        set
        {
            if (m_isVisibleSubmodelPreviewMultiplier != value)
            {
                m_isVisibleSubmodelPreviewMultiplier = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public bool IsSubmodelPreviewUseBgColor
    {
        get
        {
            return m_isSubmodelPreviewUseBackground;
        }
        set
        {
            if (m_isSubmodelPreviewUseBackground != value)
            {
                m_isSubmodelPreviewUseBackground = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public bool IsSubmodelPreviewUseBorderColor
    {
        get
        {
            return m_isSubmodelPreviewUseBorder;
        }
        set
        {
            if (m_isSubmodelPreviewUseBorder != value)
            {
                m_isSubmodelPreviewUseBorder = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public Color SubmodelPreviewBgColor
    {
        get
        {
            return m_submodelPreviewBgColor;
        }
        set
        {
            if (m_submodelPreviewBgColor != value)
            {
                m_submodelPreviewBgColor = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public int SubmodelPreviewBorderThickness
    {
        get
        {
            return m_submodelPreviewBorderThickness;
        }
        set
        {
            if (m_submodelPreviewBorderThickness != value)
            {
                m_submodelPreviewBorderThickness = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public Color SubmodelPreviewBorderColor
    {
        get
        {
            return m_submodelPreviewBorderColor;
        }
        set
        {
            if (m_submodelPreviewBorderColor != value)
            {
                m_submodelPreviewBorderColor = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public int SubmodelPreviewBorderRadius
    {
        get
        {
            return m_submodelPreviewBorderRadius;
        }
        set
        {
            if (m_submodelPreviewBorderRadius != value)
            {
                m_submodelPreviewBorderRadius = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public int SubModelPreviewFontSize
    {
        get
        {
            return m_submodelPreviewFontSize;
        }
        set
        {
            if (m_submodelPreviewFontSize != value)
            {
                m_submodelPreviewFontSize = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public Color SubModelPreviewFontColor
    {
        get
        {
            return m_submodelPreviewFontColor;
        }
        set
        {
            if (m_submodelPreviewFontColor != value)
            {
                m_submodelPreviewFontColor = value;
                NotifyChangedSubModel(true);
            }
        }
    }
    public string SubModelPreviewFontFamily
    {
        get
        {
            return m_submodelPreviewFontFamily;
        }
        set
        {
            if (m_submodelPreviewFontFamily != value)
            {
                m_submodelPreviewFontFamily = value;
                NotifyChangedSubModel(true);//changing font can affect the modual width
            }
        }
    }
    public FontStyle SubModelPreviewFontStyle
    {
        get
        {
            return m_submodelPreviewFontStyle;
        }
        set
        {
            if (m_submodelPreviewFontStyle != value)
            {
                m_submodelPreviewFontStyle = value;
                NotifyChangedSubModel(true);//changing font can affect the modual width
            }
        }
    }
    public Vector4 SubmodelPreviewPaddingInMili
    {
        get
        {
            return m_submodelPreviewPaddingInMili;
        }
        set
        {
            if (m_submodelPreviewPaddingInMili != value)
            {
                m_submodelPreviewPaddingInMili = value;
                NotifyChangedSubModel(true);//changing padding can affect the modual width
            }
        }
    }

    public bool IsSubmodelCalloutAsRows
    {
        get
        {
            return m_isSubmodelCalloutAsRows;
        }
        set
        {
            if (m_isSubmodelCalloutAsRows != value)
            {
                m_isSubmodelCalloutAsRows = value;
                // This flag belongs to the submodel but reports through the callout style list.
                NotifyChangedCallout(true);
            }
        }
    }

    public Ins_StyleHelper.ArrowStyleT CalloutArrowStyle
    {
        get
        {
            return m_calloutArrowStyle;
        }
        set
        {
            if (m_calloutArrowStyle != value)
            {
                m_calloutArrowStyle = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public int CalloutArrowThickness
    {
        get
        {
            return m_calloutArrowThickness;
        }
        set
        {
            if (m_calloutArrowThickness != value)
            {
                m_calloutArrowThickness = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public Color CalloutArrowColor
    {
        get
        {
            return m_CalloutArrowColor;
        }
        set
        {
            if (m_CalloutArrowColor != value)
            {
                m_CalloutArrowColor = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public bool IsCallOutUseBgColor
    {
        get
        {
            return m_isCallOutUseBackground;
        }
        set
        {
            if (m_isCallOutUseBackground != value)
            {
                m_isCallOutUseBackground = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public bool IsCallOutShowDivider
    {
        get
        {
            return m_isCallOutShowDivider;
        }
        set
        {
            if (m_isCallOutShowDivider != value)
            {
                m_isCallOutShowDivider = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public bool IsCallOutUseBorder
    {
        get
        {
            return m_isCallOutUseBorder;
        }
        set
        {
            if (m_isCallOutUseBorder != value)
            {
                m_isCallOutUseBorder = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public Color CalloutBgColor
    {
        get
        {
            return m_calloutBgColor;
        }
        set
        {
            if (m_calloutBgColor != value)
            {
                m_calloutBgColor = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public int CalloutBorderThickness
    {
        get
        {
            return m_calloutBorderThickness;
        }
        set
        {
            if (m_calloutBorderThickness != value)
            {
                m_calloutBorderThickness = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public Color CalloutBorderColor
    {
        get
        {
            return m_calloutBorderColor;
        }
        set
        {
            if (m_calloutBorderColor != value)
            {
                m_calloutBorderColor = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public int CalloutBorderRadius
    {
        get
        {
            return m_calloutBorderRadius;
        }
        set
        {
            if (m_calloutBorderRadius != value)
            {
                m_calloutBorderRadius = value;
                NotifyChangedCallout(true);
            }
        }
    }

    public float CalloutItemScale
    {
        get
        {
            return m_calloutPreviewItemScale;
        }
        set
        {
            if (m_calloutPreviewItemScale != value)
            {
                m_calloutPreviewItemScale = value;
                // The only callout setter that passes false, so it runs onChangedCallout instead
                // of onChangedCalloutStyle.
                NotifyChangedCallout(false);//changing scale dont affect the layout
            }
        }
    }

    public int CalloutDividerThickness
    {
        get
        {
            return m_calloutDividerThickness;
        }
        set
        {
            if (m_calloutDividerThickness != value)
            {
                m_calloutDividerThickness = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public Color CalloutDividerColor
    {
        get
        {
            return m_calloutDividerColor;
        }
        set
        {
            if (m_calloutDividerColor != value)
            {
                m_calloutDividerColor = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public int CallOutFontSize
    {
        get
        {
            return m_callOutFontSize;
        }
        set
        {
            if (m_callOutFontSize != value)
            {
                m_callOutFontSize = value;
                NotifyChangedCallout(true);//changing the font will affect layout
            }
        }
    }
    public Color CallOutFontColor
    {
        get
        {
            return m_callOutFontColor;
        }
        set
        {
            if (m_callOutFontColor != value)
            {
                m_callOutFontColor = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public string CallOutFontFamily
    {
        get
        {
            return m_callOutFontFamily;
        }
        set
        {
            if (m_callOutFontFamily != value)
            {
                m_callOutFontFamily = value;
                NotifyChangedCallout(true);//changing font will affect layout
            }
        }
    }
    public FontStyle CallOutFontStyle
    {
        get
        {
            return m_callOutFontStyle;
        }
        set
        {
            if (m_callOutFontStyle != value)
            {
                m_callOutFontStyle = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public bool IsVisibleCallOutMultiplier
    {
        get
        {
            return m_isVisibleCallOutMultiplier;
        }
        set
        {
            if (m_isVisibleCallOutMultiplier != value)
            {
                m_isVisibleCallOutMultiplier = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public int CallOutMultiplierFontSize
    {
        get
        {
            return m_callOutMultiplierFontSize;
        }
        set
        {
            if (m_callOutMultiplierFontSize != value)
            {
                m_callOutMultiplierFontSize = value;
                NotifyChangedCallout(true);//changing font will affect layout
            }
        }
    }
    public Color CallOutMultiplierFontColor
    {
        get
        {
            return m_callOutMultiplierFontColor;
        }
        set
        {
            if (m_callOutMultiplierFontColor != value)
            {
                m_callOutMultiplierFontColor = value;
                NotifyChangedCallout(true);
            }
        }
    }
    public string CallOutMultiplierFontFamily
    {
        get
        {
            return m_callOutMultiplierFontFamily;
        }
        set
        {
            if (m_callOutMultiplierFontFamily != value)
            {
                m_callOutMultiplierFontFamily = value;
                NotifyChangedCallout(true);//changing font will affect layout
            }
        }
    }
    public FontStyle CallOutMultiplierFontStyle
    {
        get
        {
            return m_callOutMultiplierFontStyle;
        }
        set
        {
            if (m_callOutMultiplierFontStyle != value)
            {
                m_callOutMultiplierFontStyle = value;
                NotifyChangedCallout(true);
            }
        }
    }

    public Vector4 CalloutPaddingInMili
    {
        get
        {
            return m_calloutPaddingInMili;
        }
        set
        {
            if (m_calloutPaddingInMili != value)
            {
                m_calloutPaddingInMili = value;
                NotifyChangedCallout(true);//changing padding will affect layout
            }
        }
    }

    public Vector2 CalloutMarginInMili
    {
        get
        {
            return m_calloutMarginInMili;
        }
        set
        {
            if (m_calloutMarginInMili != value)
            {
                m_calloutMarginInMili = value;
                NotifyChangedCallout(true);//changing margin will affect layout
            }
        }
    }

    public bool IsPartSizeGuideUseBgColor
    {
        get { return m_isPartSizeGuideUseBackground; }
        set
        {
            if (m_isPartSizeGuideUseBackground != value)
            {
                m_isPartSizeGuideUseBackground = value;
                // Part size guide setters have a single list, with no split between style and
                // layout changes.
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public bool IsPartSizeGuideUseBorder
    {
        get { return m_isPartSizeGuideUseBorder; }
        set
        {
            if (m_isPartSizeGuideUseBorder != value)
            {
                m_isPartSizeGuideUseBorder = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Color PartSizeGuideBgColor
    {
        get { return m_PartSizeGuideBgColor; }
        set
        {
            if (m_PartSizeGuideBgColor != value)
            {
                m_PartSizeGuideBgColor = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public int PartSizeGuideBorderThickness
    {
        get { return m_PartSizeGuideBorderThickness; }
        set
        {
            if (m_PartSizeGuideBorderThickness != value)
            {
                m_PartSizeGuideBorderThickness = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Color PartSizeGuideBorderColor
    {
        get { return m_PartSizeGuideBorderColor; }
        set
        {
            if (m_PartSizeGuideBorderColor != value)
            {
                m_PartSizeGuideBorderColor = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public int PartSizeGuideBorderRadius
    {
        get { return m_PartSizeGuideBorderRadius; }
        set
        {
            if (m_PartSizeGuideBorderRadius != value)
            {
                m_PartSizeGuideBorderRadius = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public int PartSizeGuideFontSize
    {
        get { return m_PartSizeGuideFontSize; }
        set
        {
            if (m_PartSizeGuideFontSize != value)
            {
                m_PartSizeGuideFontSize = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Color PartSizeGuideFontColor
    {
        get { return m_PartSizeGuideFontColor; }
        set
        {
            if (m_PartSizeGuideFontColor != value)
            {
                m_PartSizeGuideFontColor = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public string PartSizeGuideFontFamily
    {
        get { return m_PartSizeGuideFontFamily; }
        set
        {
            if (m_PartSizeGuideFontFamily != value)
            {
                m_PartSizeGuideFontFamily = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public FontStyle PartSizeGuideFontStyle
    {
        get { return m_PartSizeGuideFontStyle; }
        set
        {
            if (m_PartSizeGuideFontStyle != value)
            {
                m_PartSizeGuideFontStyle = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Vector4 PartSizeGuidePaddingInMili
    {
        get { return m_PartSizeGuidePaddingInMili; }
        set
        {
            if (m_PartSizeGuidePaddingInMili != value)
            {
                m_PartSizeGuidePaddingInMili = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Vector2 PartSizeGuideAssemblyMarginInMili
    {
        get { return m_PartSizeGuideAssemblyMarginInMili; }
        set
        {
            if (m_PartSizeGuideAssemblyMarginInMili != value)
            {
                m_PartSizeGuideAssemblyMarginInMili = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public bool IsPartSizeGuideUseLengthIndicator
    {
        get { return m_isPartSizeGuideUseLengthIndicator; }
        set
        {
            if (m_isPartSizeGuideUseLengthIndicator != value)
            {
                m_isPartSizeGuideUseLengthIndicator = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public bool IsPartSizeGuideUseLengthBgColor
    {
        get { return m_isPartSizeGuideUseLengthBackground; }
        set
        {
            if (m_isPartSizeGuideUseLengthBackground != value)
            {
                m_isPartSizeGuideUseLengthBackground = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public bool IsPartSizeGuideUseLengthBorder
    {
        get { return m_isPartSizeGuideUseLengthBorder; }
        set
        {
            if (m_isPartSizeGuideUseLengthBorder != value)
            {
                m_isPartSizeGuideUseLengthBorder = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Color PartSizeGuideLengthBgColor
    {
        get { return m_PartSizeGuideLengthBgColor; }
        set
        {
            if (m_PartSizeGuideLengthBgColor != value)
            {
                m_PartSizeGuideLengthBgColor = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public int PartSizeGuideLengthBorderThickness
    {
        get { return m_PartSizeGuideLengthBorderThickness; }
        set
        {
            if (m_PartSizeGuideLengthBorderThickness != value)
            {
                m_PartSizeGuideLengthBorderThickness = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Color PartSizeGuideLengthBorderColor
    {
        get { return m_PartSizeGuideLengthBorderColor; }
        set
        {
            if (m_PartSizeGuideLengthBorderColor != value)
            {
                m_PartSizeGuideLengthBorderColor = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public int PartSizeGuideLengthFontSize
    {
        get { return m_PartSizeGuideLengthFontSize; }
        set
        {
            if (m_PartSizeGuideLengthFontSize != value)
            {
                m_PartSizeGuideLengthFontSize = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public Color PartSizeGuideLengthFontColor
    {
        get { return m_PartSizeGuideLengthFontColor; }
        set
        {
            if (m_PartSizeGuideLengthFontColor != value)
            {
                m_PartSizeGuideLengthFontColor = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public string PartSizeGuideLengthFontFamily
    {
        get { return m_PartSizeGuideLengthFontFamily; }
        set
        {
            if (m_PartSizeGuideLengthFontFamily != value)
            {
                m_PartSizeGuideLengthFontFamily = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public FontStyle PartSizeGuideLengthFontStyle
    {
        get { return m_PartSizeGuideLengthFontStyle; }
        set
        {
            if (m_PartSizeGuideLengthFontStyle != value)
            {
                m_PartSizeGuideLengthFontStyle = value;
                NotifyChangedPartSizeGuide();
            }
        }
    }

    public bool IsPartColorGuideUseBgColor
    {
        get { return m_isPartColorGuideUseBackground; }
        set
        {
            if (m_isPartColorGuideUseBackground != value)
            {
                m_isPartColorGuideUseBackground = value;
                // Every part color guide setter runs onChangedPartColorGuide.
                NotifyChangedPartColorGuide();
            }
        }
    }

    public bool IsPartColorGuideUseBorder
    {
        get { return m_isPartColorGuideUseBorder; }
        set
        {
            if (m_isPartColorGuideUseBorder != value)
            {
                m_isPartColorGuideUseBorder = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public Color PartColorGuideBgColor
    {
        get { return m_PartColorGuideBgColor; }
        set
        {
            if (m_PartColorGuideBgColor != value)
            {
                m_PartColorGuideBgColor = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public int PartColorGuideBorderThickness
    {
        get { return m_PartColorGuideBorderThickness; }
        set
        {
            if (m_PartColorGuideBorderThickness != value)
            {
                m_PartColorGuideBorderThickness = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public Color PartColorGuideBorderColor
    {
        get { return m_PartColorGuideBorderColor; }
        set
        {
            if (m_PartColorGuideBorderColor != value)
            {
                m_PartColorGuideBorderColor = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public int PartColorGuideBorderRadius
    {
        get { return m_PartColorGuideBorderRadius; }
        set
        {
            if (m_PartColorGuideBorderRadius != value)
            {
                m_PartColorGuideBorderRadius = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public bool IsVisiblePartColorGuideColorName
    {
        get { return m_IsVisiblePartColorGuideColorName; }
        set
        {
            if (m_IsVisiblePartColorGuideColorName != value)
            {
                m_IsVisiblePartColorGuideColorName = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public int PartColorGuideFontSize
    {
        get { return m_PartColorGuideFontSize; }
        set
        {
            if (m_PartColorGuideFontSize != value)
            {
                m_PartColorGuideFontSize = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public Color PartColorGuideFontColor
    {
        get { return m_PartColorGuideFontColor; }
        set
        {
            if (m_PartColorGuideFontColor != value)
            {
                m_PartColorGuideFontColor = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public string PartColorGuideFontFamily
    {
        get { return m_PartColorGuideFontFamily; }
        set
        {
            if (m_PartColorGuideFontFamily != value)
            {
                m_PartColorGuideFontFamily = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public FontStyle PartColorGuideFontStyle
    {
        get { return m_PartColorGuideFontStyle; }
        set
        {
            if (m_PartColorGuideFontStyle != value)
            {
                m_PartColorGuideFontStyle = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public Vector4 PartColorGuidePaddingInMili
    {
        get { return m_PartColorGuidePaddingInMili; }
        set
        {
            if (m_PartColorGuidePaddingInMili != value)
            {
                m_PartColorGuidePaddingInMili = value;
                NotifyChangedPartColorGuide();
            }
        }
    }

    public Vector2 PartColorGuideAssemblyMarginInMili
    {
        get { return m_PartColorGuideAssemblyMarginInMili; }
        set
        {
            if (m_PartColorGuideAssemblyMarginInMili != value)
            {
                m_PartColorGuideAssemblyMarginInMili = value;
                NotifyChangedPartColorGuide();
            }
        }
    }
    #endregion
    public static string GetDefaultStyleId()
    {
        // Joins the default name, an underscore and the version number, so with version 1 the id
        // is "Default Style_1".
        return INS_STYLEDATA_STYLE_NAME_DEFAULT + "_" + INS_STYLEDATA_STYLE_NAME_DEFAULT_VERSION;
    }

    /// <summary>
    /// Runs every section once. Part list, submodel and callout are called with false, so
    /// onChangedPartList, onChangedSubModel and onChangedCallout run, while their style lists
    /// (onChangedPartListStyle, onChangedSubModelStyle, onChangedCalloutStyle) do not.
    /// ImageDataChanged is raised through the page background call.
    /// </summary>
    public void NotifyChangedAll()
    {
        NotifyChanged();
        NotifyChangedStyleName();
        NotifyChangedPaddingUnit();
        NotifyStepLayoutChanged();
        NotifyChangedStepPreview();
        NotifyChangedPageBackground();
        NotifyChangedStepNumber();
        NotifyChangedPartList(false);
        NotifyChangedSubModel(false);
        NotifyChangedPartSizeGuide();
        NotifyChangedPartColorGuide();
        NotifyChangedCallout(false);
    }
    public void NotifyChanged()
    {
        EventDelegate.Execute(onChanged);
    }
    public void NotifyChangedStyleName()
    {
        EventDelegate.Execute(onChangedStyleName);
    }
    public void NotifyChangedPaddingUnit()
    {
        EventDelegate.Execute(onChangedPaddingUnit);
    }
    public void NotifyStepLayoutChanged()
    {
        EventDelegate.Execute(onChangedStepLayout);
    }
    public void NotifyChangedStepPreview()
    {
        EventDelegate.Execute(onChangedStepPreview);
    }
    public void NotifyChangedPageBackground()
    {
        EventDelegate.Execute(onChangedPageBackground);
        // The null-conditional call skips the event when nothing is subscribed.
        ImageDataChanged?.Invoke();
    }
    public void NotifyChangedStepNumber()
    {
        EventDelegate.Execute(onChangedStepNumber);
    }

    public void NotifyChangedPartList(bool styleOnly = true)//bool styleOnly=true means this function is called by these properties: IsVisiblePartsList,IsPartsListUseBgColor,IsPartsListUseBorder,PartsListBgColor,PartsListBorderColor,PartsListBorderThickness,PartsListFontSize,PartsListFontColor,PartsListFontFamily;  
    {                                                                                                                 //bool=false means this function is called by these properties: PartsListFontOffsetInMili,PartsListPaddingInMili,PartsListSpacingInMili,XXScale etc. 
        // true goes to onChangedPartListStyle and false to onChangedPartList, so exactly one list
        // runs on each call.
        if(styleOnly)
            EventDelegate.Execute(onChangedPartListStyle);
        else
            EventDelegate.Execute(onChangedPartList);
    }
    public void NotifyChangedSubModel(bool styleOnly=true)
    {
        // true goes to onChangedSubModelStyle and false to onChangedSubModel.
        if (styleOnly)
            EventDelegate.Execute(onChangedSubModelStyle);
        else
            EventDelegate.Execute(onChangedSubModel);
    }
    public void NotifyChangedPartSizeGuide()
    {
        EventDelegate.Execute(onChangedPartSizeGuide);
    }
    public void NotifyChangedPartColorGuide()
    {
        EventDelegate.Execute(onChangedPartColorGuide);
    }
    public void NotifyChangedCallout(bool styleOnly = true)
    {
        // true goes to onChangedCalloutStyle and false to onChangedCallout.
        if (styleOnly)
            EventDelegate.Execute(onChangedCalloutStyle);
        else
            EventDelegate.Execute(onChangedCallout);
    }

    /// <summary>
    /// Removes the extension and adds "_Images". For "styles/Blue.xml" the result is
    /// "styles/Blue_Images". The file-path constructor and WriteToExternalXML both use it, so the
    /// saved image and its later lookup find the same folder.
    /// </summary>
    public static string GetExternalStyleImageDirectory(string path)
    {
        return Path.ChangeExtension(path,null) + "_Images";
    }
    
    /// <summary>
    /// Saves a style file with its background image in a sidecar folder. Without image bytes it
    /// writes the XML only and leaves any existing folder in place.
    /// </summary>
    public void WriteToExternalXML(XmlDocument xmlDoc, XmlNode parentNode, string externalFilePath)
    {
        if (_pageBgImageData != null)
        {
            var savedPageBgImageId = PageBgImageId;
            try
            {
                string unzipDirectory = GetExternalStyleImageDirectory(externalFilePath);
                if (Directory.Exists(unzipDirectory))
                {
                    // Any existing sidecar folder is deleted with its contents first, so images
                    // left from an earlier save do not remain.
                    Directory.Delete(unzipDirectory, true);
                }
                Directory.CreateDirectory(unzipDirectory);
                // Changing the id before WriteToXML makes the saved BgImage attribute name the
                // sidecar file. The finally block restores the previous id even if writing throws.
                // BgImage is written only while IsPageUseBgColor is true, but the file is written
                // regardless.
                PageBgImageId = "bg.png";
                WriteToXML(xmlDoc, parentNode);
                // Saved under the folder as bg.png, the name the file-path constructor later finds
                // through Path.GetFileName.
                File.WriteAllBytes(Path.Combine(unzipDirectory, PageBgImageId), PageBgImageData);
            }
            finally
            {
                PageBgImageId = savedPageBgImageId;
            }
        }
        else
        {
            WriteToXML(xmlDoc, parentNode);
        }
    }
    
    /// <summary>
    /// parentNode must be an XmlElement; otherwise the cast gives null and setting the first
    /// attribute throws. UpdateStyleNameToSave runs first, so a modified style is written, and
    /// stays, with the name "(Unknown)" and an empty ID. Child elements are added to parentNode, so
    /// calling this twice on the same node produces duplicate sections.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        UpdateStyleNameToSave();

        (parentNode as XmlElement).SetAttribute("ID",this.ID);
        (parentNode as XmlElement).SetAttribute("Name",this.Name);
        (parentNode as XmlElement).SetAttribute("PaddingUnit", this.PaddingUnit.ToString());

        //page
        XmlElement pageNode = xmlDoc.CreateElement("Page");
        parentNode.AppendChild(pageNode);

        XmlElement colorNode = xmlDoc.CreateElement("Colors");
        pageNode.AppendChild(colorNode);

        colorNode.SetAttribute("IsUseBgColor", this.IsPageUseBgColor.ToString());
        if (this.IsPageUseBgColor)
        {
            // Uses the PageBgColor getter, which returns the stored color here because this branch
            // runs only while the background is on.
            colorNode.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PageBgColor));
            // The image attributes are written only when there is an image id, and only inside the
            // background branch, so a style with the background off loses its image reference on
            // save.
            if(!string.IsNullOrEmpty(PageBgImageId))
            {
                colorNode.SetAttribute("BgImage", PageBgImageId);
                colorNode.SetAttribute("BgImageDisplayT", this.PageBgImageDisplayType.ToString());
                colorNode.SetAttribute("BgImageScale", this.PageBgImageScale.ToString());
            }
        }
        colorNode.SetAttribute("IsUseBorder", this.IsPageUseBorder.ToString());
        if (this.IsPageUseBorder)
        {
            colorNode.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PageBorderColor));
            colorNode.SetAttribute("BorderThickness", this.PageBorderThickness.ToString());
        }
        colorNode.SetAttribute("BorderRadius", this.PageBorderRadius.ToString());
        colorNode.SetAttribute("IsUseLineSeparatorColumns", this.IsPageUseLineSeparator_Columns.ToString());
        colorNode.SetAttribute("IsUseLineSeparatorRows", this.IsPageUseLineSeparator_Rows.ToString());
        if (this.IsPageUseLineSeparator_Columns || this.IsPageUseLineSeparator_Rows)
        {
            colorNode.SetAttribute("LineSeperatorColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PageLineSeparatorColor));
            colorNode.SetAttribute("LineSeperatorThickness", this.PageLineSeparatorThickness.ToString());
        }

        // InitWithXml splits SlotSpacing on single spaces and expects exactly two pieces, so the
        // formatter's output must keep that shape for the value to load again.
        pageNode.SetAttribute("SlotSpacing", Ins_StyleHelper.StringFormatter.Vector2(this.PageSlotSpacingInMili));

        //new item layout
        pageNode = xmlDoc.CreateElement("StepItemLayout");
        parentNode.AppendChild(pageNode);

        // The layout object writes its own children under StepItemLayout. The reader expects a
        // StepCompLayout child there.
        m_stepItemLayoutData.WriteToXml(xmlDoc, pageNode);

        //step number
        pageNode = xmlDoc.CreateElement("StepNumber");
        parentNode.AppendChild(pageNode);

        pageNode.SetAttribute("IsVisible", this.IsVisibleStepNumber.ToString());
        // A hidden step number saves only its IsVisible flag. On loading, its font and padding
        // then keep their defaults.
        if (this.IsVisibleStepNumber)
        {
            XmlElement stepNumComLayout = xmlDoc.CreateElement("StepNumber");
            pageNode.AppendChild(stepNumComLayout);
            stepNumComLayout.SetAttribute("FontFamily", this.StepNumberFontFamily);
            stepNumComLayout.SetAttribute("FontStyle", this.StepNumberFontStyle.ToString());
            stepNumComLayout.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.StepNumberFontColor));
            stepNumComLayout.SetAttribute("FontSize", this.StepNumberFontSize.ToString());

            stepNumComLayout = xmlDoc.CreateElement("Padding");
            pageNode.AppendChild(stepNumComLayout);
            stepNumComLayout.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.StepNumberPaddingInMili));
        }

        //parts list
        pageNode = xmlDoc.CreateElement("PartsList");
        parentNode.AppendChild(pageNode);

        pageNode.SetAttribute("IsVisible", this.IsVisiblePartsList.ToString());
        // A hidden parts list saves only IsVisible, so its colors, scale, font, padding and
        // spacing go back to defaults on the next load.
        if (this.IsVisiblePartsList)
        {
            XmlElement partsListComLayout = null;

            //part color area
            partsListComLayout = xmlDoc.CreateElement("Colors");
            pageNode.AppendChild(partsListComLayout);
            partsListComLayout.SetAttribute("IsUseBgColor", this.IsPartsListUseBgColor.ToString());
            if (this.IsPartsListUseBgColor)
            {
                partsListComLayout.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartsListBgColor));  
            }
            partsListComLayout.SetAttribute("IsUseBorder", this.IsPartsListUseBorder.ToString());
            if (this.IsPartsListUseBorder)
            {
                partsListComLayout.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartsListBorderColor));
                partsListComLayout.SetAttribute("BorderThickness", this.PartsListBorderThickness.ToString());
            }
            partsListComLayout.SetAttribute("BorderRadius", this.PartsListBorderRadius.ToString());

            //part size
            partsListComLayout = xmlDoc.CreateElement("PartSize");
            pageNode.AppendChild(partsListComLayout);
            // The scale is written in its stored, clamped form; the PartSize element is read back
            // without the clamp.
            partsListComLayout.SetAttribute("Scale", this.PartsListPartScale.ToString());

            //part count text
            partsListComLayout = xmlDoc.CreateElement("PartCount");
            pageNode.AppendChild(partsListComLayout);
            partsListComLayout.SetAttribute("FontSize", this.PartsListFontSize.ToString());
            partsListComLayout.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartsListFontColor));
            partsListComLayout.SetAttribute("FontFamily", this.PartsListFontFamily);
            partsListComLayout.SetAttribute("FontStyle", this.PartsListFontStyle.ToString());
            partsListComLayout.SetAttribute("FontOffset", Ins_StyleHelper.StringFormatter.Vector2(this.PartsListFontOffsetInMili));
                
            //ItemPadding
            partsListComLayout = xmlDoc.CreateElement("Padding");
            pageNode.AppendChild(partsListComLayout);

            //margin is much harder to calculate than padding, change to padding and ignore vertical padding when necessary
            partsListComLayout.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.PartsListPaddingInMili));

            //Spacing
            partsListComLayout = xmlDoc.CreateElement("Spacing");
            pageNode.AppendChild(partsListComLayout);
            partsListComLayout.SetAttribute("Horizontal", this.PartsListSpacingInMili.x.ToString());
            partsListComLayout.SetAttribute("Vertical", this.PartsListSpacingInMili.y.ToString());
        }

        //highlight new part
        pageNode = xmlDoc.CreateElement("NewPartHighlight");
        parentNode.AppendChild(pageNode);
        XmlElement highlightNode = null;
            
        // The highlight element is always written. Thickness and color are added only while
        // highlighting is on, and on loading a missing Thickness becomes 1.
        highlightNode = xmlDoc.CreateElement("Highlight");
        pageNode.AppendChild(highlightNode);

        highlightNode.SetAttribute("IsUseHighlight", this.IsHighlightNewPart.ToString());
        if (this.IsHighlightNewPart)
        {
            //thickness
            highlightNode.SetAttribute("Thickness", this.HighlightNewPartThickness.ToString());

            //color
            highlightNode.SetAttribute("Color", Studio.Application.Utility.StudioColorUtility.ColorToString(this.HighlightNewPartColor));
        }

        //submodel preview
        pageNode = xmlDoc.CreateElement("SubModelPreview");
        parentNode.AppendChild(pageNode);

        pageNode.SetAttribute("IsVisible", this.IsVisibleSubmodelPreview.ToString());
        // Like the parts list, a hidden submodel preview saves only its IsVisible flag.
        if (this.IsVisibleSubmodelPreview)
        {
            //colors
            colorNode = xmlDoc.CreateElement("Colors");
            pageNode.AppendChild(colorNode);
            colorNode.SetAttribute("IsUseBgColor", this.IsSubmodelPreviewUseBgColor.ToString());
            if (this.IsSubmodelPreviewUseBgColor)
            {
                colorNode.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.SubmodelPreviewBgColor));
            }
            colorNode.SetAttribute("IsUseBorder", this.IsSubmodelPreviewUseBorderColor.ToString());
            if (this.IsSubmodelPreviewUseBorderColor)
            {
                colorNode.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.SubmodelPreviewBorderColor));
                colorNode.SetAttribute("BorderThickness", this.SubmodelPreviewBorderThickness.ToString());
            }
            colorNode.SetAttribute("BorderRadius", this.SubmodelPreviewBorderRadius.ToString());

            //font
            XmlElement stepNumComLayout = xmlDoc.CreateElement("Multiplier");
            pageNode.AppendChild(stepNumComLayout);
            stepNumComLayout.SetAttribute("IsVisible", this.IsVisibleSubmodelPreviewMultiplier.ToString());
            stepNumComLayout.SetAttribute("FontSize", this.SubModelPreviewFontSize.ToString());
            stepNumComLayout.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.SubModelPreviewFontColor));
            stepNumComLayout.SetAttribute("FontFamily", this.SubModelPreviewFontFamily);
            stepNumComLayout.SetAttribute("FontStyle", this.SubModelPreviewFontStyle.ToString());
                
            //margin
            stepNumComLayout = xmlDoc.CreateElement("Padding");
            pageNode.AppendChild(stepNumComLayout);
            stepNumComLayout.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.SubmodelPreviewPaddingInMili));
        }

        //part size guide
        pageNode = xmlDoc.CreateElement("SizeGuide");
        // The size guide has no visibility flag, so its Colors, Font, Padding, AssemblyMargin and
        // LengthIndicator children are always written.
        parentNode.AppendChild(pageNode);

        //global colors
        colorNode = xmlDoc.CreateElement("Colors");
        pageNode.AppendChild(colorNode);

        colorNode.SetAttribute("IsUseBgColor", this.IsPartSizeGuideUseBgColor.ToString());
        if (this.IsPartSizeGuideUseBgColor)
        {
            colorNode.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartSizeGuideBgColor));
        }
        colorNode.SetAttribute("IsUseBorder", this.IsPartSizeGuideUseBorder.ToString());
        if (this.IsPartSizeGuideUseBorder)
        {
            colorNode.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartSizeGuideBorderColor));
            colorNode.SetAttribute("BorderThickness", this.PartSizeGuideBorderThickness.ToString());
        }
        colorNode.SetAttribute("BorderRadius", this.PartSizeGuideBorderRadius.ToString());

        //text
        XmlElement stepNumComLayout2 = xmlDoc.CreateElement("Font");
        pageNode.AppendChild(stepNumComLayout2);
        stepNumComLayout2.SetAttribute("FontSize", this.PartSizeGuideFontSize.ToString());
        stepNumComLayout2.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartSizeGuideFontColor));
        stepNumComLayout2.SetAttribute("FontFamily", this.PartSizeGuideFontFamily);
        stepNumComLayout2.SetAttribute("FontStyle", this.PartSizeGuideFontStyle.ToString());

        //margin
        stepNumComLayout2 = xmlDoc.CreateElement("Padding");
        pageNode.AppendChild(stepNumComLayout2);
        stepNumComLayout2.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.PartSizeGuidePaddingInMili));
        
        //margin
        stepNumComLayout2 = xmlDoc.CreateElement("AssemblyMargin");
        pageNode.AppendChild(stepNumComLayout2);
        stepNumComLayout2.SetAttribute("Horizontal", this.PartSizeGuideAssemblyMarginInMili.x.ToString());
        stepNumComLayout2.SetAttribute("Vertical", this.PartSizeGuideAssemblyMarginInMili.y.ToString());

        //length indicator
        stepNumComLayout2 = xmlDoc.CreateElement("LengthIndicator");
        pageNode.AppendChild(stepNumComLayout2);

        stepNumComLayout2.SetAttribute("IsUseIndicator", this.IsPartSizeGuideUseLengthIndicator.ToString());
        if (this.IsPartSizeGuideUseLengthIndicator)
        {
            //colors
            stepNumComLayout2.SetAttribute("IsUseLengthBgColor", this.IsPartSizeGuideUseLengthBgColor.ToString());
            if (this.IsPartSizeGuideUseLengthBgColor)
            {
                stepNumComLayout2.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartSizeGuideLengthBgColor));
            }
            stepNumComLayout2.SetAttribute("IsUseBorder", this.IsPartSizeGuideUseLengthBorder.ToString());
            if (this.IsPartSizeGuideUseLengthBorder)
            {
                stepNumComLayout2.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartSizeGuideLengthBorderColor));
                stepNumComLayout2.SetAttribute("BorderThickness", this.PartSizeGuideLengthBorderThickness.ToString());
            }

            //font
            stepNumComLayout2.SetAttribute("FontSize", this.PartSizeGuideLengthFontSize.ToString());
            stepNumComLayout2.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartSizeGuideLengthFontColor));
            stepNumComLayout2.SetAttribute("FontFamily", this.PartSizeGuideLengthFontFamily);
            stepNumComLayout2.SetAttribute("FontStyle", this.PartSizeGuideLengthFontStyle.ToString());
        }

        //part color guide
        pageNode = xmlDoc.CreateElement("ColorGuide");
        parentNode.AppendChild(pageNode);

        //global colors
        colorNode = xmlDoc.CreateElement("Colors");
        pageNode.AppendChild(colorNode);

        colorNode.SetAttribute("IsUseBgColor", this.IsPartColorGuideUseBgColor.ToString());
        if (this.IsPartColorGuideUseBgColor)
        {
            colorNode.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartColorGuideBgColor));
        }
        colorNode.SetAttribute("IsUseBorder", this.IsPartColorGuideUseBorder.ToString());
        if (this.IsPartColorGuideUseBorder)
        {
            colorNode.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartColorGuideBorderColor));
            colorNode.SetAttribute("BorderThickness", this.PartColorGuideBorderThickness.ToString());
        }
        colorNode.SetAttribute("BorderRadius", this.PartColorGuideBorderRadius.ToString());

        //color name text
        XmlElement stepNumComLayout3 = xmlDoc.CreateElement("Font");
        pageNode.AppendChild(stepNumComLayout3);
        // The color-name visibility is written next to the font, and the font attributes are
        // written even when the name is hidden.
        stepNumComLayout3.SetAttribute("IsVisible", this.IsVisiblePartColorGuideColorName.ToString());
        stepNumComLayout3.SetAttribute("FontSize", this.PartColorGuideFontSize.ToString());
        stepNumComLayout3.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.PartColorGuideFontColor));
        stepNumComLayout3.SetAttribute("FontFamily", this.PartColorGuideFontFamily);
        stepNumComLayout3.SetAttribute("FontStyle", this.PartColorGuideFontStyle.ToString());
            

        //padding
        stepNumComLayout3 = xmlDoc.CreateElement("Padding");
        pageNode.AppendChild(stepNumComLayout3);
        stepNumComLayout3.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.PartColorGuidePaddingInMili));

        //margin
        stepNumComLayout3 = xmlDoc.CreateElement("AssemblyMargin");
        pageNode.AppendChild(stepNumComLayout3);
        stepNumComLayout3.SetAttribute("Horizontal", this.PartColorGuideAssemblyMarginInMili.x.ToString());
        stepNumComLayout3.SetAttribute("Vertical", this.PartColorGuideAssemblyMarginInMili.y.ToString());

        //callout
        pageNode = xmlDoc.CreateElement("CallOut");
        // Every callout child is written each time; only the divider and multiplier drop their
        // extra attributes when they are off.
        parentNode.AppendChild(pageNode);

        //colors
        colorNode = xmlDoc.CreateElement("Colors");
        pageNode.AppendChild(colorNode);

        colorNode.SetAttribute("IsUseBgColor", this.IsCallOutUseBgColor.ToString());
        if (this.IsCallOutUseBgColor)
        {
            colorNode.SetAttribute("BgColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.CalloutBgColor));
        }
        colorNode.SetAttribute("IsUseBorder", this.IsCallOutUseBorder.ToString());
        if (this.IsCallOutUseBorder)
        {
            colorNode.SetAttribute("BorderColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.CalloutBorderColor));
            colorNode.SetAttribute("BorderThickness", this.CalloutBorderThickness.ToString());
        }
        colorNode.SetAttribute("BorderRadius", this.CalloutBorderRadius.ToString());

        //divider
        colorNode = xmlDoc.CreateElement("Divider");
        pageNode.AppendChild(colorNode);
        colorNode.SetAttribute("IsVisible", this.IsCallOutShowDivider.ToString());
        if (this.IsCallOutShowDivider)
        {
            colorNode.SetAttribute("DividerColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.CalloutDividerColor));
            colorNode.SetAttribute("DividerThickness", this.CalloutDividerThickness.ToString());
        }

        //step number
        XmlElement richtextNode = xmlDoc.CreateElement("StepNumber");
        pageNode.AppendChild(richtextNode);
        richtextNode.SetAttribute("FontSize", this.CallOutFontSize.ToString());
        richtextNode.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.CallOutFontColor));
        richtextNode.SetAttribute("FontFamily", this.CallOutFontFamily);
        richtextNode.SetAttribute("FontStyle", this.CallOutFontStyle.ToString());

        //multiplier
        richtextNode = xmlDoc.CreateElement("Multiplier");
        pageNode.AppendChild(richtextNode);
        richtextNode.SetAttribute("IsVisible", this.IsVisibleCallOutMultiplier.ToString());
        // When the multiplier is hidden its font is not saved, and on loading it keeps the callout
        // multiplier defaults.
        if (this.IsVisibleCallOutMultiplier)
        {
            richtextNode.SetAttribute("FontSize", this.CallOutMultiplierFontSize.ToString());
            richtextNode.SetAttribute("FontColor", Studio.Application.Utility.StudioColorUtility.ColorToString(this.CallOutMultiplierFontColor));
            richtextNode.SetAttribute("FontFamily", this.CallOutMultiplierFontFamily);
            richtextNode.SetAttribute("FontStyle", this.CallOutMultiplierFontStyle.ToString());
        }
        


        //arrow
        XmlElement arrowNode = xmlDoc.CreateElement("ArrowStyle");

        pageNode.AppendChild(arrowNode);
        // Saved as the enum name, which Enum.Parse in InitWithXml reads back.
        arrowNode.SetAttribute("Style", this.CalloutArrowStyle.ToString());
        arrowNode.SetAttribute("Thickness", this.CalloutArrowThickness.ToString());
        arrowNode.SetAttribute("Color", Studio.Application.Utility.StudioColorUtility.ColorToString(this.CalloutArrowColor));
            
        //padding
        arrowNode = xmlDoc.CreateElement("Padding");
        pageNode.AppendChild(arrowNode);

        //margin is much harder to calculate than padding, change to padding and ignore vertical padding when necessary
        arrowNode.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.CalloutPaddingInMili));
            
        //margin
        arrowNode = xmlDoc.CreateElement("Margin");
        pageNode.AppendChild(arrowNode);
        // Each axis is written as its own attribute, so InitWithXml can read either one alone.
        arrowNode.SetAttribute("Horizontal", this.CalloutMarginInMili.x.ToString());
        arrowNode.SetAttribute("Vertical", this.CalloutMarginInMili.y.ToString());
        
    }
}
