/*
 * Shared helpers for the Pov export, all static except a model loader. The helpers cover matrix,
 * vector and float math, number formatting, and case-insensitive matching of primitive file names
 * with their fraction prefixes and optional "48/" folder. LoadModelsForRendering starts a
 * background thread that walks a file's parts and fills the static m_modelForRender cache, which
 * getModelToDraw and getModelToDraw_ForReplace read later. Loading is tracked and stopped through
 * two flags on the single shared loader. Message texts come from an ini file, loaded into a static
 * dictionary the first time getExportMessage needs them.
 */
using Studio.DataModel.LDraw;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Studio.Application.Services;
using Studio.Application.Utility;
using Services.LDraw.Reader;
using System.IO;
using Studio.Application;
using Studio.DataModel.LDraw;
using Ionic.Zip;
using UnityEngine;

public class PovHelper
{
    /// <summary>
    /// Message texts keyed by base name, filled by loadExportMessage. While it is empty, each
    /// getExportMessage call tries the load again.
    /// </summary>
    private static readonly Dictionary<string, string> exportMessages = new Dictionary<string, string>();
    /// <summary>
    /// Models to draw, keyed by file name. Parts use the lowercased name without a directory; the
    /// main model uses its raw FileName. StartLoading clears and refills it on a background thread,
    /// and the getModelToDraw methods read it.
    /// </summary>
    private static readonly Dictionary<string, LDrawModel> m_modelForRender = new Dictionary<string, LDrawModel>();

    /// <summary>
    /// Singleton
    /// </summary>
    private static PovHelper m_modelLoader = null;
    /// <summary>
    /// True from the start to the end of StartLoading. Other threads read it through
    /// IsModelLoadingForRender.
    /// </summary>
    private bool m_isLoadingModel;
    /// <summary>
    /// Checked before each primitive so the recursive walk returns early. StartLoading sets it back
    /// to false at the start of every run.
    /// </summary>
    private bool m_isModelLoaderRequestedStop;

    private readonly IFileSystemService _fileSystemService;
    private readonly ILDrawModelReader _modelReader;

    public PovHelper(IFileSystemService fileSystemService, ILDrawModelReader modelReader)
    {
        _fileSystemService = fileSystemService;
        _modelReader = modelReader;
    }
    /// <summary>
    /// Identity with -1 in the third diagonal slot, which negates the z axis. Each get builds a
    /// fresh matrix through newMatrix, so its determinant is -1.
    /// </summary>
    public static Matrix4x4 mirrorMatrix4x4
    {
        get
        {
            return PovHelper.newMatrix(new float[]
        {
                1f,
                0f,
                0f,
                0f,
                0f,
                1f,
                0f,
                0f,
                0f,
                0f,
                -1f,
                0f,
                0f,
                0f,
                0f,
                1f
        });
        }
    }

    /// <summary>
    /// Absolute tolerance of 0.0001 whatever the magnitude. For example 0.00005 and 0 compare
    /// equal, and so do 100.00005 and 100.
    /// </summary>
    public static bool fEq(float x, float y)
    {
        return Mathf.Abs(x - y) < 0.0001f;
    }

    /// <summary>
    /// Snaps each component to the epsilon grid with epRound before the fEq test, so two points in
    /// the same grid cell compare equal. With epsilon zero, only the plain 0.0001 tolerance
    /// applies.
    /// </summary>
    public static bool vEq(Vector3 v1, Vector3 v2, float epsilon, float invEpsilon)
    {
        return PovHelper.fEq(PovHelper.epRound(v1.x, epsilon, invEpsilon), PovHelper.epRound(v2.x, epsilon, invEpsilon)) && PovHelper.fEq(PovHelper.epRound(v1.y, epsilon, invEpsilon), PovHelper.epRound(v2.y, epsilon, invEpsilon)) && PovHelper.fEq(PovHelper.epRound(v1.z, epsilon, invEpsilon), PovHelper.epRound(v2.z, epsilon, invEpsilon));
    }

    /// <summary>
    /// Zeroes the first count entries whose magnitude is below 1e-6, in place. The default of 16
    /// covers a flattened 4x4 matrix, and the array must hold at least count items or indexing
    /// throws.
    /// </summary>
    public static void cleanupFloats(float[] array, int count = 16)
    {
        for (int i = 0; i < count; i++)
        {
            if (Math.Abs((double)array[i]) < 1E-06)
            {
                array[i] = 0f;
            }
        }
    }

