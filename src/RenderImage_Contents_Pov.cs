/*
 * Drives a settings panel with three collapsible sections: render quality, floor color and light
 * position. Awake caches the POV-Ray preference object. OnEnable and Start copy the stored values
 * into the tab controls, the tile sprite and the popup label. Only Start attaches the listeners
 * that write user choices back to the preferences. Every floor color change, whether from the
 * transparency tab, the picker dialog or a favourite swatch, is passed out through
 * onChangeFloorColor for preview. Favourites are all children of the favourite flow except its
 * last child, and the selected one is tracked by index, with -1 meaning none.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Render Quality, Floor Color, Light
/// </summary>
public class RenderImage_Contents_Pov : MonoBehaviour
{
    public delegate void SizeDelegate(int width, int height);
    public delegate void ColorDelegate(Color color);
    /// <summary>
    /// Raised with the color to preview: at the end of every UpdateFloorColor call, on each live
    /// change in a picker dialog, on cancel with the color from before the dialog, and when a
    /// favourite swatch is selected.
    /// </summary>
    public ColorDelegate onChangeFloorColor;

    /// <summary>
    /// Cached in Awake because Awake runs before OnEnable and Start, and both of those read it
    /// through initComponenets.
    /// </summary>
    private PovrayPref povPref;

    // RenderQuality
    public CollapsableWidget m_settings_RenderQuality;
    public CollapsableWidget m_settings_FloorColor;
    public CollapsableWidget m_settings_Light;

    public UIFlow m_Flow;
    public UIScrollView m_ScrollView;
    public SBTabControl m_RenderQualityTabControl;
    public UISprite m_RenderQualityDetailShadow;
    public SBTabControl m_UseHighQualModel;
    public SBTabControl m_StudLogo;
    public SBTabControl m_ShadowQuality;
    public SBTabControl m_MaxTraceLevel;

    // Floor Color
    public SBTabControl m_FloorColorTabControl;
    public UISprite m_FloorColorTile;
    public UIFlow m_FloorColorFavFlow;
    public SBButton m_FloorColorFavAdd;
    /// <summary>
    /// Filled from the favourite flow's children in child order, so item i is the swatch that
    /// UpdateFloorColor paints with favourite color i.
    /// </summary>
    private List<GameObject> m_FloorColorFavItems = new List<GameObject>();
    /// <summary>
    /// Index of the highlighted swatch, or -1. Clicking the swatch that is already highlighted
    /// opens the picker to edit that favourite instead of selecting it.
    /// </summary>
    private int m_FloorColorFavSelectedIndex = -1;

    // Light
    public SBPopupListRoot m_LightPositionPopupRoot;

    private void Awake()
    {
        this.povPref = Preferences.Instance.PovrayPref;
    }

    private void Start()
    {
        this.initComponenets();

        // Listeners are attached only here, once. OnEnable only refreshes what the controls
        // display.
        this.initEventListener();

        this.UpdateFloorColor();
    }

    private void OnEnable()
    {
        // Runs on every activation so the controls show the current preference values whenever the
        // panel appears.
        this.initComponenets();

        this.UpdateFloorColor();
    }

    private void initComponenets()
    {
        this.UpdateRenderQuality();

        // The bound stops one short of childCount, so the flow's last child is never treated as a
        // favourite. UpdateFloorColor uses the same childCount - 1 as the favourite capacity.
        for (int i = 0; i < this.m_FloorColorFavFlow.transform.childCount - 1; i++)
        {
            GameObject go = this.m_FloorColorFavFlow.transform.GetChild(i).gameObject;
            this.m_FloorColorFavItems.Add(go);
        }
        this.UpdateFloorColor();

        // lightposition
        string lightPositionText = RenderImage_LightPositionPopup.GetStringByLightPositionType(this.povPref.LightPositionType);
        this.m_LightPositionPopupRoot.valueLabel.text = lightPositionText;
    }

    private void initEventListener()
    {
        // The tab index is cast directly to RenderQualityT. UpdateRenderQuality then re-selects
        // the detail tabs and shows the shadow sprite for every preset except Custom.
        this.m_RenderQualityTabControl.onActived += (index) =>
        {
            povPref.RenderQuality = (PovrayPref.RenderQualityT)index;
            UpdateRenderQuality();
        };

        this.m_UseHighQualModel.onActived += (index) =>
        {
            // On these two-tab toggles, tab 1 means on and tab 0 means off. This matches
            // SetActiveTab(value ? 1 : 0) in the update helpers.
            povPref.IsUseLgeo = index == 1;
        };

        this.m_StudLogo.onActived += (index) =>
        {
            povPref.IsStudLogo = index == 1;
        };

        this.m_ShadowQuality.onActived += (index) =>
        {
            // The tab index is stored as the softness value unchanged, and UpdateShadowSoftness
            // selects the tab by that same number.
            povPref.ShadowSoftness = index;
        };

        this.m_MaxTraceLevel.onActived += (index) =>
        {
            // The tab index is a step that is stored as a level through
            // ConvertMaxTraceStepToLevel. UpdateRenderQuality reads MaxTraceStep back to select
            // the tab.
            povPref.MaxTraceLevel = PovrayPref.ConvertMaxTraceStepToLevel(index);
        };

        this.m_FloorColorTabControl.onActived += (index) =>
        {
            // Tab 1 means a transparent floor. UpdateFloorColor then reports a transparent or gray
            // color instead of the stored floor color.
            povPref.IsFloorTrans = (index == 1);
            this.UpdateFloorColor();
        };


        // Opens a picker seeded with the stored floor color. Live changes are only previewed; okay
        // stores the color and tints the tile; cancel previews the earlier color again.
        this.m_FloorColorTile.GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            // Captured before the dialog opens so cancel can restore the preview after any number
            // of live changes.
            Color prevColor = RenderPref.Instance.Eyesight_FloorColor;
            ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
            dialog.onColorChange += (Color color) =>
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(color);
                }
            };
            dialog.onOkay += (Color color) =>
            {
                RenderPref.Instance.Eyesight_FloorColor = color;
                m_FloorColorTile.color = color;
            };
            dialog.onCancel += () =>
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(prevColor);
                }
            };

            // The favourite highlight is dropped as soon as the dialog opens, whatever the
            // dialog's result, because the tile may no longer match a favourite.
            if (this.m_FloorColorFavSelectedIndex != -1)
            {
                GameObject highlight = this.m_FloorColorFavItems[this.m_FloorColorFavSelectedIndex].transform.Find("Highlight").gameObject;
                highlight.SetActive(false);
            }
            this.m_FloorColorFavSelectedIndex = -1;
        };

        EventDelegate.Add(this.m_FloorColorFavAdd.onClick, () =>
        {
            Color newColor = this.m_FloorColorTile.color;
            RenderPref.Instance.Add_Eyesight_FloorColorFav(newColor);
            // The new favourite is appended, so its index is Count - 1. UpdateFloorColor then
            // highlights it and hides the add button once the capacity is reached.
            this.m_FloorColorFavSelectedIndex = RenderPref.Instance.Eyesight_FloorColorFav.Count - 1;
            this.UpdateFloorColor();
        });

        foreach (GameObject item in this.m_FloorColorFavItems)
        {
            // Assigned with = rather than +=, so this handler replaces any earlier click handler
            // on each swatch.
            item.GetComponent<UIEventListener>().onClick = OnClickFavColor;
        }

        this.m_LightPositionPopupRoot.GetComponent<RenderImage_LightPosition>().onChange += (SBMenuItem menuItem) =>
        {
            // mValue holds an enum name and is parsed ignoring case. Enum.Parse throws if the text
            // matches no LightPositionT name.
            PovrayPref.LightPositionT lightPositionType = (PovrayPref.LightPositionT)System.Enum.Parse(typeof(PovrayPref.LightPositionT), menuItem.mValue, true);
            this.povPref.LightPositionType = lightPositionType;
            string lightPositionText = RenderImage_LightPositionPopup.GetStringByLightPositionType(lightPositionType);
            this.m_LightPositionPopupRoot.valueLabel.text = lightPositionText;
        };

        // Expanding or collapsing any section changes the content height, so each finished tween
        // triggers a relayout.
        this.m_settings_RenderQuality.onFinishTween += this.handleChildCollapsableWidgetChanged;
        this.m_settings_FloorColor.onFinishTween += this.handleChildCollapsableWidgetChanged;
        this.m_settings_Light.onFinishTween += this.handleChildCollapsableWidgetChanged;
    }

    private void handleChildCollapsableWidgetChanged(bool state)
    {
        // The order matters: children are repositioned first so InvalidateBounds measures the new
        // layout, and UpdatePosition then adjusts the scroll to those bounds.
        this.m_Flow.Reposition();
        this.m_ScrollView.InvalidateBounds();
        this.m_ScrollView.UpdatePosition();
    }

    public void UpdateFloorColor()
    {
        Color colorForStatistic;
        // When the floor is transparent, the tile and swatches are left untouched. The reported
        // color is transparent black for JPG or 16-bit RGBA PNG output, and gray otherwise.
        if (povPref.IsFloorTrans)
        {
            this.m_FloorColorTabControl.SetActiveTab(1, false);
            if (RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.JPG
                || RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA)
            {
                colorForStatistic = new Color(0, 0, 0, 0);
            }
            else
            {
                colorForStatistic = Color.gray;
            }
        }
        else
        {
            this.m_FloorColorTabControl.SetActiveTab(0, false);

            // bg
            colorForStatistic = RenderPref.Instance.Eyesight_FloorColor;
            m_FloorColorTile.color = colorForStatistic;

            // favorite
            int maxFavCount = this.m_FloorColorFavFlow.transform.childCount - 1;
            List<Color> favColors = RenderPref.Instance.Eyesight_FloorColorFav;
            for (int i = 0; i < maxFavCount; i++)
            {
                Transform item = this.m_FloorColorFavFlow.transform.GetChild(i);
                // Example: with 3 favourites and a flow of 6 children, the capacity is 5. Swatches
                // 0 to 2 are shown, 3 and 4 are hidden, and the add button stays visible because 3
                // < 5.
                if (i >= favColors.Count)
                {
                    item.gameObject.SetActive(false);
                }
                else
                {
                    item.gameObject.SetActive(true);
                    UISprite colorSpr = item.Find("Color").GetComponent<UISprite>();
                    GameObject highlightGO = item.Find("Highlight").gameObject;

                    colorSpr.color = favColors[i];
                    highlightGO.SetActive((i == m_FloorColorFavSelectedIndex));
                }
            }
            this.m_FloorColorFavAdd.gameObject.SetActive(favColors.Count < maxFavCount);
            // Relayout so that hidden swatches leave no gaps in the flow.
            this.m_FloorColorFavFlow.Reposition();
        }

        if (onChangeFloorColor != null)
        {
            onChangeFloorColor(colorForStatistic);
        }
    }

    private void UpdateRenderQuality()
    {
        PovrayPref.RenderQualityT renderQuality = povPref.RenderQuality;
        this.m_RenderQualityTabControl.SetActiveTab((int)renderQuality, false);

        bool isCustom = renderQuality == PovrayPref.RenderQualityT.Custom;
        this.m_RenderQualityDetailShadow.gameObject.SetActive(!isCustom);

        this.UpdateUseHighQualModel(povPref.IsUseLgeo);
        this.UpdateShowStudLogo(povPref.IsStudLogo);
        this.UpdateShadowSoftness(povPref.ShadowSoftness);
        this.UpdateMaxTraceStep(povPref.MaxTraceStep);
    }

    private void UpdateUseHighQualModel(bool value)
    {
        // Writes the value back into the preferences. Called with the current preference, as
        // UpdateRenderQuality does, it stores the same value again.
        povPref.IsUseLgeo = value;
        this.m_UseHighQualModel.SetActiveTab(value ? 1 : 0, false);
    }

    private void UpdateShowStudLogo(bool value)
    {
        povPref.IsStudLogo = value;
        this.m_StudLogo.SetActiveTab(value ? 1 : 0, false);
    }

    private void UpdateShadowSoftness(int value)
    {
        this.m_ShadowQuality.SetActiveTab(value, false);
    }

    private void UpdateMaxTraceStep(int step)
    {
        this.m_MaxTraceLevel.SetActiveTab(step, false);
    }
    #region delegate
    /// <summary>
    /// A first click on a swatch selects it and applies its color at once. A click on the already
    /// highlighted swatch opens a picker that can overwrite that favourite.
    /// </summary>
    private void OnClickFavColor(UnityEngine.GameObject go)
    {
        // A clicked object that is not among the collected swatches gives -1 and is ignored.
        int index = this.m_FloorColorFavItems.IndexOf(go);
        if (index < 0)
        {
            return;
        }

        // Relies on swatch i showing favourite i, as set up by UpdateFloorColor.
        Color lastSelectColor = RenderPref.Instance.Eyesight_FloorColorFav[index];

        if (index == this.m_FloorColorFavSelectedIndex)
        {
            Color prevColor = lastSelectColor;
            ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
            dialog.onColorChange += (Color color) =>
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(color);
                }
            };
            // On okay, the edited color becomes both the floor color and the new value of this
            // favourite, in the preferences and on its swatch.
            dialog.onOkay += (Color color) =>
            {
                RenderPref.Instance.Eyesight_FloorColor = color;
                m_FloorColorTile.color = color;

                UISprite colorSpr = this.m_FloorColorFavItems[index].transform.Find("Color").GetComponent<UISprite>();
                colorSpr.color = color;
                RenderPref.Instance.Set_Eyesight_FloorColorFav(index, color);
            };
            dialog.onCancel += () =>
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(prevColor);
                }
            };

            // Returns so that a re-click does not run the selection code below.
            return;
        }

        // highlight
        if (m_FloorColorFavSelectedIndex != -1)
        {
            // The flow child with the same index is the same object as the item, because the items
            // were collected in child order.
            GameObject highlight = this.m_FloorColorFavFlow.transform.GetChild(m_FloorColorFavSelectedIndex).Find("Highlight").gameObject;
            highlight.SetActive(false);
        }
        m_FloorColorFavSelectedIndex = index;
        GameObject newHighlight = this.m_FloorColorFavFlow.transform.GetChild(index).Find("Highlight").gameObject;
        newHighlight.SetActive(true);

        // color tile
        RenderPref.Instance.Eyesight_FloorColor = lastSelectColor;
        m_FloorColorTile.color = lastSelectColor;

        if (onChangeFloorColor != null)
        {
            onChangeFloorColor(lastSelectColor);
        }
    }
    #endregion
}
