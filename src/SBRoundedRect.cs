/*
 * Bakes a small rounded-rectangle texture, with an optional border, into a UITexture, and sets the
 * widget's border insets so the corner squares stay a fixed size while the middle stretches.
 * UpdateTexture stores the requested settings, clamps the border and corner radii against the
 * shorter side, shifts the widget anchors, then calls CreateTexture. CreateTexture paints the
 * straight edges and the centre directly. It hands each of the four corner squares to FillCorner
 * or FillOuterCorner, which antialias pixels near an arc through CalculateColorForPixel.
 * CreateTexture sets the adjusted colours and the corner helpers read them, so those helpers must
 * run after it.
 */
using UnityEngine;
using Mathf = UnityEngine.Mathf;

public class SBRoundedRect : MonoBehaviour
{
    public UITexture m_uiTexture;
    public const int MIN_BORDER_SIZE = 2;
    public const int MIN_ROUND_SIZE = 2;
    public Color m_bgColor;
    public Color m_borderColor;
    /// <summary>
    /// Working copies of the two colours: when one is fully transparent it takes the other's RGB
    /// with alpha 0, so edge blending only fades alpha instead of pulling in a foreign hue.
    /// </summary>
    private Color m_adjustedBgColor;
    private Color m_adjustedBorderColor;
    public bool m_isInsideRect;
    private bool currIsInsideRect;
    public int m_roundSize = 8;
    public int m_borderSize = 4;
    private Color currBgColor = Color.white;
    private Color currBorderColor = Color.black;
    private int currRoundSize = -1;
    private int currBorderSize = -1;
    /// <summary>
    /// The texture this component created; only this one is ever destroyed, so a texture assigned
    /// from elsewhere is left alone.
    /// </summary>
    private Texture2D m_generatedTex;
    
