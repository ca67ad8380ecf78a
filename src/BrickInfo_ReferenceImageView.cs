/*
 * Binds the info panel to one selected reference image. It keeps the panel's size, opacity, lock,
 * overlay, link-scale and name widgets in step with that image. ChangeInfo takes the first
 * selected item, and SetReferenceImage moves the event subscriptions from the previous image to it
 * and refreshes each widget. After that, the image's own update events keep the widgets current.
 * User edits travel the other way: the handlers parse the text, convert it through the size-unit
 * preference, and push the change through the transform, hiding or reference-image service with an
 * undo entry. The Zenject Init must have run before the first ChangeInfo, because
 * SetReferenceImage reads the preferences.
 */
using Studio.Application.Actions;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.DataModel.Model;
using Studio.DataModel.Preferences.DataTypes;
using System.Linq;
using UnityEngine;
using Script;

using Zenject;

/// <summary>
/// Reference Image info here
/// </summary>
public class BrickInfo_ReferenceImageView : MonoBehaviour
{
    [SerializeField] private UILabel _nameLabel;

    [SerializeField] private UIInput _inputSizeX;
    [SerializeField] private UIInput _inputSizeY;
    [SerializeField] private UIInput _inputOpacity;

    [SerializeField] private BrickInfo_ReferenceImage_SizeUnit _sizeUnitPopup;

    [SerializeField] private SBButton _linkScaleCheckbox;
    [SerializeField] private SBButtonColor _linkScaleButton2;

    [SerializeField] private UIButton _lockButton;
    [SerializeField] private SBButton _overlayToggle;

    /// <summary>
    /// Fetched from the lock button's GameObject in Awake; UpdateLockButton writes the lock prompt
    /// here.
    /// </summary>
    private UILabel _lockLabel;

    /// <summary>
    /// The image whose events this view is subscribed to; it stays null until the first ChangeInfo,
    /// and every handler except UpdateNameText assumes it is set.
    /// </summary>
    private ReferenceImage _referenceImage;

    private IReferenceImagePreferences _referenceImagePreferences;
    private ISelectableTransformService _selectableTransformService;
    private ISelectableHidingService _selectableHidingService;
    private IReferenceImageService _referenceImageService;
    private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;

    public const string LockButtonTextUnlocked = "Lock to pin";
    public const string LockButtonTextLocked = "Unlock to move";

    /// <summary>
    /// Each text input commits on both submit and deselect, so leaving a field after editing it
    /// applies the value just as pressing enter does.
    /// </summary>
    private void InitEventHandler()
    {
        EventDelegate.Add(_inputSizeX.onSubmit, OnSizeXInputChanged);
        EventDelegate.Add(_inputSizeX.onDeselected, OnSizeXInputChanged);
        EventDelegate.Add(_inputSizeY.onSubmit, OnSizeYInputChanged);
        EventDelegate.Add(_inputSizeY.onDeselected, OnSizeYInputChanged);
        EventDelegate.Add(_inputOpacity.onSubmit, OnOpacityInputChanged);
        EventDelegate.Add(_inputOpacity.onDeselected, OnOpacityInputChanged);

        EventDelegate.Add(_linkScaleCheckbox.onClick, OnClickLinkScaleCheckbox);

        EventDelegate.Add(_lockButton.onClick, OnClickLockButton);

        EventDelegate.Add(_overlayToggle.onClick, OnClickOverlayButton);

        _sizeUnitPopup.SelectionChanged += OnUnitInputChanged;
    }

    // works before Start()
    private void Awake()
    {
        _lockLabel = _lockButton.GetComponent<UILabel>();
    }

    private void Start()
    {
        InitEventHandler();
    }

    public void ChangeInfo()
    {
        // The explicit cast requires a ReferenceImage at index 0 of the selection, or the cast
        // throws; reselecting the image already shown returns early, leaving subscriptions and
        // widgets untouched.
        var selected = (ReferenceImage)SelectionManager.Instance.SelectingListSelectables[0];

        if (selected == _referenceImage)
            return;

        SetReferenceImage(selected);
    }

