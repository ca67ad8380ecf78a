/*
 * Keeps the panel sizes and the collapsed or minimized flags of an editor layout, and raises
 * parameterless callbacks when one of them changes. Setters compare against the stored value and
 * notify only on a real change. Subscribers then re-read the size getters, which report 0 for a
 * minimized panel. The building palette sits either along the bottom or on the left, as
 * IsUseVerticalBuildingPalette chooses, so at most one of BottomHeight and LeftWidth is non-zero.
 * The state round-trips as one comma-separated line: ToString clamps the stored values to the
 * current screen and writes twelve tokens, and the string constructor reads them back by position.
 */
using System;
using Studio.Application;
using UnityEngine;



using Application = UnityEngine.Application;
using Studio.Application.Utility;






public class LayoutInfo
{
    public delegate void VoidDelegate();
    /// <summary>
    /// Raised after RightWidth or IsRightPanelMinimized changes; handlers re-read RightWidth, which
    /// is 0 while the panel is minimized.
    /// </summary>
    public VoidDelegate onChangedRightPanelSize;
    /// <summary>
    /// Raised by every change that moves or resizes the palette: BottomHeight, LeftWidth,
    /// minimizing, or a switch between bottom and left placement.
    /// </summary>
    public VoidDelegate onChangedBuildingPalettePanelSize;

    public VoidDelegate onBuildingPalettePanelExpandingStateChanged;

    /// <summary>
    /// IsUseVerticalBuildingPalette -> BuildingPaletteStyle 에 의해 panel 의 좌우 / 상하 변경 상태 알림
    /// </summary>
    public VoidDelegate onBuildingPalettePanelStyleChanged;

    public VoidDelegate onCategoryPanelCollapsingStateChanged;

    /// <summary>
    /// The full sizes stay stored while a panel is minimized, so restoring it brings back the last
    /// size. ToString clamps these raw fields, not the zeroed getter values.
    /// </summary>
    private int bottomHeight = 220;      // 하단 full 기준 height
    private int leftWidth = 230;     // 좌측 full 기준 width
    private int rightWidth = 220;        // 우측 full 기준 width


    /// <summary>
    /// Two vertical split positions for the right panel's children. ToString keeps index 1 no
    /// greater than index 0 minus 20.
    /// </summary>
    private int[] rightChildSplitPosY;
    /// <summary>
    /// Three collapse flags, one per right-panel child. ToString and the parser index 0 to 2, so an
    /// array assigned through RightChildIsCollapsed needs at least three entries.
    /// </summary>
    private bool[] rightChildIsCollapsed;

    bool mIsRightPanelMinimized = false;
    bool mIsBuildingPalettePaneleMinimized = false;

    bool m_IsUseVerticalBuildingPalette = true;

    public bool IsUseVerticalBuildingPalette
    {
        get
        {
            return m_IsUseVerticalBuildingPalette;
        }
        set
        {
            // Both events run synchronously and the style event fires first, so the size handlers
            // already see the new placement in BottomHeight and LeftWidth.
            if (m_IsUseVerticalBuildingPalette != value)
            {
                m_IsUseVerticalBuildingPalette = value;

                // notify for BuildingPalettePanel style changed
                if (onBuildingPalettePanelStyleChanged != null)
                {
                    onBuildingPalettePanelStyleChanged();
                }

                // notify for rightpanel size adjustment
                NotifyChangedBuildingPalettePanelSize();
            }
        }
    }

    public void NotifyChangedBuildingPalettePanelSize()
    {
        if (onChangedBuildingPalettePanelSize != null)
        {
            onChangedBuildingPalettePanelSize();
        }
    }

    public bool IsRightPanelMinimized
    {
        get
        {
            return mIsRightPanelMinimized;
        }
        set
        {
            if (mIsRightPanelMinimized != value)
            {
                mIsRightPanelMinimized = value;

                // notify for rightpanel size adjustment
                NotifyChangedRightPanelSize();
            }
        }
    }

    public void NotifyChangedRightPanelSize()
    {
        if (onChangedRightPanelSize != null)
        {
            onChangedRightPanelSize();
        }
    }

