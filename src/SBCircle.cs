/*
 * Draws a rounded-rectangle or disc texture at run time for a UITexture, with an optional border,
 * and anti-aliases the curved edges. UpdateTexture stores the colors and border size. It then
 * works out the radii and pushes the widget's anchors outward by half the border plus an offset.
 * It frees the texture it made last time and calls CreateTexture. CreateTexture fills the straight
 * parts with the border or background color, then draws the four corners with FillCorner, or with
 * FillOuterCorner when the inner radius is zero. Both corner routines send pixels near a circle
 * edge to CalculateColorForPixel, which blends colors from 3×3 subsamples. Transparent pixels keep
 * the RGB of a neighbouring color, so bilinear filtering does not darken the edges.
 */
using UnityEngine;

public class SBCircle : MonoBehaviour {

    public delegate Texture TexCallback();

    public UITexture    m_uiTexture;

    /// <summary>
    /// The border thickness in pixels; zero or less selects the plain filled shape with no border.
    /// </summary>
    public int      m_borderSize        = 4;
    public const int MIN_BORDER_SIZE       = 2;
    public const int MIN_ROUND_SIZE       = 2;

    public Color    m_bgColor;
    public Color    m_borderColor;

    Color           currBgColor         = Color.white;
    Color           currBorderColor     = Color.black;
    int             currBorderSize      = -1;


    Color           m_adjustedBgColor;
    Color           m_adjustedBorderColor;
    /// <summary>
    /// The bilinear sampling coordinates run from 0 up to, but not including, 1 on each axis.
    /// Because px/targetWidth is already an integer division, the Floor call does not change the
    /// row index. Only mip level 0 is written; Apply rebuilds the other mip levels from it.
    /// </summary>
    public bool m_isInsideRect = false;
    Texture2D       m_generatedTex;


