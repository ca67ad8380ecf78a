/*
 * Captures the background, floor and light settings of a RenderPref as an immutable snapshot that
 * can be written as one comma-separated line, read back, applied to a RenderPref and compared.
 * ToString and the text constructor share one nine-field order: background, floor color, light
 * type, light position, rotation X, rotation Y, intensity, transparent-floor shadow, light follows
 * camera. One IsSame overload compares two snapshots exactly; the other compares against a live
 * RenderPref and lets light rotations differ slightly.
 */
using Studio.Application.Utility;
using System;
using System.Globalization;
using UnityEngine;

public class RenderBackgroundAndLightConfig
{
    readonly RenderPref.BackgroundT Eyesight_BackgroundType;
    readonly Color Eyesight_FloorColor;
    readonly bool Eyesight_IsFloorTransShadow;      // Used for Shadow Catcher mode (while transparency background type is set)
    readonly bool Eyesight_LightFollowsCamera;
    readonly float Eyesight_LightIntensity;
    readonly RenderPref.LightPositionT Eyesight_LightPositoinType;
    readonly float Eyesight_LightRotX;
    readonly float Eyesight_LightRotY;
    readonly RenderPref.LightT_Eyesight Eyesight_LightType;

    /// <summary>
    /// Not copied from RenderPref, not written by ToString, not read by the text constructor and
    /// not checked by IsSame, so it must be set separately after construction.
    /// </summary>
    public bool IsSystemDefinedPreset;              // Indicates that this is a preset included with the app

    public RenderBackgroundAndLightConfig(RenderPref pref)
    {
        Eyesight_BackgroundType = pref.Eyesight_BackgroundType;
        Eyesight_FloorColor = pref.Eyesight_FloorColor;
        Eyesight_LightType = pref.Eyesight_LightType;
        Eyesight_LightPositoinType = pref.Eyesight_LightPositoinType;
        Eyesight_LightRotX = pref.Eyesight_LightRotX;
        Eyesight_LightRotY = pref.Eyesight_LightRotY;
        Eyesight_LightFollowsCamera = pref.Eyesight_LightFollowsCamera;
        Eyesight_LightIntensity = pref.Eyesight_LightIntensity;
        Eyesight_IsFloorTransShadow = pref.Eyesight_IsFloorTransShadow;
    }

    public RenderBackgroundAndLightConfig(string contents)
    {
        // Null, empty or fewer-than-three-field text leaves every field at its default: all-zero
        // Color, false, and each enum's zero value. Three to seven fields run past the array and
        // throw, and unknown enum names or malformed numbers and booleans throw from Parse.
        if (string.IsNullOrEmpty(contents)) return;
        string[] split = contents.Split(',');
        if (split.Length < 3) return;

        int i = 0;
        Eyesight_BackgroundType = (RenderPref.BackgroundT)System.Enum.Parse(typeof(RenderPref.BackgroundT), split[i++]);
        // The floor color text must not contain ',' or it would split into several fields and
        // shift every later index, so its "r:g:b:a" floats are read in the invariant culture.
        string[] floor = split[i++].Split(':');
        // Anything other than exactly four colon-separated parts falls back to white instead of
        // failing.
        Eyesight_FloorColor = floor.Length == 4
            ? new Color(float.Parse(floor[0], CultureInfo.InvariantCulture), float.Parse(floor[1], CultureInfo.InvariantCulture),
                float.Parse(floor[2], CultureInfo.InvariantCulture), float.Parse(floor[3], CultureInfo.InvariantCulture))
            : Color.white;
        Eyesight_LightType = (RenderPref.LightT_Eyesight)System.Enum.Parse(typeof(RenderPref.LightT_Eyesight), split[i++]);
        Eyesight_LightPositoinType = (RenderPref.LightPositionT)System.Enum.Parse(typeof(RenderPref.LightPositionT), split[i++]);
        // float.Parse uses the invariant culture, as does ToString, so the text reads the same
        // under any decimal separator.
        Eyesight_LightRotX = float.Parse(split[i++], CultureInfo.InvariantCulture);
        Eyesight_LightRotY = float.Parse(split[i++], CultureInfo.InvariantCulture);
        Eyesight_LightIntensity = float.Parse(split[i++], CultureInfo.InvariantCulture);
        Eyesight_IsFloorTransShadow = bool.Parse(split[i++]);
        // Text with only eight fields, lacking this last flag, reads as the light following the
        // camera.
        Eyesight_LightFollowsCamera = i >= split.Length || bool.Parse(split[i++]);
    }

