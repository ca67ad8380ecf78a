// Stand-in for the NGUI asset's UILabel, written from the program's calls: a widget with text. The text is laid
// out by NGUIText's fixed glyph width: the overflow method wraps, clamps, shrinks or resizes the widget as the
// printed size requires. Nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    [SerializeField] private string mText = "";
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private FontStyle mFontStyle = FontStyle.Normal;
    [SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] private NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] private int mSpacingX;
    [SerializeField] private int mSpacingY;
    [SerializeField] private int mMaxLineCount;
    [SerializeField] private bool mEncoding = true;
    [SerializeField] private Object mFont;
    [SerializeField] private bool mUseEllipsisText;
    [SerializeField] private string mEllipsisText = "";

    /// <summary>True when the label shows a link (its text is drawn and clicked as one).</summary>
    public bool mIsALink;

    private string mProcessedText = "";
    private int mFinalFontSize;
    private Vector2 mPrintedSize;
    private bool mShouldBeProcessed = true;
    private bool mProcessing;

    public string text
    {
        get => mText;
        set
        {
            if (value == null) value = "";
            if (mText == value) return;
            mText = value;
            MarkAsChanged();
        }
    }

    /// <summary>The font (bitmap or dynamic) the label uses.</summary>
    public Object ambigiousFont
    {
        get => mFont;
        set
        {
            mFont = value;
            MarkAsChanged();
        }
    }

    public int fontSize
    {
        get => mFontSize;
        set
        {
            value = Mathf.Clamp(value, 0, 256);
            if (mFontSize == value) return;
            mFontSize = value;
            MarkAsChanged();
        }
    }

    public int defaultFontSize => mFontSize;

    /// <summary>The size the text is printed at: smaller than fontSize when ShrinkContent had to shrink it.</summary>
    public int finalFontSize
    {
        get
        {
            if (mShouldBeProcessed) ProcessText();
            return mFinalFontSize;
        }
    }

    public FontStyle fontStyle
    {
        get => mFontStyle;
        set
        {
            if (mFontStyle == value) return;
            mFontStyle = value;
            MarkAsChanged();
        }
    }

    public Overflow overflowMethod
    {
        get => mOverflow;
        set
        {
            if (mOverflow == value) return;
            mOverflow = value;
            MarkAsChanged();
        }
    }

    public NGUIText.Alignment alignment
    {
        get => mAlignment;
        set
        {
            if (mAlignment == value) return;
            mAlignment = value;
            MarkAsChanged();
        }
    }

    public int spacingX
    {
        get => mSpacingX;
        set
        {
            if (mSpacingX == value) return;
            mSpacingX = value;
            MarkAsChanged();
        }
    }

    public int spacingY
    {
        get => mSpacingY;
        set
        {
            if (mSpacingY == value) return;
            mSpacingY = value;
            MarkAsChanged();
        }
    }

    public float effectiveSpacingY => mSpacingY;

    public int maxLineCount
    {
        get => mMaxLineCount;
        set
        {
            if (mMaxLineCount == value) return;
            mMaxLineCount = Mathf.Max(value, 0);
            MarkAsChanged();
        }
    }

    public bool supportEncoding
    {
        get => mEncoding;
        set
        {
            mEncoding = value;
            MarkAsChanged();
        }
    }

    /// <summary>When the text is cut, the cut text ends with "..." followed by ellipsisText.</summary>
    public bool useEllipsisText
    {
        get => mUseEllipsisText;
        set
        {
            mUseEllipsisText = value;
            MarkAsChanged();
        }
    }

    public string ellipsisText
    {
        get => mEllipsisText;
        set
        {
            mEllipsisText = value ?? "";
            MarkAsChanged();
        }
    }

    public string processedText
    {
        get
        {
            if (mShouldBeProcessed) ProcessText();
            return mProcessedText;
        }
    }

    public Vector2 printedSize
    {
        get
        {
            if (mShouldBeProcessed) ProcessText();
            return mPrintedSize;
        }
    }

    public override Pivot pivot
    {
        get => base.pivot;
        set
        {
            base.pivot = value;
            MarkAsChanged();
        }
    }

    public override void MarkAsChanged()
    {
        mShouldBeProcessed = true;
        if (!mProcessing) ProcessText();
    }

    public void Invalidate(bool includeChildren)
    {
        MarkAsChanged();
        if (!includeChildren) return;
        foreach (var w in GetComponentsInChildren<UIWidget>())
        {
            if (w != this) w.MarkAsChanged();
        }
    }

    public override void Update()
    {
        base.Update();
        if (mShouldBeProcessed) ProcessText();
    }

    /// <summary>Loads this label's settings into NGUIText.</summary>
    public void UpdateNGUIText()
    {
        NGUIText.fontSize = mFinalFontSize > 0 ? mFinalFontSize : mFontSize;
        NGUIText.fontStyle = mFontStyle;
        NGUIText.rectWidth = mWidth;
        NGUIText.rectHeight = mHeight;
        NGUIText.regionWidth = mOverflow == Overflow.ResizeFreely ? 1000000 : mWidth;
        NGUIText.regionHeight = mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight ? 1000000 : mHeight;
        NGUIText.maxLines = mMaxLineCount;
        NGUIText.spacingX = mSpacingX;
        NGUIText.spacingY = mSpacingY;
        NGUIText.encoding = mEncoding;
        NGUIText.tint = mColor;
        // NGUI derives the font scale and pixel density from the font in use. This stub fixes both
        // at 1 and never reads the font set through ambigiousFont, so changing the font has no
        // effect on layout.
        NGUIText.fontScale = 1f;
        NGUIText.pixelDensity = 1f;
        NGUIText.alignment = mAlignment == NGUIText.Alignment.Automatic
            ? (pivotOffset.x < 0.25f ? NGUIText.Alignment.Left : pivotOffset.x > 0.75f ? NGUIText.Alignment.Right : NGUIText.Alignment.Center)
            : mAlignment;
        NGUIText.Update();
    }

    public void ProcessText() => ProcessText(false, true);

    /// <summary>Lays the text out: wraps it, then (by the overflow method) resizes the widget, shrinks the font or cuts the text.</summary>
    public void ProcessText(bool legacyMode, bool full)
    {
        // legacyMode is never read in this stub. In NGUI it changes the area the text is fitted
        // into, so both values of the flag give the same result here.
        if (mProcessing) return;
        mProcessing = true;
        try
        {
            mShouldBeProcessed = false;
            mFinalFontSize = mFontSize;
            UpdateNGUIText();
            string wrapped;
            var fits = NGUIText.WrapText(mText, out wrapped);
            if (mOverflow == Overflow.ShrinkContent && !fits)
            {
                for (var size = mFontSize - 1; size >= 1 && !fits; size--)
                {
                    mFinalFontSize = size;
                    UpdateNGUIText();
                    fits = NGUIText.WrapText(mText, out wrapped);
                }
            }
            if (!fits && mUseEllipsisText)
            {
                wrapped = CutWithEllipsis(wrapped);
            }
            mProcessedText = wrapped;
            mPrintedSize = NGUIText.CalculatePrintedSize(mProcessedText);
            if (full && mOverflow == Overflow.ResizeFreely)
            {
                base.SetDimensions(Mathf.CeilToInt(mPrintedSize.x), Mathf.CeilToInt(mPrintedSize.y));
            }
            else if (full && mOverflow == Overflow.ResizeHeight)
            {
                base.SetDimensions(mWidth, Mathf.CeilToInt(mPrintedSize.y));
            }
        }
        finally
        {
            mProcessing = false;
        }
    }

    /// <summary>The last line shortened so that it still fits with "..." and the ellipsis text after it.</summary>
    private string CutWithEllipsis(string wrapped)
    {
        var tail = "..." + mEllipsisText;
        var lastBreak = wrapped.LastIndexOf('\n');
        var head = lastBreak >= 0 ? wrapped.Substring(0, lastBreak + 1) : "";
        var last = lastBreak >= 0 ? wrapped.Substring(lastBreak + 1) : wrapped;
        var advance = NGUIText.GlyphAdvance;
        var room = advance > 0f ? Mathf.FloorToInt((NGUIText.regionWidth + NGUIText.finalSpacingX) / advance) : last.Length + tail.Length;
        var keep = Mathf.Clamp(room - tail.Length, 0, last.Length);
        return head + last.Substring(0, keep) + tail;
    }

    private static readonly Regex s_Url = new Regex(@"\[url=([^\]]*)\](.*?)\[/url\]");

    /// <summary>The url of the [url=...] link printed under the world position, or null.</summary>
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        var index = GetCharacterIndexAtPosition(worldPos);
        if (index < 0) return null;
        var plainIndex = 0;
        var last = 0;
        foreach (Match m in s_Url.Matches(mText))
        {
            plainIndex += NGUIText.StripSymbols(mText.Substring(last, m.Index - last)).Length;
            var linkLength = NGUIText.StripSymbols(m.Groups[2].Value).Length;
            if (index >= plainIndex && index < plainIndex + linkLength) return m.Groups[1].Value;
            plainIndex += linkLength;
            last = m.Index + m.Length;
        }
        return null;
    }

    /// <summary>Index in the printed (markup-free) text of the character under the world position, or -1.</summary>
    public int GetCharacterIndexAtPosition(Vector3 worldPos)
    {
        var lines = processedText.Split('\n');
        UpdateNGUIText();
        var local = transform.InverseTransformPoint(worldPos);
        var corners = localCorners;
        var lineIndex = Mathf.FloorToInt((corners[1].y - local.y) / Mathf.Max(1f, NGUIText.finalLineHeight));
        if (lineIndex < 0 || lineIndex >= lines.Length) return -1;
        var line = lines[lineIndex];
        var lineWidth = NGUIText.LineWidth(line);
        var x0 = NGUIText.alignment == NGUIText.Alignment.Right ? corners[2].x - lineWidth
            : NGUIText.alignment == NGUIText.Alignment.Center ? (corners[0].x + corners[2].x - lineWidth) * 0.5f
            : corners[0].x;
        var column = Mathf.FloorToInt((local.x - x0) / Mathf.Max(0.01f, NGUIText.GlyphAdvance));
        if (column < 0 || column >= line.Length) return -1;
        var index = column;
        for (var i = 0; i < lineIndex; i++) index += lines[i].Length;
        return index;
    }
}
