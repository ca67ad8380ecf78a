/*
 * Holds the user's animation render settings, loads each one from a key-value preference store
 * when the object is built, and turns them into a TELBEVEXRendererConfig for an animated render.
 * Each setting lives in a private field. The constructor fills it from the store, falling back to
 * a hard-coded default. A property setter writes a changed value back at once, and flush rewrites
 * the stored values in one pass. FlushToTELBEVEXConfig combines these fields with image size,
 * floor color and the sample-count helper from RenderPref, then sets the lighting, surface wear
 * and animation fields on the config it is given.
 */
using UnityEngine;

/// <summary>
/// Builds on KeyValuePreferences, whose GetPlayerPref and SetPlayerPref helpers read and write
/// values by string key; the constructor hands "RenderAnim" to that base before reading any key.
/// </summary>
public class RenderPrefAnim : KeyValuePreferences
{
    /// <summary>
    /// Members name the stored keys: every read and write passes member.ToString(), so the key is
    /// the member's name, not its number. Renaming a member leaves values saved under the old name
    /// unreachable, and the constructor then falls back to its default. Reordering or inserting
    /// members does not affect stored data.
    /// </summary>
    private enum AnimPrefT
    {
        // Eyesight
        ES_RenderQuality = 0,
        ES_RenderSamplesCustom,
        ES_FloorColor,
        ES_FloorColorFav,
        ES_LightType,
        ES_LightPositionType,
        ES_LightRotX,
        ES_LightRotY,
        ES_LightFollowsCamera,
        ES_LightIntensity,
        ES_IsUseGPU,
        ES_IsShownGPUDriverUpdateNoti,
        ES_CameraPreset,
        ES_CameraRotX,
        ES_CameraRotY,
        ES_CameraPanX,
        ES_CameraPanY,
        ES_CameraZoomScale,
        ES_CameraFieldOfView,
        ES_IsStudLogo,
        ES_IsUVDegradation,
        ES_UVDegradationMin,
        ES_UVDegradationMax,
        ES_IsScratches,
        ES_ScratchesMin,
        ES_ScratchesMax,
        // Anim
        Anim_ImageFormat,
        Anim_FPS,
        Anim_Duration,
        Anim_IsShowBuildingSeq,
        Anim_BuildingSeqType,
        Anim_BuildingSeqRatio,
        Anim_BuildingSeqBrickFalling,
        Anim_IsShowRotation,
        Anim_RotationSpeed,
        Anim_IsRotateCW,
        Anim_UseRotationAxis,
        Anim_RotationAxis
    }

    /// <summary>
    /// Saved as its int value (Auto is 0, ShowBySteps is 1), so reordering the members changes what
    /// existing saved values mean. An int outside this range is cast without error and matches
    /// neither member.
    /// </summary>
    public enum BuildingSeqT
    {
        Auto,
        ShowBySteps
    }

