/*
 * Asks whether to back up and reset the cache folder after a failed start. It reports the answer
 * through events and through a UniTask completion source. Instantiate sets the message text, which
 * resizes the window, lays out the Yes and No buttons from their label widths, and places the
 * window one depth step above the overlay. Yes, No, the close icon and keyboard shortcuts each
 * raise Submitted, complete the task with a result, and destroy the window. OnDestroy raises
 * Closed and cancels the task, which has no effect once a result has been set.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.View.Dialogs;
using UnityEngine;
using Object = UnityEngine.Object;

public class FailedToInitializeTroubleShootWindow : MonoBehaviour, IErrorTroubleshootingView {
  public delegate void BoolDelegate(bool value);
  public delegate void VoidDelegate();

  public new event Action Closed;
  public event Action MoreInfoPressed;
  public event Action<bool> Submitted;

  /// <summary>
  /// Setting the text also resizes the window to fit it through adjustHeight.
  /// </summary>
  public string Text {
    set {
      transform.Find ("Panel").Find ("Msg").GetComponent<UILabel> ().text = value;
      adjustHeight();
    }
  }

  /// <summary>
  /// Always false.
  /// </summary>
  public bool IsTextFieldFocused => false;

  // 기본 라인 간격은 4px이다.
  private int SpaceY = 4;
  public static FailedToInitializeTroubleShootWindow Instantiate () {
    var panel = Object.Instantiate (Resources.Load ("UI Elements/FailedToInitializeTroubleShootWindow")) as GameObject;
    var script = panel.GetComponent<FailedToInitializeTroubleShootWindow> ();
    // The backup folder path is built into the message when the window is created, from
    // StudioPathInfoManager's cached app-data backup directory.
    script.Text = "The system will delete the current cache folder after creating\na backup folder to keep you from losing any custom parts\nor palette data. The backup folder's location will be\n" +
                  $"{StudioPathInfoManager.Instance.CachedAppDataBackupDirectory}.\nStudio will relaunch after the process is completed.\n\nDo you want to proceed the process?";
    script.adjustLayout();

    var panelForOverlay = GameObject.Find ("PanelForOverlay");
    if (panelForOverlay != null)
      panel.transform.SetParent (panelForOverlay.transform);

    panel.transform.localScale = Vector3.one;
    panel.transform.localPosition = Vector3.zero;

    UIDragObject dragObject = panel.GetComponent<UIDragObject> ();
    dragObject.restrictWithinPanel = true;
    dragObject.contentRect = panel.GetComponent<UIWidget> ();
    dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel> ();

    // Puts the inner panel two depth units above the overlay panel, so it draws over the overlay's
    // shadow.
    if (panelForOverlay != null)
      panel.transform.Find("Panel").GetComponent<UIPanel>().depth = panelForOverlay.GetComponent<UIPanel>().depth + 2;

    return script;
  }

  /// <summary>
  /// Estimates the line count from the label's printed height and sizes the window for it. Each
  /// line takes 14 px plus SpaceY. For example, a printed height of 126 with fontSize 14 gives 126
  /// / 18 = 7 lines, a bottom anchor of -60 - 126 = -186, and a height of 120 + 126 + 16 = 262.
  /// </summary>
  private void adjustHeight () {
    var targetLabel = transform.Find ("Panel").Find ("Msg").GetComponent<UILabel>();
    targetLabel.spacingY = SpaceY;

    var numberOfLines = Mathf.RoundToInt(targetLabel.printedSize.y / (targetLabel.fontSize + SpaceY));

    // The 14 here is a fixed line height and is separate from targetLabel.fontSize, which the line
    // count uses.
    targetLabel.bottomAnchor.absolute = -60 - numberOfLines * (14 + SpaceY);
    GetComponent<UIWidget>().height = 120 + numberOfLines * (14 + SpaceY) + 16;
    targetLabel.text = targetLabel.text;
    // Makes the anchored children reposition against the new size and anchor values.
    SendMessage("UpdateAnchors");
  }

  /// <summary>
  /// Lays out the buttons right to left: Yes is pulled left by its text width plus 40 px, and No
  /// sits 12 px further left and is sized the same way. For example, a Yes text width of 20 gives
  /// -60, No's right edge becomes -72, and a No text width of 18 puts its left edge at -130.
  /// </summary>
  private void adjustLayout () {
    var yesButton = transform.Find ("Panel").Find ("Yes").GetComponent<UIWidget> ();
    var noButton = transform.Find ("Panel").Find ("No").GetComponent<UIWidget> ();

    var yesLabel = yesButton.GetComponentInChildren<UILabel>();
    var noLabel = noButton.GetComponentInChildren<UILabel>();

    // CalculatePrintedSize measures with NGUIText's current settings, so each label loads its own
    // font settings first.
    yesLabel.UpdateNGUIText ();
    yesButton.leftAnchor.absolute = -(int)(NGUIText.CalculatePrintedSize (yesLabel.text).x + 10 + 30);

    noButton.rightAnchor.absolute = yesButton.leftAnchor.absolute - 12;
    noLabel.UpdateNGUIText ();
    noButton.leftAnchor.absolute = noButton.rightAnchor.absolute - (int)(NGUIText.CalculatePrintedSize (noLabel.text).x + 10 + 30);
    SendMessage("UpdateAnchors");
  }

  private void OnClickOkay () {
    // Submitted fires before the task completes and before the deferred Destroy. Callers therefore
    // see the answer while the window still exists.
    this.Submitted?.Invoke (true);
    this._tcs.TrySetResult (true);
    Destroy (this.gameObject);
  }

  private void OnClickNo () {
    this.Submitted?.Invoke (false);
    this._tcs.TrySetResult (false);
    Destroy (this.gameObject);
  }

  /// <summary>
  /// Only raises the event and leaves the window open.
  /// </summary>
  private void OnClickMoreInfo () {
    MoreInfoPressed?.Invoke ();
  }

  private void OnClickCancel () {
    Submitted?.Invoke(false);
    this._tcs.TrySetResult (false);
    Destroy (this.gameObject);
  }
  /// <summary>
  /// Completes once, from whichever of Yes, No, cancel or OnDestroy comes first, because the Try
  /// methods ignore later calls.
  /// </summary>
  private readonly UniTaskCompletionSource<bool> _tcs = new UniTaskCompletionSource<bool> ();

  /// <summary>
  /// Resolves on the same task as AwaitResultAsync. Closing without an answer ends it as cancelled,
  /// which surfaces as a cancellation exception for awaiters.
  /// </summary>
  public new UniTask AwaitClose() {
    return _tcs.Task;
  }

  public UniTask<bool> AwaitResultAsync()
  {
    return _tcs.Task;
  }

  private void OnDestroy () {
    UICamera.filterEventNotifyByTag.Remove ("PopUpMessage");
    PanelForOverlay.HideShadow ();

    // Removes the handler from both managers because Start subscribes to only one of them.
    // Removing a handler that was never added leaves a C# event unchanged.
    KeyboardShortCutManager.onKey            -= this.HandleOnKey;
    Ins_KeyboardShortCutManager.onKey        -= this.HandleOnKey;

    // Raised on every close path, including Close() and Destroy calls from outside.
    this.Closed?.Invoke ();
    this._tcs.TrySetCanceled ();
  }

  private void Start () {
    UICamera.filterEventNotifyByTag.Add ("PopUpMessage");

    var yesButton = transform.Find ("Panel").Find ("Yes").GetComponent<UIButton> ();
    var noButton  = transform.Find ("Panel").Find ("No").GetComponent<UIButton> ();
    var moreInfoButton = transform.Find("Panel").Find("MoreInfo").GetComponent<UIButton>();

    EventDelegate.Add (yesButton.onClick, OnClickOkay);
    EventDelegate.Add (noButton.onClick, OnClickNo);
    EventDelegate.Add (moreInfoButton.onClick, OnClickMoreInfo);
    transform.Find ("Panel").Find ("Title").Find ("Close").GetComponent<UIEventListener> ().onClick += gameObj => { OnClickCancel (); };

    PanelForOverlay.ShowShadow ();
    // Subscribes to the regular shortcut manager if it exists, and otherwise to the Ins_ variant.
    if (KeyboardShortCutManager.current != null) {
      KeyboardShortCutManager.onKey += this.HandleOnKey;
    } else if (Ins_KeyboardShortCutManager.current != null) {
      Ins_KeyboardShortCutManager.onKey += this.HandleOnKey;
    }
  }

  private void HandleOnKey (KeyCode keyCode) {
    // The key is marked handled before the modifier check, so keys combined with modifiers are
    // consumed too, even though they are then ignored.
    KeyboardShortCutManager.IsKeyHandled = true;

    if (KeyboardShortCutManager.IsShift      ||
        KeyboardShortCutManager.IsCommand    ||
        KeyboardShortCutManager.IsCtrl       ||
        KeyboardShortCutManager.IsAlt) {
      return;
    }

    switch (keyCode){
      case KeyCode.Escape:
      case KeyCode.C:
        this.OnClickCancel ();
        return;

      // G only recomputes the message layout and does not close the window.
      case KeyCode.G:
        this.adjustHeight();
        return;

      case KeyCode.N:
        this.OnClickNo ();
        return;

      case KeyCode.Y:
        this.OnClickOkay ();
        return;
    }
  }

  public void Close()
  {
    Object.Destroy(this.gameObject);
  }

  /// <summary>
  /// Always reports the event as unhandled.
  /// </summary>
  public bool HandleCustomEvent<T>(T evt)
  {
    return false;
  }
}
