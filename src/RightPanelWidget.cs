/*
 * Lays out the right panel, with a color palette on top and a step list filling the rest, plus a
 * resize bar whose drag width limit follows the screen and viewport layout. Preference events
 * drive it. Palette height changes and screen resizes set a flag that Update turns into one step
 * list layout pass, while right panel size changes apply the layout at once. The panel's width is
 * saved back to LayoutInfo, rounded down to an even number.
 */
using Studio.DataModel;
using UnityEngine;

public class RightPanelWidget : MonoBehaviour
{
    public static RightPanelWidget Current;

    Collider resizeBarCollider;
    UIFlow flowLayout;

    ColorPalette colorPalette;
    StepList stepList;
    CollapsableWidget stepListCollapsableWidget;
    UIWidget uiWidget_ColorPalette;
    UIWidget uiWidget_StepList;

    private void OnChildHeightChanged()
    {
        m_isNeedToAdjustStepListLayout = true;
    }

    bool m_isNeedToAdjustStepListLayout = false;
    private void adjustStepListLayout()
    {
        if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized)
            resizeBarCollider.enabled = false;
        else
            resizeBarCollider.enabled = true;

        // The step list takes the height the palette leaves and sits right below it; a panel 900
        // high with a 300 palette gives a list 600 high at y = -300.
        int expandedHeight = GetComponent<UIWidget>().height - uiWidget_ColorPalette.height;
        stepListCollapsableWidget.ChangeOriginalHeight(expandedHeight);
        uiWidget_StepList.transform.localPosition = new Vector3(0, -uiWidget_ColorPalette.height, 0);
        uiWidget_StepList.height = expandedHeight;
        // Lets the flow layouts below recompute their child sizes from the new height.
        flowLayout.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    private void onBuildingPaletteSizeChanged()
    {
        // 이 체크 루틴이 실행될 시점에는 bpp의 크기는 이미 바뀌었다.

        bool useViewport = false;
        // Any right-side viewport position counts; the break only leaves the switch, so the loop
        // keeps scanning.
        foreach (ViewportsLayoutInfo.ViewportLayoutT pos in Preferences.Instance.ViewportsLayoutInfo.Positions)
        {
            switch (pos)
            {
                case ViewportsLayoutInfo.ViewportLayoutT.Right:
                case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
                case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                    useViewport = true;
                    break;
            }
        }

        int maxWidth = -1;

        // Keeps 400 px of screen free, keeps clear of the left panel, and with a right viewport
        // stays 50 px inside the split; screen 1920, split 1200 and left width 300 give min(1520,
        // 670, 1620) = 670.
        if (useViewport)
            maxWidth = Mathf.Min(Screen.width - 400, Screen.width - Preferences.Instance.ViewportsLayoutInfo.SplitPosX - 50, Screen.width - Preferences.Instance.LayoutInfo.LeftWidth);
        else
            maxWidth = Mathf.Min(Screen.width - 400, Screen.width - Preferences.Instance.LayoutInfo.LeftWidth);

        // While the building palette expands, the limit is pinned to the current width, so the
        // panel cannot be widened.
        if (BuildingPalettePanel.Current.IsExpanding)
        {
            // 확장중일때는 이 리스너가 쓸모없다.
            maxWidth = Preferences.Instance.LayoutInfo.RightWidth;
        }

        resizeBarCollider.GetComponent<UIDragResize>().maxWidth = maxWidth;
    }

    void onScreenSizeChanged()
    {
        onBuildingPaletteSizeChanged();
        m_isNeedToAdjustStepListLayout = true;
    }

    private void getChildComponents()
    {
        // transform.Find searches direct children, so the resize bar's parent is this panel, which
        // the broadcast in initLayout relies on.
        resizeBarCollider = transform.Find("resizeBar").GetComponent<Collider>();
        flowLayout = transform.Find("FlowLayout").GetComponent<UIFlow>();
        colorPalette = flowLayout.transform.Find("ColorPalette(CP)").GetComponent<ColorPalette>();
        stepList = flowLayout.transform.Find("StepList").GetComponent<StepList>();
        stepListCollapsableWidget = stepList.GetComponent<CollapsableWidget>();
        uiWidget_ColorPalette = colorPalette.GetComponent<UIWidget>();
        uiWidget_StepList = stepList.GetComponent<UIWidget>();
    }

    private void initEventHandler()
    {
        colorPalette.HeightChanged += OnChildHeightChanged;

        // initLayout is added first, so it updates this panel's anchors before
        // adjustStepListLayout reads the panel height.
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += initLayout;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += adjustStepListLayout;

        Preferences.Instance.onScreenSizeChanged += onScreenSizeChanged;
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += onBuildingPaletteSizeChanged;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged += onBuildingPaletteSizeChanged;
    }

    void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= initLayout;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= adjustStepListLayout;

        Preferences.Instance.onScreenSizeChanged -= onScreenSizeChanged;
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= onBuildingPaletteSizeChanged;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -= onBuildingPaletteSizeChanged;
    }

    void Start()
    {
        getChildComponents();
        initEventHandler();

        initLayout();
        m_isNeedToAdjustStepListLayout = true;
        // A first limit from screen width alone, refined right away by onScreenSizeChanged below.
        resizeBarCollider.GetComponent<UIDragResize>().maxWidth = Screen.width - 400;

        // 초기화할 때는 이벤트 안받고 가져오기때문에 강제로 구해준다.
        onScreenSizeChanged();
        Current = this;
    }

    void Update()
    {
        if (m_isNeedToAdjustStepListLayout)
        {
            // The flag is cleared before the layout runs, so one pass serves every request made
            // since the last frame.
            m_isNeedToAdjustStepListLayout = false;
            adjustStepListLayout();
        }
    }

    void initLayout()
    {
        LayoutInfo info = Preferences.Instance.LayoutInfo;
        UIWidget myWidget = transform.GetComponent<UIWidget>();

        if (!info.IsRightPanelMinimized)
        {
            flowLayout.gameObject.SetActive(true);
            myWidget.leftAnchor.absolute = -info.RightWidth;
            myWidget.rightAnchor.absolute = 0;
            myWidget.UpdateAnchors();

            flowLayout.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            // Minimized, the flow content is hidden and the widget keeps only the fixed offsets 0
            // and 4.
            flowLayout.gameObject.SetActive(false);
            myWidget.leftAnchor.absolute = 0;
            myWidget.rightAnchor.absolute = 4;
            myWidget.UpdateAnchors();
        }

        // Reaches this panel and all its descendants, including UpdateAnchors below, which saves
        // the new width.
        resizeBarCollider.transform.parent.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    void UpdateAnchors()
    {
        LayoutInfo info = Preferences.Instance.LayoutInfo;
        // Skipped when minimized, so the narrow width never replaces the saved expanded width.
        if (info.IsRightPanelMinimized)
            return;

        UIWidget myWidget = transform.GetComponent<UIWidget>();
        // Odd widths drop by one, so 301 becomes 300, before being saved to RightWidth.
        if (myWidget.width % 2 == 1)
            myWidget.width -= 1;

        if (!info.IsRightPanelMinimized)
            info.RightWidth = myWidget.width;
    }
}
