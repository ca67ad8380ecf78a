/*
 * Menu bar menu item whose init override is empty.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style7 : Menubar Menu")]
public class SBMenuItem_Style7 : SBMenuItem
{
    public override void init()
    {
    }
}
