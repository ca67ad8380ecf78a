/*
 * Builds and runs a settings panel for rendered images and animations: quality, floor colour and
 * favourites, light, compute device, camera, material effects, and the animation timeline. It
 * keeps its widgets in step with the shared RenderPrefAnim and RenderPref singletons. Start calls
 * initComponenets, which copies stored settings into the widgets through the Update* methods, and
 * then initEventListener, which wires widget events back into those settings. Most handlers parse
 * the widget text, write the setting, and call the matching Update* method to redraw. Camera edits
 * go to the OrbitControl as angles in radians, a pan-derived target position and a zoom scale. The
 * target position is also stored as the animation rotation axis.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Model = LDrawModel;

public class RenderImage_Contents_Animation : MonoBehaviour
{
    [HideInInspector] public SBButton m_Anim_BuildingSeq_BrickFalling;
    [HideInInspector] public UIInput m_Anim_BuildingSeq_CompletedInput;
    [HideInInspector] public UILabel m_Anim_BuildingSeq_CompletedLabel;
    [HideInInspector] public UIInput m_Anim_BuildingSeq_SequenceInput;
    [HideInInspector] public UILabel m_Anim_BuildingSeq_SequenceLabel;
    [HideInInspector] public UISlider m_Anim_BuildingSeq_Slider;
    [HideInInspector] public SBTabControl m_Anim_BuildingSeqType;
    [HideInInspector] public UIInput m_Anim_Duration;
    [HideInInspector] public SBTabControl m_Anim_FPS;
    [HideInInspector] public SBTabControl m_Anim_IsShowBuildingSeq;
    [HideInInspector] public SBTabControl m_Anim_IsShowRotation;
    [HideInInspector] public SBButton m_Anim_RotationDir_CCW;
    [HideInInspector] public SBButton m_Anim_RotationDir_CW;
    [HideInInspector] public UIInput m_Anim_RotationSpeed;
    [HideInInspector] public UISprite m_BackgroundBlocked;
    /// <summary>
    /// Camera whose field of view the FOV input writes and UpdateCameraSetup shows. The
    /// orthographic check that blocks that input reads m_preview.m_camera instead.
    /// </summary>
    [HideInInspector] public Camera m_camera;
    [HideInInspector] public UIInput m_CameraFieldOfView;
    [HideInInspector] public UISprite m_CameraFieldOfViewBlocked;
    [HideInInspector] public UIInput m_CameraPanX;
    [HideInInspector] public UIInput m_CameraPanY;
    [HideInInspector] public SBTabControl m_CameraPresetTabControl;
    [HideInInspector] public UISprite m_CameraRotBlocked;
    [HideInInspector] public UIInput m_CameraRotX;
    [HideInInspector] public UIInput m_CameraRotY;
    [HideInInspector] public UIInput m_CameraZoomScale;
    [HideInInspector] public SBTabControl m_Device;
    [HideInInspector] public UISprite m_DeviceShadow;
    [HideInInspector] public SBButton m_FloorColorFavAdd;
    [HideInInspector] public UIFlow m_FloorColorFavFlow;
    [HideInInspector] public UISprite m_FloorColorTile;
    [HideInInspector] public UIFlow m_Flow;
    [HideInInspector] public UIWidget m_GPUDriverNoti;
    [HideInInspector] public UISprite m_LightDefaultBlocked;
    [HideInInspector] public SBTabControl m_LightFollowsCameraToggle;
    [HideInInspector] public UIInput m_LightIntensityInput;
    [HideInInspector] public UISlider m_LightIntensitySlider;
    [HideInInspector] public SBPopupListRoot m_LightPosition;
    [HideInInspector] public UISprite m_LightPositionBlocked;
    [HideInInspector] public UIInput m_LightRotX;
    [HideInInspector] public UIInput m_LightRotY;
    [HideInInspector] public SBPopupListRoot m_LightType;
    [HideInInspector] public UIWidget m_MaterialEffectsStatus;
    [HideInInspector] public SBButton m_MaterialEffectsStatusScratches;
    [HideInInspector] public SBButton m_MaterialEffectsStatusStudLogo;
    [HideInInspector] public SBButton m_MaterialEffectsStatusUV;
    /// <summary>
    /// Holds the camera angles fai and theta in radians, the look-at TargetPos and the ZoomScale.
    /// Handlers set IsNeedToSetTransform after changing these fields directly.
    /// </summary>
    [HideInInspector] public OrbitControl m_orbitControl;
    [HideInInspector] public RenderImage_Preview m_preview;
    [HideInInspector] public SBTabControl m_RenderQuality;
    [HideInInspector] public UISprite m_RenderSamplesBlocked;
    [HideInInspector] public UIInput m_RenderSamplesInput;
    [HideInInspector] public UIInput m_ScratchesMax;
    [HideInInspector] public UIInput m_ScratchesMin;
    [HideInInspector] public SBTabControl m_ScratchesOnOff;
    [HideInInspector] public UIScrollView m_ScrollView;
    [HideInInspector] public CollapsableWidget m_settings_Background;
    [HideInInspector] public CollapsableWidget m_settings_CameraSetup;
    [HideInInspector] public CollapsableWidget m_settings_Device;
    [HideInInspector] public CollapsableWidget m_settings_Effects;
    [HideInInspector] public CollapsableWidget m_settings_MaterialEffects;
    [HideInInspector] public CollapsableWidget m_settings_Quality;
    [HideInInspector] public CollapsableWidget m_settings_RenderQuality;
    [HideInInspector] public SBTabControl m_StudLogoOnOff;
    [HideInInspector] public UIInput m_UVDegradationMax;
    [HideInInspector] public UIInput m_UVDegradationMin;
    [HideInInspector] public SBTabControl m_UVDegradationOnOff;

    /// <summary>
    /// Signature for listeners that receive a floor colour, used both for live previews and for the
    /// final value.
    /// </summary>
    public delegate void ColorDelegate(Color color);

    /// <summary>
    /// Used twice: as the scale between slider position and stored intensity, and as the clamp on
    /// the slider. With the value 1, an intensity of 1.5 puts the slider at 1 while the input still
    /// reads 1.5.
    /// </summary>
    private const float LIGHT_INTENSITY_SLIDER_MAX = 1f;

    /// <summary>
    /// Raised on every picker drag, on picker cancel with the colour from before, on favourite
    /// selection, and at the end of UpdateFloorColor. Listeners therefore see previews as well as
    /// committed colours.
    /// </summary>
    public ColorDelegate onChangeFloorColor;

    /// <summary>
    /// Shorthand for the animation preference singleton. Some lines still reach RenderPref.Instance
    /// directly, and those read a separate object from this one.
    /// </summary>
    private RenderPrefAnim Pref
    {
        get { return RenderPrefAnim.Instance; }
    }

    /// <summary>
    /// Favourite swatch objects in the order of the flow's children, excluding the trailing Add
    /// item. Positions here match indexes into Eyesight_FloorColorFav.
    /// </summary>
    private List<GameObject> m_FloorColorFavItems = new List<GameObject>();
    /// <summary>
    /// Index of the highlighted favourite, or -1 when none is selected. Picking a colour from the
    /// tile resets it to -1, and adding a favourite sets it to the last list entry.
    /// </summary>
    private int m_FloorColorFavSelectedIndex = -1;

    /// <summary>
    /// Wiring of event listeners happens once here. Refreshing widgets from the stored settings
    /// also reruns on every OnEnable, so values changed elsewhere show up again when the panel
    /// reopens.
    /// </summary>
    void Start()
    {
        initComponenets();
        initEventListener();
    }

    void OnEnable()
    {
        initComponenets();
    }

    /// <summary>
    /// Handles the end of any section's collapse or expand tween. It re-lays out the stacked
    /// sections first, then recomputes the scroll bounds and clamps the view, so the scroll area
    /// matches the new height.
    /// </summary>
    protected void handleChildCollapsableWidgetChanged(bool state)
    {
        m_Flow.Reposition();
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdatePosition();
    }

    /// <summary>
    /// Copies every stored setting into its widgets. The order matters only in that the favourite
    /// list is filled before UpdateFloorColor uses it for highlights.
    /// </summary>
    void initComponenets()
    {
        // Quality
        UpdateRenderQuality();

        // Floor Color
        for (int i = 0; i < m_FloorColorFavFlow.transform.childCount - 1; i++) //-1 is Add Item.
        {
            // The loop stops one short of the child count because the last child of the flow is
            // the Add button, not a swatch.
            GameObject go = m_FloorColorFavFlow.transform.GetChild(i).gameObject;
            m_FloorColorFavItems.Add(go);
        }

        UpdateFloorColor();

        // Light
        UpdateLight();

        // Device (only for Windows)
        UpdateDevice();

        // Camera Setup
        UpdateCameraSetup();

        // Material Effects
        UpdateMaterialEffects();

        // Animation
        UpdateAnimation();
        // Each building-sequence duration starts as a clickable label with its input hidden.
        // Clicking a label swaps in the input, and deselecting the input swaps back.
        m_Anim_BuildingSeq_SequenceLabel.gameObject.SetActive(true);
        m_Anim_BuildingSeq_SequenceInput.gameObject.SetActive(false);
        m_Anim_BuildingSeq_CompletedLabel.gameObject.SetActive(true);
        m_Anim_BuildingSeq_CompletedInput.gameObject.SetActive(false);
    }

    /// <summary>
    /// Registers all widget callbacks. Each one writes a preference, then redraws the affected
    /// group through its Update* method.
    /// </summary>
    void initEventListener()
    {
        // Quality
        m_RenderQuality.onActived += (index) =>
        {
            // Tab indexes map to Medium, High and VeryHigh for 0 to 2. Any other index maps to
            // Custom, which is the only mode where the sample count is editable.
            if (index == 0)
            {
                RenderPrefAnim.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.Medium;
            }
            else if (index == 1)
            {
                Pref.Eyesight_RenderQuality = RenderPref.RenderQualityT.High;
            }
            else if (index == 2)
            {
                Pref.Eyesight_RenderQuality = RenderPref.RenderQualityT.VeryHigh;
            }
            else
            {
                Pref.Eyesight_RenderQuality = RenderPref.RenderQualityT.Custom;
            }

            UpdateRenderQuality();
        };
        EventDelegate.Add(m_RenderSamplesInput.onChange, () =>
        {
            // Sample text is stored only in Custom mode. In the other modes UpdateRenderQuality
            // writes a computed sample count into the same input, and that text must not overwrite
            // the custom value.
            if(m_RenderQuality.ActivedTabIndex != 3)
            {
                return;
            }

            int value;
            if (Int32.TryParse(m_RenderSamplesInput.value, out value))
            {
                Pref.Eyesight_RenderSamplesCustom = value;
            }
        });

        // Floor Color
        RenderPref pref = RenderPref.Instance;
        // Clicking the tile opens a picker on the current floor colour. Drags only preview through
        // onChangeFloorColor, OK stores the colour and repaints the tile, and Cancel re-previews
        // the colour from before so any preview is undone.
        m_FloorColorTile.GetComponent<UIEventListener>().onClick += (go) =>
        {
            Color prevColor = pref.Eyesight_FloorColor;
            ColorPickerDialog colorPicker = ColorPickerDialog.Instantiate(prevColor);
            colorPicker.onColorChange += delegate (Color color)
            {
                if (onChangeFloorColor != null)
                    onChangeFloorColor(color);
            };
            colorPicker.onOkay += delegate (Color color)
            {
                pref.Eyesight_FloorColor = color;
                
                m_FloorColorTile.color = color;
            };
            colorPicker.onCancel += () =>
            {
                if (onChangeFloorColor != null)
                    onChangeFloorColor(prevColor);
            };

            // Choosing a colour through the tile means no favourite matches any more, so the
            // current highlight is cleared and the selection reset.
            if (m_FloorColorFavSelectedIndex != -1)
                m_FloorColorFavItems[m_FloorColorFavSelectedIndex].transform.Find("Highlight").gameObject.SetActive(false);
            m_FloorColorFavSelectedIndex = -1;
        };
        // Saves the tile's current colour as a favourite and selects the last list entry, so the
        // redraw highlights it. UpdateFloorColor hides the Add button once every slot is used.
        EventDelegate.Add(m_FloorColorFavAdd.onClick, () =>
        {
            Color color = m_FloorColorTile.color;
            pref.Add_Eyesight_FloorColorFav(color);

            m_FloorColorFavSelectedIndex = pref.Eyesight_FloorColorFav.Count - 1;
            UpdateFloorColor();
        });
        foreach (GameObject go in m_FloorColorFavItems)
        {
            // Assigned with = rather than +=, so any earlier click handler on a swatch is
            // replaced.
            go.GetComponent<UIEventListener>().onClick = new UIEventListener.VoidDelegate(OnClickFavColor);
        }

        // m_BackgroundBlocked
        m_BackgroundBlocked.GetComponent<UIEventListener>().onHover = delegate (GameObject go, bool state)
        {
            if (state)
            {
                // The blocker sprite covers the floor settings when the background is transparent.
                // Hovering over it explains why those settings are disabled.
                Services.TooltipService.Instance.ShowTooltip("Not supported for the selected file format (transparent background png).");
            }
            else
            {
                Services.TooltipService.Instance.HideTooltip();
            }
        };

        // Light
        m_LightType.onSelectMenuItem = (menuItem) =>
        {
            // The menu item's value is parsed case-insensitively as a LightT_Eyesight name.
            // Changing the type resets both light angles to 0 and the intensity to the slider
            // maximum.
            var type = (RenderPref.LightT_Eyesight)(Enum.Parse(typeof(RenderPref.LightT_Eyesight), menuItem.mValue, true));
            Pref.Eyesight_LightType = type;
            Pref.Eyesight_LightRotX = 0f;
            Pref.Eyesight_LightRotY = 0f;
            Pref.Eyesight_LightIntensity = LIGHT_INTENSITY_SLIDER_MAX;

            UpdateLight();
        };
        m_LightPosition.onSelectMenuItem = (menuItem) =>
        {
            // The property name Eyesight_LightPositoinType is spelled this way on the preference
            // class and must match it.
            var type = (RenderPref.LightPositionT)(Enum.Parse(typeof(RenderPref.LightPositionT), menuItem.mValue, true));
            Pref.Eyesight_LightPositoinType = type;

            UpdateLight();
        };
        EventDelegate.Add(m_LightRotX.onChange, () =>
        {
            float value;
            // Unparsable text is ignored, so the stored angle keeps its last valid value while the
            // user types.
            if (Single.TryParse(m_LightRotX.value, out value))
            {
                Pref.Eyesight_LightRotX = value;
                UpdateLight();
            }
        });
        EventDelegate.Add(m_LightRotY.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_LightRotY.value, out value))
            {
                Pref.Eyesight_LightRotY = value;
                UpdateLight();
            }
        });
        foreach (var button in m_LightFollowsCameraToggle.m_ContentList)
        {
            // Any button in this toggle flips the stored flag. UpdateLight then moves the active
            // tab to 0 for on and 1 for off.
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, () =>
            {
                RenderPrefAnim.Instance.Eyesight_LightFollowsCamera = !RenderPrefAnim.Instance.Eyesight_LightFollowsCamera;
                UpdateLight();
            });
        }
        EventDelegate.Add(m_LightIntensitySlider.onChange, () =>
        {
            // The slider runs from 0 to 1, so the stored intensity is the slider position times
            // LIGHT_INTENSITY_SLIDER_MAX.
            Pref.Eyesight_LightIntensity = LIGHT_INTENSITY_SLIDER_MAX * m_LightIntensitySlider.value;
            UpdateLight();
        });
        EventDelegate.Add(m_LightIntensityInput.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_LightIntensityInput.value, out value))
            {
                // Typed intensities are not clamped, so they can go above what the slider shows.
                // UpdateLight pins the slider at its end while the text keeps the typed value.
                Pref.Eyesight_LightIntensity = value;
                UpdateLight();
            }
        });

        // Device
        m_Device.onActived = (index) =>
        {
            // Tab 1 means GPU and tab 0 means CPU. UpdateDevice may switch this back off when the
            // machine does not qualify.
            Pref.Eyesight_IsUseGPU = (index == 1);
            UpdateDevice();
        };
        m_DeviceShadow.GetComponent<UIEventListener>().onHover = delegate (GameObject go, bool state)
        {
            if (state)
            {
                // The shadow covers the device section when GPU rendering is unavailable. The
                // tooltip text depends on whether the platform check reports Windows.
                if (!Studio.Application.Services.Info.SystemInfoServiceExtension.IsWindows(Studio.Application.Services.Info.ISystemInfoService.Instance))
                {
                    Services.TooltipService.Instance.ShowTooltip("GPU option is available only for Windows (NVIDIA).");
                }
                else
                {
                    Services.TooltipService.Instance.ShowTooltip("GPU option is available only for NVIDIA graphics cards.");
                }
            }
            else
            {
                Services.TooltipService.Instance.HideTooltip();
            }
        };

        // Camera Setup
        m_preview.onChangePreview += () =>
        {
            // Preview changes such as orbiting can fire while the panel is hidden. Skipping the
            // refresh then avoids writing to inactive widgets.
            if (!isActiveAndEnabled)
                return;

            UpdateCameraSetup();
        };
        m_CameraPresetTabControl.onActived += (index) =>
        {
            // Tab indexes are cast straight to CameraPresetT, so the tab order must match the enum
            // order. SetActiveTab is called with false after the preference is stored.
            var type = (RenderPref.CameraPresetT)index;
            RenderPref.Instance.Eyesight_CameraPreset = type;
            m_CameraPresetTabControl.SetActiveTab((int)type, false);

            // Rotation inputs are blocked for every preset except Custom.
            m_CameraRotBlocked.gameObject.SetActive(!(type == RenderPref.CameraPresetT.Custom));     // type == Custom;    => false
                                                                                                     // type == otherwise; => true

            float fai, theta;
            if (type == RenderPref.CameraPresetT.Custom)
            {
                // Custom keeps the camera's current angles. The fixed presets tilt by -30 degrees
                // and turn by 30, 45 or 60 degrees. Rot90 and any unknown value give a flat view,
                // fai 0 and theta 90 degrees. For example, Rot45 passes about -0.524 and 0.785
                // radians.
                fai = m_orbitControl.fai;
                theta = m_orbitControl.theta;
            }
            else
            {
                fai = -30f * Mathf.Deg2Rad;
                switch (type)
                {
                    case RenderPref.CameraPresetT.Rot30: theta = 30f * Mathf.Deg2Rad; break;
                    case RenderPref.CameraPresetT.Rot45: theta = 45f * Mathf.Deg2Rad; break;
                    case RenderPref.CameraPresetT.Rot60: theta = 60f * Mathf.Deg2Rad; break;
                    case RenderPref.CameraPresetT.Rot90:
                    default: fai = 0f; theta = 90f * Mathf.Deg2Rad; break;
                }
            }
            OnChangeRotation(fai, theta);
        };
        EventDelegate.Add(m_CameraRotX.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_CameraRotX.value, out value))
            {
                // The C# remainder keeps the sign: 725 becomes 5 and -400 becomes -40. The degrees
                // are then converted to radians for the orbit control, and the other angle is kept
                // as it is.
                value = value % 360;
                OnChangeRotation(value * Mathf.Deg2Rad, m_orbitControl.theta);
            }
        });
        EventDelegate.Add(m_CameraRotY.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_CameraRotY.value, out value))
            {
                value = value % 360;
                OnChangeRotation(m_orbitControl.fai, value * Mathf.Deg2Rad);
            }
        });
        EventDelegate.Add(m_CameraPanX.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_CameraPanX.value, out value))
            {
                // Rebuilds the target from both pan fields, reading the other field as 0 when it
                // does not parse. The camera's current right and up vectors are used, and the
                // result is also stored as the animation rotation axis.
                var targetPos = CalcTargetPosFromPan(value, ParsePanValue(m_CameraPanY.value), m_orbitControl.transform.right, m_orbitControl.transform.up);
                m_orbitControl.TargetPos = targetPos;

                RenderPrefAnim.Instance.Anim_IsUseRotationAxis = true;
                RenderPrefAnim.Instance.Anim_RotationAxis = m_orbitControl.TargetPos;
            }
        });
        EventDelegate.Add(m_CameraPanY.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_CameraPanY.value, out value))
            {
                var targetPos = CalcTargetPosFromPan(ParsePanValue(m_CameraPanX.value), value, m_orbitControl.transform.right, m_orbitControl.transform.up);
                m_orbitControl.TargetPos = targetPos;

                RenderPrefAnim.Instance.Anim_IsUseRotationAxis = true;
                RenderPrefAnim.Instance.Anim_RotationAxis = m_orbitControl.TargetPos;
            }
        });
        // Allowed zoom range, computed once. The change handler only ignores values outside it,
        // and AdjustZoomScale computes the same bounds again to clamp on deselect or submit.
        float zoomScaleMin = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
        float zoomScaleMax = OrbitControl.ConvertZoomScaleToZoomDistance(50000f);
        EventDelegate.Add(m_CameraZoomScale.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_CameraZoomScale.value, out value))
            {
                // Out-of-range text is left alone while typing, so partial input such as "1" on
                // the way to "100" does not move the camera. The clamp happens when the field
                // loses focus.
                if (value < zoomScaleMin || value > zoomScaleMax)
                {
                    return;
                }

                m_orbitControl.ZoomScale = value;
            }
        });
        EventDelegate.Add(m_CameraZoomScale.onDeselected, () => AdjustZoomScale());
        EventDelegate.Add(m_CameraZoomScale.onSubmit, () => AdjustZoomScale());
        EventDelegate.Add(m_CameraFieldOfView.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_CameraFieldOfView.value, out value))
            {
                m_camera.fieldOfView = value;
                // The field of view lives on the camera, but the orbit control is flagged so it
                // reapplies the camera transform on its next update.
                m_orbitControl.IsNeedToSetTransform = true;
            }
        });
        m_CameraFieldOfViewBlocked.GetComponent<UIEventListener>().onHover = delegate (GameObject go, bool state)
        {
            if (state)
            {
                Services.TooltipService.Instance.ShowTooltip("Field of view is available only for the perspective camera.");
            }
            else
            {
                Services.TooltipService.Instance.HideTooltip();
            }
        };

        // Material Effects
        m_settings_MaterialEffects.onFinishTween += delegate (bool state)
        {
            UpdateMaterialEffects();
        };
        EventDelegate.Add(m_MaterialEffectsStatusStudLogo.onClick, () =>
        {
            // Status-row buttons and the full on/off tabs flip the same three flags, so both views
            // always show one state.
            Pref.Eyesight_IsStudLogo = !Pref.Eyesight_IsStudLogo;

            UpdateMaterialEffects();
        });
        EventDelegate.Add(m_MaterialEffectsStatusUV.onClick, () =>
        {
            Pref.Eyesight_IsUVDegradation = !Pref.Eyesight_IsUVDegradation;

            UpdateMaterialEffects();
        });
        EventDelegate.Add(m_MaterialEffectsStatusScratches.onClick, () =>
        {
            Pref.Eyesight_IsScratches = !Pref.Eyesight_IsScratches;

            UpdateMaterialEffects();
        });
        foreach (var button in m_StudLogoOnOff.m_ContentList)
        {
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, () =>
            {
                Pref.Eyesight_IsStudLogo = !Pref.Eyesight_IsStudLogo;

                UpdateMaterialEffects();
            });
        }
        foreach (var button in m_UVDegradationOnOff.m_ContentList)
        {
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, () =>
            {
                Pref.Eyesight_IsUVDegradation = !Pref.Eyesight_IsUVDegradation;

                UpdateMaterialEffects();
            });
        }
        foreach (var button in m_ScratchesOnOff.m_ContentList)
        {
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, () =>
            {
                Pref.Eyesight_IsScratches = !Pref.Eyesight_IsScratches;

                UpdateMaterialEffects();
            });
        }
        EventDelegate.Add(m_UVDegradationMin.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_UVDegradationMin.value, out value))
            {
                // Min and max are stored as typed while editing. Range checks and ordering run
                // only on deselect, in OnDeselectMinMaxInput.
                Pref.Eyesight_UVDegradationMin = value;
            }
        });
        EventDelegate.Add(m_UVDegradationMin.onDeselected, () =>
        {
            // Both bounds are checked together whichever field loses focus, because a new min can
            // push max up.
            OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
        });
        EventDelegate.Add(m_UVDegradationMax.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_UVDegradationMax.value, out value))
            {
                Pref.Eyesight_UVDegradationMax = value;
            }
        });
        EventDelegate.Add(m_UVDegradationMax.onDeselected, () =>
        {
            OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
        });
        EventDelegate.Add(m_ScratchesMin.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_ScratchesMin.value, out value))
            {
                Pref.Eyesight_ScratchesMin = value;
            }
        });
        EventDelegate.Add(m_ScratchesMin.onDeselected, () =>
        {
            OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
        });
        EventDelegate.Add(m_ScratchesMax.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_ScratchesMax.value, out value))
            {
                Pref.Eyesight_ScratchesMax = value;
            }
        });
        EventDelegate.Add(m_ScratchesMax.onDeselected, () =>
        {
            OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
        });

        // Animation
        m_Anim_FPS.onActived = (index) =>
        {
            float value;
            // Each FPS tab button is named with its frame rate, such as "30". The chosen button's
            // name is parsed as the value, so names that are not numbers are ignored.
            if (Single.TryParse(m_Anim_FPS.m_tabButtonList[index].name, out value))
            {
                RenderPrefAnim.Instance.Anim_FPS = value;
            }
        };
        // The validator filters keystrokes to positive decimal text. Parsing can still fail on
        // partial input, which leaves the stored duration unchanged.
        m_Anim_Duration.onValidate = Ins_StyleHelper.InputValidate.onValidatePositiveFloat;
        EventDelegate.Add(m_Anim_Duration.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_Anim_Duration.value, out value))
            {
                RenderPrefAnim.Instance.Anim_Duration = value;
                UpdateAnimBuildingSeqSlider();
            }
        });
        EventDelegate.Add(m_Anim_Duration.onDeselected, () =>
        {
            // Leaving the field rewrites it from the stored duration, so unparsable or partial
            // text falls back to the last valid value.
            m_Anim_Duration.Set(RenderPrefAnim.Instance.Anim_Duration.ToString());
            UpdateAnimBuildingSeqSlider();
        });
        foreach (var button in m_Anim_IsShowBuildingSeq.m_ContentList)
        {
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, () =>
            {
                // Any button flips the flag, then the tab is set explicitly: 0 shows on and 1
                // shows off.
                RenderPrefAnim.Instance.Anim_IsShowBuildingSeq = !RenderPrefAnim.Instance.Anim_IsShowBuildingSeq;
                m_Anim_IsShowBuildingSeq.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowBuildingSeq ? 0 : 1);
            });
        }
        m_Anim_BuildingSeqType.onActived = (index) =>
        {
            // Tab 0 selects Auto. Every other index selects ShowBySteps.
            if (index == 0)
            {
                RenderPrefAnim.Instance.Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.Auto;
            }
            else
            {
                RenderPrefAnim.Instance.Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.ShowBySteps;
            }
        };
        m_Anim_BuildingSeq_SequenceLabel.GetComponent<UIEventListener>().onClick = (go) =>
        {
            m_Anim_BuildingSeq_SequenceLabel.gameObject.SetActive(false);
            m_Anim_BuildingSeq_SequenceInput.gameObject.SetActive(true);
            // Swaps the label for an editable input, focuses it and seeds it with the current
            // sequence seconds.
            m_Anim_BuildingSeq_SequenceInput.isSelected = true;

            float sequenceDur = calculateAnimBuildingSeqDur();
            m_Anim_BuildingSeq_SequenceInput.value = sequenceDur.ToString();
        };
        EventDelegate.Add(m_Anim_BuildingSeq_SequenceInput.onChange, () =>
        {
            float inputValue;
            if (float.TryParse(m_Anim_BuildingSeq_SequenceInput.value, out inputValue))
            {
                // Converts typed seconds to a share of the total and clamps it to 0..1. With a
                // duration of 10, typing 4 stores 0.4 and typing 15 stores 1.
                float ratio = inputValue / RenderPrefAnim.Instance.Anim_Duration;
                RenderPrefAnim.Instance.Anim_BuildingSeqRatio = Mathf.Max(0, Mathf.Min(1, ratio));
                UpdateAnimBuildingSeqSlider();
            }
        });
        EventDelegate.Add(m_Anim_BuildingSeq_SequenceInput.onDeselected, () =>
        {
            m_Anim_BuildingSeq_SequenceLabel.gameObject.SetActive(true);
            m_Anim_BuildingSeq_SequenceInput.gameObject.SetActive(false);
        });
        m_Anim_BuildingSeq_CompletedLabel.GetComponent<UIEventListener>().onClick = (go) =>
        {
            m_Anim_BuildingSeq_CompletedLabel.gameObject.SetActive(false);
            m_Anim_BuildingSeq_CompletedInput.gameObject.SetActive(true);
            m_Anim_BuildingSeq_CompletedInput.isSelected = true;

            float sequenceDur = calculateAnimBuildingSeqDur();
            // Completed time is whatever remains after the sequence. With a duration of 10 and a
            // ratio of 0.35, the input is seeded with 6.5.
            float completedDur = RenderPrefAnim.Instance.Anim_Duration - sequenceDur;
            m_Anim_BuildingSeq_CompletedInput.value = completedDur.ToString();
        };
        EventDelegate.Add(m_Anim_BuildingSeq_CompletedInput.onChange, () =>
        {
            float inputValue;
            if (float.TryParse(m_Anim_BuildingSeq_CompletedInput.value, out inputValue))
            {
                float ratio = inputValue / RenderPrefAnim.Instance.Anim_Duration;
                // Typed completed seconds are turned into a share of the total and inverted to
                // give the sequence ratio. With a duration of 10, typing 3 stores 0.7.
                RenderPrefAnim.Instance.Anim_BuildingSeqRatio = 1 - Mathf.Max(0, Mathf.Min(1, ratio));
                UpdateAnimBuildingSeqSlider();
            }
        });
        EventDelegate.Add(m_Anim_BuildingSeq_CompletedInput.onDeselected, () =>
        {
            m_Anim_BuildingSeq_CompletedLabel.gameObject.SetActive(true);
            m_Anim_BuildingSeq_CompletedInput.gameObject.SetActive(false);
        });
        EventDelegate.Add(m_Anim_BuildingSeq_Slider.onChange, () =>
        {
            // The slider snaps the sequence length down to half-second steps. With a duration of
            // 10 and the slider at 0.37: 3.7 s floors to 3.5 s, so the stored ratio is 0.35.
            float seqDur = m_Anim_BuildingSeq_Slider.value * RenderPrefAnim.Instance.Anim_Duration;
            seqDur = Mathf.FloorToInt(seqDur / 0.5f) * 0.5f;
            RenderPrefAnim.Instance.Anim_BuildingSeqRatio = seqDur / RenderPrefAnim.Instance.Anim_Duration;
            UpdateAnimBuildingSeqSlider();
        });
        EventDelegate.Add(m_Anim_BuildingSeq_BrickFalling.onClick, () =>
        {
            RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling = !RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling;
            m_Anim_BuildingSeq_BrickFalling.IsChecked = RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling;
        });
        foreach (var button in m_Anim_IsShowRotation.m_ContentList)
        {
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, () =>
            {
                RenderPrefAnim.Instance.Anim_IsShowRotation = !RenderPrefAnim.Instance.Anim_IsShowRotation;
                // Same flip-then-set pattern as the building sequence toggle, plus a preview
                // refresh so the rotation setting shows at once.
                m_Anim_IsShowRotation.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowRotation ? 0 : 1);
                m_preview.UpdateRenderTexture();
            });
        }
        m_Anim_RotationSpeed.onValidate = Ins_StyleHelper.InputValidate.onValidatePositiveFloat;
        EventDelegate.Add(m_Anim_RotationSpeed.onChange, () =>
        {
            float value;
            if (Single.TryParse(m_Anim_RotationSpeed.value, out value))
            {
                RenderPrefAnim.Instance.Anim_RotationSpeed = value;
            }
        });
        EventDelegate.Add(m_Anim_RotationSpeed.onDeselected, () =>
        {
            m_Anim_RotationSpeed.Set(RenderPrefAnim.Instance.Anim_RotationSpeed.ToString());
        });
        EventDelegate.Add(m_Anim_RotationDir_CW.onClick, () =>
        {
            // The two direction buttons act as a radio pair: each sets the one flag and checks
            // only itself.
            RenderPrefAnim.Instance.Anim_IsRotateCW = true;
            m_Anim_RotationDir_CW.IsChecked = true;
            m_Anim_RotationDir_CCW.IsChecked = false;
        });
        EventDelegate.Add(m_Anim_RotationDir_CCW.onClick, () =>
        {
            RenderPrefAnim.Instance.Anim_IsRotateCW = false;
            m_Anim_RotationDir_CW.IsChecked = false;
            m_Anim_RotationDir_CCW.IsChecked = true;
        });

        // Change scrollView size
        // Auto scrolling
        m_settings_Quality.onFinishTween += handleChildCollapsableWidgetChanged;
        // Every section reports the end of its collapse tween to the same handler, so the scroll
        // view follows any height change.
        m_settings_Effects.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_RenderQuality.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_Background.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_Device.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_CameraSetup.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_MaterialEffects.onFinishTween += handleChildCollapsableWidgetChanged;
    }

    /// <summary>
    /// Applies new camera angles in radians and keeps the on-screen pan. The pan fields are
    /// re-read, and the target is placed from axes rebuilt from the new angles, not from the
    /// camera's current transform. That transform has not moved yet.
    /// </summary>
    void OnChangeRotation(float fai, float theta)
    {
        m_orbitControl.fai = fai;
        m_orbitControl.theta = theta;

        var panX = ParsePanValue(m_CameraPanX.value);
        var panY = ParsePanValue(m_CameraPanY.value);

        // Pitch by -fai about X, then yaw by theta about Y. The rotated right vector and the
        // rotated (0,-1,0) vector are the pan axes handed to CalcTargetPosFromPan.
        Quaternion q1 = Quaternion.Euler(-fai * Mathf.Rad2Deg, 0, 0);
        Quaternion q2 = Quaternion.Euler(0, theta * Mathf.Rad2Deg, 0) * q1;
        var targetPos = CalcTargetPosFromPan(panX, panY, q2 * Vector3.right, q2 * new Vector3(0, -1, 0));
        m_orbitControl.TargetPos = targetPos;

        m_orbitControl.IsNeedToSetTransform = true;
    }

    /// <summary>
    /// Returns 0 for empty or unparsable text, so a blank pan field counts as no pan.
    /// </summary>
    private float ParsePanValue(string text)
    {
        float value;
        return Single.TryParse(text, out value) ? value : 0f;
    }

    /// <summary>
    /// Measures the current pan in the camera's right and up directions: where the view axis meets
    /// the plane through the model's bounds centre, facing the camera. With the centre at the
    /// origin, right (1,0,0), up (0,1,0) and a hit point at (-2,1,0), the offset is (2,-1,0),
    /// giving a pan of (2,-1).
    /// </summary>
    Vector2 CalcPan()
    {
        Model target = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
        Vector3 targetPos = target.Bounds.center;

        Ray ray = new Ray(m_orbitControl.transform.position, m_orbitControl.transform.forward);
        Plane plane = new Plane(m_orbitControl.transform.forward, targetPos);
        float distance;
        plane.Raycast(ray, out distance);
        Vector3 startPoint = ray.GetPoint(distance); // Start Point  //  Position(0,0,0) on the camera

        Vector3 C_minus_O = targetPos - startPoint;
        float panX = Vector3.Dot(C_minus_O, m_orbitControl.transform.right);
        float panY = Vector3.Dot(C_minus_O, m_orbitControl.transform.up);

        return new Vector2(panX, panY);
    }

    /// <summary>
    /// Places the look-at point by moving from the model's bounds centre against the pan. With the
    /// centre at (0,0,0), right (1,0,0), up (0,1,0) and a pan of (2,-1), the target is (-2,1,0),
    /// which CalcPan maps back to (2,-1).
    /// </summary>
    Vector3 CalcTargetPosFromPan(float panX, float panY, Vector3 right, Vector3 up)
    {
        Model target = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
        Vector3 targetPos = target.Bounds.center;

        Vector3 offsetToTarget = panX * right + panY * up;
        Vector3 offsetTargetPos = targetPos - offsetToTarget;

        return offsetTargetPos;
    }

    /// <summary>
    /// Runs on the first UI click anywhere once the GPU driver notice is showing. It hides the
    /// notice and unsubscribes itself, so it fires once per notice.
    /// </summary>
    public void CheckClickOutGPUNoti(GameObject go)
    {
        m_GPUDriverNoti.gameObject.SetActive(false);
        UICamera.onClick -= CheckClickOutGPUNoti;
    }

    /// <summary>
    /// The device section is shown only when the platform check reports Windows and the graphics
    /// device name contains "nvidia" in any case. Otherwise GPU use is forced off and the shadow
    /// with its tooltip covers the control.
    /// </summary>
    public void UpdateDevice()
    {
        string deviceName = SystemInfo.graphicsDeviceName;
        if (Studio.Application.Services.Info.SystemInfoServiceExtension.IsWindows(Studio.Application.Services.Info.ISystemInfoService.Instance) && deviceName.ToLower().Contains("nvidia"))
        {
            m_settings_Device.gameObject.SetActive(true);
            m_DeviceShadow.gameObject.SetActive(false);
            m_Device.SetActiveTab(Pref.Eyesight_IsUseGPU ? 1 : 0);

            // The driver notice appears once: the shown-flag is set before it is displayed, so
            // later calls with GPU still on do not show it again.
            if (Pref.Eyesight_IsUseGPU && !Pref.Eyesight_IsShownGPUDriverUpdateNoti)
            {
                Pref.Eyesight_IsShownGPUDriverUpdateNoti = true;
                m_GPUDriverNoti.gameObject.SetActive(true);
                UICamera.onClick += CheckClickOutGPUNoti;
            }
        }
        else
        {
            m_settings_Device.gameObject.SetActive(false);
            Pref.Eyesight_IsUseGPU = false;
            m_DeviceShadow.gameObject.SetActive(true);
            m_Device.SetActiveTab(0);
        }
    }

    public bool IsUseGPU()
    {
        return Pref.Eyesight_IsUseGPU;
    }

    /// <summary>
    /// Redraws the floor colour tile and the favourite swatches from the stored settings. It first
    /// calls the background section's tween callback by hand, which runs the relayout handler so
    /// the flow and scroll view fit the new swatch count.
    /// </summary>
    public void UpdateFloorColor()
    {
        if (m_settings_Background.onFinishTween != null)
            m_settings_Background.onFinishTween(true);

        RenderPref pref = RenderPref.Instance;
        Color tileColor = new Color(0, 0, 0, 0);

        // tileColor
        m_FloorColorTile.color = tileColor = pref.Eyesight_FloorColor;

        // favs.
        int favMaxSize = m_FloorColorFavFlow.transform.childCount - 1; //-1 is Add Item
        List<Color> favColors = pref.Eyesight_FloorColorFav;
        // Fills the slots in order: with 5 slots and 3 favourites, slots 0 to 2 get the colours
        // and the highlight if selected, and slots 3 and 4 are hidden.
        for (int i = 0; i < favMaxSize; i++)
        {
            Transform t = m_FloorColorFavFlow.transform.GetChild(i);

            //none
            if (i >= favColors.Count)
            {
                t.gameObject.SetActive(false);
            }
            //exist
            else
            {
                t.gameObject.SetActive(true);
                t.Find("Color").GetComponent<UISprite>().color = favColors[i];
                t.Find("Highlight").gameObject.SetActive(i == m_FloorColorFavSelectedIndex);
            }
        }

        //Add
        m_FloorColorFavAdd.gameObject.SetActive(favColors.Count < favMaxSize);
        m_FloorColorFavFlow.Reposition();

        // BackgroundBlocked
        m_BackgroundBlocked.gameObject.SetActive(tileColor.a == 0);

        if (onChangeFloorColor != null)
            onChangeFloorColor(tileColor);
    }

    /// <summary>
    /// Returns the colour to render with. When the preference reports a transparent PNG output, the
    /// blocker is shown and the colour becomes Color.clear. Otherwise the blocker is hidden and the
    /// colour is returned unchanged.
    /// </summary>
    public Color AdjustFloorColor(Color color)
    {
        bool isBlocked = RenderPrefAnim.Instance.IsTransPng();
        m_BackgroundBlocked.gameObject.SetActive(isBlocked);
        if (isBlocked)
        {
            color = Color.clear;
        }
        return color;
    }

    void UpdateRenderQuality()
    {
        RenderPref.RenderQualityT type = Pref.Eyesight_RenderQuality;

        // Tab order is Medium, High, VeryHigh, Custom. A type outside these four falls back to tab
        // 1.
        int index = 1; //default
        if (type == RenderPref.RenderQualityT.Medium)
            index = 0;
        else if (type == RenderPref.RenderQualityT.High)
            index = 1;
        else if (type == RenderPref.RenderQualityT.VeryHigh)
            index = 2;
        else if (type == RenderPref.RenderQualityT.Custom)
            index = 3;
        m_RenderQuality.SetActiveTab(index);

        if(type == RenderPref.RenderQualityT.Custom)
        {
            m_RenderSamplesBlocked.gameObject.SetActive(false);
            m_RenderSamplesInput.value = Pref.Eyesight_RenderSamplesCustom.ToString();
        }
        else
        {
            m_RenderSamplesBlocked.gameObject.SetActive(true);
            // In the fixed modes the input shows the sample count that RenderPref.GetNumSamples
            // gives for that mode and is blocked from editing.
            m_RenderSamplesInput.value = RenderPref.GetNumSamples(type, 256).ToString();
        }
    }

    void UpdateLight()
    {
        // Light Type
        RenderPref.LightT_Eyesight type = Pref.Eyesight_LightType;
        // The popup's caption is its child named "name", and it shows the enum name of the light
        // type.
        m_LightType.transform.Find("name").GetComponent<UILabel>().text = type.ToString();

        // Light position applies only to the Building and Mechanic types. Other types block the
        // popup and show "-".
        bool isOn = (type == RenderPref.LightT_Eyesight.Building || type == RenderPref.LightT_Eyesight.Mechanic);
        m_LightPositionBlocked.gameObject.SetActive(!isOn);
        if (isOn)
        {
            string str = RenderImage_DefaultLightPresetPopup.GetStringByPresetType(Pref.Eyesight_LightPositoinType);
            m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = str;
        }
        else
        {
            m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = "-";
        }

        // Inputs that have focus are not rewritten, so a redraw during typing does not replace the
        // text under the cursor.
        if (!m_LightRotX.isSelected)
        {
            m_LightRotX.Set(Pref.Eyesight_LightRotX.ToString());
        }
        if (!m_LightRotY.isSelected)
        {
            m_LightRotY.Set(Pref.Eyesight_LightRotY.ToString());
        }
        m_LightFollowsCameraToggle.SetActiveTab(RenderPrefAnim.Instance.Eyesight_LightFollowsCamera ? 0 : 1, true);

        // Light Intensity
        m_LightIntensitySlider.Set(Mathf.Min(Pref.Eyesight_LightIntensity / LIGHT_INTENSITY_SLIDER_MAX, LIGHT_INTENSITY_SLIDER_MAX));
        if (!m_LightIntensityInput.isSelected)
        {
            // Rounded to two decimals with trailing zeros dropped: 0.5 shows as "0.5" and 1.256 as
            // "1.26".
            m_LightIntensityInput.Set((Math.Round(Pref.Eyesight_LightIntensity, 2)).ToString("0.##"));
        }
    }

    /// <summary>
    /// Copies the orbit control's live state into the camera inputs, with angles converted to
    /// degrees and every number rounded to two decimals. Focused inputs are skipped. The current
    /// target is also stored as the animation rotation axis.
    /// </summary>
    public void UpdateCameraSetup()
    {
        RenderPref.CameraPresetT type = RenderPref.Instance.Eyesight_CameraPreset;
        m_CameraPresetTabControl.SetActiveTab((int)type);
        m_CameraRotBlocked.gameObject.SetActive(!(type == RenderPref.CameraPresetT.Custom));     // type == Custom;    => false
                                                                                                // type == otherwise; => true
        if (!m_CameraRotX.isSelected)
        {
            m_CameraRotX.Set((Math.Round(m_orbitControl.fai * Mathf.Rad2Deg, 2)).ToString("0.##"));
        }
        if (!m_CameraRotY.isSelected)
        {
            m_CameraRotY.Set((Math.Round(m_orbitControl.theta * Mathf.Rad2Deg, 2)).ToString("0.##"));
        }

        // Pan is not stored anywhere, so it is measured again from the camera and the model bounds
        // on each refresh.
        Vector2 panValue = CalcPan();
        if (!m_CameraPanX.isSelected)
        {
            m_CameraPanX.Set((Math.Round(panValue.x, 2)).ToString("0.##"));
        }
        if (!m_CameraPanY.isSelected)
        {
            m_CameraPanY.Set((Math.Round(panValue.y, 2)).ToString("0.##"));
        }

        if (!m_CameraZoomScale.isSelected)
        {
            m_CameraZoomScale.Set(Math.Round(m_orbitControl.ZoomScale, 2).ToString("0.##"));
        }

        if (!m_CameraFieldOfView.isSelected)
        {
            m_CameraFieldOfView.Set(Math.Round(m_camera.fieldOfView, 2).ToString("0.##"));
        }
        // Field of view is blocked whenever the preview camera is orthographic.
        m_CameraFieldOfViewBlocked.gameObject.SetActive(m_preview.m_camera.orthographic);

        RenderPrefAnim.Instance.Anim_IsUseRotationAxis = true;
        RenderPrefAnim.Instance.Anim_RotationAxis = m_orbitControl.TargetPos;
    }

    private void UpdateMaterialEffects()
    {
        // Collapsed shows only the three status toggles. Expanded hides them and fills the full
        // on/off tabs and the min/max fields.
        if (m_settings_MaterialEffects.isCollapsed)
        {
            var materialEffectsStatusWidget = m_MaterialEffectsStatus.GetComponent<UIWidget>();
            materialEffectsStatusWidget.gameObject.SetActive(true);
            m_MaterialEffectsStatusStudLogo.IsChecked = Pref.Eyesight_IsStudLogo;
            m_MaterialEffectsStatusUV.IsChecked = Pref.Eyesight_IsUVDegradation;
            m_MaterialEffectsStatusScratches.IsChecked = Pref.Eyesight_IsScratches;
        }
        else
        {
            var materialEffectsStatusWidget = m_MaterialEffectsStatus.GetComponent<UIWidget>();
            materialEffectsStatusWidget.gameObject.SetActive(false);

            m_StudLogoOnOff.SetActiveTab(Pref.Eyesight_IsStudLogo ? 0 : 1, true);
            m_UVDegradationOnOff.SetActiveTab(Pref.Eyesight_IsUVDegradation ? 0 : 1);
            m_UVDegradationMin.Set((Math.Round(Pref.Eyesight_UVDegradationMin, 2)).ToString("0.##"));
            m_UVDegradationMax.Set((Math.Round(Pref.Eyesight_UVDegradationMax, 2)).ToString("0.##"));
            m_ScratchesOnOff.SetActiveTab(Pref.Eyesight_IsScratches ? 0 : 1);
            m_ScratchesMin.Set((Math.Round(Pref.Eyesight_ScratchesMin, 2)).ToString("0.##"));
            m_ScratchesMax.Set((Math.Round(Pref.Eyesight_ScratchesMax, 2)).ToString("0.##"));
        }
    }

    /// <summary>
    /// Runs when either bound loses focus. Min is forced into 0..1, using 0 for unparsable text.
    /// Max is forced into min..1, and unparsable max starts from the stored max for that pair. The
    /// second Set argument is true only when the text had to be corrected. Examples: min -0.2
    /// becomes 0, max 1.5 becomes 1, and max 0.1 with min 0.3 becomes 0.3.
    /// </summary>
    private void OnDeselectMinMaxInput(UIInput minInput, UIInput maxInput)
    {
        // min invalid value
        float min;
        if (!float.TryParse(minInput.value, out min))
        {
            min = 0;
            minInput.Set(Math.Round(min, 2).ToString("0.##"), true);
        }
        else if (min < 0)
        {
            min = 0;
            minInput.Set(Math.Round(min, 2).ToString("0.##"), true);
        }
        else if (min > 1)
        {
            min = 1;
            minInput.Set(Math.Round(min, 2).ToString("0.##"), true);
        }
        else
        {
            minInput.Set(Math.Round(min, 2).ToString("0.##"), false);
        }

        // max invalid value
        float max;
        if (!float.TryParse(maxInput.value, out max))
        {
            // The only way to tell the pairs apart is to compare the max input with the scratches
            // field. Any other input falls back to the UV degradation maximum.
            max = maxInput == m_ScratchesMax ? Pref.Eyesight_ScratchesMax : Pref.Eyesight_UVDegradationMax;
            max = Mathf.Max(Mathf.Min(max, 1), min);
            maxInput.Set(Math.Round(max, 2).ToString("0.##"), true);
        }
        else
        {
            float validMax = Mathf.Max(Mathf.Min(max, 1), min);
            // A difference below 0.001 counts as no correction, so float noise from parsing does
            // not trigger a corrected write.
            if (!Vertex.FastApproximately(validMax, max, 0.001f))
            {
                maxInput.Set(Math.Round(validMax, 2).ToString("0.##"), true);
            }
            else
            {
                maxInput.Set(Math.Round(validMax, 2).ToString("0.##"), false);
            }
        }
    }

    /// <summary>
    /// Clamps the typed zoom into the allowed range on submit or deselect, and applies it to the
    /// orbit control. Unparsable text falls back to the minimum. Values already in range are left
    /// untouched, because the change handler has already applied them.
    /// </summary>
    void AdjustZoomScale()
    {
        float value;
        float zoomGuideValueMin = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
        float zoomGuideValueMax = OrbitControl.ConvertZoomScaleToZoomDistance(50000f);

        if (!Single.TryParse(m_CameraZoomScale.value, out value))
        {
            m_CameraZoomScale.Set(zoomGuideValueMin.ToString(), true);
            m_orbitControl.ZoomScale = zoomGuideValueMin;
            return;
        }

        if (value < zoomGuideValueMin)
        {
            m_CameraZoomScale.Set(zoomGuideValueMin.ToString(), true);
            m_orbitControl.ZoomScale = zoomGuideValueMin;
        }
        else if (value > zoomGuideValueMax)
        {
            m_CameraZoomScale.Set(zoomGuideValueMax.ToString(), true);
            m_orbitControl.ZoomScale = zoomGuideValueMax;
        }
    }

    /// <summary>
    /// First click on a swatch selects it and makes its colour the floor colour. A second click on
    /// the selected swatch opens a picker. OK then writes the new colour to the floor, the tile,
    /// the swatch and the stored favourite at that index. Cancel only re-previews the old colour.
    /// </summary>
    private void OnClickFavColor(GameObject go)
    {
        int index = m_FloorColorFavItems.IndexOf(go);
        // Objects not in the list are ignored.
        if (index < 0)
            return;

        RenderPref pref = RenderPref.Instance;
        Color favColor = pref.Eyesight_FloorColorFav[index];

        if (index == m_FloorColorFavSelectedIndex)
        {
            Color prevColor = favColor;
            ColorPickerDialog colorpicker = ColorPickerDialog.Instantiate(prevColor);
            colorpicker.onColorChange += delegate (Color color)
            {
                if (onChangeFloorColor != null)
                    onChangeFloorColor(color);
            };
            colorpicker.onOkay += delegate (Color color)
            {
                pref.Eyesight_FloorColor = color;

                m_FloorColorTile.color = color;
                m_FloorColorFavItems[index].transform.Find("Color").GetComponent<UISprite>().color = color;
                pref.Set_Eyesight_FloorColorFav(index, color);
            };
            colorpicker.onCancel += () =>
            {
                if (onChangeFloorColor != null)
                    onChangeFloorColor(prevColor);
            };
        }
        else
        {
            if (m_FloorColorFavSelectedIndex != -1)
            {
                // Highlights are found through the flow's children by index, which works because
                // the list was filled from those same children in order.
                m_FloorColorFavFlow.transform.GetChild(m_FloorColorFavSelectedIndex).Find("Highlight").gameObject.SetActive(false);
            }

            m_FloorColorFavSelectedIndex = index;
            m_FloorColorFavFlow.transform.GetChild(index).Find("Highlight").gameObject.SetActive(true);

            pref.Eyesight_FloorColor = favColor;
            m_FloorColorTile.color = favColor;

            if (onChangeFloorColor != null)
                onChangeFloorColor(favColor);
        }
    }

    /// <summary>
    /// Copies the animation settings into their widgets. The FPS tab is matched by comparing button
    /// names with the stored rate's text, such as "24". If no name matches, the active tab stays as
    /// it is.
    /// </summary>
    private void UpdateAnimation()
    {
        for (int i = 0; i < m_Anim_FPS.m_tabButtonList.Count; i++)
        {
            if (m_Anim_FPS.m_tabButtonList[i].GetComponent<SBButton>().name.Equals(RenderPrefAnim.Instance.Anim_FPS.ToString()))
            {
                m_Anim_FPS.SetActiveTab(i);
                break;
            }
        }

        m_Anim_Duration.Set(RenderPrefAnim.Instance.Anim_Duration.ToString());
        m_Anim_IsShowBuildingSeq.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowBuildingSeq ? 0 : 1);
        m_Anim_BuildingSeqType.SetActiveTab(RenderPrefAnim.Instance.Anim_BuildingSeqType == RenderPrefAnim.BuildingSeqT.Auto ? 0 : 1);
        m_Anim_BuildingSeq_BrickFalling.IsChecked = RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling;
        UpdateAnimBuildingSeqSlider();
        m_Anim_IsShowRotation.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowRotation ? 0 : 1);
        m_Anim_RotationSpeed.Set(RenderPrefAnim.Instance.Anim_RotationSpeed.ToString());
        m_Anim_RotationDir_CW.IsChecked = RenderPrefAnim.Instance.Anim_IsRotateCW;
        m_Anim_RotationDir_CCW.IsChecked = !RenderPrefAnim.Instance.Anim_IsRotateCW;
    }

    /// <summary>
    /// Redraws the slider and both duration labels from the stored ratio. With a duration of 10 and
    /// a ratio of 0.35, the labels read 3.5 s of sequence and 6.5 s completed.
    /// </summary>
    private void UpdateAnimBuildingSeqSlider()
    {
        float sequenceDur = calculateAnimBuildingSeqDur();
        float completedDur = RenderPrefAnim.Instance.Anim_Duration - sequenceDur;
        m_Anim_BuildingSeq_Slider.Set(RenderPrefAnim.Instance.Anim_BuildingSeqRatio);
        m_Anim_BuildingSeq_SequenceLabel.text = "Sequence: " + sequenceDur.ToString() + " s";
        m_Anim_BuildingSeq_CompletedLabel.text = "Completed: " + completedDur.ToString() + "s";
    }

    /// <summary>
    /// Sequence seconds are rounded to four decimals so the labels avoid float noise. With a
    /// duration of 7 and a ratio of 1/3, 23333.33 rounds to 23333, giving 2.3333.
    /// </summary>
    private float calculateAnimBuildingSeqDur()
    {
        return Mathf.RoundToInt(RenderPrefAnim.Instance.Anim_Duration * RenderPrefAnim.Instance.Anim_BuildingSeqRatio * 10000) / 10000f;
    }
}
