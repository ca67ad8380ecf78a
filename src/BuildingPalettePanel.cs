/*
 * Sizes the building palette panel, docked on the left when IsVertical and along the bottom
 * otherwise. The panel has three states: a minimized strip, the normal size saved in
 * Preferences.LayoutInfo, or an expanded size covering most of the screen. expand and collapse set
 * mLeftWidth or mBottomHeight and call init, which writes the NGUI anchors, re-anchors the
 * children and raises onChangedPanelSize. Layout events only set a flag, which Update applies at
 * most once per frame. A tab switch after a screen-size change defers a relayout to LateUpdate.
 * Current tracks the most recently enabled instance.
 */
using System;
using Script.UI_Script.ActionPalette;
using UI_Script;
using UnityEngine;

public class BuildingPalettePanel : MonoBehaviour
{
    public static BuildingPalettePanel Current;
    public bool IsVertical = true;
    /// <summary>
    /// These defaults are replaced from Preferences in Start.
    /// </summary>
    private int mBottomHeight = 32;
    private int mLeftWidth = 2;
    private const int kMargin = 20;
    private const int kMaxPanelHeightInHorizontalStyleMargin = 100;

    private bool _isNeedToUpdateLayoutLately;
    /// <summary>
    /// Once set to true it is never reset, so every later tab activation schedules a LateUpdate
    /// relayout.
    /// </summary>
    private bool isScreenSizeChanged;
    private bool isStarted;
    private bool m_isNeedtoUpdateLayout;

    public static event Action onChangedPanelSize;

    [SerializeField]
    private UIDragResize _uiDragResize;
    public Collider resizeBarCollider;
    public Transform statusBarTrs;
    public SBTabControl TabControl;
    public GameObject TabTitle;

    /// <summary>
    /// Example: on a 1920-wide screen with a 300-wide right panel that is not minimized, the limit
    /// is 1920 - 300 - 20 = 1600. The result never drops below 0.
    /// </summary>
    private int MaxPanelWidthInVerticalStyle
    {
        get
        {
            int rightGap = Preferences.Instance.LayoutInfo.IsRightPanelMinimized
                ? 0
                : Preferences.Instance.LayoutInfo.RightWidth;
            return Mathf.Max(Screen.width - rightGap - kMargin, 0);
        }
    }

    /// <summary>
    /// Example: a screen 1080 high allows up to 980.
    /// </summary>
    private int MaxPanelHeightInHorizontalStyle
    {
        get { return Mathf.Max(Screen.height - kMaxPanelHeightInHorizontalStyleMargin, 0); }
    }

    public int LeftWidth
    {
        get { return mLeftWidth; }
    }

    public bool IsExpanding { get; private set; }

    /// <summary>
    /// Restores the saved sizes and lays out again. The resize bar stays usable only when the panel
    /// is not minimized, and search focus is dropped.
    /// </summary>
    public void collapse()
    {
        if (!IsExpanding)
        {
            return;
        }

        IsExpanding = false;

        mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
        mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;

        init();

        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            resizeBarCollider.enabled = false;
        }
        else
        {
            resizeBarCollider.enabled = true;
        }

        SearchBox.Current.setFocus(false);

