/*
 * Provides the color palette's text filter and its optional filter-settings button. Each text edit
 * is passed to the onSubmit handler of the UIEventListener on this GameObject. Pressing return
 * raises OnSubmit instead. Clicking the button opens a settings dialog placed at the button's
 * corner. When that dialog closes, the shared config is saved, listeners are notified, and the
 * button's checked state is refreshed from the config.
 */
using System;
using Script.UI_Script.RightPanel.ColorPalette;
using UI_Script;
using UnityEngine;

/// <summary>
/// Color Palette Filter
/// </summary>
public class CPFilter : MonoBehaviour
{
    /// <summary>
    /// Raised only when the input is submitted with the return key, not on each text edit.
    /// </summary>
    public System.Action OnSubmit;
    
    // widgets
    public SBButton filterButton;
    public UIInput filterTextInput;
    [SerializeField]
    private GameObject colorPaletteFilterConfigPrefab;

    [SerializeField]
    private ColorPaletteFilterConfig colorPaletteFilterConfig;

    private void HandleSearchTextSubmit()
    {
        OnSubmit?.Invoke();
    }
    
    private void OnChangeFilterText()
    {
        // Every text change is passed on as the listener's onSubmit, with the input's GameObject
        // as the argument.
        if (GetComponent<UIEventListener>().onSubmit != null)
        {
            GetComponent<UIEventListener>().onSubmit(filterTextInput.gameObject);
        }
    }

    /// <summary>
    /// Set focus
    /// </summary>
    public void SetFocus(bool boolValue)
    {
        filterTextInput.isSelected = boolValue;
    }

    /// <summary>
    /// Reset text
    /// </summary>
    public void ResetText()
    {
        filterTextInput.value = "";
        filterTextInput.GetComponent<UILabel>().text = "";
    }

    //===================== MonoBehaviour Methods ===========================//

    private void OnClickDelete()
    {
        filterTextInput.value = "";
        filterTextInput.GetComponent<UILabel>().text = "";
        // The handler is called directly after clearing, so listeners refresh at once.
        OnChangeFilterText();
    }

    private void Start()
    {
        UpdateFilterButton();
        EventDelegate.Add(filterTextInput.onChange, OnChangeFilterText);
        // Makes the return key fire the input's onSubmit list, which reaches
        // HandleSearchTextSubmit.
        filterTextInput.onReturnKey = UIInput.OnReturnKey.Submit;
        EventDelegate.Add(filterTextInput.onSubmit, HandleSearchTextSubmit);
        
        if (filterButton != null)
        {
            EventDelegate.Add(filterButton.onClick, OnClickFilterButton);
        }
    }


    private void UpdateFilterButton()
    {
        if (filterButton != null)
        {
            filterButton.IsChecked = colorPaletteFilterConfig.IsOn;
        }
    }

    private void OnClickFilterButton()
    {
        if (colorPaletteFilterConfigPrefab != null)
        {
            var dialog = Instantiate(colorPaletteFilterConfigPrefab, transform).GetComponent<ColorPaletteFilterConfigDialog>();
            // Moves the dialog so that its localCorners[2] point lands on the button's
            // localCorners[3] point, in this transform's local space.
            Vector3 btmLeftCorner = filterButton.transform.localPosition + filterButton.GetComponent<UIWidget>().localCorners[3];
            dialog.transform.localPosition = btmLeftCorner - dialog.GetComponent<UIWidget>().localCorners[2];
            dialog.Initialize(colorPaletteFilterConfig, OverlayShadowPanelRoot.Current);
            dialog.OnClosed += () =>
            {
                // Saves first, then notifies, then syncs the button, so the button shows the IsOn
                // value that was just stored.
                colorPaletteFilterConfig.SaveToPlayerPrefs();
                colorPaletteFilterConfig.NotifyChanged();
                UpdateFilterButton();
            };
        }
    }
}
