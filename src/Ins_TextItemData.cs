/*
 * Holds one text box's state (rect, rotation, text, font, alignment, border) and round-trips it
 * through a "Text" XML element. Both InitWithXml and WriteToXml key off the same attribute-name
 * constants, so the two must stay in step. Numbers are written and read with the invariant
 * culture, and the text is URI-escaped on save. Pivot turns the two alignment enums into a widget
 * pivot for layout, and Clone copies the visual fields into a fresh item. GUID and ParentGUID,
 * written by WriteToXml, come from ContentItemDataBase and are read back by base.InitWithXml.
 */
using ContentItemDataBase = Script.InstructionMaker.DataV2.ContentItemDataBase;
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Data for a single-line text box on an instruction page. Property setters skip equal values and
/// raise OnDataChanged, except Depth, which raises OnComponentDepthChanged, and
/// ContentRectWONotification, which raises nothing.
/// </summary>
public class Ins_TextItemData : ContentItemDataBase
{
    /// <summary>
    /// Member names are saved with ToString and parsed back with Enum.Parse, so renaming a member
    /// makes saved files that use the old name throw on load.
    /// </summary>
    public enum HorizontalAlignmentT
    {
        Left,
        Center,
        Right,
        Justify,
    }

    /// <summary>
    /// Saved and parsed by name like the horizontal enum, and also switched on by Pivot.
    /// </summary>
    public enum VerticalAlignmentT
    {
        Top,
        Center,
        Bottom,
    }

    /// <summary>
    /// Element name that WriteToXml creates for every text item.
    /// </summary>
    public const string NodeName = "Text";

    /// <summary>
    /// These names are the on-disk attribute names used by both InitWithXml and WriteToXml.
    /// Renaming one means older files lose that value, or throw on load for HAlign and VAlign.
    /// </summary>
    private const string k_DepthAttributeName = "Depth";
    private const string k_RectAttributeName = "Rect";
    private const string k_RotationAttributeName = "Rotation";
    private const string k_TextValueAttributeName = "TextValue";
    private const string k_FontFamilyAttributeName = "FontFamily";
    private const string k_FontStyleAttributeName = "FontStyle";
    private const string k_FontSizeAttributeName = "FontSize";
    private const string k_FontColorAttributeName = "FontColor";
    private const string k_LetterSpacingAttributeName = "LetterSpacing";
    private const string k_LineHeightAttributeName = "LineHeight";
    private const string k_HorizontalAlignmentAttributeName = "HAlign";
    private const string k_VerticalAlignmentAttributeName = "VAlign";
    private const string k_ShowBorderAttributeName = "ShowBorder";
    private const string k_BorderColorAttributeName = "BorderColor";
    private const string k_BorderThicknessAttributeName = "BorderThickness";
    private const string k_BorderRadiusAttributeName = "BorderRadius";

    /// <summary>
    /// Backing fields. InitWithXml and Clone mostly assign these directly to bypass the notifying
    /// setters.
    /// </summary>
    private int _borderRadius;
    private UnityEngine.Rect _contentRect;
    /// <summary>
    /// The border colour and thickness have no constructor assignment, so these initialisers are
    /// their defaults. Letter spacing, line height, rotation, radius and ShowBorder start at their
    /// type defaults of 0 or false.
    /// </summary>
    private UnityEngine.Color _borderColor = Color.black;
    private int _borderThickness = 2;
    private UnityEngine.Color _fontColor;
    private string _fontFamily;
    private int _fontSize;
    private FontStyle _fontStyle;
    private HorizontalAlignmentT _horizontalAlignment;
    private int _letterSpacing;
    private int _lineHeight;
    private float _rotation;
    private bool _showBorder;
    private string _textVaule;
    private VerticalAlignmentT _verticalAlignment;

    /// <summary>
    /// Starts at -40 unless the saved Depth attribute overrides it. Clone places the copy at this
    /// value plus one.
    /// </summary>
    private int _Depth = -40;

    public Ins_TextItemData()
    {
        // The constructor's defaults go through the notifying setters. No listener can be attached
        // yet, so nothing fires.
        this._contentRect = new Rect();

        this.FontColor = Color.black;
        this.FontFamily = "Arial";
        this.FontStyle = FontStyle.Normal;
        this.FontSize = 14;

        this.TextValue = "";

        this.HorizontalAlignment = HorizontalAlignmentT.Left;
        this.VerticalAlignment = VerticalAlignmentT.Top;
    }

