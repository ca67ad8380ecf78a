/*
 * Keeps the display settings of one parts-list box: content rect, depth, ordering, part scaling,
 * colors, border, label font, padding and margin. Property setters store a new value and raise one
 * of four parameterless callbacks, so views can relayout (onDataChanged), restyle (onStyleChanged)
 * or reorder (onComponentDepthChanged); onPartsListChanged is raised only through its Notify
 * method. InitWithXml reads a BOM element and its PartSize, Colors, Label, Padding and
 * AssemblyMargin children, and WriteToXml writes the same structure back, so attribute names must
 * change in both together. Most values loaded from XML go straight into backing fields and raise
 * nothing, while Depth and IsShownAsRow go through their setters.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using Studio.Application.Utility;

/// <summary>
/// Style and layout settings for the parts-list box on an instruction page, with change callbacks
/// and XML load and save.
/// </summary>
public class Ins_BOMItemData : Ins_IContentItemData
{
    /// <summary>
    /// Read and written only through EnableLargeBrickSeparatePage and the PartSize element; false
    /// by default.
    /// </summary>
    private bool _enableLargeBrickSeparatePage;

    /// <summary>
    /// Defaults to 0 and travels through XML only while IsUseBorder is true, like the border color
    /// and thickness.
    /// </summary>
    private int m_borderRadius;

    /// <summary>
    /// Backing field for ContentRect; InitWithXml and SetContentRectWithoutNotify write it
    /// directly, so neither raises onDataChanged.
    /// </summary>
    private Rect m_ContentRect;

    private bool m_isShownAsRows;

    private bool m_IsUseBackground;

    private bool m_IsUseBorder;

    /// <summary>
    /// Public, so code that writes this field directly skips the OrderType setter and no
    /// onDataChanged fires; InitWithXml does exactly that.
    /// </summary>
    public OrderT m_OrderType;

    /// <summary>
    /// Each callback is a single delegate field: plain assignment replaces any earlier listener,
    /// while += chains several.
    /// </summary>
    public delegate void VoidDelegate();

    /// <summary>
    /// Raised from the Depth setter, including during the copy constructor and InitWithXml.
    /// </summary>
    public VoidDelegate onComponentDepthChanged;

    public VoidDelegate onDataChanged;

    /// <summary>
    /// No setter raises this; it fires only when NotifyPartsListChanged is called.
    /// </summary>
    public VoidDelegate onPartsListChanged;

    public VoidDelegate onStyleChanged;

    /// <summary>
    /// Large-brick scaling starts enabled with a factor of 0.5.
    /// </summary>
    private bool _enableLargeBrickScale = true;

    private float _largeBrickScale = 0.5f;

    private Color m_bgColor = Color.white;

    private Color m_borderColor = Color.black;

    private int m_borderThickness = 2;

    /// <summary>
    /// Starting depth; because the Depth setter ignores unchanged values, copying or loading -20
    /// raises no depth callback.
    /// </summary>
    private int m_Depth = -20;

    private Color m_fontColor = Color.black;

    /// <summary>
    /// InitWithXml replaces this only with a non-empty FontFamily attribute.
    /// </summary>
    private string m_fontFamily = "Arial";

    private int m_fontSize = 12;

    private FontStyle m_fontStyle = FontStyle.Bold;

    /// <summary>
    /// New objects start with ItemNo_ColorName, but InitWithXml falls back to ItemNo_ColorCode when
    /// the Label's IdStyle cannot be parsed.
    /// </summary>
    private IdStyleT m_IdStyle = IdStyleT.ItemNo_ColorName;

    private float m_itemScale = 1f;

    /// <summary>
    /// x is the horizontal and y the vertical margin, matching the AssemblyMargin attributes.
    /// </summary>
    private Vector2 m_marginSize = new Vector2(0f, 0f);

    /// <summary>
    /// x and y are the two horizontal sides and z and w the two vertical ones, as the Horizontal
    /// and Vertical split in InitWithXml shows; all four start equal.
    /// </summary>
    private Vector4 m_paddingSize = new Vector4(2.54f, 2.54f, 2.54f, 2.54f);

    /// <summary>
    /// Unlike the XML constructor, this one does not register with BOMManager.
    /// </summary>
    public Ins_BOMItemData() => m_ContentRect = default;

    /// <summary>
    /// Copy constructor; the change callbacks, order type, ID style, index and parent slot are not
    /// copied. Depth goes through its setter, so a depth that differs from -20 fires
    /// onComponentDepthChanged, which is still unset on the new object.
    /// </summary>
    public Ins_BOMItemData(Ins_BOMItemData original)
    {
	    m_ContentRect = original.ContentRect;
	    IsUsingCustomizedContentRect = original.IsUsingCustomizedContentRect;
	    m_bgColor = original.m_bgColor;
	    m_borderColor = original.m_borderColor;
	    m_borderRadius = original.m_borderRadius;
	    m_borderThickness = original.m_borderThickness;
	    m_fontColor = original.m_fontColor;
	    m_fontFamily = original.m_fontFamily;
	    m_fontSize = original.m_fontSize;
	    m_fontStyle = original.m_fontStyle;
	    m_isShownAsRows = original.m_isShownAsRows;
	    m_IsUseBackground = original.m_IsUseBackground;
	    m_IsUseBorder = original.m_IsUseBorder;
	    m_itemScale = original.m_itemScale;
	    _enableLargeBrickScale = original._enableLargeBrickScale;
	    _largeBrickScale = original._largeBrickScale;
        _enableLargeBrickSeparatePage = original._enableLargeBrickSeparatePage;
        m_paddingSize = original.m_paddingSize;
	    m_marginSize = original.m_marginSize;
	    ID = original.ID;
	    Depth = original.Depth;
    }

    /// <summary>
    /// Registers itself with BOMManager only after the XML has been read.
    /// </summary>
    public Ins_BOMItemData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
	    // Chaining to the parameterless constructor means InitWithXml starts from field defaults,
	    // so any attribute absent from the XML leaves its default.
	    InitWithXml(insData, xmlElement);
	    BOMManager.Instance.Register(this);
    }

    /// <summary>
    /// Null when ParentSlotItemData is unset or has no ParentInsData, thanks to the
    /// null-conditional access.
    /// </summary>
    public Ins_InsData ParentInsData => ParentSlotItemData?.ParentInsData;

    /// <summary>
    /// The getter throws when there is no parent instruction data, while the setter silently
    /// ignores that case. The value lives in the shared style data, not in this item.
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PaddingUnit
    {
	    get => ParentInsData.StyleData.PaddingUnit;
        set
	    {
		    if (ParentInsData != null)
		    {
			    ParentInsData.StyleData.PaddingUnit = value;
		    }
	    }
    }

    public OrderT OrderType
    {
        get => m_OrderType;
        set
        {
            // Each setter returns early on an unchanged value so listeners fire only on real
            // changes. Layout-affecting values raise onDataChanged, purely visual ones raise
            // onStyleChanged.
            if (m_OrderType == value) return;
            m_OrderType = value;
            NotifyDataChanged();
        }
    }

    /// <summary>
    /// Plain auto-property: changing ID raises no callback.
    /// </summary>
    public int ID { get; set; }

    public int Index { get; set; }

    public int Depth
    {
        get => m_Depth;
        set
        {
            if (m_Depth == value) return;
            m_Depth = value;
            NotifyComponenetDepthChanged();
        }
    }

    /// <summary>
    /// Plain auto-property with no notification; InitWithXml sets it to true when the attribute is
    /// missing.
    /// </summary>
    public bool IsUsingCustomizedContentRect { get; set; }

    public Rect ContentRect
    {
        // Unlike the other setters there is no equality check, so assigning the same rect still
        // raises onDataChanged; use SetContentRectWithoutNotify to avoid that.
        get => m_ContentRect;
        set
        {
            m_ContentRect = value;
            NotifyDataChanged();
        }
    }

    public bool IsShownAsRow
    {
        get => m_isShownAsRows;
        set
        {
            if (m_isShownAsRows == value) return;
            m_isShownAsRows = value;
            NotifyDataChanged();
        }
    }

    public bool IsUseBackground
    {
        get => m_IsUseBackground;
        set
        {
            if (m_IsUseBackground == value) return;
            m_IsUseBackground = value;
            NotifyStyleChanged();
        }
    }

    public Color BackgroundColor
    {
        get => m_bgColor;
        set
        {
            if (m_bgColor == value) return;
            m_bgColor = value;
            NotifyStyleChanged();
        }
    }

    public bool IsUseBorder
    {
        get => m_IsUseBorder;
        set
        {
            if (m_IsUseBorder == value) return;
            m_IsUseBorder = value;
            NotifyStyleChanged();
        }
    }

    public Color BorderColor
    {
        get => m_borderColor;
        set
        {
            if (m_borderColor == value) return;
            m_borderColor = value;
            NotifyStyleChanged();
        }
    }

    public int BorderThickness
    {
        get => m_borderThickness;
        set
        {
            if (m_borderThickness == value) return;
            m_borderThickness = value;
            NotifyStyleChanged();
        }
    }

    public int BorderRadius
    {
        get => m_borderRadius;
        set
        {
            if (m_borderRadius == value) return;
            m_borderRadius = value;
            NotifyStyleChanged();
        }
    }

    public float ItemScale
    {
        get => m_itemScale;
        set
        {
            // Exact float comparison, so any difference at all, however small, counts as a change
            // and raises onDataChanged.
            if (m_itemScale == value) return;
            m_itemScale = value;
            NotifyDataChanged();
        }
    }
    public bool EnableLargeBrickScale
    {
        get => _enableLargeBrickScale;
        set
        {
            if (_enableLargeBrickScale == value) return;
            _enableLargeBrickScale = value;
            NotifyDataChanged();
        }
    }

    public float LargeBrickScale
    {
        get => _largeBrickScale;
        set
        {
            if (_largeBrickScale == value) return;
            _largeBrickScale = value;
            NotifyDataChanged();
        }
    }

    public bool EnableLargeBrickSeparatePage
    {
        get => _enableLargeBrickSeparatePage;
        set
        {
            if (_enableLargeBrickSeparatePage == value) return;
            _enableLargeBrickSeparatePage = value;
            NotifyDataChanged();
        }
    }

    public IdStyleT IdStyle
    {
        get => m_IdStyle;
        set
        {
            if (m_IdStyle == value) return;
            m_IdStyle = value;
            NotifyDataChanged();
        }
    }

    public string FontFamilty
    {
        get => m_fontFamily;
        set
        {
            if (m_fontFamily == value) return;
            m_fontFamily = value;
            NotifyStyleChanged();
        }
    }

    public FontStyle FontStyle
    {
        get => m_fontStyle;
        set
        {
            if (m_fontStyle == value) return;
            m_fontStyle = value;
            NotifyStyleChanged();
        }
    }

    /// <summary>
    /// Font size raises onDataChanged, whereas the other font settings raise only onStyleChanged.
    /// </summary>
    public int FontSize
    {
        get => m_fontSize;
        set
        {
            if (m_fontSize == value) return;
            m_fontSize = value;
            NotifyDataChanged();
        }
    }

    public Color FontColor
    {
        get => m_fontColor;
        set
        {
            if (m_fontColor == value) return;
            m_fontColor = value;
            NotifyStyleChanged();
        }
    }

    public Vector4 PaddingInMili
    {
        get => m_paddingSize;
        set
        {
            // Unity's Vector4 equality is approximate, so a change smaller than its tolerance is
            // ignored and raises nothing.
            if (m_paddingSize == value) return;
            m_paddingSize = value;
            NotifyDataChanged();
        }
    }

    public Vector2 MarginInMili
    {
        get => m_marginSize;
        set
        {
            if (m_marginSize == value) return;
            m_marginSize = value;
            NotifyDataChanged();
        }
    }

	public bool IsHasNewlyAddedFollowingBOMData { get; set; }
    
    /// <summary>
    /// Assigned from outside; PaddingUnit and ParentInsData both read through it.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get; set; }

    /// <summary>
    /// Commas become dots before an invariant-culture parse, so "1,5" and "1.5" both give 1.5; a
    /// null or non-numeric string throws.
    /// </summary>
    private static float ParseFloat(string s) =>
        float.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// The null-conditional Replace passes null on, and float.TryParse returns false for null, so a
    /// missing value just fails instead of throwing.
    /// </summary>
    private static bool TryParseFloat(string s, out float f) =>
        float.TryParse(s?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out f);

    /// <summary>
    /// Each attribute that is missing or fails to parse keeps the current value, with the
    /// exceptions noted below.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        int tempId;
        // GetAttribute returns an empty string for a missing attribute, so TryParse fails and ID
        // keeps its current value.
        string attr = xmlElement.GetAttribute("id");
        if (Int32.TryParse(attr, out tempId))
        {
            ID = tempId;
        }

        attr = xmlElement.GetAttribute("index");
        if (Int32.TryParse(attr, out tempId))
        {
            Index = tempId;
        }

        // Uses the Depth setter, so a depth read from XML raises onComponentDepthChanged.
        attr = xmlElement.GetAttribute("Depth");
        if (Int32.TryParse(attr, out tempId))
        {
            Depth = tempId;
        }

        // When the attribute is missing the item counts as a customized rect; a value that is
        // present but not a bool leaves the flag unchanged.
        attr = xmlElement.GetAttribute("useCostomizeContentRect");
        if (!string.IsNullOrEmpty(attr))
        {
            bool tempBool;
            if (Boolean.TryParse(attr, out tempBool))
            {
                IsUsingCustomizedContentRect = tempBool;
            }
        }
        else
        {
            IsUsingCustomizedContentRect = true;
        }

        attr = xmlElement.GetAttribute("rect");
        // Splitting an empty attribute yields one element, so a missing rect keeps the default.
        // float.Parse throws if any of the four parts is not a number.
        string[] rectArray = attr.Split();
        if (rectArray.Length == 4)
        {
            // For example "10 20 300 150" gives x 10, y 20, width 300 and height 150, stored in
            // the field without raising onDataChanged.
            m_ContentRect = new Rect(ParseFloat(rectArray[0]),
                ParseFloat(rectArray[1]),
                ParseFloat(rectArray[2]),
                ParseFloat(rectArray[3]));
        }

        // Uses the IsShownAsRow setter, so a change raises onDataChanged. Fields set below bypass
        // notification.
        attr = xmlElement.GetAttribute("IsShownAsRow");
        if (!string.IsNullOrEmpty(attr))
        {
            bool tempBool;
            if (bool.TryParse(attr, out tempBool))
            {
                IsShownAsRow = tempBool;
            }
        }

        attr = xmlElement.GetAttribute("OrderBy");
        try
        {
            // Enum.Parse throws on an empty or unknown value; the exception is swallowed and the
            // current order type is kept.
            m_OrderType = (OrderT)Enum.Parse(typeof(OrderT), attr);
        }
        catch { }

        // Scratch values reused across every child element below.
        float tempFloat;
        int tempInt;
        bool tempBool1;

        // Selects a direct child named PartSize; without it all four part-size settings keep their
        // current values.
        XmlElement partEle = xmlElement.SelectSingleNode("PartSize") as XmlElement;
        if (partEle != null)
        {
            attr = partEle.GetAttribute("Scale");
            if (TryParseFloat(attr, out tempFloat))
            {
                m_itemScale = tempFloat;
            }

            attr = partEle.GetAttribute("EnableLargeBrickScale");
            if (!string.IsNullOrEmpty(attr))
            {
                if (Boolean.TryParse(attr, out tempBool1))
                {
                    _enableLargeBrickScale = tempBool1;
                }
            }

            attr = partEle.GetAttribute("LargeBrickScale");
            if (!string.IsNullOrEmpty(attr))
            {
                if (TryParseFloat(attr, out tempFloat))
                {
                    _largeBrickScale = tempFloat;
                }
            }

            attr = partEle.GetAttribute("EnableLargeBrickSeparatePage");
            if (!string.IsNullOrEmpty(attr))
            {
                if (Boolean.TryParse(attr, out tempBool1))
                {
                    _enableLargeBrickSeparatePage = tempBool1;
                }
            }
        }

        // Label is also read inside this block, so XML without a Colors element keeps every label
        // and font setting unchanged.
        XmlElement colorEle = xmlElement.SelectSingleNode("Colors") as XmlElement;
        if (colorEle != null)
        {
            attr = colorEle.GetAttribute("IsUseBgColor");
            // bool.TryParse ignores case, so it accepts the "True"/"False" that bool.ToString
            // writes.
            if (bool.TryParse(attr, out tempBool1))
            {
                m_IsUseBackground = tempBool1;
            }

            // The background color is read only when background is enabled, which matches
            // WriteToXml writing it only then.
            if (m_IsUseBackground)
            {
                attr = colorEle.GetAttribute("BgColor");
                Color tempColor = new Color();
                if (StudioColorUtility.TryParseStringToColor(attr, ref tempColor))
                {
                    m_bgColor = tempColor;
                }
            }

            attr = colorEle.GetAttribute("IsUseBorder");
            if (bool.TryParse(attr, out tempBool1))
            {
                m_IsUseBorder = tempBool1;
            }

            // Border color, thickness and radius are read only when the border is enabled,
            // mirroring WriteToXml.
            if (m_IsUseBorder)
            {
                attr = colorEle.GetAttribute("BorderColor");
                Color tempColor = new Color();
                if (StudioColorUtility.TryParseStringToColor(attr, ref tempColor))
                {
                    m_borderColor = tempColor;
                }

                attr = colorEle.GetAttribute("BorderThickness");
                if (Int32.TryParse(attr, out tempInt))
                {
                    m_borderThickness = tempInt;
                }

                attr = colorEle.GetAttribute("BorderRadius");
                if (Int32.TryParse(attr, out tempInt))
                {
                    m_borderRadius = tempInt;
                }
            }

            // Label is read only inside the Colors block and is assumed to exist there; a missing
            // Label element throws NullReferenceException.
            XmlElement identifyEle = xmlElement.SelectSingleNode("Label") as XmlElement;
            attr = identifyEle.GetAttribute("IdStyle");
            try
            {
                m_IdStyle = (IdStyleT)Enum.Parse(typeof(IdStyleT), attr);
            }
            catch
            {
                // An unreadable or missing IdStyle falls back to ItemNo_ColorCode, not the field
                // default of ItemNo_ColorName.
                m_IdStyle = IdStyleT.ItemNo_ColorCode;
            }

            attr = identifyEle.GetAttribute("FontFamily");
            if (!string.IsNullOrEmpty(attr))
            {
                m_fontFamily = attr;
            }

            attr = identifyEle.GetAttribute("FontStyle");
            try
            {
                // A missing or unknown FontStyle name throws inside Enum.Parse and is swallowed,
                // keeping the current style.
                m_fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), attr);
            }
            catch
            {

            }

            attr = identifyEle.GetAttribute("FontSize");
            if (Int32.TryParse(attr, out tempInt))
            {
                m_fontSize = tempInt;
            }

            attr = identifyEle.GetAttribute("FontColor");
            Color tempColor1 = new Color();
            // A color string that StudioColorUtility cannot parse leaves the current font color.
            if (StudioColorUtility.TryParseStringToColor(attr, ref tempColor1))
            {
                m_fontColor = tempColor1;
            }
        }

        XmlElement paddingEle = xmlElement.SelectSingleNode("Padding") as XmlElement;
        if (paddingEle != null)
        {
            // LRBT takes precedence. Without it, Horizontal and Vertical totals are split evenly
            // across both sides, e.g. Horizontal 5 gives 2.5 left and 2.5 right.
            attr = paddingEle.GetAttribute("LRBT");
            if (!string.IsNullOrEmpty(attr))
            {
                // Unlike the Horizontal and Vertical branch, this path uses ParseFloat, so a
                // non-numeric part throws; a value that does not split into exactly four parts is
                // ignored.
                rectArray = attr.Split();
                if (rectArray.Length == 4)
                {
                    m_paddingSize.x = ParseFloat(rectArray[0]);
                    m_paddingSize.y = ParseFloat(rectArray[1]);
                    m_paddingSize.z = ParseFloat(rectArray[2]);
                    m_paddingSize.w = ParseFloat(rectArray[3]);
                }
            }
            else
            {
                attr = paddingEle.GetAttribute("Horizontal");
                if (TryParseFloat(attr, out tempFloat))
                {
                    m_paddingSize.x = m_paddingSize.y = tempFloat / 2f;
                }

                attr = paddingEle.GetAttribute("Vertical");
                if (TryParseFloat(attr, out tempFloat))
                {
                    m_paddingSize.z = m_paddingSize.w = tempFloat / 2f;
                }
            }
        }

        XmlElement marginEle = xmlElement.SelectSingleNode("AssemblyMargin") as XmlElement;
        if (marginEle != null)
        {
            attr = marginEle.GetAttribute("Horizontal");
            // Unlike the scale and padding values, these parse with the current culture and no
            // comma replacement, the same culture WriteToXml uses to format them.
            if (float.TryParse(attr, out tempFloat))
            {
                m_marginSize.x = tempFloat;
            }

            attr = marginEle.GetAttribute("Vertical");
            if (float.TryParse(attr, out tempFloat))
            {
                m_marginSize.y = tempFloat;
            }
        }
    }

    /// <summary>
    /// Writes under a new BOM element using the same names InitWithXml reads. Numbers use the
    /// current culture's ToString, while the reader accepts a dot or a comma as decimal separator.
    /// </summary>
    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // The element is attached to parentNode first; setting attributes afterwards has the same
        // effect.
        XmlElement bomEle = xmlDoc.CreateElement("BOM");
        parentNode.AppendChild(bomEle);
        bomEle.SetAttribute("id", ID.ToString());
        bomEle.SetAttribute("index", Index.ToString());
        bomEle.SetAttribute("Depth", Depth.ToString());
        bomEle.SetAttribute("useCostomizeContentRect", IsUsingCustomizedContentRect.ToString());
        // The interpolated values use the current culture, so a comma-decimal culture writes "1,5
        // 2,5 …"; the reader splits on whitespace and ParseFloat turns each comma back into a dot.
        bomEle.SetAttribute("rect", $"{ContentRect.x} {ContentRect.y} {ContentRect.width} {ContentRect.height}");
        bomEle.SetAttribute("IsShownAsRow", IsShownAsRow.ToString());
        // Saved as the enum member name, which Enum.Parse reads back in InitWithXml.
        bomEle.SetAttribute("OrderBy", OrderType.ToString());

        XmlElement partSizeEle = xmlDoc.CreateElement("PartSize");
        bomEle.AppendChild(partSizeEle);
        partSizeEle.SetAttribute("Scale", ItemScale.ToString());
        partSizeEle.SetAttribute("EnableLargeBrickScale", EnableLargeBrickScale.ToString());
        partSizeEle.SetAttribute("LargeBrickScale", LargeBrickScale.ToString());
        partSizeEle.SetAttribute("EnableLargeBrickSeparatePage", EnableLargeBrickSeparatePage.ToString());
        XmlElement colorEle = xmlDoc.CreateElement("Colors");
        bomEle.AppendChild(colorEle);
        colorEle.SetAttribute("IsUseBgColor", IsUseBackground.ToString());
        // Omitted when background is off; the reader then keeps its default color.
        if (IsUseBackground)
        {
            colorEle.SetAttribute("BgColor", StudioColorUtility.ColorToString(BackgroundColor));
        }

        // Border details are written only while the border is on; when it is off, the reader keeps
        // whatever values it already had.
        colorEle.SetAttribute("IsUseBorder", IsUseBorder.ToString());
        if (IsUseBorder)
        {
            colorEle.SetAttribute("BorderColor", StudioColorUtility.ColorToString(BorderColor));
            colorEle.SetAttribute("BorderThickness", BorderThickness.ToString());
            colorEle.SetAttribute("BorderRadius", BorderRadius.ToString());
        }

        // Label is written as a sibling of Colors; because Colors is always written here,
        // InitWithXml always finds and reads Label for files saved this way.
        XmlElement identifyEle = xmlDoc.CreateElement("Label");
        bomEle.AppendChild(identifyEle);
        identifyEle.SetAttribute("IdStyle", IdStyle.ToString());
        identifyEle.SetAttribute("FontSize", FontSize.ToString());
        identifyEle.SetAttribute("FontColor", StudioColorUtility.ColorToString(FontColor));
        identifyEle.SetAttribute("FontFamily", FontFamilty);
        identifyEle.SetAttribute("FontStyle", FontStyle.ToString());

        XmlElement paddingEle = xmlDoc.CreateElement("Padding");
        bomEle.AppendChild(paddingEle);
        // Padding is always saved as LRBT, so reading it back takes the LRBT branch and the
        // Horizontal and Vertical split is never used for these files.
        paddingEle.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(PaddingInMili));

        XmlElement marginEle = xmlDoc.CreateElement("AssemblyMargin");
        bomEle.AppendChild(marginEle);
        // Margins are written as separate attributes, not as a combined string like the padding.
        marginEle.SetAttribute("Horizontal", MarginInMili.x.ToString());
        marginEle.SetAttribute("Vertical", MarginInMili.y.ToString());
    }

    /// <summary>
    /// For layout code that must set the rect without triggering onDataChanged and a relayout.
    /// </summary>
    public void SetContentRectWithoutNotify(Rect newRect)
    {
        // Updates the stored rect only; any view showing the old rect is not told.
        m_ContentRect = newRect;
    }

    public void NotifyDataChanged()
    {
        // The null check makes raising safe when no listener is attached; listeners run
        // synchronously before this method returns.
        if (onDataChanged != null)
        {
            onDataChanged();
        }
    }

    public void NotifyComponenetDepthChanged()
    {
        if (onComponentDepthChanged != null)
        {
            onComponentDepthChanged();
        }
    }

    public void NotifyPartsListChanged()
    {
        // Not raised by any property in this class; callers that change the listed parts must call
        // it themselves.
        if (onPartsListChanged != null)
        {
            onPartsListChanged();
        }
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
        {
            onStyleChanged();
        }
    }

    /// <summary>
    /// Description texts are the names shown for each option.
    /// </summary>
    public enum IdStyleT
    {
        /// <summary>
        /// XML stores the member name through ToString and InitWithXml parses it back, so renaming
        /// a member breaks loading of saved values, while Description texts can change freely.
        /// </summary>
        [Description("ItemNo, ColorCode")]
        ItemNo_ColorCode,
        [Description("ItemNo, ColorName")]
        ItemNo_ColorName,
        [Description("ElementID")]
        ElementID,
        [Description("Do Not Show")]
        DoNotShow
    }

    /// <summary>
    /// Stored by member name in the OrderBy attribute; since Enum.Parse also accepts numbers,
    /// reordering members would change what a numeric value selects.
    /// </summary>
    public enum OrderT
    {
        Color_Size_Ascending,
        Color_Size_Descending,
        Part_Size_Ascending,
        Part_Size_Descending
    }
}