    public bool IsBuildingPalettePanelMinimized
    {
        get
        {
            return mIsBuildingPalettePaneleMinimized;
        }

        set
        {
            if (mIsBuildingPalettePaneleMinimized != value)
            {
                mIsBuildingPalettePaneleMinimized = value;

                NotifyChangedBuildingPalettePanelSize();

            }
        }
    }

    public int BottomHeight
    {
        get
        {
            // A vertical palette sits on the left, so the bottom strip has no height. For example,
            // with the palette not minimized and vertical true, this returns 0 while LeftWidth
            // returns its stored 230.
            if (mIsBuildingPalettePaneleMinimized || IsUseVerticalBuildingPalette)
            {
                return 0;
            }

            return bottomHeight;
        }

        set
        {
            if (bottomHeight != value)
            {
                bottomHeight = value;

                // notify for rightpanel size adjustment
                NotifyChangedBuildingPalettePanelSize();
            }
        }
    }

    public int LeftWidth
    {
        get
        {
            if (mIsBuildingPalettePaneleMinimized || !IsUseVerticalBuildingPalette)
            {
                return 0;
            }
            return leftWidth;
        }

        set
        {
            if (leftWidth != value)
            {
                leftWidth = value;

                NotifyChangedBuildingPalettePanelSize();
            }
        }
    }

    public int RightWidth
    {
        get
        {
            if (mIsRightPanelMinimized)
            {
                return 0;
            }
            return rightWidth;
        }
        set
        {
            if (rightWidth != value)
            {
                rightWidth = value;

                // notify for rightpanel size adjustment
                NotifyChangedRightPanelSize();
            }
        }
    }

    /// <summary>
    /// Returns and accepts the array itself, so a caller that edits its elements changes the layout
    /// without any notification.
    /// </summary>
    public int[] RightChildSplitPosY
    {
        get
        {
            return rightChildSplitPosY;
        }

        set
        {
            rightChildSplitPosY = value;
        }
    }

    public bool[] RightChildIsCollapsed
    {
        get
        {
            return rightChildIsCollapsed;
        }

        set
        {
            rightChildIsCollapsed = value;
        }
    }

    bool m_isCategoryPanelCollapsed = false;

    public bool IsCategoryPanelCollapsed
    {
        get
        {
            return m_isCategoryPanelCollapsed;
        }

        set
        {
            if (m_isCategoryPanelCollapsed == value) return;

            m_isCategoryPanelCollapsed = value;

            if (onCategoryPanelCollapsingStateChanged != null)
            {
                onCategoryPanelCollapsingStateChanged();
            }
        }
    }

    /// <summary>
    /// Both splits start at 200, no child is collapsed and nothing is minimized; the size fields
    /// keep their initializers of 220, 230 and 220.
    /// </summary>
    public LayoutInfo()
    {
        rightChildSplitPosY = new int[2];

        rightChildSplitPosY[0] = 200;
        rightChildSplitPosY[1] = 200;

        rightChildIsCollapsed = new bool[3];
        rightChildIsCollapsed[0] = rightChildIsCollapsed[1] = rightChildIsCollapsed[2] = false;

        mIsRightPanelMinimized = false;
        mIsBuildingPalettePaneleMinimized = false;
    }

