/*
 * Shows a one-time hint about rotating parts with arrow keys while a part is being dragged, and
 * keeps its dismissal in preferences. Init receives the preference, selection manager and tooltip
 * service, and must run before Initialize, which reads the preference. Initialize sets the
 * inherited delay and text and, unless the hint was already dismissed, subscribes to camera key
 * events. Pressing Return, or using a move or rotate shortcut while the hint applies, sets the
 * dismissed flag and unsubscribes. Dispose also unsubscribes.
 */
using System;
using Zenject;
using Script.UI_Script;
using Studio.Application.Preferences;
using Studio.Presentation.Services;

public class FloatingTooltipForGrabbingPart : FloatingTooltipBase, IInitializable, IDisposable
{
    private const string k_TooltipText =
        "Rotate parts using arrow keys.\nPress <b>Return</b> to dismiss this message";

    /// <summary>
    /// Zero delay, so the hint may appear as soon as dragging starts.
    /// </summary>
    private const float k_TimeDelay = 0.0f;

    private IFloatingTooltipForGrabbingPartPreferences _floatingTooltipForGrabbingPartPreferences;
    private SelectionManager _selectionManager;

    public void Initialize()
    {
        _timeDelay = k_TimeDelay;
        _tooltipText = k_TooltipText;

        if (!HasDismissed())
        {
            UICamera.onKey += HandleOnKey;
        }
    }

    private void HandleOnKey(UnityEngine.GameObject obj, UnityEngine.KeyCode keyCode)
    {
        // True when the key is mapped to any of the six movement shortcuts or the two rotation
        // shortcuts.
        bool isShortcutKey = KeyboardShortCutManager.current.GetShortcutItem(keyCode) is
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Forward or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Back or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Left or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Right or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Up or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.Down or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.RotateClockwise or
            Studio.DataModel.Preferences.DataTypes.KeyboardShortcut.RotateCounterClockwise;
            
        
        // Return dismisses at any time. A shortcut only counts while a part is being dragged and
        // the hint is not dismissed, so using one outside a drag leaves the hint in place.
        if (keyCode == UnityEngine.KeyCode.Return || (isShortcutKey && ShouldShowTooltip()))
        {
            _floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value = true;
            // After dismissal the handler removes itself, so later key presses are not checked.
            UICamera.onKey -= HandleOnKey;
        }
    }

    protected override bool HasDismissed()
    {
        return _floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value;
    }

    protected override bool ShouldShowTooltip()
    {
        // Shown only during a drag and only until the preference records a dismissal.
        return _selectionManager.IsOnDraggingBrick &&
               !_floatingTooltipForGrabbingPartPreferences.HasDismissedTooltip.Value;
    }

    public void Dispose()
    {
        // Removing a handler that is no longer subscribed changes nothing, so this is harmless
        // after dismissal.
        UICamera.onKey -= HandleOnKey;
    }

    [Inject]
    public void Init(
        IFloatingTooltipForGrabbingPartPreferences floatingTooltipForGrabbingPartPreferences,
        SelectionManager selectionManager,
        ITooltipService tooltipService)
    {
        _floatingTooltipForGrabbingPartPreferences = floatingTooltipForGrabbingPartPreferences;
        _tooltipService = tooltipService;
        _selectionManager = selectionManager;
    }
}
