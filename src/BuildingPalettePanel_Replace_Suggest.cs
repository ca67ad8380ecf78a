/*
 * Shows the ReplaceManager's suggested palette through the same panel interfaces as the main
 * replace panel, with only a subtitle and a gallery and no category area. Layout events,
 * palette-change events and re-enabling set a flag while the panel is active, and the next Update
 * consumes it and runs init. Palette-change notifications come from a preferences event, not from
 * a setter.
 */
using UnityEngine;
using Zenject;
using Studio.PreferencesFramework;

public class BuildingPalettePanel_Replace_Suggest : MonoBehaviour, IBuildingPalettePanel, IBucketLibraryInstance
{
    private ReplaceManager _replaceManager;

    public UIWidget subTitle_Widget;
    public UIWidget galleryView_Widget;
    private BrickPalette _currentBrickPalette;

    private bool isStarted;

    private bool m_isNeedtoUpdateLayout = false;
    
    [Inject]
    public void Init(ReplaceManager replaceManager)
    {
        _replaceManager = replaceManager;
    }

    public bool IsVertical
    {
        get { return BuildingPalettePanel.Current.IsVertical; }
    }

    /// <summary>
    /// Always returns whatever ReplaceManager currently suggests; the setter ignores assignments,
    /// so listeners learn of palette changes only through HandleCurrentBrickPaletteChanged.
    /// </summary>
    public BrickPalette BrickPaletteInstance
    {
        get { return _replaceManager.Suggested; }
        set {  }
    }

    private string searchKeyword = "";
    public event VoidDelegate onSearchKeywordChanged;
    public string SearchKeyword
    {
        get { return searchKeyword; }
        set
        {
            if(searchKeyword != value)
            {
                searchKeyword = value;
                if(onSearchKeywordChanged != null)
                    onSearchKeywordChanged();
            }
        }
    }

    public event VoidDelegate onCurrentBrickPaletteChanged;
    public event VoidDelegate onPreCurrentBrickPaletteChanged;

    /// <summary>
    /// Ignored while inactive; OnEnable calls it again after Start has run, so a change made while
    /// disabled is laid out on the next enable.
    /// </summary>
    void OnLayoutChanged()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        m_isNeedtoUpdateLayout = true;
    }

    void OnEnable()
    {
        if (isStarted)
            OnLayoutChanged();
    }

    void Start()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;
        // The four subscriptions made here are removed in OnDestroy, so they last for the object's
        // whole lifetime, including while it is disabled.
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForReplace += HandleCurrentBrickPaletteChanged;
        
        OnLayoutChanged();
        isStarted = true;
    }

    /// <summary>
    /// Raises the pre-change event, requests a layout for the next Update, then raises the
    /// post-change event.
    /// </summary>
    void HandleCurrentBrickPaletteChanged()
    {
        if (onPreCurrentBrickPaletteChanged != null)
            onPreCurrentBrickPaletteChanged();

        OnLayoutChanged();

        if (onCurrentBrickPaletteChanged != null)
            onCurrentBrickPaletteChanged();
    }

    void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForReplace -= HandleCurrentBrickPaletteChanged;
    }

    void Update()
    {
        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;

            init();
        }
    }

    void init()
    {
        // Vertical mode puts a 48-tall subtitle at the top with the gallery below it at -48;
        // horizontal mode sets the gallery's left offset to 0, since there is no category column.
        if (IsVertical)
        {
            subTitle_Widget.topAnchor.absolute = 0;
            subTitle_Widget.bottomAnchor.absolute = -48;

            galleryView_Widget.topAnchor.absolute = -48;
        }
        else
        {
            galleryView_Widget.leftAnchor.absolute = 0;
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
    }
}
