/*
 * Adds a Learn More button to the yes/no dialog; it raises OnLearnMore and, unlike the answer
 * buttons, leaves the dialog open.
 */
using System;
using UnityEngine;

public class YesNoLearnMoreDialog : YesNoDialog
{
    [SerializeField] 
    private UIButton _buttonLearnMore;

    public event Action OnLearnMore;

    private void OnClickLearnMore()
    {
        OnLearnMore?.Invoke();
    }
    
    protected override void InitEventHandler()
    {
        base.InitEventHandler();
        EventDelegate.Add(_buttonLearnMore.onClick, OnClickLearnMore);
    }
}