    /// <summary>
    /// Chaining to this() sets Arial, size 14, black text and Top/Left alignment first, so an
    /// attribute that InitWithXml skips keeps those values.
    /// </summary>
    public Ins_TextItemData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
        this.InitWithXml(insData, xmlElement);
    }

    public int Depth
    {
        get { return this._Depth; }
        set
        {
            if (this._Depth == value)
            {
                return;
            }

            this._Depth = value;
            // OnDataChanged listeners are not told about depth changes. Only
            // OnComponentDepthChanged subscribers hear them.
            this.NotifyComponenetDepthChanged();
        }
    }

    /// <summary>
    /// 不通知的设置
    /// </summary>
    public UnityEngine.Rect ContentRectWONotification
    {
        // Shares _contentRect with ContentRect, so a value set here is what ContentRect returns. A
        // view listening to OnDataChanged is not told and keeps the old rect until something
        // notifies.
        get => this._contentRect;
        set
        {
            if (this._contentRect == value)
            {
                return;
            }

            this._contentRect = value;
        }
    }


    /// <summary>
    /// Rect equality compares position and size, so assigning an identical rect raises no event.
    /// </summary>
    public UnityEngine.Rect ContentRect
    {
        get => this._contentRect;
        set
        {
            if (this._contentRect == value)
            {
                return;
            }

            this._contentRect = value;
            this.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Compared with exact float equality, so any difference at all, however small, notifies.
    /// </summary>
    public float Rotation
    {
        get => this._rotation;
        set
        {
            if (this._rotation == value)
            {
                return;
            }

            this._rotation = value;
            this.NotifyDataChanged();
        }
    }

    public string FontFamily
    {
        get => this._fontFamily;
        set
        {
            if (this._fontFamily == value)
            {
                return;
            }

            this._fontFamily = value;
            this.NotifyDataChanged();
        }
    }

    public FontStyle FontStyle
    {
        get => this._fontStyle;
        set
        {
            if (this._fontStyle == value)
            {
                return;
            }

            this._fontStyle = value;
            this.NotifyDataChanged();
        }
    }

    public int FontSize
    {
        get => this._fontSize;
        set
        {
            if (this._fontSize == value)
            {
                return;
            }

            this._fontSize = value;
            this.NotifyDataChanged();
        }
    }

    /// <summary>
    /// WriteToXml passes this to Uri.EscapeDataString, which rejects null, so a null value here
    /// makes saving throw.
    /// </summary>
    public string TextValue
    {
        get => this._textVaule;
        set
        {
            if (this._textVaule == value)
            {
                return;
            }

            this._textVaule = value;
            this.NotifyDataChanged();
        }
    }


    /// <summary>
    /// Any alpha given here is lost on save, because WriteToXml writes only r, g and b.
    /// </summary>
    public UnityEngine.Color FontColor
    {
        get => this._fontColor;
        set
        {
            if (this._fontColor == value)
            {
                return;
            }

            this._fontColor = value;
            this.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Integer values. InitWithXml keeps the current value when the attribute is missing or not an
    /// integer.
    /// </summary>
    public int LetterSpacing
    {
        get => this._letterSpacing;
        set
        {
            if (this._letterSpacing == value)
            {
                return;
            }

            this._letterSpacing = value;
            this.NotifyDataChanged();
        }
    }

    public int LineHeight
    {
        get => this._lineHeight;
        set
        {
            if (this._lineHeight == value)
            {
                return;
            }

            this._lineHeight = value;
            this.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Also changes the value Pivot returns.
    /// </summary>
    public HorizontalAlignmentT HorizontalAlignment
    {
        get => this._horizontalAlignment;
        set
        {
            if (this._horizontalAlignment == value)
            {
                return;
            }

            this._horizontalAlignment = value;
            this.NotifyDataChanged();
        }
    }


    public VerticalAlignmentT VerticalAlignment
    {
        get => this._verticalAlignment;
        set
        {
            if (this._verticalAlignment == value)
            {
                return;
            }

            this._verticalAlignment = value;
            this.NotifyDataChanged();
        }
    }


    /// <summary>
    /// Like FontColor, alpha is dropped on save.
    /// </summary>
    public UnityEngine.Color BorderColor
    {
        get => this._borderColor;
        set
        {
            if (this._borderColor == value)
            {
                return;
            }

            this._borderColor = value;
            this.NotifyDataChanged();
        }
    }

    public bool ShowBorder
    {
        get => this._showBorder;
        set
        {
            if (this._showBorder == value)
            {
                return;
            }

            this._showBorder = value;
            this.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Defaults to 2 from the field initialiser. InitWithXml also falls back to 2 when the
    /// attribute is absent.
    /// </summary>
    public int BorderThickness
    {
        get => this._borderThickness;
        set
        {
            if (this._borderThickness == value)
            {
                return;
            }

            this._borderThickness = value;
            this.NotifyDataChanged();
        }
    }


    /// <summary>
    /// Defaults to 0, and InitWithXml resets it to 0 when the attribute is absent.
    /// </summary>
    public int BorderRadius
    {
        get => this._borderRadius;
        set
        {
            if (this._borderRadius == value)
            {
                return;
            }

            this._borderRadius = value;
            this.NotifyDataChanged();
        }
    }

    /// <summary>
    /// Neither XML method nor Clone touches these, so loaded or cloned items have both null until a
    /// caller assigns them.
    /// </summary>
    public Ins_PageItemData ParentPageItemData { get; set; }
    public Ins_SlotItemData ParentSlotItemData { get; set; }


    /// <summary>
    /// Most fields are written straight to their backing fields, so loading raises no data events.
    /// Depth and both alignments go through their setters and can notify. Attributes that are
    /// missing or fail TryParse keep the constructor defaults.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        // The base class reads its part of the same element before any text attribute is read.
        base.InitWithXml(xmlElement);

        int parsedInt;
        float parsedFloat;

        // For example, a saved Depth of -38 on a fresh item replaces -40. A missing or non-integer
        // value keeps the current depth.
        if (Int32.TryParse(xmlElement.GetAttribute(k_DepthAttributeName), out parsedInt))
        {
            this.Depth = parsedInt;
        }


        // The rect is stored as "x y w h". With a count other than four it is ignored, but a count
        // of four with a non-numeric part makes float.Parse throw.
        string[] xywh = xmlElement.GetAttribute(k_RectAttributeName).Split(' ');
        if (xywh.Length == 4)
        {
            // For example, "10 20 100 30" gives x 10, y 20, width 100, height 30. A missing
            // attribute splits to one empty string and is skipped.
            this._contentRect =
                new Rect(float.Parse(xywh[0], CultureInfo.InvariantCulture), float.Parse(xywh[1], CultureInfo.InvariantCulture),
                    float.Parse(xywh[2], CultureInfo.InvariantCulture), float.Parse(xywh[3], CultureInfo.InvariantCulture));
        }

        // Thousands separators are accepted in the invariant culture, so "1,080.5" reads as
        // 1080.5.
        if (float.TryParse(xmlElement.GetAttribute(k_RotationAttributeName),
                NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedFloat))
        {
            this._rotation = parsedFloat;
        }


        // Files older than this version stored the text unescaped. Newer files store it
        // URI-escaped, matching WriteToXml.
        if (insData != null && insData.IsOlderThan("2.0.1_40"))
        {
            this._textVaule = xmlElement.GetAttribute(k_TextValueAttributeName);
        }
        else
        {
            // For example, a saved "Step%201" reads back as "Step 1".
            this._textVaule = Uri.UnescapeDataString(xmlElement.GetAttribute(k_TextValueAttributeName));
        }


        // Read unconditionally. GetAttribute returns an empty string when the attribute is absent,
        // so a missing FontFamily sets "" rather than keeping Arial, and the same holds for
        // TextValue above.
        this._fontFamily = xmlElement.GetAttribute(k_FontFamilyAttributeName);

        // A missing or unknown style name is swallowed and leaves the default Normal.
        try
        {
            // Accepted names are those FontStyle.ToString writes in WriteToXml, such as "Bold" or
            // "BoldAndItalic".
            this._fontStyle =
                (FontStyle)Enum.Parse(typeof(FontStyle), xmlElement.GetAttribute(k_FontStyleAttributeName));
        }
        catch
        {
            // ignore
        }


        if (Int32.TryParse(xmlElement.GetAttribute(k_FontSizeAttributeName), out parsedInt))
        {
            this._fontSize = parsedInt;
        }

        // Only RGB is stored, so alpha comes back as 1 from the Color constructor. For example, "0
        // 0 0" gives opaque black.
        string[] colorValues = xmlElement.GetAttribute(k_FontColorAttributeName).Split(' ');

        // A missing attribute splits to one empty string, so the count check skips it and the
        // colour already set stays, black on a fresh item.
        if (colorValues.Length == 3)
        {
            this._fontColor = new Color(float.Parse(colorValues[0], CultureInfo.InvariantCulture),
                float.Parse(colorValues[1], CultureInfo.InvariantCulture),
                float.Parse(colorValues[2], CultureInfo.InvariantCulture));
        }

        if (Int32.TryParse(xmlElement.GetAttribute(k_LetterSpacingAttributeName), out parsedInt))
        {
            this._letterSpacing = parsedInt;
        }

        if (Int32.TryParse(xmlElement.GetAttribute(k_LineHeightAttributeName), out parsedInt))
        {
            this._lineHeight = parsedInt;
        }


        // Enum.Parse has no fallback here, so a missing HAlign or VAlign attribute throws and
        // aborts the load.
        this.VerticalAlignment =
            (VerticalAlignmentT)Enum.Parse(typeof(VerticalAlignmentT),
                xmlElement.GetAttribute(k_VerticalAlignmentAttributeName));
        // Vertical is set before horizontal, and each setter can fire OnDataChanged on its own, so
        // a listener may see one alignment changed and the other not yet.
        this.HorizontalAlignment =
            (HorizontalAlignmentT)Enum.Parse(typeof(HorizontalAlignmentT),
                xmlElement.GetAttribute(k_HorizontalAlignmentAttributeName));


        // Unlike thickness and radius, a missing border colour keeps the current value rather than
        // resetting.
        string[] borderVal = xmlElement.GetAttribute(k_BorderColorAttributeName).Split(' ');

        if (borderVal.Length == 3)
        {
            this._borderColor = new Color(float.Parse(borderVal[0], CultureInfo.InvariantCulture),
                float.Parse(borderVal[1], CultureInfo.InvariantCulture),
                float.Parse(borderVal[2], CultureInfo.InvariantCulture));
        }

        bool showBorder;
        // Boolean.TryParse ignores case, so the "True" or "False" that WriteToXml writes reads
        // back.
        if (Boolean.TryParse(xmlElement.GetAttribute(k_ShowBorderAttributeName), out showBorder))
        {
            this._showBorder = showBorder;
        }

        // A missing thickness resets to 2 instead of keeping the current value, so re-initialising
        // an existing item still yields the default.
        if (Int32.TryParse(xmlElement.GetAttribute(k_BorderThicknessAttributeName), out parsedInt))
        {
            this._borderThickness = parsedInt;
        }
        else
        {
            //默认值修改为2
            this._borderThickness = 2;
        }

        if (Int32.TryParse(xmlElement.GetAttribute(k_BorderRadiusAttributeName), out parsedInt))
        {
            this._borderRadius = parsedInt;
        }
        else
        {
            this._borderRadius = 0;
        }
    }


    /// <summary>
    /// The float fields are written with the invariant culture, matching how InitWithXml reads
    /// them, so the values read back the same under any culture.
    /// </summary>
    public override void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // The element is appended first and filled afterwards. It is created by xmlDoc, so
        // parentNode must belong to that same document or AppendChild throws.
        XmlElement node = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(node);

        node.SetAttribute("GUID", this.GUID.ToString());
        node.SetAttribute("ParentGUID", this.ParentGUID.ToString());

        node.SetAttribute(k_DepthAttributeName, this.Depth.ToString());

        // Text Rect 
        node.SetAttribute(k_RectAttributeName, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", this.ContentRect.x, this.ContentRect.y,
            this.ContentRect.width, this.ContentRect.height));

        // Invariant formatting keeps the decimal point a dot, which the invariant TryParse in
        // InitWithXml expects.
        node.SetAttribute(k_RotationAttributeName, this.Rotation.ToString(CultureInfo.InvariantCulture));

        // Escaped so that InitWithXml can unescape it for files at or after the version checked
        // there.
        node.SetAttribute(k_TextValueAttributeName, Uri.EscapeDataString(this.TextValue));
        node.SetAttribute(k_FontFamilyAttributeName, this.FontFamily);
        // Written by name, for example "Bold", which is what the Enum.Parse in InitWithXml takes
        // back.
        node.SetAttribute(k_FontStyleAttributeName, this.FontStyle.ToString());
        node.SetAttribute(k_FontSizeAttributeName, this.FontSize.ToString());
        // For example, Color(1, 0.5, 0, 0.2) is written as "1 0.5 0" and reloads with alpha 1.
        node.SetAttribute(k_FontColorAttributeName,
            string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", this.FontColor.r, this.FontColor.g, this.FontColor.b));

        node.SetAttribute(k_LetterSpacingAttributeName, this.LetterSpacing.ToString());
        node.SetAttribute(k_LineHeightAttributeName, this.LineHeight.ToString());

        // Enum names such as "Center" go straight into the file, and InitWithXml requires both
        // attributes.
        node.SetAttribute(k_HorizontalAlignmentAttributeName, this.HorizontalAlignment.ToString());
        node.SetAttribute(k_VerticalAlignmentAttributeName, this.VerticalAlignment.ToString());

        // Written as "True" or "False".
        node.SetAttribute(k_ShowBorderAttributeName, this.ShowBorder.ToString());

        node.SetAttribute(k_BorderColorAttributeName,
            string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", this.BorderColor.r, this.BorderColor.g, this.BorderColor.b));
        node.SetAttribute(k_BorderThicknessAttributeName, this.BorderThickness.ToString());
        node.SetAttribute(k_BorderRadiusAttributeName, this.BorderRadius.ToString());
    }


    public event Action OnComponentDepthChanged;

    /// <summary>
    /// Public so a caller can announce a rect change made through ContentRectWONotification when it
    /// is ready.
    /// </summary>
    public void NotifyDataChanged()
    {
        this.OnDataChanged?.Invoke();
    }

    public event Action OnDataChanged;

    public void NotifyComponenetDepthChanged()
    {
        this.OnComponentDepthChanged?.Invoke();
    }

    /// <summary>
    /// Maps the alignment pair to a widget pivot. Justify has no case in any row, so it falls
    /// through to TopLeft, as does any unmatched value.
    /// </summary>
    public UIWidget.Pivot Pivot()
    {
        // For example, Center vertical with Right horizontal gives Pivot.Right, and Bottom with
        // Left gives BottomLeft.
        switch (this.VerticalAlignment)
        {
            case VerticalAlignmentT.Top:
                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignmentT.Left: return UIWidget.Pivot.TopLeft;
                    case HorizontalAlignmentT.Center: return UIWidget.Pivot.Top;
                    case HorizontalAlignmentT.Right: return UIWidget.Pivot.TopRight;
                }

                break;
            case VerticalAlignmentT.Center:
                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignmentT.Left: return UIWidget.Pivot.Left;
                    case HorizontalAlignmentT.Center: return UIWidget.Pivot.Center;
                    case HorizontalAlignmentT.Right: return UIWidget.Pivot.Right;
                }

                break;
            case VerticalAlignmentT.Bottom:
                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignmentT.Left: return UIWidget.Pivot.BottomLeft;
                    case HorizontalAlignmentT.Center: return UIWidget.Pivot.Bottom;
                    case HorizontalAlignmentT.Right: return UIWidget.Pivot.BottomRight;
                }

                break;
        }

        return UIWidget.Pivot.TopLeft;
    }

    /// <summary>
    /// 创建副本
    /// </summary>
    /// <returns></returns>
    public Ins_TextItemData Clone()
    {
        // The initialiser runs after the constructor, replacing its defaults by writing backing
        // fields, so no events fire. Base fields such as GUID and ParentGUID are not copied here,
        // and neither are the parent page and slot references or any event subscribers. A source
        // at depth -40 gives a copy at -39.
        var cloneItem = new Ins_TextItemData()
        {
            _textVaule = this._textVaule,
            _contentRect = this._contentRect,
            _rotation = this._rotation,

            _fontSize = this._fontSize,
            _fontColor = this._fontColor,
            _fontFamily = this._fontFamily,
            _fontStyle = this._fontStyle,
            _letterSpacing = this._letterSpacing,
            _lineHeight = this._lineHeight,


            _horizontalAlignment = this._horizontalAlignment,
            _verticalAlignment = this._verticalAlignment,
            _borderColor = this._borderColor,
            _showBorder = this._showBorder,
            _borderThickness = this._borderThickness,
            _borderRadius = this._borderRadius,

            _Depth = this._Depth + 1,
        };

        return cloneItem;
    }
}
