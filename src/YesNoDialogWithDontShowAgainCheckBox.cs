/*
 * Adds a don't-show-again toggle to the yes/no dialog. Clicking it flips the button's IsChecked
 * and passes the new state to OnClickDontShowAgain, and the dialog stays open.
 */
using System;
using UnityEngine;

public class YesNoDialogWithDontShowAgainCheckBox : YesNoDialog
{
    [SerializeField]
    private SBButton _buttonDontShowAgain;
    
    public event Action<bool> OnClickDontShowAgain;

    private void HandleClickDontShowAgain()
    {
        _buttonDontShowAgain.IsChecked = !_buttonDontShowAgain.IsChecked;
        OnClickDontShowAgain?.Invoke(_buttonDontShowAgain.IsChecked);
    }

    protected override void InitEventHandler()
    {
        // Base wiring runs first so the yes, no, close and keyboard handlers stay in place.
        base.InitEventHandler();
        EventDelegate.Add(_buttonDontShowAgain.onClick, HandleClickDontShowAgain);
    }
}
