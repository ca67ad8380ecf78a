/*
 * Shows one entry of a step's parts list: a part thumbnail, a count label such as "3x", and a
 * sprite that marks chrome or metallic colours. The owning parts list first sets
 * TextureWidth/TextureHeight, the widget rect, the component scale and the font settings. It then
 * sets Count, Part and StepItemData and calls UpdateAll. UpdateLayout centres the texture in the
 * widget and then places the label through UpdateFontStyle, which does nothing until StepItemData
 * is set. Count marks the label dirty only when the value changes, and UpdateAll rewrites the text
 * only while that flag is set.
 */
using Studio.DataModel.Info;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_StepItem_PartItem : MonoBehaviour
{
    /// <summary>
    /// this does NOT scale with render or preview component scale. this is a render factor for increasing
    /// the rendering quality. It can't be anything other than a number of the form 2^n, otherwise there will
    /// be one pixel discrepancy between the rendered default preview scale image and custom render scale images
    /// </summary>
    public static float PartItemScaleBase = 2;
    /// <summary>
    /// Multiplier for every pixel size on this item. SetComponentScale re-lays out only when this
    /// value changes.
    /// </summary>
    int m_componentScale = 1;

    string m_fontFamily = "Arial";
    FontStyle m_fontStyle = FontStyle.Bold;
    int m_fontSize = 14;
    Color m_fontcolor = Color.black;
    private Ins_FontManager _insFontManager;

    public UILabel m_count;
    public UITexture m_texture;
    public UISprite m_Material;
    /// <summary>
    /// Zenject method injection supplies the font manager that UpdateFontStyle calls whenever the
    /// label's font differs from the requested one.
    /// </summary>
    [Inject]
    public void Init(Ins_FontManager insFontManager)
    {
        _insFontManager = insFontManager;
    }

    /// <summary>
    /// Write-only switch for the count dirty flag. Setting it to true makes the next UpdateAll
    /// rewrite the label even if Count did not change.
    /// </summary>
    public bool IsNeedUpdateAll
    {
        set
        {
            m_isNeedUpdateCount = value;
        }
    }
    bool m_isNeedUpdateCount = false;

    bool m_isForRendering = false;
    public bool IsForRendering {
        get
        {
            return m_isForRendering;
        }

        set
        {
            m_isForRendering = value;
        }
    }

    public int TextureWidth { get; set; }
    public int TextureHeight { get; set; }

    int m_countValue;
    /// <summary>
    /// Setting the same value twice returns early, so the flag cleared by the last UpdateAll stays
    /// cleared. For example, 3 then 3 leaves the text alone, while 3 then 4 marks it for rewrite.
    /// </summary>
    public int Count
    {
        set
        {
            if (m_countValue == value)
            {
                return;
            }
            m_countValue = value;
            m_isNeedUpdateCount = true;
        }
    }

    /// <summary>
    /// copy of the step item data on first page that this component is added to
    /// </summary>
    public Ins_StepItemData StepItemData { get; set; }

    LDrawPart m_part;
    public LDrawPart Part
    {
        get
        {
            return m_part;
        }
        set
        {
            m_part = value;
        }
    }

    /// <summary>
    /// If the scale is unchanged, nothing is re-laid out. Callers that changed sizes must then call
    /// UpdateLayout themselves.
    /// </summary>
    public void SetComponentScale(int newScale)
    {
        if (newScale == m_componentScale)
        {
            return;
        }
        m_componentScale = newScale;
        UpdateLayout();
    }

    /// <summary>
    /// update label and texture's position and size
    /// </summary>
    public void UpdateLayout()
    {
        UIWidget widget = GetComponent<UIWidget>();
        // Integer centring inside the widget. For a 100x80 widget and a 60x40 texture, x = 20 and
        // y = -80 + 20 = -60. Odd leftovers truncate, so a width of 101 still gives x = 20.
        m_texture.SetRect((widget.width - TextureWidth) / 2, -widget.height + (widget.height - TextureHeight) / 2, TextureWidth, TextureHeight);
        UpdateFontStyle();
    }

    /// <summary>
    /// update font family
    /// </summary>
    public void SetFontStyle(string fontFamily,FontStyle fontStyle, int fontSize, Color fontcolor)
    {
        m_fontFamily = fontFamily;
        m_fontStyle = fontStyle;
        m_fontSize = fontSize;
        m_fontcolor = fontcolor;
    }

    /// <summary>
    /// update font family
    /// </summary>
    public void UpdateFontStyle()
    {
        if (StepItemData == null)
        {
            return;
        }
        // Points are converted to pixels and then multiplied by the scale. Whatever pixel size p
        // the conversion gives, scale 2 makes it 2p.
        int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(m_fontSize) * m_componentScale;
        // The manager is asked to swap fonts only when family, style or size actually differ, so
        // repeated layouts do not reload the font.
        if (!m_count.ambigiousFont.name.Equals(m_fontFamily) || m_count.fontStyle != m_fontStyle || m_count.fontSize != fontSize)
        {
            _insFontManager.ChangeFontForLabel(m_count, m_fontFamily, m_fontStyle, fontSize);
        }
        // The size is applied again if the label still differs after the manager call.
        if (m_count.fontSize != fontSize)
        {
            m_count.fontSize = fontSize;
        }
        m_count.color = m_fontcolor;

        UIWidget widget = GetComponent<UIWidget>();
        // Horizontal inset of 4 px per scale step, applied on both sides. The label width is
        // therefore the widget width minus twice this value.
        float _step = 4 * m_componentScale;
        Vector2 partCountUnits = Ins_StyleHelper.LengthUnit.ConvertUnits(StepItemData.PartsListFontOffsetInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, -1) * m_componentScale;
        // Worked example: widget height 80, scale 1, font size 18 and offset y 0 give y = -80 + 4
        // - 18 = -94. The label is as tall as the font size.
        m_count.SetRect(_step + partCountUnits.x, -widget.height + 4 * m_componentScale - (fontSize + partCountUnits.y), widget.width - 2 * _step, fontSize);
    }

    /// <summary>
    /// update with the latest GetPartCount result.
    /// the purpose of this design is to decrease the CPU usage.
    /// </summary>
    public void UpdateAll(bool forRendering = false)
    {
        // Without a label assigned, neither the text nor the material sprite is refreshed.
        if (m_count == null)
            return;
        if (m_isNeedUpdateCount)
        {
            // A count of 12 becomes "12x". The flag is cleared so later calls skip the string
            // work.
            m_count.text = m_countValue.ToString() + "x";
            m_isNeedUpdateCount = false;
        }
        // StepItemData must be set by now. With scale base 2 and a parts-list scale of 0.5, the
        // part scale passed on is 1.
        updateMaterial(m_Material, m_part, PartItemScaleBase * StepItemData.PartsListPartScale, m_componentScale);
    }

    /// <summary>
    /// Shared with the parts list's scale base. The sprite is shown only for chrome or metallic
    /// colours and is pinned at the top-right position that TextureSizeManager reports. Only scales
    /// 1, 2, 4 and 8 pick a sprite name; any other scale keeps whatever name the sprite already
    /// had.
    /// </summary>
    public static void updateMaterial(UISprite materialSprite, LDrawPart part, float partScale, int componentScale)
    {
        ColorType _colorType = part.LDrawColor.ColorType;
        if (_colorType == ColorType.Chrome || _colorType == ColorType.Metallic)
        {
            materialSprite.gameObject.SetActive(true);
            materialSprite.transform.localPosition = TextureSizeManager.GetNonEmptyRightTopPosition(part, partScale, componentScale);
            if (part.LDrawColor.ColorType == ColorType.Chrome)
            {
                if (componentScale == 1)
                    materialSprite.spriteName = "chrome";
                else if (componentScale == 2)
                    materialSprite.spriteName = "chrome@2x";
                else if (componentScale == 4)
                    materialSprite.spriteName = "chrome@4x";
                else if (componentScale == 8)
                    materialSprite.spriteName = "chrome@8x";
            }
            else
            {
                if (componentScale == 1)
                    materialSprite.spriteName = "metallic";
                else if (componentScale == 2)
                    materialSprite.spriteName = "metallic@2x";
                else if (componentScale == 4)
                    materialSprite.spriteName = "metallic@4x";
                else if (componentScale == 8)
                    materialSprite.spriteName = "metallic@8x";
            }
            // Square sprite of 32 * scale * partScale / 2, truncated. Scale 2 with part scale 1
            // gives 32, and scale 1 with part scale 1.5 gives 24.
            materialSprite.width = (int)(32 * componentScale * partScale / 2);
            materialSprite.height = (int)(32 * componentScale * partScale / 2);
        }
        else
        {
            // All other colour types hide the marker.
            materialSprite.gameObject.SetActive(false);
        }
    }
}