    /// <summary>
    /// Reads the tokens in the order ToString writes them. A shorter line stops early and the
    /// remaining fields keep their defaults, and a null or empty string keeps every default.
    /// </summary>
    public LayoutInfo(string contents) : this()
    {
        if (string.IsNullOrEmpty(contents))
        {
            return;
        }

        // ToString separates tokens with a comma and a space, so most tokens start with a space,
        // which int.Parse and bool.Parse accept. A token that fails to parse throws out of this
        // constructor, since nothing here catches it.
        string[] tokens = contents.Split(',');

        if (tokens.Length > 0)
        {
            bottomHeight = int.Parse(tokens[0]);
        }

        if (tokens.Length > 1)
        {
            // Loaded widths are floored at the full defaults, so a saved right width of 150
            // becomes 220.
            rightWidth = Mathf.Max(int.Parse(tokens[1]), 220);
        }

        if (tokens.Length > 2)
        {
            rightChildSplitPosY[0] = int.Parse(tokens[2]);
        }

        if (tokens.Length > 3)
        {
            rightChildSplitPosY[1] = int.Parse(tokens[3]);
        }

        if (tokens.Length > 4)
        {
            rightChildIsCollapsed[0] = bool.Parse(tokens[4]);
        }

        if (tokens.Length > 5)
        {
            rightChildIsCollapsed[1] = bool.Parse(tokens[5]);
        }

        if (tokens.Length > 6)
        {
            rightChildIsCollapsed[2] = bool.Parse(tokens[6]);
        }

        if (tokens.Length > 7)
        {
            mIsRightPanelMinimized = bool.Parse(tokens[7]);
        }

        if (tokens.Length > 8)
        {
            mIsBuildingPalettePaneleMinimized = bool.Parse(tokens[8]);
        }

        if (tokens.Length > 9)
        {
            leftWidth = Mathf.Max(int.Parse(tokens[9]), 230);
        }

        if (tokens.Length > 10)
        {
            // These last two go through the property setters, but no handler can be attached yet
            // during construction, so no event fires.
            IsUseVerticalBuildingPalette = bool.Parse(tokens[10]);
        }

        if (tokens.Length > 11)
        {
            IsCategoryPanelCollapsed = bool.Parse(tokens[11]);
        }
    }

    /// <summary>
    /// Clamps the stored fields against the current Screen size before writing. It changes the
    /// fields themselves and raises no event.
    /// </summary>
    public override string ToString()
    {
        if (bottomHeight < 20)
        {
            bottomHeight = 20;
        }

        // The upper clamp runs after the lower one, so on a screen 210 pixels high the height ends
        // at 10, below the lower bound of 20.
        if (bottomHeight >= Screen.height - 200)
        {
            bottomHeight = Screen.height - 200;
        }

        if (rightWidth < 20)
        {
            rightWidth = 20;
        }

        if (rightWidth > Screen.width - 200)
        {
            rightWidth = Screen.width - 200;
        }

        if (leftWidth < 20)
        {
            leftWidth = 20;
        }

        if (leftWidth >= Screen.width - 200)
        {
            leftWidth = Screen.width - 200;
        }

        if (rightChildSplitPosY[1] < 20)
        {
            rightChildSplitPosY[1] = 20;
        }

        if (rightChildSplitPosY[0] > Screen.height - 30)
        {
            rightChildSplitPosY[0] = Screen.height - 30;
        }

        if (rightChildSplitPosY[0] <= 20)
        {
            rightChildSplitPosY[0] = 20;
        }

        // Runs last, after index 0 is bounded. With Screen.height 1080, splits of 1100 and 1040
        // become 1050 and 1030; if index 0 ends at 20, index 1 becomes 0.
        if (rightChildSplitPosY[1] > rightChildSplitPosY[0] - 20)
        {
            rightChildSplitPosY[1] = rightChildSplitPosY[0] - 20;
        }

        // The token order matches the string constructor: bottom height, right width, two splits,
        // three collapse flags, the right and palette minimized flags, left width, vertical
        // placement, then category collapsed.
        return bottomHeight.ToString()
            + ", " + rightWidth.ToString()
            + ", " + rightChildSplitPosY[0].ToString()
            + ", " + rightChildSplitPosY[1].ToString()

            + ", " + rightChildIsCollapsed[0].ToString()
            + ", " + rightChildIsCollapsed[1].ToString()
            + ", " + rightChildIsCollapsed[2].ToString()
            + ", " + mIsRightPanelMinimized.ToString()
            + ", " + mIsBuildingPalettePaneleMinimized.ToString()
            + ", " + leftWidth.ToString()
            + ", " + m_IsUseVerticalBuildingPalette.ToString()
            + "," + m_isCategoryPanelCollapsed.ToString()

            ;
    }

    /// <summary>
    /// No member of this class calls this method; callers raise the palette expanding event through
    /// it.
    /// </summary>
    public void NotifyBottomPanelExpandingStateChanged()
    {
        if (onBuildingPalettePanelExpandingStateChanged != null)
        {
            onBuildingPalettePanelExpandingStateChanged();
        }
    }
}
