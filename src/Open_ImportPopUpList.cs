/*
 * Holds inspector references to the four import menu items.
 */
using UnityEngine;

public class Open_ImportPopUpList : MonoBehaviour {
    public SBMenuItem ImportModel;
    public SBMenuItem ImportLegoSet;
    public SBMenuItem Import3DModel;
    public SBMenuItem ImportMosaic;
}
