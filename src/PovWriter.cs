/*
 * Writes the POV-Ray scene line by line to the StreamWriter in File, which has to be set before
 * any write call. Only writeHeader and declarePrimitive check it for null. POV-Ray reads
 * identifiers in order, so writeHeader has to come first: it declares LDXFileVersion, the LDX
 * switches, LDXEmpty and LDXWedge that later text uses. Colour materials have to be declared
 * before any declaration or main object names them. Each model declaration is bracketed by
 * writeModelObjectDeclareBegin and writeModelObjectDeclareEnd, and _objectsInDeclare counts the
 * objects written in between. Two sets make sure each include file and each primitive name is
 * written once per writer. Every number goes through F, so the output does not depend on the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Services.LDraw;
using Studio.Application.Services;
using Studio.DataModel.Camera;
using UnityEngine;

/// <summary>
/// Writes the text of a POV-Ray scene for PovExporter: header and settings, camera, lights,
/// colour materials per colour type, model declarations (as mesh2 or triangle meshes), primitive
/// substitutes, includes, floor and the main object. The scene is in LDraw units and coordinates,
/// the same space the camera settings are given in.
/// </summary>
public class PovWriter
{
    /// <summary>
    /// Every setting read here comes from this config: camera, lights, shadows, finishes, seam
    /// width, edges and floor.
    /// </summary>
    private readonly PovConfig _conf;
    /// <summary>
    /// Supplies the top model, declare names, colour mappings, include versions, local matrices,
    /// texture images and the primitive-check flag.
    /// </summary>
    private readonly PovExporter _exporter;
    /// <summary>
    /// Used only by writeGeometryForTexturePart; when it is null, textured parts write nothing.
    /// </summary>
    private readonly ILDrawModelMeshService _meshService;
    private readonly ILDrawModelFlattener _flattener;
    /// <summary>
    /// File names already included; writeInclude uses this to skip a repeat.
    /// </summary>
    private readonly HashSet<string> _writtenIncludes = new HashSet<string>();
    /// <summary>
    /// Every name declarePrimitive has declared so far. It persists for the writer's lifetime, so a
    /// primitive reached again is not declared a second time.
    /// </summary>
    private readonly HashSet<string> _declaredPrimitives = new HashSet<string>();
    /// <summary>
    /// Reset by writeModelObjectDeclareBegin, raised by each object written, and read by
    /// writeModelObjectDeclareEnd to decide whether a placeholder is needed.
    /// </summary>
    private int _objectsInDeclare;

    public StreamWriter File { get; set; }

    public int m_filenameNumerator;
    public int m_filenameDenom;
    /// <summary>
    /// Set by the caller to the current primitive's name before a substitute call; declarePrimitive
    /// builds all its names from it.
    /// </summary>
    public string m_modelName;

    public PovWriter(PovConfig conf, PovExporter exporter, ILDrawModelMeshService meshService, ILDrawModelFlattener flattener)
    {
        _conf = conf;
        _exporter = exporter;
        _meshService = meshService;
        _flattener = flattener;
    }

    // ************************************* NUMBERS AND NAMES ***************************************

    private static string F(double value)
    {
        // NaN or infinity is written as 0, because POV-Ray could not parse those values.
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            return "0";
        }
        // Rounds to six decimals (halves away from zero) and drops trailing zeros, with "." as the
        // decimal point. For example, 0.1234567 gives "0.123457", 2.50 gives "2.5" and 3.0 gives
        // "3".
        return Math.Round(value, 6, MidpointRounding.AwayFromZero).ToString("0.######", CultureInfo.InvariantCulture);
    }

    private static string V(Vector3 v)
    {
        // Makes a POV-Ray vector literal, for example "<1,-24,0.5>".
        return "<" + F(v.x) + "," + F(v.y) + "," + F(v.z) + ">";
    }

    /// <summary>
    /// POV-Ray's matrix keyword takes the 3x3 part column by column, then the translation.
    /// </summary>
    public static string MatrixString(Matrix4x4 m)
    {
        // In Unity, mRC is row R, column C, so the translation is m03, m13, m23, and the bottom
        // row is never written. The identity matrix comes out as "matrix
        // <1,0,0,0,1,0,0,0,1,0,0,0>".
        return "matrix <" + F(m.m00) + "," + F(m.m10) + "," + F(m.m20) + ","
            + F(m.m01) + "," + F(m.m11) + "," + F(m.m21) + ","
            + F(m.m02) + "," + F(m.m12) + "," + F(m.m22) + ","
            + F(m.m03) + "," + F(m.m13) + "," + F(m.m23) + ">";
    }

    public static string ColorName(int colorCode)
    {
        // Negative codes use an underscore, because "-" cannot appear in an identifier. Code -1
        // gives "LDXColor_1" and code 4 gives "LDXColor4", so positive and negative codes never
        // share a name.
        return "LDXColor" + (colorCode < 0 ? "_" + (-colorCode) : colorCode.ToString(CultureInfo.InvariantCulture));
    }

    private void Line(string text)
    {
        File.WriteLine(text);
    }

    // ************************************* HEADER AND SETTINGS ***************************************

    public bool writeHeader()
    {
        // This is the only write method that reports a missing file, by returning false before
        // writing anything.
        if (File == null)
        {
            return false;
        }
        Line("// Generated scene file for POV-Ray " + _conf.m_fileVersion);
        Line("// Model: " + (_exporter.m_pTopModel != null ? _exporter.m_pTopModel.FileName : ""));
        Line("#version " + _conf.m_fileVersion + ";");
        Line("");
        // Keeps the scene's version in a variable so writeInclude can switch back to it after an
        // include that needs its own #version.
        Line("#declare LDXFileVersion = version;");
        // Each #ifndef lets a value defined earlier, before this file is parsed, take precedence
        // over the config. LDXStuds is 1 unless studs are hidden.
        Line("#ifndef (LDXStuds) #declare LDXStuds = " + (_conf.m_hideStuds ? 0 : 1) + "; #end");
        Line("#ifndef (LDXRefls) #declare LDXRefls = " + (_conf.m_refls ? 1 : 0) + "; #end");
        Line("#ifndef (LDXShads) #declare LDXShads = " + (_conf.m_shads ? 1 : 0) + "; #end");
        Line("#ifndef (LDXSW) #declare LDXSW = " + F(_conf.m_seamWidth) + "; #end");
        Line("#ifndef (LDXRadius) #declare LDXRadius = " + F(_conf.m_radius) + "; #end");
        // A tiny sphere that is not seen, does not shadow and does not reflect.
        // writeModelObjectDeclareEnd uses it so a declaration with no objects still has something
        // in its union.
        Line("#declare LDXEmpty = sphere { <0,0,0>, 0.001 no_image no_shadow no_reflection }");
        Line("");
        Line("// Clips a round primitive to the part of the circle from +x towards +z given by F (1 = full circle).");
        // For F up to 0.5 the two half-spaces are intersected, giving a wedge of at most 180°;
        // above that they are joined, giving the larger wedge. From F = 0.999 up nothing is
        // clipped. With F = 0.25, A is pi/2, the planes keep z > 0 and x > 0, and the quarter from
        // +x to +z remains.
        Line("#macro LDXWedge(F)");
        Line("#local A = F * 2 * pi;");
        Line("#if (F < 0.999)");
        Line("#if (F <= 0.5)");
        Line("clipped_by { intersection { plane { -z, 0 } plane { <-sin(A),0,cos(A)>, 0 } } }");
        Line("#else");
        Line("clipped_by { union { plane { -z, 0 } plane { <-sin(A),0,cos(A)>, 0 } } }");
        Line("#end");
        Line("#end");
        Line("#end");
        Line("");
        return true;
    }

    public void writeLgeoQuality(int quality)
    {
        // The same quality goes into the LGEO variable and the LDX one; either can be predefined
        // to override it.
        Line("#ifndef (lg_quality) #declare lg_quality = " + quality + "; #end");
        Line("#ifndef (LDXQual) #declare LDXQual = " + quality + "; #end");
        // Quality 3 also turns on LGEO stud logos.
        Line("#if (lg_quality = 3) #declare lg_studs_logo = true; #end");
        Line("");
    }

    public void writeGlobalSettings()
    {
        Line("global_settings {");
        Line("\tassumed_gamma 1.0");
        // Trace depth comes from the config; gamma and bailout are fixed.
        Line("\tmax_trace_level " + _conf.m_maxTraceLevel);
        Line("\tadc_bailout 0.01");
        Line("}");
        Line("");
    }

    /// <summary>
    /// aspectRatio is a POV-Ray expression (e.g. "image_width/image_height" or "16/9").
    /// </summary>
    public void writeCamera(string aspectRatio)
    {
        var info = _conf.cameraControlInfo;
        // With no camera control info the camera is always perspective.
        var isOrtho = info != null && info.IsOrthographicMode;
        Line("#declare LDXCameraLoc = " + V(_conf.cameraPosition) + ";");
        Line("#declare LDXCameraLookAt = " + V(_conf.cameraTargetPos) + ";");
        Line("#declare LDXCameraSky = " + V(_conf.cameraUp) + ";");
        Line("#declare LDXCamAspect = " + aspectRatio + ";");
        Line("camera {");
        if (isOrtho)
        {
            // OrthographicScale is taken as half the view height. A scale of 50 writes "up y *
            // 100" and "right x * 100 * LDXCamAspect", so the image aspect sets the width.
            var size = info.OrthographicScale * 2f;
            Line("\torthographic");
            Line("\tlocation LDXCameraLoc");
            Line("\tsky LDXCameraSky");
            Line("\tright x * " + F(size) + " * LDXCamAspect");
            Line("\tup y * " + F(size));
        }
        else
        {
            // POV-Ray's angle keyword is the horizontal field of view, so the configured field of
            // view is converted with getHFov first.
            var hFov = _conf.getHFov(_conf.cameraFov);
            Line("\tlocation LDXCameraLoc");
            Line("\tsky LDXCameraSky");
            Line("\tright x * LDXCamAspect");
            Line("\tup y");
            Line("\tangle " + F(hFov));
        }
        // look_at comes after location, sky, right, up and angle, because POV-Ray points the
        // camera using the values given before it.
        Line("\tlook_at LDXCameraLookAt");
        Line("}");
        Line("");
    }

    /// <summary>
    /// Places a key light by the chosen position around the camera's view (a "WithSub" position
    /// adds a weaker fill light on the other side) plus a light from above. Distances follow the
    /// model radius.
    /// </summary>
    public void writeLights(CameraControlInfo cameraControlInfo)
    {
        var target = _conf.cameraTargetPos;
        // If the camera sits on its target, the view direction falls back to +z, so the cross
        // product below never works on a zero vector.
        var forward = _conf.cameraTargetPos - _conf.cameraPosition;
        if (forward.sqrMagnitude < 1e-6f)
        {
            forward = new Vector3(0f, 0f, 1f);
        }
        forward.Normalize();
        // If the up vector is missing, it falls back to -y, which is up in LDraw's y-down space.
        var up = _conf.cameraUp.sqrMagnitude < 1e-6f ? new Vector3(0f, -1f, 0f) : _conf.cameraUp.normalized;
        // right is up × forward, which gives the side axis that side = ±1 moves along in the
        // switch below.
        var right = Vector3.Cross(up, forward).normalized;
        // The lights stand twice the model radius from the target, and at least 200 units away. A
        // radius of 80 gives 200, and a radius of 300 gives 600.
        var distance = Mathf.Max(_conf.m_radius, 100f) * 2f;

        float side;
        float depth;
        var withSub = false;
        // side -1 is left and +1 right; depth -1 is toward the camera (front), +1 behind the
        // target, and 0 level with it. The default case puts the light straight in front.
        switch (_conf.LightPositionType)
        {
            case PovrayPref.LightPositionT.LeftFrontWithSub: side = -1f; depth = -1f; withSub = true; break;
            case PovrayPref.LightPositionT.LeftFront: side = -1f; depth = -1f; break;
            case PovrayPref.LightPositionT.Left: side = -1f; depth = 0f; break;
            case PovrayPref.LightPositionT.LeftBack: side = -1f; depth = 1f; break;
            case PovrayPref.LightPositionT.RightFrontWithSub: side = 1f; depth = -1f; withSub = true; break;
            case PovrayPref.LightPositionT.RightFront: side = 1f; depth = -1f; break;
            case PovrayPref.LightPositionT.Right: side = 1f; depth = 0f; break;
            case PovrayPref.LightPositionT.RightBack: side = 1f; depth = 1f; break;
            case PovrayPref.LightPositionT.Back: side = 0f; depth = 1f; break;
            default: side = 0f; depth = -1f; break;
        }

        // The direction is normalized before scaling, so the key light is always exactly distance
        // from the target. LeftFront, for example, points along -right - forward + up.
        var key = target + (right * side + forward * depth + up).normalized * distance;
        writeLight(key, 1f);
        if (withSub)
        {
            // The fill light mirrors the key light across the view, sits half as high in the mix
            // and shines at half the intensity.
            var fill = target + (right * -side + forward * depth + up * 0.5f).normalized * distance;
            writeLight(fill, 0.5f);
        }
        // A weak light straight above the target, added in every case.
        writeLight(target + up * distance, 0.3f);
        Line("");
    }

    private void writeLight(Vector3 position, float intensity)
    {
        Line("light_source {");
        Line("\t" + V(position));
        Line("\tcolor rgb <1,1,1> * " + F(intensity));
        // With shadows off every light is shadowless. With shadows on and softness 0, the light is
        // a point light with hard shadows.
        if (!_conf.m_shads)
        {
            Line("\tshadowless");
        }
        else if (_conf.m_shadowSoftness > 0)
        {
            // The area light is softness × 10 units wide with softness × 2 + 1 lights per side,
            // kept between 2 and 9. Softness 1 gives 10 units and 3 × 3 lights; softness 5 gives
            // 50 units and 9 × 9, because 11 is clamped.
            var size = _conf.m_shadowSoftness * 10f;
            var count = Mathf.Clamp(_conf.m_shadowSoftness * 2 + 1, 2, 9);
            Line("\tarea_light <" + F(size) + ",0,0>, <0,0," + F(size) + ">, " + count + ", " + count);
            Line("\tadaptive 1 jitter circular orient");
        }
        Line("}");
    }

    /// <summary>
    /// Shrinks a part about its centre so neighbouring parts show a seam of width LDXSW.
    /// </summary>
    public void writeSeamMacro()
    {
        Line("#macro LDXSeamMatrix(Width, Height, Depth, CenterX, CenterY, CenterZ)");
        Line("#local aw = 1; #local ah = 1; #local ad = 1;");
        // Each axis is scaled by 1 - LDXSW / size. For a width of 20 and LDXSW 0.5 that is 0.975,
        // which takes 0.25 off each side. An axis no larger than the seam keeps scale 1, so thin
        // parts do not collapse or flip.
        Line("#if (Width > LDXSW) #local aw = 1 - LDXSW / Width; #end");
        Line("#if (Height > LDXSW) #local ah = 1 - LDXSW / Height; #end");
        Line("#if (Depth > LDXSW) #local ad = 1 - LDXSW / Depth; #end");
        // The part is moved so its centre is at the origin, scaled, and moved back, so it shrinks
        // in place rather than toward the model origin.
        Line("transform { translate -<CenterX,CenterY,CenterZ> scale <aw,ah,ad> translate <CenterX,CenterY,CenterZ> }");
        Line("#end");
        Line("");
    }

    public void writeBackgroundColor()
    {
        var c = _conf.m_backgroundColor;
        // Colour channels are written as they are, as POV-Ray rgb values.
        Line("background { color rgb <" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "> }");
        Line("");
    }

    public void writeEdgeLineMacro()
    {
        // Every edge sphere uses this radius, which can be predefined to override the config.
        Line("#ifndef (LDXEdgeRad) #declare LDXEdgeRad = " + F(_conf.m_edgeRadius) + "; #end");
        Line("#macro LDXEdgePoint(P)");
        Line("sphere { P, LDXEdgeRad }");
        Line("#end");
        Line("");
    }

    public void writeEdgeColor()
    {
        Line("#ifndef (LDXEdgeColor)");
        // Ambient 1 with diffuse 0 makes edges a constant colour that lighting does not change;
        // predefining LDXEdgeColor replaces it.
        Line("#declare LDXEdgeColor = material { texture { pigment { rgb <0,0,0> } finish { ambient 1 diffuse 0 } } }");
        Line("#end");
        Line("");
    }

    /// <summary>
    /// Writes the collected edge points (conditional ones after them) as small spheres.
    /// </summary>
    public void writeEdges(ref List<Vector3> edgePoints, ref List<Vector3> condEdgePoints)
    {
        // With edges off nothing is written and LDXEdges is never declared.
        if (!_conf.m_edges)
        {
            return;
        }
        // The set removes points that appear more than once (edge ends shared by neighbouring
        // lines), so each point gets one sphere.
        var points = new HashSet<Vector3>(edgePoints);
        if (_conf.m_conditionalEdges)
        {
            points.UnionWith(condEdgePoints);
        }
        // With no points LDXEdges is not declared, which is why writeMainModel places it only
        // inside #ifdef.
        if (points.Count == 0)
        {
            return;
        }
        Line("#declare LDXEdges = union {");
        foreach (var point in points)
        {
            Line("\tLDXEdgePoint(" + V(point) + ")");
        }
        Line("\tmaterial { LDXEdgeColor }");
        Line("\tno_shadow");
        Line("}");
        Line("");
    }

    // ************************************* COLOURS ***************************************

    /// <summary>
    /// Declares LDXColor&lt;code&gt; as a material. With LGEO colours on and a mapping for the code,
    /// the LGEO texture is used; otherwise the colour comes from the colour library and its
    /// finish from the colour type. Colour 16 (the inherited colour) is declared as colour 7.
    /// </summary>
    public void writeColorDeclaration(int colorCode)
    {
        var name = ColorName(colorCode);
        // #ifndef lets each colour be declared once and lets a colour predefined before the scene
        // take precedence.
        Line("#ifndef (" + name + ")");
        PovMapping mapping;
        // The LGEO path needs LGEO colours switched on, a mapping for the code and at least one
        // texture name; otherwise the library colour path below is used.
        if (_conf.IsUseLgeoColor() && _exporter.m_xmlColors.TryGetValue(colorCode, out mapping) && mapping.names.Count > 0)
        {
            foreach (var code in mapping.povCodes)
            {
                // The mapping's raw code and include files come before the declaration because its
                // texture name may be defined by them; writeInclude skips files already included.
                writeCode(code, true);
            }
            foreach (var filename in mapping.povFilenames)
            {
                writeInclude(filename, true, null);
            }
            var ior = string.IsNullOrEmpty(mapping.ior) ? "" : " interior { ior " + mapping.ior + " }";
            // Only the first mapped name is used as the texture.
            Line("#declare " + name + " = material { texture { " + mapping.names[0].name + " }" + ior + " }");
        }
        else
        {
            // Colour 16 looks up colour 7 for both its RGB value and its colour type, but is still
            // declared under its own name, LDXColor16.
            var libraryCode = colorCode == 16 ? 7 : colorCode;
            var color = IColorLibrary.Instance.GetColorForLDrawCode(libraryCode);
            var colorType = PovHelper.getColorType(libraryCode);
            Line("#declare " + name + " = material {");
            Line("\ttexture {");
            Line("\t\t" + GetPigment(colorType, color));
            Line("\t\t" + GetFinish(colorType));
            Line("\t}");
            // Only transparent and glitter colours get an index of refraction; every other
            // material has no interior.
            if (colorType == PovExporter.ColorType.Transparent || colorType == PovExporter.ColorType.Glitter)
            {
                Line("\tinterior { ior " + F(_conf.m_transIoR) + " }");
            }
            Line("}");
        }
        Line("#end");
        Line("");
    }

    public string GetPigment(PovExporter.ColorType colorType, Color color)
    {
        var rgb = F(color.r) + "," + F(color.g) + "," + F(color.b);
        switch (colorType)
        {
            case PovExporter.ColorType.Transparent:
            case PovExporter.ColorType.Glitter:
                // Transparent and glitter colours use the configured filter and transmit values,
                // whatever the colour's alpha.
                return "pigment { rgbft <" + rgb + "," + F(_conf.m_transFilter) + "," + F(_conf.m_transTransmit) + "> }";
            case PovExporter.ColorType.Milky:
                // Milky colours transmit 1 - alphaMod(alpha); the other types ignore alpha.
                return "pigment { rgbt <" + rgb + "," + F(1.0 - PovHelper.alphaMod(color.a)) + "> }";
            default:
                return "pigment { rgb <" + rgb + "> }";
        }
    }

    public string GetFinish(PovExporter.ColorType colorType)
    {
        var c = _conf;
        switch (colorType)
        {
            case PovExporter.ColorType.Transparent:
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse) + " phong " + F(c.m_phong) + " phong_size " + F(c.m_phongSize) + Reflection(c.m_transRefl) + " }";
            case PovExporter.ColorType.Chrome:
                return "finish { ambient " + F(c.m_chromeAmbient) + " diffuse " + F(c.m_chromeDiffuse) + Reflection(c.m_chromeRefl) + " brilliance " + F(c.m_chromeBril) + " specular " + F(c.m_chromeSpec) + " roughness " + F(c.m_chromeRough) + " metallic }";
            case PovExporter.ColorType.Metallic:
                // Metallic is derived from the chrome settings: diffuse × 0.8, chrome reflection ×
                // 0.4 and brilliance × 0.6, with a fixed roughness.
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse * 0.8f) + Reflection(c.m_chromeRefl * 0.4f) + " brilliance " + F(c.m_chromeBril * 0.6f) + " specular " + F(c.m_chromeSpec) + " roughness 0.05 metallic }";
            case PovExporter.ColorType.Pearl:
                // Pearl doubles the normal reflection and keeps lower diffuse.
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse * 0.7f) + Reflection(c.m_refl * 2f) + " brilliance 2 specular 0.6 roughness 0.05 metallic 0.3 }";
            case PovExporter.ColorType.Speckle:
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse) + " phong " + F(c.m_phong) + " phong_size " + F(c.m_phongSize) + Reflection(c.m_refl) + " metallic 0.5 }";
            case PovExporter.ColorType.Glitter:
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse) + " phong " + F(c.m_phong) + " phong_size " + F(c.m_phongSize) + Reflection(c.m_transRefl) + " specular 0.8 roughness 0.01 }";
            case PovExporter.ColorType.Rubber:
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse) + " phong " + F(c.m_rubberPhong) + " phong_size " + F(c.m_rubberPhongSize) + Reflection(c.m_rubberRefl) + " }";
            default:
                return "finish { ambient " + F(c.m_ambient) + " diffuse " + F(c.m_diffuse) + " phong " + F(c.m_phong) + " phong_size " + F(c.m_phongSize) + Reflection(c.m_refl) + " }";
        }
    }

    private string Reflection(float value)
    {
        // The value starts with a space because it is added directly after the previous keyword.
        // With reflections off it is empty, so every finish above loses its reflection together.
        return _conf.m_refls ? " reflection " + F(value) : "";
    }

    // ************************************* INCLUDES AND CODE ***************************************

    public void writeCode(string code, bool lineFeed)
    {
        // Without a line feed the text stays on the current line, so the next write continues it.
        if (lineFeed)
        {
            Line(code);
        }
        else
        {
            File.Write(code);
        }
    }

    /// <summary>
    /// Each file is included once. A recorded include version switches #version around it.
    /// </summary>
    public void writeInclude(string filename, bool lineFeed, LDrawModel model)
    {
        // HashSet.Add returns false for a name already seen, so a second request for the same file
        // writes nothing.
        if (!_writtenIncludes.Add(filename))
        {
            return;
        }
        string version;
        // A file with a recorded version is wrapped in #version lines: its own version before it,
        // and the scene's version after it.
        var hasVersion = _exporter.m_includeVersions.TryGetValue(filename, out version);
        if (hasVersion)
        {
            Line("#version " + version + ";");
        }
        // The include and the model name in its comment go on one line; the line ends here only
        // when lineFeed is set.
        File.Write("#include \"" + filename + "\"" + (model != null ? " // " + model.FileName : ""));
        if (lineFeed)
        {
            Line("");
        }
        if (hasVersion)
        {
            // Switches back to LDXFileVersion, so this needs writeHeader's declaration earlier in
            // the file.
            Line("#version LDXFileVersion;");
        }
    }

    /// <summary>
    /// The main name is the first without attributes (no alternate or texture variant); if all
    /// have attributes, the first one.
    /// </summary>
    public string findMainPovName(PovElement element)
    {
        foreach (var name in element.names)
        {
            if (name.attributes.Count == 0)
            {
                return name.name;
            }
        }
        // If there are no names at all, the result is an empty string.
        return element.names.Count > 0 ? element.names[0].name : "";
    }

    // ************************************* MODEL DECLARATIONS ***************************************

    public void writeModelObjectDeclareBegin(string declareName, LDrawModel model, bool inPlaceMacro)
    {
        // Each declaration starts its own count; writeModelObjectDeclareEnd reads it.
        _objectsInDeclare = 0;
        Line("// " + model.FileName);
        // A macro is expanded again wherever it is called, as name(). The declare form is parsed
        // once and guarded by #ifndef, so an earlier definition wins.
        if (inPlaceMacro)
        {
            Line("#macro " + declareName + "()");
        }
        else
        {
            Line("#ifndef (" + declareName + ")");
            Line("#declare " + declareName + " =");
        }
        Line("union {");
    }

    public void writeModelObjectDeclareEnd(LDrawModel model, bool inPlaceMacro)
    {
        // A union with no objects would be empty, so LDXEmpty is put in as a placeholder.
        if (_objectsInDeclare == 0)
        {
            Line("\tobject { LDXEmpty }");
        }
        Line("}");
        // The same #end closes either the #macro or the #ifndef opened in Begin, so one End serves
        // both forms.
        Line("#end");
        Line("");
    }

    public void startStuds(ref bool studsStarted)
    {
        // The flag belongs to the caller, so one #if (LDXStuds) block can hold several stud lines
        // in a row until endStuds closes it.
        if (!studsStarted)
        {
            Line("#if (LDXStuds)");
            studsStarted = true;
        }
    }

    public void endStuds(ref bool studsStarted)
    {
        // Does nothing if no block is open, so calling it an extra time is harmless.
        if (studsStarted)
        {
            Line("#end // LDXStuds");
            studsStarted = false;
        }
    }

    /// <summary>
    /// Places a child model with its transform; an explicit colour gives it a material, colour 16
    /// leaves it to inherit the parent's.
    /// </summary>
    public void writeInnerModelLine(string declareName, LDrawPart part, bool mirrored, bool slope, ref bool studsStarted, bool inPart, bool isMacro, bool applySeamMatrix)
    {
        // Counted before anything is written, so this child alone keeps the declaration from
        // getting LDXEmpty.
        _objectsInDeclare++;
        var sb = new StringBuilder("\tobject { ");
        sb.Append(declareName);
        if (isMacro)
        {
            // A macro model has to be called with parentheses; a declared one is named plainly.
            sb.Append("()");
        }
        Matrix4x4 localMatrix;
        // Looked up by the drawn model's file name in lower case. POV-Ray applies transforms in
        // the order they are written: this local matrix first, then the seam shrink, then the
        // part's placement.
        if (_exporter.m_matrices.TryGetValue(PovHelper.getModelToDraw(part.Model).FileName.ToLower(), out localMatrix))
        {
            sb.Append(" " + MatrixString(localMatrix));
        }
        // The seam macro uses the model's own bounds, before placement, so it shrinks the part
        // about its own centre.
        if (applySeamMatrix && _conf.m_seamWidth > 0f && part.Model != null)
        {
            var bounds = part.Model.Bounds;
            sb.Append(" LDXSeamMatrix(" + F(bounds.size.x) + "," + F(bounds.size.y) + "," + F(bounds.size.z) + ","
                + F(bounds.center.x) + "," + F(bounds.center.y) + "," + F(bounds.center.z) + ")");
        }
        sb.Append(" " + MatrixString(part.TransformMatrix));
        // A slope line, or colour 16, gets no material, so the part takes the material of whatever
        // places it.
        if (part.ColorCode != 16 && !slope)
        {
            sb.Append(" material { " + ColorName(part.ColorCode) + " }");
        }
        sb.Append(" }");
        Line(sb.ToString());
    }

    /// <summary>
    /// Writes the collected triangles and quads, one mesh per colour; colour 16 gets no material so
    /// it takes the colour of the part that places it.
    /// </summary>
    public void writeGeometry(ref Dictionary<int, List<PovShape>> colorGeometryMap)
    {
        foreach (var pair in colorGeometryMap)
        {
            var triangles = new List<Vector3[]>();
            foreach (var shape in pair.Value)
            {
                var p = shape.points;
                // Triangles are copied as they are; a quad is split along its 0-2 diagonal into
                // (0,1,2) and (0,2,3). Shapes with any other point count are skipped.
                if (p.Count == 3)
                {
                    triangles.Add(new[] { p[0], p[1], p[2] });
                }
                else if (p.Count == 4)
                {
                    triangles.Add(new[] { p[0], p[1], p[2] });
                    triangles.Add(new[] { p[0], p[2], p[3] });
                }
            }
            // A colour with no usable shapes writes nothing and is not counted.
            if (triangles.Count == 0)
            {
                continue;
            }
            var material = pair.Key == 16 ? null : ColorName(pair.Key);
            if (_conf.m_mesh2)
            {
                writeMesh2(triangles, null, material, null);
            }
            else
            {
                Line("\tmesh {");
                foreach (var t in triangles)
                {
                    Line("\t\ttriangle { " + V(t[0]) + ", " + V(t[1]) + ", " + V(t[2]) + " }");
                }
                if (material != null)
                {
                    Line("\t\tmaterial { " + material + " }");
                }
                Line("\t}");
            }
            // One object is counted per colour mesh, whichever mesh form was written.
            _objectsInDeclare++;
        }
    }

    private void writeMesh2(List<Vector3[]> triangles, List<Vector2[]> uvs, string material, string texture)
    {
        var indices = new Dictionary<Vector3, int>();
        var vertices = new List<Vector3>();
        var faces = new List<int[]>();
        foreach (var t in triangles)
        {
            var face = new int[3];
            for (int i = 0; i < 3; i++)
            {
                int index;
                // Without uvs, identical positions share one vertex: two triangles with a common
                // edge give 4 vertices. With uvs every corner gets its own vertex, so 6 in that
                // case. This is because the uv list is written three per triangle in corner order,
                // and the face indices are used to pick the uvs as well.
                if (uvs != null || !indices.TryGetValue(t[i], out index))
                {
                    index = vertices.Count;
                    vertices.Add(t[i]);
                    if (uvs == null)
                    {
                        indices[t[i]] = index;
                    }
                }
                face[i] = index;
            }
            faces.Add(face);
        }
        Line("\tmesh2 {");
        Line("\t\tvertex_vectors { " + vertices.Count);
        foreach (var v in vertices)
        {
            Line("\t\t\t" + V(v) + ",");
        }
        Line("\t\t}");
        if (uvs != null)
        {
            // There are three uv entries per triangle, which matches the vertex count in the uv
            // case.
            Line("\t\tuv_vectors { " + (uvs.Count * 3));
            foreach (var uv in uvs)
            {
                Line("\t\t\t<" + F(uv[0].x) + "," + F(uv[0].y) + ">, <" + F(uv[1].x) + "," + F(uv[1].y) + ">, <" + F(uv[2].x) + "," + F(uv[2].y) + ">,");
            }
            Line("\t\t}");
        }
        Line("\t\tface_indices { " + faces.Count);
        foreach (var f in faces)
        {
            Line("\t\t\t<" + f[0] + "," + f[1] + "," + f[2] + ">,");
        }
        Line("\t\t}");
        if (texture != null)
        {
            // uv_mapping fits the texture to the mesh's uv coordinates instead of projecting it in
            // space.
            Line("\t\tuv_mapping " + texture);
        }
        if (material != null)
        {
            Line("\t\tmaterial { " + material + " }");
        }
        Line("\t}");
    }

    /// <summary>
    /// A textured part is written from its coloured face mesh with the atlas image exported beside
    /// the scene mapped over its uv coordinates.
    /// </summary>
    public void writeGeometryForTexturePart(LDrawModel model)
    {
        var meshSet = _meshService != null ? _meshService.GetMeshSetForModel(model) : null;
        // The coloured face mesh is preferred, with the plain face mesh as a fallback.
        var mesh = meshSet != null ? (meshSet.ColoredFaceMesh ?? meshSet.FaceMesh) : null;
        string imagePath;
        // A model with no mesh, or with no exported image under its file name, writes nothing and
        // is not counted.
        if (mesh == null || !_exporter.m_textureImage.TryGetValue(model.FileName, out imagePath))
        {
            return;
        }
        var vertices = mesh.vertices;
        var meshUvs = mesh.uv;
        var indexList = mesh.triangles;
        var triangles = new List<Vector3[]>();
        var uvs = new List<Vector2[]>();
        // The i + 2 check stops before any unfinished triangle left at the end of the index list.
        for (int i = 0; i + 2 < indexList.Length; i += 3)
        {
            triangles.Add(new[] { vertices[indexList[i]], vertices[indexList[i + 1]], vertices[indexList[i + 2]] });
            // uvs are used only when the mesh has exactly one per vertex; otherwise each triangle
            // is taken without them.
            if (meshUvs != null && meshUvs.Length == vertices.Length)
            {
                uvs.Add(new[] { meshUvs[indexList[i]], meshUvs[indexList[i + 1]], meshUvs[indexList[i + 2]] });
            }
        }
        if (triangles.Count == 0)
        {
            return;
        }
        // The image is named by file name only, so POV-Ray has to find it next to the scene file.
        // The finish is the plain solid one.
        var texture = "texture { pigment { image_map { png \"" + Path.GetFileName(imagePath) + "\" } } " + GetFinish(PovExporter.ColorType.Solid) + " }";
        // The texture is applied only if every triangle has uvs; otherwise the mesh is written
        // with no material or texture and takes the colour of whatever places it.
        writeMesh2(triangles, uvs.Count == triangles.Count ? uvs : null, null, uvs.Count == triangles.Count ? texture : null);
        _objectsInDeclare++;
    }

    /// <summary>
    /// Written inside the top model's declaration: applies the shadow setting to the whole model.
    /// </summary>
    public void writeCommon()
    {
        // LDXShads is a POV-Ray variable, so the setting can also be changed at render time.
        Line("\t#if (LDXShads = 0) no_shadow #end");
    }

    /// <summary>
    /// Places the top model in the scene with the default colour, and the edges when written.
    /// </summary>
    public void writeMainModel()
    {
        var name = _exporter.getDeclareName(_exporter.m_pTopModel, false);
        Line("// Main model");
        Line("object {");
        Line("\t" + name);
        // Colour 7 is what every colour-16 child of the top model inherits, so LDXColor7 has to be
        // declared earlier in the scene.
        Line("\tmaterial { " + ColorName(7) + " }");
        Line("}");
        if (_conf.m_edges)
        {
            // Guarded with #ifdef because writeEdges declares LDXEdges only when there are points.
            Line("#ifdef (LDXEdges) object { LDXEdges } #end");
        }
        Line("");
    }

    /// <summary>
    /// A plane under the model: LDraw's y axis points down, so the floor lies at the model's
    /// largest y.
    /// </summary>
    public void writeFloor()
    {
        if (!_conf.m_floor)
        {
            return;
        }
        // Without a top model the floor sits at y = 0.
        var bottom = _exporter.m_pTopModel != null ? _exporter.m_pTopModel.Bounds.max.y : 0f;
        var c = _conf.m_floorColor;
        Line("// Floor");
        Line("plane {");
        // A POV-Ray plane is where normal · p = d, so -y and -bottom give y = bottom. A model
        // whose largest y is 24 writes "-y, -24", a floor at y = 24.
        Line("\t-y, " + F(-bottom));
        Line("\ttexture { pigment { rgb <" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "> } finish { ambient " + F(_conf.m_ambient) + " diffuse " + F(_conf.m_diffuse) + " } }");
        Line("}");
        Line("");
    }

    public void flush()
    {
        // Only flushes the stream; it does not close it.
        File.Flush();
    }

    // ************************************* PRIMITIVE SUBSTITUTES ***************************************

    /// <summary>
    /// Declares body under every name the current primitive (m_modelName) can be referenced by.
    /// While the exporter only checks for a substitute (m_primSubCheck) nothing is written.
    /// </summary>
    private bool declarePrimitive(string body)
    {
        // While the exporter is only checking, or with no file set, this returns true without
        // writing anything. That tells the caller a substitute exists for this primitive.
        if (_exporter.m_primSubCheck || File == null)
        {
            return true;
        }
        // The six names come from the three flags of getDeclareName, so a reference made under any
        // of those flag combinations finds a declaration.
        var names = new List<string>
        {
            _exporter.getDeclareName(m_modelName, false, false, false),
            _exporter.getDeclareName(m_modelName, false, true, false),
            _exporter.getDeclareName(m_modelName, false, true, true),
            _exporter.getDeclareName(m_modelName, true, false, false),
            _exporter.getDeclareName(m_modelName, true, true, false),
            _exporter.getDeclareName(m_modelName, true, true, true),
        };
        var first = names[0];
        // Only the first name gets the body; it is written once per writer, and #ifndef also lets
        // an earlier definition win.
        if (_declaredPrimitives.Add(first))
        {
            Line("// Substitute for " + m_modelName);
            Line("#ifndef (" + first + ")");
            Line("#declare " + first + " = " + body);
            Line("#end");
        }
        foreach (var name in names)
        {
            // Every other name becomes an alias, object { first }. Names already declared,
            // including first itself, are skipped.
            if (_declaredPrimitives.Add(name))
            {
                Line("#ifndef (" + name + ") #declare " + name + " = object { " + first + " } #end");
            }
        }
        // The blank line is written on every call, even one that declared nothing new.
        Line("");
        return true;
    }

    public bool substituteStud()
    {
        // An open cylinder of radius 6, rising 4 units toward -y (up in LDraw), with a disc
        // closing its top.
        return declarePrimitive("union { cylinder { <0,0,0>, <0,-4,0>, 6 open } disc { <0,-4,0>, -y, 6 } }");
    }

    public bool substituteEighthSphere(bool bfc, bool is48)
    {
        // The unit sphere clipped to the box from 0 to 1, which leaves one eighth of its surface.
        return declarePrimitive("sphere { <0,0,0>, 1 clipped_by { box { <0,0,0>, <1,1,1> } } }");
    }

    public bool substituteEighthSphereCorner(bool bfc, bool is48)
    {
        // The solid part of the unit box inside a sphere of radius √2; the box corner at <1,1,1>
        // is farther out than √2 and is cut off.
        return declarePrimitive("intersection { sphere { <0,0,0>, 1.4142136 } box { <0,0,0>, <1,1,1> } }");
    }

    public bool substituteCylinder(float fraction, bool bfc, bool is48)
    {
        // An open unit cylinder from y = 0 to 1, cut to the fraction by LDXWedge.
        return declarePrimitive("cylinder { <0,0,0>, <0,1,0>, 1 open LDXWedge(" + F(fraction) + ") }");
    }

    /// <summary>
    /// A cylinder whose top slopes down to zero height at x = 1.
    /// </summary>
    public bool substituteSlopedCylinder(float fraction, bool bfc, bool is48)
    {
        // The plane x + y = 1 cuts the top: at x = -1 it is at height 2, at x = 1 at height 0.
        // That is why the cylinder reaches y = 2 before it is clipped.
        return declarePrimitive("cylinder { <0,0,0>, <0,2,0>, 1 open clipped_by { plane { <1,1,0>, 1 } } LDXWedge(" + F(fraction) + ") }");
    }

    /// <summary>
    /// A cylinder whose top slopes down to zero height at z = 1.
    /// </summary>
    public bool substituteSlopedCylinder2(float fraction, bool bfc, bool is48)
    {
        // The same as substituteSlopedCylinder with the cut turned to fall along z.
        return declarePrimitive("cylinder { <0,0,0>, <0,2,0>, 1 open clipped_by { plane { <0,1,1>, 1 } } LDXWedge(" + F(fraction) + ") }");
    }

    /// <summary>
    /// The part of the unit disc between the arc of the fraction and its chord.
    /// </summary>
    public bool substituteChrd(float fraction, bool bfc, bool is48)
    {
        // half is half the arc angle. The chord runs from angle 0 to angle 2 × half, and its
        // distance from the centre is cos(half) along the direction at angle half.
        var half = fraction * Math.PI;
        var normal = new Vector3((float)Math.Cos(half), 0f, (float)Math.Sin(half));
        // The plane keeps points where the dot product with the direction at angle half is greater
        // than cos(half). For fraction 0.25 that is x + z > 1: the piece between the quarter arc
        // and the chord from <1,0,0> to <0,0,1>.
        return declarePrimitive("disc { <0,0,0>, y, 1 clipped_by { plane { " + V(-normal) + ", " + F(-Math.Cos(half)) + " } } }");
    }

    public bool substituteDisc(float fraction, bool bfc, bool is48)
    {
        // A unit disc facing y, cut to the fraction.
        return declarePrimitive("disc { <0,0,0>, y, 1 LDXWedge(" + F(fraction) + ") }");
    }

    /// <summary>
    /// The square -1..1 without the unit disc, clipped to the fraction.
    /// </summary>
    public bool substituteNotDisc(float fraction, bool bfc, bool is48)
    {
        // The flat square y = 0 with everything inside radius 1 removed by the inverse cylinder,
        // then cut to the fraction.
        return declarePrimitive("box { <-1,0,-1>, <1,0,1> clipped_by { cylinder { <0,-1,0>, <0,1,0>, 1 inverse } } LDXWedge(" + F(fraction) + ") }");
    }

    /// <summary>
    /// Circular edges are lines only and draw no surface, so no substitute is needed.
    /// </summary>
    public bool substituteCircularEdge(float fraction, bool is48)
    {
        // false tells the caller that no substitute was declared.
        return false;
    }

    public bool substituteCone(float fraction, int size, bool bfc, bool is48)
    {
        // A cone of height 1 with radius size + 1 at y = 0 and radius size at y = 1. Size 2 goes
        // from radius 3 down to radius 2.
        return declarePrimitive("cone { <0,0,0>, " + (size + 1) + ", <0,1,0>, " + size + " open LDXWedge(" + F(fraction) + ") }");
    }

    public bool substituteRing(float fraction, int size, bool bfc, bool is48, bool isOld)
    {
        // A flat ring with outer radius size + 1 and hole radius size. Size 3 spans from radius 3
        // to radius 4.
        return declarePrimitive("disc { <0,0,0>, y, " + (size + 1) + ", " + size + " LDXWedge(" + F(fraction) + ") }");
    }

    /// <summary>
    /// fraction is the part of the full circle; sizeCode the tube radius code of the file name
    /// (see PovHelper.getTorusFraction). An inner torus keeps the half nearer the axis, an outer one
    /// the half away from it.
    /// </summary>
    public bool substituteTorusIO(bool inner, float fraction, int sizeCode, bool bfc, bool is48)
    {
        // The torus has major radius 1, and its tube radius comes from the size code and is always
        // taken as positive.
        var minor = Math.Abs(PovHelper.getTorusFraction(sizeCode));
        // The axis-aligned cylinder of radius 1 splits the tube along its centre line. The plain
        // cylinder keeps the inner half, and the inverse one keeps the outer half.
        var clip = inner
            ? "clipped_by { cylinder { <0,-2,0>, <0,2,0>, 1 } }"
            : "clipped_by { cylinder { <0,-2,0>, <0,2,0>, 1 inverse } }";
        // The wedge clip is applied after the half clip, so both apply together.
        return declarePrimitive("torus { 1, " + F(minor) + " " + clip + " LDXWedge(" + F(fraction) + ") }");
    }

    public bool substituteTorusQ(float fraction, int sizeCode, bool bfc, bool is48)
    {
        var minor = Math.Abs(PovHelper.getTorusFraction(sizeCode));
        // The plane keeps the half of the tube with y > 0, which is downward in LDraw's space,
        // before the wedge cuts it to the fraction.
        return declarePrimitive("torus { 1, " + F(minor) + " clipped_by { plane { -y, 0 } } LDXWedge(" + F(fraction) + ") }");
    }
}
