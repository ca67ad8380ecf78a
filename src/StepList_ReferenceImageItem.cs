/*
 * Drives one step-list row that stands for a reference image. It shows the image's name, its
 * selection color and its lock, hide, overlay and trash buttons, and turns button clicks,
 * context-menu choices, hover and double-click into calls on injected services. Attaching a
 * StepList_ReferenceImageItemMeta through ReferenceImageItemMeta links the pair both ways and
 * flags the meta for refresh, and the meta later calls UpdateAll to redraw the row. Zenject fills
 * the services through Init, and Start wires the handlers and marks the row ready. Button actions
 * work on this row's image alone, while menu actions work on the current selection.
 */
using System.Collections.Generic;
using System.Linq;
using Script.Supports;
using Studio.Application.Actions;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.DataModel.Model;
using UnityEngine;
using Zenject;

public class StepList_ReferenceImageItem : MonoBehaviour
{
    [SerializeField] 
    private SBButton _lockButton;
    [SerializeField] 
    private SBButton _hideButton;
    [SerializeField] 
    private SBButton _trashButton;
    [SerializeField] 
    private SBButton _overlayButton;
    [SerializeField] 
    private UILabel _titleLabel;
    [SerializeField]
    private SBButtonColor _backgroundColor;
    [SerializeField]
    private SBButtonColor _titleLabelColor;
    /// <summary>
    /// True while the pointer is over the row or one of its buttons; it decides which action
    /// buttons are visible and which color state is used.
    /// </summary>
    private bool _isHover;
    /// <summary>
    /// Set in Start and cleared in OnDestroy; UpdateAll only redraws while it is true.
    /// </summary>
    private bool _isStarted;
    private StepList_ReferenceImageItemMeta _referenceImageItemMeta;
    private IReferenceImageService _referenceImageService;
    private ISelectableHidingService _selectableHidingService;
    private BelleMexWrapper _belleMexWrapper;
    private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;
    private IReferenceImagePreferences _referenceImagePreferences;
    private IRenameableService _renameableService;
    private ViewportsManager _viewportsManager;
    /// <summary>
    /// One-element sequence holding the attached image. The ReferenceImageItemMeta setter rebuilds
    /// it, and it is passed to the services, which take sequences.
    /// </summary>
    private IEnumerable<ReferenceImage> _referenceImagesEnumerable;

    public ReferenceImage ReferenceImage => _referenceImageItemMeta?.ReferenceImage;

    public StepList_ReferenceImageItemMeta ReferenceImageItemMeta
    {
        get => _referenceImageItemMeta;
        set
        {
            if (_referenceImageItemMeta == value) return;
            // The old meta is detached only if it still points at this row, so a meta already
            // handed to another row keeps its link.
            if (_referenceImageItemMeta is { StepItem: not null } && _referenceImageItemMeta.StepItem == this)
            {
                _referenceImageItemMeta.StepItem = null;
            }
            
            _referenceImageItemMeta = value;
            if (_referenceImageItemMeta is not null)
            {
                // Setting StepItem makes the meta subscribe to the image's state events, and the
                // flag makes its next UpdateState call redraw this row.
                _referenceImageItemMeta.StepItem = this;
                _referenceImageItemMeta.IsNeedUpdateState = true;
                _referenceImagesEnumerable = Enumerable.Repeat(ReferenceImage, 1);
            }
            else
            {
                _referenceImagesEnumerable = null;
            }
        }
    }

    /// <summary>
    /// Redraws icons, title and colors and returns true. Before Start it returns false, so the meta
    /// keeps its update flag set and tries again later.
    /// </summary>
    public bool UpdateAll()
    {
        if (_isStarted)
        {
            UpdateActionIcons();
            UpdateText();
            UpdateButtonAndTextColor();
            return true;
        }
        return false;
    }

    private void UpdateText()
    {
        // A null or empty custom name falls back to DefaultName.
        string titleText = ReferenceImage.CustomName;
        if (string.IsNullOrEmpty(titleText))
        {
            titleText = ReferenceImage.DefaultName;
        }
        _titleLabel.text = titleText;
    }

    /// <summary>
    /// Each toggle button shows while hovering or while its state is on, so a locked, hidden or
    /// overlaid image keeps its icon visible. The trash button appears only on hover.
    /// </summary>
    private void UpdateActionIcons()
    {
        _lockButton.gameObject.SetActive(_isHover || ReferenceImage.IsLocked);
        _lockButton.IsChecked = ReferenceImage.IsLocked;
        
        _hideButton.gameObject.SetActive(_isHover || ReferenceImage.IsHidden);
        _hideButton.IsChecked = ReferenceImage.IsHidden;
        
        _overlayButton.gameObject.SetActive(_isHover || ReferenceImage.IsOverlay);
        _overlayButton.IsChecked = ReferenceImage.IsOverlay;
        
        _trashButton.gameObject.SetActive(_isHover);
    }
    
