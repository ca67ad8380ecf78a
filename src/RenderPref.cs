/// <summary>
/// Class RenderPref.
/// Implements the <see cref="KeyValuePreferences" />
/// </summary>
/// <seealso cref="KeyValuePreferences" />
public class RenderPref : KeyValuePreferences
{
    /// <summary>
    /// Converts the device occupation.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>ProcessPriorityClass.</returns>
    private static System.Diagnostics.ProcessPriorityClass ConvertDeviceOccupationToProcessPriority(DeviceOccupationT type)
    {
        // Normal is the result for any value outside the three cases.
        System.Diagnostics.ProcessPriorityClass retVal = System.Diagnostics.ProcessPriorityClass.Normal;
        switch (type)
        {
            case DeviceOccupationT.Low:
                // Low occupation gives the lowest Windows priority class. High maps to Normal, not
                // to a raised class.
                retVal = System.Diagnostics.ProcessPriorityClass.Idle;
                break;
            case DeviceOccupationT.Medium:
                retVal = System.Diagnostics.ProcessPriorityClass.BelowNormal;
                break;
            case DeviceOccupationT.High:
                retVal = System.Diagnostics.ProcessPriorityClass.Normal;
                break;
            default:
                break;
        }
        return retVal;
    }

    /// <summary>
    /// Converts the type of the device occupation to nice value.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>System.Int32.</returns>
    private static int ConvertDeviceOccupationToNiceValue(System.Diagnostics.ProcessPriorityClass type)
    {
        // Any class other than the three below gives a nice value of 0.
        int retVal = 0;

        switch (type)
        {
            case System.Diagnostics.ProcessPriorityClass.Idle:
                // 19 is the weakest Unix nice level. BelowNormal maps to the midpoint, 10.
                retVal = 19;
                break;
            case System.Diagnostics.ProcessPriorityClass.BelowNormal:
                retVal = 10;
                break;
            case System.Diagnostics.ProcessPriorityClass.Normal:
                retVal = 0;
                break;
            default:
                break;
        }

        return retVal;
    }


    /// <summary>
    ///  The eyesight default preset name
    /// </summary>
    public static string Eyesight_DefaultPresetName = "Default Setting";

    /// <summary>
    /// Enum CommonPrefT
    /// </summary>
    private enum CommonPrefT
    {
        /// <summary>
        /// The c is custom size
        /// </summary>
        C_IsCustomSize = 0,
        /// <summary>
        /// The c image width
        /// </summary>
        C_ImageWidth = 1,
        /// <summary>
        /// The c image height
        /// </summary>
        C_ImageHeight = 2,
        /// <summary>
        /// The c custom width
        /// </summary>
        C_CustomWidth = 3,
        /// <summary>
        /// The c custom height
        /// </summary>
        C_CustomHeight,
        /// <summary>
        /// The c is portrait
        /// </summary>
        C_IsPortrait,
        /// <summary>
        /// The c image format
        /// </summary>
        C_ImageFormat,
        /// <summary>
        /// C_AnimFormat has a key name but is never read or written by this class.
        /// </summary>
        C_AnimFormat,
        /// <summary>
        /// The c is close on render
        /// </summary>
        C_IsCloseOnRender,
        /// <summary>
        /// The c device occupation
        /// </summary>
        C_DeviceOccupation,
        /// <summary>
        /// The c renderer type
        /// </summary>
        C_RendererType,
        /// <summary>
        /// The C should show queue done
        /// </summary>
        C_ShouldShowQueueDone,
        /// <summary>
        /// The C queue image save dir
        /// </summary>
        C_QueueImageSaveDir
    }
    /// <summary>
    /// Enum EyesightPrefT
    /// </summary>
    private enum EyesightPrefT
    {
        /// <summary>
        /// The eS render quality
        /// </summary>
        ES_RenderQuality = 0,
        /// <summary>
        /// The eS render samples custom
        /// </summary>
        ES_RenderSamplesCustom,

        /// <summary>
        /// The es background type
        /// </summary>
        ES_BackgroundType,

        /// <summary>
        /// The e s_ is floor trans shadow
        /// </summary>
        ES_IsFloorTransShadow,
        /// <summary>
        /// The es floor color
        /// </summary>
        ES_FloorColor,
        /// <summary>
        /// The es floor color fav
        /// </summary>
        ES_FloorColorFav,

        /// <summary>
        /// The es hdri file path
        /// </summary>
        ES_HdriFilePath,
        /// <summary>
        /// The e s_ hdri use light only
        /// </summary>
        ES_HdriUseLightOnly,
        /// <summary>
        /// The es hdri rot x
        /// </summary>
        ES_HdriRotX,
        /// <summary>
        /// The es hdri rot y
        /// </summary>
        ES_HdriRotY,

        /// <summary>
        /// The es light type
        /// </summary>
        ES_LightType,
        /// <summary>
        /// The e s_ light position type
        /// </summary>
        ES_LightPositionType,
        /// <summary>
        /// The es light rot x
        /// </summary>
        ES_LightRotX,
        /// <summary>
        /// The es light rot y
        /// </summary>
        ES_LightRotY,
        /// <summary>
        /// The es light follows camera
        /// </summary>
        ES_LightFollowsCamera,
        /// <summary>
        /// The es light intensity
        /// </summary>
        ES_LightIntensity,
        /// <summary>
        /// The es light type2
        /// </summary>
        ES_LightType2,
        /// <summary>
        /// The es light position type2
        /// </summary>
        ES_LightPositionType2,
        /// <summary>
        /// The es light rot x2
        /// </summary>
        ES_LightRotX2,
        /// <summary>
        /// The es light rot y2
        /// </summary>
        ES_LightRotY2,
        /// <summary>
        /// The es light intensity2
        /// </summary>
        ES_LightIntensity2,
        /// <summary>
        /// The e s_ is use GPU
        /// </summary>
        ES_IsUseGPU,
        /// <summary>
        /// The e s_ is shown GPU driver update noti
        /// </summary>
        ES_IsShownGPUDriverUpdateNoti,

        /// <summary>
        /// The es camera preset
        /// </summary>
        ES_CameraPreset,
        /// <summary>
        /// The es camera rot x
        /// </summary>
        ES_CameraRotX,
        /// <summary>
        /// The es camera rot y
        /// </summary>
        ES_CameraRotY,
        /// <summary>
        /// The es camera pan x
        /// </summary>
        ES_CameraPanX,
        /// <summary>
        /// The es camera pan y
        /// </summary>
        ES_CameraPanY,
        /// <summary>
        /// The es camera zoom scale
        /// </summary>
        ES_CameraZoomScale,
        /// <summary>
        /// The es camera field of view
        /// </summary>
        ES_CameraFieldOfView,
        /// <summary>
        /// The e s_ is stud logo
        /// </summary>
        ES_IsStudLogo,
        /// <summary>
        /// The e s_ is uv degradation
        /// </summary>
        ES_IsUVDegradation,
        /// <summary>
        /// The es uv degradation min
        /// </summary>
        ES_UVDegradationMin,
        /// <summary>
        /// The es uv degradation max
        /// </summary>
        ES_UVDegradationMax,
        /// <summary>
        /// The e s_ is scratches
        /// </summary>
        ES_IsScratches,
        /// <summary>
        /// The es scratches minimum
        /// </summary>
        ES_ScratchesMin,
        /// <summary>
        /// The es scratches maximum
        /// </summary>
        ES_ScratchesMax,

        /// <summary>
        /// These two keys are used for the light and camera preset names.
        /// </summary>
        ES_Light_Preset,
        ES_Camera_Preset
    }


    /// <summary>
    /// Enum DeviceOccupationT
    /// </summary>
    public enum DeviceOccupationT
    {
        /// <summary>
        /// The low
        /// </summary>
        Low,
        /// <summary>
        /// The medium
        /// </summary>
        Medium,
        /// <summary>
        /// The high
        /// </summary>
        High
    }

