/*
 * A collapsible UI group for one family of keyboard shortcuts. Instance builds it from a Resources
 * prefab and sets its title, AddItem places shortcut rows under the flow layout, and Start lets
 * clicks on the title collapse the group.
 */
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;


public class KeyboardShortCutFamilyItem : MonoBehaviour
{
    // ////////////////////////////////////
    //  PUBLIC MEMBER VARIABLES
    // ////////////////////////////////////
    public Transform m_FlowLayout;
    public UILabel m_Title;
    public UIEventListener m_TitleEventListener;
    public CollapsableWidget m_CollapsableWidget;

    // //////////////////////////////////////
    //  PROPERTIES
    // //////////////////////////////////////
    public int TotalHeight { get; set; }

    // ////////////////////////////////////
    //  PUBLIC FUNCTIONS
    // ////////////////////////////////////

    public static KeyboardShortCutFamilyItem Instance(string familyName)
    {
        // Each call loads the prefab and instantiates a new copy, which still has no parent.
        GameObject go = Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutFamilyItem") as GameObject);
        KeyboardShortCutFamilyItem item = go.GetComponent<KeyboardShortCutFamilyItem>();
        item.m_Title.text = familyName;
        return item;
    }


    public KeyboardShortcutItem AddItem(KeyboardShortcut keyItem, string key)
    {
        KeyboardShortcutItem shortCutItem = KeyboardShortcutItem.Instance(keyItem, key);
        shortCutItem.transform.SetParent(m_FlowLayout);
        // SetParent keeps the world transform by default, so the local scale is reset to one to
        // avoid a compensating scale from the parent.
        shortCutItem.transform.localScale = Vector3.one;
        return shortCutItem;
    }

    // ////////////////////////////////////    
    // UNITY FUNCTIONS
    // ////////////////////////////////////
    private void Start ()
    {
        m_TitleEventListener.onClick += m_CollapsableWidget.OnClickCollapseButton;
    }
	
}
