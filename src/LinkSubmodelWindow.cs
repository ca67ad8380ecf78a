/*
 * Lets the user pick one of the models that own the currently selected parts, then reports the
 * choice. Instantiate loads the prefab, places it under the overlay panel and limits dragging.
 * Start collects the distinct models from SelectionManager's selection into the drop-down, selects
 * the first one, and updates selectingModel as the user picks items. Okay reports true with the
 * chosen model; Cancel and the close icon report false with whatever model is selected. Every path
 * destroys the window.
 */
using UnityEngine;

public class LinkSubModelWindow : MonoBehaviour {
  public delegate void BoolModelDelegate (bool value, LDrawModel model);
  public delegate void VoidDelegate ();
  public BoolModelDelegate onSubmit;

  /// <summary>
  /// Starts as the first model the set enumerates in Start, and afterwards follows the drop-down's
  /// item data.
  /// </summary>
  private LDrawModel selectingModel;

  public static LinkSubModelWindow Instantiate() {
    GameObject panel;
    panel = Object.Instantiate (Resources.Load ("UI Elements/LinkSubModelsWindow")) as GameObject;
    LinkSubModelWindow script = panel.GetComponent<LinkSubModelWindow> ();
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

  // ======================
  #region # OnClick Functions
  void OnClickOkay () {
    if (this.onSubmit != null) {
      this.onSubmit (true, selectingModel);
    }
    Destroy (this.gameObject);
  }

  void OnClickNo () {
    // The cancel path still passes the current model, so callers must test the flag rather than
    // the model for null.
    if (this.onSubmit != null) {
      this.onSubmit (false, selectingModel);
    }
    Destroy (this.gameObject);
  }

  #endregion
  // ======================

  private void OnDestroy () {
    // Removes the filter tag Start added and hides the shadow Start showed, keeping the overlay
    // state paired.
    UICamera.filterEventNotifyByTag.Remove ("PopUpMessage");
    PanelForOverlay.HideShadow ();
  }

  private void Start () {
    UICamera.filterEventNotifyByTag.Add ("PopUpMessage");

    var yesButton = transform.Find ("Panel").Find ("Okay").GetComponent<UIButton> ();
    var noButton = transform.Find ("Panel").Find ("Cancel").GetComponent<UIButton> ();

    EventDelegate.Add (yesButton.onClick, OnClickOkay);
    EventDelegate.Add (noButton.onClick, OnClickNo);
    transform.Find ("Panel").Find ("Title").Find ("Close").GetComponent<UIEventListener> ().onClick += gameObj => { OnClickNo (); };

    PanelForOverlay.ShowShadow ();
    // Drop Down 초기화
    SBPopupListRoot dropDownRoot = transform.Find ("Panel").Find ("DropDownMenu").GetComponent<SBPopupListRoot> ();
    // The set removes duplicates, so several selected parts in one model give a single entry. For
    // example, three parts in model A and one in model B give two entries.
    var subModels = new System.Collections.Generic.HashSet<LDrawModel> ();
    foreach (LDrawPart part in SelectionManager.Instance.SelectingList) {
      subModels.Add (part.Model);
    }
    foreach (LDrawModel subModel in subModels) {
      dropDownRoot.subItems.Add (subModel.Description);
      // subItems and subDatas are appended together, so an entry's label and its model share the
      // same index.
      dropDownRoot.subDatas.Add (subModel);
      if (this.selectingModel == null) this.selectingModel = subModel;
    }
    DropDownList dropDown = transform.Find ("Panel").Find ("DropDownMenu").GetComponent<DropDownList> ();
    // Reads the default model's description, so Start relies on the selection holding at least one
    // part.
    dropDown.targetLabel.text = this.selectingModel.Description;
    dropDown.onItemSelect += (item) => {
      // An item whose data isn't an LDrawModel makes the 'as' cast produce null.
      this.selectingModel = (item.mData as LDrawModel);
    };
  }
}
