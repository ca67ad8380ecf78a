/*
 * Edits appearance preferences inside a preferences window, using apply and cancel. Start reads
 * the stored values from the Preferences singleton into the widgets and into two copies of each
 * setting: a working value and an original. It then wires the widget handlers and the window's
 * OnOkay and OnCancel. Widget handlers change only the working fields and flag the window as
 * changed. The exception is the background color picker, which writes the preference live so the
 * colour can be previewed. HandleApply copies the working values into Preferences; HandleCancel
 * restores them from the originals.
 */
using Script.PriviNex.Analytics;
using UnityEngine;

public class Preference_Appearance : MonoBehaviour
{
    [SerializeField]
    private UIEventListener _backgroundColorEventListener;

    [SerializeField]
    private UISprite _backgroundColorSprite;

    [SerializeField]
    private SBButton _buildingPaletteHorizontalLayoutButton;

    [SerializeField]
    private SBButton _buildingPaletteVerticalLayoutButton;

    [SerializeField]
    private SBButton _duplexGroundCheckBox;

    [SerializeField]
    private UnityEngine.Texture2D _defaultRotationGizmoTexture;

    [SerializeField]
    private UnityEngine.Texture2D _defaultMoveGizmoTexture;

    [SerializeField]
    private SBButton _gizmoSizeDefaultButton;

    [SerializeField]
    private SBButton _gizmoSizeLargeButton;

    [SerializeField]
    private UITexture _gizmoSizeMoveToolPreview;

    [SerializeField]
    private UITexture _gizmoSizeRotationToolPreview;

    [SerializeField]
    private UnityEngine.Texture2D _largeRotationGizmoTexture;

    [SerializeField]
    private UnityEngine.Texture2D _largeMoveGizmoTexture;

    [SerializeField]
    private SBButton _maxFrameRate30RadioButton;

    [SerializeField]
    private SBButton _maxFrameRate60RadioButton;

    [SerializeField]
    private SBButton _outlineEdgeCheckBox;

    [SerializeField]
    private UIScrollBar _renderingQualitySlider;

    [SerializeField]
    private PreferencesWindow _preferencesWindow;

    [SerializeField]
    private SBButton _showOriginIndicatorToggle;

    /// <summary>
    /// Working values edited by the widgets; they reach Preferences only when HandleApply runs.
    /// </summary>
    private Color _backgroundColor;

    private bool _useOutlineEdge;
    /// <summary>
    /// Holds -1 until UpdateComponents replaces it with the stored level; the slider maps levels 0
    /// to 4 onto its 0 to 1 range.
    /// </summary>
    private int _renderQualityLevel = -1;
    private bool _useVerticalBuildingPalette;
    private bool _useDuplexGround;
    private bool _use64FrameRate;
    private bool _showOriginIndicator;
    private bool _useLargeGizmo;

    /// <summary>
    /// Snapshot taken in UpdateComponents when the panel starts; HandleCancel copies these back
    /// into the working fields.
    /// </summary>
    private Color _originalBackgroundColor;

    private bool _originalOutlineEdge;
    private int _originalRenderQualityLevel;
    private bool _originalUseVerticalBuildingPalette;
    private bool _originalUseDuplexGround;
    private bool _originalUse64FrameRate;
    private bool _originalShowOriginIndicator;
    private bool _originalUseLargeGizmo;

    private Preferences _preferences;

    private void HandleApply()
    {
        // Called through the window's OnOkay; every working value is written to Preferences on
        // each call.
        this._preferences.Appearance.RenderingQuality.Value = this._renderQualityLevel;
        this._preferences.Appearance.BackGroundColor.Value = this._backgroundColor;
        this._preferences.Appearance.OutlineEdge.Value = this._useOutlineEdge;
        this._preferences.Appearance.DuplexGround.Value = this._useDuplexGround;
        this._preferences.LayoutInfo.IsUseVerticalBuildingPalette = this._useVerticalBuildingPalette;
        this._preferences.Appearance.UseMaxFrameRate60.Value = this._use64FrameRate;

        // Comparing with the stored value means the analytics event is reported, carrying the new
        // state, only when the indicator setting actually changes.
        if (this._showOriginIndicator != this._preferences.Appearance.ShowOriginIndicator.Value)
        {
            EventTrackingHelper.Instance.ReportAnalyticsEvent(new ToggleOriginIndicatorAnalyticsEvent(
                this._showOriginIndicator));

            this._preferences.Appearance.ShowOriginIndicator.Value = this._showOriginIndicator;
        }

        this._preferences.Appearance.UseLargeGizmo.Value = this._useLargeGizmo;
    }

