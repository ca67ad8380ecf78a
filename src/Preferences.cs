/*
 * Application preferences that give cached access to many settings objects kept in Unity
 * PlayerPrefs, and also handle the screen size and frame rate; the constructor publishes itself as
 * the static Instance. Each settings getter builds its object once, mostly by parsing a stored
 * string and falling back to a default object if that throws. Each setter caches the object and
 * writes it back, either as its ToString text or through its flush method. LoadAll fills the cache
 * fields through the getters and then runs a one-time selection-mode migration. SaveAll writes the
 * cached objects back and so expects LoadAll to have run. Resize events and fullscreen toggles
 * reach listeners through onScreenSizeChanged.
 */
using System;
using System.Text;
using UnityEngine;
using System.Runtime.InteropServices;
using Studio.Application.Preferences;
using Studio.Application.Configuration;
using Studio.PreferencesFramework;
using Zenject;

public class Preferences : IDisposable
{
    /// <summary>
    /// Marker key whose presence records that the Translate-to-Rotate selection default has been
    /// applied.
    /// </summary>
    private const string _selectAndRotateAsDefault_2_24_7_1 = "SelectAndRotateAsDefault_2_24_7_1";
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed instance and stays
    /// null before any construction.
    /// </summary>
    public static Preferences Instance { get; private set; }

    public delegate void OnFullScreenChangedDelegate(bool boolArgument);
    public delegate void VoidDelegate();

    /// <summary>
    /// Raised on UICamera resizes and on fullscreen changes; it is null while nobody listens.
    /// </summary>
    public VoidDelegate onScreenSizeChanged;
    LayoutInfo mLayoutInfo;
    ViewportsLayoutInfo mViewportsLayoutInfo;
    Preference.RecentlyOpenedModels mRecentlyOpenedModels;
    RecentlyOpenedMosaics mRecentlyOpenedMosaics;
    BelleMexConfig mBelleMexConfig;
    ColorPalettePref mColorPalette;
    PovrayPref mPovray;
    RenderPref mRender;
    RenderPrefAnim mRenderAnim;
    SketchfabPref mSketchfab;
    BucketLibrary_FavoritePref mBucketLibraryFavoritePref;
    BucketLibrary_CustomOrderPref mBucketLibraryCustomOrderPref;
    KeyboardShortcutPreferences mKeyboardShortcutPref;
    KeyboardShortcutPreferences mInsKeyboardShortcutPref;
    InstructionMakerPref mInstructionMakerPref;
    TELBEVEXRendererConfig mTELBEVEXRendererConfig;
    NPSSurveyConfig m_NPSConfig;
    Script.Preference.ABTestConfig mAbTestConfig;
    bool m_isFullScreen;

    /// <summary>
    /// Caps the width of the resolution chosen when entering fullscreen.
    /// </summary>
    private const int k_MaxScreenWidth = 1920;
    /// <summary>
    /// Passed to the native minimum-window-size call during construction.
    /// </summary>
    private const int k_MinApplicationWidth = 1024;
    private const int k_MinApplicationHeight = 768;

    readonly SignalBus _signalBus;
    readonly IPreferenceReader _preferenceReader;
    readonly IPreferenceWriter _preferenceWriter;

    public Preferences(PriviNexConfig priviNexConfig, IPreferenceReader preferenceReader, IPreferenceWriter preferenceWriter, SignalBus signalBus, IAppearancePreferences appearancePreferences)
    {
        _preferenceReader = preferenceReader;
        _preferenceWriter = preferenceWriter;
        PriviNexConfig = priviNexConfig;
        _signalBus = signalBus;

        Appearance = appearancePreferences;

        UICamera.onScreenResize += resizeScreen;
        InitializeScreenSettings();
        // Published only after the injected dependencies and screen setup are in place.
        Instance = this;
    }

    public void LoadAll() {
        // Each assignment runs the matching getter, which parses the stored value on first use and
        // already fills this same field.
        mLayoutInfo = LayoutInfo;
        mViewportsLayoutInfo = ViewportsLayoutInfo;
        mRecentlyOpenedModels = RecentlyOpenedModels;
        mRecentlyOpenedMosaics = RecentlyOpenedMosaics;
        mBelleMexConfig = BelleMexConfig;
        mColorPalette = ColorPalette;
        // Self-assignment; PriviNexConfig is injected and not reloaded here.
        PriviNexConfig = PriviNexConfig;
        mPovray = PovrayPref;
        mRender = RenderPref;
        mRenderAnim = RenderPrefAnim;
        mSketchfab = SketchfabPref;
        mBucketLibraryFavoritePref = BucketLibrary_FavoriteConfig;
        mBucketLibraryCustomOrderPref = BucketLibrary_CustomOrderConfig;
        mKeyboardShortcutPref = KeyboardShortcutPref;
        mInsKeyboardShortcutPref = Ins_KeyboardShortcutPref;
        mInstructionMakerPref = InstructionMakerPref;
        mTELBEVEXRendererConfig = TELBEVEXRendererConfig;
        m_NPSConfig = NPSConfig;
        // Needs mBelleMexConfig, so it must run after BelleMexConfig has been loaded above.
        ConfigureSelectAndRotateAsDefault();
    }

