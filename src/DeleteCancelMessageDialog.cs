/*
 * Shows a modal confirm dialog with Delete and Cancel choices, and only one can be open at a time.
 * Instantiate returns null while the static current instance exists; OnDestroy clears it again.
 * The caller sets Text, the Delete button label and StrValue, which is passed back unchanged to
 * onSubmit along with whether the user confirmed. Start wires the buttons, the close icon and the
 * Return and Escape keys, and all of them end by destroying the dialog.
 */
using UnityEngine;

public class DeleteCancelMessageDialog : MonoBehaviour {
  public delegate void BoolStringDelegate (bool isYes, string strValue);
  public delegate void VoidDelegate ();
  public BoolStringDelegate onSubmit;

  /// <summary>
  /// Holds the open dialog. It is set in Instantiate and cleared in OnDestroy, and it blocks a
  /// second instance.
  /// </summary>
  private static DeleteCancelMessageDialog current;
  /// <summary>
  /// Caller-supplied value that onSubmit receives back unchanged, on both confirm and cancel.
  /// </summary>
  private string strValue;

  public static DeleteCancelMessageDialog Instantiate () {
    // Callers must handle null here, which means a dialog of this type is already showing.
    if (DeleteCancelMessageDialog.current != null) return null;

    GameObject panel;
    panel = Object.Instantiate (Resources.Load ("UI Elements/DeleteCancelMessageDialog")) as GameObject;

    GameObject panelForOverlay = GameObject.Find ("PanelForOverlay");
    if (panelForOverlay != null)
      panel.transform.SetParent (panelForOverlay.transform);

    panel.transform.localScale = Vector3.one;
    panel.transform.localPosition = Vector3.zero;

    UIDragObject dragObject = panel.GetComponent<UIDragObject> ();
    dragObject.restrictWithinPanel = true;
    dragObject.contentRect = panel.GetComponent<UIWidget> ();
    dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel> ();

    return DeleteCancelMessageDialog.current = panel.GetComponent<DeleteCancelMessageDialog> ();
  }

  public string StrValue {
    get { return this.strValue; }
    set {
      this.strValue = value;
    }
  }
  public string Text {
    set {
      transform.Find ("Panel").Find ("descriptionLabel").GetComponent<UILabel> ().text = value;
    }
  }

  public string TextInYesBtn {
    set { transform.Find ("Panel").Find ("Delete").Find ("Label").GetComponent<UILabel> ().text = value; }
  }

  /// <summary>
  /// Return confirms and Escape cancels. Other keys are ignored.
  /// </summary>
  void OnKey (GameObject obj, KeyCode keycode) {
    switch (keycode) {
    case KeyCode.Escape:
      this.OnClickCancel ();
      break;
    case KeyCode.Return:
      this.OnClickYes ();
      break;
    }
  }

  void OnClickYes () {
    if (this.onSubmit != null) {
      this.onSubmit (true, strValue);
    }
    Destroy (this.gameObject);
  }

  void OnClickCancel () {
    if (this.onSubmit != null) {
      this.onSubmit (false, strValue);
    }
    Destroy (this.gameObject);
  }

  private void OnDestroy () {
    // Removes the handler Start added to the static UICamera.onKey, so a destroyed dialog no
    // longer receives keys.
    UICamera.onKey -= new UICamera.KeyCodeDelegate (OnKey);
    UICamera.filterEventNotifyByTag.Remove ("MessageDialog");

    current = null;
    PanelForOverlay.HideShadow ();
  }

  private void Start () {
    EventDelegate.Add (transform.Find ("Panel").Find ("Delete").GetComponent<UIButton> ().onClick, OnClickYes);
    EventDelegate.Add (transform.Find ("Panel").Find ("Cancel").GetComponent<UIButton> ().onClick, OnClickCancel);
    // Closing through the title icon counts as cancel, so onSubmit still fires with false.
    transform.Find ("Panel").Find ("Title").Find ("Close").GetComponent<UIEventListener> ().onClick += gameObj => { OnClickCancel ();
    };

    UICamera.onKey += new UICamera.KeyCodeDelegate (OnKey);
    UICamera.filterEventNotifyByTag.Add ("MessageDialog");
    PanelForOverlay.ShowShadow ();
  }
}
