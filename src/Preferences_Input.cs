using Studio.BFF;
using Studio.DataModel.Preferences.DataTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Preferences_Input : MonoBehaviour
{
    public static Preferences_Input Current;

    #region Enhanced by Internals

    #region variables

    public UIEventListener m_clickableAreaEventListenerOnWarningMsg;
    public UISprite m_clickableAreaSpriteOnWarningMsg;
    public Transform m_flowlayoutTr;
    public UILabel m_messageLabel;
    public UIScrollView m_ScrollView;
    public SBButton m_setToDefaultButton;
    public UILabel m_warningLabel;

    // last lastly updated shortcut
    // when use clicked warning msg of overwirte. we will use this property to show specific family where the shortcut is located
    Studio.DataModel.Preferences.DataTypes.KeyboardShortcut m_lastlyOverwritedCommand;

    Dictionary<string, List<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut>> m_cachedShortCutFamilyNametoShortcutItemListDic;

    // A list of families derived from KeyboardShortcut.cs
    List<KeyboardShortCutFamilyItem> m_FamiltyItemList = new List<KeyboardShortCutFamilyItem>();

    Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>> m_familyItemToShortItemListDic = new Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>();

    //key is string type of key string
    Dictionary<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut> m_keyStringToShortcutItemDic;

    Dictionary<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut, string> m_shortcutItemToKeyStringDic = new Dictionary<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut, string>();
    Dictionary<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut, KeyboardShortcutItem> m_shortcutItemTypeToItem = new Dictionary<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut, KeyboardShortcutItem>();
    HashSet<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut> m_updatedShortcutItemTSet = new System.Collections.Generic.HashSet<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut>();

    #endregion variables

    #region public
    
    public bool CheckIsValid(Studio.DataModel.Preferences.DataTypes.KeyboardShortcut item, string newKeyString)
    {
        Studio.DataModel.Preferences.DataTypes.KeyboardShortcut currentItem;
        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out currentItem))
        {
            if (currentItem != item)
            {
                return false;
            }
        }
        return true;
    }

    public bool RemoveShortcut(Studio.DataModel.Preferences.DataTypes.KeyboardShortcut item, string prevKeyString)
    {
        if (string.IsNullOrEmpty(prevKeyString))
        {
            return true;
        }
        m_messageLabel.gameObject.SetActive(false);
        m_warningLabel.gameObject.SetActive(false);
        m_keyStringToShortcutItemDic.Remove(prevKeyString);
        m_shortcutItemToKeyStringDic[item] = "";
        m_shortcutItemTypeToItem[item].UpdateKeyString("");
        m_updatedShortcutItemTSet.Add(item);
        if (preferencesWindow != null)
        {
            preferencesWindow.IsChanged = true;
        }
        return true;
    }

    public bool UpdateShortcut(Studio.DataModel.Preferences.DataTypes.KeyboardShortcut item, string prevKeyString, string newKeyString)
    {
        // same shortcut
        if (prevKeyString.Equals(newKeyString))
        {
            return true;
        }

        m_messageLabel.gameObject.SetActive(false);

        // will contain overwirted shortcutItem if there exists
        Studio.DataModel.Preferences.DataTypes.KeyboardShortcut targetItem = 0;

        if (m_keyStringToShortcutItemDic.ContainsKey(newKeyString))
        { // prevKeyString can be null
            targetItem = m_keyStringToShortcutItemDic[newKeyString];
        }

        if (targetItem.IsStaticShortcut() && targetItem != 0) // can't overwrite
        {
            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = "The shortcut is in use by " + targetItem + ". Please try other key.";
            m_warningLabel.UpdateNGUIText();
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(false);
            m_lastlyOverwritedCommand = targetItem;
            return false;
        }

        // can overwrite
        // remove previous shortcut
        if (!string.IsNullOrEmpty(prevKeyString))
        {
            m_keyStringToShortcutItemDic.Remove(prevKeyString);
        }
        // If there was an overwrite shortcut, we should remove its property and return it to null
        if (targetItem != 0)
        {
            // we can't update keyItem to string here. because we should use shortcut item item get its pref key
            targetItem = m_keyStringToShortcutItemDic[newKeyString];
            m_shortcutItemToKeyStringDic[targetItem] = "";

            m_updatedShortcutItemTSet.Add(targetItem);
        }
        m_keyStringToShortcutItemDic[newKeyString] = item;
        m_shortcutItemToKeyStringDic[item] = newKeyString;

        m_updatedShortcutItemTSet.Add(item);


        HandleShortcutOverwrited(item, newKeyString, targetItem);
        if (preferencesWindow != null)
        {
            preferencesWindow.IsChanged = true;
        }
        return true;
    }
    #endregion public

    #region init related
    void initializeData()
    {
        m_cachedShortCutFamilyNametoShortcutItemListDic = KeyboardShortCutManager.current.FamilyNameToCustomShortcutItemListDic;

        m_keyStringToShortcutItemDic = new Dictionary<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut>();
        foreach (KeyValuePair<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut> kvp in KeyboardShortCutManager.current.KeyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(kvp.Key, kvp.Value);
        }

        m_shortcutItemToKeyStringDic = new Dictionary<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut, string>();
        foreach (KeyValuePair<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut> kvp in m_keyStringToShortcutItemDic)
        {
            if (!m_shortcutItemToKeyStringDic.ContainsKey(kvp.Value))
            {
                m_shortcutItemToKeyStringDic[kvp.Value] = kvp.Key;
            }
        }
    }
    void generateContents()
    {
        // remove old shortcut items
        NGUITools.DestroyChildren(m_flowlayoutTr);
        m_FamiltyItemList.Clear();
        m_familyItemToShortItemListDic.Clear();

        // create static header
#if UNITY_STANDALONE_OSX
        GameObject newHeader = GameObject.Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItemOSX") as GameObject) as GameObject;
#else
        GameObject newHeader = GameObject.Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem") as GameObject);
#endif
        newHeader.transform.SetParent(m_flowlayoutTr);
        newHeader.transform.localScale = Vector3.one;

        int curHeight = 0;

        // create families & it's shortcut items
        foreach (KeyValuePair<string, List<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut>> familyToShortAry in m_cachedShortCutFamilyNametoShortcutItemListDic)
        {
            curHeight = 0;
            KeyboardShortCutFamilyItem famItem = KeyboardShortCutFamilyItem.Instance(familyToShortAry.Key);
            famItem.transform.SetParent(m_flowlayoutTr);
            famItem.transform.localScale = Vector3.one;

            famItem.GetComponent<CollapsableWidget>().onFinishTween += HandleChildCollapsableWidgetTween;

            curHeight += famItem.GetComponent<UIWidget>().height;

            List<KeyboardShortcutItem> stItemList = new List<KeyboardShortcutItem>();

            m_familyItemToShortItemListDic.Add(famItem, stItemList);

            foreach (Studio.DataModel.Preferences.DataTypes.KeyboardShortcut ksItem in familyToShortAry.Value)
            {
                KeyboardShortcutItem sItem = famItem.AddItem(ksItem, m_shortcutItemToKeyStringDic.ContainsKey(ksItem) ? m_shortcutItemToKeyStringDic[ksItem] : "");
                m_shortcutItemTypeToItem.Add(ksItem, sItem);
                stItemList.Add(sItem);

                sItem.Y_Pos = curHeight;
                curHeight += sItem.GetComponent<UIWidget>().height;
            }
     
            famItem.GetComponent<CollapsableWidget>().updateOriginalHeight();
            famItem.TotalHeight = curHeight;
     
            m_FamiltyItemList.Add(famItem);
        }
        
        HandleChildCollapsableWidgetTween(false);

        m_ScrollView.ResetPosition();
    }

    void HandleChildCollapsableWidgetTween(bool isCollapsed)
    {
        m_flowlayoutTr.GetComponent<UIFlow>().Reposition();
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdateScrollbars();
    }

    #endregion init related

    #region event handling

    void HandleShortcutOverwrited(Studio.DataModel.Preferences.DataTypes.KeyboardShortcut command, string shortcut, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut oldCommand)
    {
        if (oldCommand != 0)
        {
            m_shortcutItemTypeToItem[oldCommand].UpdateKeyString("");
            m_warningLabel.gameObject.SetActive(true);
            m_warningLabel.text = "The shortcut was in use by " + oldCommand + " and is now assigned to " + command;
            m_warningLabel.UpdateNGUIText();
            m_clickableAreaSpriteOnWarningMsg.rightAnchor.absolute = m_clickableAreaSpriteOnWarningMsg.leftAnchor.absolute + (int)NGUIText.CalculatePrintedSize(oldCommand + "").x;
            m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive(true);
            m_lastlyOverwritedCommand = oldCommand;
        }
        else
        {
            m_warningLabel.gameObject.SetActive(false);
        }
    }

    void HandleApplyChanges()
    {
        // if there is no property changes, we don't have to reassign keymaps
        if (m_updatedShortcutItemTSet.Count == 0)
        {
            return;
        }
        KeyboardShortCutManager.current.UpdateShortcut(m_keyStringToShortcutItemDic);
    }
    void HandleClickOverwritedCommand(GameObject obj)
    {
       
        int heightToSet = 32; // header height

        for (int idx = 0; idx < m_FamiltyItemList.Count; idx++)
        {
            KeyboardShortCutFamilyItem item = m_FamiltyItemList[idx];
            CollapsableWidget cw = item.GetComponent<CollapsableWidget>();
            if (m_familyItemToShortItemListDic[item].Contains(m_shortcutItemTypeToItem[m_lastlyOverwritedCommand]))
            {
                heightToSet += m_shortcutItemTypeToItem[m_lastlyOverwritedCommand].Y_Pos;

                if (cw.isCollapsed)
                {
                    cw.expand();
                    HandleChildCollapsableWidgetTween(false);
                }
                break;
            }
            else
            {
                if (cw.isCollapsed)
                {
                    heightToSet += item.GetComponent<UIWidget>().height;
                }
                else
                {
                    heightToSet += item.TotalHeight;
                }
            }
        }

        m_ScrollView.verticalScrollBar.Set(heightToSet * 1.0f / (m_flowlayoutTr.GetComponent<UIFlow>().height - m_ScrollView.GetComponent<UIPanel>().height));
    }
    #endregion event handling

    #region init & start

    // this is serialize field because this component needs to know when preferencesWindow click OK.
    [SerializeField]
    private PreferencesWindow preferencesWindow;

    void initEventListener()
    {
        EventDelegate.Add(m_setToDefaultButton.onClick, delegate ()
        {
            m_keyStringToShortcutItemDic = new Dictionary<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut>();
            m_shortcutItemToKeyStringDic = new Dictionary<Studio.DataModel.Preferences.DataTypes.KeyboardShortcut, string>();
            m_messageLabel.gameObject.SetActive(true);
            m_warningLabel.gameObject.SetActive(false);
            foreach (KeyValuePair<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcut> kvp in KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic)
            {
                m_keyStringToShortcutItemDic[kvp.Key] = kvp.Value;
                m_shortcutItemToKeyStringDic[kvp.Value] = kvp.Key;
            }

            foreach (Studio.DataModel.Preferences.DataTypes.KeyboardShortcut item in m_shortcutItemTypeToItem.Keys)
            {
                if (m_shortcutItemToKeyStringDic.ContainsKey(item))
                {
                    m_shortcutItemTypeToItem[item].UpdateKeyString(m_shortcutItemToKeyStringDic[item]);
                }
                else
                {
                    m_shortcutItemTypeToItem[item].UpdateKeyString("");
                }
                m_updatedShortcutItemTSet.Add(item);
            }
            if (preferencesWindow != null)
            {
                preferencesWindow.IsChanged = true;
            }
        });
        m_clickableAreaEventListenerOnWarningMsg.onClick += HandleClickOverwritedCommand;

        m_clickableAreaEventListenerOnWarningMsg.onHover += delegate (GameObject obj, bool isOver)
        {
            if (isOver)
            {
                if (MouseCursorManager.Current != null)
                {
                    MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Link);
                }
            }
            else
            {
                MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }
        };

        preferencesWindow.OnOkay += HandleApplyChanges;
    }

    // Use this for initialization
    void Start()
    {
        if (preferencesWindow == null)
        {
            preferencesWindow = GetComponentInParent<PreferencesWindow>();
        }

        initializeData();
        generateContents();
        initEventListener();
        Current = this;
        m_messageLabel.gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        Current = null;
        preferencesWindow.OnOkay -= HandleApplyChanges;
    }

    #endregion init & start

    #endregion Enhanced by Internals
}