    void ConfigureSelectAndRotateAsDefault() {
        // Runs only while the marker is absent and the mode is Translate. The marker is written
        // only when the switch is made, so a user not on Translate is checked again on each
        // LoadAll. The changed mode stays in the cached config until it is saved.
        if (_preferenceReader.Read(_selectAndRotateAsDefault_2_24_7_1) == null && mBelleMexConfig.SelectionMode == SelectionModeType.Translate)
        {
            mBelleMexConfig.SelectionMode = SelectionModeType.Rotate;
            _preferenceWriter.Write(_selectAndRotateAsDefault_2_24_7_1, true.ToString());
        }
    }

    public void SaveAll() {
        // Each setter dereferences its value, so null cache fields would throw here; LoadAll must
        // have run first.
        RecentlyOpenedModels = mRecentlyOpenedModels;
        RecentlyOpenedMosaics = mRecentlyOpenedMosaics;
        BelleMexConfig = mBelleMexConfig;
        LayoutInfo = mLayoutInfo;
        ColorPalette = mColorPalette;
        ViewportsLayoutInfo = mViewportsLayoutInfo;
        // PriviNexConfig saves itself instead of going through a setter.
        PriviNexConfig.SaveConfig();
        PovrayPref = mPovray;
        RenderPref = mRender;
        RenderPrefAnim = mRenderAnim;
        SketchfabPref = mSketchfab;
        BucketLibrary_FavoriteConfig = mBucketLibraryFavoritePref;
        BucketLibrary_CustomOrderConfig = mBucketLibraryCustomOrderPref;
        KeyboardShortcutPref = mKeyboardShortcutPref;
        Ins_KeyboardShortcutPref = mInsKeyboardShortcutPref;
        InstructionMakerPref = mInstructionMakerPref;
        TELBEVEXRendererConfig = mTELBEVEXRendererConfig;
        NPSConfig = m_NPSConfig;
    }

    public BucketLibrary_FavoritePref BucketLibrary_FavoriteConfig {
        get {
            if (mBucketLibraryFavoritePref == null) {
                try {
                    // Any exception while parsing the stored text falls back to a freshly
                    // constructed default, so the getter does not return null.
                    mBucketLibraryFavoritePref = new BucketLibrary_FavoritePref(PlayerPrefs.GetString("BucketLibraryConfig"));
                } catch {	
                    mBucketLibraryFavoritePref = new BucketLibrary_FavoritePref();
                }
            }
            return mBucketLibraryFavoritePref;
        }
        set {
            mBucketLibraryFavoritePref = value;
            // Stores the type's ToString text, which the string constructor above must be able to
            // read back.
            PlayerPrefs.SetString("BucketLibraryConfig", value.ToString());
        }
    }

    public BucketLibrary_CustomOrderPref BucketLibrary_CustomOrderConfig {
        get {
            if (mBucketLibraryCustomOrderPref == null) {
                try {
                    mBucketLibraryCustomOrderPref = new BucketLibrary_CustomOrderPref(PlayerPrefs.GetString("BucketLibraryCustomOrderConfig"));
                } catch {	
                    mBucketLibraryCustomOrderPref = new BucketLibrary_CustomOrderPref();
                }
            }
            return mBucketLibraryCustomOrderPref;
        }
        set {
            mBucketLibraryCustomOrderPref = value;
            PlayerPrefs.SetString("BucketLibraryCustomOrderConfig", value.ToString());
        }
    }

    public ColorPalettePref ColorPalette {
        get {
            if (mColorPalette == null) {
                try {
                    mColorPalette = new ColorPalettePref(PlayerPrefs.GetString("ColorPalette"));
                } catch {
                    mColorPalette = new ColorPalettePref();
                }
            }

            return mColorPalette;
        }
        set {
            mColorPalette = value;
            PlayerPrefs.SetString("ColorPalette", value.ToString());
        }
    }

