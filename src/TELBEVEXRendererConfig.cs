/*
 * Holds the settings for a render job as an attribute class with settable properties: image size
 * and format, lens, depth of field, lighting, ground, HDR, surface wear, noise and animation. The
 * parameterless constructor sets defaults. The string constructor first runs it, then overwrites
 * fields from a comma-separated line in the fixed order ToString writes, advancing one running
 * index per token. A shorter line leaves the remaining fields at their defaults, and a token that
 * fails to parse stops reading there, keeping what was already read. Anim_FrameEnd derives the
 * last frame index from duration and frame rate.
 */
using System;
using System.Globalization;
using UnityEngine;






using Studio.Application.Utility;
using Application = UnityEngine.Application;

using System.Linq;





/// <summary>
/// Besides being placed as an attribute on any kind of declaration, an instance is built from and
/// written to a single string by the members below.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class TELBEVEXRendererConfig : Attribute
{
    /// <summary>
    /// Properties left out here keep their type defaults. For example, MailTo is null, LensLength
    /// and the light rotations are 0, every enable flag not listed is false, and DefaultLightPreset
    /// is BUILD_FL, the enum's zero value.
    /// </summary>
    public TELBEVEXRendererConfig()
    {
        // The queue and path defaults only matter for a line too short to reach positions 81 and
        // 82.
        IsUsingGPU = false;
        IsQueueItem = false;
        IOPath = "";

        ImageFormat = RenderPref.ImageFormatT.PNG_8_BIT_RGBA;
        ImageWidth = 1024;
        ImageHeight = 768;

        LensType = TELBEVEXRendererConfig.LensTypeT.Common;
        FisheyeLensLength = 10.5f;
        FisheyeFov = 180.0f;

        PanoLatMin = -90.0f;
        PanoLatMax = 90.0f;
        PanoLongMin = -180.0f;
        PanoLongMax = 180.0f;

        DOF_Fstop = 5.6f;
        DOF_Radius = 20.0f;
        DOF_Distance = 50.0f;
        DOF_Blades = 3;
        DOF_Rotation = 0.0f;
        DOF_Ratio = 1.0f;

        RoundingEdge = 0.05f;
        SlopeBump = 140.0f;

        UV_MinColorRatio = 0.15f;
        UV_MaxColorRatio = 0.3f;

        // The chained assignment gives all nine material kinds a roughness range of 0.1 to 0.5.
        // The string constructor never reads these back, so a parsed object always carries these
        // values.
        UV_Solid_Min_Roughness = UV_Trans_Min_Roughness = UV_Glitter_Min_Roughness = UV_Chrome_Min_Roughness = UV_Metal_Min_Roughness = UV_Pearl_Min_Roughness = UV_Milky_Min_Roughness = UV_Speckle_Min_Roughness = UV_Rubber_Min_Roughness = 0.1f;
        UV_Solid_Max_Roughness = UV_Trans_Max_Roughness = UV_Glitter_Max_Roughness = UV_Chrome_Max_Roughness = UV_Metal_Max_Roughness = UV_Pearl_Max_Roughness = UV_Milky_Max_Roughness = UV_Speckle_Max_Roughness = UV_Rubber_Max_Roughness = 0.5f;

        NoiseStrength = 0.0f;
        NoiseSize_Sacle = 1.0f;
        NoiseSize_Detail = 2.0f;

        MinScratch = 0.15f;
        MaxScratch = 0.5f;
        SpeckleNoiseSize = 50.0f;


        LightIntensity = 1.0f;

        HdrIntensity = 1.0f;
        HdrEffect = 1.0f;
        // HdrName and HdrOption are written as raw tokens, so a value containing a comma would
        // shift every later position when read back.
        HdrName = "TexturesCom_Pano029";
        HdrOption = "equirectangular";

        // Color.gray is (0.5, 0.5, 0.5, 1), which ToString writes as 0.5:0.5:0.5:1.
        GroundColor = Color.gray;
        Samples = 10;



        IsShowShadowGround = true;

        IsAnim = false;
        Anim_FPS = 24.0f;
        Anim_Duration = 10.0f;
        Anim_IsShowBuildingSeq = true;
        Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.Auto;
        Anim_BuildingSeqRatio = 0.5f;
        Anim_BuildingSeqBrickFalling = false;

        Anim_IsShowRotation = true;
        Anim_RotationSpeed = 360.0f;
    }


    /// <summary>
    /// Starts from the defaults, so a null or empty string, or a line cut short, yields defaults
    /// for every missing field. A full line from ToString has 85 tokens, at positions 0 to 84.
    /// </summary>
    public TELBEVEXRendererConfig(string contents) : this()
    {
        if (string.IsNullOrEmpty(contents))
        {
            return;
        }

        // Split keeps empty tokens, so two adjacent commas produce an empty token. The int, float,
        // bool and enum parses reject it, while the string fields take it as an empty string.
        string[] tokens = contents.Split(',');

        // Any exception from a parse lands in the catch below. Fields read before the bad token
        // keep their new values, and the rest keep the defaults.
        try
        {
            // count is the position of the next token. Every block that finds a token advances it
            // by one, including the skipped slots, so positions stay aligned with the write order
            // in ToString.
            int count = 0;
            if (tokens.Length > count)
            {
                // A null MailTo is written as an empty token by the string concatenation in
                // ToString, so it comes back as an empty string rather than null.
                MailTo = tokens[count];
                count++;
            }

            if (tokens.Length > count)
            {
                // Enum.Parse matches the member name ToString wrote; an unknown name throws
                // ArgumentException and ends parsing at this position.
                ImageFormat = (RenderPref.ImageFormatT)System.Enum.Parse(typeof(RenderPref.ImageFormatT), tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                // int.Parse uses the current culture, the same culture ToString formats with;
                // float.Parse uses the invariant culture, as ToString does, so a decimal comma
                // never splits a value into two tokens.
                ImageWidth = int.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                ImageHeight = int.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                LensLength = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                LensType = (TELBEVEXRendererConfig.LensTypeT)System.Enum.Parse(typeof(TELBEVEXRendererConfig.LensTypeT), tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                FisheyeLensLength = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                FisheyeFov = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                PanoLatMin = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                PanoLatMax = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                PanoLongMin = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                PanoLongMax = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                // bool.Parse accepts the True and False text that bool.ToString writes, ignoring
                // case.
                IsUsingDOF = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                DOF_Fstop = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                DOF_Radius = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                DOF_Distance = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                DOF_Blades = int.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                DOF_Rotation = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                DOF_Ratio = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                IsUsingDefaultLight = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                // A preset name outside BUILD_FL to MECHANIC_RR throws and stops parsing, leaving
                // the light rotations, intensity and every later field at their defaults.
                DefaultLightPreset = (TELBEVEXRendererConfig.DefaultLightPresetT)System.Enum.Parse(typeof(TELBEVEXRendererConfig.DefaultLightPresetT), tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                LightRotX = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                LightRotY = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                LightIntensity = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                IsUsingLegoLogoOnStud = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                IsShowLensFlare = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                IsShowGround = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                // The colour token is the "r:g:b:a" text ToString writes. It must not itself contain
                // a comma, or the positions after it would shift, so its floats are in the invariant culture.
                string[] ground = tokens[count].Split(':');
                // Any part count other than four falls back to white, not to the gray default,
                // while a part that is not a number throws instead.
                GroundColor = ground.Length == 4
                    ? new Color(float.Parse(ground[0], CultureInfo.InvariantCulture), float.Parse(ground[1], CultureInfo.InvariantCulture),
                        float.Parse(ground[2], CultureInfo.InvariantCulture), float.Parse(ground[3], CultureInfo.InvariantCulture))
                    : Color.white;
                count++;
            }

            if (tokens.Length > count)
            {
                IsTransBg = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                IsUsingHdr = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                HdrIntensity = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                HdrEffect = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                // Strings are taken as they stand, with any surrounding white space kept.
                HdrName = tokens[count];
                count++;
            }

            if (tokens.Length > count)
            {
                HdrOption = tokens[count];
                count++;
            }

            if (tokens.Length > count)
            {
                // Samples closes the group written by the second concatenation in ToString, at
                // position 34.
                Samples = int.Parse(tokens[count]);
                count++;
            }


            if (tokens.Length > count)
            {
                IsEnableRoundingEdge = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                RoundingEdge = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                SlopeBump = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                IsEnableUVDegradation = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                UV_MinColorRatio = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                UV_MaxColorRatio = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            // These eighteen positions hold the nine min and max roughness pairs ToString writes,
            // from Solid to Rubber. Each is skipped without parsing, so the roughness properties
            // keep their constructor values and a malformed number here does not stop reading.
            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }
                

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use;;!
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use;;!
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use;;!
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use;;!
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use;;!
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use;;!
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            if (tokens.Length > count)
            {
                // no more use
                count++;
            }

            // Position 59 is the first of the noise and scratch group, so its place depends on the
            // eighteen skipped slots before it.
            if (tokens.Length > count)
            {
                NoiseStrength = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                NoiseSize_Sacle = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                NoiseSize_Detail = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                IsEnableScratch = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                MinScratch = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                MaxScratch = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                IsEnableBigScratch = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                IsEnableSmallScratch = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                IsEnableScratchWithDirt = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                SpeckleNoiseSize = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }


            if (tokens.Length > count)
            {
                IsShowShadowGround = bool.Parse(tokens[count]);
                count++;
            }


            if (tokens.Length > count)
            {
                // IsUsingGPU closes the fourth group at position 70, and the animation group
                // follows.
                IsUsingGPU = bool.Parse(tokens[count]);
                count++;
            }


            if (tokens.Length > count)
            {
                IsAnim = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_FPS = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_Duration = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_IsShowBuildingSeq = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                // The building sequence type is parsed by the member name ToString wrote, like the
                // other enums here.
                Anim_BuildingSeqType = (RenderPrefAnim.BuildingSeqT)System.Enum.Parse(typeof(RenderPrefAnim.BuildingSeqT), tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_BuildingSeqRatio = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_BuildingSeqBrickFalling = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_IsShowRotation = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_RotationSpeed = float.Parse(tokens[count], CultureInfo.InvariantCulture);
                count++;
            }

            if (tokens.Length > count)
            {
                Anim_IsRotateCW = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                IsQueueItem = bool.Parse(tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                // IOPath is a raw token like HdrName, so a path containing a comma would shift
                // LightType and LightFollowsCamera.
                IOPath = tokens[count];
                count++;
            }

            if (tokens.Length > count)
            {
                // LightType and LightFollowsCamera sit at positions 83 and 84, the end of the
                // line, so a line that stops before them leaves both at their defaults.
                LightType = (RenderPref.LightT_Eyesight)System.Enum.Parse(typeof(RenderPref.LightT_Eyesight), tokens[count]);
                count++;
            }

            if (tokens.Length > count)
            {
                LightFollowsCamera = bool.Parse(tokens[count]);
                count++;
            }
        }

        catch(Exception ex)
        {
            // The exception is only logged through Unity's Debug.Log. The constructor still
            // completes, and the caller receives the partly read object normally.
            UnityEngine.Debug.Log(ex);
            return;
        }

    }

    public bool IsUsingGPU
    {
        get; set;
    }

    public bool IsQueueItem
    {
        get; set;
    }

    public string IOPath
    {
        get; set;
    }

    // picture
    public RenderPref.ImageFormatT ImageFormat
    {
        get; set;
    }

    public int ImageWidth
    {
        get; set;
    }

    public int ImageHeight
    {
        get; set;
    }



    // lens
    public float LensLength
    {
        get; set;
    }

    public TELBEVEXRendererConfig.LensTypeT LensType
    {
        get; set;
    }

    public float FisheyeLensLength
    {
        get; set;
    }

    public float FisheyeFov
    {
        get; set;
    }

    public float PanoLatMin
    {
        get; set;
    }

    public float PanoLatMax
    {
        get; set;
    }

    public float PanoLongMin
    {
        get; set;
    }

    public float PanoLongMax
    {
        get; set;
    }

    // dof
    public bool IsUsingDOF
    {
        get; set;
    }

    public float DOF_Fstop
    {
        get; set;
    }

    public float DOF_Radius
    {
        get; set;
    }

    public float DOF_Distance
    {
        get; set;
    }

    public int DOF_Blades
    {
        get; set;
    }

    public float DOF_Rotation
    {
        get; set;
    }

    public float DOF_Ratio
    {
        get; set;
    }

    // light
    public bool IsUsingDefaultLight
    {
        get; set;
    }

    /// <summary>
    /// Light presets travel as member names, so renaming a member stops strings holding the old
    /// name from parsing at this position.
    /// </summary>
    public enum DefaultLightPresetT
    {
        BUILD_FL,
        BUILD_FR,
        BUILD_RL,
        BUILD_RR,

        MECHANIC_FL,
        MECHANIC_FR,
        MECHANIC_RL,
        MECHANIC_RR
    };

    public DefaultLightPresetT DefaultLightPreset
    {
        get; set;
    }

    public RenderPref.LightT_Eyesight LightType
    {
        get; set;
    }

    public float LightRotX
    {
        get; set;
    }

    public float LightRotY
    {
        get; set;
    }

    public bool LightFollowsCamera
    {
        get; set;
    }

    public float LightIntensity
    {
        get; set;
    }

    public bool IsUsingLegoLogoOnStud
    {
        get; set;
    }

    public bool IsShowLensFlare
    {
        get; set;
    }

    // GROUND
    public bool IsShowGround
    {
        get; set;
    }

    /// <summary>
    /// Stored as one token of four invariant-culture floats joined by colons.
    /// </summary>
    public Color GroundColor
    {
        get; set;
    }

    public bool IsTransBg
    {
        get; set;
    }

    public bool IsShowShadowGround
    {
        get; set;
    }

    // HDR
    public bool IsUsingHdr
    {
        get; set;
    }

    public string HdrName
    {
        get; set;
    }

    public string HdrOption
    {
        get; set;
    }

    public float HdrIntensity
    {
        get; set;
    }

    public float HdrEffect
    {
        get; set;
    }

    public int Samples
    {
        get; set;
    }


    /// <summary>
    /// MailTo is the first token of the line and has no constructor default.
    /// </summary>
    public string MailTo
    {
        get; set;
    }

    /// <summary>
    /// Lens types also travel by name; Common is both the zero value and the constructor default.
    /// </summary>
    public enum LensTypeT
    {
        Common,
        Fisheye,
        Panorama,
        MirrorBall
    };

    // EDGE
    public bool IsEnableRoundingEdge
    {
        get; set;
    }

    public float RoundingEdge
    {
        get; set;
    }

    public float SlopeBump
    {
        get; set;
    }

    // STONE
    public bool IsEnableUVDegradation
    {
        get; set;
    }

    public float UV_MinColorRatio
    {
        get; set;
    }

    public float UV_MaxColorRatio
    {
        get; set;
    }

    /// <summary>
    /// The eighteen roughness properties are written by ToString but skipped by the string
    /// constructor, so values set on one object do not survive a round trip through the string.
    /// </summary>
    public float UV_Solid_Min_Roughness
    {
        get; set;
    }

    public float UV_Solid_Max_Roughness
    {
        get; set;
    }

    public float UV_Trans_Min_Roughness
    {
        get; set;
    }

    public float UV_Trans_Max_Roughness
    {
        get; set;
    }

    public float UV_Chrome_Min_Roughness
    {
        get; set;
    }

    public float UV_Chrome_Max_Roughness
    {
        get; set;
    }

    public float UV_Metal_Min_Roughness
    {
        get; set;
    }

    public float UV_Metal_Max_Roughness
    {
        get; set;
    }

    public float UV_Glitter_Min_Roughness
    {
        get; set;
    }

    public float UV_Glitter_Max_Roughness
    {
        get; set;
    }

    public float UV_Pearl_Min_Roughness
    {
        get; set;
    }

    public float UV_Pearl_Max_Roughness
    {
        get; set;
    }

    public float UV_Milky_Min_Roughness
    {
        get; set;
    }

    public float UV_Milky_Max_Roughness
    {
        get; set;
    }

    public float UV_Speckle_Min_Roughness
    {
        get; set;
    }

    public float UV_Speckle_Max_Roughness
    {
        get; set;
    }

    public float UV_Rubber_Min_Roughness
    {
        get; set;
    }

    public float UV_Rubber_Max_Roughness
    {
        get; set;
    }

    // NOISE
    public float NoiseStrength
    {
        get; set;
    }

    public float NoiseSize_Sacle
    {
        get; set;
    }

    public float NoiseSize_Detail
    {
        get; set;
    }

    public bool IsEnableScratch
    {
        get; set;
    }

    public float MinScratch
    {
        get; set;
    }

    public float MaxScratch
    {
        get; set;
    }

    public bool IsEnableBigScratch
    {
        get; set;
    }

    public bool IsEnableSmallScratch
    {
        get; set;
    }

    public bool IsEnableScratchWithDirt
    {
        get; set;
    }

    public float SpeckleNoiseSize
    {
        get; set;
    }


    // Animation
    public bool IsAnim
    {
        get; set;
    }

    public float Anim_FPS
    {
        get; set;
    }

    public float Anim_Duration
    {
        get; set;
    }

    public bool Anim_IsShowBuildingSeq
    {
        get; set;
    }

    public RenderPrefAnim.BuildingSeqT Anim_BuildingSeqType
    {
        get; set;
    }

    public float Anim_BuildingSeqRatio
    {
        get; set;
    }

    public bool Anim_BuildingSeqBrickFalling
    {
        get; set;
    }

    public bool Anim_IsShowRotation
    {
        get; set;
    }

    /// <summary>
    /// Anim_IsUseRotationAxis and Anim_RotationAxis appear in neither ToString nor the string
    /// constructor, so a round trip loses them and a parsed object holds false and Vector3.zero.
    /// </summary>
    public bool Anim_IsUseRotationAxis
    {
        get; set;
    }

    public Vector3 Anim_RotationAxis
    {
        get; set;
    }

    public float Anim_RotationSpeed
    {
        get; set;
    }

    public bool Anim_IsRotateCW
    {
        get; set;
    }

    /// <summary>
    /// Returns the last zero-based frame index. The defaults, 10 seconds at 24 fps, give ceil(240)
    /// - 1 = 239; 2.1 seconds at 24 fps gives ceil(50.4) - 1 = 50; a zero duration gives -1.
    /// </summary>
    public int Anim_FrameEnd()
    {
        return Mathf.CeilToInt(Anim_Duration * Anim_FPS) - 1;
    }

    /// <summary>
    /// Writes the 85 tokens in five chained groups that the string constructor reads in the same
    /// order, so a new field must be appended at the same position in both.
    /// </summary>
    public override string ToString()
    {
        string contents = "";

        // Group one, positions 0 to 18: address, image format and size, lens settings and depth of
        // field.
        contents = MailTo
            + "," + ImageFormat.ToString()
            + "," + ImageWidth.ToString()
            + "," + ImageHeight.ToString()
            + "," + LensLength.ToString(CultureInfo.InvariantCulture)
            + "," + LensType.ToString()
            + "," + FisheyeLensLength.ToString(CultureInfo.InvariantCulture)
            + "," + FisheyeFov.ToString(CultureInfo.InvariantCulture)
            + "," + PanoLatMin.ToString(CultureInfo.InvariantCulture)
            + "," + PanoLatMax.ToString(CultureInfo.InvariantCulture)
            + "," + PanoLongMin.ToString(CultureInfo.InvariantCulture)
            + "," + PanoLongMax.ToString(CultureInfo.InvariantCulture)
            + "," + IsUsingDOF.ToString()
            + "," + DOF_Fstop.ToString(CultureInfo.InvariantCulture)
            + "," + DOF_Radius.ToString(CultureInfo.InvariantCulture)
            + "," + DOF_Distance.ToString(CultureInfo.InvariantCulture)
            + "," + DOF_Blades.ToString()
            + "," + DOF_Rotation.ToString(CultureInfo.InvariantCulture)
            + "," + DOF_Ratio.ToString(CultureInfo.InvariantCulture)
            ;

        // Group two, positions 19 to 34: default light, logo, flare, ground, HDR and samples. The
        // ground colour is one colon-joined token formatted with FormattableString.Invariant.
        contents = contents
            + "," + IsUsingDefaultLight.ToString()
            + "," + DefaultLightPreset.ToString()
            + "," + LightRotX.ToString(CultureInfo.InvariantCulture)
            + "," + LightRotY.ToString(CultureInfo.InvariantCulture)
            + "," + LightIntensity.ToString(CultureInfo.InvariantCulture)
            + "," + IsUsingLegoLogoOnStud.ToString()
            + "," + IsShowLensFlare.ToString()
            + "," + IsShowGround.ToString()
            + "," + FormattableString.Invariant($"{GroundColor.r}:{GroundColor.g}:{GroundColor.b}:{GroundColor.a}")
            + "," + IsTransBg.ToString()
            + "," + IsUsingHdr.ToString()
            + "," + HdrIntensity.ToString(CultureInfo.InvariantCulture)
            + "," + HdrEffect.ToString(CultureInfo.InvariantCulture)
            + "," + HdrName
            + "," + HdrOption
            + "," + Samples.ToString()
            ;

        // Group three, positions 35 to 58: edge rounding, the UV degradation ratios and the
        // eighteen roughness values. IsEnableUVDegradation is concatenated without an explicit
        // ToString call, which still yields the same True or False text.
        contents = contents
            + "," + IsEnableRoundingEdge.ToString()
            + "," + RoundingEdge.ToString(CultureInfo.InvariantCulture)
            + "," + SlopeBump.ToString(CultureInfo.InvariantCulture)
            + "," + IsEnableUVDegradation
            + "," + UV_MinColorRatio.ToString(CultureInfo.InvariantCulture)
            + "," + UV_MaxColorRatio.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Solid_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Solid_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Trans_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Trans_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Glitter_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Glitter_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Chrome_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Chrome_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Metal_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Metal_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Pearl_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Pearl_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Milky_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Milky_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Speckle_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Speckle_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Rubber_Min_Roughness.ToString(CultureInfo.InvariantCulture)
            + "," + UV_Rubber_Max_Roughness.ToString(CultureInfo.InvariantCulture)
            ;

        // Group four, positions 59 to 70: noise, scratches, speckle size, shadow ground and the
        // GPU flag.
        contents = contents
            + "," + NoiseStrength.ToString(CultureInfo.InvariantCulture)
            + "," + NoiseSize_Sacle.ToString(CultureInfo.InvariantCulture)
            + "," + NoiseSize_Detail.ToString(CultureInfo.InvariantCulture)
            + "," + IsEnableScratch.ToString()
            + "," + MinScratch.ToString(CultureInfo.InvariantCulture)
            + "," + MaxScratch.ToString(CultureInfo.InvariantCulture)
            + "," + IsEnableBigScratch.ToString()
            + "," + IsEnableSmallScratch.ToString()
            + "," + IsEnableScratchWithDirt.ToString()
            + "," + SpeckleNoiseSize.ToString(CultureInfo.InvariantCulture)
            + "," + IsShowShadowGround.ToString()
            + "," + IsUsingGPU.ToString()
            ;

        // Group five, positions 71 to 84: the animation settings, then the queue flag, IOPath,
        // LightType and LightFollowsCamera.
        contents = contents
            + "," + IsAnim.ToString()
            + "," + Anim_FPS.ToString(CultureInfo.InvariantCulture)
            + "," + Anim_Duration.ToString(CultureInfo.InvariantCulture)
            + "," + Anim_IsShowBuildingSeq.ToString()
            + "," + Anim_BuildingSeqType.ToString()
            + "," + Anim_BuildingSeqRatio.ToString(CultureInfo.InvariantCulture)
            + "," + Anim_BuildingSeqBrickFalling.ToString()
            + "," + Anim_IsShowRotation.ToString()
            + "," + Anim_RotationSpeed.ToString(CultureInfo.InvariantCulture)
            + "," + Anim_IsRotateCW.ToString()
            + "," + IsQueueItem.ToString()
            + "," + IOPath
            + "," + LightType.ToString()
            + "," + LightFollowsCamera.ToString()
            ;

        return contents;
    }
}
