/*
 * Holds the settings for building a brick mosaic from an image and converts them to and from a
 * comma-separated string of 21 fields. Four presets are built lazily and shared, and each sets
 * only the seven colour tuning values. Compare and ApllyPreset work on exactly those seven values,
 * so a config can be matched against a preset or loaded from one without touching size, brick
 * type, palette, base or crop. WriteToString emits the fields in a fixed order, and InitByString
 * reads them back by position; it accepts short strings and skips bad fields. After a change,
 * callers use NotifyChanged, which can record an undo step from the earlier string and then
 * invokes onChanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using UnityEngine;

/// <summary>
/// Mosaic settings: size, brick type, palette, base options, crop and HSV/contrast/smoothing
/// tuning. They round-trip through a comma-separated string.
/// </summary>
public class MosaicConfig
{
    /// <summary>
    /// Stored in the settings string by member name through ToString and read back with Enum.Parse,
    /// so renaming a member makes older strings fail to parse that field.
    /// </summary>
    public enum BrickTypeT
    {
        Tile,
        Plate,
        Brick,
        RoundPlate,
        RoundTile,
        None
    }

    /// <summary>
    /// The Description texts are not used by the string format, which writes and parses member
    /// names such as Available_BL_Color.
    /// </summary>
    public enum ColorPaletteT
    {
        [Description("None")]
        None,
        [Description("All PriviNex Colors")]
        All_BL_Color,
        [Description("Available PriviNex Colors")]
        Available_BL_Color,
        [Description("Custom Palette")]
        Custom,
    }

    /// <summary>
    /// The argument tells each listener whether the preview has to be rebuilt or only the settings
    /// changed.
    /// </summary>
    public delegate void BoolDelegate(bool isNeedUpdatePreview);
    /// <summary>
    /// Public multicast field, raised here only by NotifyChanged; it is null while nobody has
    /// subscribed.
    /// </summary>
    public BoolDelegate onChanged;

    // etc
    private static MosaicConfig s_originalConfig = null;

    private static MosaicConfig s_portraitConfig = null;

    private static MosaicConfig s_cartoonConfig = null;

    private static MosaicConfig s_grayscaleConfig = null;

    /// <summary>
    /// Built on the first get, and every later get returns that same instance, so changing a
    /// property on the returned object changes the preset for all callers.
    /// </summary>
    public static MosaicConfig Original
    {
        get
        {
            if (s_originalConfig == null)
            {
                s_originalConfig = new MosaicConfig();
                // Original leaves colorSmoothing_Threshold at the constructor default of 0.05.
                s_originalConfig.S = s_originalConfig.V = 1;
                s_originalConfig.H = 1;
                s_originalConfig.Contrast = 1;
                // A smoothing range of 0 sets Original apart from the other presets, which all use
                // 0.05.
                s_originalConfig.colorSmoothing_Range = 0;
                s_originalConfig.cheapestColor = 1;
            }

            return s_originalConfig;
        }
    }

    public static MosaicConfig Portrait
    {
        get
        {
            if (s_portraitConfig == null)
            {
                s_portraitConfig = new MosaicConfig();
                s_portraitConfig.H = s_portraitConfig.S = 1;
                s_portraitConfig.V = 1.1f;
                s_portraitConfig.Contrast = 2;
                s_portraitConfig.colorSmoothing_Range = 0.05f;
                s_portraitConfig.colorSmoothing_Threshold = 0.05f;
                s_portraitConfig.cheapestColor = 1;
            }

            return s_portraitConfig;
        }
    }

    public static MosaicConfig Cartoon
    {
        get
        {
            if (s_cartoonConfig == null)
            {
                s_cartoonConfig = new MosaicConfig();
                s_cartoonConfig.H = s_cartoonConfig.S = 1;
                s_cartoonConfig.V = 0.9f;
                s_cartoonConfig.Contrast = 1.2f;
                s_cartoonConfig.colorSmoothing_Range = 0.05f;
                s_cartoonConfig.colorSmoothing_Threshold = 0.1f;
                s_cartoonConfig.cheapestColor = 1;
            }

            return s_cartoonConfig;
        }
    }

    /// <summary>
    /// S = 0 removes saturation, which produces the gray look.
    /// </summary>
    public static MosaicConfig Grayscale
    {
        // Grayscale differs from Cartoon only in S, which is 0 here and 1 there.
        get
        {
            if (s_grayscaleConfig == null)
            {
                s_grayscaleConfig = new MosaicConfig();
                s_grayscaleConfig.H = 1;
                s_grayscaleConfig.S = 0;
                s_grayscaleConfig.V = 1;
                s_grayscaleConfig.Contrast = 1.2f;
                s_grayscaleConfig.colorSmoothing_Range = 0.05f;
                s_grayscaleConfig.colorSmoothing_Threshold = 0.1f;
                s_grayscaleConfig.cheapestColor = 1;
            }

            return s_grayscaleConfig;
        }
    }

    // fields
    private bool isCrop;

    /// <summary>
    /// Holds the four values read from fields 8 to 11 of the string, in x, y, z, w order.
    /// </summary>
    private Vector4 cropRect;

    /// <summary>
    /// Starts at 64. The property setter accepts any value, but InitByString raises zero or
    /// negative widths and heights to 1.
    /// </summary>
    private int width = 64;
    private int height = 64;
    private BrickTypeT bType = BrickTypeT.Plate;
    private ColorPaletteT colorPalette = ColorPaletteT.Available_BL_Color;
    private bool bOptimizeParts = true;
    private bool generateABase = true;
    /// <summary>
    /// Stored separately from generateABase: it is field 14 of the string, while generateABase is
    /// field 4.
    /// </summary>
    private bool useBasePlate = true;

    private float h;
    /// <summary>
    /// No range checks are done here or in the other tuning setters; the stored value is exactly
    /// what was assigned.
    /// </summary>
    public float H
    {
        get { return h; }
        set { h = value; }
    }
    private float s;

    public float S
    {
        get { return s; }
        set { s = value; }
    }
    private float v;
    public float V
    {
        get { return v; }
        set { v = value; }
    }

    private float contrast;
    public float Contrast
    {
        get { return contrast; }
        set { contrast = value; }
    }


    /// <summary>
    /// Each property sits next to the other field: ColorSmoothing_Range wraps colorSmoothing_Range,
    /// and ColorSmoothing_Threshold wraps colorSmoothing_Threshold.
    /// </summary>
    private float colorSmoothing_Threshold;
    /// <summary>
    /// Written to the string after the threshold: the threshold is field 17 and the range is field
    /// 18.
    /// </summary>
    public float ColorSmoothing_Range { get { return colorSmoothing_Range; } set { colorSmoothing_Range = value; } }

    private float colorSmoothing_Range;
    public float ColorSmoothing_Threshold { get { return colorSmoothing_Threshold; } set { colorSmoothing_Threshold = value; } }

    private float cheapestColor;
    public float CheapestColor
    {
        get { return cheapestColor; }
        set { cheapestColor = value; }
    }

    /// <summary>
    /// Public field that the CustomColorPaletteName property also wraps, so either one reads and
    /// writes the same value.
    /// </summary>
    public string customColorPaletteName = "";

    // methods
    public bool Compare(MosaicConfig other)
    {
        // A nonzero result from Vertex.FastCompare with tolerance 0.001 counts as a difference.
        // Only the seven tuning values are checked, so configs with different sizes, palettes or
        // crops can still compare equal. A null other throws when its fields are read.
        if (Vertex.FastCompare(h, other.h, 0.001f) != 0) return false;
        if (Vertex.FastCompare(s, other.s, 0.001f) != 0) return false;
        if (Vertex.FastCompare(v, other.v, 0.001f) != 0) return false;
        if (Vertex.FastCompare(contrast, other.contrast, 0.001f) != 0) return false;
        if (Vertex.FastCompare(colorSmoothing_Range, other.colorSmoothing_Range, 0.001f) != 0) return false;
        if (Vertex.FastCompare(colorSmoothing_Threshold, other.colorSmoothing_Threshold, 0.001f) != 0) return false;
        if (Vertex.FastCompare(cheapestColor, other.cheapestColor, 0.001f) != 0) return false;
        return true;
    }

    /// <summary>
    /// Copies the same tuning values that Compare checks and leaves the layout settings alone.
    /// </summary>
    public void ApllyPreset(MosaicConfig other)
    {
        // No NotifyChanged call is made, so listeners and undo hear nothing until the caller
        // notifies them.
        h = other.h;
        s = other.s;
        v = other.v;
        contrast = other.contrast;

        colorSmoothing_Range = other.colorSmoothing_Range;
        ColorSmoothing_Threshold = other.ColorSmoothing_Threshold;

        cheapestColor = other.cheapestColor;
    }

    /// <summary>
    /// The tuning defaults equal the Portrait preset, so a new config compares equal to Portrait.
    /// </summary>
    public MosaicConfig()
    {
        // Width, height, brick type, palette and the three bool defaults come from the field
        // initializers, which run before this body.
        cropRect = new Vector4(0, 0, 0, 0);
        H = S = 1;
        V = 1.1f;
        Contrast = 2;

        colorSmoothing_Range = 0.05f;
        colorSmoothing_Threshold = 0.05f;

        cheapestColor = 1;
    }

    public string CustomColorPaletteName
    {
        get { return customColorPaletteName; }
        set { customColorPaletteName = value; }
    }

    public bool IsCrop
    {
        get { return isCrop; }
        set { isCrop = value; }
    }

    public Vector4 CropRect
    {
        get { return cropRect; }
        set { cropRect = value; }
    }

    /// <summary>
    /// Only InitByString sets this inside the class, and only when the whole crop group parses.
    /// </summary>
    public bool IsCustomRatio { get; set; }

    public int Width
    {
        get { return width; }
        set { width = value; }

    }
    public int Height
    {
        get { return height; }
        set { height = value; }

    }

    public BrickTypeT BrickType
    {
        get { return bType; }
        set { bType = value; }

    }
    public ColorPaletteT ColorPalette
    {
        get { return colorPalette; }
        set { colorPalette = value; }

    }

    public bool OptimizeParts
    {
        get { return bOptimizeParts; }
        set { bOptimizeParts = value; }

    }
    public bool GenerateABase
    {
        get { return generateABase; }
        set { generateABase = value; }
    }

    public bool UseBaseplate
    {
        get { return useBasePlate; }
        set { useBasePlate = value; }
    }

    /// <summary>
    /// Starts from the defaults, so any field missing from the string keeps its default value.
    /// </summary>
    public MosaicConfig(string contents)
        : this()
    {
        // Called after this() so that parsed fields overwrite the defaults. For example, "32,48"
        // sets only width and height, and everything else stays at its default.
        InitByString(contents);
    }

    /// <summary>
    /// Reads fields by position in the order WriteToString emits them. An empty or null string
    /// leaves everything unchanged, and a bad field is logged and skipped while the rest are still
    /// read.
    /// </summary>
    public void InitByString(string contents)
    {
        if (string.IsNullOrEmpty(contents))
        {
            return;
        }
        // Splitting a non-empty string always gives at least one element, so the first length
        // check always passes, and for "," field 0 is empty and fails to parse.
        string[] datas = contents.Split(',');
        if (datas.Length > 0)
        {
            try
            {
                // If parsing fails, width keeps its previous value; the check below then clamps
                // zero or negative values to 1.
                width = int.Parse(datas[0]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            if (width <= 0)
                width = 1;
        }
        if (datas.Length > 1)
        {
            try
            {
                // Handled like width: if parsing fails, the previous height stays, and a result of
                // zero or less becomes 1.
                height = int.Parse(datas[1]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            if (height <= 0)
                height = 1;
        }
        if (datas.Length > 2)
        {
            try
            {
                // Matching is case-sensitive. A numeric string such as "2" is also accepted and is
                // cast directly to the enum.
                bType = (BrickTypeT)Enum.Parse(typeof(BrickTypeT), datas[2]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 3)
        {
            try
            {
                colorPalette = (ColorPaletteT)Enum.Parse(typeof(ColorPaletteT), datas[3]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 4)
        {
            try
            {
                // bool.Parse ignores case and surrounding spaces, so "True" as written by
                // WriteToString and "true" both work.
                generateABase = bool.Parse(datas[4]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        if (datas.Length > 5)
        {
            try
            {
                // float.Parse uses the invariant culture, matching the decimal format that
                // WriteToString produced.
                h = float.Parse(datas[5], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 6)
        {
            try
            {
                s = float.Parse(datas[6], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 7)
        {
            try
            {
                v = float.Parse(datas[7], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        // The four crop values and the ratio flag are read only as a group, and only when all of
        // fields 8 to 12 are present. One bad value skips the rest of the group, so cropRect may
        // be set while IsCustomRatio is not.
        if (datas.Length > 12)
        {
            try
            {
                // The four values go into locals first, so cropRect is only replaced after all
                // four parse.
                var x = float.Parse(datas[8], CultureInfo.InvariantCulture);
                var y = float.Parse(datas[9], CultureInfo.InvariantCulture);
                var z = float.Parse(datas[10], CultureInfo.InvariantCulture);
                var w = float.Parse(datas[11], CultureInfo.InvariantCulture);
                cropRect = new Vector4(x, y, z, w);

                IsCustomRatio = bool.Parse(datas[12]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 13)
        {
            try
            {
                // Taken verbatim; a palette name containing a comma would shift every later field.
                customColorPaletteName = datas[13];
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 14)
        {
            try
            {
                useBasePlate = bool.Parse(datas[14]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 15)
        {
            try
            {
                // Read on its own, separately from the crop values, so a string can turn cropping
                // on while the crop group failed and cropRect kept its earlier value.
                isCrop = bool.Parse(datas[15]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 16)
        {
            try
            {
                // Contrast sits at field 16, far from H, S and V at fields 5 to 7, so its index
                // must not be grouped with them.
                contrast = float.Parse(datas[16], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 17)
        {
            try
            {
                colorSmoothing_Threshold = float.Parse(datas[17], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 18)
        {
            try
            {
                colorSmoothing_Range = float.Parse(datas[18], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 19)
        {
            try
            {
                cheapestColor = float.Parse(datas[19], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
        if (datas.Length > 20)
        {
            try
            {
                // Field 20 is the last index read, so a string must have all 21 fields to set
                // every value.
                bOptimizeParts = bool.Parse(datas[20]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Field order is the format that InitByString reads, so any new field must go at the end to
    /// keep older strings readable.
    /// </summary>
    public string WriteToString()
    {
        // For a new config the result is
        // 64,64,Plate,Available_BL_Color,True,1,1,1.1,0,0,0,0,False,,True,False,2,0.05,0.05,1,True.
        // The floats use the invariant culture so decimals always use a point and never a comma,
        // which would split a value in two. The ints and bools are written with their plain
        // ToString.
        return width.ToString() + "," + height.ToString() + "," + bType.ToString() + "," + colorPalette.ToString() + "," + generateABase.ToString() + ","
            + h.ToString(CultureInfo.InvariantCulture) + "," + s.ToString(CultureInfo.InvariantCulture) + "," + v.ToString(CultureInfo.InvariantCulture) + "," + cropRect[0].ToString(CultureInfo.InvariantCulture) + "," + cropRect[1].ToString(CultureInfo.InvariantCulture) + "," + cropRect[2].ToString(CultureInfo.InvariantCulture) + "," + cropRect[3].ToString(CultureInfo.InvariantCulture) + "," + IsCustomRatio.ToString()
            + "," + customColorPaletteName + "," + useBasePlate.ToString() + "," + isCrop.ToString() + "," + contrast.ToString(CultureInfo.InvariantCulture) + "," + colorSmoothing_Threshold.ToString(CultureInfo.InvariantCulture)
            + "," + colorSmoothing_Range.ToString(CultureInfo.InvariantCulture) + "," + cheapestColor.ToString(CultureInfo.InvariantCulture) + "," + bOptimizeParts.ToString();
    }

    /// <summary>
    /// An undo entry is recorded only when the earlier state string is given. Listeners are then
    /// told whether the preview needs to be rebuilt.
    /// </summary>
    public void NotifyChanged(bool needUpdatePreview = true, string oldConfigInString = null)
    {
        if(string.IsNullOrEmpty(oldConfigInString) == false)
        {
            // The new state string is taken at this point, so callers must finish their changes
            // before calling NotifyChanged, and oldConfigInString must be captured before them.
            var action = new ChangeMosaicConfigAction(this, oldConfigInString, WriteToString());
            UndoRedoService.Instance.AddAction(action);
        }
        
        // Listeners run after the undo action is recorded, and they still run when no earlier
        // state was given.
        if(onChanged != null)
        {
            onChanged(needUpdatePreview);
        }
    }
}