    public Vector2 WindowSize {
        get {
            // Missing keys read as 0 under Unity's PlayerPrefs defaults, giving (0, 0) before any
            // size has been stored.
            return new Vector2(PlayerPrefs.GetFloat("WindowSize_Width"), PlayerPrefs.GetFloat("WindowSize_Height"));
        }
        set {
            PlayerPrefs.SetFloat("WindowSize_Width", value.x);
            PlayerPrefs.SetFloat("WindowSize_Height", value.y);
        }
    }

    public LayoutInfo LayoutInfo {
        get {
            if (mLayoutInfo == null) {
                try {
                    mLayoutInfo = new LayoutInfo(PlayerPrefs.GetString("LayoutInfo"));
                } catch {
                    mLayoutInfo = new LayoutInfo();
                }
            }

            return mLayoutInfo;
        }
        set {
            mLayoutInfo = value;
            PlayerPrefs.SetString("LayoutInfo", value.ToString());
        }
    }

    public ViewportsLayoutInfo ViewportsLayoutInfo {
        get {
            if (mViewportsLayoutInfo == null) {
                try {
                    // Stored under "ViewportLayoutInfo", which lacks the s of the property name;
                    // the getter and setter must keep using this same key.
                    mViewportsLayoutInfo = new ViewportsLayoutInfo(PlayerPrefs.GetString("ViewportLayoutInfo"));
                } catch {
                    mViewportsLayoutInfo = new ViewportsLayoutInfo();
                }
            }

            return mViewportsLayoutInfo;
        }
        set {
            mViewportsLayoutInfo = value;
            PlayerPrefs.SetString("ViewportLayoutInfo", value.ToString());
        }
    }

    public Preference.RecentlyOpenedModels RecentlyOpenedModels {
        get {
            if (mRecentlyOpenedModels == null) {
                try {
                    mRecentlyOpenedModels = new Preference.RecentlyOpenedModels(PlayerPrefs.GetString("RecentlyOpenedModels2"));
                } catch {
                    mRecentlyOpenedModels = new Preference.RecentlyOpenedModels();
                }
            }
            // Refresh runs on every read, not only on first load.
            mRecentlyOpenedModels.Refresh();
            return mRecentlyOpenedModels;
        }
        set {
            mRecentlyOpenedModels = value;
            PlayerPrefs.SetString("RecentlyOpenedModels2", value.ToString());
        }
    }

    public RecentlyOpenedMosaics RecentlyOpenedMosaics {
        get {
            if (mRecentlyOpenedMosaics == null) {
                try {
                    mRecentlyOpenedMosaics = new RecentlyOpenedMosaics(PlayerPrefs.GetString("RecentlyOpenedMosaics"));
                } catch {
                    mRecentlyOpenedMosaics = new RecentlyOpenedMosaics();
                }
            }
            mRecentlyOpenedMosaics.Refresh();
            return mRecentlyOpenedMosaics;
        }
        set {
            mRecentlyOpenedMosaics = value;
            PlayerPrefs.SetString("RecentlyOpenedMosaics", value.ToString());
        }
    }

    public IAppearancePreferences Appearance { get; private set; }

    public BelleMexConfig BelleMexConfig {
        get {
            if (mBelleMexConfig == null) {
                try {
                    // Prefers the JSON key and reads the plain "BelleMexConfig" key only when the
                    // JSON entry is empty. Saving writes only the JSON key, so the plain key is
                    // read only until the first save.
                    string jsonBelleMexConfig = PlayerPrefs.GetString("BelleMexConfig_Json");
                    if (string.IsNullOrEmpty(jsonBelleMexConfig)) {
                        jsonBelleMexConfig = PlayerPrefs.GetString("BelleMexConfig");
                    }
                    mBelleMexConfig = new BelleMexConfig(jsonBelleMexConfig);
                } catch {
                    mBelleMexConfig = new BelleMexConfig();
                }
            }

            return mBelleMexConfig;
        }
        set {
            // Goes through SaveBelleMexConfig, which may change ToolMode before storing.
            SaveBelleMexConfig(value);
        }
    }

    public PriviNexConfig PriviNexConfig { get; private set; }

    public PovrayPref PovrayPref {
        get {
            if (mPovray == null) {
                mPovray = new PovrayPref();
            }
            return mPovray;
        }
        set {
            mPovray = value;
            // These preference objects store themselves through flush instead of one ToString
            // entry.
            mPovray.flush();
        }
    }

    public RenderPref RenderPref {
        get {
            if (mRender == null) {
                mRender = new RenderPref("Render");
            }
            return mRender;
        }
        set {
            mRender = value;
            mRender.flush();
        }
    }

