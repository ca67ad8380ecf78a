/*
 * Shows a one-time hint about rotating the end of a flexible element with arrow keys while one of
 * its sub-parts is selected. It follows the same pattern as the grabbing-part hint: Init supplies
 * the dependencies, and Initialize sets the inherited delay and text and subscribes to key events
 * unless the hint was dismissed. Here only Return dismisses it, which persists the flag and
 * unsubscribes. Dispose unsubscribes as well.
 */
using System;
using Zenject;
using Script.UI_Script;
using Studio.Application.Preferences;
using Studio.Presentation.Services;

public class FloatingTooltipForSelectedFlexibleSubPart : FloatingTooltipBase, IInitializable, IDisposable
{
    private const string k_tooltipText =
        "Rotate the end of the element using arrow keys.\nPress <b>Return</b> to dismiss this message.";
    
    /// <summary>
    /// A 0.3 delay, unlike the zero delay of the grabbing-part hint.
    /// </summary>
    private const float k_TimeDelay = 0.3f;
    
    private FlexibleBrickManager _flexibleBrickManager;
    
    private IFloatingTooltipForSelectedFlexibleSubPartPreferences _floatingTooltipForSelectedFlexibleSubPartPreferences;
    private SelectionManager _selectionManager;

    public void Dispose()
    {
        UICamera.onKey -= HandleOnKey;
    }

    public void Initialize()
    {
        _timeDelay = k_TimeDelay;
        _tooltipText = k_tooltipText;


        if (!HasDismissed())
        {
            UICamera.onKey += HandleOnKey;
        }
    }

    protected override bool HasDismissed()
    {
        return _floatingTooltipForSelectedFlexibleSubPartPreferences.HasDismissedTooltip.Value;
    }

    protected override bool ShouldShowTooltip()
    {
        // Requires an active flexible brick and a selected sub-brick, and no recorded dismissal.
        return _flexibleBrickManager.ActiveFlexibleBrick != null &&
                _selectionManager.SelectingSubBrick != null &&
               !_floatingTooltipForSelectedFlexibleSubPartPreferences.HasDismissedTooltip.Value;
    }

    private void HandleOnKey(UnityEngine.GameObject obj, UnityEngine.KeyCode keyCode)
    {
        // Only Return dismisses here, so using the arrow keys to rotate leaves the hint in place.
        if (keyCode == UnityEngine.KeyCode.Return)
        {
            _floatingTooltipForSelectedFlexibleSubPartPreferences.HasDismissedTooltip.Value = true;
            UICamera.onKey -= HandleOnKey;
        }
    }

    [Inject]
    public void Init(
        IFloatingTooltipForSelectedFlexibleSubPartPreferences floatingTooltipForSelectedFlexibleSubPartPreferences,
        SelectionManager selectionManager, FlexibleBrickManager flexibleBrickManager, ITooltipService tooltipService)
    {
        _floatingTooltipForSelectedFlexibleSubPartPreferences = floatingTooltipForSelectedFlexibleSubPartPreferences;
        _selectionManager = selectionManager;
        _flexibleBrickManager = flexibleBrickManager;
        _tooltipService = tooltipService;
    }
}
