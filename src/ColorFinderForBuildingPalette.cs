/*
 * Shows a pop-up color picker beside a building-palette widget and reports the chosen LDraw color
 * code through ColorSelected. Instantitate creates the dialog from a prefab, parents it to the
 * overlay panel, records the anchor widget, aligns the dialog to it and sets Current. Start then
 * wires the search filter, the scroll view, the favorite and content color sections, the
 * hide-unavailable toggle and the global press, resize and key events. Picking a tile, submitting
 * a search with one matching color, pressing outside, or the M shortcut destroys the dialog. The
 * hide-unavailable toggle flips a preference, but it first loads all brick meta info behind a
 * progress box when that info is not yet loaded.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Cysharp.Threading.Tasks;

using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Info;
using Studio.DataModel.Preferences.DataTypes;

public class ColorFinderForBuildingPalette : MonoBehaviour
{
    #region Fields, Properties And Events
    /// <summary>
    /// Set to the new dialog in Instantitate and set to null in the OnDestroy of any dialog.
    /// </summary>
    public static ColorFinderForBuildingPalette Current;

    /// <summary>
    /// Raised with the chosen color code just before the dialog destroys itself, so listeners run
    /// while the dialog still exists.
    /// </summary>
    public event Action<int> ColorSelected;
    public event Action ShowStateChanged;

    public ColorPaletteScrollViewPanel colorPaletteScrollView;
    public UIEventListener eventListerner_CPFilter;
    public SBButton hideUnavailableColorCheckButton;
    public BuildingPalette_ColorPalette_ContentColors m_ContentColors;
    public BuildingPalette_ColorPalette_MyFavoriteColors m_FavoriteColors;
    /// <summary>
    /// Filter text passed to drawColorTile; it is null after resetSearchKeyword.
    /// </summary>
    public string mLastKeyword;
    /// <summary>
    /// Anchor for OnHeightChanged and OnScreenResize, which both read its corners, so it must be
    /// set before either runs.
    /// </summary>
    private UIWidget parentWidget;

    public Transform tempTrForHide;
    public Transform TempTrForHide { get { return tempTrForHide; } }

    public UIFlow uiFlow_mFlowLayout;
    #endregion

    /// 色見つけ君ボタンがクリックされた時とかにダイアログを生成する。
    public static ColorFinderForBuildingPalette Instantitate(UIWidget widget)
    {
        GameObject go_dialog = Instantiate(Resources.Load("ColorFinderForBuildingPalette")) as GameObject;

        // If no PanelForOverlay exists, the dialog stays at the scene root but is still reset to
        // unit scale and a zero local position.
        var popup = GameObject.Find("PanelForOverlay");
        if (popup != null)
        {
            go_dialog.transform.SetParent(popup.transform);
        }

        go_dialog.transform.localScale = Vector3.one;
        go_dialog.transform.localPosition = Vector3.zero;

        var colorFinder = go_dialog.GetComponent<ColorFinderForBuildingPalette>();
        colorFinder.parentWidget = widget;

        // Sizes and aligns the dialog right away, before its Start has wired any handlers.
        colorFinder.OnHeightChanged();
        Current = colorFinder;

        return colorFinder;
    }

    /// <summary>
    /// 検索キーワードをリセットする。
    /// </summary>
    private void resetSearchKeyword()
    {
        transform.Find("CP_Filter").GetComponent<CPFilter>().ResetText();
        mLastKeyword = null;
    }

    private void OnClickHideUnavailableColor()
    {
        // Only turning the mode on needs the meta info; turning it off always toggles at once.
        if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette == false)
        {
            int loadedLength, totalLength;
            // When loading is incomplete, the toggle is deferred to the async loader and this
            // click changes nothing yet.
            if (IBrickMetaInfoService.Instance.AllMetaInfoAreLoaded(out loadedLength, out totalLength) == false)
            {
                LoadAvailableBricksInfoAndSwitchHideUnavailableModeAsync().Forget();
                return;
            }
        }

        // The check button is refreshed by updateHideUnavailableColorCheckButton, which is
        // subscribed to the preference's change event, not here.
        Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette = !
            Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }

    private async UniTask LoadAvailableBricksInfoAndSwitchHideUnavailableModeAsync()
    {
        // Returns control to the click handler first, so the progress box appears on a later
        // player-loop step.
        await UniTask.Yield();

        ProgressBox.Instance(true, true, 13, null);
        await UniTask.NextFrame();

        // The same progress object is read on every frame of the loop below, so it reflects live
        // loading progress.
        BasicProgressData progressData = IBrickMetaInfoService.Instance.LoadAllMetaInfoProgressData;
        ProgressBox.current.setProgressInfo(0, (int)progressData.Total, progressData.Text);

        // Polls once per frame and stops when loading finishes, when the progress box is gone, or
        // when the user aborts.
        while (IBrickMetaInfoService.Instance.IsLoadingAllMetaInfo && ProgressBox.current != null &&
               ProgressBox.current.IsAborted == false)
        {
            ProgressBox.current.setProgressInfo((int)progressData.ProgressValue, (int)progressData.Total, progressData.Text);
            await UniTask.NextFrame();
        }

        // A closed or aborted box cancels the toggle and leaves the preference unchanged.
        if (ProgressBox.current == null || ProgressBox.current.IsAborted)
            return;

        ProgressBox.current.Complete(null);
        
        Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette = 
            !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }

    private void updateHideUnavailableColorCheckButton()
    {
        if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette == true)
        {
            hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Normal, false);
        }
    }

    #region Event Handlers
    // color finder より、「OK」もしくはソートを押した時のイベント
    private void OnColorSelected(ColorTile colorTile)
    {
        // Tile picks from every section go through the int overload, so each of them closes the
        // dialog.
        OnColorSelected(colorTile.LDrawColorCode);
    }

    /// <summary>
    /// 色選択イベントハンドラ
    /// 色を決め、自身のダイアログを閉じる。
    /// </summary>
    /// <param name="colorCode"></param>
    private void OnColorSelected(int colorCode)
    {
        ColorSelected?.Invoke(colorCode);
        Destroy(gameObject);
    }

    /// <summary>
    /// 検索キーワードを更新し、色リストを再描画する。
    /// </summary>
    /// <param name="label_go"></param>
    private void OnChangeSearchText(GameObject label_go)
    {
        mLastKeyword = label_go.GetComponent<UILabel>().text;
        redrawColorTile();

        // スクロール位置を上端に戻す
        if (colorPaletteScrollView != null)
            colorPaletteScrollView.resetScrollBarPosition();
    }

    /// <summary>
    /// 検索して出てきた一番上の色をクリックする。
    /// </summary>
    private void OnSubmitSearchText()
    {
        // With no matches, submit does nothing and the dialog stays open.
        if (colorPaletteScrollView.lastSearchResult.Count == 0)
        {
            return;
        }


        // int.MinValue marks that no color has been seen yet.
        int lastColorCode = int.MinValue;
        // Returns as soon as two different codes appear, so submit selects only when every result
        // shares one code; e.g. lists [5] and [5] select 5, but [5] and [4] select nothing.
        foreach (KeyValuePair<StudioColorFamily, List<StudioColor>> kvp in colorPaletteScrollView.lastSearchResult)
        {
            foreach (StudioColor studioColor in kvp.Value)
            {
                if (lastColorCode == int.MinValue)
                {
                    lastColorCode = studioColor.LDrawColorCode;
                }
                else
                {
                    if (lastColorCode != studioColor.LDrawColorCode)
                    {
                        return;
                    }
                }
            }
        }

        OnColorSelected(lastColorCode);
    }

    private void redrawColorTile()
    {
        // 現在の検索キーワードで色リストを再描画
        if (colorPaletteScrollView != null)
            colorPaletteScrollView.drawColorTile(mLastKeyword);

        // スクロール位置を上端に戻す
        if (colorPaletteScrollView != null)
            colorPaletteScrollView.resetScrollBarPosition();
    }

    private void OnBrickSelectionChanged()
    {
        redrawColorTile();
    }
    #endregion /Event Handlers

    #region Initialize
    private void getComponents()
    {

    }

    private void initEventHandler()
    {
        // The filter has two submit hooks: this one tries to pick a single matching color, and
        // onSubmit updates the keyword and redraws.
        eventListerner_CPFilter.GetComponent<CPFilter>().OnSubmit += OnSubmitSearchText;
        eventListerner_CPFilter.onSubmit += OnChangeSearchText;
        colorPaletteScrollView.onColorSelected += OnColorSelected;
        EventDelegate.Add(hideUnavailableColorCheckButton.onClick, OnClickHideUnavailableColor);
        m_FavoriteColors.ColorSelected += OnColorSelected;
        m_FavoriteColors.HeightChanged += OnHeightChanged;
        m_ContentColors.ColorSelected += OnColorSelected;
        m_ContentColors.HeightChanged += OnHeightChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += updateHideUnavailableColorCheckButton;
        
        // These UICamera events are static, so OnDestroy must remove them or they would call into
        // a destroyed dialog.
        UICamera.onPress += OnHandlePress;
        UICamera.onScreenResize += OnScreenResize;
    }

    private void OnHeightChanged()
    {
        UIWidget widget = GetComponent<UIWidget>();
        // Height is the fixed 270 plus both section heights; e.g. 100 and 300 give 670.
        widget.height = 270 + m_FavoriteColors.Height + m_ContentColors.Height;

        // Moves the dialog so its top-left corner (worldCorners[1]) lands on the parent's
        // top-right corner (worldCorners[2]).
        Vector3 anotherCorner = parentWidget.worldCorners[2];
        Vector3 temp = widget.transform.position + (anotherCorner - widget.worldCorners[1]);
        // Applied before the check below, so worldCorners[0] reflects the moved position.
        widget.transform.position = temp;

        // Lifts the dialog when its bottom edge falls below y = -0.99; e.g. a bottom at -1.2
        // raises it by 0.21.
        if (widget.worldCorners[ 0 ].y < -0.99f )
        {
            temp.y += -0.99f - widget.worldCorners[ 0 ].y;
        }

        widget.transform.position = temp;
        uiFlow_mFlowLayout.Reposition();
    }


    private void HandleKey(KeyCode keyCode)
    {
        // Sets the shared handled flag for every key received while the dialog exists, not only
        // for M.
        KeyboardShortCutManager.IsKeyHandled = true;

        // The text-box check keeps a typed "m" in the search filter from closing the dialog.
        if (KeyboardShortCutManager.current.GetShortcutItem(keyCode) == KeyboardShortcut.KEY_M &&
            KeyboardShortCutManager.IsFocusInTextBox() == false)
        {
            Destroy(gameObject); // Mを押したら、Close
        }
    }

    // Use this for initialization
    void Start()
    {
        getComponents();
        initEventHandler();
        updateHideUnavailableColorCheckButton();

        // Focuses the filter so typing goes straight into the search.
        eventListerner_CPFilter.GetComponent<CPFilter>().SetFocus(true);
        // Removal in OnDestroy works with a new delegate instance because delegates compare equal
        // by target and method.
        KeyboardShortCutManager.onKey += new KeyboardShortCutManager.KeyCodeDelegate(HandleKey);
    }

    void OnDestroy()
    {
        // Also closes a progress box opened by the async toggle if the dialog goes away mid-load.
        if (ProgressBox.current != null)
            ProgressBox.current.Complete(null);

        UICamera.onPress -= OnHandlePress;
        UICamera.onScreenResize -= OnScreenResize;

        // Cleared unconditionally, even if Current already refers to a newer dialog.
        Current = null;
        KeyboardShortCutManager.onKey -= new KeyboardShortCutManager.KeyCodeDelegate(HandleKey);
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= updateHideUnavailableColorCheckButton;
    }
    #endregion /Initialize

    private void OnHandlePress(GameObject obj, bool isPress)
    {
        // Acts only on release, and only when the released object's tag differs from the dialog
        // root's tag, so the dialog's own widgets need the same tag to keep it open.
        if (isPress == false)
        {
            // 周囲を抑止したら、自分を消す。
            if (obj.tag != gameObject.tag)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Repeats the anchoring in OnHeightChanged without recomputing the height or repositioning the
    /// layout.
    /// </summary>
    private void OnScreenResize()
    {
        UIWidget widget = GetComponent<UIWidget>();

        Vector3 anotherCorner = parentWidget.worldCorners[2];
        Vector3 temp = widget.transform.position + (anotherCorner - widget.worldCorners[1]);
        widget.transform.position = temp;

        if (widget.worldCorners[0].y < -0.99f)
        {
            temp.y += -0.99f - widget.worldCorners[0].y;
        }

        widget.transform.position = temp;
    }
}
