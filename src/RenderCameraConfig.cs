/*
 * Stores one camera view (preset, rotation, pan, zoom, field of view and projection mode),
 * converts it to and from a comma-separated line, and compares two views within a small tolerance.
 */
using System;
using System.Globalization;
using UnityEngine;

public class RenderCameraConfig
{
    /// <summary>
    /// 1 for perspective and 2 for orthographic when built from a RenderPref; stays 0 when read
    /// from text without the eighth field.
    /// </summary>
    public int cameraMode;
    public RenderPref.CameraPresetT Eyesight_CameraPreset;
    /// <summary>
    /// Kept when the text has no seventh field.
    /// </summary>
    public float fieldOfView = 15f;
    public float panX;
    public float panY;
    public float rotationX;
    public float rotationY;
    public float zoomScale;

    public RenderCameraConfig(RenderPref pref, float rotX, float rotY, float panX, float panY, float zoomScale, float fieldOfView, bool isOrthographic)
    {
        Eyesight_CameraPreset = pref.Eyesight_CameraPreset;
        rotationX = rotX;
        rotationY = rotY;
        this.panX = panX;
        this.panY = panY;
        this.zoomScale = zoomScale;
        this.fieldOfView = fieldOfView;

        cameraMode = isOrthographic ? 2 : 1;
    }

    public RenderCameraConfig(string contents)
    {
        // Empty text or fewer than three fields leaves the defaults, with fieldOfView at 15; three
        // to five fields throw on the missing index.
        if (string.IsNullOrEmpty(contents)) return;
        string[] split = contents.Split(',');
        if (split.Length < 3) return;

        int i = 0;
        Eyesight_CameraPreset = (RenderPref.CameraPresetT)System.Enum.Parse(typeof(RenderPref.CameraPresetT), split[i++]);
        rotationX = float.Parse(split[i++], CultureInfo.InvariantCulture);
        rotationY = float.Parse(split[i++], CultureInfo.InvariantCulture);
        panX = float.Parse(split[i++], CultureInfo.InvariantCulture);
        panY = float.Parse(split[i++], CultureInfo.InvariantCulture);
        zoomScale = float.Parse(split[i++], CultureInfo.InvariantCulture);

        // The optional fields are picked by count: six fields keep both defaults, seven set only
        // fieldOfView, eight also set cameraMode.
        if (split.Length > 6)
            fieldOfView = float.Parse(split[i++], CultureInfo.InvariantCulture);

        if (split.Length > 7)
            cameraMode = int.Parse(split[i++]);
    }

    /// <summary>
    /// Each float may differ within the 0.01 tolerance given to Vertex.FastApproximately, while
    /// preset and cameraMode must match exactly.
    /// </summary>
    public bool IsSame(RenderCameraConfig conf)
    {
        if (this.Eyesight_CameraPreset != conf.Eyesight_CameraPreset) return false;
        if (!Vertex.FastApproximately(this.rotationX, conf.rotationX, 0.01f)) return false;
        if (!Vertex.FastApproximately(this.rotationY, conf.rotationY, 0.01f)) return false;
        if (!Vertex.FastApproximately(this.panX, conf.panX, 0.01f)) return false;
        if (!Vertex.FastApproximately(this.panY, conf.panY, 0.01f)) return false;
        if (!Vertex.FastApproximately(this.zoomScale, conf.zoomScale, 0.01f)) return false;
        if (!Vertex.FastApproximately(this.fieldOfView, conf.fieldOfView, 0.01f)) return false;
        if (conf.cameraMode != cameraMode) return false;
        return true;
    }

    /// <summary>
    /// Writes all eight fields in the order the text constructor reads them, so a round trip
    /// restores fieldOfView and cameraMode too.
    /// </summary>
    public override string ToString()
    {
        return Eyesight_CameraPreset.ToString() + ","
            + rotationX.ToString(CultureInfo.InvariantCulture) + ","
            + rotationY.ToString(CultureInfo.InvariantCulture) + ","
            + panX.ToString(CultureInfo.InvariantCulture) + ","
            + panY.ToString(CultureInfo.InvariantCulture) + ","
            + zoomScale.ToString(CultureInfo.InvariantCulture) + ","
            + fieldOfView.ToString(CultureInfo.InvariantCulture) + ","
            + cameraMode.ToString();
    }
}
