/*
 * Passes image-size popup selections to onChange, and converts between pixel sizes and the "W x H
 * (a:b)" label text used by the size menu.
 */
using UnityEngine;

public class RenderImage_ImageSize : MonoBehaviour
{
    public delegate void VoidDelegate(SBMenuItem menuItem);
    public VoidDelegate onChange;

    private void OnSelectMenuItem(SBMenuItem menuItem)
    {
        if (onChange != null)
        {
            onChange(menuItem);
        }
    }

    // Use this for initialization
    private void Start()
    {
        transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
    }

    /// <summary>
    /// Compares the long side with the short side by cross-multiplying, then swaps the ratio back
    /// for portrait. Example: 1080x1920 has large 1920 and small 1080; 1920*9 = 17280 = 1080*16, so
    /// the ratio is 16:9, swapped to 9:16. Sizes matching no listed ratio get plain "W x H".
    /// </summary>
    public static string getStringFromImageSize(int width, int height)
    {
        int large, small;
        if (width < height)
        {
            large = height;
            small = width;
        }
        else
        {
            large = width;
            small = height;
        }

        int ratioWidth = -1;
        int ratioHeight = -1;
        if (large == small)
        {
            //1:1 (3840x3840, 4096x4096 ...)
            ratioWidth = 1;
            ratioHeight = 1;
        }
        else if (large * 3 == small * 4)
        {
            //4:3 (1024x768, 800x600, 1600x1200, 2048x1536, ...)
            ratioWidth = 4;
            ratioHeight = 3;
        }
        else if (large * 2 == small * 3)
        {
            //3:2
            ratioWidth = 3;
            ratioHeight = 2;
        }

        // This is a separate if, not else-if. For 0 x 0, both the 1:1 branch and this one match,
        // and 16:9 wins.
        if (large * 9 == small * 16)
        {
            //16:9 (1920x1080, 3840x2160, ...)
            ratioWidth = 16;
            ratioHeight = 9;
        }

        if (width < height)
        {
            int tempWidth = ratioWidth;
            ratioWidth = ratioHeight;
            ratioHeight = tempWidth;
        }

        if (ratioWidth > 0)
        {
            return string.Format("{0} x {1} ({2}:{3})", width, height, ratioWidth, ratioHeight);
        }
        else
        {
            return string.Format("{0} x {1}", width, height);
        }
    }

    /// <summary>
    /// Splits on 'x', 'X' and '(' and parses the first two parts. int.Parse accepts the surrounding
    /// spaces, so "1920 x 1080 (16:9)" gives 1920 and 1080. Fewer than two parts yields 0 and 0,
    /// and a non-numeric part throws FormatException.
    /// </summary>
    public static void getSizeFromString(string str, ref int width, ref int height)
    {
        char[] delimiters = new char[] { 'x', 'X', '(' };

        string[] parts = str.Split(delimiters);
        if (parts.Length < 2)
        {
            width = 0;
            height = 0;
        }
        else
        {
            width = int.Parse(parts[0]);
            height = int.Parse(parts[1]);
        }
    }
}
