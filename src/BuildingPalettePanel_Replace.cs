/*
 * Shows a brick palette inside a replace panel, lays out its category, subtitle and gallery
 * widgets for the current orientation and collapse state, and drives a filter button that hides or
 * shows decorated bricks. Layout work is deferred: preference events, enabling and palette
 * switches call OnLayoutChanged, which only raises a flag while the panel is active. The next
 * Update consumes that flag and runs init, which writes anchor offsets and then asks every child
 * subtree to update its anchors. The filter state lives in the preferences, and the button's
 * checked state and the tooltip are copied from it. The palette falls back to the injected
 * database's main palette and is initialised on first read.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Studio.PreferencesFramework;

public class BuildingPalettePanel_Replace : MonoBehaviour, IBuildingPalettePanel, IBucketLibraryInstance
{
    /// <summary>
    /// Points at the instance that was last enabled or started; it is set in OnEnable and Start and
    /// never cleared here.
    /// </summary>
    public static BuildingPalettePanel_Replace Current;
    
    private BrickPalette _currentBrickPalette;
    public UIWidget category_Widget;
    public UIWidget subTitle_Widget;
    public UIWidget galleryView_Widget;
    public UISprite collapsingCategory_Sprite;
    public Transform containerTrs;
    public GameObject EmptySelectionUI_Go;
    bool isStarted;
    public SBButton m_Button_Filter;
    [SerializeField] private ToolTipText _decoratedBricksTooltip;
    
    bool m_isNeedtoUpdateLayout = false;
    /// <summary>
    /// Holds the category widget's bottom offset as captured in Start, before init can change it;
    /// the horizontal layout restores it after a vertical layout has set it to -32 or -210.
    /// </summary>
    int m_categoryBottomAnchorDefault;

    public Transform titleTrs;
    /// <summary>
    /// The tooltip reads "Off" while the hide-decorated preference is true, so it describes whether
    /// decorated bricks are visible, not the filter itself.
    /// </summary>
    private const string k_TooltipDecorationsOn = "Decorated bricks: On";
    private const string k_TooltipDecorationsOff = "Decorated bricks: Off";

    PaletteDataBase _paletteDatabase;

    public bool IsVertical
    {
        get { return BuildingPalettePanel.Current.IsVertical; }
    }

    /// <summary>
    /// The getter needs _paletteDatabase from the injected Init if no palette has been assigned
    /// yet. The setter fires notifications only on a real change, so assigning the current palette
    /// again does nothing.
    /// </summary>
    public BrickPalette BrickPaletteInstance
    {
        get
        {
            if (_currentBrickPalette == null)
                _currentBrickPalette = _paletteDatabase.MainPalette;

            if (!_currentBrickPalette.IsPaletteReady)
                _currentBrickPalette.InitPalette();
            
            return _currentBrickPalette;
        }
        set
        {
            if (_currentBrickPalette != value)
            {
                _currentBrickPalette = value;
                NotifyCurrentBrickPaletteChanged();
            }
        }
    }

    private string searchKeyword = "";
    public event VoidDelegate onSearchKeywordChanged;
    /// <summary>
    /// Starts empty, and listeners are told only when the new value differs from the old one.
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
                    onSearchKeywordChanged();
            }
        }
    }

    public event VoidDelegate onCurrentBrickPaletteChanged;
    public event VoidDelegate onPreCurrentBrickPaletteChanged;

    /// <summary>
    /// Returns early while inactive, so a disabled panel queues nothing; once Start has run,
    /// OnEnable calls this again so changes missed while disabled still get applied.
    /// </summary>
    void OnLayoutChanged()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (IsVertical)
        {
            // The icon shows "expand-down" while the category panel is open and "expand-collapsed"
            // while it is collapsed; the horizontal layout leaves the icon as it is.
            if (!Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed)
                category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-down";
            else
                category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-collapsed";
        }

        m_isNeedtoUpdateLayout = true;
    }

    /// <summary>
    /// Copies the hide-decorated preference into the filter button's checked state and then brings
    /// the tooltip text into line with it.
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
    
    void OnEnable()
    {
        // Before Start has run, isStarted is false and OnLayoutChanged is skipped here, because
        // Start itself requests the first layout.
        Current = this;
        if (isStarted)
            OnLayoutChanged();
        BrickPaletteInstance.updateCachedSearchResult(SearchKeyword, false);
        
        // Subscribes, then runs the handler once so the empty-selection UI is right at once;
        // OnDisable removes the same handler.
        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);        
        HandleSelectedBrickChanged();
    }

    void OnDisable()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);
    }

    void HandleSelectedBrickChanged()
    {
        // The empty-selection UI is active only when nothing at all is selected.
        EmptySelectionUI_Go.SetActive(SelectionManager.Instance.SelectingCount == 0);
    }

    void Start()
    {
        // Adding Button filter funcionality
        EventDelegate.Add(this.m_Button_Filter.onClick, () => {
            // Each click flips the stored preference and then mirrors the new value into the
            // button and the tooltip, so the preference stays the single source of truth.
            Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
            this.m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
            UpdateDecoratedBricksFilterTooltip();
            return;
        });
        this.m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        UpdateDecoratedBricksFilterTooltip();
        
        updateHideDecoratedNUnavailable();
        
        // These handlers are removed in OnDestroy, not OnDisable, so they still fire while the
        // panel is disabled; the active check in OnLayoutChanged ignores them then.
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;
        
        if (collapsingCategory_Sprite != null)
        {
            // Needs a UIEventListener on the sprite; a click only flips the stored collapse state
            // and does not touch the layout directly.
            collapsingCategory_Sprite.GetComponent<UIEventListener>().onClick += obj =>
            {
                Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed = !Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed;
            };
        }

        // Must be read before any init runs, because init overwrites this offset.
        m_categoryBottomAnchorDefault = category_Widget.bottomAnchor.absolute;

        Current = this;
        OnLayoutChanged();
        isStarted = true;
    }

    /// <summary>
    /// Order is pre-change event, layout request, then post-change event; the layout itself runs
    /// only on the next Update, so post-change listeners run before the anchors move.
    /// </summary>
    void NotifyCurrentBrickPaletteChanged()
    {
        if (onPreCurrentBrickPaletteChanged != null)
            onPreCurrentBrickPaletteChanged();

        OnLayoutChanged();

        if (onCurrentBrickPaletteChanged != null)
            onCurrentBrickPaletteChanged();
    }

    void UpdateDecoratedBricksFilterTooltip()
    {
        _decoratedBricksTooltip.Message = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette
            ? k_TooltipDecorationsOff
            : k_TooltipDecorationsOn;
    }

    void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
    }

    void Update()
    {
        // The flag is cleared before init runs, so any number of requests within one frame lead to
        // a single init.
        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;

            init();
        }
    }

    /// <summary>
    /// In vertical mode the subtitle band is always 48 tall: 0 to -48 for a submodel palette with
    /// no category, -32 to -80 when the category panel is collapsed, and -210 to -258 when it is
    /// open, with the gallery starting where the subtitle ends. In horizontal mode the gallery
    /// starts 250 from the left, beside the category column, or at 0 when the category is hidden.
    /// </summary>
    void init()
    {
        if (IsVertical)
        {
            if (this.BrickPaletteInstance.IsASubmodelPalette)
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
                    subTitle_Widget.bottomAnchor.absolute = -80;

                    galleryView_Widget.topAnchor.absolute = -80;
                }
                else
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(true);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(true);
                    category_Widget.bottomAnchor.absolute = -210;
                    subTitle_Widget.topAnchor.absolute = -210;
                    subTitle_Widget.bottomAnchor.absolute = -258;

                    galleryView_Widget.topAnchor.absolute = -258;
                }
            }
        }
        else
        {
            if (this.BrickPaletteInstance.IsASubmodelPalette)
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

        for (int i = 0; i < transform.childCount; ++i)
        {
            // Runs on each child subtree, and DontRequireReceiver lets objects that lack
            // UpdateAnchors pass silently.
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Zenject calls this to supply the database that the BrickPaletteInstance getter falls back
    /// to.
    /// </summary>
    [Inject]
    public void Init(PaletteDataBase paletteDatabase)
    {
        _paletteDatabase = paletteDatabase;
    }
}
