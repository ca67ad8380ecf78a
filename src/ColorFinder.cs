/*
 * Runs a singleton color-picker panel that shows a palette filtered by a search keyword and, when
 * the filter setting is on, by the current brick selection. It reports the picked color through
 * events. All showing and hiding goes through the IsHide setter. The setter creates or disposes a
 * click-to-close overlay shadow, toggles the GameObject, and runs any layout update or tile redraw
 * that was put off while the panel was hidden. Start must call getComponents before
 * initEventHandler, because the handlers are hooked onto the scroll view it looks up. OnDestroy
 * undoes the global subscriptions and clears the static instance.
 */
using Studio.DataModel.Info;
using Studio.View;
using Studio.View.Overlay;
using UnityEngine;

public class ColorFinder : MonoBehaviour, IColorFinder
{
	/// <summary>
	/// Set by Instantiate and by Start, and cleared in OnDestroy. While it is set, Instantiate
	/// returns it instead of loading another copy.
	/// </summary>
	public static ColorFinder current;

	private ColorPaletteScrollViewPanel colorPaletteScrollView;
	/// <summary>
	/// Set when a redraw is requested while the panel is hidden; the IsHide setter consumes it on
	/// the next show.
	/// </summary>
	private bool isNeedRedrawColorTile = false;

	Transform tempTrForHide;

	public string mLastKeyword = null;
	private bool mIsHide = true;
	public bool IsHide {
		get {
			return mIsHide;
		}
		set {
			mIsHide = value;

			if (_overlayShadowRoot != null) {
				if (mIsHide) {
					_overlayShadow?.Dispose(); _overlayShadow = null;
				}
				else if (_overlayShadow == null) {
					// Puts the shadow one depth below the panel root, so it sits behind the finder
					// and catches clicks outside it.
					_overlayShadow = _overlayShadowRoot.Create(uiPanelRoot.depth-1, uiPanelRoot.tag);
					_overlayShadow.Clicked += HandleClickOnShadow;
				}
			}
			
            gameObject.SetActive(!mIsHide);

            if (isNeedUpdateLayout && !mIsHide)
            {
                isNeedUpdateLayout = false;
                updateLayout();
            }

			// A keyword left over from an earlier showing is cleared on show, and the tiles are
			// redrawn without a filter.
			if (!mIsHide && !string.IsNullOrEmpty(mLastKeyword)) {
				resetSearchKeyword();
				isNeedRedrawColorTile = true;
			}

			if (!mIsHide && isNeedRedrawColorTile == true) {
				isNeedRedrawColorTile = false;
				redrawColorTile();
			}
			
			if(!mIsHide)
				transform.Find("CP_Filter").GetComponent<CPFilter>().SetFocus(true);
			if (onShowStateChanged != null) {
				onShowStateChanged();
			}
		}
	}
    /// <summary>
    /// Starts true, so the first show applies the left anchor taken from the right panel's width.
    /// </summary>
    private bool isNeedUpdateLayout = true;

    public Transform TempTrForHide {
		get {
			return tempTrForHide;
		}
	}

	private UISprite background;
	
	[SerializeField]
	private Script.UI_Script.RightPanel.ColorPalette.ColorPaletteFilterConfig colorPaletteFilterConfig;

	public static ColorFinder Instantiate() 
	{
		if(current != null)
		{
			return current;
		}
		
		// The prefab is loaded from Resources only when no instance exists yet. Assigning current
		// here makes a second call made before Start return the same object.
		GameObject go = Instantiate(Resources.Load("ColorFinder")) as GameObject;

		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		
		return current = go.GetComponent<ColorFinder>();
	}

	public event ColorTileDelegate onColorSelected;
	public event System.Action onCheapestColorSelected;

	private void resetSearchKeyword()
	{
		transform.Find("CP_Filter").GetComponent<CPFilter>().ResetText();
		mLastKeyword = null;
	}
	
	private void OnColorSelected(ColorTile colorTile)
	{
        if (onColorSelected != null)
            onColorSelected(colorTile);
    }

	private void OnChangeSearchText(GameObject label_go)
	{
		mLastKeyword = label_go.GetComponent<UILabel>().text;
		redrawColorTile();

		if(colorPaletteScrollView != null)
		{
			colorPaletteScrollView.resetScrollBarPosition();
		}
	}

