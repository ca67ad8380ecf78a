/*
 * Drives a dialog that switches a color-palette filter on or off and picks one of two modes,
 * writing each choice straight into the shared config and redrawing every control from it
 * afterwards. Initialize is expected to run before Start, because Start creates the overlay shadow
 * only when a root has already been set, and the click handlers it wires read the config. Clicking
 * the shadow raises OnClosed and destroys the dialog, and OnDestroy then disposes the shadow.
 */
using System;
using Script.UI_Script.RightPanel.ColorPalette;
using Studio.View.Overlay;
using UnityEngine;

/// <summary>
/// Controller for ColorPaletteFilterConfigDialog UI
/// </summary>
public class ColorPaletteFilterConfigDialog : MonoBehaviour
{
    public Action OnClosed;

    [SerializeField] private UIPanel uiPanelRoot;
    [SerializeField] private SBTabControl tabControlOnOff;
    [SerializeField] private SBButton buttonOn;
    [SerializeField] private SBButton buttonOff;

    [SerializeField] private SBButton buttonValidColorsInBL;
    [SerializeField] private SBButton buttonWithinTheSelectedBuildingPalette;

    [SerializeField] private UIWidget uiWidgetValidPartsInBL;
    [SerializeField] private UIWidget uiWidgetWithinTheSelectedBuildingPalette;

    [SerializeField] private BoxCollider boxColliderValidPartsInBL;
    [SerializeField] private BoxCollider boxColliderWithinTheSelectedBuildingPalette;


    private ColorPaletteFilterConfig _config;
    private IOverlayShadowRoot _overlayShadowRoot;
    private IOverlayShadow _overlayShadow;

    private const float DisabledAlphaValue = 0.8f;
    private const float EnabledAlphaValue = 1f;

    #region init

    public void Initialize(ColorPaletteFilterConfig config, IOverlayShadowRoot overlayShadowPanelRoot)
    {
        _config = config;
        _overlayShadowRoot = overlayShadowPanelRoot;

        UpdateComponents();
    }

    private void Start()
    {
        if (_overlayShadowRoot != null)
        {
            // The shadow is placed one depth below the dialog's panel so it sits behind the
            // dialog.
            _overlayShadow = _overlayShadowRoot.Create(uiPanelRoot.depth - 1, uiPanelRoot.tag, false);
            _overlayShadow.Clicked += _ =>
            {
                OnClosed?.Invoke();
                Destroy(gameObject);
            };
        }

        InitEventHandler();
    }


    private void OnDestroy()
    {
        _overlayShadow?.Dispose();
    }


    private void InitEventHandler()
    {
        // Both buttons share one handler that flips IsOn, so either press toggles the state; for
        // example, pressing On while already on turns the filter off.
        EventDelegate.Add(buttonOn.onClick, OnClickOnOrOff);
        EventDelegate.Add(buttonOff.onClick, OnClickOnOrOff);


        EventDelegate.Add(buttonValidColorsInBL.onClick, () =>
        {
            // The two mode flags are always written as a pair, so after either click exactly one
            // of them is true.
            _config.AvailableColorsInBL = true;
            _config.WithinTheSelectedBuildingPalette = false;

            UpdateComponents();
        });
        EventDelegate.Add(buttonWithinTheSelectedBuildingPalette.onClick, () =>
        {
            _config.AvailableColorsInBL = false;
            _config.WithinTheSelectedBuildingPalette = true;

            UpdateComponents();
        });
    }

    private void OnClickOnOrOff()
    {
        _config.IsOn = !_config.IsOn;

        UpdateComponents();
    }

    #endregion

    #region update UI

    void UpdateComponents()
    {
        // Tab 0 shows the on state and tab 1 the off state.
        tabControlOnOff.SetActiveTab(_config.IsOn ? 0 : 1, true);

        // With the filter off, the mode buttons' colliders are disabled so they take no clicks.
        boxColliderValidPartsInBL.enabled = _config.IsOn;
        boxColliderWithinTheSelectedBuildingPalette.enabled = _config.IsOn;

        buttonValidColorsInBL.IsChecked = _config.AvailableColorsInBL;
        buttonWithinTheSelectedBuildingPalette.IsChecked = _config.WithinTheSelectedBuildingPalette;

        // Only the checked button is forced into the Pressed look; the other one is not reset
        // here.
        if (_config.AvailableColorsInBL)
        {
            buttonValidColorsInBL.SetState(SBButtonColor.State.Pressed, false);
        }

        if (_config.WithinTheSelectedBuildingPalette)
        {
            buttonWithinTheSelectedBuildingPalette.SetState(SBButtonColor.State.Pressed, false);
        }


        // The mode buttons are dimmed to 0.8 alpha while the filter is off.
        uiWidgetValidPartsInBL.alpha = _config.IsOn ? EnabledAlphaValue : DisabledAlphaValue;
        uiWidgetWithinTheSelectedBuildingPalette.alpha = _config.IsOn ? EnabledAlphaValue : DisabledAlphaValue;
    }

    #endregion
}
