/*
 * Builds a pop-up menu with one entry per camera render preset, marks the preset currently chosen
 * in the render preferences, and offers deletion of the other presets behind a confirmation
 * window. Start calls init, which first gathers the child parts and the current preset name, then
 * sizes the background and border to the pop-up list width and creates the menu entries before
 * calling the list's own init. Afterwards the pop-up is moved under the overlay panel when that
 * panel exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RenderImage_CameraConfig_PopUp : MonoBehaviour
{
    private SBPopUpList popUpList;
    private UIFlow flowLayout;
    private Transform trsBackGnd;
    private Transform trsBorder;
    private UIPanel uiPanel;
    private string m_currentValue;

    public GameObject m_menuItemPrefab;

    void Start()
    {
        init();

        // When no object of this name exists, the pop-up keeps its current parent.
        GameObject panelForOverlayDepth1 = GameObject.Find("PanelForOverlayDepth1");
        if (panelForOverlayDepth1 != null)
        {
            this.transform.SetParent(panelForOverlayDepth1.transform);
        }

    }

    private void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();

        var trsScrollView = transform.Find("Scroll View");

        flowLayout = trsScrollView.Find("FlowLayout").GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        m_currentValue = RenderPref.Instance.Eyesight_Camera_PresetName;
        // With no saved preset name, the default preset counts as current, so its entry gets the
        // check mark.
        if (m_currentValue == null) m_currentValue = RenderPref.Eyesight_DefaultPresetName;

    }

    public void init()
    {
        getComponents();

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        createMenuItems(popUpList.mWidth);
    }

    private void createMenuItems(int width)
    {
        GameObject go = null;

        foreach (var keyValue in RenderManager.Instance.m_RendererConfigDic_Camera)
        {
            go = GameObject.Instantiate(m_menuItemPrefab);

            var menuItem = go.GetComponent<Ins_MenuItem_Style>();

            var key = keyValue.Key;

            go.transform.Find("name").GetComponent<UILabel>().text = key;
            menuItem.OriginalText = key;
            menuItem.mValue = key;
            go.name = key;

            // Exactly one entry can match, because dictionary keys are unique and the comparison
            // is case-sensitive.
            bool showCheck = key.Equals(m_currentValue);
            if (showCheck)
            {
                menuItem.showCheck(true);
            }
            else
            {
                menuItem.showCheck(false);
            }

            go.GetComponent<UIWidget>().width = width;
            menuItem.UpdateDepth(250);
            // The current and default presets get no sub-menu, so no trash handler is attached and
            // they cannot be deleted here.
            if (showCheck || key.Equals(RenderPref.Eyesight_DefaultPresetName))
            {
                menuItem.IsShowSubMenu = false;
            }
            else
            {
                menuItem.IsShowSubMenu = true;

                EventDelegate.Add(menuItem.m_Button_Trash.onClick, delegate ()
                {
                    YesNoWindow ynw = YesNoWindow.Instantiate("", "", "", "", false, 1, 0);
                    ynw.YesText = "Delete";
                    ynw.NoText = "Cancel";
                    ynw.Title = "Delete Style";
                    ynw.Text = "Are you sure you want to delete \""+ menuItem.OriginalText + "\"";
                    ynw.OnSubmit = (ret) =>
                    {
                        // Only a Yes answer removes the preset; mValue holds the dictionary key,
                        // so the right entry goes.
                        if (ret == true)
                        {
                            RenderManager.Instance.m_RendererConfigDic_Camera.Remove(menuItem.mValue);
                            RenderManager.Instance.SavePresets();
                        }
                    };
                    // The pop-up is destroyed right after the window is set up, without waiting
                    // for the answer.
                    Destroy(this.gameObject);
                });
            }

            this.popUpList.addMenuItem(go);
            this.flowLayout.Reposition();
        }

        // Runs once, after every entry has been added to the list.
        this.popUpList.init();

    }



    void OnDestroy()
    {

    }
}
