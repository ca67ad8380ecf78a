/*
 * Explains locking reference images and asks for confirmation before locking the selectables it
 * was created for. Zenject calls Init with the preferences, the hiding service, the shadow root
 * and the selectables, and this happens before Start. Start parents the dialog under the depth-1
 * overlay, creates a shadow just below it, wires the buttons and subscribes to shortcut keys. Okay
 * locks the selectables as an undoable action; Cancel only closes. The don't-show-again toggle
 * flips a stored preference.
 */
using Studio.Application.Actions;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.DataModel.Model;
using Studio.PreferencesFramework.PreferenceTypes;
using Studio.View.Overlay;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class LockReferenceImageDialog : MonoBehaviour {
  [SerializeField] UIButton _buttonOkay;
  [SerializeField] UIButton _buttonCancel;
  [SerializeField] SBButton _buttonDontShowAgain;
  [SerializeField] SBButton _buttonClose;
  [SerializeField] UIDragObject _dragObject;
  [SerializeField] UIWidget _widget;
  private IReferenceImagePreferences _referenceImagePreferences;
  private ISelectableHidingService _selectableHidingService;
  private IOverlayShadowRoot _overlayShadowRoot;
  private IOverlayShadow _overlayShadow;
  /// <summary>
  /// The selectables that Okay locks. They come in through the Factory's parameter.
  /// </summary>
  private IEnumerable<ISelectable> _selectableList;
  private const string k_OverlayRootGameObjectName = "PanelForOverlayDepth1";
  private GameObject _gameObjectForOverlay;

  private void Start()
  {
    _gameObjectForOverlay = GameObject.Find(k_OverlayRootGameObjectName);
    if (_gameObjectForOverlay != null)
      transform.SetParent(_gameObjectForOverlay.transform);

    transform.localScale = Vector3.one;
    transform.localPosition = Vector3.zero;

    var overlayDepth = 0;

    if (_gameObjectForOverlay != null)
      overlayDepth = _gameObjectForOverlay.GetComponent<UIPanel>().depth;

    // Places the shadow one unit below the dialog widget, offset by the overlay's depth. For
    // example, widget depth 5 and overlay depth 10 give a shadow depth of 14.
    var depth = _widget.depth + overlayDepth - 1;
    _overlayShadow = _overlayShadowRoot.Create(depth, tag, true);

    _dragObject.restrictWithinPanel = true;
    _dragObject.contentRect = _widget;
    _dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

    EventDelegate.Add(_buttonClose.onClick, HandleCancel);
    EventDelegate.Add(_buttonOkay.onClick, HandleOkay);
    EventDelegate.Add(_buttonCancel.onClick, HandleCancel);
    EventDelegate.Add(_buttonDontShowAgain.onClick, HandleClickDontShowAgain);

    // The button is checked when the explanation is set not to show, which is the inverse of the
    // preference.
    _buttonDontShowAgain.IsChecked = !_referenceImagePreferences.ShowLockExplanation.Value;
    KeyboardShortCutManager.onKey += HandleOnKey;
  }

  private void HandleOnKey(KeyCode keyCode)
  {
    // The key is marked handled before the modifier check, so keys combined with modifiers are
    // consumed as well.
    KeyboardShortCutManager.IsKeyHandled = true;

    if (KeyboardShortCutManager.IsShift ||
        KeyboardShortCutManager.IsCommand ||
        KeyboardShortCutManager.IsCtrl ||
        KeyboardShortCutManager.IsAlt) {
      return;
    }

    switch (keyCode) {
      // Return and Y confirm. Escape, N and C cancel.
      case KeyCode.Return:
      case KeyCode.Y:
        HandleOkay();
        break;
      case KeyCode.Escape:
      case KeyCode.N:
      case KeyCode.C:
        HandleCancel();
        break;
    }
  }

  void OnDestroy () {
    // Disposes the shadow made in Start. The null check covers a dialog destroyed before Start
    // ran.
    _overlayShadow?.Dispose();
    KeyboardShortCutManager.onKey -= HandleOnKey;
  }

  private void HandleOkay()
  {
    // Unsubscribes right away, because Destroy is deferred to the end of the frame and a further
    // key in the meantime would otherwise run these handlers again.
    KeyboardShortCutManager.onKey -= HandleOnKey;
    _selectableHidingService.SetSelectablesLocked(_selectableList, true, UndoType.SelectablesLock);
    Destroy(gameObject);
  }

  private void HandleCancel()
  {
    KeyboardShortCutManager.onKey -= HandleOnKey;
    Destroy(gameObject);
  }

  private void HandleClickDontShowAgain()
  {
    // Flips the stored preference, then reads it back, so the button always shows the stored
    // value.
    _referenceImagePreferences.ShowLockExplanation.Toggle();
    _buttonDontShowAgain.IsChecked = !_referenceImagePreferences.ShowLockExplanation.Value;
  }

  /// <summary>
  /// Must run before Start, because Start uses _overlayShadowRoot and _referenceImagePreferences.
  /// </summary>
  [Inject]
  public void Init (IReferenceImagePreferences referenceImagePreferences, ISelectableHidingService selectableHidingService, IOverlayShadowRoot overlayShadowRoot, IEnumerable<ISelectable> selectableList) {
    _referenceImagePreferences = referenceImagePreferences;
    _selectableHidingService = selectableHidingService;
    _overlayShadowRoot = overlayShadowRoot;
    _selectableList = selectableList;
  }

  /// <summary>
  /// Creates the dialog with the selectables to lock as its only runtime argument.
  /// </summary>
  public class Factory : PlaceholderFactory<IEnumerable<ISelectable>, LockReferenceImageDialog>
  {
  }
}