    private void HandleCancel()
    {
        // The background color preference is also reset because the picker writes it live while
        // editing. The other settings were never written to Preferences, so only their working
        // fields need to revert.
        this._backgroundColor = this._originalBackgroundColor;
        this._preferences.Appearance.BackGroundColor.Value = this._originalBackgroundColor;
        this._backgroundColorSprite.color = this._originalBackgroundColor;
        this._useOutlineEdge = this._originalOutlineEdge;
        this._renderQualityLevel = this._originalRenderQualityLevel;
        this._useVerticalBuildingPalette = this._originalUseVerticalBuildingPalette;
        this._useDuplexGround = this._originalUseDuplexGround;
        this._use64FrameRate = this._originalUse64FrameRate;
        this._showOriginIndicator = this._originalShowOriginIndicator;
        this._useLargeGizmo = this._originalUseLargeGizmo;
    }

    /// <summary>
    /// Removes the handlers that InitEventListener added, so the window no longer calls into this
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        this._preferencesWindow.OnOkay -= this.HandleApply;
        this._preferencesWindow.OnCancel -= this.HandleCancel;
    }

    private void Start()
    {
        // UpdateComponents reads through _preferences, and the handlers wired by InitEventListener
        // depend on the working fields that UpdateComponents fills, so this order is required.
        this._preferences = Preferences.Instance;

        this.UpdateComponents();
        this.InitEventListener();
    }

    /// <summary>
    /// Keeps the default and large buttons mutually exclusive. It also swaps both preview textures
    /// to the set that matches _useLargeGizmo.
    /// </summary>
    private void UpdateGizmoSize()
    {
        this._gizmoSizeDefaultButton.IsChecked = !this._useLargeGizmo;
        this._gizmoSizeLargeButton.IsChecked = this._useLargeGizmo;

        if (this._useLargeGizmo)
        {
            this._gizmoSizeRotationToolPreview.mainTexture = this._largeRotationGizmoTexture;
            this._gizmoSizeMoveToolPreview.mainTexture = this._largeMoveGizmoTexture;
        }
        else
        {
            this._gizmoSizeRotationToolPreview.mainTexture = this._defaultRotationGizmoTexture;
            this._gizmoSizeMoveToolPreview.mainTexture = this._defaultMoveGizmoTexture;
        }
    }

    private void UpdateComponents()
    {
        this._backgroundColorSprite.color = this._preferences.Appearance.BackGroundColor.Value;

        // Hot fix : the background alpha can be below 1. Use full alpha (1.0) for the preview.
        if (_backgroundColorSprite.color.a < 1.0f)
        {
            _backgroundColorSprite.color = new Color(_backgroundColorSprite.color.r, _backgroundColorSprite.color.g, _backgroundColorSprite.color.b, 1.0f);
        }

        this._outlineEdgeCheckBox.IsChecked = this._preferences.Appearance.OutlineEdge.Value;
        this._duplexGroundCheckBox.IsChecked = this._preferences.Appearance.DuplexGround.Value;
        // The two layout buttons form a radio pair driven by one stored flag, so exactly one of
        // them is checked.
        this._buildingPaletteHorizontalLayoutButton.IsChecked = !this._preferences.LayoutInfo.IsUseVerticalBuildingPalette;
        this._buildingPaletteVerticalLayoutButton.IsChecked = this._preferences.LayoutInfo.IsUseVerticalBuildingPalette;
        // Divides the stored level by 4 to place the slider; for example, level 3 gives 0.75. The
        // onChange handler reverses this with rounding.
        this._renderingQualitySlider.value = this._preferences.Appearance.RenderingQuality.Value / 4.0f;
        this._maxFrameRate30RadioButton.IsChecked = !this._preferences.Appearance.UseMaxFrameRate60.Value;
        this._maxFrameRate60RadioButton.IsChecked = this._preferences.Appearance.UseMaxFrameRate60.Value;
        this._showOriginIndicatorToggle.IsChecked = this._preferences.Appearance.ShowOriginIndicator.Value;

        // The working and original fields keep the stored color with its real alpha; only the
        // swatch above was forced to be opaque.
        this._originalBackgroundColor = this._backgroundColor = this._preferences.Appearance.BackGroundColor.Value;
        this._useOutlineEdge = this._originalOutlineEdge = this._preferences.Appearance.OutlineEdge.Value;
        this._renderQualityLevel = this._originalRenderQualityLevel = this._preferences.Appearance.RenderingQuality.Value;
        this._useVerticalBuildingPalette = this._originalUseVerticalBuildingPalette = this._preferences.LayoutInfo.IsUseVerticalBuildingPalette;
        this._useDuplexGround = this._originalUseDuplexGround = this._preferences.Appearance.DuplexGround.Value;
        this._use64FrameRate = this._originalUse64FrameRate = this._preferences.Appearance.UseMaxFrameRate60.Value;
        this._showOriginIndicator = this._originalShowOriginIndicator = this._preferences.Appearance.ShowOriginIndicator.Value;
        this._useLargeGizmo = this._originalUseLargeGizmo = this._preferences.Appearance.UseLargeGizmo.Value;

        // Called last because it reads _useLargeGizmo, which is assigned on the line above.
        this.UpdateGizmoSize();
    }

    private void InitEventListener()
    {
        this._backgroundColorEventListener.onClick += delegate (GameObject obj)
        {
            // The working color is captured when the picker opens, so the picker's cancel can put
            // the preference back to it.
            Color prevColor = this._backgroundColor;
            ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
            dialog.onColorChange += delegate (Color color)
            {
                // Each change in the picker goes straight to the preference as a live preview. The
                // working field and the swatch change only on the picker's OK.
                this._preferences.Appearance.BackGroundColor.Value = color;
            };
            dialog.onOkay += delegate (Color color)
            {
                // Forces the picked color opaque, matching the swatch rule in UpdateComponents;
                // for example, an alpha of 0.5 becomes 1.
                if (color.a < 1.0f)
                {
                    color.a = 1.0f;
                }

                this._backgroundColorSprite.color = color;
                this._backgroundColor = color;
                if (this._preferencesWindow != null)
                {
                    this._preferencesWindow.IsChanged = true;
                }
            };
            dialog.onCancel += delegate ()
            {
                // Restores the preference to the color from before the dialog opened. The working
                // field was not touched, so it still equals prevColor.
                this._preferences.Appearance.BackGroundColor.Value = prevColor;

                if (this._preferencesWindow != null)
                {
                    this._preferencesWindow.IsChanged = true;
                }
            };
        };

        EventDelegate.Add(this._outlineEdgeCheckBox.onClick, delegate ()
        {
            // Toggles the working flag and mirrors it into the checkbox; Preferences changes only
            // when HandleApply runs.
            this._useOutlineEdge = !this._useOutlineEdge;
            this._outlineEdgeCheckBox.IsChecked = this._useOutlineEdge;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._buildingPaletteHorizontalLayoutButton.onClick, delegate ()
        {
            // Assigns the value instead of toggling it, so clicking the already selected layout
            // button again leaves the state unchanged.
            this._useVerticalBuildingPalette = false;
            this._buildingPaletteHorizontalLayoutButton.IsChecked = !this._useVerticalBuildingPalette;
            this._buildingPaletteVerticalLayoutButton.IsChecked = this._useVerticalBuildingPalette;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._buildingPaletteVerticalLayoutButton.onClick, delegate ()
        {
            this._useVerticalBuildingPalette = true;
            this._buildingPaletteHorizontalLayoutButton.IsChecked = !this._useVerticalBuildingPalette;
            this._buildingPaletteVerticalLayoutButton.IsChecked = this._useVerticalBuildingPalette;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._renderingQualitySlider.onChange, delegate ()
        {
            // Rounding snaps the slider to five levels; for example, 0.6 × 4 = 2.4 becomes level 2
            // and 0.65 × 4 = 2.6 becomes level 3.
            this._renderQualityLevel = Mathf.RoundToInt(this._renderingQualitySlider.value * 4.0f);
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._duplexGroundCheckBox.onClick, delegate ()
        {
            this._useDuplexGround = !this._useDuplexGround;
            this._duplexGroundCheckBox.IsChecked = this._useDuplexGround;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._maxFrameRate30RadioButton.onClick, delegate ()
        {
            // The 30 and 60 buttons form a radio pair over _use64FrameRate, which HandleApply
            // stores as UseMaxFrameRate60.
            this._use64FrameRate = false;
            this._maxFrameRate30RadioButton.IsChecked = !this._use64FrameRate;
            this._maxFrameRate60RadioButton.IsChecked = this._use64FrameRate;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._maxFrameRate60RadioButton.onClick, delegate ()
        {
            this._use64FrameRate = true;
            this._maxFrameRate30RadioButton.IsChecked = !this._use64FrameRate;
            this._maxFrameRate60RadioButton.IsChecked = this._use64FrameRate;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._showOriginIndicatorToggle.onClick, delegate ()
        {
            this._showOriginIndicator = !this._showOriginIndicator;
            this._showOriginIndicatorToggle.IsChecked = this._showOriginIndicator;
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        // The window's OK and Cancel drive the commit and the revert; OnDestroy removes these same
        // two handlers.
        this._preferencesWindow.OnOkay += this.HandleApply;
        this._preferencesWindow.OnCancel += this.HandleCancel;

        InitGizmoSizeEventHandler();
    }

    private void InitGizmoSizeEventHandler()
    {
        EventDelegate.Add(this._gizmoSizeDefaultButton.onClick, delegate ()
        {
            // Each size button sets the flag, then UpdateGizmoSize refreshes both buttons and both
            // previews together.
            this._useLargeGizmo = false;
            this.UpdateGizmoSize();
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });

        EventDelegate.Add(this._gizmoSizeLargeButton.onClick, delegate ()
        {
            this._useLargeGizmo = true;
            this.UpdateGizmoSize();
            if (this._preferencesWindow != null)
            {
                this._preferencesWindow.IsChanged = true;
            }
        });
    }
}