    public RenderPrefAnim RenderPrefAnim {
        get {
            if (mRenderAnim == null) {
                mRenderAnim = new RenderPrefAnim();
            }
            return mRenderAnim;
        }
        set {
            mRenderAnim = value;
            mRenderAnim.flush();
        }
    }

    public SketchfabPref SketchfabPref {
        get {
            if (mSketchfab == null) {
                mSketchfab = new SketchfabPref();
            }
            return mSketchfab;
        }
        set {
            mSketchfab = value;
            mSketchfab.flush();
        }
    }

    public KeyboardShortcutPreferences KeyboardShortcutPref
    {
        get
        {
            if (mKeyboardShortcutPref == null)
            {
                try
                {
                    mKeyboardShortcutPref = new KeyboardShortcutPreferences(PlayerPrefs.GetString("KeyboardShortcutPref_v2"));
                    // An UpdateDate of 0 marks an empty v2 entry, and the plain
                    // "KeyboardShortcutPref" key is then read instead. The setter writes only the
                    // v2 key, so once a v2 entry with a nonzero UpdateDate is stored, the plain
                    // key is no longer read.
                    if (mKeyboardShortcutPref.UpdateDate == 0) //Empty keyboard shortcut
                    {
                        mKeyboardShortcutPref = new KeyboardShortcutPreferences(PlayerPrefs.GetString("KeyboardShortcutPref"));
                    }
                }
                catch
                {
                    mKeyboardShortcutPref = new KeyboardShortcutPreferences();
                }
            }
            return mKeyboardShortcutPref;
        }
        set
        {
            mKeyboardShortcutPref = value;
            PlayerPrefs.SetString("KeyboardShortcutPref_v2", value.ToString());
        }
    }

    public KeyboardShortcutPreferences Ins_KeyboardShortcutPref
    {
        get
        {
            if (mInsKeyboardShortcutPref == null)
            {
                try
                {
                    // Instruction-mode shortcuts use their own key, with no fallback key.
                    mInsKeyboardShortcutPref = new KeyboardShortcutPreferences(PlayerPrefs.GetString("Ins_KeyboardShortcutPref"));
                }
                catch
                {
                    mInsKeyboardShortcutPref = new KeyboardShortcutPreferences();
                }
            }
            return mInsKeyboardShortcutPref;
        }
        set
        {
            mInsKeyboardShortcutPref = value;
            PlayerPrefs.SetString("Ins_KeyboardShortcutPref", value.ToString());
        }
    }

    public InstructionMakerPref InstructionMakerPref {
        get {
            if (mInstructionMakerPref == null) {
                mInstructionMakerPref = new InstructionMakerPref();
            }
            return mInstructionMakerPref;
        }
        set {
            mInstructionMakerPref = value;
            mInstructionMakerPref.flush();
        }
    }

    public TELBEVEXRendererConfig TELBEVEXRendererConfig
    {
        get
        {
            if (mTELBEVEXRendererConfig == null)
            {
                try
                {
                    mTELBEVEXRendererConfig = new TELBEVEXRendererConfig(PlayerPrefs.GetString("TELBEVEXRendererConfig2"));
                }
                catch
                {
                    mTELBEVEXRendererConfig = new TELBEVEXRendererConfig();
                }
            }
            return mTELBEVEXRendererConfig;
        }
        set
        {
            mTELBEVEXRendererConfig = value;
            PlayerPrefs.SetString("TELBEVEXRendererConfig2", value.ToString());
        }
    }

    public NPSSurveyConfig NPSConfig
    {
        get
        {
            if (m_NPSConfig == null)
            {
                try
                {
                    m_NPSConfig = new NPSSurveyConfig(PlayerPrefs.GetString("NPSConfig"));
                }
                catch
                {
                    // Unlike the other fallbacks, this one calls the string constructor rather
                    // than a parameterless one.
                    m_NPSConfig = new NPSSurveyConfig("");
                }
            }
            return m_NPSConfig;
        }
        set
        {
            m_NPSConfig = value;
            PlayerPrefs.SetString("NPSConfig", value.ToString());
        }
    }
    public Script.Preference.ABTestConfig ABTestConfig
    {
        get
        {
            if (mAbTestConfig == null)
            {
                try
                {
                    // LoadAll and SaveAll do not touch this setting, so it is read on first access
                    // here and written only through this setter.
                    mAbTestConfig = new Script.Preference.ABTestConfig(PlayerPrefs.GetString("ABTestConfig"));
                }
                catch
                {
                    mAbTestConfig = new Script.Preference.ABTestConfig();
                }
            }
            return mAbTestConfig;
        }
        set
        {
            mAbTestConfig = value;
            PlayerPrefs.SetString("ABTestConfig", value.ToString());
        }
    }

