/*
 * Builds a draggable confirmation window from one of two prefabs and fits its height to the
 * message. Instantiate and InstantiateWithWideButton differ only in prefab path, and both run
 * CreateWindowGameObject then CreateWindow. CreateWindow stores SpaceY before setting Text because
 * the Text setter calls AdjustHeight, which reads SpaceY. The Okay button reports true and the
 * Close control reports false through OnSubmit, and then the window destroys itself. Start and
 * OnDestroy pair up to add and remove the "PopUpMessage" filter tag and to show and hide the
 * overlay shadow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OkayWindow : MonoBehaviour {

    public delegate void BoolDelegate(bool result);
    public BoolDelegate OnSubmit;

    [SerializeField] private UIPanel panelMain;
    [SerializeField] private UIWidget widgetMain;
    [SerializeField] private UIWidget widgetOkay;
    [SerializeField] private UILabel labelTitle;
    [SerializeField] private UILabel labelMsg;
    [SerializeField] private UILabel labelOkay;
    [SerializeField] private UIButton buttonOkay;
    [SerializeField] private UIEventListener eventListenerClose;

    private int SpaceY;
    /// <summary>
    /// 確認ウインドウ create with params
    /// </summary>
    /// <param name="msg">表示メッセージ エスケープ文字の改行は使用できません</param>
    /// <param name="title">表示タイトル</param>
    /// <param name="buttonText">表示ボタン文字列</param>
    /// <returns>Newly created OkayWindow</returns>
    public static OkayWindow Instantiate(string msg = "", string title = "", bool center = false, string buttonText = null, int spaceY = 0) {

        return CreateWindow(CreateWindowGameObject("UI Elements/OkayWindow"), msg, title, center, buttonText, spaceY);
    }
    public static OkayWindow InstantiateWithWideButton(string msg = "", string title = "", bool center = false, string buttonText = null, int spaceY = 0) {
        return CreateWindow(CreateWindowGameObject("UI Elements/WideButtonOkayWindow"), msg, title, center, buttonText, spaceY);
    }
    private static GameObject CreateWindowGameObject(string path) {
        GameObject _window;
        GameObject panel = GameObject.Find("PanelForOverlay");
        if (panel == null) {
            // With no PanelForOverlay in the scene, the window is created without a parent.
            _window = Instantiate(Resources.Load(path)) as GameObject;
        } else {
            _window = Instantiate(Resources.Load(path), panel.transform) as GameObject;
        }

        return _window;
    }
    private static OkayWindow CreateWindow(GameObject windowObj, string msg = "", string title = "", bool center = false, string buttonText = null, int spaceY = 0) {

        OkayWindow _okayWindow = windowObj.GetComponent<OkayWindow>();
        _okayWindow.SpaceY = spaceY;

        // Null or empty arguments leave the prefab's own text in place, so AdjustHeight and
        // AdjustButtonWidth run only when a value is given.
        if (!string.IsNullOrEmpty(msg)) {
            _okayWindow.Text = msg;
        }

        if (!string.IsNullOrEmpty(title)) {
            _okayWindow.Title = title;
        }

        if (!string.IsNullOrEmpty(buttonText)) {
            _okayWindow.ButtonText = buttonText;
        }

        windowObj.transform.localScale = Vector3.one;
        windowObj.transform.localPosition = Vector3.zero;

        UIDragObject _dragObject = windowObj.GetComponent<UIDragObject>();
        _dragObject.restrictWithinPanel = true;
        _dragObject.contentRect = windowObj.GetComponent<UIWidget>();
        _dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        if (center) {
            _okayWindow.labelMsg.alignment = NGUIText.Alignment.Center;
        }
        return _okayWindow;
    }

    public string Title {
        set {
            labelTitle.text = value;
        }
    }

    public string Text {
        set {
            labelMsg.text = value;
            AdjustHeight();
        }
    }

    public string ButtonText {
        set {
            labelOkay.text = value;
            AdjustButtonWidth(value);
        }
    }

    private void AdjustButtonWidth(string text) {
        labelOkay.UpdateNGUIText();
        // UpdateNGUIText loads this label's settings so that CalculatePrintedSize measures with
        // them; the anchor is moved out by the printed width plus 48, so a label 100 wide gives
        // -148.
        widgetOkay.leftAnchor.absolute = -(int)(NGUIText.CalculatePrintedSize(labelOkay.text).x + 16 + 32);
        this.SendMessage("UpdateAnchors");
    }

    private void AdjustHeight() {
        int maxLineCount = 0;
        // Each newline-separated line counts ceil(length / 45) rows; a 100-character message with
        // no newlines gives 3 rows, and with SpaceY 0 the bottom anchor becomes -60 - 3 * 14 =
        // -102 and the height 120 + 42 = 162.
        foreach (string str in labelMsg.text.Split('\n')) {
            maxLineCount += (int)Mathf.Ceil(((float)str.Length / (float)45));
        }

        // An empty message still gets one row.
        labelMsg.maxLineCount = Mathf.Max(1, maxLineCount);
        labelMsg.bottomAnchor.absolute = -60 - labelMsg.maxLineCount*(14+SpaceY);
        labelMsg.spacingY = SpaceY;
        widgetMain.height = 120 + labelMsg.maxLineCount*(14+SpaceY);
        // SendMessage runs UpdateAnchors on this object's components so that the new anchors and
        // height apply now.
        this.SendMessage("UpdateAnchors");
    }

    void OnClickOkay(bool isCancel=false) {
        if (OnSubmit != null) {
            OnSubmit(!isCancel);
        }
        Destroy(gameObject);
    }

    void OnDestroy() {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void Start() {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(buttonOkay.onClick, () => {
            OnClickOkay(false);
        });
        eventListenerClose.onClick += obj => {
            OnClickOkay(true);
        };
        PanelForOverlay.ShowShadow();
    }
}
