/*
 * Tells the user a name is already taken and returns a caller-chosen replacement name. The caller
 * sets Text and Rename after Instantiate. Both the Okay button and the close icon pass Rename to
 * onSubmit and destroy the dialog, so there is no path that declines. Start and OnDestroy pair the
 * "MessageDialog" filter tag and the overlay shadow.
 */
using UnityEngine;

public class NameDuplicationMessageDialog : MonoBehaviour {
  public delegate void StringDelegate (string str);
  public StringDelegate onSubmit;

  /// <summary>
  /// Caller-set replacement name that onSubmit receives back unchanged.
  /// </summary>
  private string rename;

  public static NameDuplicationMessageDialog Instantiate () {
    GameObject panel;
    panel = Object.Instantiate (Resources.Load ("UI Elements/NameDuplicationMessageDialog")) as GameObject;
    NameDuplicationMessageDialog script = panel.GetComponent<NameDuplicationMessageDialog> ();

    GameObject panelForOverlay = GameObject.Find ("PanelForOverlay");
    if (panelForOverlay != null)
      panel.transform.SetParent (panelForOverlay.transform);

    panel.transform.localScale = Vector3.one;
    panel.transform.localPosition = Vector3.zero;

    UIDragObject dragObject = panel.GetComponent<UIDragObject> ();
    dragObject.restrictWithinPanel = true;
    dragObject.contentRect = panel.GetComponent<UIWidget> ();
    dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel> ();

    return script;
  }
  public string Rename {
    get { return this.rename; }
    set {
      this.rename = value;
    }
  }
  public string Text {
    set {
      transform.Find ("Panel").Find ("descriptionLabel").GetComponent<UILabel> ().text = value;

    }
  }

  void OnClickOkay () {
    if (this.onSubmit != null) {
      onSubmit (rename);
    }
    Destroy (this.gameObject);
  }
  void OnDestroy () {
    UICamera.filterEventNotifyByTag.Remove ("MessageDialog");
    PanelForOverlay.HideShadow ();
  }
  void Start () {
    EventDelegate.Add (transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);

    UICamera.filterEventNotifyByTag.Add ("MessageDialog");
    // The close icon is found directly under the root, not under Panel, and it submits the same
    // way Okay does.
    transform.Find ("Close").GetComponent<UIEventListener> ().onClick += gameObj => { OnClickOkay ();
    };
    PanelForOverlay.ShowShadow ();

  }
}