    public void checkFullScreen()
    {
        // m_isFullScreen holds the last seen state, so the resolution change and the notification
        // happen once per toggle rather than on every call.
        if (m_isFullScreen != Screen.fullScreen)
        {
            m_isFullScreen = Screen.fullScreen;
            if (m_isFullScreen)
            {
                // Only entering fullscreen changes the resolution; leaving it only notifies.
                Vector2Int highestFullScreenResolution = GetFullScreenResolution();
                // E.g. a display listing 1280x720, 1920x1080 and 2560x1440 gets 1920x1080, the
                // widest mode within k_MaxScreenWidth.
                Screen.SetResolution(highestFullScreenResolution.x, highestFullScreenResolution.y, FullScreenMode.MaximizedWindow);
            }

            NotifyScreenSizeChanged();
        }
    }

    public void NotifyScreenSizeChanged() {
        // An event with no subscribers does nothing.
        onScreenSizeChanged?.Invoke();
    }

    private void InitializeScreenSettings()
    {
        // Seeds the cached state so checkFullScreen reacts only to later changes.
        m_isFullScreen = Screen.fullScreen;
        setMinimumWindowSize(k_MinApplicationWidth, k_MinApplicationHeight);
    }

    /// <summary>
    /// Native function from the WindowHandler library; if the library cannot be loaded, the call
    /// throws at runtime.
    /// </summary>
    [DllImport("WindowHandler", EntryPoint = "setMinimumWindowSize")]
    extern static void setMinimumWindowSize(int width, int height);

    void resizeScreen()
    {
        NotifyScreenSizeChanged();
    }

    Vector2Int GetFullScreenResolution()
    {
        Vector2Int highestFullScreenResolution;
        highestFullScreenResolution = new Vector2Int();
        HighestSupportedScreenResolution(out highestFullScreenResolution, k_MaxScreenWidth);

        return highestFullScreenResolution;
    }
    
    void HighestSupportedScreenResolution(out Vector2Int highestResolution, int maxScreenWidth = Int32.MaxValue)
    {
        // Zeroed first, so an empty resolution list yields (0, 0).
        highestResolution = new Vector2Int();
        if (Screen.resolutions.Length == 0)
            return;
        // Scans from the last listed mode backwards and takes the first one no wider than
        // maxScreenWidth; with the default Int32.MaxValue this is simply the last entry.
        for (int i = Screen.resolutions.Length -1; i >= 0; i--)
        {
            Resolution resolution = Screen.resolutions[i];
            if (resolution.width <= maxScreenWidth)
            {
                highestResolution.x = resolution.width;
                highestResolution.y = resolution.height;
                return;
            }
        }
        // Return System Display Resolution
        highestResolution.x = Display.main.systemWidth;
        highestResolution.y = Display.main.systemHeight;

    }
    /// <summary>
    /// Used below as the 30 fps rate when UseMaxFrameRate60 is off.
    /// </summary>
    const int PositionCheckSkipNumber = 30;
    int m_positionCheckCount = 0;
    public void ConfigureTargetFrameRate(bool isFocused)
    {
        // vSync must be off for Application.targetFrameRate to take effect in Unity.
        QualitySettings.vSyncCount = 0;
        if ( Application.platform == RuntimePlatform.OSXEditor)
        {
            // In the macOS editor, focus and collaboration are ignored.
            Application.targetFrameRate = Appearance.UseMaxFrameRate60.Value ?  60 : PositionCheckSkipNumber;
            return;
        }
        // Only set targetsetFrameRate to lower value if app is not focused and CollaborationManager is not connected.
        if (isFocused == false )
        {
            // A missing CollaborationManager counts as not connected, so the rate also drops to 8
            // fps in that case.
            if (CollaborationManager.current == null || CollaborationManager.current.isConnected == false )
            {
                Application.targetFrameRate = 8;
                return;
            }
        }
        // Otherwise set max
        Application.targetFrameRate = Appearance.UseMaxFrameRate60.Value ? 60 : PositionCheckSkipNumber;
    }

    public void Dispose()
    {
    }
    private void SaveBelleMexConfig(BelleMexConfig config) {
        // Any tool mode other than Normal is stored as Select. The passed object itself is
        // changed, so the caller sees the rewritten mode too.
        if (config.ToolMode != ToolModeT.Normal) {
            config.ToolMode = ToolModeT.Select;
        }
        // Also replaces the cache, so the getter returns this object afterwards without rereading
        // storage.
        mBelleMexConfig = config;
        PlayerPrefs.SetString("BelleMexConfig_Json", mBelleMexConfig.ToString());
    }
}
