/*
 * Data record for one cell of a brick mosaic, pairing the source color with the chosen part, its
 * size, price and placement.
 */
using System.Drawing;
using UnityEngine;
using Color = UnityEngine.Color;

public class BrickPixel
{
    public Color originalColor;
    public int ldrawColorCodeCIE;
    public bool isTransparent;
    public short nWidth;
    public short nHeight;
    public double UnitPrice;
    public string partName;
    public Vector2 brickPos;
    public bool IsRotated;

    public bool isLargePart()
    {
        // Either dimension above 1 is enough, so a 1x2 part counts as large.
        if (nWidth > 1 | nHeight > 1)
            return true;
        else
            return false;
    }
    
    /// <summary>
    /// 只有大零件才有left和right之分
    /// </summary>
    public bool isPartTopLeft = true;
}
