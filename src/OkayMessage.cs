/*
 * Shows a draggable one-button message popup built from a prefab by the static Instantiate.
 * Callers set Text and onSubmit, and both the Okay button and the Close control end in
 * OnClickOkay, which runs the callback and destroys the window. Start and OnDestroy pair up to add
 * and remove the "PopUpMessage" event filter tag and to show and hide the overlay shadow.
 */
using UnityEngine;

public class OkayMessage : MonoBehaviour {
    public delegate void VoidDelegate();
    public VoidDelegate onSubmit;

    public static OkayMessage Instantiate() {
        GameObject _window = Instantiate(Resources.Load("UI Elements/OkayMessage")) as GameObject;
        OkayMessage _okayMessage = _window.GetComponent<OkayMessage>();

        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null) {
            _window.transform.SetParent(panelForOverlay.transform);
        }
        
        // SetParent keeps the world transform, so scale and position are reset afterwards to put
        // the window at its parent's origin at unit scale.
        _window.transform.localScale = Vector3.one;
        _window.transform.localPosition = Vector3.zero;

        UIDragObject _dragObject = _window.GetComponent<UIDragObject>();
        _dragObject.restrictWithinPanel = true;
        _dragObject.contentRect = _window.GetComponent<UIWidget>();
        _dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return _okayMessage;
    }

    public string Text {
        set {
            transform.Find("Panel").Find("descriptionLabel").GetComponent<UILabel>().text = value;
        }
    }

    void OnClickOkay() {

        if (onSubmit != null) {
            onSubmit();
        }
        Destroy(gameObject);
    }

    void OnDestroy() {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void Start() {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);
        transform.Find("Panel").Find("Close").GetComponent<UIEventListener>().onClick += obj => { 
            OnClickOkay(); 
        };

        PanelForOverlay.ShowShadow();
    }

}
