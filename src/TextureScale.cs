using System.Threading.Tasks;

using UnityEngine;

/// <summary>
/// Rescales the pixels of a Texture2D in place, by bilinear filtering or by nearest (point)
/// sampling. The texture is resized to the new size and applied.
/// </summary>
public static class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        ThreadedScale(texture, newWidth, newHeight, true);
    }

    public static void Point(Texture2D texture, int newWidth, int newHeight)
    {
        ThreadedScale(texture, newWidth, newHeight, false);
    }

    /// <summary>
    /// Scales the texture, computing the rows in parallel.
    /// </summary>
    public static void ThreadedScale(Texture2D texture, int newWidth, int newHeight, bool useBilinear)
    {
        var source = texture.GetPixels();
        var result = Scale(source, texture.width, texture.height, newWidth, newHeight, useBilinear);

        texture.Reinitialize(newWidth, newHeight);
        texture.SetPixels(result);
        texture.Apply();
    }

    /// <summary>
    /// Scales a row-major pixel array. Bilinear maps the corners of the new image onto the corners
    /// of the old one and blends the four nearest pixels; point takes the pixel each new pixel
    /// falls in.
    /// </summary>
    public static Color[] Scale(Color[] source, int width, int height, int newWidth, int newHeight, bool useBilinear)
    {
        var result = new Color[newWidth * newHeight];
        if (width == 0 || height == 0 || newWidth == 0 || newHeight == 0)
        {
            return result;
        }

        var ratioX = useBilinear ? (newWidth > 1 ? (float)(width - 1) / (newWidth - 1) : 0f) : (float)width / newWidth;
        var ratioY = useBilinear ? (newHeight > 1 ? (float)(height - 1) / (newHeight - 1) : 0f) : (float)height / newHeight;

        Parallel.For(0, newHeight, y =>
        {
            var rowOffset = y * newWidth;
            if (useBilinear)
            {
                var sourceY = y * ratioY;
                var y0 = Mathf.Min((int)sourceY, height - 1);
                var y1 = Mathf.Min(y0 + 1, height - 1);
                var fractionY = sourceY - y0;
                for (var x = 0; x < newWidth; x++)
                {
                    var sourceX = x * ratioX;
                    var x0 = Mathf.Min((int)sourceX, width - 1);
                    var x1 = Mathf.Min(x0 + 1, width - 1);
                    var fractionX = sourceX - x0;

                    var top = Color.LerpUnclamped(source[y0 * width + x0], source[y0 * width + x1], fractionX);
                    var bottom = Color.LerpUnclamped(source[y1 * width + x0], source[y1 * width + x1], fractionX);
                    result[rowOffset + x] = Color.LerpUnclamped(top, bottom, fractionY);
                }
            }
            else
            {
                var sourceRow = Mathf.Min((int)(y * ratioY), height - 1) * width;
                for (var x = 0; x < newWidth; x++)
                {
                    result[rowOffset + x] = source[sourceRow + Mathf.Min((int)(x * ratioX), width - 1)];
                }
            }
        });

        return result;
    }
}
