/*
 * Forwards the menu item chosen in this object's SBPopupListRoot to whichever single handler is
 * currently assigned to onChange.
 */
using UnityEngine;

public class Preference_Currency : MonoBehaviour
{
    public delegate void VoidDelegate(SBMenuItem menuItem);
    public VoidDelegate onChange;

    void OnSelectMenuItem(SBMenuItem menuItem)
    {
        if (this.onChange != null)
            this.onChange(menuItem);
    }

    void Start()
    {
        transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
    }
}