    /// <summary>
    /// Reads each persisted setting once, each with a fallback used when its key is absent, for
    /// example 24 FPS, a 4 second duration and rotation speed 4. Fields with no read here keep
    /// their C# defaults, so Anim_IsUseRotationAxis starts false and Anim_RotationAxis starts as
    /// the zero vector.
    /// </summary>
    public RenderPrefAnim()
        : base("RenderAnim")
    {
        // Eyesight
        m_Eyesight_RenderQuality = (RenderPref.RenderQualityT)GetPlayerPrefInt(AnimPrefT.ES_RenderQuality.ToString(), (int)RenderPref.RenderQualityT.Low);
        // The custom sample count matters only when FlushToTELBEVEXConfig passes it, together with
        // the quality, to RenderPref.GetNumSamples.
        m_Eyesight_RenderSamplesCustom = GetPlayerPrefInt(AnimPrefT.ES_RenderSamplesCustom.ToString(), 256);

        // Building is one of the two default-light types, so with no saved values
        // FlushToTELBEVEXConfig takes the preset path with position FL and picks BUILD_FL.
        RenderPref.LightT_Eyesight savedLightType = (RenderPref.LightT_Eyesight)GetPlayerPrefInt(AnimPrefT.ES_LightType.ToString(), (int)RenderPref.LightT_Eyesight.Building);
        m_Eyesight_LightType = savedLightType;

        m_Eyesight_LightPositionType = (RenderPref.LightPositionT)GetPlayerPrefInt(AnimPrefT.ES_LightPositionType.ToString(), (int)RenderPref.LightPositionT.FL);
        m_Eyesight_LightRotX = GetPlayerPrefFloat(AnimPrefT.ES_LightRotX.ToString(), 0.0f);
        m_Eyesight_LightRotY = GetPlayerPrefFloat(AnimPrefT.ES_LightRotY.ToString(), 0.0f);
        m_Eyesight_LightIntensity = GetPlayerPrefFloat(AnimPrefT.ES_LightIntensity.ToString(), 1.0f);
        m_Eyesight_LightFollowsCamera = GetPlayerPrefBool(AnimPrefT.ES_LightFollowsCamera.ToString(), true);
        m_Eyesight_IsUseGPU = GetPlayerPrefBool(AnimPrefT.ES_IsUseGPU.ToString(), true);
        m_Eyesight_IsShownGPUDriverUpdateNoti = GetPlayerPrefBool(AnimPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), false);
        m_Eyesight_IsStudLogo = GetPlayerPrefBool(AnimPrefT.ES_IsStudLogo.ToString(), true);
        m_Eyesight_IsUVDegradetaion = GetPlayerPrefBool(AnimPrefT.ES_IsUVDegradation.ToString(), false);
        // Min and max are read separately and never compared here, so nothing in this class keeps
        // min at or below max; their defaults are 0.15 and 0.5.
        m_Eyesight_UVDegradetaionMin = GetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMin.ToString(), 0.15f);
        m_Eyesight_UVDegradetaionMax = GetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMax.ToString(), 0.5f);
        m_Eyesight_IsScratches = GetPlayerPrefBool(AnimPrefT.ES_IsScratches.ToString(), false);
        m_Eyesight_ScratchesMin = GetPlayerPrefFloat(AnimPrefT.ES_ScratchesMin.ToString(), 0.0f);
        m_Eyesight_ScratchesMax = GetPlayerPrefFloat(AnimPrefT.ES_ScratchesMax.ToString(), 0.3f);

        // Anim
        m_Anim_ImageFormat = (RenderPref.ImageFormatT)GetPlayerPrefInt(AnimPrefT.Anim_ImageFormat.ToString(), (int)RenderPref.ImageFormatT.JPG);
        m_Anim_FPS = GetPlayerPrefFloat(AnimPrefT.Anim_FPS.ToString(), 24.0f);
        m_Anim_Duration = GetPlayerPrefFloat(AnimPrefT.Anim_Duration.ToString(), 4.0f);
        m_Anim_IsShowBuildingSeq = GetPlayerPrefBool(AnimPrefT.Anim_IsShowBuildingSeq.ToString(), true);
        m_BuildingSeqType = (BuildingSeqT)GetPlayerPrefInt(AnimPrefT.Anim_BuildingSeqType.ToString(), (int)BuildingSeqT.Auto);
        m_Anim_BuildingSeqRatio = GetPlayerPrefFloat(AnimPrefT.Anim_BuildingSeqRatio.ToString(), 1.0f);
        m_Anim_BuildingSeqBrickFalling = GetPlayerPrefBool(AnimPrefT.Anim_BuildingSeqBrickFalling.ToString(), false);
        m_Anim_IsShowRotation = GetPlayerPrefBool(AnimPrefT.Anim_IsShowRotation.ToString(), false);
        m_Anim_RotationSpeed = GetPlayerPrefFloat(AnimPrefT.Anim_RotationSpeed.ToString(), 4.0f);
        m_Anim_IsRotateCW = GetPlayerPrefBool(AnimPrefT.Anim_IsRotateCW.ToString(), true);
    }

    /// <summary>
    /// Delegates to the RenderPrefAnim member of Preferences.Instance rather than keeping its own
    /// static field, so callers reach the object that Preferences holds.
    /// </summary>
    public static RenderPrefAnim Instance
    {
        get { return Preferences.Instance.RenderPrefAnim; }
    }

    #region Eyesight

    // Eyesight
    public RenderPref.RenderQualityT Eyesight_RenderQuality
    {
        get { return m_Eyesight_RenderQuality; }
        set
        {
            // Setters return early on an equal value, so reassigning the current value does not
            // touch the store. A different value updates the field first and is then written under
            // its key.
            if (m_Eyesight_RenderQuality == value)
                return;

            m_Eyesight_RenderQuality = value;
            SetPlayerPrefInt(AnimPrefT.ES_RenderQuality.ToString(), (int)value);
        }
    }

    public int Eyesight_RenderSamplesCustom
    {
        get { return m_Eyesight_RenderSamplesCustom; }
        set
        {
            if (m_Eyesight_RenderSamplesCustom == value)
                return;

            m_Eyesight_RenderSamplesCustom = value;
            SetPlayerPrefInt(AnimPrefT.ES_RenderSamplesCustom.ToString(), value);
        }
    }

    public RenderPref.LightT_Eyesight Eyesight_LightType
    {
        get { return m_Eyesight_LightType; }
        set
        {
            if (m_Eyesight_LightType == value)
                return;

            m_Eyesight_LightType = value;
            SetPlayerPrefInt(AnimPrefT.ES_LightType.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Picks which of four corner presets the default lights use. A value other than FL, FR, RL or
    /// RR matches no case in FlushToTELBEVEXConfig and leaves the config's preset as it was.
    /// </summary>
    public RenderPref.LightPositionT Eyesight_LightPositoinType
    {
        get { return m_Eyesight_LightPositionType; }
        set
        {
            if (m_Eyesight_LightPositionType == value)
                return;

            m_Eyesight_LightPositionType = value;
            SetPlayerPrefInt(AnimPrefT.ES_LightPositionType.ToString(), (int)value);
        }
    }

    public float Eyesight_LightRotX
    {
        get { return m_Eyesight_LightRotX; }
        set
        {
            // Float comparison is exact: a change as small as 0.1f to 0.1000001f still counts as
            // new and is written, and NaN never equals itself, so assigning NaN writes every time.
            if (m_Eyesight_LightRotX == value)
                return;

            m_Eyesight_LightRotX = value;
            SetPlayerPrefFloat(AnimPrefT.ES_LightRotX.ToString(), value);
        }
    }

    public float Eyesight_LightRotY
    {
        get { return m_Eyesight_LightRotY; }
        set
        {
            if (m_Eyesight_LightRotY == value)
                return;

            m_Eyesight_LightRotY = value;
            SetPlayerPrefFloat(AnimPrefT.ES_LightRotY.ToString(), value);
        }
    }

    public bool Eyesight_LightFollowsCamera
    {
        get { return m_Eyesight_LightFollowsCamera; }
        set
        {
            if (m_Eyesight_LightFollowsCamera == value)
                return;

            m_Eyesight_LightFollowsCamera = value;
            SetPlayerPrefBool(AnimPrefT.ES_LightFollowsCamera.ToString(), value);
        }
    }

    /// <summary>
    /// Serves as the direct light intensity for Building and Mechanic lighting and as the HDR
    /// intensity otherwise; for Asteroid, FlushToTELBEVEXConfig halves it.
    /// </summary>
    public float Eyesight_LightIntensity
    {
        get { return m_Eyesight_LightIntensity; }
        set
        {
            if (m_Eyesight_LightIntensity == value)
                return;

            m_Eyesight_LightIntensity = value;
            SetPlayerPrefFloat(AnimPrefT.ES_LightIntensity.ToString(), value);
        }
    }

    public bool Eyesight_IsUseGPU
    {
        get { return m_Eyesight_IsUseGPU; }
        set
        {
            if (m_Eyesight_IsUseGPU == value)
                return;

            m_Eyesight_IsUseGPU = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsUseGPU.ToString(), value);
        }
    }

    /// <summary>
    /// Stored and flushed like the other settings, but FlushToTELBEVEXConfig never reads it, so it
    /// has no effect on the render config.
    /// </summary>
    public bool Eyesight_IsShownGPUDriverUpdateNoti
    {
        get { return m_Eyesight_IsShownGPUDriverUpdateNoti; }
        set
        {
            if (m_Eyesight_IsShownGPUDriverUpdateNoti == value)
                return;

            m_Eyesight_IsShownGPUDriverUpdateNoti = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), value);
        }
    }

    public bool Eyesight_IsStudLogo
    {
        get { return m_Eyesight_IsStudLogo; }
        set
        {
            if (m_Eyesight_IsStudLogo == value)
                return;

            m_Eyesight_IsStudLogo = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsStudLogo.ToString(), value);
        }
    }

    /// <summary>
    /// When true, FlushToTELBEVEXConfig copies the min and max ratios and sets NoiseStrength to
    /// 0.5; when false, NoiseStrength becomes 0 and the ratios are not sent.
    /// </summary>
    public bool Eyesight_IsUVDegradation
    {
        get { return m_Eyesight_IsUVDegradetaion; }
        set
        {
            if (m_Eyesight_IsUVDegradetaion == value)
                return;

            m_Eyesight_IsUVDegradetaion = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsUVDegradation.ToString(), value);
        }
    }

    public float Eyesight_UVDegradationMin
    {
        get { return m_Eyesight_UVDegradetaionMin; }
        set
        {
            if (m_Eyesight_UVDegradetaionMin == value)
                return;

            m_Eyesight_UVDegradetaionMin = value;
            SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMin.ToString(), value);
        }
    }

    public float Eyesight_UVDegradationMax
    {
        get { return m_Eyesight_UVDegradetaionMax; }
        set
        {
            if (m_Eyesight_UVDegradetaionMax == value)
                return;

            m_Eyesight_UVDegradetaionMax = value;
            SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMax.ToString(), value);
        }
    }

    /// <summary>
    /// When false, FlushToTELBEVEXConfig sends neither ScratchesMin nor ScratchesMax, so those keep
    /// whatever the passed config held.
    /// </summary>
    public bool Eyesight_IsScratches
    {
        get { return m_Eyesight_IsScratches; }
        set
        {
            if (m_Eyesight_IsScratches == value)
                return;

            m_Eyesight_IsScratches = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsScratches.ToString(), value);
        }
    }

    public float Eyesight_ScratchesMin
    {
        get { return m_Eyesight_ScratchesMin; }
        set
        {
            if (m_Eyesight_ScratchesMin == value)
                return;

            m_Eyesight_ScratchesMin = value;
            SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMin.ToString(), value);
        }
    }

    public float Eyesight_ScratchesMax
    {
        get { return m_Eyesight_ScratchesMax; }
        set
        {
            if (m_Eyesight_ScratchesMax == value)
                return;

            m_Eyesight_ScratchesMax = value;
            SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMax.ToString(), value);
        }
    }

    #endregion //Eyesight

    #region Animation 
    
    public RenderPref.ImageFormatT Anim_ImageFormat
    {
        get { return m_Anim_ImageFormat; }
        set
        {
            if (m_Anim_ImageFormat == value)
                return;

            m_Anim_ImageFormat = value;
            SetPlayerPrefInt(AnimPrefT.Anim_ImageFormat.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Copied into the config unchanged; no range check is made here, so zero or a negative rate is
    /// stored and sent exactly as given.
    /// </summary>
    public float Anim_FPS
    {
        get { return m_Anim_FPS; }
        set
        {
            if (m_Anim_FPS == value)
                return;

            m_Anim_FPS = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_FPS.ToString(), value);
        }
    }

    public float Anim_Duration
    {
        get { return m_Anim_Duration; }
        set
        {
            if (m_Anim_Duration == value)
                return;

            m_Anim_Duration = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_Duration.ToString(), value);
        }
    }

    public bool Anim_IsShowBuildingSeq
    {
        get { return m_Anim_IsShowBuildingSeq; }
        set
        {
            if (m_Anim_IsShowBuildingSeq == value)
                return;

            m_Anim_IsShowBuildingSeq = value;
            SetPlayerPrefBool(AnimPrefT.Anim_IsShowBuildingSeq.ToString(), value);
        }
    }

    /// <summary>
    /// Backed by m_BuildingSeqType, whose name lacks the Anim_ prefix the other animation fields
    /// use.
    /// </summary>
    public BuildingSeqT Anim_BuildingSeqType
    {
        get { return m_BuildingSeqType; }
        set
        {
            if (m_BuildingSeqType == value)
                return;

            m_BuildingSeqType = value;
            SetPlayerPrefInt(AnimPrefT.Anim_BuildingSeqType.ToString(), (int)value);
        }
    }

    public float Anim_BuildingSeqRatio
    {
        get { return m_Anim_BuildingSeqRatio; }
        set
        {
            if (m_Anim_BuildingSeqRatio == value)
                return;

            m_Anim_BuildingSeqRatio = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_BuildingSeqRatio.ToString(), value);
        }
    }

    public bool Anim_BuildingSeqBrickFalling
    {
        get { return m_Anim_BuildingSeqBrickFalling; }
        set
        {
            if (m_Anim_BuildingSeqBrickFalling == value)
                return;

            m_Anim_BuildingSeqBrickFalling = value;
            SetPlayerPrefBool(AnimPrefT.Anim_BuildingSeqBrickFalling.ToString(), value);
        }
    }

    public bool Anim_IsShowRotation
    {
        get { return m_Anim_IsShowRotation; }
        set
        {
            if (m_Anim_IsShowRotation == value)
                return;

            m_Anim_IsShowRotation = value;
            SetPlayerPrefBool(AnimPrefT.Anim_IsShowRotation.ToString(), value);
        }
    }

    /// <summary>
    /// Unlike the persisted settings, this setter only changes the field. The constructor reads no
    /// key for it and flush writes none, so the value lasts only as long as this object.
    /// </summary>
    public bool Anim_IsUseRotationAxis
    {
        get { return m_Anim_IsUseRotationAxis; }
        set
        {
            if (m_Anim_IsUseRotationAxis == value)
                return;

            m_Anim_IsUseRotationAxis = value;
        }
    }

    /// <summary>
    /// Also kept only in memory. Unity's Vector3 == treats vectors as equal when they differ by
    /// less than a small tolerance, so a very small change is ignored and the field keeps its old
    /// value.
    /// </summary>
    public Vector3 Anim_RotationAxis
    {
        get { return m_Anim_RotationAxis; }
        set
        {
            if (m_Anim_RotationAxis == value)
                return;

            m_Anim_RotationAxis = value;
        }
    }

    /// <summary>
    /// Sent to the config as is, together with Anim_IsRotateCW, which decides the direction.
    /// </summary>
    public float Anim_RotationSpeed
    {
        get { return m_Anim_RotationSpeed; }
        set
        {
            if (m_Anim_RotationSpeed == value)
                return;

            m_Anim_RotationSpeed = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_RotationSpeed.ToString(), value);
        }
    }

    public bool Anim_IsRotateCW
    {
        get { return m_Anim_IsRotateCW; }
        set
        {
            if (m_Anim_IsRotateCW == value)
                return;

            m_Anim_IsRotateCW = value;
            SetPlayerPrefBool(AnimPrefT.Anim_IsRotateCW.ToString(), value);
        }
    }

    /// <summary>
    /// True only for the two RGBA PNG formats. FlushToTELBEVEXConfig uses this to switch to a
    /// transparent background with no ground, so any new alpha-capable format must be added here or
    /// it will render over a floor.
    /// </summary>
    public bool IsTransPng()
    {
        return Anim_ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA ||
            Anim_ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA;
    }

    #endregion //Animation

    /// <summary>
    /// Writes the stored settings back in one pass without the setters' equality checks, so
    /// repeated calls rewrite the same values. It does not read the store first, so anything
    /// changed there since construction is overwritten with this object's values.
    /// </summary>
    public void flush()
    {
        // Eyesight
        SetPlayerPrefInt(AnimPrefT.ES_RenderQuality.ToString(), (int)m_Eyesight_RenderQuality);
        SetPlayerPrefInt(AnimPrefT.ES_RenderSamplesCustom.ToString(), m_Eyesight_RenderSamplesCustom);

        SetPlayerPrefInt(AnimPrefT.ES_LightType.ToString(), (int)m_Eyesight_LightType);
        SetPlayerPrefInt(AnimPrefT.ES_LightPositionType.ToString(), (int)m_Eyesight_LightPositionType);
        SetPlayerPrefFloat(AnimPrefT.ES_LightRotX.ToString(), m_Eyesight_LightRotX);
        SetPlayerPrefFloat(AnimPrefT.ES_LightRotY.ToString(), m_Eyesight_LightRotY);
        SetPlayerPrefFloat(AnimPrefT.ES_LightIntensity.ToString(), m_Eyesight_LightIntensity);

        SetPlayerPrefBool(AnimPrefT.ES_IsUseGPU.ToString(), m_Eyesight_IsUseGPU);
        SetPlayerPrefBool(AnimPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), m_Eyesight_IsShownGPUDriverUpdateNoti);
        SetPlayerPrefBool(AnimPrefT.ES_IsStudLogo.ToString(), m_Eyesight_IsStudLogo);

        SetPlayerPrefBool(AnimPrefT.ES_IsUVDegradation.ToString(), m_Eyesight_IsUVDegradetaion);
        SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMin.ToString(), m_Eyesight_UVDegradetaionMin);
        SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMax.ToString(), m_Eyesight_UVDegradetaionMax);

        SetPlayerPrefBool(AnimPrefT.ES_IsScratches.ToString(), m_Eyesight_IsScratches);
        SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMin.ToString(), m_Eyesight_ScratchesMin);
        SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMax.ToString(), m_Eyesight_ScratchesMax);

        // Anim
        SetPlayerPrefInt(AnimPrefT.Anim_ImageFormat.ToString(), (int)m_Anim_ImageFormat);
        SetPlayerPrefFloat(AnimPrefT.Anim_FPS.ToString(), m_Anim_FPS);
        SetPlayerPrefFloat(AnimPrefT.Anim_Duration.ToString(), m_Anim_Duration);
        SetPlayerPrefBool(AnimPrefT.Anim_IsShowBuildingSeq.ToString(), m_Anim_IsShowBuildingSeq);
        SetPlayerPrefInt(AnimPrefT.Anim_BuildingSeqType.ToString(), (int)m_BuildingSeqType);
        SetPlayerPrefFloat(AnimPrefT.Anim_BuildingSeqRatio.ToString(), m_Anim_BuildingSeqRatio);
        SetPlayerPrefBool(AnimPrefT.Anim_BuildingSeqBrickFalling.ToString(), m_Anim_BuildingSeqBrickFalling);
        SetPlayerPrefBool(AnimPrefT.Anim_IsShowRotation.ToString(), m_Anim_IsShowRotation);
        SetPlayerPrefFloat(AnimPrefT.Anim_RotationSpeed.ToString(), m_Anim_RotationSpeed);
        SetPlayerPrefBool(AnimPrefT.Anim_IsRotateCW.ToString(), m_Anim_IsRotateCW);
    }

    /// <summary>
    /// Fills the given config in place and never resets it, so a field not assigned on the chosen
    /// branch keeps what the caller's config already held. Examples are DefaultLightPreset on the
    /// HDR branch, IsShowShadowGround on the opaque branch, and HdrName for a light type with no
    /// matching file. RenderPref.Instance must be usable, since size, floor color and sample count
    /// come from there.
    /// </summary>
    public void FlushToTELBEVEXConfig(TELBEVEXRendererConfig telbevexConfig)
    {
        telbevexConfig.IsAnim = true;

        // Eyesight
        if (RenderPref.Instance.IsCustomSize)
        {
            telbevexConfig.ImageWidth = RenderPref.Instance.CustomWidth;
            telbevexConfig.ImageHeight = RenderPref.Instance.CustomHeight;
        }
        else
        {
            telbevexConfig.ImageWidth = RenderPref.Instance.ImageWidth;
            telbevexConfig.ImageHeight = RenderPref.Instance.ImageHeight;
        }
        telbevexConfig.ImageFormat = Anim_ImageFormat;
        // Quality and the custom count are combined by RenderPref's helper. The custom count is
        // stored even when another quality level is chosen.
        telbevexConfig.Samples = RenderPref.GetNumSamples(m_Eyesight_RenderQuality, m_Eyesight_RenderSamplesCustom);

        if (IsTransPng())
        {
            telbevexConfig.IsTransBg = true;
            telbevexConfig.IsShowGround = false;
            telbevexConfig.IsShowShadowGround = false;
        }
        else
        {
            // Opaque formats show the floor in RenderPref's floor color; this branch does not set
            // IsShowShadowGround.
            telbevexConfig.IsTransBg = false;
            telbevexConfig.IsShowGround = true;
            telbevexConfig.GroundColor = RenderPref.Instance.Eyesight_FloorColor;
        }

        // Building and Mechanic use built-in light presets, and every other light type goes to the
        // HDR environment branch below. For example, Mechanic with position RR gives MECHANIC_RR,
        // with rotation, follow flag and intensity copied as they are.
        bool defaultLight = Eyesight_LightType == RenderPref.LightT_Eyesight.Building ||
            Eyesight_LightType == RenderPref.LightT_Eyesight.Mechanic;

        telbevexConfig.IsUsingDefaultLight = defaultLight;

        // Set on both branches, so the renderer receives the chosen type whether preset or HDR
        // lighting is used.
        telbevexConfig.LightType = Eyesight_LightType;

        if (defaultLight)
        {
            if (Eyesight_LightType == RenderPref.LightT_Eyesight.Building)
            {
                switch (Eyesight_LightPositoinType)
                {
                    case RenderPref.LightPositionT.FL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FL; break;
                    case RenderPref.LightPositionT.FR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FR; break;
                    case RenderPref.LightPositionT.RL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RL; break;
                    case RenderPref.LightPositionT.RR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RR; break;
                }
            }
            else if (Eyesight_LightType == RenderPref.LightT_Eyesight.Mechanic)
            {
                switch (Eyesight_LightPositoinType)
                {
                    case RenderPref.LightPositionT.FL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FL; break;
                    case RenderPref.LightPositionT.FR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FR; break;
                    case RenderPref.LightPositionT.RL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RL; break;
                    case RenderPref.LightPositionT.RR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RR; break;
                }
            }

            // Preset lights take rotation and intensity directly; the HDR branch instead routes
            // intensity into HdrIntensity.
            telbevexConfig.LightRotX = Eyesight_LightRotX;
            telbevexConfig.LightRotY = Eyesight_LightRotY;
            telbevexConfig.LightFollowsCamera = Eyesight_LightFollowsCamera;
            telbevexConfig.LightIntensity = Eyesight_LightIntensity;
        }
        else
        {
            /*
               * Using Environment
               */
            telbevexConfig.IsTransBg = true;

            telbevexConfig.LightRotX = Eyesight_LightRotX;
            telbevexConfig.LightRotY = Eyesight_LightRotY;
            telbevexConfig.LightFollowsCamera = Eyesight_LightFollowsCamera;

            // HdrIntensity is set here from the intensity and then assigned again per environment.
            // Asteroid halves it, so an intensity of 1.6 gives 0.8; Dawn and Piazza keep it
            // unchanged.
            telbevexConfig.IsUsingHdr = true;
            telbevexConfig.HdrIntensity = Eyesight_LightIntensity;

            // HDR files are looked up in an HDR/ folder appended by plain string concatenation, so
            // the directory Path must already end with a separator.
            string directory = Studio.Application.Configuration.Path.StudioPath.PhotorealisticRendererDirectory.Instance.Path + "HDR/";
            // A light type that is neither a default type nor one of these three leaves HdrName as
            // the passed config held it, and HdrIntensity as set just above.
            if (Eyesight_LightType == RenderPref.LightT_Eyesight.Asteroid)
            {
                telbevexConfig.HdrName = directory + "TexturesCom_Pano029.hdr";
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity * 0.5f;
            }
            else if (Eyesight_LightType == RenderPref.LightT_Eyesight.Dawn)
            {
                telbevexConfig.HdrName = directory + "TexturesCom_Pano040.hdr";
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity;
            }
            else if (Eyesight_LightType == RenderPref.LightT_Eyesight.Piazza)
            {
                telbevexConfig.HdrName = directory + "TexturesCom_Pano029.hdr";
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity;
            }
        }

        // GPU use and the stud logo flag pass straight through; neither depends on the lighting
        // branch.
        telbevexConfig.IsUsingGPU = Eyesight_IsUseGPU;
        telbevexConfig.IsUsingLegoLogoOnStud = Eyesight_IsStudLogo;
        telbevexConfig.IsEnableUVDegradation = Eyesight_IsUVDegradation;
        // Noise strength follows the UV flag: 0.5 when on, 0 when off. The scale and detail below
        // are fixed at 1 and 2 and are set only when the flag is on.
        telbevexConfig.NoiseStrength = Eyesight_IsUVDegradation ? 0.5f : 0.0f;
        if (Eyesight_IsUVDegradation)
        {
            telbevexConfig.UV_MinColorRatio = Eyesight_UVDegradationMin;
            telbevexConfig.UV_MaxColorRatio = Eyesight_UVDegradationMax;
            telbevexConfig.NoiseSize_Sacle = 1.0f;
            telbevexConfig.NoiseSize_Detail = 2.0f;
        }


        telbevexConfig.IsEnableScratch = Eyesight_IsScratches;
        // The chained assignment sets both small and big scratches from the one flag, so they
        // cannot be toggled separately from this class.
        telbevexConfig.IsEnableSmallScratch = telbevexConfig.IsEnableBigScratch = Eyesight_IsScratches;
        // Dirt on scratches is always off for animations, whatever the other scratch settings are.
        telbevexConfig.IsEnableScratchWithDirt = false;
        if (Eyesight_IsScratches)
        {
            telbevexConfig.MinScratch = Eyesight_ScratchesMin;
            telbevexConfig.MaxScratch = Eyesight_ScratchesMax;
        }

        // Animation settings are copied as they are. The rotation-axis pair comes from in-memory
        // fields only, so it reflects what was set on this object since construction.
        telbevexConfig.Anim_FPS = Anim_FPS;
        telbevexConfig.Anim_Duration = Anim_Duration;
        telbevexConfig.Anim_IsShowBuildingSeq = Anim_IsShowBuildingSeq;
        telbevexConfig.Anim_BuildingSeqType = Anim_BuildingSeqType;
        telbevexConfig.Anim_BuildingSeqRatio = Anim_BuildingSeqRatio;
        telbevexConfig.Anim_BuildingSeqBrickFalling = Anim_BuildingSeqBrickFalling;
        telbevexConfig.Anim_IsShowRotation = Anim_IsShowRotation;
        telbevexConfig.Anim_IsUseRotationAxis = Anim_IsUseRotationAxis;
        telbevexConfig.Anim_RotationAxis = Anim_RotationAxis;
        telbevexConfig.Anim_RotationSpeed = Anim_RotationSpeed;
        telbevexConfig.Anim_IsRotateCW = Anim_IsRotateCW;
    }
    
    #region Preference Property
    /// <summary>
    /// Backing fields hold the live values: getters return them directly, and setters change them
    /// before any store write.
    /// </summary>
    private RenderPref.RenderQualityT m_Eyesight_RenderQuality;
    private int m_Eyesight_RenderSamplesCustom;
    private RenderPref.LightT_Eyesight m_Eyesight_LightType;
    private RenderPref.LightPositionT m_Eyesight_LightPositionType;
    private float m_Eyesight_LightRotX;
    private float m_Eyesight_LightRotY;
    private bool m_Eyesight_LightFollowsCamera;
    private float m_Eyesight_LightIntensity;
    private bool m_Eyesight_IsUseGPU;
    private bool m_Eyesight_IsShownGPUDriverUpdateNoti;
    private bool m_Eyesight_IsUVDegradetaion;
    private float m_Eyesight_UVDegradetaionMin;
    private float m_Eyesight_UVDegradetaionMax;
    private bool m_Eyesight_IsScratches;
    private float m_Eyesight_ScratchesMin;
    private float m_Eyesight_ScratchesMax;
    private bool m_Eyesight_IsStudLogo;

    private RenderPref.ImageFormatT m_Anim_ImageFormat;
    private float m_Anim_FPS;
    private float m_Anim_Duration;
    private bool m_Anim_IsShowBuildingSeq;
    private BuildingSeqT m_BuildingSeqType;
    private float m_Anim_BuildingSeqRatio;
    private bool m_Anim_BuildingSeqBrickFalling;
    private bool m_Anim_IsShowRotation;
    private float m_Anim_RotationSpeed;
    private bool m_Anim_IsRotateCW;
    /// <summary>
    /// These two fields have no load or save path, unlike the fields above them, so they start at
    /// C# defaults on each new instance.
    /// </summary>
    private bool m_Anim_IsUseRotationAxis;
    private Vector3 m_Anim_RotationAxis;
    #endregion //Preference Property
}
