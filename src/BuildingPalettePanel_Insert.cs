/*
 * Lays out the insert tab of the building palette. It holds the current BrickPalette, loaded
 * lazily from PaletteDataBase's active palette, along with the search keyword and the
 * decorated-bricks filter button. It positions the category bar, subtitle and gallery by anchor
 * offsets. Size and category-collapse events only set a flag that Update turns into one init per
 * frame. A change of active palette drops the cached palette and raises pre and post events around
 * the relayout. The orientation follows BuildingPalettePanel.Current.
 */
using UnityEngine;

public class BuildingPalettePanel_Insert : MonoBehaviour, IBuildingPalettePanel, IBucketLibraryInstance
{
    public static BuildingPalettePanel_Insert Current;
    private BrickPalette _currentBrickPalette;
    /// <summary>
    /// Set on every enable. The next Update consumes it to relayout and refresh the palette's
    /// cached search result.
    /// </summary>
    private bool _isReEnabled;
    public UIWidget category_Widget;
    public UIWidget subTitle_Widget;
    public UIWidget galleryView_Widget;
    public UISprite collapsingCategory_Sprite;
    public Transform containerTrs;
    public SBButton m_Button_Filter;

    /// <summary>
    /// The text describes whether decorations are visible, so "Off" goes with the hide option being
    /// on.
    /// </summary>
    private const string k_TooltipDecorationsOn = "Decorated bricks: On";
    private const string k_TooltipDecorationsOff = "Decorated bricks: Off";
    [SerializeField]
    private ToolTipText _decoratedBricksTooltip;

    private bool m_isNeedtoUpdateLayout;
    /// <summary>
    /// Captured in Start before any init runs. The horizontal layout uses it to restore the
    /// category bar after vertical offsets have changed it.
    /// </summary>
    private int m_categoryBottomAnchorDefault;
    public Transform titleTrs;

    private string searchKeyword = "";

    public bool IsVertical
    {
        get { return BuildingPalettePanel.Current.IsVertical; }
    }

    public event VoidDelegate onSearchKeywordChanged;

    public event VoidDelegate onCurrentBrickPaletteChanged;

    public event VoidDelegate onPreCurrentBrickPaletteChanged;

    /// <summary>
    /// The change event fires only when the value differs, so assigning the same keyword is silent.
    /// </summary>
    public string SearchKeyword
    {
        get { return searchKeyword; }
        set
        {
            if (searchKeyword != value)
            {
                searchKeyword = value;
                if (onSearchKeywordChanged != null)
                {
                    onSearchKeywordChanged();
                }
            }
        }
    }

    public BrickPalette BrickPaletteInstance
    {
        get
        {
            // The palette is loaded on first access and its search cache is primed once with the
            // current keyword. If there is no active palette, null is returned and the next access
            // tries again.
            if (_currentBrickPalette == null)
            {
                _currentBrickPalette = PaletteDataBase.Instance.ActiveBuildingPalette;
                if (_currentBrickPalette != null)
                {
                    _currentBrickPalette.updateCachedSearchResult(SearchKeyword, false);
                }
            }

            return _currentBrickPalette;
        }
        set
        {
            // Persists the palette name, or an empty string for null, as the default. It raises no
            // events and does not refresh the search cache.
            _currentBrickPalette = value;
            Preferences.Instance.BelleMexConfig.DefaultPalette = (value == null ? "" : value.Name);
        }
    }

    private void OnLayoutChanged()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        // The collapse icon is only updated in vertical mode, and only when the child exists.
        if (IsVertical && category_Widget.transform.Find("Icon_Collapse") != null)
        {
            category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName =
                Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed ? "expand-collapsed" : "expand-down";
        }