    /// <summary>
    /// Reverse of the RenderPref constructor: all nine values are written back, while
    /// IsSystemDefinedPreset is not carried over.
    /// </summary>
    public void ApplyToRenderPref(RenderPref pref)
    {
        pref.Eyesight_BackgroundType = Eyesight_BackgroundType;
        pref.Eyesight_FloorColor = Eyesight_FloorColor;
        pref.Eyesight_LightType = Eyesight_LightType;
        pref.Eyesight_LightPositoinType = Eyesight_LightPositoinType;
        pref.Eyesight_LightRotX = Eyesight_LightRotX;
        pref.Eyesight_LightRotY = Eyesight_LightRotY;
        pref.Eyesight_LightFollowsCamera = Eyesight_LightFollowsCamera;
        pref.Eyesight_LightIntensity = Eyesight_LightIntensity;
        pref.Eyesight_IsFloorTransShadow = Eyesight_IsFloorTransShadow;
    }

    public bool IsSame(RenderBackgroundAndLightConfig conf)
    {
        if (Eyesight_BackgroundType != conf.Eyesight_BackgroundType) return false;
        if (Eyesight_FloorColor != conf.Eyesight_FloorColor) return false;
        if (Eyesight_IsFloorTransShadow != conf.Eyesight_IsFloorTransShadow) return false;
        if (Eyesight_LightIntensity != conf.Eyesight_LightIntensity) return false;
        if (Eyesight_LightPositoinType != conf.Eyesight_LightPositoinType) return false;
        if (Eyesight_LightRotX != conf.Eyesight_LightRotX) return false;
        if (Eyesight_LightRotY != conf.Eyesight_LightRotY) return false;
        if (Eyesight_LightFollowsCamera != conf.Eyesight_LightFollowsCamera) return false;
        if (Eyesight_LightType != conf.Eyesight_LightType) return false;
        return true;
    }

    /// <summary>
    /// Light rotations go through Vertex.FastApproximately with 0.001, while every other value,
    /// including the float intensity and the color, must match exactly.
    /// </summary>
    public bool IsSame(RenderPref pref)
    {
        if (Eyesight_BackgroundType != pref.Eyesight_BackgroundType) return false;
        if (Eyesight_FloorColor != pref.Eyesight_FloorColor) return false;
        if (Eyesight_IsFloorTransShadow != pref.Eyesight_IsFloorTransShadow) return false;
        if (Eyesight_LightIntensity != pref.Eyesight_LightIntensity) return false;
        if (Eyesight_LightPositoinType != pref.Eyesight_LightPositoinType) return false;
        if (!Vertex.FastApproximately(Eyesight_LightRotX, pref.Eyesight_LightRotX, 0.001f)) return false;
        if (!Vertex.FastApproximately(Eyesight_LightRotY, pref.Eyesight_LightRotY, 0.001f)) return false;
        if (Eyesight_LightFollowsCamera != pref.Eyesight_LightFollowsCamera) return false;
        if (Eyesight_LightType != pref.Eyesight_LightType) return false;
        return true;
    }

    /// <summary>
    /// Enum and bool values use their names, which Enum.Parse and bool.Parse read back, and floats
    /// use the invariant culture so a "," decimal separator cannot add fields.
    /// </summary>
    public override string ToString()
    {
        return Eyesight_BackgroundType.ToString() + ","
            + FormattableString.Invariant($"{Eyesight_FloorColor.r}:{Eyesight_FloorColor.g}:{Eyesight_FloorColor.b}:{Eyesight_FloorColor.a}") + ","
            + Eyesight_LightType.ToString() + ","
            + Eyesight_LightPositoinType.ToString() + ","
            + Eyesight_LightRotX.ToString(CultureInfo.InvariantCulture) + ","
            + Eyesight_LightRotY.ToString(CultureInfo.InvariantCulture) + ","
            + Eyesight_LightIntensity.ToString(CultureInfo.InvariantCulture) + ","
            + Eyesight_IsFloorTransShadow.ToString() + ","
            + Eyesight_LightFollowsCamera.ToString();
    }
}
