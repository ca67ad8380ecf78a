/*
 * Relays tooltip show and hide events from the title object to the assigned onToolTip callback.
 */
using UnityEngine;

public class StepList_SubModelItem_Title : MonoBehaviour
{
    public BoolDelegate onToolTip;
    void OnTooltip(bool isShow)
    {
        if (onToolTip != null)
        {
            onToolTip(isShow);
        }
    }

    public delegate void BoolDelegate(bool isShow);
}