    /// <summary>
    /// Enum RenderQualityT
    /// </summary>
    public enum RenderQualityT
    {
        /// <summary>
        /// The low
        /// </summary>
        Low,
        /// <summary>
        /// The medium
        /// </summary>
        Medium,
        /// <summary>
        /// The high
        /// </summary>
        High,
        /// <summary>
        /// The very high
        /// </summary>
        VeryHigh,
        /// <summary>
        /// The custom
        /// </summary>
        Custom
    }

    /// <summary>
    /// Enum BackgroundT
    /// </summary>
    public enum BackgroundT
    {
        /// <summary>
        /// The floor only
        /// </summary>
        FloorOnly,
        /// <summary>
        /// The transparent
        /// </summary>
        Transparent //transparent
    }

    /// <summary>
    /// Enum LightT_Eyesight
    /// </summary>
    public enum LightT_Eyesight
    {
        /// <summary>
        /// The building
        /// </summary>
        Building,
        /// <summary>
        /// The mechanic
        /// </summary>
        Mechanic,
        /// <summary>
        /// The asteroid
        /// </summary>
        Asteroid,
        /// <summary>
        /// The dawn
        /// </summary>
        Dawn,
        /// <summary>
        /// The piazza
        /// </summary>
        Piazza,
        /// <summary>
        /// The names the render dialogs use for the building light, which with the mechanic light
        /// takes a light position (RenderPrefAnim tests Building or Mechanic for the same)
        /// </summary>
        Default = Building,
        Full3D = Building
    }

    /// <summary>
    /// Enum LightPositionT
    /// </summary>
    public enum LightPositionT
    {
        /// <summary>
        /// The front left
        /// </summary>
        FL,
        /// <summary>
        /// The front right
        /// </summary>
        FR,
        /// <summary>
        /// The rear left
        /// </summary>
        RL,
        /// <summary>
        /// The rear right
        /// </summary>
        RR
    }

    /// <summary>
    /// Enum RendererT
    /// </summary>
    public enum RendererT
    {
        /// <summary>
        /// The eyesight
        /// </summary>
        Eyesight,
        /// <summary>
        /// The P o v ray
        /// </summary>
        POVRay,
        /// <summary>
        /// The eyesight animation
        /// </summary>
        EyesightAnim,
        /// <summary>
        /// The P o v ray renderer run on several threads, which queue items of animations use
        /// </summary>
        POVRay_MultiThread
    }

    /// <summary>
    /// Enum ImageFormatT
    /// </summary>
    public enum ImageFormatT
    {
        /// <summary>
        /// The PNG 8 bit RGBA
        /// </summary>
        PNG_8_BIT_RGBA = 0,
        /// <summary>
        /// The PNG 16 bit RGBA
        /// </summary>
        PNG_16_BIT_RGBA,
        /// <summary>
        /// The JPG
        /// </summary>
        JPG,
        /// <summary>
        /// The BMP
        /// </summary>
        BMP,
        /// <summary>
        /// The gif
        /// </summary>
        GIF,
        /// <summary>
        /// The mp4
        /// </summary>
        MP4,
        /// <summary>
        /// The mov
        /// </summary>
        MOV,
        /// <summary>
        /// The names the render queue and the animation preferences use for the 8 bit PNG and the JPG
        /// </summary>
        PNG = PNG_8_BIT_RGBA,
        JPG_8_BIT = JPG
    }

    /// <summary>
    /// Enum CameraPresetT
    /// </summary>
    public enum CameraPresetT
    {
        /// <summary>
        /// The rot30
        /// </summary>
        Rot30 = 0,
        /// <summary>
        /// The rot45
        /// </summary>
        Rot45,
        /// <summary>
        /// The rot60
        /// </summary>
        Rot60,
        /// <summary>
        /// The rot90
        /// </summary>
        Rot90,
        /// <summary>
        /// The custom
        /// </summary>
        Custom
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RenderPref" /> class.
    /// </summary>
    /// <param name="preferenceName">Name of the preference.</param>
    public RenderPref(string preferenceName = "Render") : base(preferenceName)
    {
        // Each key is the enum member's name from ToString, so renaming a member changes its
        // stored key and loses the saved value. Reordering or inserting members does not change
        // the keys.
        m_IsCustomSize = GetPlayerPrefBool(CommonPrefT.C_IsCustomSize.ToString(), false);
        m_ImageWidth = GetPlayerPrefInt(CommonPrefT.C_ImageWidth.ToString(), 800);
        m_ImageHeight = GetPlayerPrefInt(CommonPrefT.C_ImageHeight.ToString(), 600);
        // Custom size defaults to the preset width and height already read above. The order of
        // these reads matters, because moving these lines earlier would default them to zero.
        m_CustomWidth = GetPlayerPrefInt(CommonPrefT.C_CustomWidth.ToString(), m_ImageWidth);
        m_CustomHeight = GetPlayerPrefInt(CommonPrefT.C_CustomHeight.ToString(), m_ImageHeight);
        // When no portrait flag is stored, it is derived from the loaded size. With the 800 x 600
        // defaults it is false.
        m_IsPortrait = GetPlayerPrefBool(CommonPrefT.C_IsPortrait.ToString(), m_ImageHeight > m_ImageWidth);
        // Enum values are stored as ints and cast back without checking, so a number outside the
        // enum passes straight through.
        m_ImageFormat = (ImageFormatT)GetPlayerPrefInt(CommonPrefT.C_ImageFormat.ToString(), (int)ImageFormatT.PNG_8_BIT_RGBA);
        m_IsCloseOnRender = GetPlayerPrefBool(CommonPrefT.C_IsCloseOnRender.ToString(), true);
        m_DeviceOccupation = (DeviceOccupationT)GetPlayerPrefInt(CommonPrefT.C_DeviceOccupation.ToString(), (int)DeviceOccupationT.High);
        m_RendererType = (RendererT)GetPlayerPrefInt(CommonPrefT.C_RendererType.ToString(), (int)RendererT.Eyesight);
        m_ShouldShowQueueDone = GetPlayerPrefBool(CommonPrefT.C_ShouldShowQueueDone.ToString(), true);
        m_QueueImageSaveDir = GetPlayerPrefString(CommonPrefT.C_QueueImageSaveDir.ToString(), "");

        m_Eyesight_RenderQuality = (RenderQualityT)GetPlayerPrefInt(EyesightPrefT.ES_RenderQuality.ToString(), (int)RenderQualityT.Medium);
        m_Eyesight_RenderSamplesCustom = GetPlayerPrefInt(EyesightPrefT.ES_RenderSamplesCustom.ToString(), 256);
        m_Eyesight_BackgroundType = (BackgroundT)GetPlayerPrefInt(EyesightPrefT.ES_BackgroundType.ToString(), ((int)BackgroundT.FloorOnly));
        m_Eyesight_FloorColor = GetPlayerPrefColor(EyesightPrefT.ES_FloorColor.ToString(), new UnityEngine.Color(0.8f, 0.8f, 0.8f));
        // Favourite floor colours are stored as one comma-separated string. Blank pieces, such as
        // those from an empty string or a trailing comma, are skipped, and each piece that cannot
        // be parsed becomes white.
        foreach (var colorStr in GetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), "").Split(','))
        {
            var trimedColorStr = colorStr.Trim();
            if (string.IsNullOrEmpty(trimedColorStr))
                continue;
            // Each "r:g:b:a" is read in the invariant culture it is written in, since a decimal
            // comma would split it.
            var rgba = trimedColorStr.Split(':');
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            var style = System.Globalization.NumberStyles.Float;
            UnityEngine.Color tempColor = UnityEngine.Color.white;
            if (rgba.Length == 4 && float.TryParse(rgba[0], style, invariant, out var r) && float.TryParse(rgba[1], style, invariant, out var g)
                && float.TryParse(rgba[2], style, invariant, out var b) && float.TryParse(rgba[3], style, invariant, out var a))
                tempColor = new UnityEngine.Color(r, g, b, a);
            m_Eyesight_FloorColorFav.Add(tempColor);
        }
        m_Eyesight_IsFloorTransShadow = GetPlayerPrefBool(EyesightPrefT.ES_IsFloorTransShadow.ToString(), true);