    /// <summary>
    /// Resize the source texture bilinearly to fit the given dimensions.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="targetWidth"></param>
    /// <param name="targetHeight"></param>
    /// <returns></returns>
    Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
        // The bilinear sampling coordinates run from 0 up to, but not including, 1 on each axis.
        // Because px/targetWidth is already an integer division, the Floor call does not change
        // the row index. Only mip level 0 is written; Apply rebuilds the other mip levels from it.
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color[] rpixels = result.GetPixels(0);
        float incX = (1.0f / (float)targetWidth);
        float incY = (1.0f / (float)targetHeight);
        for(int px = 0; px < rpixels.Length; px++) {
            rpixels[px] = source.GetPixelBilinear(incX*((float)px%targetWidth), incY*((float)Mathf.Floor(px/targetWidth)));
        }
        result.SetPixels(rpixels,0);
        result.Apply();
        return result;
    }

    public void UpdateTexture( int width , int height , Color bgColor, int borderSize , Color borderColor , int offset = 0)
    {
        // The parameters are stored before the null check, so they are kept even when there is no
        // UITexture to draw into.
        m_borderSize = currBorderSize = borderSize;
        m_bgColor = currBgColor = bgColor;
        m_borderColor = currBorderColor = borderColor;

        if (m_uiTexture == null) return;

        if (borderSize > 0)
        {
            // border mode
            int minEdgeSize = Mathf.Min(width, height);
            int borderMargin = 0;
            int roundSizeOuter = 0;
            int roundSizeInner = 0;

            // Worked example, for width 100, height 40 and border 4. minEdgeSize is 40 and
            // borderMargin is 2. The outer radius is 40/2 + 2 = 22 and the inner radius is 22 - 4
            // = 18. texSize is (4 + 18) * 2 = 44. The border is capped at the shorter edge.
            borderSize = Mathf.Min(borderSize, minEdgeSize);
            int halfBorderSizeFloor = Mathf.FloorToInt(borderSize / 2.0f);
            int halfBorderSizeCeil = Mathf.CeilToInt(borderSize / 2.0f);

            borderMargin = halfBorderSizeFloor;

            roundSizeOuter = Mathf.Max(((int)(minEdgeSize / 2.0f) + halfBorderSizeFloor), MIN_ROUND_SIZE);
            roundSizeInner = Mathf.Max(roundSizeOuter - borderSize, 0);


            // resize texture plane
            m_uiTexture.leftAnchor.absolute = -borderMargin - offset;
            m_uiTexture.rightAnchor.absolute = borderMargin + offset;
            m_uiTexture.bottomAnchor.absolute = -borderMargin - offset;
            m_uiTexture.topAnchor.absolute = borderMargin + offset;

            // create texture
            int texSize = (borderSize + roundSizeInner) * 2;

            // Only a texture this component created is destroyed. A texture assigned from
            // elsewhere is just replaced, never freed.
            if (m_uiTexture.mainTexture != null && m_uiTexture.mainTexture == m_generatedTex)
            {
                DestroyImmediate(m_uiTexture.mainTexture, true);
            }

            m_uiTexture.mainTexture = m_generatedTex = CreateTexture(
                texSize, texSize,
                borderSize,
                roundSizeInner,
                roundSizeOuter
                );
            m_uiTexture.color = Color.white;
        }
        else
        {
            // non border mode
            m_uiTexture.leftAnchor.absolute     = 0;
            m_uiTexture.rightAnchor.absolute    = 0;
            m_uiTexture.bottomAnchor.absolute   = 0;
            m_uiTexture.topAnchor.absolute      = 0;

            // Half the shorter edge is used as both radii with no border. For example, 100 by 40
            // gives radius 20 and a 40×40 texture, which is a filled disc.
            int minEdgeSize = (int) (Mathf.Min(width, height) / 2.0f);

            if (m_uiTexture.mainTexture != null && m_uiTexture.mainTexture == m_generatedTex)
            {
                DestroyImmediate(m_uiTexture.mainTexture, true);
            }
            
            m_uiTexture.mainTexture = m_generatedTex = CreateTexture(
                minEdgeSize * 2, minEdgeSize * 2,
                0,
                minEdgeSize,
                minEdgeSize
                );

            m_uiTexture.color = Color.white;
        }
    }

    Texture2D CreateTexture(int texWidth, int texHeight, int borderSize, int roundSizeInner, int roundSizeOuter)
    {
        Texture2D tex = new Texture2D(texWidth, texHeight, TextureFormat.ARGB32, false);
        tex.wrapMode    = TextureWrapMode.Clamp;
        tex.filterMode  = FilterMode.Bilinear;

        // cornerStart is the side length of each square corner block: the pixels from the texture
        // edge to where the inner circle ends.
        int cornerStart = borderSize + roundSizeInner;

        // init colors
        m_adjustedBgColor = m_bgColor;
        m_adjustedBorderColor = m_borderColor;
        // When one of the two colors is fully transparent, it takes the RGB of the other with
        // alpha 0. Blending at the edges then fades only the alpha instead of moving toward an
        // unrelated color.
        if (m_adjustedBgColor.a == 0 && m_adjustedBorderColor.a > 0)
        {
            m_adjustedBgColor = GetTransParentColor(m_adjustedBorderColor);
        }
        if (m_adjustedBorderColor.a == 0 && m_adjustedBgColor.a > 0)
        {
            m_adjustedBorderColor = GetTransParentColor(m_adjustedBgColor);
        }


        // set draw colors
        for (int x = 0; x < texWidth; ++x)
        {
            // Pixels that are in a corner band on both axes are skipped here, because the corner
            // routines draw them later. Any other pixel is border if it is within borderSize of
            // any edge, and background otherwise.
            bool isInCornerX = (x < cornerStart || !(x < texWidth - cornerStart));
            bool isInBorderX = (x < borderSize || !(x < texWidth - borderSize));

            for (int y = 0; y < texHeight; ++y)
            {
                if (isInCornerX && (y < cornerStart || !(y < texHeight - cornerStart)))
                {
                    continue;
                }
                bool isInBorder = isInBorderX || (y < borderSize || !(y < texHeight - borderSize));
                tex.SetPixel(x, y, isInBorder ? m_adjustedBorderColor : m_adjustedBgColor);
            }
        }

        // This path is taken when the outer radius is smaller than the corner block, which happens
        // when the inner radius has been clamped to zero. For example, width = height = 3 with
        // border 3 gives outer radius 2, inner radius 0 and cornerStart 3.
        if (roundSizeOuter > 0 && roundSizeOuter < cornerStart)
        {
            // outer round mode
            FillOuterCorner(ref tex, cornerStart, roundSizeOuter, 0, 0,
                new Vector2(roundSizeOuter, roundSizeOuter), new Vector2(cornerStart, cornerStart));
            FillOuterCorner(ref tex, cornerStart, roundSizeOuter, tex.width - cornerStart, 0,
                new Vector2(tex.width - roundSizeOuter, roundSizeOuter), new Vector2(tex.width - cornerStart, cornerStart));
            FillOuterCorner(ref tex, cornerStart, roundSizeOuter, 0, tex.height - cornerStart,
                new Vector2(roundSizeOuter, tex.height - roundSizeOuter), new Vector2(cornerStart, tex.height - cornerStart));
            FillOuterCorner(ref tex, cornerStart, roundSizeOuter, tex.width - cornerStart, tex.height - cornerStart,
                new Vector2(tex.width - roundSizeOuter, tex.height - roundSizeOuter), new Vector2(tex.width - cornerStart, tex.height - cornerStart));
        }
        else
        {
            FillCorner(ref tex, cornerStart, roundSizeInner, roundSizeOuter, 0, 0, new Vector2(cornerStart, cornerStart));
            FillCorner(ref tex, cornerStart, roundSizeInner, roundSizeOuter, tex.width - cornerStart, 0, new Vector2(tex.width - cornerStart, cornerStart));
            FillCorner(ref tex, cornerStart, roundSizeInner, roundSizeOuter, 0, tex.height - cornerStart, new Vector2(cornerStart, tex.height - cornerStart));
            FillCorner(ref tex, cornerStart, roundSizeInner, roundSizeOuter, tex.width - cornerStart, tex.height - cornerStart, new Vector2(tex.width - cornerStart, tex.height - cornerStart));
        }

        tex.Apply();

        return tex;
    }

    /// <summary>
    /// center is the inner vertex of the corner block, so distances grow toward the outer texture
    /// corner. A pixel within 1.5 of either radius is anti-aliased. A pixel beyond the outer radius
    /// becomes transparent, one inside the inner radius gets the background color, and one between
    /// the two gets the border color. Distances are measured from each pixel's lower-left integer
    /// point.
    /// </summary>
    void FillCorner(ref Texture2D tex, int cornerSize, int roundSizeInner, int roundSizeOuter, int startX, int startY, Vector2 center)
    {
        for (int x = startX; x < startX + cornerSize; ++x)
        {
            for (int y = startY; y < startY + cornerSize; ++y)
            {
                float distFinal = Vector2.Distance(center, new Vector2(x, y));

                if (
                  (roundSizeInner > 0 && Mathf.Abs(distFinal - roundSizeInner) < 1.5f)
                  ||
                  (roundSizeOuter > 0 && Mathf.Abs(distFinal - roundSizeOuter) < 1.5f)
                  )
                {
                    Color color = CalculateColorForPixel(x, y, center, roundSizeInner, roundSizeOuter);
                    tex.SetPixel(x, y, color);
                    continue;
                }

                if (roundSizeOuter > 0 && distFinal > roundSizeOuter)
                {
                    tex.SetPixel(x, y, GetTransParentColor(m_adjustedBorderColor));
                }
                else
                {
                    if (roundSizeInner > 0 && distFinal < roundSizeInner)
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
    }


    /// <summary>
    /// Pixels within cornerSize - roundSizeOuter of the block's inner edges are filled solid with
    /// the border color. The rest of the block is rounded with a circle about centerOuter. For
    /// example, cornerSize 3 and radius 2 give a solid band 1 pixel wide.
    /// </summary>
    void FillOuterCorner(ref Texture2D tex, int cornerSize, int roundSizeOuter, int startX, int startY, Vector2 centerOuter, Vector2 cornerStart)
    {
        for (int x = startX; x < startX + cornerSize; ++x)
        {
            for (int y = startY; y < startY + cornerSize; ++y)
            {
                // Pixels within cornerSize - roundSizeOuter of the block's inner edges are filled
                // solid with the border color. The rest of the block is rounded with a circle
                // about centerOuter. For example, cornerSize 3 and radius 2 give a solid band 1
                // pixel wide.
                float distFromMainAxis = cornerSize - roundSizeOuter;
                if ((Mathf.Abs(cornerStart.x - x) <= distFromMainAxis || Mathf.Abs(cornerStart.y - y) <= distFromMainAxis))
                {
                    tex.SetPixel(x, y, m_adjustedBorderColor);
                    continue;
                }

                // outer round
                float distFinal = Vector2.Distance(centerOuter, new Vector2(x, y));

                if (roundSizeOuter > 0 && Mathf.Abs(distFinal - roundSizeOuter) < 1.5f)
                {
                    Color color = CalculateColorForPixel(x, y, centerOuter, 0, roundSizeOuter);
                    tex.SetPixel(x, y, color);
                    continue;
                }

                if (roundSizeOuter > 0 && distFinal > roundSizeOuter)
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
    /// Calculate the pixel blend colors based on distance to the given circle, whether it be
    /// inner or outer depends on the roundSizeInner variable.  i.e use roundSizeInner = 0, to
    /// force a box corner.
    /// </summary>
    /// <param name="x">the pixel x coordinate</param>
    /// <param name="y">the pixel y coordinate</param>
    /// <param name="center">point to use as center of circle.</param>
    /// <param name="roundSizeInner">the circle's size to base blending on (inner circle). use 0 to
    /// force left corner</param> 
    /// <param name="roundSizeOuter">the circle's size to base blending on (outer circle)</param> 
    /// <returns></returns>
    Color CalculateColorForPixel(int x, int y, Vector2 center, int roundSizeInner, int roundSizeOuter)
    {
        int countOuter = 0;
        int countBorder = 0;
        int countInner = 0;

        //Samples a 3x3 matrix of points within the pixel.
        int dim = 3;
        // The nine subsamples are placed at one sixth, one half and five sixths of the pixel on
        // each axis. Each one is counted as inner (closer than roundSizeInner), outer (farther
        // than roundSizeOuter) or border (between the two). With roundSizeInner 0, no sample can
        // count as inner.
        float off = 1.0f / dim;

        //represents the block for which to sample pixels.
        for (int subX = 0; subX < dim; ++subX)
        {
            for (int subY = 0; subY < dim; ++subY)
            {
                Vector2 samplePoint = new Vector2((x + off * (subX + 0.5f)), (y + off * (subY + 0.5f)));
                float distFinal = Vector2.Distance(center, samplePoint);

                if (roundSizeInner >= 0 && distFinal < roundSizeInner)
                { 
                    countInner++;
                }
                else
                {
                    if (roundSizeOuter >= 0 && distFinal > roundSizeOuter)
                    {
                        countOuter++;
                    }
                    else
                    {
                        countBorder++;
                    }
                }
            }
        }

        int totalCount = dim * dim;

        Color pixelColor;
        // The channels are mixed as squares weighted by the sample ratios, and then square-rooted.
        // Alpha is mixed the same way on 1 - a. For example, 3 border samples and 6 outer samples
        // with opaque colors give a = 6/9, so the final alpha is 1 - sqrt(0.667), about 0.18. The
        // RGB stays equal to the border color, because the clear color shares that RGB.
        if ((countInner + countBorder) > 0)
        {
            // With bilinear filtering we can approximate 
            // what color we would like to put within our border
            Color clearColor = GetTransParentColor(m_adjustedBorderColor);
            //can't just divide (ints) so gotta cast as floats to get decimal.
            float ratioInner = (float)countInner / totalCount;
            float ratioBorder = (float)countBorder / totalCount;
            float ratioOuter = (float)countOuter / totalCount;

            // blend tex-pixel-colors with the three possiblities of 
            // background, border and out of range blending ratio's
            // r,g,b are in 0-1 gamma space, blend in power space instead
            float r = Mathf.Pow(m_adjustedBgColor.r, 2) * ratioInner + Mathf.Pow(m_adjustedBorderColor.r, 2) * ratioBorder + Mathf.Pow(clearColor.r, 2) * ratioOuter;
            float g = Mathf.Pow(m_adjustedBgColor.g, 2) * ratioInner + Mathf.Pow(m_adjustedBorderColor.g, 2) * ratioBorder + Mathf.Pow(clearColor.g, 2) * ratioOuter;
            float b = Mathf.Pow(m_adjustedBgColor.b, 2) * ratioInner + Mathf.Pow(m_adjustedBorderColor.b, 2) * ratioBorder + Mathf.Pow(clearColor.b, 2) * ratioOuter;

            // blend only by alpha (clear to background)
            // because of power blending opposites we must convert backwards to get the correct middle power ratio color
            float a = Mathf.Pow(1.0f - m_adjustedBgColor.a, 2) * ratioInner + Mathf.Pow(1.0f - m_adjustedBorderColor.a, 2) * ratioBorder + Mathf.Pow(1.0f - clearColor.a, 2) * ratioOuter;
            pixelColor = new Color(
                Mathf.Pow(r, 0.5f),     //invert power 2
                Mathf.Pow(g, 0.5f),     //invert power 2
                Mathf.Pow(b, 0.5f),     //invert power 2
                1.0f - Mathf.Pow(a, 0.5f));      //invert power 2
        }
        else
        {
            // we're in the outer circle
            float dist = Vector2.Distance(center, new Vector2(x + 0.5f, y + 0.5f));

            if (roundSizeOuter >= 0 && dist >= roundSizeOuter)
            {
                pixelColor = GetTransParentColor(m_adjustedBorderColor);
            }
            else
            {
                pixelColor = GetTransParentColor(m_adjustedBgColor);
            }
        }

        return pixelColor;
    }


    /// <summary>
    /// Keeps the RGB and sets alpha to 0, so filtered edges blend only in opacity.
    /// </summary>
    Color GetTransParentColor(Color srcColor)
    {
        Color trans = srcColor;
        trans.a = 0;
        return trans;
    }
}