	private void OnSubmitSearchText()
	{
		// A submit picks a color only when every tile in the last search result shares one LDraw
		// code, with int.MinValue meaning none seen yet. Codes 4,4 select 4, while codes 4,1
		// return without selecting. If every group is empty, int.MinValue itself is passed on.
		if (colorPaletteScrollView.lastSearchResult.Count == 0)
			return;

		var color_code = int.MinValue;
		foreach (var v in colorPaletteScrollView.lastSearchResult)
		{
			foreach (var c in v.Value)
			{
				if (color_code == int.MinValue)
					color_code = c.LDrawColorCode;
				else if (color_code != c.LDrawColorCode)
					return;
			}
		}

		OnColorSelected(new ColorTile(color_code));
	}

	private void redrawColorTile()
	{
		// While the panel is hidden, the redraw is put off through the flag instead of drawing.
		if(!mIsHide)
		{
			if(colorPaletteScrollView != null)
			{
                updateLayout();
				colorPaletteScrollView.drawColorTile(mLastKeyword);
				colorPaletteScrollView.resetScrollBarPosition();
			}
		}
		else {
			isNeedRedrawColorTile = true;
		}
	}

	private void OnBrickSelectionChanged()
	{
		redrawColorTile();
	}

	private void updateLayout()
	{
		// Pins the panel's left edge to the negative right-panel width, then broadcasts
		// UpdateAnchors so the child widgets re-anchor.
		GetComponent<UIPanel>().leftAnchor.absolute = -Preferences.Instance.LayoutInfo.RightWidth;
		BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	private void getComponents()
	{
		colorPaletteScrollView = transform.Find("CP_Scroll View Parent").GetComponent<ColorPaletteScrollViewPanel>();

		tempTrForHide = transform.Find("TempForHide");

		background = transform.Find("Background").GetComponent<UISprite>();

		_overlayShadowRoot = UI_Script.OverlayShadowPanelRoot.Current;
	}

    void HandleOnChangedHideUnAvailableColor()
    {
        // Selection changes are followed only while the filter is on. The tiles are redrawn right
        // away in either case so they match the new setting.
        if (colorPaletteFilterConfig.IsOn)
        {
            EventDelegate.Add(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
        }
        else
        {
            EventDelegate.Remove(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
        }

        OnBrickSelectionChanged();
    }

	void HandleOnClearedSelectionManager() {
		// Clearing the selection closes the finder.
		if (IsHide == false) {
			IsHide = true; 
		}
	}

	private void initEventHandler()
	{
		transform.Find("CP_Filter").GetComponent<UIEventListener>().onSubmit += OnChangeSearchText;
		transform.Find("CP_Filter").GetComponent<CPFilter>().OnSubmit += OnSubmitSearchText;
		
		colorPaletteScrollView.onColorSelected += OnColorSelected;

		Preferences.Instance.onScreenSizeChanged += updateLayout;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateLayout;
        if (colorPaletteFilterConfig.IsOn)
        {
            EventDelegate.Add(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
        }
        colorPaletteFilterConfig.OnChanged += HandleOnChangedHideUnAvailableColor;

		EventDelegate.Add(SelectionManager.Instance.onCleared, HandleOnClearedSelectionManager);

        _colorFinderCheapestColor.onClickApply += () => { onCheapestColorSelected?.Invoke(); };
	}

	[SerializeField]
	private ColorFinder_CheapestColor _colorFinderCheapestColor;

	private Studio.View.Overlay.IOverlayShadow _overlayShadow;
	private Studio.View.Overlay.IOverlayShadowRoot _overlayShadowRoot;

	void Start()
	{
		getComponents();
		initEventHandler();

		// Going through the setter starts the panel deactivated and with no shadow.
		IsHide = true;

		current = this;

		// Windows builds use fixed top and bottom anchor offsets.
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
			transform.GetComponent<UIPanel>().topAnchor.absolute = -138;
			transform.GetComponent<UIPanel>().bottomAnchor.absolute = -434;
			transform.GetComponent<UIPanel>().UpdateAnchors();
		}
	}

	void OnDestroy()
	{
		current = null;

		Preferences.Instance.onScreenSizeChanged -= updateLayout;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateLayout;
		EventDelegate.Remove(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
        colorPaletteFilterConfig.OnChanged -= HandleOnChangedHideUnAvailableColor;
		EventDelegate.Remove(SelectionManager.Instance.onCleared, HandleOnClearedSelectionManager);
	}
	
	[SerializeField]
	private UIPanel uiPanelRoot;
	
	/// <summary>
	/// A click on the shadow outside the panel hides the finder.
	/// </summary>
	void HandleClickOnShadow(IOverlayShadow a) {
		if (IsHide) {
			return;
		}
		IsHide = true;
	}

	public delegate void VoidDelegate();
	public VoidDelegate onShowStateChanged;

	public delegate void ColorTileDelegate(ColorTile colorTile);
}