    private void SetReferenceImage(ReferenceImage selected)
    {
        // unsubscribe from current
        if (_referenceImage != null)
        {
            _referenceImage.TransformUpdated -= UpdateTransformInputs;
            _referenceImage.OpacityUpdated -= UpdateOpacityInput;
            _referenceImage.LockedStateUpdated -= UpdateLockButton;
            _referenceImage.OverlayStateUpdated -= UpdateOverlayButton;
            _referenceImage.CustomNameUpdated -= UpdateNameText;
        }

        _referenceImage = selected;

        // subscribe to new
        if (_referenceImage != null)
        {
            _referenceImage.TransformUpdated += UpdateTransformInputs;
            _referenceImage.OpacityUpdated += UpdateOpacityInput;
            _referenceImage.LockedStateUpdated += UpdateLockButton;
            _referenceImage.OverlayStateUpdated += UpdateOverlayButton;
            _referenceImage.CustomNameUpdated += UpdateNameText;
        }

        // Callers pass a non-null image, since of these refresh calls only UpdateNameText
        // tolerates a null _referenceImage.
        UpdateTransformInputs();
        UpdateOpacityInput();
        UpdateLinkScaleCheckbox();
        UpdateLockButton();
        UpdateOverlayButton();
        UpdateNameText();

        // The dropdown text comes from the stored preference rather than from the image, because
        // the unit is kept in preferences.
        _sizeUnitPopup.SetInitialText(_referenceImagePreferences.SizeUnit.Value.UnitString());
    }

    /// <summary>
    /// Changing the unit alters only how sizes are displayed; the image's scale is untouched and
    /// the fields are re-rendered in the new unit.
    /// </summary>
    private void OnUnitInputChanged(ReferenceImageSizeUnit unit)
    {
        _referenceImagePreferences.SizeUnit.Value = unit;
        UpdateTransformInputs();
    }

    /// <summary>
    /// Toggles FreeScaling; when linking is switched back on, Y is snapped to X and sent through
    /// SetScale so the snap is recorded for undo, while switching linking off leaves the scale
    /// alone.
    /// </summary>
    private void OnClickLinkScaleCheckbox()
    {
        _referenceImage.FreeScaling = !_referenceImage.FreeScaling;
        UpdateLinkScaleCheckbox();

        // if we need to link scaling now, set the scale to match
        if (!_referenceImage.FreeScaling)
        {
            var scale = _referenceImage.Scale;
            scale.y = scale.x; // y now matches x
            SetScale(scale);
        }
    }

    private void OnClickLockButton()
    {
        // The services take sequences, so the single image is wrapped in a one-element sequence.
        var referenceImages = Enumerable.Repeat(_referenceImage, 1);

        // Locking an unlocked image while the explanation preference is on only opens the dialog
        // with the images and locks nothing here; unlocking, or locking with the explanation off,
        // toggles the state directly with an undo entry.
        if(!_referenceImage.IsLocked && _referenceImagePreferences.ShowLockExplanation.Value)
        {
            // show explanation
            _lockReferenceImageDialogFactory.Create(referenceImages);
        }
        else
        {
            // toggle Locked
            _selectableHidingService.SetSelectablesLocked(referenceImages, !_referenceImage.IsLocked, UndoType.Add);
        }
    }

    private void OnClickOverlayButton()
    {
        var referenceImages = Enumerable.Repeat(_referenceImage, 1);

        // toggle Is Overlay
        _referenceImageService.SetReferenceImageOverlay(referenceImages, !_referenceImage.IsOverlay, UndoType.Add);
    }

    /// <summary>
    /// Turns the typed width into a scale: scale.x = typed value × unit multiplier ÷ the image's
    /// unscaled width. With multiplier 10, typed 5 and local width 25, scale.x = 5×10/25 = 2, and
    /// linking makes Y 2 as well. Unparsable text re-renders the current value instead of applying
    /// anything.
    /// </summary>
    private void OnSizeXInputChanged()
    {
        float unitMultiplier = _referenceImagePreferences.SizeUnit.Value.UnitMultiplier();
        float baseSizeX = _referenceImage.LocalSize.x;
        if (float.TryParse(_inputSizeX.value, out var userSizeX))
        {
            var scale = new Vector3(userSizeX * unitMultiplier / baseSizeX, _referenceImage.Scale.y, 1);
            if (!_referenceImage.FreeScaling)
                scale.y = scale.x;

            SetScale(scale);
        }
        else
        {
            // reset field to original value
            UpdateTransformInputs();
        }
    }

