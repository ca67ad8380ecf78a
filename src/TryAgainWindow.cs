/*
 * Shows a two-choice retry prompt, reports the user's answer through the Submitted event and then
 * closes itself. Instantiate builds it from a prefab under PanelForOverlay. Start binds TryAgain
 * to true, and binds both Cancel and the title Close button to false. The popup tag and overlay
 * shadow added in Start are undone in OnDestroy.
 */
using System;
using UnityEngine;
using Studio.View.Dialogs;

public class TryAgainWindow : MonoBehaviour, ITryAgainDialog
{
  

    /// <summary>
    /// Raised once per button press, before the window is destroyed; true means retry was chosen.
    /// </summary>
    public event Action<bool> Submitted;
   



    /// <summary>
    /// Empty arguments keep the prefab's texts, and a missing PanelForOverlay leaves the window
    /// unparented. Requires at least one UIRoot for the drag region.
    /// </summary>
    public static TryAgainWindow Instantiate(string msg = "", string title = "")
    {
        GameObject uiPrefab = Instantiate(Resources.Load("UI Elements/TryAgainWindow")) as GameObject;
        TryAgainWindow window = uiPrefab.GetComponent<TryAgainWindow>();

        if (!string.IsNullOrEmpty(msg))
        {
            window.Text = msg;
        }
        if (!string.IsNullOrEmpty(title))
        {
            window.Title = title;
        }

        GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            uiPrefab.transform.parent = gameObjectForOverlay.transform;
        }
        uiPrefab.transform.localScale = Vector3.one;
        uiPrefab.transform.localPosition = Vector3.zero;

        UIDragObject drag = uiPrefab.GetComponent<UIDragObject>();
        drag.restrictWithinPanel = true;
        drag.contentRect = uiPrefab.GetComponent<UIWidget>();
        drag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return window;
    }

    public string Title
    {
        set
        {
            transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value;
        }
    }
    public string Text
    {
        set
        {
            transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value;
        }
    }


    void OnClickOkay()
    {
        if (Submitted != null)
        {
            Submitted(true);
        }
        Destroy(gameObject);
    }
    /// <summary>
    /// Reached through the title Close listener; it reports false, like Cancel.
    /// </summary>
    void OnClickClose()
    {
        if (Submitted != null)
        {
            Submitted(false);

        }
        Destroy(gameObject);
    }
    void OnClickCancel()
    {
        if (Submitted != null)
        {
            Submitted(false);

        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Undoes the tag registration and shadow from Start, whichever button closed the window.
    /// </summary>
    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void Start()
    {

        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(transform.Find("Panel").Find("TryAgain").GetComponent<UIButton>().onClick, OnClickOkay);
        EventDelegate.Add(transform.Find("Panel").Find("Cancel").GetComponent<UIButton>().onClick, OnClickCancel);
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnClickClose();
        };
        PanelForOverlay.ShowShadow();

    }
}
