/*
 * Passes selections from the SBPopupListRoot on the same object to onChange, subscribing in Start,
 * and does nothing if onChange has no subscribers.
 */
using UnityEngine;

public class RenderImage_Format : MonoBehaviour
{
    public delegate void VoidDelegate(SBMenuItem menuItem);
    public VoidDelegate onChange;

    private void OnSelectMenuItem(SBMenuItem menuItem)
    {
        if (onChange != null)
        {
            onChange(menuItem);
        }
    }

    // Use this for initialization
    private void Start()
    {
        transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
    }
}