    /// <summary>
    /// Selected images use the Pressed color state and others use Normal; hover coloring is set in
    /// OnHoverSelfOrChild.
    /// </summary>
    public void UpdateButtonAndTextColor()
    {
        if (ReferenceImage.IsSelected)
        {
            _backgroundColor.SetState(SBButtonColor.State.Pressed);
            _titleLabelColor.SetState(SBButtonColor.State.Pressed);
        }
        else
        {
            _backgroundColor.SetState(SBButtonColor.State.Normal);
            _titleLabelColor.SetState(SBButtonColor.State.Normal);
        }
    }

    void OnClick()
    {
        StepList.current.HandleOnClickSelectable(ReferenceImage);
    }

    void OnDoubleClick()
    {
        // Moves the orbit origin of the current viewport's camera rig to the image's position.
        MenuHandler.Current.HandleSetAsOrigin(_viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl, ReferenceImage.Position);
    }
    
    /// <summary>
    /// The last entry of itemHistory is the chosen menu item, matched by its OriginalText. The
    /// branches act on the current selection, not only on this row's image.
    /// </summary>
    private void OnSelectMenuItem(List<SBMenuItem> itemHistory)
    {
        SBMenuItem confirmItem = itemHistory[0];
        switch (itemHistory[^1].OriginalText)
        {
            case "Copy":
            {
                break;
            }
            case "Rename":
            {
                // Only the first renameable selected object is renamed. The name is applied as a
                // NewAction when the input window submits.
                var renameable = SelectionManager.Instance.SelectingListSelectables
                    .OfType<IRenameable>()
                    .FirstOrDefault();
                if (renameable is not null)
                {
                    var w = TextInputWindow.Instantiate("New name", "Rename Object", renameable.CustomName);
                    w.onSubmit += text =>
                    {
                        _renameableService.SetCustomName(renameable, text, UndoType.NewAction);
                    };
                }
                break;
            }
            case "Delete":
            {
                // The brick call runs on the same selection first. When it returns true, the
                // reference-image removal is recorded as a SubAction, otherwise as a NewAction.
                var undoType = _belleMexWrapper.removeBricks(SelectionManager.Instance.SelectingList) ? UndoType.SubAction : UndoType.NewAction;
                _referenceImageService.RemoveReferenceImages(SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>(), undoType);
                break;
            }
            case "Hide":
            {
                // Uses the same undo pairing as Delete, with hidden set to true; Show below sets
                // it to false.
                var undoType = _belleMexWrapper.hideBricks(SelectionManager.Instance.SelectingList) ? UndoType.SubAction : UndoType.NewAction;
                _selectableHidingService.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables, true, undoType);
                break;
            }
            case "Show":
            {
                var undoType = _belleMexWrapper.showBricks(SelectionManager.Instance.SelectingList) ? UndoType.SubAction : UndoType.NewAction;
                _selectableHidingService.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables, false, undoType);
                break;
            }
            case "Lock":
            {
                var selectables = SelectionManager.Instance.SelectingListSelectables;
                // The new state is the inverse of the first selected object's state and is applied
                // to all of them. For example, if the first is locked and the rest are unlocked,
                // all become unlocked. Locking while the explanation preference is on opens the
                // dialog instead of locking directly.
                bool lockState = !selectables[0].IsLocked;
                if (lockState && _referenceImagePreferences.ShowLockExplanation.Value)
                {
                    _lockReferenceImageDialogFactory.Create(selectables);
                }
                else
                {
                    _selectableHidingService.SetSelectablesLocked(selectables, lockState, UndoType.NewAction);
                }
                break;
            }
            case "Overlay":
            {
                var referenceImages = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>();
                // Overlay is toggled the same way, as the inverse of the first selected reference
                // image's state.
                _referenceImageService.SetReferenceImageOverlay(referenceImages, !referenceImages.First().IsOverlay, UndoType.NewAction);
                break;
            }
        }
    }
    
    private void OnHandleMetaInfoModified()
    {
        ReferenceImageItemMeta.IsNeedUpdateState = true;
    }
    
    private void OnToggleLock() 
    {
        // Unlocking is applied at once. Locking while ShowLockExplanation is on passes the image
        // to the dialog instead of locking it here.
        bool lockState = !ReferenceImage.IsLocked;
        if (lockState && _referenceImagePreferences.ShowLockExplanation.Value)
        {
            _lockReferenceImageDialogFactory.Create(_referenceImagesEnumerable);
        }
        else
        {
            _selectableHidingService.SetSelectablesLocked(_referenceImagesEnumerable, lockState, UndoType.NewAction);
        }
    }
    
    private void OnClickDelete()
    {
        // The selection is cleared before the image is removed.
        SelectionManager.Instance.clearSelection();
        _referenceImageService.RemoveReferenceImages(_referenceImagesEnumerable, UndoType.NewAction);
    }
    
    private void OnToggleHide()
    {
        _selectableHidingService.SetSelectablesHidden(_referenceImagesEnumerable, !ReferenceImage.IsHidden, UndoType.NewAction);
    }

    private void OnToggleOverlay()
    {
        _referenceImageService.SetReferenceImageOverlay(_referenceImagesEnumerable, !ReferenceImage.IsOverlay, UndoType.NewAction);
    }

    /// <summary>
    /// Receives hover changes from the row itself (through OnHover) and from each action button.
    /// </summary>
    private void OnHoverSelfOrChild(GameObject obj, bool isOver)
    {
        // Unity's equality operator reports a destroyed object as null, so hover events that
        // arrive after destruction return here.
        if (this.gameObject == null) return;

        if (isOver && ReferenceImageItemMeta != null)
        {
            // Hovering an attached row makes the selection manager point at this image.
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(ReferenceImage, default);
        }
        else if (UICamera.currentTouch != null && (UICamera.currentTouch.current == gameObject ||
                 UICamera.currentTouch.current == _lockButton.gameObject ||
                 UICamera.currentTouch.current == _hideButton.gameObject ||
                 UICamera.currentTouch.current == _trashButton.gameObject ||
                 UICamera.currentTouch.current == _overlayButton.gameObject))
        {
            // A hover-out whose touch is still on the row or one of its buttons counts as still
            // hovering. This keeps the highlight and icons while the pointer moves between the row
            // and its buttons.
            isOver = true;
        }
        else
        {
            _backgroundColor.SetState(SBButtonColor.State.Normal);
            _titleLabelColor.SetState(SBButtonColor.State.Normal);
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo();
        }

        _isHover = isOver;
        // Hover color takes priority over selection. Leaving the row restores Pressed for a
        // selected image and Normal otherwise.
        if (ReferenceImageItemMeta != null)
        {
            if (isOver)
            {
                _backgroundColor.SetState(SBButtonColor.State.Hover);
                _titleLabelColor.SetState(SBButtonColor.State.Hover);
            }
            else if (ReferenceImage.IsSelected)
            {
                _backgroundColor.SetState(SBButtonColor.State.Pressed);
                _titleLabelColor.SetState(SBButtonColor.State.Pressed);
            }
            else
            {
                _backgroundColor.SetState(SBButtonColor.State.Normal);
                _titleLabelColor.SetState(SBButtonColor.State.Normal);
            }
        }

        UpdateActionIcons();
    }

    private void OnHover(bool isOver)
    {
        OnHoverSelfOrChild(this.gameObject, isOver);
    }

    private void InitEventHandler()
    {
        EventDelegate.Add(_lockButton.onClick, OnToggleLock);
        EventDelegate.Add(_hideButton.onClick, OnToggleHide);
        EventDelegate.Add(_trashButton.onClick, OnClickDelete);
        EventDelegate.Add(_overlayButton.onClick, OnToggleOverlay);
        
        // Context-menu choices arrive through the SBPopupListRoot on the same GameObject.
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectMenuItem;

        // Button hovers use the same handler as the row, so the row stays highlighted while the
        // pointer is on a button.
        _lockButton.GetComponent<UIEventListener>().onHover += OnHoverSelfOrChild;
        _hideButton.GetComponent<UIEventListener>().onHover += OnHoverSelfOrChild;
        _trashButton.GetComponent<UIEventListener>().onHover += OnHoverSelfOrChild;
        _overlayButton.GetComponent<UIEventListener>().onHover += OnHoverSelfOrChild;
    }

    void Start()
    {
        InitEventHandler();
        _isStarted = true;
    }

    void OnDestroy()
    {
        // Clearing the meta unlinks it, which makes it drop its image event subscriptions.
        ReferenceImageItemMeta = null;
        _isStarted = false;
    }

    /// <summary>
    /// Zenject method injection supplies the services used by the click, menu and hover handlers.
    /// </summary>
    [Inject]
    public void Init(IReferenceImageService referenceImageService,
        ISelectableHidingService selectableHidingService,
        BelleMexWrapper belleMexWrapper,
        LockReferenceImageDialog.Factory lockReferenceImageDialogFactory,
        IReferenceImagePreferences referenceImagePreferences,
        IRenameableService renameableService,
        ViewportsManager viewportsManager)
    {
        _referenceImageService = referenceImageService;
        _selectableHidingService = selectableHidingService;
        _belleMexWrapper = belleMexWrapper;
        _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
        _referenceImagePreferences = referenceImagePreferences;
        _renameableService = renameableService;
        _viewportsManager = viewportsManager;
    }
}