        m_Eyesight_HdriFilePath = GetPlayerPrefString(EyesightPrefT.ES_HdriFilePath.ToString(), "");
        m_Eyesight_HdriUseLightOnly = GetPlayerPrefBool(EyesightPrefT.ES_HdriUseLightOnly.ToString(), false);
        m_Eyesight_HdriRotX = GetPlayerPrefFloat(EyesightPrefT.ES_HdriRotX.ToString(), 0.0f);
        m_Eyesight_HdriRotY = GetPlayerPrefFloat(EyesightPrefT.ES_HdriRotY.ToString(), 0.0f);

        m_Eyesight_LightFollowsCamera = GetPlayerPrefBool(EyesightPrefT.ES_LightFollowsCamera.ToString(), true);

        // The stored first-slot light type is kept only if it is Building or Mechanic. Any other
        // stored value, including an HDRI type or an out-of-range number, falls back to Building.
        LightT_Eyesight value = (LightT_Eyesight)GetPlayerPrefInt(EyesightPrefT.ES_LightType.ToString(), ((int)LightT_Eyesight.Building));
        if (value == LightT_Eyesight.Building || value == LightT_Eyesight.Mechanic)
            m_Eyesight_LightType = value;
        else
            m_Eyesight_LightType = LightT_Eyesight.Building;