    /// <summary>
    /// Same clean-up for one double through ref, with the tighter 1e-9 threshold.
    /// </summary>
    public static void cleanupDouble(ref double value)
    {
        if (Math.Abs(value) < 1E-09)
        {
            value = 0.0;
        }
    }
    /// <summary>
    /// Converts to decimal and delegates. The cast throws for NaN, infinities or magnitudes beyond
    /// the decimal range, and the catch turns any of these into "0".
    /// </summary>
    public static string floatToString(double value, int fractionalDigits = 6)
    {
        string result;
        try
        {
            string formatted = PovHelper.floatToString((decimal)value, fractionalDigits);
            result = formatted;
        }
        catch (Exception)
        {
            result = "0";
        }
        return result;
    }
    /// <summary>
    /// Math.Round throws for fractionalDigits outside 0..28; the catch keeps the value unrounded.
    /// ToString uses the invariant culture, so the decimal separator is always '.'.
    /// </summary>
    public static string floatToString(decimal value, int fractionalDigits = 6)
    {
        try
        {
            // AwayFromZero rounds midpoints outward. For example 1.23456789 gives 1.234568, and
            // 0.0000005 gives 0.000001 rather than 0.
            value = Math.Round(value, fractionalDigits, MidpointRounding.AwayFromZero);
        }
        catch (Exception)
        {
        }
        return value.ToString(CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// Turns an encoded size into a fraction. Positive: a four-digit repdigit j gives j/9, so 3333
    /// gives 0.333… and 9999 gives 1; any other value is divided by 10000, so 2500 gives 0.25.
    /// Negative: the magnitude's last three digits are tested for a repdigit i, which gives i/9
    /// plus the thousands, so -1333 gives 1 + 3/9 = 1.333…; otherwise the magnitude is divided by
    /// 1000, so -1250 gives 1.25.
    /// </summary>
    public static float getTorusFraction(int size)
    {
        if (size < 0)
        {
            // Taken before negation, so -2000 has last digits 0, which matches the repdigit 000
            // and returns 0/9 + 2 = 2.
            int lastThreeDigits = -size % 1000;
            size = -size;
            for (int i = 0; i < 10; i++)
            {
                if (lastThreeDigits == i + i * 10 + i * 100)
                {
                    return ((float)i) / 9f + ((float)(size / 1000));
                }
            }
            return size / 1000f;
        }
        for (int j = 0; j < 10; j++)
        {
            if (size == j + j * 10 + j * 100 + j * 1000)
            {
                return ((float)j) / 9f;
            }
        }
        return ((float)size) / 10000f;
    }
    /// <summary>
    /// Only normal2 is normalized, so normal1 must already be unit length for the dot product to be
    /// a cosine. If shouldFlipNormal says the normals face opposite sides, normal1 is negated
    /// first. The pair smooths when the angle between them is under 25 degrees, since 0.9063078 is
    /// cos 25°.
    /// </summary>
    public static bool shouldSmooth(Vector3 normal1, Vector3 normal2)
    {
        Vector3 normalized = normal2.normalized;
        float dot;
        if (PovHelper.shouldFlipNormal(normal1, normalized))
        {
            dot = Vector3.Dot(normalized, -normal1);
        }
        else
        {
            dot = Vector3.Dot(normalized, normal1);
        }
        return dot > 0.9063078f;
    }
    /// <summary>
    /// A zero first normal never flips. Otherwise it flips only when the dot product is negative
    /// and not within fEq of zero, so nearly perpendicular normals are left as they are.
    /// </summary>
    public static bool shouldFlipNormal(Vector3 normal1, Vector3 normal2)
    {
        if ((double)normal1[0] == 0.0 && (double)normal1[1] == 0.0 && (double)normal1[2] == 0.0)
        {
            return false;
        }

        float dot = Vector3.Dot(normal1, normal2);
        return !PovHelper.fEq(dot, 0f) && (double)dot < 0.0;
    }
    /// <summary>
    /// Cofactor expansion of the upper-left 3x3 block only, using Unity's column-order indices, so
    /// translation and the bottom row are ignored. A negative result means the transform mirrors;
    /// mirrorMatrix4x4 gives -1.
    /// </summary>
    public static float matrixDeterminant(Matrix4x4 matrix)
    {
        return matrix[0] * (matrix[5] * matrix[10] - matrix[6] * matrix[9]) - matrix[4] * (matrix[1] * matrix[10] - matrix[2] * matrix[9]) + matrix[8] * (matrix[1] * matrix[6] - matrix[2] * matrix[5]);
    }

    /// <summary>
    /// Perpendicular distance from point to the infinite line through p1 and p2. The cross
    /// product's length is the area of the parallelogram they span, and dividing it by the base
    /// length |p2 - p1| leaves the height. Equal p1 and p2 give 0/0, which is NaN in float math.
    /// </summary>
    public static float distToLine(Vector3 point, Vector3 p1, Vector3 p2, bool bSegment = false)
    {
        PovExporter.log(PovExporter.LogType.SmoothCalc, "p0 = " + point.ToString() + ", p1 = " + p1.ToString() + ", p2 = " + p2.ToString());
        Vector3 cross = Vector3.Cross(p2 - p1, p2 - point);
        float magnitude = cross.magnitude;
        float magnitude2 = (p2 - p1).magnitude;
        if (bSegment)
        {
            throw new Exception("Not supported (distToLine(..., bSegment=true))");
        }
        return magnitude / magnitude2;
    }

    /// <summary>
    /// True when any direct child's model name without extension is exactly "stud". Only one level
    /// is searched, the comparison is case-sensitive, and a null child list gives false.
    /// </summary>
    public static bool hasStud(LDrawModel model)
    {
        List<LDrawPart> subLDrawPartsList = model.SubLDrawPartsList;
        if (subLDrawPartsList != null)
        {
            foreach (LDrawPart current in subLDrawPartsList)
            {
                if (current.Model.ModelNameWOExt.Equals("stud"))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The single loader is created on the first call and keeps the services passed then. Each
    /// later call starts another thread on that same instance, so every run shares the static cache
    /// and flags.
    /// </summary>
    public static void LoadModelsForRendering(LDrawFile ldrawFile, IFileSystemService fileSystemService, ILDrawModelReader modelReader)
    {
        // At quality 4 and above nothing is preloaded, so the getModelToDraw methods find no
        // entries from this run.
        if (Preferences.Instance.Appearance.RenderingQuality.Value >= 4)
        {
            return;
        }
        if (m_modelLoader == null)
        {
            m_modelLoader = new PovHelper(fileSystemService, modelReader);
        }

        Thread t = new Thread(() => m_modelLoader.StartLoading(ldrawFile));
        t.Start();
    }

    /// <summary>
    /// Reports the loader's busy flag, or false before any loader exists.
    /// </summary>
    public static bool IsModelLoadingForRender()
    {
        return m_modelLoader == null ? false : m_modelLoader.m_isLoadingModel;
    }

    /// <summary>
    /// Only sets the stop flag. The walk sees it before its next primitive; the thread is not
    /// waited on.
    /// </summary>
    public static void QuitLoadingModelsForRendering()
    {
        if (m_modelLoader != null)
        {
            m_modelLoader.RequestStopForModelLoader();
        }
    }

    private void RequestStopForModelLoader()
    {
        m_isModelLoaderRequestedStop = true;
    }

    /// <summary>
    /// Clears the cache, seeds it with the first submodel and walks that model depth-first. The
    /// busy flag brackets the whole walk.
    /// </summary>
    public void StartLoading(LDrawFile ldrawFile)
    {
        m_modelForRender.Clear();

        LDrawModel main = ldrawFile.SubModels[0];
        m_isModelLoaderRequestedStop = false;
        m_isLoadingModel = true;

        // Keyed by the raw FileName, while parts found during the walk use the lowercased,
        // directory-stripped form.
        m_modelForRender[main.FileName] = main;
        _StartLoading(main);

        m_isLoadingModel = false;
    }

    /// <summary>
    /// Visits every step's primitives and skips hidden ones and those that are not parts. Each name
    /// is stored in the cache before its own recursion, so a name seen again is not walked a second
    /// time and a cycle of references ends.
    /// </summary>
    private void _StartLoading(LDrawModel model)
    {
        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                if (m_isModelLoaderRequestedStop)
                {
                    return;
                }

                if (prim is LDrawPart && !prim.IsHided)
                {
                    LDrawPart part = prim as LDrawPart;

                    // Lowercase, backslashes to slashes, trim, then keep only the file name. This
                    // is the same key form that getModelToDraw builds.
                    string fileName = part.PartName.ToLower();
                    fileName = LDrawPathUtility.ExtractFileNameFromPath(fileName.Replace("\\", "/").Trim());

                    LDrawModel model2 = part.Model;

                    if (!m_modelForRender.ContainsKey(fileName)) {
                        // Submodels saved in the document are cached as they are. Any other part
                        // goes through LoadModelForRendering.
                        if (model2 != null && model2.IsSavedAsSubModel)
                        {
                            m_modelForRender[fileName] = model2;
                            _StartLoading(model2);                        
                        }
                        else
                        {
                            // May return null; a null model is neither cached nor recursed into.
                            LDrawModel loadedModel = LoadModelForRendering(fileName, model2);

                            if (loadedModel != null)
                            {
                                m_modelForRender[fileName] = loadedModel;
                                _StartLoading(loadedModel);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up a render-specific path for the name. With none, it returns the part's own model
    /// unchanged, even null. Otherwise it reads that file with LOD1 off and copies ModelName into
    /// FileName. Any exception, including the one raised for a null read, switches to a reload from
    /// ModelLibrary.
    /// </summary>
    private LDrawModel LoadModelForRendering(string fileName, LDrawModel origModel)
    {
        // check if there and get path
        var path = LDrawPathLibrary.Instance.GetPartPathForRender(fileName);
        if (path == null)
        {
            return origModel;
        }

        LDrawModel model = null;
  
        try {
            using (System.IO.Stream stream = _fileSystemService.GetFileStream(path))
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    BufferedReadingState state = new BufferedReadingState(streamReader);
                    model = _modelReader.Read(ref state, null, new LDrawModelReadOptions
                    {
                        UseLOD1 = false
                    });
                }                
            }

            if (model != null) { 
                model.FileName = model.ModelName;        
            } else {
                // Sends a null read result into the same ModelLibrary fallback as a read error.
                throw new Exception();
            }
        } catch {
            model = ModelLibrary.Instance.GetModelForFileNameReload(fileName, false);   // reload
        }

        return model;
    }

    /// <summary>
    /// Submodels and models whose FileName ends with "_divided" are drawn as given. Other models
    /// are looked up in the render cache by normalized name; on a miss they come from ModelLibrary
    /// by their raw FileName.
    /// </summary>
    public static LDrawModel getModelToDraw(LDrawModel model)
    {
        LDrawModel result;
        if (model.IsSavedAsSubModel || model.FileName.EndsWith("_divided"))
        {
            result = model;
        }
        else
        {
            string normalizedName = model.FileName.ToLower().Replace("\\", "/").Trim();
            normalizedName = LDrawPathUtility.ExtractFileNameFromPath(normalizedName);

            LDrawModel value;
            if (PovHelper.m_modelForRender.TryGetValue(normalizedName, out value))
            {
                result = value;
            }
            else
            {
                result = ModelLibrary.Instance.GetModelForFileName(model.FileName, false);
            }
        }
        return result;
    }

    /// <summary>
    /// Unlike getModelToDraw, this uses a cached entry only when a render path also exists for the
    /// name. Otherwise it reloads by the raw fileName through GetModelForFileNameReload.
    /// </summary>
    public static LDrawModel getModelToDraw_ForReplace(string fileName)
    {
        LDrawModel result;

        string normalizedName = fileName.ToLower().Replace("\\", "/").Trim();
        normalizedName = LDrawPathUtility.ExtractFileNameFromPath(normalizedName);

        LDrawModel value;
        if (LDrawPathLibrary.Instance.GetPartPathForRender(normalizedName) != null && PovHelper.m_modelForRender.TryGetValue(normalizedName, out value))
        {
            result = value;
        }
        else
        {
            result = ModelLibrary.Instance.GetModelForFileNameReload(fileName, false);
        }

        return result;
    }

    /// <summary>
    /// A file of the parts path type that is not rendered as a submodel.
    /// </summary>
    public static bool IsASinglePart(LDrawModel model)
    {
        return LDrawPathLibrary.Instance.GetPathType(model.FileName) == LDrawPathType.Parts && !model.IsRenderedAsSubModel;
    }

    public static bool ArePartsEligibleForSeamMatrix(LDrawModel model)
    {

        return model.IsRenderedAsSubModel && !model.IsFlexibleBrick;
    }

    /// <summary>
    /// Case-sensitive prefix test, so any name starting with "stu" counts, such as "stud2". Saved
    /// submodels never count.
    /// </summary>
    public static bool isStud(LDrawModel model)
    {
        if (model.IsSavedAsSubModel)
        {
            return false;
        }
        return model.ModelNameWOExt.StartsWith("stu");
    }

    /// <summary>
    /// True only when unmirroring is enabled, the model has a direct stud child and the 3x3
    /// determinant is negative, as with a transform built by mirror.
    /// </summary>
    public static bool hasMirroredStud(bool configUnmirrorStuds, LDrawModel model, Matrix4x4 matrix)
    {
        return configUnmirrorStuds && PovHelper.hasStud(model) && PovHelper.matrixDeterminant(matrix) < 0f;
    }

    /// <summary>
    /// Compares from the start with lowercase folding. A prefix longer than str gives false, and an
    /// empty prefix gives true.
    /// </summary>
    public static bool stringHasCaseInsensitivePrefix(string str, string prefix)
    {
        if (str.Length < prefix.Length)
        {
            return false;
        }
        int index = 0;
        foreach (char current in prefix)
        {
            if (char.ToLower(current) != char.ToLower(str[index]))
            {
                return false;
            }
            index++;
        }
        return index == prefix.Length;
    }

    /// <summary>
    /// Walks both strings from the end with uppercase folding and stops at the first mismatch. It
    /// matches only if every suffix character was checked, so a suffix longer than str fails and an
    /// empty one matches. For example "1-4CYLI.DAT" ends with "cyli.dat" after eight steps.
    /// </summary>
    public static bool stringHasCaseInsensitiveSuffix(string str, string suffix)
    {
        int i;
        int length = str.Length;
        int length2 = suffix.Length;
        for (i = 0; i < length && i < length2; i++)
        {
            if (!char.ToUpper(str[length - i - 1]).Equals(char.ToUpper(suffix[length2 - i - 1])))
            {
                break;
            }
        }
        return i == length2;
    }
    /// <summary>
    /// A colour counts as transparent when its library alpha is below 1.
    /// </summary>
    public static bool isColorTransparent(int colorCode)
    {
        return IColorLibrary.Instance.GetColorForLDrawCode(colorCode).a < 1f;
    }

    /// <summary>
    /// Writes through Matrix4x4's single-index setter, which Unity orders column by column, so
    /// values[4] lands in row 0, column 1. Fewer than 16 values leave the rest at zero from
    /// default; more than 16 make the indexer throw.
    /// </summary>
    public static Matrix4x4 newMatrix(float[] values)
    {
        Matrix4x4 result = default(Matrix4x4);

        for (int i = 0; i < values.Length; i++)
        {
            result[i] = values[i];
        }
        return result;
    }
    /// <summary>
    /// Multiplies on the right by the z-negating matrix, which negates the third column. The
    /// input's z is flipped before matrix applies, so mirror(identity) equals mirrorMatrix4x4.
    /// </summary>
    public static Matrix4x4 mirror(Matrix4x4 matrix)
    {
        Matrix4x4 matrix4x = PovHelper.newMatrix(new float[]
        {
            1f,
            0f,
            0f,
            0f,
            0f,
            1f,
            0f,
            0f,
            0f,
            0f,
            -1f,
            0f,
            0f,
            0f,
            0f,
            1f
        });
        return matrix * matrix4x;
    }
    /// <summary>
    /// Matches the category name exactly, with case. An unknown category falls back to Solid, the
    /// same result as "Solid Colors".
    /// </summary>
    public static PovExporter.ColorType getColorType(Studio.DataModel.Info.StudioColor ldColor)
    {
        if (ldColor.CategoryName.Equals("Solid Colors"))
        {
            return PovExporter.ColorType.Solid;
        }
        if (ldColor.CategoryName.Equals("Transparent Colors"))
        {
            return PovExporter.ColorType.Transparent;
        }
        if (ldColor.CategoryName.Equals("Chrome Colors"))
        {
            return PovExporter.ColorType.Chrome;
        }
        if (ldColor.CategoryName.Equals("Metallic Colors"))
        {
            return PovExporter.ColorType.Metallic;
        }
        if (ldColor.CategoryName.Equals("Speckle Colors"))
        {
            return PovExporter.ColorType.Speckle;
        }
        if (ldColor.CategoryName.Equals("Pearl Colors"))
        {
            return PovExporter.ColorType.Pearl;
        }
        if (ldColor.CategoryName.Equals("Glitter Colors"))
        {
            return PovExporter.ColorType.Glitter;
        }
        if (ldColor.CategoryName.Equals("Milky Colors"))
        {
            return PovExporter.ColorType.Milky;
        }
        if (ldColor.CategoryName.Equals("Rubber Colors"))
        {
            return PovExporter.ColorType.Rubber;
        }
        return PovExporter.ColorType.Solid;
    }
    public static PovExporter.ColorType getColorType(int colorCode)
    {
        return PovHelper.getColorType(IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode));
    }
    /// <summary>
    /// Piecewise. Above 0.5 the value is pulled toward 1: 0.8 gives 1 - 0.2 * 0.1 = 0.98. At 0.5 or
    /// below it is scaled by 1.5: 0.4 gives 0.6 and 0.5 gives 0.75, while values just above 0.5
    /// give about 0.95.
    /// </summary>
    public static double alphaMod(float color)
    {
        if ((double)color > 0.5)
        {
            return 1.0 - (1.0 - (double)color) * 0.1;
        }
        return (double)color * 1.5;
    }
    /// <summary>
    /// Snaps the fractional part to a grid of step epsilon, with invEpsilon expected to be
    /// 1/epsilon. The integer part is kept, half a step is added and the sum is truncated to whole
    /// steps. With 0.01 and 100, 2.347 gives 2 + (int)(35.2) / 100 = 2.35. Both casts truncate
    /// toward zero, so -2.347 gives -2 + (int)(-34.2) / 100 = -2.34.
    /// </summary>
    public static float epRound(float value, float epsilon, float invEpsilon)
    {
        if (epsilon == 0.0)
        {
            return value;
        }
        int integerPart = (int)value;
        int fractionSteps = (int)((value - (float)integerPart + epsilon / 2f) * invEpsilon);
        return (float)integerPart + (float)((float)fractionSteps / invEpsilon);
    }
    /// <summary>
    /// Rounds x, y and z of the parameter. Vector3 is a struct, so this is a copy and the caller's
    /// value is unchanged.
    /// </summary>
    public static Vector3 epRound(Vector3 value, float epsilon, float invEpsilon)
    {
        if (epsilon == 0.0)
        {
            return value;
        }
        for (int i = 0; i < 3; i++)
        {
            value[i] = PovHelper.epRound(value[i], epsilon, invEpsilon);
        }
        return value;
    }
    /// <summary>
    /// Orders by x, then y, then z, and returns -1, 0 or 1 at the first coordinate that differs.
    /// With a nonzero epsilon, each coordinate is snapped by epRound first, so points in the same
    /// grid cell compare as 0.
    /// </summary>
    public static int comparePoints(Vector3 point1, Vector3 point2, float epsilon, float invEpsilon)
    {
        int result = 0;
        if (epsilon == 0f)
        {
            for (int i = 0; i < 3; i++)
            {
                if (point1[i] != point2[i])
                {
                    result =((point1[i] < point2[i]) ? -1 : 1);
                    break;
                }
            }
        }
        else
        {
            for (int j = 0; j < 3; j++)
            {
                float rounded1 = PovHelper.epRound(point1[j], epsilon, invEpsilon);
                float rounded2 = PovHelper.epRound(point2[j], epsilon, invEpsilon);
                if (rounded1 != rounded2)
                {
                    result = ((rounded1 < rounded2) ? -1 : 1);
                    break;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Returns the slot, 0 to 2, whose line key equals lineKey under the == operator, or -1 if none
    /// does.
    /// </summary>
    public static int findEdge(PovSmoothTriangle triangle, PovLineKey lineKey)
    {
        for (int i = 0; i < 3; i++)
        {
            if (triangle.lineKeys[i] == lineKey)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Looks up each of the three vertex indices in points and returns the first slot whose
    /// position matches under vEq, or -1. Indices missing from points are skipped, and the
    /// dictionary is only read.
    /// </summary>
    public static int findPoint(PovSmoothTriangle triangle, Vector3 point, float epsilon, float invEpsilon, ref Dictionary<int, Vector3> points)
    {
        for (int i = 0; i < 3; i++)
        {
            Vector3 vertex;
            if (points.TryGetValue(triangle.vertexIndices[i], out vertex) && PovHelper.vEq(vertex, point, epsilon, invEpsilon))
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Folder prefix for 48 primitives, or empty otherwise.
    /// </summary>
    public static string get48Prefix(bool is48)
    {
        if (is48)
        {
            return "48/";
        }
        return "";
    }
    /// <summary>
    /// Loads the table on first use and returns "" if it is still empty and loading fails. An
    /// unknown key gives a marker string. Only when arg is given is "%s" made a format placeholder
    /// and each literal "\n" made a newline; without arg the text stays as read.
    /// </summary>
    public static string getExportMessage(string key, string povRayIniFilePath, string arg = null)
    {
        if (PovHelper.exportMessages.Count == 0 && !PovHelper.loadExportMessage(povRayIniFilePath))
        {
            return "";
        }
        string message;
        if (!PovHelper.exportMessages.TryGetValue(key, out message))
        {
            message = "ERROR_EXPORT_MESSAGE_NO_SUCH_KEY";
        }
        if (arg != null)
        {
            message = string.Format(message.Replace("%s", "{0}").Replace("\\n", "\n"), arg);
        }
        return message;
    }
    /// <summary>
    /// Reads key=value lines, skipping blank lines and lines starting with ';'. Keys ending in
    /// digits are parts of one message: the digits are stripped and consecutive lines with the same
    /// base key are joined in file order. "MSG1=Hello " then "MSG2=world" store MSG as "Hello
    /// world". Returns true when the file existed and was read, false when it is missing or reading
    /// threw.
    /// </summary>
    private static bool loadExportMessage(string povRayIniFilePath)
    {
        bool result;
        try
        {
            if (File.Exists(povRayIniFilePath))
            {
                using (StreamReader streamReader = new StreamReader(povRayIniFilePath))
                {
                    string line = string.Empty;
                    string pendingMessage = "";
                    string pendingKey = "";
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        line.Trim();
                        if (line.Length != 0 && line[0] != ';')
                        {
                            int equalsIndex = line.IndexOf('=');
                            // Needs at least one character before the first '=' and at least one
                            // after it.
                            if (equalsIndex > 0 && equalsIndex != line.Length - 1)
                            {
                                string key = line.Substring(0, equalsIndex);
                                // The value is everything after the first '=', untrimmed, so
                                // trailing spaces take part in joins.
                                string value = line.Substring(equalsIndex + 1, line.Length - key.Length - 1);
                                key = key.Trim();
                                if (key.Length != 0 && value.Length != 0)
                                {
                                    int i;
                                    // Counts the key's trailing digits. A key made only of digits
                                    // becomes empty and its line is dropped.
                                    for (i = 0; i < key.Length; i++)
                                    {
                                        if (!char.IsDigit(key[key.Length - (i + 1)]))
                                        {
                                            break;
                                        }
                                    }
                                    bool hasDigitSuffix = i > 0;
                                    if (hasDigitSuffix)
                                    {
                                        key = key.Substring(0, key.Length - i).Trim();
                                        if (key.Length == 0)
                                        {
                                            continue;
                                        }
                                    }
                                    // A pending multi-part message is stored when a line with
                                    // another base key arrives. A new numbered key then starts the
                                    // next pending message, while a plain key is stored directly.
                                    if (pendingMessage.Length > 0)
                                    {
                                        if (pendingKey.Equals(key))
                                        {
                                            pendingMessage += value;
                                        }
                                        else
                                        {
                                            PovHelper.exportMessages[pendingKey] = pendingMessage;
                                            if (hasDigitSuffix)
                                            {
                                                pendingKey = key;
                                                pendingMessage = value;
                                            }
                                            else
                                            {
                                                pendingKey = "";
                                                pendingMessage = "";
                                                PovHelper.exportMessages[key] = value;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (hasDigitSuffix)
                                        {
                                            pendingKey = key;
                                            pendingMessage = value;
                                        }
                                        else
                                        {
                                            PovHelper.exportMessages[key] = value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Stores the last multi-part message, which no later line flushed.
                    if (pendingKey.Length > 0)
                    {
                        PovHelper.exportMessages[pendingKey] = pendingMessage;
                    }
                }
                result = true;
                return result;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        result = false;
        return result;
    }
    /// <summary>
    /// Parses the first run of digits anywhere in str, not only at its start. With no digits the
    /// match value is empty and int.Parse throws.
    /// </summary>
    public static int startingInt(string str)
    {
        return int.Parse(Regex.Match(str, "\\d+").Value);
    }
    /// <summary>
    /// Reads "3-16cyli.dat" as numerator 3 and denominator 16, writes both through the refs and
    /// returns 0.1875. A leading "48/" or "48\" is dropped first. The dash search starts at index 1
    /// and throws on running past the end if no dash follows.
    /// </summary>
    public static float startingFraction(string filename, ref int filenameNumerator, ref int filenameDenom)
    {
        if (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\"))
        {
            filename = filename.Substring(3);
        }
        PovExporter.log(PovExporter.LogType.PrimSub, "filename: " + filename);
        filenameNumerator = PovHelper.startingInt(filename);
        int dashIndex = 1;
        while (!filename[dashIndex].Equals('-'))
        {
            dashIndex++;
        }
        string str = filename.Substring(dashIndex + 1);
        PovExporter.log(PovExporter.LogType.PrimSub, "filename next: " + str);
        filenameDenom = PovHelper.startingInt(str);
        PovExporter.log(PovExporter.LogType.PrimSub, string.Concat(new string[]
        {
            "numerator: ",
            filenameNumerator.ToString(),
            ", denom: ",
            filenameDenom.ToString()
        }));
        return ((float)filenameNumerator) / ((float)filenameDenom);
    }
    /// <summary>
    /// One-digit numerator and denominator, as in "1-4disc.dat". Needs at least four characters, or
    /// indexing throws.
    /// </summary>
    public static bool startsWithFraction(string filename)
    {
        return char.IsDigit(filename[0]) && filename[1].Equals('-') && char.IsDigit(filename[2]) && !char.IsDigit(filename[3]);
    }

    /// <summary>
    /// One-digit numerator with a two-digit denominator, as in "3-16cyli.dat". Needs at least five
    /// characters.
    /// </summary>
    public static bool startsWithFraction2(string filename)
    {
        return char.IsDigit(filename[0]) && filename[1].Equals('-') && char.IsDigit(filename[2]) && char.IsDigit(filename[3]) && !char.IsDigit(filename[4]);
    }

    /// <summary>
    /// Length of a leading "digits-digits" run, or 0 when the name does not start that way.
    /// "3-16cyli.dat" gives 4 and "1-4ring3.dat" gives 3. The digits after the dash must be
    /// followed by another character, or the final scan indexes past the end.
    /// </summary>
    private static int getStartingFractionLength(string filename)
    {
        int filenameLength = filename.Length;
        int i;
        for (i = 0; i < filenameLength; i++)
        {
            if (!char.IsDigit(filename[i]))
            {
                break;
            }
            if (i + 1 == filenameLength)
            {
                break;
            }
        }
        if (i == filenameLength || !filename[i].Equals('-'))
        {
            return 0;
        }
        i++;
        if (i == filenameLength || !char.IsDigit(filename[i]))
        {
            return 0;
        }
        i++;
        while (char.IsDigit(filename[i]))
        {
            i++;
        }
        return i;
    }
    /// <summary>
    /// Accepts a name that is exactly a one-digit fraction plus suffix ("1-4" + "cyli.dat", 11
    /// characters). For suffixes of up to 8 characters it also accepts a two-digit denominator
    /// ("3-16cyli.dat"). When the shape does not fit and checkIs48 is set, a "48/" or "48\" prefix
    /// is stripped, is48 is set, and the rest is checked once with no further stripping. is48 stays
    /// true even if that check fails.
    /// </summary>
    public static bool isPrimitive(string filename, string suffix, ref bool is48, bool checkIs48 = true)
    {
        int length = filename.Length;
        int length2 = suffix.Length;
        if (checkIs48)
        {
            is48 = false;
        }
        if ((length == length2 + 3 && PovHelper.startsWithFraction(filename)) || (length2 <= 8 && length == length2 + 4 && PovHelper.startsWithFraction2(filename)))
        {
            if (PovHelper.stringHasCaseInsensitiveSuffix(filename, suffix))
            {
                return true;
            }
        }
        else
        {
            if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
            {
                is48 = true;
                return PovHelper.isPrimitive(filename.Substring(3), suffix, ref is48, false);
            }
        }
        return false;
    }
    public static bool isCyli(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isPrimitive(filename, "cyli.dat", ref is48, checkIs48);
    }
    public static bool isCyls(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isPrimitive(filename, "cyls.dat", ref is48, checkIs48);
    }
    /// <summary>
    /// "cyls2.dat" is 9 characters, so only the one-digit fraction form of total length 12 can
    /// match here.
    /// </summary>
    public static bool isCyls2(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isPrimitive(filename, "cyls2.dat", ref is48, checkIs48);
    }

    /// <summary>
    /// Names ending in "3-4chrd.dat" are excluded before the generic check, and this exclusion is
    /// case-sensitive.
    /// </summary>
    public static bool isChrd(string filename, ref bool is48, bool checkIs48 = true)
    {
        if (filename.EndsWith("3-4chrd.dat"))
        {
            return false;
        }
        return PovHelper.isPrimitive(filename, "chrd.dat", ref is48, checkIs48);
    }
    public static bool isDisc(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isPrimitive(filename, "disc.dat", ref is48, checkIs48);
    }
    public static bool isNdis(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isPrimitive(filename, "ndis.dat", ref is48, checkIs48);
    }
    public static bool isEdge(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isPrimitive(filename, "edge.dat", ref is48, checkIs48);
    }

    /// <summary>
    /// Exactly 11 characters shaped like "1-4con3.dat": a one-digit fraction, "con" in any case,
    /// one digit, then ".dat". The 48 prefix is handled as in isPrimitive.
    /// </summary>
    public static bool is1DigitCon(string filename, ref bool is48, bool checkIs48 = true)
    {
        if (checkIs48)
        {
            is48 = false;
        }
        if (filename.Length == 11 && PovHelper.startsWithFraction(filename) && PovHelper.stringHasCaseInsensitivePrefix(filename.Substring(3), "con") && char.IsDigit(filename[6]) && PovHelper.stringHasCaseInsensitiveSuffix(filename, ".dat"))
        {
            return true;
        }
        else
        {
            if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
            {
                is48 = true;
                return PovHelper.is1DigitCon(filename.Substring(3), ref is48, false);
            }
        }
        return false;
    }
    /// <summary>
    /// Exactly 12 characters shaped like "1-4con10.dat", with two digits at positions 6 and 7.
    /// </summary>
    public static bool is2DigitCon(string filename, ref bool is48, bool checkIs48 = true)
    {
        if (checkIs48)
        {
            is48 = false;
        }
        if (filename.Length == 12 && PovHelper.startsWithFraction(filename) && PovHelper.stringHasCaseInsensitivePrefix(filename.Substring(3), "con") && char.IsDigit(filename[6]) && char.IsDigit(filename[7]) && PovHelper.stringHasCaseInsensitiveSuffix(filename, ".dat"))
        {
            return true;
        }
        else
        {
            if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
            {
                is48 = true;
                return PovHelper.is2DigitCon(filename.Substring(3), ref is48, false);
            }
        }
        return false;
    }
    /// <summary>
    /// Tries the one-digit form first. Each check resets is48 on its own when checkIs48 is set.
    /// </summary>
    public static bool isCon(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.is1DigitCon(filename, ref is48, checkIs48) || PovHelper.is2DigitCon(filename, ref is48, checkIs48);
    }
    /// <summary>
    /// Names of 9 to 12 characters with a "ring" prefix and ".dat" suffix, both in any case, and no
    /// fraction prefix. Positions 4 through length - 6 must be digits.
    /// </summary>
    public static bool isOldRing(string filename, ref bool is48, bool checkIs48 = true)
    {
        int length = filename.Length;
        if (checkIs48)
        {
            is48 = false;
        }
        if (length >= 9 && length <= 12 && PovHelper.stringHasCaseInsensitivePrefix(filename, "ring") && PovHelper.stringHasCaseInsensitiveSuffix(filename, ".dat"))
        {
            for (int i = 4; i < length - 5; i++)
            {
                if (!char.IsDigit(filename[i]))
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
            {
                is48 = true;
                return PovHelper.isOldRing(filename.Substring(3), ref is48, false);
            }
        }
        return false;
    }
    /// <summary>
    /// size is read from the digits that follow the ring name. digitsOffset is where those digits
    /// start. For old rings it is 4, after "ring". For "d-dring" it is 7. For rin, ri and r forms
    /// it is the fraction length plus the prefix length. Another 3 is added when a 48 prefix was
    /// found.
    /// </summary>
    public static bool isRing(string filename, ref int size, ref bool hasStartingFraction, ref bool is48, bool checkIs48 = true)
    {
        int digitsOffset = -1;
        int rinLen = -1;
        hasStartingFraction = true;
        if (PovHelper.isOldRing(filename, ref is48, checkIs48))
        {
            hasStartingFraction = false;
            digitsOffset = 4;
        }
        else if (PovHelper.isRing(filename, ref is48, checkIs48))
        {
            digitsOffset = 7;
        }
        else if (PovHelper.isRin(filename, ref rinLen, ref is48, checkIs48))
        {
            int fractionStart = 0;
            if (is48)
            {
                fractionStart = 3;
            }
            // The fraction length is measured without any 48 prefix and the 1 to 3 letter prefix
            // is added. "1-4rin10.dat" gives 3 + 3 = 6, so the substring is "10.dat" and size is
            // 10.
            digitsOffset = PovHelper.getStartingFractionLength(filename.Substring(fractionStart)) + rinLen;
        }
        if (digitsOffset >= 0)
        {
            if (is48)
            {
                digitsOffset += 3;
            }
            // "48/1-4ring3.dat" skips 7 + 3 characters to "3.dat", which gives size 3.
            string str = filename.Substring(digitsOffset);
            size = PovHelper.startingInt(str);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Exactly 12 characters shaped like "1-4ring3.dat": a one-digit fraction, "ring" in any case,
    /// one digit at position 7, then ".dat".
    /// </summary>
    public static bool isRing(string filename, ref bool is48, bool checkIs48 = true)
    {
        if (checkIs48)
        {
            is48 = false;
        }
        if (filename.Length == 12 && PovHelper.startsWithFraction(filename) && PovHelper.stringHasCaseInsensitivePrefix(filename.Substring(3), "ring") && char.IsDigit(filename[7]) && PovHelper.stringHasCaseInsensitiveSuffix(filename, ".dat"))
        {
            return true;
        }
        else
        {
            if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
            {
                is48 = true;
                return PovHelper.isRing(filename.Substring(3), ref is48, false);
            }
        }
        return false;
    }
    /// <summary>
    /// Unlike the other matchers, this strips the 48 prefix before any shape test. After a
    /// "digits-digits" fraction it takes "rin", "ri" or "r", longest first, followed by at least
    /// one digit that runs up to ".dat". The name without the prefix must be at least 12
    /// characters. rinLen reports the letter count, and stays 0 when no letters match.
    /// </summary>
    public static bool isRin(string filename, ref int rinLen, ref bool is48, bool checkIs48 = true)
    {
        rinLen = 0;
        if (checkIs48)
        {
            is48 = false;
        }
        if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
        {
            is48 = true;
            return PovHelper.isRin(filename.Substring(3), ref rinLen, ref is48, false);
        }
        int startingFractionLength = PovHelper.getStartingFractionLength(filename);
        int length = filename.Length;
        if (length >= 12 && startingFractionLength > 0 && PovHelper.stringHasCaseInsensitiveSuffix(filename, ".dat"))
        {
            if (PovHelper.stringHasCaseInsensitivePrefix(filename.Substring(startingFractionLength), "rin"))
            {
                rinLen = 3;
            }
            else if (PovHelper.stringHasCaseInsensitivePrefix(filename.Substring(startingFractionLength), "ri"))
            {
                rinLen = 2;
            }
            else if (PovHelper.stringHasCaseInsensitivePrefix(filename.Substring(startingFractionLength), "r"))
            {
                rinLen = 1;
            }
            if (rinLen > 0)
            {
                int digitEnd = startingFractionLength + rinLen;
                // The ".dat" suffix checked above guarantees a non-digit, so this scan stops
                // inside the string.
                while (char.IsDigit(filename[digitEnd]))
                {
                    digitEnd++;
                }
                if (digitEnd > startingFractionLength + rinLen && digitEnd == length - 4)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Matches 12-character names that start with T, or with R when allowR is set, have digits at
    /// positions 1, 2, 4, 6 and 7, and end in ".dat", such as "t04o1429.dat". Position 3 is not
    /// checked; isTorusO, isTorusI and isTorusQ read their type letter there.
    /// </summary>
    public static bool isTorus(string filename, bool allowR, ref bool is48, bool checkIs48 = true)
    {
        if (checkIs48)
        {
            is48 = false;
        }
        if (filename.Length == 12 && (char.ToUpper(filename[0]).Equals('T') || char.ToUpper(filename[0]).Equals('R') & allowR) && char.IsDigit(filename[1]) && char.IsDigit(filename[2]) && char.IsDigit(filename[4]) && char.IsDigit(filename[7]) && char.IsDigit(filename[6]) && char.IsDigit(filename[7]) && PovHelper.stringHasCaseInsensitiveSuffix(filename, ".dat"))
        {
            return true;
        }
        else
        {
            if (checkIs48 && (PovHelper.stringHasCaseInsensitivePrefix(filename, "48/") || PovHelper.stringHasCaseInsensitivePrefix(filename, "48\\")))
            {
                is48 = true;
                return PovHelper.isTorus(filename.Substring(3), allowR, ref is48, false);
            }
        }
        return false;
    }
    /// <summary>
    /// Always calls isTorus with checkIs48 true, so is48 is refreshed, and R names are refused. The
    /// type letter is read at index 6 when a 48 prefix was found and checkIs48 is set, as in
    /// "48/t04o1429.dat", otherwise at index 3.
    /// </summary>
    public static bool isTorusO(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isTorus(filename, false, ref is48, true) && ((checkIs48 & is48) ? char.ToUpper(filename[6]).Equals('O') : char.ToUpper(filename[3]).Equals('O'));
    }
    public static bool isTorusI(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isTorus(filename, false, ref is48, true) && ((checkIs48 & is48) ? char.ToUpper(filename[6]).Equals('I') : char.ToUpper(filename[3]).Equals('I'));
    }
    public static bool isTorusQ(string filename, ref bool is48, bool checkIs48 = true)
    {
        return PovHelper.isTorus(filename, false, ref is48, true) && ((checkIs48 & is48) ? char.ToUpper(filename[6]).Equals('Q') : char.ToUpper(filename[3]).Equals('Q'));
    }
    /// <summary>
    /// Sign of the 2D cross product, compared exactly with zero. (1,0) then (0,1) gives 1 - 0 = 1;
    /// the reverse order gives -1; parallel vectors give 0.
    /// </summary>
    public static int turnVector(float vx1, float vy1, float vx2, float vy2)
    {
        float cross = vx1 * vy2 - vy1 * vx2;
        if ((double)cross > 0.0)
        {
            return 1;
        }
        if ((double)cross < 0.0)
        {
            return -1;
        }
        return 0;
    }
    /// <summary>
    /// Projects point through matrix with a perspective divide and keeps only x and y. With Unity's
    /// column-order indices, matrix[3], [7], [11] and [15] form the bottom row used as w. A zero w
    /// makes the results infinite or NaN instead of throwing.
    /// </summary>
    public static void transformPoint(Vector3 point, Matrix4x4 matrix, ref float tx, ref float ty)
    {
        float x = point[0];
        float y = point[1];
        float z = point[2];
        float invW = 1f / (matrix[3] * x + matrix[7] * y + matrix[11] * z + matrix[15]);
        tx = (matrix[0] * x + matrix[4] * y + matrix[8] * z + matrix[12]) * invW;
        ty = (matrix[1] * x + matrix[5] * y + matrix[9] * z + matrix[13]) * invW;
    }
}