    /// <summary>
    /// The height counterpart of OnSizeXInputChanged: scale.y comes from the typed value, and
    /// linking copies it into X.
    /// </summary>
    private void OnSizeYInputChanged()
    {
        float unitMultiplier = _referenceImagePreferences.SizeUnit.Value.UnitMultiplier();
        float baseSizeY = _referenceImage.LocalSize.y;
        if (float.TryParse(_inputSizeY.value, out var userSizeY))
        {
            var scale = new Vector3(_referenceImage.Scale.x, userSizeY * unitMultiplier / baseSizeY, 1);
            if (!_referenceImage.FreeScaling)
                scale.x = scale.y;

            SetScale(scale);
        }
        else
        {
            // reset field to original value
            UpdateTransformInputs();
        }
    }

    private void OnOpacityInputChanged()
    {
        if (float.TryParse(_inputOpacity.value, out var userOpacity))
        {
            // The field holds a percentage, so 75 becomes 0.75; out-of-range input is clamped, so
            // 150 gives 1 and -20 gives 0.
            float opacity = Mathf.Clamp01(userOpacity * 0.01f);

            _referenceImageService.SetReferenceImageOpacity(Enumerable.Repeat(_referenceImage, 1), opacity, UndoType.Add);
        }
        else
        {
            // reset field to original value
            UpdateOpacityInput();
        }
    }

    /// <summary>
    /// Brackets the scale change between Begin and End on the transform service so that, with
    /// UndoType.Add, it is recorded for undo; the two calls must stay paired.
    /// </summary>
    private void SetScale(Vector3 scale)
    {
        _selectableTransformService.BeginTransformingSelectable(_referenceImage);
        {
            _referenceImage.Scale = scale;
        }
        _selectableTransformService.EndTransformingSelectables(UndoType.Add);
    }

    private void UpdateTransformInputs()
    {
        // Displayed size is local size times scale divided by the unit multiplier, the inverse of
        // the input handlers; local size (25, 20), scale (2, 2) and multiplier 10 show 5 and 4.
        float sizeMultiplier = _referenceImagePreferences.SizeUnit.Value.UnitMultiplier();
        Vector3 size = Vector3.Scale(_referenceImage.LocalSize, _referenceImage.Scale) / sizeMultiplier;

        _inputSizeX.value = size.x.ToString();
        _inputSizeY.value = size.y.ToString();
    }

    private void UpdateOpacityInput()
    {
        // Opacity is stored from 0 to 1 and shown as a percentage, so 0.75 displays as 75.
        _inputOpacity.value = (_referenceImage.Opacity * 100f).ToString();
    }

    private void UpdateLinkScaleCheckbox()
    {
        // Both controls mirror the same state: checked means linked, that is FreeScaling is off.
        _linkScaleCheckbox.IsChecked = !_referenceImage.FreeScaling;
        _linkScaleButton2.IsChecked = !_referenceImage.FreeScaling;
    }

    private void UpdateLockButton()
    {
        // The label names the action the button performs next, so an unlocked image shows the lock
        // prompt and a locked one the unlock prompt.
        _lockLabel.text = _referenceImage.IsLocked ? LockButtonTextLocked: LockButtonTextUnlocked;
    }

    private void UpdateOverlayButton()
    {
        _overlayToggle.IsChecked = _referenceImage.IsOverlay;
    }

    private void UpdateNameText()
    {
        // Falls back from a null or empty custom name to the default name, and shows an empty
        // label when there is no image at all.
        var name = _referenceImage?.CustomName;
        if (string.IsNullOrEmpty(name))
        {
            name = _referenceImage?.DefaultName;
        }
        _nameLabel.text = name ?? string.Empty;
    }

    /// <summary>
    /// Injected by zenject
    /// </summary>
    [Inject]
    public void Init(IReferenceImagePreferences referenceImagePreferences,
        ISelectableTransformService selectableTransformService,
        ISelectableHidingService selectableHidingService,
        IReferenceImageService referenceImageService,
        LockReferenceImageDialog.Factory lockReferenceImageDialogFactory)
    {
        _referenceImagePreferences = referenceImagePreferences;
        _selectableTransformService = selectableTransformService;
        _selectableHidingService = selectableHidingService;
        _referenceImageService = referenceImageService;
        _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory; 
    }

}