        m_Eyesight_LightPositionType = (LightPositionT)GetPlayerPrefInt(EyesightPrefT.ES_LightPositionType.ToString(), ((int)LightPositionT.FL));
        m_Eyesight_LightRotX = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotX.ToString(), 0.0f);
        m_Eyesight_LightRotY = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotY.ToString(), 0.0f);
        m_Eyesight_LightIntensity = GetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity.ToString(), 1.0f);

        // The "2" slot defaults come from the first slot's values. The light type default uses the
        // raw stored value before the Building/Mechanic filter, so on first run the transparent
        // slot can start with an HDRI type the floor slot rejected.
        m_Eyesight_LightType2 = (LightT_Eyesight)GetPlayerPrefInt(EyesightPrefT.ES_LightType2.ToString(), ((int)value));
        m_Eyesight_LightPositionType2 = (LightPositionT)GetPlayerPrefInt(EyesightPrefT.ES_LightPositionType2.ToString(), ((int)m_Eyesight_LightPositionType));
        m_Eyesight_LightRotX2 = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotX2.ToString(), m_Eyesight_LightRotX);
        m_Eyesight_LightRotY2 = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotY2.ToString(), m_Eyesight_LightRotY);
        m_Eyesight_LightIntensity2 = GetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity2.ToString(), m_Eyesight_LightIntensity);

        m_Eyesight_IsUseGPU = GetPlayerPrefBool(EyesightPrefT.ES_IsUseGPU.ToString(), true);
        m_Eyesight_IsShownGPUDriverUpdateNoti = GetPlayerPrefBool(EyesightPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), false);

        // Camera preset defaults to Custom, while the camera rotation, pan and zoom keys declared
        // above are never read here.
        m_Eyesight_CameraPreset = (CameraPresetT)GetPlayerPrefInt(EyesightPrefT.ES_CameraPreset.ToString(), ((int)CameraPresetT.Custom));

        m_Eyesight_IsStudLogo = GetPlayerPrefBool(EyesightPrefT.ES_IsStudLogo.ToString(), true);
        m_Eyesight_IsUVDegradetaion = GetPlayerPrefBool(EyesightPrefT.ES_IsUVDegradation.ToString(), false);
        m_Eyesight_UVDegradetaionMin = GetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMin.ToString(), 0.15f);
        m_Eyesight_UVDegradetaionMax = GetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMax.ToString(), 0.5f);
        m_Eyesight_IsScratches = GetPlayerPrefBool(EyesightPrefT.ES_IsScratches.ToString(), false);
        m_Eyesight_ScratchesMin = GetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMin.ToString(), 0.0f);
        m_Eyesight_ScratchesMax = GetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMax.ToString(), 0.3f);

        // Empty preset names mean no preset is stored. The default name Eyesight_DefaultPresetName
        // is not applied here.
        m_Eyesight_Light_PresetName = GetPlayerPrefString(EyesightPrefT.ES_Light_Preset.ToString(), "");
        m_Eyesight_Camera_PresetName = GetPlayerPrefString(EyesightPrefT.ES_Camera_Preset.ToString(), "");
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static RenderPref Instance { get { return Preferences.Instance.RenderPref; } }

    // Common Option
    #region Common Option 

    /// <summary>
    /// Gets or sets the type of the renderer.
    /// </summary>
    /// <value>The type of the renderer.</value>
    public RendererT RendererType
    {
        get { return m_RendererType; }
        set
        {
            if (m_RendererType == value)
                return;
            m_RendererType = value;
            SetPlayerPrefInt(CommonPrefT.C_RendererType.ToString(), (int)value);
        }
    }
    /// <summary>
    /// Gets a value indicating whether this instance is anim.
    /// </summary>
    /// <value><c>true</c> if this instance is anim; otherwise, <c>false</c>.</value>
    public bool IsAnim { get { return m_RendererType == RendererT.EyesightAnim; } }

    /// <summary>
    /// Gets or sets the image format.
    /// </summary>
    /// <value>The image format.</value>
    public ImageFormatT ImageFormat
    {
        get { return m_ImageFormat; }
        set
        {
            if (m_ImageFormat.Equals(value))
                return;
            m_ImageFormat = value;
            SetPlayerPrefInt(CommonPrefT.C_ImageFormat.ToString(), (int)value);
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether [should show queue done].
    /// </summary>
    /// <value><c>true</c> if [should show queue done]; otherwise, <c>false</c>.</value>
    public bool ShouldShowQueueDone
    {
        get { return m_ShouldShowQueueDone; }
        set
        {
            if (m_ShouldShowQueueDone == value)
                return;
            m_ShouldShowQueueDone = value;
            SetPlayerPrefBool(CommonPrefT.C_ShouldShowQueueDone.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the queue image save dir.
    /// </summary>
    /// <value>The queue image save dir.</value>
    public string QueueImageSaveDir
    {
        get
        {
            // An unset directory is replaced on first read by the user's document folder. This
            // goes through the setter, so that default is stored as well.
            if (string.IsNullOrEmpty(m_QueueImageSaveDir))
                QueueImageSaveDir = Studio.Application.Configuration.Path.StudioPathInfoManager.Instance.DefaultUserDocumentDirectory;
            return m_QueueImageSaveDir;

        }
        set
        {
            if (m_QueueImageSaveDir == value)
                return;
            m_QueueImageSaveDir = value;
            SetPlayerPrefString(CommonPrefT.C_QueueImageSaveDir.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is custom size.
    /// </summary>
    /// <value><c>true</c> if this instance is custom size; otherwise, <c>false</c>.</value>
    public bool IsCustomSize
    {
        get { return m_IsCustomSize; }
        set
        {
            if (m_IsCustomSize == value)
                return;
            m_IsCustomSize = value;
            SetPlayerPrefBool(CommonPrefT.C_IsCustomSize.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the width of the image.
    /// </summary>
    /// <value>The width of the image.</value>
    public int ImageWidth
    {
        get { return m_ImageWidth; }
        set
        {
            if (m_ImageWidth == value)
                return;
            m_ImageWidth = value;
            SetPlayerPrefInt(CommonPrefT.C_ImageWidth.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the height of the image.
    /// </summary>
    /// <value>The height of the image.</value>
    public int ImageHeight
    {
        get { return m_ImageHeight; }
        set
        {
            if (m_ImageHeight == value)
                return;
            m_ImageHeight = value;
            SetPlayerPrefInt(CommonPrefT.C_ImageHeight.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the width of the custom.
    /// </summary>
    /// <value>The width of the custom.</value>
    public int CustomWidth
    {
        get { return m_CustomWidth; }
        set
        {
            if (m_CustomWidth == value)
                return;
            m_CustomWidth = value;
            SetPlayerPrefInt(CommonPrefT.C_CustomWidth.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the height of the custom.
    /// </summary>
    /// <value>The height of the custom.</value>
    public int CustomHeight
    {
        get { return m_CustomHeight; }
        set
        {
            if (m_CustomHeight == value)
                return;
            m_CustomHeight = value;
            SetPlayerPrefInt(CommonPrefT.C_CustomHeight.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is portrait.
    /// </summary>
    /// <value><c>true</c> if this instance is portrait; otherwise, <c>false</c>.</value>
    public bool IsPortrait
    {
        get { return m_IsPortrait; }
        set
        {
            if (m_IsPortrait == value)
                return;
            m_IsPortrait = value;
            SetPlayerPrefBool(CommonPrefT.C_IsPortrait.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is close on render.
    /// </summary>
    /// <value><c>true</c> if this instance is close on render; otherwise, <c>false</c>.</value>
    public bool IsCloseOnRender
    {
        get { return m_IsCloseOnRender; }
        set
        {
            if (m_IsCloseOnRender == value)
                return;
            m_IsCloseOnRender = value;
            SetPlayerPrefBool(CommonPrefT.C_IsCloseOnRender.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the device occupation.
    /// </summary>
    /// <value>The device occupation.</value>
    public DeviceOccupationT DeviceOccupation
    {
        get { return m_DeviceOccupation; }
        set
        {
            if (m_DeviceOccupation == value)
                return;
            m_DeviceOccupation = value;
            SetPlayerPrefInt(CommonPrefT.C_DeviceOccupation.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Gets the process priority.
    /// </summary>
    /// <value>The process priority.</value>
    public System.Diagnostics.ProcessPriorityClass ProcessPriority { get { return ConvertDeviceOccupationToProcessPriority(DeviceOccupation); } }

    /// <summary>
    /// Gets the nice value.
    /// </summary>
    /// <value>The nice value.</value>
    public int NiceValue { get { return ConvertDeviceOccupationToNiceValue(ProcessPriority); } }

    #endregion Common Option

    // Eyesight Option
    #region Eyesight Option 

    /// <summary>
    /// Gets or sets the eyesight render quality.
    /// </summary>
    /// <value>The eyesight render quality.</value>
    public RenderQualityT Eyesight_RenderQuality
    {
        get { return m_Eyesight_RenderQuality; }
        set
        {
            if (m_Eyesight_RenderQuality == value)
                return;
            m_Eyesight_RenderQuality = value;
            SetPlayerPrefInt(EyesightPrefT.ES_RenderQuality.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight render samples custom.
    /// </summary>
    /// <value>The eyesight render samples custom.</value>
    public int Eyesight_RenderSamplesCustom
    {
        get { return m_Eyesight_RenderSamplesCustom; }
        set
        {
            if (m_Eyesight_RenderSamplesCustom == value)
                return;
            m_Eyesight_RenderSamplesCustom = value;
            SetPlayerPrefInt(EyesightPrefT.ES_RenderSamplesCustom.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the type of the eyesight background.
    /// </summary>
    /// <value>The type of the eyesight background.</value>
    public BackgroundT Eyesight_BackgroundType
    {
        get { return m_Eyesight_BackgroundType; }
        set
        {
            if (m_Eyesight_BackgroundType == value)
                return;
            m_Eyesight_BackgroundType = value;
            SetPlayerPrefInt(EyesightPrefT.ES_BackgroundType.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is floor trans shadow.
    /// </summary>
    /// <value><c>true</c> if this instance is floor trans shadow; otherwise, <c>false</c>.</value>
    public bool Eyesight_IsFloorTransShadow
    {
        get { return m_Eyesight_IsFloorTransShadow; }
        set
        {
            if (m_Eyesight_IsFloorTransShadow == value)
                return;
            m_Eyesight_IsFloorTransShadow = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsFloorTransShadow.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the color of the eyesight floor.
    /// </summary>
    /// <value>The color of the eyesight floor.</value>
    public UnityEngine.Color Eyesight_FloorColor
    {
        get { return m_Eyesight_FloorColor; }
        set
        {
            if (m_Eyesight_FloorColor == value)
                return;
            m_Eyesight_FloorColor = value;
            SetPlayerPrefColor(EyesightPrefT.ES_FloorColor.ToString(), value);
        }
    }

    /// <summary>
    /// Gets the eyesight floor color fav.
    /// </summary>
    /// <value>The eyesight floor color fav.</value>
    public System.Collections.Generic.List<UnityEngine.Color> Eyesight_FloorColorFav { get { return m_Eyesight_FloorColorFav; } }

    /// <summary>
    /// Gets or sets the eyesight HDRI file path.
    /// </summary>
    /// <value>The eyesight HDRI file path.</value>
    public string Eyesight_HdriFilePath
    {
        get { return m_Eyesight_HdriFilePath; }
        set
        {
            // Equals is called on the current field. The field starts as "" from the constructor's
            // default, not null.
            if (m_Eyesight_HdriFilePath.Equals(value))
                return;
            m_Eyesight_HdriFilePath = value;
            SetPlayerPrefString(EyesightPrefT.ES_HdriFilePath.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight hdri use light only].
    /// </summary>
    /// <value><c>true</c> if [eyesight hdri use light only]; otherwise, <c>false</c>.</value>
    public bool Eyesight_HdriUseLightOnly
    {
        get { return m_Eyesight_HdriUseLightOnly; }
        set
        {
            if (m_Eyesight_HdriUseLightOnly == value)
                return;
            m_Eyesight_HdriUseLightOnly = value;
            SetPlayerPrefBool(EyesightPrefT.ES_HdriUseLightOnly.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight HDRI rot x.
    /// </summary>
    /// <value>The eyesight HDRI rot x.</value>
    public float Eyesight_HdriRotX
    {
        get { return m_Eyesight_HdriRotX; }
        set
        {
            if (m_Eyesight_HdriRotX == value)
                return;
            m_Eyesight_HdriRotX = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotX.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight HDRI rot y.
    /// </summary>
    /// <value>The eyesight HDRI rot y.</value>
    public float Eyesight_HdriRotY
    {
        get { return m_Eyesight_HdriRotY; }
        set
        {
            if (m_Eyesight_HdriRotY == value)
                return;
            m_Eyesight_HdriRotY = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotY.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the type of the eyesight light.
    /// </summary>
    /// <value>The type of the eyesight light.</value>
    public LightT_Eyesight Eyesight_LightType
    {
        get
        {
            // The background type decides which of the two light slots is read and written.
            // FloorOnly uses the first set, Transparent uses the "2" set, so switching background
            // brings back the other slot's light type, position and intensity.
            return (m_Eyesight_BackgroundType == BackgroundT.FloorOnly) ? m_Eyesight_LightType : m_Eyesight_LightType2;
        }
        set
        {
            if (m_Eyesight_BackgroundType == BackgroundT.FloorOnly)
            {
                if (m_Eyesight_LightType == value)
                    return;
                m_Eyesight_LightType = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightType.ToString(), (int)value);
            }
            else
            {
                if (m_Eyesight_LightType2 == value)
                    return;
                m_Eyesight_LightType2 = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightType2.ToString(), (int)value);
            }
        }
    }

    /// <summary>
    /// Gets or sets the type of the eyesight light position.
    /// </summary>
    /// <value>The type of the eyesight light position.</value>
    public LightPositionT Eyesight_LightPositoinType
    {
        get { return (m_Eyesight_BackgroundType == BackgroundT.FloorOnly) ? m_Eyesight_LightPositionType : m_Eyesight_LightPositionType2; }
        set
        {
            if (m_Eyesight_BackgroundType == BackgroundT.FloorOnly)
            {
                if (m_Eyesight_LightPositionType == value)
                    return;
                m_Eyesight_LightPositionType = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType.ToString(), (int)value);
            }
            else
            {
                if (m_Eyesight_LightPositionType2 == value)
                    return;
                m_Eyesight_LightPositionType2 = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType2.ToString(), (int)value);
            }
        }
    }

    /// <summary>
    /// Gets or sets the eyesight light rot x.
    /// </summary>
    /// <value>The eyesight light rot x.</value>
    public float Eyesight_LightRotX
    {
        get { return m_Eyesight_LightRotX; }
        set
        {
            // Rotation is shared by both light slots. The setter writes the first and "2" fields
            // together, and it returns early only when both already hold the value, so a slot that
            // fell out of step is brought back into line.
            if (m_Eyesight_LightRotX == value && m_Eyesight_LightRotX2 == value)
                return;
            m_Eyesight_LightRotX = value;
            m_Eyesight_LightRotX2 = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX.ToString(), value);
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX2.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight light rot y.
    /// </summary>
    /// <value>The eyesight light rot y.</value>
    public float Eyesight_LightRotY
    {
        get { return m_Eyesight_LightRotY; }
        set
        {
            if (m_Eyesight_LightRotY == value && m_Eyesight_LightRotY2 == value)
                return;
            // Same rule as LightRotX: the rotation goes into both slots and both stored keys,
            // whatever the background type.
            m_Eyesight_LightRotY = value;
            m_Eyesight_LightRotY2 = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY.ToString(), value);
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY2.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight light follows camera].
    /// </summary>
    /// <value><c>true</c> if [eyesight light follows camera]; otherwise, <c>false</c>.</value>
    public bool Eyesight_LightFollowsCamera
    {
        get { return m_Eyesight_LightFollowsCamera; }
        set
        {
            if (m_Eyesight_LightFollowsCamera == value)
                return;
            m_Eyesight_LightFollowsCamera = value;
            SetPlayerPrefBool(EyesightPrefT.ES_LightFollowsCamera.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight light intensity.
    /// </summary>
    /// <value>The eyesight light intensity.</value>
    public float Eyesight_LightIntensity
    {
        // Intensity follows the same slot rule as LightType, so each background keeps its own
        // intensity.
        get { return (m_Eyesight_BackgroundType == BackgroundT.FloorOnly) ? m_Eyesight_LightIntensity : m_Eyesight_LightIntensity2; }
        set
        {
            if (m_Eyesight_BackgroundType == BackgroundT.FloorOnly)
            {
                if (m_Eyesight_LightIntensity == value)
                    return;
                m_Eyesight_LightIntensity = value;
                SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity.ToString(), value);
            }
            else
            {
                if (m_Eyesight_LightIntensity2 == value)
                    return;
                m_Eyesight_LightIntensity2 = value;
                SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity2.ToString(), value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight is use GPU].
    /// </summary>
    /// <value><c>true</c> if [eyesight is use GPU]; otherwise, <c>false</c>.</value>
    public bool Eyesight_IsUseGPU
    {
        get { return m_Eyesight_IsUseGPU; }
        set
        {
            if (m_Eyesight_IsUseGPU == value)
                return;
            m_Eyesight_IsUseGPU = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsUseGPU.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight is shown GPU driver update notification].
    /// </summary>
    /// <value><c>true</c> if [eyesight is shown GPU driver update notification]; otherwise, <c>false</c>.</value>
    public bool Eyesight_IsShownGPUDriverUpdateNoti
    {
        get { return m_Eyesight_IsShownGPUDriverUpdateNoti; }
        set
        {
            if (m_Eyesight_IsShownGPUDriverUpdateNoti == value)
                return;
            m_Eyesight_IsShownGPUDriverUpdateNoti = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight camera preset.
    /// </summary>
    /// <value>The eyesight camera preset.</value>
    public CameraPresetT Eyesight_CameraPreset
    {
        get { return m_Eyesight_CameraPreset; }
        set
        {
            if (m_Eyesight_CameraPreset == value)
                return;
            m_Eyesight_CameraPreset = value;
            SetPlayerPrefInt(EyesightPrefT.ES_CameraPreset.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight is stud logo].
    /// </summary>
    /// <value><c>true</c> if [eyesight is stud logo]; otherwise, <c>false</c>.</value>
    public bool Eyesight_IsStudLogo
    {
        get { return m_Eyesight_IsStudLogo; }
        set
        {
            if (m_Eyesight_IsStudLogo == value)
                return;
            m_Eyesight_IsStudLogo = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsStudLogo.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight is uv degradation].
    /// </summary>
    /// <value><c>true</c> if [eyesight is uv degradation]; otherwise, <c>false</c>.</value>
    public bool Eyesight_IsUVDegradation
    {
        get { return m_Eyesight_IsUVDegradetaion; }
        set
        {
            if (m_Eyesight_IsUVDegradetaion == value)
                return;
            m_Eyesight_IsUVDegradetaion = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsUVDegradation.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight uv degradation minimum.
    /// </summary>
    /// <value>The eyesight uv degradation minimum.</value>
    public float Eyesight_UVDegradationMin
    {
        get { return m_Eyesight_UVDegradetaionMin; }
        set
        {
            if (m_Eyesight_UVDegradetaionMin == value)
                return;
            m_Eyesight_UVDegradetaionMin = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMin.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight uv degradation maximum.
    /// </summary>
    /// <value>The eyesight uv degradation maximum.</value>
    public float Eyesight_UVDegradationMax
    {
        get { return m_Eyesight_UVDegradetaionMax; }
        set
        {
            if (m_Eyesight_UVDegradetaionMax == value)
                return;
            m_Eyesight_UVDegradetaionMax = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMax.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [eyesight is scratches].
    /// </summary>
    /// <value><c>true</c> if [eyesight is scratches]; otherwise, <c>false</c>.</value>
    public bool Eyesight_IsScratches
    {
        get { return m_Eyesight_IsScratches; }
        set
        {
            if (m_Eyesight_IsScratches == value)
                return;
            m_Eyesight_IsScratches = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsScratches.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight scratches minimum.
    /// </summary>
    /// <value>The eyesight scratches minimum.</value>
    public float Eyesight_ScratchesMin
    {
        get { return m_Eyesight_ScratchesMin; }
        set
        {
            if (m_Eyesight_ScratchesMin == value)
                return;
            m_Eyesight_ScratchesMin = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMin.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the eyesight scratches maximum.
    /// </summary>
    /// <value>The eyesight scratches maximum.</value>
    public float Eyesight_ScratchesMax
    {
        get { return m_Eyesight_ScratchesMax; }
        set
        {
            if (m_Eyesight_ScratchesMax == value)
                return;
            m_Eyesight_ScratchesMax = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMax.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the name of the eyesight light preset.
    /// </summary>
    /// <value>The name of the eyesight light preset.</value>
    public string Eyesight_Light_PresetName
    {
        get { return m_Eyesight_Light_PresetName; }
        set
        {
            if (m_Eyesight_Light_PresetName == value)
                return;
            m_Eyesight_Light_PresetName = value;
            SetPlayerPrefString(EyesightPrefT.ES_Light_Preset.ToString(), value);
        }
    }

    /// <summary>
    /// Gets or sets the name of the eyesight camera preset.
    /// </summary>
    /// <value>The name of the eyesight camera preset.</value>
    public string Eyesight_Camera_PresetName
    {
        get { return m_Eyesight_Camera_PresetName; }
        set
        {
            if (m_Eyesight_Camera_PresetName == value)
                return;
            m_Eyesight_Camera_PresetName = value;
            SetPlayerPrefString(EyesightPrefT.ES_Camera_Preset.ToString(), value);
        }
    }

    #endregion Eyesight Option

    private int m_CustomHeight;
    private int m_CustomWidth;

    private DeviceOccupationT m_DeviceOccupation;
    private BackgroundT m_Eyesight_BackgroundType;
    private string m_Eyesight_Camera_PresetName;
    private CameraPresetT m_Eyesight_CameraPreset;
    private UnityEngine.Color m_Eyesight_FloorColor;
    /// <summary>
    /// The list is created at field initialisation, so the constructor can append to it. The public
    /// getter returns this same list, and changes made through it are saved only by flush, not at
    /// once.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.Color> m_Eyesight_FloorColorFav = new System.Collections.Generic.List<UnityEngine.Color>();
    private string m_Eyesight_HdriFilePath;
    private float m_Eyesight_HdriRotX;
    private float m_Eyesight_HdriRotY;
    private bool m_Eyesight_HdriUseLightOnly;

    private bool m_Eyesight_IsFloorTransShadow;
    private bool m_Eyesight_IsScratches;
    private bool m_Eyesight_IsShownGPUDriverUpdateNoti;
    private bool m_Eyesight_IsStudLogo;
    private bool m_Eyesight_IsUseGPU;
    private bool m_Eyesight_IsUVDegradetaion;
    private string m_Eyesight_Light_PresetName;
    private bool m_Eyesight_LightFollowsCamera;
    private float m_Eyesight_LightIntensity;
    private float m_Eyesight_LightIntensity2;

    private LightPositionT m_Eyesight_LightPositionType;
    private LightPositionT m_Eyesight_LightPositionType2;
    private float m_Eyesight_LightRotX;
    private float m_Eyesight_LightRotX2;
    private float m_Eyesight_LightRotY;
    private float m_Eyesight_LightRotY2;
    private LightT_Eyesight m_Eyesight_LightType;
    private LightT_Eyesight m_Eyesight_LightType2;
    private RenderQualityT m_Eyesight_RenderQuality;
    private int m_Eyesight_RenderSamplesCustom;
    private float m_Eyesight_ScratchesMax;
    private float m_Eyesight_ScratchesMin;

    private float m_Eyesight_UVDegradetaionMax;

    private float m_Eyesight_UVDegradetaionMin;
    private ImageFormatT m_ImageFormat;
    private int m_ImageHeight;
    private int m_ImageWidth;
    private bool m_IsCloseOnRender;
    private bool m_IsCustomSize;
    private bool m_IsPortrait;
    private string m_QueueImageSaveDir;
    private RendererT m_RendererType;
    private bool m_ShouldShowQueueDone;

    /// <summary>
    /// Flushes this instance.
    /// </summary>
    public void flush()
    {
        // This rewrites every key from the in-memory fields, whether or not it changed. That
        // includes the favourite colour list, which is otherwise changed only through the methods
        // below.
        SetPlayerPrefBool(CommonPrefT.C_IsCustomSize.ToString(), m_IsCustomSize);
        SetPlayerPrefInt(CommonPrefT.C_RendererType.ToString(), (int)m_RendererType);
        SetPlayerPrefInt(CommonPrefT.C_ImageWidth.ToString(), m_ImageWidth);
        SetPlayerPrefInt(CommonPrefT.C_ImageHeight.ToString(), m_ImageHeight);
        SetPlayerPrefInt(CommonPrefT.C_CustomWidth.ToString(), m_CustomWidth);
        SetPlayerPrefInt(CommonPrefT.C_CustomHeight.ToString(), m_CustomHeight);
        SetPlayerPrefBool(CommonPrefT.C_IsPortrait.ToString(), m_IsPortrait);
        SetPlayerPrefInt(CommonPrefT.C_ImageFormat.ToString(), (int)m_ImageFormat);
        SetPlayerPrefBool(CommonPrefT.C_IsCloseOnRender.ToString(), m_IsCloseOnRender);
        SetPlayerPrefInt(CommonPrefT.C_DeviceOccupation.ToString(), (int)m_DeviceOccupation);
        SetPlayerPrefBool(CommonPrefT.C_ShouldShowQueueDone.ToString(), m_ShouldShowQueueDone);
        SetPlayerPrefString(CommonPrefT.C_QueueImageSaveDir.ToString(), m_QueueImageSaveDir);

        SetPlayerPrefInt(EyesightPrefT.ES_RenderQuality.ToString(), (int)m_Eyesight_RenderQuality);
        SetPlayerPrefInt(EyesightPrefT.ES_RenderSamplesCustom.ToString(), m_Eyesight_RenderSamplesCustom);
        SetPlayerPrefInt(EyesightPrefT.ES_BackgroundType.ToString(), ((int)m_Eyesight_BackgroundType));
        SetPlayerPrefBool(EyesightPrefT.ES_IsFloorTransShadow.ToString(), m_Eyesight_IsFloorTransShadow);
        SetPlayerPrefColor(EyesightPrefT.ES_FloorColor.ToString(), m_Eyesight_FloorColor);
        // The favourite list is serialised here, so edits made directly through the
        // Eyesight_FloorColorFav getter are stored only at this point.
        SetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), Get_Eyesight_FloorColorFavStr());

        SetPlayerPrefString(EyesightPrefT.ES_HdriFilePath.ToString(), m_Eyesight_HdriFilePath);
        SetPlayerPrefBool(EyesightPrefT.ES_HdriUseLightOnly.ToString(), m_Eyesight_HdriUseLightOnly);
        SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotX.ToString(), m_Eyesight_HdriRotX);
        SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotY.ToString(), m_Eyesight_HdriRotY);

        SetPlayerPrefInt(EyesightPrefT.ES_LightType.ToString(), ((int)m_Eyesight_LightType));
        SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType.ToString(), ((int)m_Eyesight_LightPositionType));
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX.ToString(), m_Eyesight_LightRotX);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY.ToString(), m_Eyesight_LightRotY);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity.ToString(), m_Eyesight_LightIntensity);

        SetPlayerPrefInt(EyesightPrefT.ES_LightType2.ToString(), ((int)m_Eyesight_LightType2));
        SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType2.ToString(), ((int)m_Eyesight_LightPositionType2));
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX2.ToString(), m_Eyesight_LightRotX2);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY2.ToString(), m_Eyesight_LightRotY2);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity2.ToString(), m_Eyesight_LightIntensity2);

        SetPlayerPrefBool(EyesightPrefT.ES_IsUseGPU.ToString(), m_Eyesight_IsUseGPU);
        SetPlayerPrefBool(EyesightPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), m_Eyesight_IsShownGPUDriverUpdateNoti);

        SetPlayerPrefInt(EyesightPrefT.ES_CameraPreset.ToString(), ((int)m_Eyesight_CameraPreset));

        SetPlayerPrefBool(EyesightPrefT.ES_IsStudLogo.ToString(), m_Eyesight_IsStudLogo);
        SetPlayerPrefBool(EyesightPrefT.ES_IsUVDegradation.ToString(), m_Eyesight_IsUVDegradetaion);
        SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMin.ToString(), m_Eyesight_UVDegradetaionMin);
        SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMax.ToString(), m_Eyesight_UVDegradetaionMax);
        SetPlayerPrefBool(EyesightPrefT.ES_IsScratches.ToString(), m_Eyesight_IsScratches);
        SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMin.ToString(), m_Eyesight_ScratchesMin);
        SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMax.ToString(), m_Eyesight_ScratchesMax);

        SetPlayerPrefString(EyesightPrefT.ES_Light_Preset.ToString(), m_Eyesight_Light_PresetName);
        SetPlayerPrefString(EyesightPrefT.ES_Camera_Preset.ToString(), m_Eyesight_Camera_PresetName);
    }

    /// <summary>
    /// This copies the current settings into the renderer configuration. Fields it does not assign
    /// keep their earlier values in telbevexConfig.
    /// </summary>
    public void FlushToTELBEVEXConfig(TELBEVEXRendererConfig telbevexConfig)
    {
        // IsAnim is always false here, even when RendererType is EyesightAnim.
        telbevexConfig.IsAnim = false;
        telbevexConfig.ImageFormat = ImageFormat;
        // When the custom-size flag is set, the custom size is used. Otherwise the preset size is
        // used. The portrait flag is not applied here.
        if (IsCustomSize)
        {
            telbevexConfig.ImageWidth = CustomWidth;
            telbevexConfig.ImageHeight = CustomHeight;
        }
        else
        {
            telbevexConfig.ImageWidth = ImageWidth;
            telbevexConfig.ImageHeight = ImageHeight;
        }
        // The fields are read directly rather than through the properties. The custom sample count
        // only matters when quality is Custom or unknown.
        telbevexConfig.Samples = GetNumSamples(m_Eyesight_RenderQuality, m_Eyesight_RenderSamplesCustom);

        // IsShowShadowGround is set only for a transparent background. For a floor background it
        // keeps whatever value telbevexConfig already had.
        if (Eyesight_BackgroundType == BackgroundT.FloorOnly)
        {
            telbevexConfig.IsTransBg = false;
            telbevexConfig.IsShowGround = true;
            telbevexConfig.GroundColor = Eyesight_FloorColor;
        }
        else if (Eyesight_BackgroundType == BackgroundT.Transparent)
        {
            telbevexConfig.IsTransBg = true;
            telbevexConfig.IsShowGround = false;
            telbevexConfig.IsShowShadowGround = Eyesight_IsFloorTransShadow;
        }

        {
            // Building and Mechanic use the renderer's built-in light presets. Every other light
            // type goes down the HDRI path.
            var isDefaultLight = Eyesight_LightType == LightT_Eyesight.Building || Eyesight_LightType == LightT_Eyesight.Mechanic;
            telbevexConfig.IsUsingDefaultLight = isDefaultLight;
            telbevexConfig.LightType = Eyesight_LightType;

            if (isDefaultLight)
            {
                if (Eyesight_LightType == LightT_Eyesight.Building)
                {
                    // The preset is picked from the combination of light type and position. A
                    // position outside the four cases leaves DefaultLightPreset as it was in
                    // telbevexConfig.
                    switch (Eyesight_LightPositoinType)
                    {
                        case LightPositionT.FL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FL; break;
                        case LightPositionT.FR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FR; break;
                        case LightPositionT.RL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RL; break;
                        case LightPositionT.RR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RR; break;
                    }
                }
                else if (Eyesight_LightType == LightT_Eyesight.Mechanic)
                {
                    switch (Eyesight_LightPositoinType)
                    {
                        case LightPositionT.FL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FL; break;
                        case LightPositionT.FR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FR; break;
                        case LightPositionT.RL: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RL; break;
                        case LightPositionT.RR: telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RR; break;
                    }
                }

                telbevexConfig.LightRotX = Eyesight_LightRotX;
                telbevexConfig.LightRotY = Eyesight_LightRotY;
                telbevexConfig.LightFollowsCamera = Eyesight_LightFollowsCamera;
                telbevexConfig.LightIntensity = Eyesight_LightIntensity;
            }
            else
            {
                // The HDRI branch switches the background to transparent whatever the background
                // type chose above, so for Asteroid, Dawn and Piazza lighting the floor-only
                // settings end with IsTransBg true while IsShowGround stays as set above.
                telbevexConfig.IsTransBg = true;
                telbevexConfig.LightRotX = Eyesight_LightRotX;
                telbevexConfig.LightRotY = Eyesight_LightRotY;
                telbevexConfig.LightFollowsCamera = Eyesight_LightFollowsCamera;
                telbevexConfig.IsUsingHdr = true;

                // The user's HDRI file path and unscaled intensity are set first. The named types
                // below then replace them with a bundled file from the renderer's HDR folder.
                telbevexConfig.HdrName = Eyesight_HdriFilePath;
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity;

                // The renderer directory path is joined directly with "HDR/", so that path is
                // expected to end with a separator.
                string defaultHdrFileDir = Studio.Application.Configuration.Path.StudioPathBase<Studio.Application.Configuration.Path.StudioPath.PhotorealisticRendererDirectory>.Instance.Path + "HDR/";

                if (Eyesight_LightType == LightT_Eyesight.Asteroid)
                {
                    telbevexConfig.HdrName = defaultHdrFileDir + "TexturesCom_Pano029.hdr";
                    // Asteroid uses half the chosen intensity. For example, an intensity of 1.0 is
                    // sent as 0.5.
                    telbevexConfig.HdrIntensity = Eyesight_LightIntensity * 0.5f;
                }
                else if (Eyesight_LightType == LightT_Eyesight.Dawn)
                {
                    telbevexConfig.HdrName = defaultHdrFileDir + "TexturesCom_Pano040.hdr";
                    telbevexConfig.HdrIntensity = Eyesight_LightIntensity;
                }
                else if (Eyesight_LightType == LightT_Eyesight.Piazza)
                {
                    telbevexConfig.HdrName = defaultHdrFileDir + "TexturesCom_Pano029.hdr";
                    telbevexConfig.HdrIntensity = Eyesight_LightIntensity;
                }
            }
        }

        telbevexConfig.IsUsingGPU = Eyesight_IsUseGPU;

        telbevexConfig.IsUsingLegoLogoOnStud = Eyesight_IsStudLogo;

        telbevexConfig.IsEnableUVDegradation = Eyesight_IsUVDegradation;
        // Noise strength is tied to UV degradation: 0.5 when it is on and 0 when it is off. The
        // min/max ratios and noise sizes are written only when it is on, so otherwise telbevexConfig
        // keeps its earlier values.
        telbevexConfig.NoiseStrength = Eyesight_IsUVDegradation ? 0.5f : 0.0f;
        if (Eyesight_IsUVDegradation)
        {
            telbevexConfig.UV_MinColorRatio = Eyesight_UVDegradationMin;
            telbevexConfig.UV_MaxColorRatio = Eyesight_UVDegradationMax;
            telbevexConfig.NoiseSize_Sacle = 1f;
            telbevexConfig.NoiseSize_Detail = 2f;
        }
        telbevexConfig.IsEnableScratch = Eyesight_IsScratches;
        // Both small and big scratches follow the single scratches switch. Dirt in scratches is
        // always off.
        telbevexConfig.IsEnableSmallScratch = telbevexConfig.IsEnableBigScratch = Eyesight_IsScratches;
        telbevexConfig.IsEnableScratchWithDirt = false;
        // The scratch range is copied only when scratches are enabled.
        if (Eyesight_IsScratches)
        {
            telbevexConfig.MinScratch = Eyesight_ScratchesMin;
            telbevexConfig.MaxScratch = Eyesight_ScratchesMax;
        }
    }

    public void Set_Eyesight_FloorColorFav(int index, UnityEngine.Color value)
    {
        // Valid indexes are 0 to Count inclusive. An index equal to Count appends, which is how
        // Add_Eyesight_FloorColorFav works. Anything outside that range is ignored silently.
        if (index < 0 || index > m_Eyesight_FloorColorFav.Count)
            return;
        if (index < m_Eyesight_FloorColorFav.Count)
        {
            // Setting the colour an entry already has changes nothing and writes nothing.
            if (m_Eyesight_FloorColorFav[index].Equals(value))
                return;

            m_Eyesight_FloorColorFav[index] = value;
        }
        else
        {
            m_Eyesight_FloorColorFav.Add(value);
        }
        // The whole list is re-serialised and stored after every change.
        SetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), Get_Eyesight_FloorColorFavStr());
    }

    public void Remove_Eyesight_FloorColorFav(int index)
    {
        // The bounds match Set_Eyesight_FloorColorFav. An index equal to Count removes nothing,
        // but the list is still written back.
        if (index < 0 || index > m_Eyesight_FloorColorFav.Count)
            return;
        if (index < m_Eyesight_FloorColorFav.Count)
            m_Eyesight_FloorColorFav.RemoveAt(index);
        SetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), Get_Eyesight_FloorColorFavStr());
    }

    /// <summary>
    /// This appends through Set_Eyesight_FloorColorFav using index Count. A duplicate colour is
    /// appended again, because only the entry at the target index is compared.
    /// </summary>
    public void Add_Eyesight_FloorColorFav(UnityEngine.Color value)
    {
        Set_Eyesight_FloorColorFav(m_Eyesight_FloorColorFav.Count, value);
    }

    /// <summary>
    /// This builds the comma-joined form that the constructor parses. For example, two colours
    /// become "a,b" with no trailing comma, and an empty list becomes "".
    /// </summary>
    private string Get_Eyesight_FloorColorFavStr()
    {
        string result = "";
        foreach (var color in m_Eyesight_FloorColorFav)
        {
            // A comma is added only between entries, so a single colour is written without one.
            if (result.Length > 0)
                result += ",";

            result += System.FormattableString.Invariant($"{color.r}:{color.g}:{color.b}:{color.a}");
        }
        return result;
    }

    # region Image Format

    /// <summary>
    /// Images the extension.
    /// </summary>
    /// <param name="imageFormat">The image format.</param>
    /// <returns>System.String.</returns>
    public static string ImageExtension(ImageFormatT imageFormat)
    {
        // This forwards to GetFileExtension.
        return GetFileExtension(imageFormat);
    }

    /// <summary>
    /// Images the format desc.
    /// </summary>
    /// <param name="imageFormat">The image format.</param>
    /// <param name="renderer">The renderer.</param>
    /// <returns>System.String.</returns>
    public static string ImageFormatDesc(ImageFormatT imageFormat, RendererT renderer)
    {
        // This forwards to GetFileExtensionWithDesc.
        return GetFileExtensionWithDesc(imageFormat, renderer);
    }
    #endregion Image Format

    /// <summary>
    /// Gets the number samples.
    /// </summary>
    /// <param name="renderQuality">The render quality.</param>
    /// <param name="custom">The custom.</param>
    /// <returns>System.Int32.</returns>
    public static int GetNumSamples(RenderQualityT renderQuality, int custom = 256)
    {
        // Low has no case of its own, so it falls to the default and returns the custom count, the
        // same as Custom. Medium gives 128, High 256 and VeryHigh 512.
        switch (renderQuality)
        {
            case RenderQualityT.Medium: return 128;
            case RenderQualityT.High: return 256;
            case RenderQualityT.VeryHigh: return 512;
            case RenderQualityT.Custom:
            default:
                return custom;
        }
    }

    /// <summary>
    /// Gets the file extension.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>System.String.</returns>
    public static string GetFileExtension(ImageFormatT type)
    {
        // Both PNG bit depths share ".png". An unknown value also gives ".png".
        switch (type)
        {
            case ImageFormatT.PNG_8_BIT_RGBA:
            case ImageFormatT.PNG_16_BIT_RGBA:
                return ".png";
            case ImageFormatT.JPG:
                return ".jpg";
            case ImageFormatT.BMP:
                return ".bmp";
            case ImageFormatT.GIF:
                return ".gif";
            case ImageFormatT.MP4:
                return ".mp4";
            case ImageFormatT.MOV:
                return ".mov";
        }
        return ".png";
    }

    /// <summary>
    /// Gets the file extension with desc.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="rendererType">The renderer type.</param>
    /// <returns>System.String.</returns>
    public static string GetFileExtensionWithDesc(ImageFormatT type, RendererT rendererType)
    {
        // The PNG labels depend on the renderer. The animation renderer adds "transparent
        // background", and these strings must match GetImageFormatOptionList and the prefix checks
        // in GetImageFormatFromExtensionWithDesc.
        switch (type)
        {
            case ImageFormatT.PNG_8_BIT_RGBA: if (rendererType == RendererT.Eyesight) return ".png (8bit)"; else if (rendererType == RendererT.EyesightAnim) return ".png (8bit) transparent background"; else return ".png (8bit)";
            case ImageFormatT.PNG_16_BIT_RGBA: if (rendererType == RendererT.Eyesight) return ".png (16bit)"; else if (rendererType == RendererT.EyesightAnim) return ".png (16bit) transparent background"; else return ".png (8bit)";
            case ImageFormatT.JPG: return ".jpg";
            case ImageFormatT.BMP: return ".bmp";
            case ImageFormatT.GIF: return ".gif";
            case ImageFormatT.MP4: return ".mp4";
            case ImageFormatT.MOV: return ".mov";
        }
        return ".png";
    }

    /// <summary>
    /// Gets the type of the image format from extension.
    /// </summary>
    /// <param name="ext">Theext.</param>
    /// <returns>ImageFormatT.</returns>
    public static ImageFormatT GetImageFormatFromExtension(string ext)
    {
        // The comparison ignores case. A null ext throws here. Plain ".png" always maps to 8-bit,
        // because the bit depth cannot be told from the extension.
        ext = ext.ToLower();
        if (ext.Equals(".png"))
            return ImageFormatT.PNG_8_BIT_RGBA;
        else if (ext.Equals(".jpg") || ext.Equals(".jpeg"))
            return ImageFormatT.JPG;
        else if (ext.Equals(".bmp"))
            return ImageFormatT.BMP;
        else if (ext.Equals(".gif"))
            return ImageFormatT.GIF;
        else if (ext.Equals(".mp4"))
            return ImageFormatT.MP4;
        else if (ext.Equals(".mov"))
            return ImageFormatT.MOV;

        // An unknown or empty extension gives 8-bit PNG.
        return ImageFormatT.PNG_8_BIT_RGBA;
    }

    /// <summary>
    /// Gets the type of the image format from extension with desc.
    /// </summary>
    /// <param name="ext">The ext.</param>
    /// <returns>ImageFormatT.</returns>
    public static ImageFormatT GetImageFormatFromExtensionWithDesc(string ext)
    {
        ext = ext.ToLower();
        // StartsWith lets the longer "transparent background" labels match their bit depth.
        if (ext.Equals(".png") || ext.StartsWith(".png (8bit)"))
            return ImageFormatT.PNG_8_BIT_RGBA;
        else if (ext.StartsWith(".png (16bit)"))
            return ImageFormatT.PNG_16_BIT_RGBA;
        else if (ext.Equals(".jpg"))
            return ImageFormatT.JPG;
        else if (ext.Equals(".bmp"))
            return ImageFormatT.BMP;
        else if (ext.Equals(".gif"))
            return ImageFormatT.GIF;
        else if (ext.Equals(".mp4"))
            return ImageFormatT.MP4;
        else if (ext.Equals(".mov"))
            return ImageFormatT.MOV;
        // An unrecognised label gives 8-bit PNG.
        return ImageFormatT.PNG_8_BIT_RGBA;
    }

    /// <summary>
    /// Gets the image format option list.
    /// </summary>
    /// <param name="rendererType">Type of the renderer.</param>
    /// <returns>System.Collections.Generic.List&lt;System.String&gt;.</returns>
    public static System.Collections.Generic.List<string> GetImageFormatOptionList(RendererT rendererType, bool shorten = false)
    {
        // The order of this list is the order of the options shown. Its strings must stay in step
        // with GetFileExtensionWithDesc so they can be mapped back to a format.
        System.Collections.Generic.List<string> retVal = new System.Collections.Generic.List<string>();
        if (rendererType == RendererT.Eyesight)
        {
            retVal.Add(".png (8bit)");
            retVal.Add(".png (16bit)");
            retVal.Add(".jpg");
            retVal.Add(".bmp");
        }
        else if (rendererType == RendererT.POVRay)
        {
            retVal.Add(".png (8bit)");
            retVal.Add(".jpg");
            retVal.Add(".bmp");
        }
        else // EyesightAnim
        {
            retVal.Add(".gif");
            retVal.Add(".mp4");
            retVal.Add(".mov");
            // When shorten is set, the animation labels drop "transparent background". Those
            // shorter labels still map back through the ".png (Nbit)" prefixes.
            if (shorten)
            {
                retVal.Add(".png (8bit)");
                retVal.Add(".png (16bit)");
            }
            else
            {
                retVal.Add(".png (8bit) transparent background");
                retVal.Add(".png (16bit) transparent background");
            }
        }
        return retVal;
    }
}