        Preferences.Instance.LayoutInfo.NotifyBottomPanelExpandingStateChanged();
    }

    public void ShowInsertMode()
    {
        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            expand();
        }

        TabControl.SetActiveTab(0, true);
    }

    public void ShowReplaceMode()
    {
        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            expand();
        }

        TabControl.SetActiveTab(1, true);
    }

    public void SwitchBuildingPaletteMode()
    {
        if (TabControl.ActivedTabIndex == 0)
        {
            ShowReplaceMode();
        }
        else
        {
            ShowInsertMode();
        }
    }

    public void expand()
    {
        if (IsExpanding)
        {
            return;
        }

        IsExpanding = true;

        resizeBarCollider.enabled = true;

        // The 70% height is overwritten in horizontal mode. In vertical mode it is not used for
        // layout, but it makes mBottomHeight differ from the saved height, which OnClick relies
        // on. For example, a 1080-high screen gives 756.
        mBottomHeight = (int)(Screen.height * 0.7f);
        if (IsVertical)
        {
            mLeftWidth = MaxPanelWidthInVerticalStyle;
        }
        else
        {
            mBottomHeight = MaxPanelHeightInHorizontalStyle;
        }

        init();

        // Expanding removes all action palettes and gives the search box focus before listeners
        // are notified.
        ActionPaletteService.Instance.DestroyAllActionPalettes();

        SearchBox.Current.setFocus(true);

        Preferences.Instance.LayoutInfo.NotifyBottomPanelExpandingStateChanged();
    }

    /// <summary>
    /// Ignored while disabled, while NGUI is filtering events by tag, or while an overlay shadow
    /// panel is open.
    /// </summary>
    public void ExpandOrCollapse()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (UICamera.filterEventNotifyByTag.Count > 0 || OverlayShadowPanelRoot.Current.HasAtLeastOneOverlayShadowPanel)
        {
            return;
        }

        if (!IsExpanding)
        {
            expand();
        }
        else
        {
            collapse();
        }
    }

    /// <summary>
    /// Detects the state by comparing sizes: a height equal to the saved BottomHeight means the
    /// panel is not expanded. If 70% of the screen happened to equal the saved height, a click
    /// would try to expand again.
    /// </summary>
    private void OnClick(GameObject obj)
    {
        if (mBottomHeight == Preferences.Instance.LayoutInfo.BottomHeight)
        {
            expand();
        }
        else
        {
            collapse();
        }
    }

    /// <summary>
    /// While expanded, the expanded sizes are kept instead of being reloaded. The actual relayout
    /// waits for Update.
    /// </summary>
    private void HandleLayoutChanged()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (!IsExpanding)
        {
            mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
            mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;
        }

        UpdateResizeBarMaxSize();

        m_isNeedtoUpdateLayout = true;
    }

    /// <summary>
    /// Before Start has run, the first layout is left to Start, so enabling does not relayout
    /// early.
    /// </summary>
    private void OnEnable()
    {
        Current = this;

        if (isStarted)
        {
            HandleLayoutChanged();
        }
    }

    private void Start()
    {
        // Runs first so the resize bar limits are set before the sizes are loaded.
        HandleOnScreenSizeChanged();
        SubscribeEvents();
        mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
        mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;

        HandleLayoutChanged();
        isStarted = true;
    }

    private void SubscribeEvents()
    {
        if (_uiDragResize != null)
        {
            _uiDragResize.OnDraggedEvent += HandleResizeBarDragged;
        }

        if (TabControl != null)
        {
            TabControl.onActived += HandleTabControlActived;
        }

        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += HandleLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += HandleLayoutChanged;
        Preferences.Instance.onScreenSizeChanged += HandleOnScreenSizeChanged;
    }

    private void UnsubscribeEvents()
    {
        if (_uiDragResize != null)
        {
            _uiDragResize.OnDraggedEvent -= HandleResizeBarDragged;
        }

        if (TabControl != null)
        {
            TabControl.onActived -= HandleTabControlActived;
        }

        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= HandleLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= HandleLayoutChanged;
        Preferences.Instance.onScreenSizeChanged -= HandleOnScreenSizeChanged;
    }

    /// <summary>
    /// A drag has already set the size, so this only clears the minimized and expanded flags.
    /// </summary>
    private void HandleResizeBarDragged()
    {
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = false;
        IsExpanding = false;
    }

    private void HandleTabControlActived(int index)
    {
        if (isScreenSizeChanged)
        {
            _isNeedToUpdateLayoutLately = true;
        }
    }

    private void HandleOnScreenSizeChanged()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        isScreenSizeChanged = true;
        UpdateResizeBarMaxSize();

        onChangedPanelSize?.Invoke();
    }

    private void UpdateResizeBarMaxSize()
    {
        if (_uiDragResize != null)
        {
            if (IsVertical)
            {
                _uiDragResize.maxWidth = MaxPanelWidthInVerticalStyle;
            }
            else
            {
                _uiDragResize.maxHeight = MaxPanelHeightInHorizontalStyle;
            }
        }
    }

    private void OnDestroy()
    {
        UnsubscribeEvents();
    }

    private void Update()
    {
        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;
            init();
        }
    }

    private void LateUpdate()
    {
        if (_isNeedToUpdateLayoutLately)
        {
            _isNeedToUpdateLayoutLately = false;
            HandleLayoutChanged();
        }
    }

    /// <summary>
    /// Writes the widget's anchors for the current state. The status bar is hidden while expanded.
    /// A minimized, non-expanded panel collapses to a 6-unit strip (left -6, right 0, or bottom -6,
    /// top 0), and its tabs are hidden in vertical mode.
    /// </summary>
    private void init()
    {
        LayoutInfo layoutInfo = Preferences.Instance.LayoutInfo;
        UIWidget widget = transform.GetComponent<UIWidget>();

        if (!IsExpanding)
        {
            statusBarTrs.gameObject.SetActive(true);
        }
        else
        {
            statusBarTrs.gameObject.SetActive(false);
        }

        if (IsVertical)
        {
            if (!IsExpanding && layoutInfo.IsBuildingPalettePanelMinimized)
            {
                widget.rightAnchor.absolute = 0;
                widget.leftAnchor.absolute = -6;

                _HideSubUIsToMinimize();
            }
            else
            {
                widget.rightAnchor.absolute = mLeftWidth;
                widget.leftAnchor.absolute = 0;

                _ShowSubUIsToDeminimize();
            }
        }
        else
        {
            if (!IsExpanding && layoutInfo.IsBuildingPalettePanelMinimized)
            {
                widget.topAnchor.absolute = 0;
                widget.bottomAnchor.absolute = -6;
            }
            else
            {
                widget.topAnchor.absolute = mBottomHeight;
                widget.bottomAnchor.absolute = 0;
            }

            // In horizontal mode the right edge leaves RightWidth for the right panel, even when
            // that panel is minimized.
            widget.rightAnchor.absolute = -layoutInfo.RightWidth;
        }

        widget.UpdateAnchors();

        // Children are anchored to this widget, so each child subtree is told to re-anchor after
        // the change.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        onChangedPanelSize?.Invoke();
    }

    /// <summary>
    /// This only acts while the title is visible, so repeated calls do nothing. Tab index -1 is
    /// passed to SetActiveTab.
    /// </summary>
    private void _HideSubUIsToMinimize()
    {
        if (TabTitle != null && TabTitle.activeSelf)
        {
            TabControl?.SetActiveTab(-1, true);
            TabTitle.SetActive(false);
        }
    }

    private void _ShowSubUIsToDeminimize()
    {
        if (TabTitle != null && !TabTitle.activeSelf)
        {
            TabTitle.SetActive(true);
            TabControl?.SetActiveTab(TabControl.ActivedTabIndex, true);
        }
    }

    /// <summary>
    /// Saves the normal size to LayoutInfo after rounding an odd size down to even, for example 301
    /// to 300. While expanded nothing is saved, so the expanded size is never persisted.
    /// </summary>
    private void UpdateAnchors()
    {
        LayoutInfo layoutInfo = Preferences.Instance.LayoutInfo;
        UIWidget widget = transform.GetComponent<UIWidget>();

        if (!IsExpanding)
        {
            if (IsVertical)
            {
                if (widget.width % 2 == 1)
                {
                    widget.width -= 1;
                }

                layoutInfo.LeftWidth = widget.width;
            }
            else
            {
                if (widget.height % 2 == 1)
                {
                    widget.height -= 1;
                }

                layoutInfo.BottomHeight = widget.height;
            }
        }
    }
}