    /// <summary>
    /// Resamples source to the target size by bilinear lookup at normalized coordinates, one pixel
    /// at a time.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source,int targetWidth,int targetHeight) {  
	    Texture2D result=new Texture2D(targetWidth,targetHeight,source.format,true);  
	    Color[] rpixels=result.GetPixels(0);  
	    float incX=(1.0f/(float)targetWidth);  
	    float incY=(1.0f/(float)targetHeight);  
	    for(int px=0; px<rpixels.Length; px++) {  
		    // The pixel array is row-major: with targetWidth 4, px 6 is column 2 of row 1, sampled
		    // at u = 0.5, v = 1/targetHeight.
		    rpixels[px] = source.GetPixelBilinear(incX*((float)px%targetWidth),  
		    incY*((float)Mathf.Floor(px/targetWidth)));  
	    }  
	    result.SetPixels(rpixels,0);  
	    result.Apply();  
        return result;  
    } 
    
    //withinRectAndFillOutsideCorner==true，圆角矩形的宽高不包含圆角
    public void UpdateTexture(int width, int height, Color bgColor, int borderSize, Color borderColor, int roundSize,bool withinRectAndFillOutsideCorner = false, int offset= 0)
    {
        // The settings are stored before the null check, so they are kept even when there is no
        // widget to draw into.
        m_roundSize = currRoundSize = roundSize;
        m_borderSize = currBorderSize = borderSize;
        m_isInsideRect = currIsInsideRect = withinRectAndFillOutsideCorner;

        m_bgColor = currBgColor = bgColor;
        m_borderColor = currBorderColor = borderColor;
        if (m_uiTexture == null)
        {
            return;
        }

        if (borderSize > 0)
        {
            // Every clamp below is measured against the shorter side of the requested size.
            int texBaseWidth  = Mathf.Min(width, height);//defalut contain round corner
            int outterWidth = 0;
            int texRoundSize  = 0;
            int outterRoundSize = 0;
            int roundCornerBorderSize = 0;
            
            // In this mode the anchors do not grow, and an outer radius of -1 makes FillCorner
            // skip the outer arc, so the area outside the inner arc stays solid border colour.
            if(withinRectAndFillOutsideCorner){     //withinRectAndFillOutsideCorner==true，圆角矩形的宽高不包含圆角
                //外边框的粗细最大不超过短边
                borderSize = Mathf.Min(borderSize, texBaseWidth);
                //填充矩形外侧的边角
                outterRoundSize = -1;
                //填充矩形内侧的边角半径
                int texRoundInnerSize = texBaseWidth / 2 - borderSize;
                // Example: 100x60, border 4, round 30 gives 60/2 - 4 = 26, so the inner radius
                // becomes 26.
                texRoundSize = Mathf.Min(roundSize, texRoundInnerSize);
            }else{                                  //withinRectAndFillOutsideCorner==false，矩形的宽高包含圆角
                 //外边框的粗细最大不超过短边
                borderSize = Mathf.Min(borderSize, texBaseWidth);
                // Half the border (integer division, so border 5 gives 2) sits outside the
                // requested rect, which is why the anchors are pushed out by this amount.
                int borderExSize = Mathf.FloorToInt(borderSize / 2) ;
                outterWidth = borderExSize;
                // With roundSize <= 0 both radii stay 0, and FillCorner paints the corner squares
                // in plain border colour, giving square corners.
                if (roundSize > 0)
                {
                    //外部圆角的半径最大不超过中线
                    int texRoundExSize = texBaseWidth / 2 + borderExSize;
                    // Example: shorter side 60, border 4, round 8 gives borderExSize 2 and a cap
                    // of 32, so the outer radius is 8 and the inner radius is 8 - 4 = 4. Any
                    // request below 2 is raised to MIN_ROUND_SIZE.
                    outterRoundSize = Mathf.Max(Mathf.Min(roundSize, texRoundExSize), MIN_ROUND_SIZE);
                    //内部圆角的半径 = 外部圆角半径 - 边框大小
                    texRoundSize = Mathf.Max(outterRoundSize - borderSize, 0);
                }
            }

            // Each edge moves outward by outterWidth plus offset; in the inside mode only offset
            // applies.
            m_uiTexture.leftAnchor.absolute = -outterWidth - offset;
            m_uiTexture.rightAnchor.absolute = outterWidth + offset;
            m_uiTexture.bottomAnchor.absolute = -outterWidth- offset;
            m_uiTexture.topAnchor.absolute = outterWidth + offset;

            // Thickness of the corner square that must not stretch: the border plus the inner
            // radius.
            roundCornerBorderSize = borderSize + texRoundSize;
            int btmSideBotherSize = 1;
            // The inset is the corner square plus one pixel. Example: corner 8 gives a 24x24
            // texture with insets of 9, leaving a 6-pixel uniform middle to stretch.
            m_uiTexture.border = new Vector4((roundCornerBorderSize + btmSideBotherSize), (roundCornerBorderSize + btmSideBotherSize), (roundCornerBorderSize + btmSideBotherSize), (roundCornerBorderSize + btmSideBotherSize));

            // The old generated texture is freed before it is replaced, so repeated updates do not
            // pile up textures.
            if (m_uiTexture.mainTexture != null && m_uiTexture.mainTexture == m_generatedTex)
            {
                DestroyImmediate(m_uiTexture.mainTexture, true);
            }
            // The texture is the two corner squares plus 8 pixels of uniform edge and centre.
            m_uiTexture.mainTexture = m_generatedTex = CreateTexture(roundCornerBorderSize * 2 + 8, roundCornerBorderSize * 2 + 8, borderSize, texRoundSize, outterRoundSize);
            // A white tint lets the baked colours show as painted.
            m_uiTexture.color = Color.white;
        }
        else
        {
            m_uiTexture.leftAnchor.absolute = 0;
            m_uiTexture.rightAnchor.absolute = 0;
            m_uiTexture.bottomAnchor.absolute = 0;
            m_uiTexture.topAnchor.absolute = 0;

            // With no border, one radius serves as both arcs. Example: 40x30 with round 20 clamps
            // to 15, giving a 38x38 texture and insets of 16.
            if (roundSize > 0)
            {
                int texWidth = Mathf.Min(width, height) / 2;
                roundSize = Mathf.Min(Mathf.Max(roundSize, MIN_BORDER_SIZE), texWidth);
                
                int btmSideBotherSize = 1;
                m_uiTexture.border = new Vector4((roundSize + btmSideBotherSize), (roundSize + btmSideBotherSize), (roundSize + btmSideBotherSize), (roundSize + btmSideBotherSize));
                
                if (m_uiTexture.mainTexture != null && m_uiTexture.mainTexture == m_generatedTex)
                {
                    DestroyImmediate(m_uiTexture.mainTexture, true);
                }
                // Inner and outer radius are equal, so each corner is background inside the arc
                // and transparent beyond it, with an antialiased rim.
                m_uiTexture.mainTexture = m_generatedTex = CreateTexture(roundSize * 2 + 8, roundSize * 2 + 8, 0, roundSize,roundSize);
                m_uiTexture.color = Color.white;
            }
            else
            {
                // With neither border nor rounding, a plain white texture is tinted with the
                // background colour.
                m_uiTexture.mainTexture = Texture2D.whiteTexture;
                m_uiTexture.color = m_bgColor;
            }
        }
    }

    /// <summary>
    /// Reads m_bgColor and m_borderColor rather than parameters; UpdateTexture sets them before
    /// calling here.
    /// </summary>
    private Texture2D CreateTexture(int texWidth, int texHeight, int borderSize, int roundSizeInner, int roundSizeOuter)
    {
        var tex = new Texture2D(texWidth, texHeight, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        // Side of each corner square, which the helpers fill in place of the main loop.
        int cornerSize = borderSize + roundSizeInner;

        m_adjustedBgColor = m_bgColor;
        m_adjustedBorderColor = m_borderColor;
        // Only one side is adjusted: if both alphas are 0, or both are above 0, the colours pass
        // through unchanged.
        if (m_adjustedBgColor.a == 0 && m_adjustedBorderColor.a > 0)
        {
            m_adjustedBgColor = GetTransParentColor(m_adjustedBorderColor);
        }
        if (m_adjustedBorderColor.a == 0 && m_adjustedBgColor.a > 0)
        {
            m_adjustedBorderColor = GetTransParentColor(m_adjustedBgColor);
        }

        // Fills everything except the four corner squares; a pixel within borderSize of any edge
        // gets the border colour.
        for (int x = 0; x < texWidth; x++)
        {
            bool isInCorner = x < cornerSize || x >= texWidth - cornerSize;
            bool isInBorder = x < borderSize || x >= texWidth - borderSize;
            for (int y = 0; y < texHeight; y++)
            {
                bool isInCornerVertical = y < cornerSize || y >= texHeight - cornerSize;
                if(isInCorner && isInCornerVertical) continue;

                bool isBorder = isInBorder || y < borderSize || y >= texHeight - borderSize;
                tex.SetPixel(x, y, isBorder ? m_adjustedBorderColor : m_adjustedBgColor);
            }
        }
        
        // This branch is taken when the border is thicker than the outer radius, so there is no
        // inner arc. Example: border 10, round 4 gives outer 4, inner 0 and cornerSize 10, which
        // is more than 4.
        if(roundSizeOuter >0 && roundSizeOuter < cornerSize){       //带有外部round的实现
            // 四个边角
            FillOuterCorner(ref tex,  cornerSize, roundSizeOuter, 0, 0, new Vector2(roundSizeOuter, roundSizeOuter), new Vector2(cornerSize, cornerSize));
            FillOuterCorner(ref tex,  cornerSize, roundSizeOuter, tex.width - cornerSize, 0, new Vector2(tex.width-roundSizeOuter, roundSizeOuter), new Vector2(tex.width - cornerSize, cornerSize));
            FillOuterCorner(ref tex,  cornerSize, roundSizeOuter, 0, tex.height - cornerSize, new Vector2(roundSizeOuter, tex.height-roundSizeOuter), new Vector2(cornerSize, tex.height - cornerSize));
            FillOuterCorner(ref tex,  cornerSize, roundSizeOuter, tex.width - cornerSize, tex.height - cornerSize, new Vector2(tex.width-roundSizeOuter, tex.height-roundSizeOuter), new Vector2(tex.width - cornerSize, tex.height - cornerSize));
        }else{
            // 四个边角
            FillCorner(ref tex,  cornerSize, roundSizeInner,roundSizeOuter, 0, 0, new Vector2(cornerSize, cornerSize));
            FillCorner(ref tex,  cornerSize, roundSizeInner,roundSizeOuter, tex.width - cornerSize, 0, new Vector2(tex.width - cornerSize, cornerSize));
            FillCorner(ref tex,  cornerSize, roundSizeInner,roundSizeOuter, 0, tex.height - cornerSize, new Vector2(cornerSize, tex.height - cornerSize));
            FillCorner(ref tex,  cornerSize, roundSizeInner,roundSizeOuter, tex.width - cornerSize, tex.height - cornerSize, new Vector2(tex.width - cornerSize, tex.height - cornerSize));
        }

        tex.Apply();

        return tex;
    }

    /// <summary>
    /// Distances are measured from the square's inner corner, passed as center. Within 1.5 of
    /// either arc the pixel is antialiased; beyond the outer radius it is transparent; inside the
    /// inner radius it is background; otherwise it is border.
    /// </summary>
    void FillCorner(ref Texture2D tex, int cornerSize, int roundSizeInner, int roundSizeOuter,int startX, int startY, Vector2 center)
    {
        for (int x = startX; x < startX + cornerSize; x++)
        {
            for (int y = startY; y < startY + cornerSize; y++)
            {
                float dist = Vector2.Distance(center, new Vector2(x, y));

                if (roundSizeInner > 0 && Mathf.Abs(dist - roundSizeInner) < 1.5f || roundSizeOuter > 0 && Mathf.Abs(dist - roundSizeOuter) < 1.5f)
                {
                    Color color = CalculateColorForPixel(x, y, center, roundSizeInner, roundSizeOuter);
                    tex.SetPixel(x, y, color);
                }
                else if (roundSizeOuter > 0 && dist > roundSizeOuter)
                {
                    tex.SetPixel(x, y, GetTransParentColor(m_adjustedBorderColor));
                }
                else if (roundSizeInner > 0 && dist < roundSizeInner)
                {
                    tex.SetPixel(x, y, m_adjustedBgColor);
                }
                else
                {
                    tex.SetPixel(x, y, m_adjustedBorderColor);
                }
            }
        }
    }

    /// <summary>
    /// Paints the corner as border except the small square of side roundSizeOuter at the texture
    /// corner, which is rounded about centerOuter.
    /// </summary>
    void FillOuterCorner(ref Texture2D tex, int cornerSize, int roundSizeOuter, int startX, int startY, Vector2 centerOuter, Vector2 cornerStart)
    {
        for (int x = startX; x < startX + cornerSize; x++)
        {
            for (int y = startY; y < startY + cornerSize; y++)
            {
                float offset = (cornerSize-roundSizeOuter);
                // Example: cornerSize 10 and outer 4 give offset 6. In the bottom-left square, any
                // pixel with x or y of 4 or more is border, so only 0..3 by 0..3 is left for the
                // arc.
                if(Mathf.Abs(cornerStart.x - x) <= offset || Mathf.Abs(cornerStart.y - y) <= offset){
                    tex.SetPixel(x, y, m_adjustedBorderColor);
                    continue;
                }

                float distOut = Vector2.Distance(centerOuter, new Vector2(x, y));

                if (roundSizeOuter > 0 && Mathf.Abs(distOut - roundSizeOuter) < 1.5f)
                {
                    Color color = CalculateColorForPixel(x, y, centerOuter, 0, roundSizeOuter);
                    tex.SetPixel(x, y, color);
                }
                else if (roundSizeOuter > 0 && distOut > roundSizeOuter)
                {
                    tex.SetPixel(x, y, GetTransParentColor(m_adjustedBorderColor));
                }
                else
                {
                    tex.SetPixel(x, y, m_adjustedBorderColor);
                }
            }
        }
    }

    /// <summary>
    /// Supersamples the pixel on a 3x3 grid and sorts each sample into background (inside the inner
    /// radius), outside (beyond the outer radius) or border. An inner radius of 0 yields no
    /// background samples, and an outer radius of -1 yields no outside samples.
    /// </summary>
    Color CalculateColorForPixel(int x, int y, Vector2 center, int roundSizeInner, int roundSizeOuter)
    {
        int outCount = 0, borderCount = 0, bgCount = 0;
        int aaLevel = 3;
        float subPixArea = 1.0f / aaLevel;

        for (int i = 0; i < aaLevel; i++)
        {
            for (int j = 0; j < aaLevel; j++)
            {
                Vector2 subPixel = new Vector2(x + subPixArea * (i + 0.5f), y + subPixArea * (j + 0.5f));
                float distFromCenter = Vector2.Distance(center, subPixel);

                if (roundSizeInner >= 0 && distFromCenter < roundSizeInner)
                {// bg
                    bgCount++;
                }
                else if (roundSizeOuter >= 0 && distFromCenter > roundSizeOuter)
                {// out
                    outCount++;
                }
                else
                {
                    borderCount++;
                }
            }
        }

        int totalSubPixels = aaLevel * aaLevel;
        Color resultColor;

        if (bgCount + borderCount > 0)
        {
            Color transparentColor = GetTransParentColor(m_adjustedBorderColor);
            // mix 3 colors
            float bgPer = (float)bgCount / (float)totalSubPixels;
            float bdPer = (float)borderCount / (float)totalSubPixels;
            float outPer = (float)outCount / (float)totalSubPixels;

            // The channels are mixed as the root of weighted squares. For opaque white border
            // samples, 4 border and 5 outside give RGB 1 and alpha 1 - sqrt(5/9), about 0.25.
            float r = Mathf.Pow(m_adjustedBgColor.r, 2) * bgPer
            + Mathf.Pow(m_adjustedBorderColor.r, 2) * bdPer
            + Mathf.Pow(transparentColor.r, 2) * outPer;
            float g = Mathf.Pow(m_adjustedBgColor.g, 2) * bgPer
                      + Mathf.Pow(m_adjustedBorderColor.g, 2) * bdPer
                      + Mathf.Pow(transparentColor.g, 2) * outPer;

            float b = Mathf.Pow(m_adjustedBgColor.b, 2) * bgPer
                      + Mathf.Pow(m_adjustedBorderColor.b, 2) * bdPer
                      + Mathf.Pow(transparentColor.b, 2) * outPer;

            float a = Mathf.Pow((1 - m_adjustedBgColor.a), 2) * bgPer   
                      + Mathf.Pow((1 - m_adjustedBorderColor.a), 2) * bdPer
                      + Mathf.Pow((1 - transparentColor.a), 2) * outPer;

            resultColor = new Color(Mathf.Pow(r, 0.5f), Mathf.Pow(g, 0.5f), Mathf.Pow(b, 0.5f), 1-Mathf.Pow(a, 0.5f));
        }
        else
        {
            // If every sample fell outside, the pixel centre decides which transparent colour to
            // use.
            var min =  Vector2.Distance(center, new Vector2(x + 0.5f, y + 0.5f));
            if (roundSizeOuter >= 0 && min >= roundSizeOuter)
            {
                resultColor = GetTransParentColor(m_adjustedBorderColor);
            }
            else
            {
                resultColor = GetTransParentColor(m_adjustedBgColor);
            }
        }

        return resultColor;
    }

    /// <summary>
    /// Keeps the RGB and zeroes only the alpha, so bilinear filtering toward empty pixels does not
    /// darken the edge.
    /// </summary>
    Color GetTransParentColor(Color srcColor)
    {
        Color result = srcColor;
        result.a = 0;
        return result;
    }

    public delegate Texture TexCallback();
}