        m_isNeedtoUpdateLayout = true;
    }
    
    /// <summary>
    /// Copies the hide-decorated preference into the button and its tooltip.
    /// </summary>
    private void updateHideDecoratedNUnavailable()
    {
        if (Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette)
        {
            m_Button_Filter.IsChecked = true;
        }
        else
        {
            m_Button_Filter.IsChecked = false;
        }
        UpdateDecoratedBricksFilterTooltip();
    }

    public void HandleHideUnavailablePartsForCurrentColor()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        updateHideDecoratedNUnavailable();
    }

    private void OnEnable()
    {
        Current = this;
        _isReEnabled = true;
    }

    private void HandleCurrentBrickPaletteChanged()
    {
        // The pre event fires before the cache is cleared, so listeners can still read the old
        // palette. Reading BrickPaletteInstance in the log line then reloads the new one and
        // primes its search cache.
        if (onPreCurrentBrickPaletteChanged != null)
        {
            onPreCurrentBrickPaletteChanged();
        }

        _currentBrickPalette = null;
        Debug.Log("HandleCurrentBrickPaletteChanged() = " + BrickPaletteInstance.Name);

        OnLayoutChanged();

        if (onCurrentBrickPaletteChanged != null)
        {
            onCurrentBrickPaletteChanged();
        }
    }

    private void Start()
    {
        // The click flips the stored preference and then mirrors it back into the button and
        // tooltip.
        EventDelegate.Add(m_Button_Filter.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
            m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
            UpdateDecoratedBricksFilterTooltip();
        });

        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += HandleHideUnavailablePartsForCurrentColor;

        m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        UpdateDecoratedBricksFilterTooltip();

        updateHideDecoratedNUnavailable();

        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;

        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleCurrentBrickPaletteChanged;
        if (collapsingCategory_Sprite != null)
        {
            collapsingCategory_Sprite.GetComponent<UIEventListener>().onClick += (obj) =>
            { Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed = !Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed; };
        }

        // Safe to read here because init only runs from the first Update, after OnLayoutChanged
        // below sets the flag.
        m_categoryBottomAnchorDefault = category_Widget.bottomAnchor.absolute;

        Current = this;

        OnLayoutChanged();
    }

    private void UpdateDecoratedBricksFilterTooltip()
    {
        if (Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette)
        {
            _decoratedBricksTooltip.Message = k_TooltipDecorationsOff;
        }
        else
        {
            _decoratedBricksTooltip.Message = k_TooltipDecorationsOn;
        }
    }

    private void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= HandleHideUnavailablePartsForCurrentColor;

        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleCurrentBrickPaletteChanged;
    }

    private void Update()
    {
        if (_isReEnabled)
        {
            _isReEnabled = false;
            OnLayoutChanged();
            BrickPaletteInstance.updateCachedSearchResult(SearchKeyword, false);
        }

        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;
            init();
        }
    }

    /// <summary>
    /// The vertical stack uses a 32 header, a 178 category panel and a 48 subtitle. Collapsed, the
    /// category bottom is -32, the subtitle spans -32 to -80 and the gallery starts at -80.
    /// Expanded, these become -210, -210 to -258, and -258. A submodel palette hides the category,
    /// so the subtitle spans 0 to -48 and the gallery starts at -48.
    /// </summary>
    private void init()
    {
        if (IsVertical)
        {
            if (BrickPaletteInstance.IsASubmodelPalette)
            {
                category_Widget.gameObject.SetActive(false);
                subTitle_Widget.topAnchor.absolute = 0;
                subTitle_Widget.bottomAnchor.absolute = -48;
                galleryView_Widget.topAnchor.absolute = -48;
            }
            else
            {
                category_Widget.gameObject.SetActive(true);
                if (Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed)
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(false);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(false);
                    category_Widget.bottomAnchor.absolute = -32;
                    subTitle_Widget.topAnchor.absolute = -32;
                    subTitle_Widget.bottomAnchor.absolute = -32 - 48;
                    galleryView_Widget.topAnchor.absolute = -32 - 48;
                }
                else
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(true);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(true);
                    category_Widget.bottomAnchor.absolute = -32 - 178;
                    subTitle_Widget.topAnchor.absolute = -32 - 178;
                    subTitle_Widget.bottomAnchor.absolute = -32 - 178 - 48;
                    galleryView_Widget.topAnchor.absolute = -32 - 178 - 48;
                }
            }
        }
        else
        {
            // In horizontal mode the gallery sits 250 to the right of the category bar, or at 0
            // for a submodel palette. The subtitle anchors are left unchanged.
            if (BrickPaletteInstance.IsASubmodelPalette)
            {
                category_Widget.gameObject.SetActive(false);
                galleryView_Widget.leftAnchor.absolute = 0;
            }
            else
            {
                category_Widget.gameObject.SetActive(true);
                category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(true);
                category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(true);
                category_Widget.bottomAnchor.absolute = m_categoryBottomAnchorDefault;
                galleryView_Widget.leftAnchor.absolute = 250;
            }
        }

        // Re-anchors every child subtree so that the new offsets take effect.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
    }
}
