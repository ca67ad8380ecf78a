/*
 * Shows or hides a feedback banner according to an injected preference and, when hidden, hands its
 * space to the surrounding widgets. Init must run before Start, because Start reads the
 * preference. If the flag is false at start, or when either button is clicked, the flag is cleared
 * and _HideBanner shifts the listed widgets' anchors, deactivates the banner and tells the layout
 * that panel sizes changed.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Studio.Application.Preferences;

public class EarlyAccess_Banner : MonoBehaviour
{
    private IEarlyAccessPreferences _earlyAccessPreferences;

    public List<UIWidget> uiWidgetList_Top = new List<UIWidget>();
    public List<UIWidget> uiWidgetList_TopBottom = new List<UIWidget>();

    public SBButton closeButton;
    public SBButton dontShowAgainButton;
    
    /// <summary>
    /// Top-only widgets get their top offset raised by 28, which stretches them, while
    /// top-and-bottom widgets shift both offsets and move by 28 without resizing. Offsets are added
    /// rather than set, so each call shifts again. Deactivating the banner keeps its buttons from
    /// starting a second call.
    /// </summary>
    void _HideBanner()
    {
        foreach ( var widget in uiWidgetList_Top )
        {
            widget.topAnchor.absolute += 28;
            widget.UpdateAnchors();
        }
        
        foreach ( var widget in uiWidgetList_TopBottom )
        {
            widget.topAnchor.absolute += 28;
            widget.bottomAnchor.absolute += 28;
            widget.UpdateAnchors();
        }
        
        gameObject.SetActive( false );
        
        // The building palette and right panel are notified because the widgets they hold have
        // just changed size or position.
        Preferences.Instance.LayoutInfo.NotifyChangedBuildingPalettePanelSize();
        Preferences.Instance.LayoutInfo.NotifyChangedRightPanelSize();
    }

    // Start is called before the first frame update
    void Start()
    {
        // When the flag is false the banner is deactivated and the layout shift is applied right
        // away at startup.
        gameObject.SetActive(_earlyAccessPreferences.ShowFeedbackBanner.Value);
        if (!_earlyAccessPreferences.ShowFeedbackBanner.Value)
        {
            _HideBanner();
        }
        // Both buttons clear the preference, so closing the banner hides it on later starts as
        // well.
        EventDelegate.Add(dontShowAgainButton.onClick, () =>
        {
            _earlyAccessPreferences.ShowFeedbackBanner.Value = false;
            _HideBanner();
        });
        EventDelegate.Add(closeButton.onClick, () =>
        {
            _earlyAccessPreferences.ShowFeedbackBanner.Value = false;
            _HideBanner();
        });
    }
    
    [Inject]
    public void Init(IEarlyAccessPreferences earlyAccessPreferences)
    {
        _earlyAccessPreferences = earlyAccessPreferences;
    }
}
