/*
 * A Unity panel that ties the Eyesight render-settings controls (tabs, text inputs, a slider,
 * popups and colour tiles) to the shared RenderPref.Instance, and to the preview camera through
 * m_camera, m_preview and m_orbitControl. Start makes sure a default light preset and a default
 * camera preset exist in RenderManager and that the saved preset names point at stored entries. It
 * then fills the controls with initComponenets and attaches handlers with initEventListener. Each
 * handler writes the new value into RenderPref or the orbit control, calls the matching Update*
 * method to redraw the controls, and sets IsModifiedLightSetting or IsModifiedCameraSetting. Those
 * setters compare the live state with the stored preset and raise a flag, and Update redraws the
 * preset name, the modified mark and the Save button once per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RenderImage_Contents_Eyesight : MonoBehaviour
{
	/// <summary>
	/// Signature of onChangeFloorColor, which receives the colour the preview floor should show.
	/// </summary>
	public delegate void ColorDelegate(Color color);

	/// <summary>
	/// Top of the light-intensity range that the slider's 0..1 value maps onto. The handlers write
	/// the same factor inline as 3f, so a slider value of 0.5 gives an intensity of 1.5.
	/// </summary>
	private const float LIGHT_INTENSITY_SLIDER_MAX = 3f;

	public SBTabControl m_BackgroundTabControl;

	public SBButton m_Button_Light_CustomPreset_Save;

	public SBButton m_Button_Camera_CustomPreset_Save;

	public SBButton m_Button_Light_CustomPreset_SaveAs;

	public SBButton m_Button_Camera_CustomPreset_SaveAs;

	public Camera m_camera;

	public UIInput m_CameraFieldOfView;

	public UISprite m_CameraFieldOfViewBlocked;

	public SBTabControl m_CameraMode;

	public UIInput m_CameraPanX;

	public UIInput m_CameraPanY;

	public SBTabControl m_CameraPresetTabControl;

	public UISprite m_CameraRotBlocked;

	public UIInput m_CameraRotX;

	public UIInput m_CameraRotY;

	public UIInput m_CameraZoomScale;

	public SBTabControl m_Device;

	public UISprite m_DeviceShadow;

	public SBButton m_FloorColorFavAdd;

	public UIFlow m_FloorColorFavFlow;

	public UISprite m_FloorColorTile;

	public SBButton m_FloorTransShadowOnOff;

	public UIFlow m_Flow;

	public UIWidget m_GPUDriverNoti;

	public SBPopupListRoot m_HdriFile;

	public SBButton m_HdriIsUseLightOnly;

	public UIInput m_HdriRotX;

	public UIInput m_HdriRotY;

	public UIInput m_Input_Light_CustomPreset;

	public UIInput m_Input_Camera_CustomPreset;

	/// <summary>
	/// Backing field holding the result of the last comparison between the live camera state and
	/// the stored camera preset.
	/// </summary>
	private bool m_IsModifiedCameraSetting;

	/// <summary>
	/// Backing field holding the result of the last comparison between RenderPref and the stored
	/// light preset.
	/// </summary>
	private bool m_IsModifiedLightSetting;

	public UILabel m_Label_Light_CustomPreset_ModifiedMark;

	public UILabel m_Label_Camera_CustomPreset_ModifiedMark;

	public UISprite m_LightDefaultBlocked;

	public SBTabControl m_LightFollowsCameraToggle;

	public UIInput m_LightIntensityInput;

	public UISlider m_LightIntensitySlider;

	public SBPopupListRoot m_LightPosition;

	public UISprite m_LightPositionBlocked;

	public UIInput m_LightRotX;

	public UIInput m_LightRotY;

	public SBPopupListRoot m_LightType;

	public UIWidget m_MaterialEffectsStatus;

	public SBButton m_MaterialEffectsStatusScratches;

	public SBButton m_MaterialEffectsStatusStudLogo;

	public SBButton m_MaterialEffectsStatusUV;

	public OrbitControl m_orbitControl;

	public SBPopupListRoot m_PopupRoot_Light_CustomPreset;

	public SBPopupListRoot m_PopupRoot_Camera_CustomPreset;

	public RenderImage_Preview m_preview;

	public SBTabControl m_RenderQuality;

	public UISprite m_RenderSamplesBlocked;

	public UIInput m_RenderSamplesInput;

	public UIInput m_ScratchesMax;

	public UIInput m_ScratchesMin;

	public SBTabControl m_ScratchesOnOff;

	public UIScrollView m_ScrollView;

	public CollapsableWidget m_settings_Background;

	public CollapsableWidget m_settings_CameraSetup;

	public CollapsableWidget m_settings_Device;

	public CollapsableWidget m_settings_MaterialEffects;

	public CollapsableWidget m_settings_RenderQuality;

	public SBTabControl m_StudLogoOnOff;

	public UIInput m_UVDegradationMax;

	public UIInput m_UVDegradationMin;

	public SBTabControl m_UVDegradationOnOff;

	public ColorDelegate onChangeFloorColor;

	/// <summary>
	/// Dirty flag read and cleared by Update, which then rebuilds the camera preset row.
	/// </summary>
	private bool IsNeedUpdateCameraPresetLabel;

	/// <summary>
	/// Dirty flag read and cleared by Update, which then rebuilds the light preset row.
	/// </summary>
	private bool IsNeedUpdateLightPresetLabel;

	/// <summary>
	/// Slot objects under m_FloorColorFavFlow, filled by initComponenets in child order. A slot's
	/// position in this list is used as the index into RenderPref's favourite colours.
	/// </summary>
	private List<GameObject> m_FloorColorFavItems = new List<GameObject>();

	/// <summary>
	/// -1 means no favourite slot is selected. Any other value indexes both m_FloorColorFavItems
	/// and RenderPref.Instance.Eyesight_FloorColorFav.
	/// </summary>
	private int m_FloorColorFavSelectedIndex = -1;

	private bool IsModifiedLightSetting
	{
		get
		{
			return m_IsModifiedLightSetting;
		}
		set
		{
			// The assigned value is not used. The flag is recomputed by comparing RenderPref with
			// the stored light preset under the current name, so callers writing true or false
			// both get a fresh comparison. The name must be a key in the dictionary, which Start
			// arranges before the first use.
			m_IsModifiedLightSetting = !RenderManager.Instance.m_RendererConfigDic_Light[RenderPref.Instance.Eyesight_Light_PresetName].IsSame(RenderPref.Instance);
			// The label row is only marked stale here and is redrawn by Update on the next frame.
			IsNeedUpdateLightPresetLabel = true;
		}
	}

	private bool IsModifiedCameraSetting
	{
		get
		{
			return m_IsModifiedCameraSetting;
		}
		set
		{
			// Builds a config from the live orbit and camera state and compares it with the stored
			// preset for the current camera preset name. As with the light setter, the assigned
			// value is ignored.
			m_IsModifiedCameraSetting = !GenerateRenderCameraConfig().IsSame(RenderManager.Instance.m_RendererConfigDic_Camera[RenderPref.Instance.Eyesight_Camera_PresetName]);
			IsNeedUpdateCameraPresetLabel = true;
		}
	}

	private void Start()
	{
		// Default presets are created from the current prefs before any name check below, so that
		// the fallback name used by those checks always has an entry.
		if (!RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(RenderPref.Eyesight_DefaultPresetName))
		{
			RenderManager.Instance.UpdatePresets(RenderPref.Eyesight_DefaultPresetName, new RenderBackgroundAndLightConfig(RenderPref.Instance));
			RenderPref.Instance.Eyesight_Light_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		if (!RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(RenderPref.Eyesight_DefaultPresetName))
		{
			// GenerateRenderCameraConfig reads m_orbitControl and m_camera, so both must already
			// be assigned in the scene.
			RenderManager.Instance.UpdatePresets(RenderPref.Eyesight_DefaultPresetName, GenerateRenderCameraConfig());
			RenderPref.Instance.Eyesight_Camera_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		// A saved preset name whose entry no longer exists falls back to the default, which the
		// two blocks above guarantee is present.
		if (!RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(RenderPref.Instance.Eyesight_Light_PresetName))
		{
			RenderPref.Instance.Eyesight_Light_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		if (!RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(RenderPref.Instance.Eyesight_Camera_PresetName))
		{
			RenderPref.Instance.Eyesight_Camera_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		// The modified flags are computed only after the names are valid, because the setters
		// index the preset dictionaries by these names.
		IsModifiedLightSetting = true;
		IsModifiedCameraSetting = true;
		initComponenets();
		// Listeners are attached after initComponenets because the favourite-slot loop in
		// initEventListener walks m_FloorColorFavItems, which initComponenets fills.
		initEventListener();
	}

	/// <summary>
	/// Unity runs OnEnable before Start on the first activation, so the controls are filled here
	/// first and filled again in Start after the preset checks. Every later re-enable refreshes
	/// them from RenderPref.
	/// </summary>
	private void OnEnable()
	{
		initComponenets();
	}

	/// <summary>
	/// Called when a section finishes its collapse or expand tween. It re-lays out the sections and
	/// recomputes the scroll bounds so the scroll view matches the new height. The state argument
	/// is not read.
	/// </summary>
	private void handleChildCollapsableWidgetChanged(bool state)
	{
		m_Flow.Reposition();
		m_ScrollView.InvalidateBounds();
		m_ScrollView.UpdatePosition();
	}

	private void initComponenets()
	{
		UpdateRenderQuality();
		// The last child of the flow is left out of the slot list; UpdateFloorColor counts its
		// slots the same way.
		for (int i = 0; i < m_FloorColorFavFlow.transform.childCount - 1; i++)
		{
			GameObject item = m_FloorColorFavFlow.transform.GetChild(i).gameObject;
			m_FloorColorFavItems.Add(item);
		}
		UpdateFloorColor();
		UpdateLight();
		UpdateDevice();
		UpdateCameraSetup();
		UpdateMaterialEffects();
	}

	private void initEventListener()
	{
		// Tabs 0, 1 and 2 map to Medium, High and VeryHigh, and any other index maps to Custom.
		// UpdateRenderQuality performs the reverse mapping.
		m_RenderQuality.onActived += delegate(int index)
		{
			if (index == 0)
			{
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.Medium;
			}
			else if (index == 1)
			{
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.High;
			}
			else if (index == 2)
			{
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.VeryHigh;
			}
			else
			{
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.Custom;
			}
			UpdateRenderQuality();
		};
		EventDelegate.Add(m_RenderSamplesInput.onChange, delegate
		{
			// Typed sample counts are stored only while the Custom tab (index 3) is active. Text
			// that does not parse leaves the stored count unchanged.
			if (m_RenderQuality.ActivedTabIndex == 3)
			{
				int result;
				if (int.TryParse(m_RenderSamplesInput.value, out result))
				{
					RenderPref.Instance.Eyesight_RenderSamplesCustom = result;
				}
			}
		});
		m_BackgroundTabControl.onActived += delegate(int index)
		{
			// Tab 0 selects a floor-only background; any other tab selects a transparent one.
			if (index == 0)
			{
				RenderPref.Instance.Eyesight_BackgroundType = RenderPref.BackgroundT.FloorOnly;
			}
			else
			{
				RenderPref.Instance.Eyesight_BackgroundType = RenderPref.BackgroundT.Transparent;
			}
			UpdateFloorColor();
			UpdateLight();
			IsModifiedLightSetting = true;
		};
		// Opens a colour picker for the floor tile. Live picks only tint the preview through
		// onChangeFloorColor, OK commits the colour to RenderPref and the tile, and Cancel
		// restores the preview to the colour captured before the dialog opened.
		m_FloorColorTile.GetComponent<UIEventListener>().onClick += delegate
		{
			Color prevColor = RenderPref.Instance.Eyesight_FloorColor;
			ColorPickerDialog colorPickerDialog = ColorPickerDialog.Instantiate(prevColor);
			colorPickerDialog.onColorChange = (ColorPickerDialog.ColorDelegate)Delegate.Combine(colorPickerDialog.onColorChange, (ColorPickerDialog.ColorDelegate)delegate(Color color)
			{
				if (this.onChangeFloorColor != null)
				{
					this.onChangeFloorColor(color);
				}
			});
			colorPickerDialog.onOkay = (ColorPickerDialog.ColorDelegate)Delegate.Combine(colorPickerDialog.onOkay, (ColorPickerDialog.ColorDelegate)delegate(Color color)
			{
				RenderPref.Instance.Eyesight_FloorColor = color;
				m_FloorColorTile.color = color;
			});
			colorPickerDialog.onCancel = (ColorPickerDialog.VoidDelegate)Delegate.Combine(colorPickerDialog.onCancel, (ColorPickerDialog.VoidDelegate)delegate
			{
				if (this.onChangeFloorColor != null)
				{
					this.onChangeFloorColor(prevColor);
				}
			});
			// A picked colour no longer belongs to a favourite slot, so any highlight is removed
			// and the selection is cleared.
			if (m_FloorColorFavSelectedIndex != -1)
			{
				m_FloorColorFavItems[m_FloorColorFavSelectedIndex].transform.Find("Highlight").gameObject.SetActive(false);
			}
			m_FloorColorFavSelectedIndex = -1;
			// This runs when the dialog opens, not when OK is pressed, so it compares the state
			// from before the pick.
			IsModifiedLightSetting = true;
		};
		EventDelegate.Add(m_FloorColorFavAdd.onClick, delegate
		{
			// Adds the tile's current colour and selects the new last entry. UpdateFloorColor then
			// highlights that entry and hides the add button once every slot is used.
			Color color = m_FloorColorTile.color;
			RenderPref.Instance.Add_Eyesight_FloorColorFav(color);
			m_FloorColorFavSelectedIndex = RenderPref.Instance.Eyesight_FloorColorFav.Count - 1;
			UpdateFloorColor();
		});
		foreach (GameObject floorColorFavItem in m_FloorColorFavItems)
		{
			// Plain assignment replaces any listener the slot already had, instead of adding
			// another one.
			floorColorFavItem.GetComponent<UIEventListener>().onClick = OnClickFavColor;
			floorColorFavItem.GetComponent<SBPopupListRoot>().onSelectMenuItem = OnSelectItemFavColor;
		}
		EventDelegate.Add(m_FloorTransShadowOnOff.onClick, delegate
		{
			// Toggles the pref and then mirrors it onto the checkbox, so the checkbox always
			// follows the stored value.
			RenderPref.Instance.Eyesight_IsFloorTransShadow = !RenderPref.Instance.Eyesight_IsFloorTransShadow;
			m_FloorTransShadowOnOff.IsChecked = RenderPref.Instance.Eyesight_IsFloorTransShadow;
			IsModifiedLightSetting = true;
		});
		m_HdriFile.onSelectMenuItem = delegate
		{
		};
		EventDelegate.Add(m_HdriIsUseLightOnly.onClick, delegate
		{
			RenderPref.Instance.Eyesight_HdriUseLightOnly = !RenderPref.Instance.Eyesight_HdriUseLightOnly;
			m_HdriIsUseLightOnly.IsChecked = RenderPref.Instance.Eyesight_HdriUseLightOnly;
			IsModifiedLightSetting = true;
		});
		EventDelegate.Add(m_HdriRotX.onChange, delegate
		{
			float result;
			// Text that is not a number keeps the previous rotation, but the modified flag is
			// still recomputed.
			if (float.TryParse(m_HdriRotX.value, out result))
			{
				RenderPref.Instance.Eyesight_HdriRotX = result;
			}
			IsModifiedLightSetting = true;
		});
		EventDelegate.Add(m_HdriRotY.onChange, delegate
		{
			float result;
			if (float.TryParse(m_HdriRotY.value, out result))
			{
				RenderPref.Instance.Eyesight_HdriRotY = result;
			}
			IsModifiedLightSetting = true;
		});
		m_PopupRoot_Light_CustomPreset.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// The name is stored first so that the IsModifiedLightSetting setter below compares
			// against the newly chosen preset.
			RenderPref.Instance.Eyesight_Light_PresetName = item.OriginalText;
			if (RenderManager.Instance.m_RendererConfigDic_Light.TryGetValue(RenderPref.Instance.Eyesight_Light_PresetName, out var value))
			{
				// Copies the preset's values into RenderPref; initComponenets then redraws every
				// control from those values.
				value.ApplyToRenderPref(RenderPref.Instance);
			}
			IsModifiedLightSetting = false;
			initComponenets();
		};
		EventDelegate.Add(m_Button_Light_CustomPreset_Save.onClick, OnClickSave_Light);
		EventDelegate.Add(m_Button_Light_CustomPreset_SaveAs.onClick, OnClickSaveAs_Light);
		m_LightType.onSelectMenuItem = delegate(SBMenuItem menuItem)
		{
			// mValue must name a member of LightT_Eyesight, matched case-insensitively; Enum.Parse
			// throws when nothing matches. Changing the light type resets both rotations to 0 and
			// the intensity to 1.
			RenderPref.LightT_Eyesight eyesight_LightType = (RenderPref.LightT_Eyesight)Enum.Parse(typeof(RenderPref.LightT_Eyesight), menuItem.mValue, ignoreCase: true);
			RenderPref.Instance.Eyesight_LightType = eyesight_LightType;
			RenderPref.Instance.Eyesight_LightRotX = 0f;
			RenderPref.Instance.Eyesight_LightRotY = 0f;
			RenderPref.Instance.Eyesight_LightIntensity = 1f;
			UpdateLight();
			IsModifiedLightSetting = true;
		};
		m_LightPosition.onSelectMenuItem = delegate(SBMenuItem menuItem)
		{
			// Same parsing rule as the light type, here for the light position enum.
			RenderPref.LightPositionT eyesight_LightPositoinType = (RenderPref.LightPositionT)Enum.Parse(typeof(RenderPref.LightPositionT), menuItem.mValue, ignoreCase: true);
			RenderPref.Instance.Eyesight_LightPositoinType = eyesight_LightPositoinType;
			UpdateLight();
			IsModifiedLightSetting = true;
		};
		EventDelegate.Add(m_LightRotX.onChange, delegate
		{
			float result;
			if (float.TryParse(m_LightRotX.value, out result))
			{
				RenderPref.Instance.Eyesight_LightRotX = result;
				// UpdateLight skips any input that has focus, so the text being typed is not
				// overwritten while the other controls refresh.
				UpdateLight();
			}
			IsModifiedLightSetting = true;
		});
		EventDelegate.Add(m_LightRotY.onChange, delegate
		{
			float result;
			if (float.TryParse(m_LightRotY.value, out result))
			{
				RenderPref.Instance.Eyesight_LightRotY = result;
				UpdateLight();
			}
			IsModifiedLightSetting = true;
		});
		foreach (GameObject content in m_LightFollowsCameraToggle.m_ContentList)
		{
			// Every button in the toggle flips the flag rather than setting it from the button's
			// index. UpdateLight then selects tab 0 for on and tab 1 for off.
			EventDelegate.Add(content.GetComponent<SBButton>().onClick, delegate
			{
				RenderPref.Instance.Eyesight_LightFollowsCamera = !RenderPref.Instance.Eyesight_LightFollowsCamera;
				UpdateLight();
			});
		}
		EventDelegate.Add(m_LightIntensitySlider.onChange, delegate
		{
			// The slider's 0..1 value is scaled by 3, so 0.25 becomes an intensity of 0.75.
			RenderPref.Instance.Eyesight_LightIntensity = 3f * m_LightIntensitySlider.value;
			UpdateLight();
			IsModifiedLightSetting = true;
		});
		EventDelegate.Add(m_LightIntensityInput.onChange, delegate
		{
			float result;
			if (float.TryParse(m_LightIntensityInput.value, out result))
			{
				RenderPref.Instance.Eyesight_LightIntensity = result;
				UpdateLight();
			}
			IsModifiedLightSetting = true;
		});
		m_Device.onActived = delegate(int index)
		{
			// Tab 1 selects the GPU; any other tab selects the CPU.
			RenderPref.Instance.Eyesight_IsUseGPU = index == 1;
			UpdateDevice();
		};
		m_DeviceShadow.GetComponent<UIEventListener>().onHover = delegate(GameObject go, bool state)
		{
			// The overlay is shown only when the GPU option is unavailable, and the tooltip
			// wording depends on whether the system is Windows.
			if (state)
			{
				if (Studio.Application.Services.Info.SystemInfoServiceExtension.IsWindows(Studio.Application.Services.Info.ISystemInfoService.Instance))
				{
					Services.TooltipService.Instance.ShowTooltip("GPU option is available only for NVIDIA graphics cards.");
				}
				else
				{
					Services.TooltipService.Instance.ShowTooltip("GPU option is available only for Windows (NVIDIA).");
				}
			}
			else
			{
				Services.TooltipService.Instance.HideTooltip();
			}
		};
		m_PopupRoot_Camera_CustomPreset.onSelectMenuItem += delegate(SBMenuItem item)
		{
			// Applies a stored camera preset: the preset enum, zoom and pan text, zoom scale and
			// field of view. The stored rotations are in degrees and are converted to radians for
			// OnChangeRotation.
			RenderPref.Instance.Eyesight_Camera_PresetName = item.OriginalText;
			if (RenderManager.Instance.m_RendererConfigDic_Camera.TryGetValue(RenderPref.Instance.Eyesight_Camera_PresetName, out var value))
			{
				RenderPref.Instance.Eyesight_CameraPreset = value.Eyesight_CameraPreset;
				m_CameraZoomScale.Set(string.Concat(value.zoomScale), doNotify: false);
				m_CameraPanX.Set($"{value.panX:0.##}", doNotify: false);
				m_CameraPanY.Set($"{value.panY:0.##}", doNotify: false);
				m_orbitControl.ZoomScale = value.zoomScale;
				m_camera.fieldOfView = value.fieldOfView;
				Debug.Log("cameraConfig.cameraMode: " + value.cameraMode);
				// A cameraMode of 0 leaves the projection as it is, 2 switches to orthographic,
				// and any other non-zero value switches to perspective.
				if (value.cameraMode != 0)
				{
					m_camera.orthographic = value.cameraMode == 2;
				}
				// Called after the zoom scale is set, so the orthographic size follows the new
				// zoom distance.
				UpdateOrthoGraphicSize();
				OnChangeRotation(value.rotationX * ((float)Math.PI / 180f), value.rotationY * ((float)Math.PI / 180f), value.panX, value.panY);
				m_orbitControl.IsNeedToSetTransform = true;
			}
			IsModifiedCameraSetting = false;
			initComponenets();
		};
		EventDelegate.Add(m_Button_Camera_CustomPreset_Save.onClick, OnClickSave_Camera);
		EventDelegate.Add(m_Button_Camera_CustomPreset_SaveAs.onClick, OnClickSaveAs_Camera);
		// Tab 1 selects orthographic. The size is recomputed from the current zoom, and the orbit
		// control is asked to reposition the camera.
		m_CameraMode.onActived = delegate(int index)
		{
			m_preview.m_camera.orthographic = index == 1;
			UpdateCameraSetup();
			UpdateOrthoGraphicSize();
			m_orbitControl.IsNeedToSetTransform = true;
			IsModifiedCameraSetting = true;
		};
		// Camera moves made in the preview refresh the numeric fields. The handler is skipped
		// while this panel is inactive.
		m_preview.onChangePreview += delegate
		{
			if (base.isActiveAndEnabled)
			{
				UpdateCameraSetup();
				IsModifiedCameraSetting = true;
			}
		};
		m_CameraPresetTabControl.onActived += delegate(int index)
		{
			// The tab index is cast straight to CameraPresetT, so tab order must match the enum
			// order. NotifyEvent: false keeps SetActiveTab from calling this handler again.
			RenderPref.CameraPresetT cameraPresetT = (RenderPref.CameraPresetT)index;
			RenderPref.Instance.Eyesight_CameraPreset = cameraPresetT;
			m_CameraPresetTabControl.SetActiveTab((int)cameraPresetT, NotifyEvent: false);
			m_CameraRotBlocked.gameObject.SetActive(cameraPresetT != RenderPref.CameraPresetT.Custom);
			float fai;
			float theta;
			switch (cameraPresetT)
			{
			// Fixed views use radians. Any preset without its own case gets fai 0 and theta 90°
			// (about 1.5708); Rot30 gives fai -30° (about -0.5236) and theta 30°. Custom keeps the
			// orbit's current angles.
			default:
				fai = 0f;
				theta = 90f * ((float)Math.PI / 180f);
				break;
			case RenderPref.CameraPresetT.Rot30:
				fai = -30f * ((float)Math.PI / 180f);
				theta = 30f * ((float)Math.PI / 180f);
				break;
			case RenderPref.CameraPresetT.Rot45:
				fai = -30f * ((float)Math.PI / 180f);
				theta = 45f * ((float)Math.PI / 180f);
				break;
			case RenderPref.CameraPresetT.Rot60:
				fai = -30f * ((float)Math.PI / 180f);
				theta = 60f * ((float)Math.PI / 180f);
				break;
			case RenderPref.CameraPresetT.Custom:
				fai = m_orbitControl.fai;
				theta = m_orbitControl.theta;
				break;
			}
			// A pan box that does not hold a number keeps the current pan on that axis.
			Vector2 pan = CalcPan();
			OnChangeRotation(fai, theta, ParsePan(m_CameraPanX, pan.x), ParsePan(m_CameraPanY, pan.y));
			IsModifiedCameraSetting = true;
		};
		EventDelegate.Add(m_CameraRotX.onChange, delegate
		{
			float result;
			if (float.TryParse(m_CameraRotX.value, out result))
			{
				// The remainder keeps the sign, so 370 becomes 10 and -370 becomes -10 degrees
				// before the conversion to radians. Rot X drives fai and Rot Y drives theta.
				result %= 360f;
				// The pan is measured before the rotation changes, so a box holding a non-number
				// falls back to the camera's current pan.
				Vector2 pan = CalcPan();
				OnChangeRotation(result * ((float)Math.PI / 180f), m_orbitControl.theta, ParsePan(m_CameraPanX, pan.x), ParsePan(m_CameraPanY, pan.y));
			}
			IsModifiedCameraSetting = true;
		});
		EventDelegate.Add(m_CameraRotY.onChange, delegate
		{
			float result;
			if (float.TryParse(m_CameraRotY.value, out result))
			{
				result %= 360f;
				Vector2 pan = CalcPan();
				OnChangeRotation(m_orbitControl.fai, result * ((float)Math.PI / 180f), ParsePan(m_CameraPanX, pan.x), ParsePan(m_CameraPanY, pan.y));
			}
			IsModifiedCameraSetting = true;
		});
		EventDelegate.Add(m_CameraPanX.onChange, delegate
		{
			float result;
			if (float.TryParse(m_CameraPanX.value, out result))
			{
				// The new X pan is combined with the other axis and placed along the orbit
				// transform's current right and up vectors.
				Vector3 targetPos = CalcTargetPosFromPan(result, ParsePan(m_CameraPanY, CalcPan().y), m_orbitControl.transform.right, m_orbitControl.transform.up);
				m_orbitControl.TargetPos = targetPos;
			}
			IsModifiedCameraSetting = true;
		});
		EventDelegate.Add(m_CameraPanY.onChange, delegate
		{
			float result;
			if (float.TryParse(m_CameraPanY.value, out result))
			{
				Vector3 targetPos = CalcTargetPosFromPan(ParsePan(m_CameraPanX, CalcPan().x), result, m_orbitControl.transform.right, m_orbitControl.transform.up);
				m_orbitControl.TargetPos = targetPos;
			}
			IsModifiedCameraSetting = true;
		});
		// Both bounds are captured once by the closure below; AdjustZoomScale computes the same
		// pair. Out-of-range text returns early without changing the zoom or the modified flag,
		// and clamping is left to AdjustZoomScale on deselect or submit.
		float min = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
		float max = OrbitControl.ConvertZoomScaleToZoomDistance(50000f);
		EventDelegate.Add(m_CameraZoomScale.onChange, delegate
		{
			float result;
			if (float.TryParse(m_CameraZoomScale.value, out result))
			{
				if (result < min || result > max)
				{
					return;
				}
				m_orbitControl.ZoomScale = result;
			}
			IsModifiedCameraSetting = true;
		});
		EventDelegate.Add(m_CameraZoomScale.onDeselected, AdjustZoomScale);
		EventDelegate.Add(m_CameraZoomScale.onSubmit, AdjustZoomScale);
		EventDelegate.Add(m_CameraFieldOfView.onChange, delegate
		{
			float result;
			if (float.TryParse(m_CameraFieldOfView.value, out result))
			{
				m_camera.fieldOfView = result;
				m_orbitControl.IsNeedToSetTransform = true;
			}
			IsModifiedCameraSetting = true;
		});
		// Leaving the field with text that is not a number restores it to the camera's actual
		// field of view, rounded to two places.
		EventDelegate.Add(m_CameraFieldOfView.onDeselected, delegate
		{
			if (float.TryParse(m_CameraFieldOfView.value, out var result))
			{
				m_camera.fieldOfView = result;
				m_orbitControl.IsNeedToSetTransform = true;
			}
			else
			{
				m_CameraFieldOfView.Set($"{Math.Round(m_camera.fieldOfView, 2):0.##}", doNotify: false);
			}
			IsModifiedCameraSetting = true;
		});
		m_CameraFieldOfViewBlocked.GetComponent<UIEventListener>().onHover = delegate(GameObject go, bool state)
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
		// After the section's tween finishes, the compact summary or the full controls are shown
		// to match the collapsed state.
		m_settings_MaterialEffects.onFinishTween = (CollapsableWidget.VoidDelegator)Delegate.Combine(m_settings_MaterialEffects.onFinishTween, (CollapsableWidget.VoidDelegator)delegate
		{
			UpdateMaterialEffects();
		});
		// The summary checkboxes shown while the section is collapsed toggle the same prefs as the
		// on/off tabs below.
		EventDelegate.Add(m_MaterialEffectsStatusStudLogo.onClick, delegate
		{
			RenderPref.Instance.Eyesight_IsStudLogo = !RenderPref.Instance.Eyesight_IsStudLogo;
			UpdateMaterialEffects();
		});
		EventDelegate.Add(m_MaterialEffectsStatusUV.onClick, delegate
		{
			RenderPref.Instance.Eyesight_IsUVDegradation = !RenderPref.Instance.Eyesight_IsUVDegradation;
			UpdateMaterialEffects();
		});
		EventDelegate.Add(m_MaterialEffectsStatusScratches.onClick, delegate
		{
			RenderPref.Instance.Eyesight_IsScratches = !RenderPref.Instance.Eyesight_IsScratches;
			UpdateMaterialEffects();
		});
		foreach (GameObject content in m_StudLogoOnOff.m_ContentList)
		{
			EventDelegate.Add(content.GetComponent<SBButton>().onClick, delegate
			{
				RenderPref.Instance.Eyesight_IsStudLogo = !RenderPref.Instance.Eyesight_IsStudLogo;
				UpdateMaterialEffects();
			});
		}
		foreach (GameObject content in m_UVDegradationOnOff.m_ContentList)
		{
			EventDelegate.Add(content.GetComponent<SBButton>().onClick, delegate
			{
				RenderPref.Instance.Eyesight_IsUVDegradation = !RenderPref.Instance.Eyesight_IsUVDegradation;
				UpdateMaterialEffects();
			});
		}
		foreach (GameObject content in m_ScratchesOnOff.m_ContentList)
		{
			EventDelegate.Add(content.GetComponent<SBButton>().onClick, delegate
			{
				RenderPref.Instance.Eyesight_IsScratches = !RenderPref.Instance.Eyesight_IsScratches;
				UpdateMaterialEffects();
			});
		}
		// Every value that parses is stored as typed; clamping to 0..1 and min ≤ max happens only
		// on deselect, in OnDeselectMinMaxInput.
		EventDelegate.Add(m_UVDegradationMin.onChange, delegate
		{
			float result;
			if (float.TryParse(m_UVDegradationMin.value, out result))
			{
				RenderPref.Instance.Eyesight_UVDegradationMin = result;
			}
		});
		EventDelegate.Add(m_UVDegradationMin.onDeselected, delegate
		{
			OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
		});
		EventDelegate.Add(m_UVDegradationMax.onChange, delegate
		{
			float result;
			if (float.TryParse(m_UVDegradationMax.value, out result))
			{
				RenderPref.Instance.Eyesight_UVDegradationMax = result;
			}
		});
		EventDelegate.Add(m_UVDegradationMax.onDeselected, delegate
		{
			OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
		});
		EventDelegate.Add(m_ScratchesMin.onChange, delegate
		{
			float result;
			if (float.TryParse(m_ScratchesMin.value, out result))
			{
				RenderPref.Instance.Eyesight_ScratchesMin = result;
			}
		});
		EventDelegate.Add(m_ScratchesMin.onDeselected, delegate
		{
			OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
		});
		EventDelegate.Add(m_ScratchesMax.onChange, delegate
		{
			float result;
			if (float.TryParse(m_ScratchesMax.value, out result))
			{
				RenderPref.Instance.Eyesight_ScratchesMax = result;
			}
		});
		EventDelegate.Add(m_ScratchesMax.onDeselected, delegate
		{
			OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
		});
		// Each section re-lays out the panel when its tween ends. Material effects ends up with
		// two callbacks, the summary refresh added earlier and this layout handler.
		m_settings_RenderQuality.onFinishTween = (CollapsableWidget.VoidDelegator)Delegate.Combine(m_settings_RenderQuality.onFinishTween, new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged));
		m_settings_Background.onFinishTween = (CollapsableWidget.VoidDelegator)Delegate.Combine(m_settings_Background.onFinishTween, new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged));
		m_settings_Device.onFinishTween = (CollapsableWidget.VoidDelegator)Delegate.Combine(m_settings_Device.onFinishTween, new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged));
		m_settings_CameraSetup.onFinishTween = (CollapsableWidget.VoidDelegator)Delegate.Combine(m_settings_CameraSetup.onFinishTween, new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged));
		m_settings_MaterialEffects.onFinishTween = (CollapsableWidget.VoidDelegator)Delegate.Combine(m_settings_MaterialEffects.onFinishTween, new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged));
	}

	/// <summary>
	/// The orthographic size follows the zoom distance: a distance of 100 gives a size of 14.44.
	/// Perspective cameras are left unchanged.
	/// </summary>
	private void UpdateOrthoGraphicSize()
	{
		if (m_camera.orthographic)
		{
			m_camera.orthographicSize = m_orbitControl.ZoomDistance * 0.1444f;
		}
	}

	/// <summary>
	/// Stores the angles in radians on the orbit control, then builds the view rotation as a pitch
	/// of -fai degrees about X followed by a yaw of theta degrees about Y; 57.29578 is 180/π. The
	/// pan is placed along that rotation's right vector and its image of (0,-1,0).
	/// </summary>
	private void OnChangeRotation(float fai, float theta, float panX, float panY)
	{
		m_orbitControl.fai = fai;
		m_orbitControl.theta = theta;
		Quaternion pitch = Quaternion.Euler(0f - fai * 57.29578f, 0f, 0f);
		Quaternion rotation = Quaternion.Euler(0f, theta * 57.29578f, 0f) * pitch;
		Vector3 targetPos = CalcTargetPosFromPan(panX, panY, rotation * Vector3.right, rotation * new Vector3(0f, -1f, 0f));
		m_orbitControl.TargetPos = targetPos;
		m_orbitControl.IsNeedToSetTransform = true;
	}

	/// <summary>
	/// Measures how far the world origin lies off the camera's line of sight. A ray along the
	/// camera's forward hits the plane through the origin facing the same way, which gives the
	/// point on that line nearest the origin. The offset from that point to the origin is then
	/// projected onto the camera's right and up vectors. A camera aimed straight at the origin
	/// gives (0,0).
	/// </summary>
	private Vector2 CalcPan()
	{
		Vector3 origin = Vector3.zero;
		Ray ray = new Ray(m_orbitControl.transform.position, m_orbitControl.transform.forward);
		Plane plane = new Plane(m_orbitControl.transform.forward, origin);
		plane.Raycast(ray, out var enter);
		Vector3 point = ray.GetPoint(enter);
		Vector3 offset = origin - point;
		float x = Vector3.Dot(offset, m_orbitControl.transform.right);
		float y = Vector3.Dot(offset, m_orbitControl.transform.up);
		return new Vector2(x, y);
	}

	/// <summary>
	/// Returns the input's number, or current when the text does not parse.
	/// </summary>
	private float ParsePan(UIInput input, float current)
	{
		float result;
		return float.TryParse(input.value, out result) ? result : current;
	}

	/// <summary>
	/// Places the orbit target so that panX and panY are the origin's offset along right and up.
	/// For example, panX 2 with right (1,0,0) and panY 0 gives (-2,0,0).
	/// </summary>
	public static Vector3 CalcTargetPosFromPan(float panX, float panY, Vector3 right, Vector3 up)
	{
		return Vector3.zero - (right * panX + up * panY);
	}

	/// <summary>
	/// Registered on UICamera.onClick when the GPU driver notice is shown. The first UI click
	/// anywhere hides the notice and unregisters this handler, so it runs once per showing.
	/// </summary>
	public void CheckClickOutGPUNoti(GameObject go)
	{
		m_GPUDriverNoti.gameObject.SetActive(value: false);
		UICamera.onClick = (UICamera.VoidDelegate)Delegate.Remove(UICamera.onClick, new UICamera.VoidDelegate(CheckClickOutGPUNoti));
	}

	public void UpdateDevice()
	{
		string graphicsDeviceName = SystemInfo.graphicsDeviceName;
		// The GPU option is offered only on Windows when the graphics device name contains
		// "nvidia" in any letter case.
		if (Studio.Application.Services.Info.SystemInfoServiceExtension.IsWindows(Studio.Application.Services.Info.ISystemInfoService.Instance) && graphicsDeviceName.ToLower().Contains("nvidia"))
		{
			m_settings_Device.gameObject.SetActive(value: true);
			m_DeviceShadow.gameObject.SetActive(value: false);
			m_Device.SetActiveTab(RenderPref.Instance.Eyesight_IsUseGPU ? 1 : 0, NotifyEvent: false);
			// The driver notice is shown only once; the pref flag is set before showing it so
			// later calls skip it.
			if (RenderPref.Instance.Eyesight_IsUseGPU && !RenderPref.Instance.Eyesight_IsShownGPUDriverUpdateNoti)
			{
				RenderPref.Instance.Eyesight_IsShownGPUDriverUpdateNoti = true;
				m_GPUDriverNoti.gameObject.SetActive(value: true);
				UICamera.onClick = (UICamera.VoidDelegate)Delegate.Combine(UICamera.onClick, new UICamera.VoidDelegate(CheckClickOutGPUNoti));
			}
		}
		else
		{
			m_settings_Device.gameObject.SetActive(value: false);
			// Where the GPU option is unavailable, the pref is forced back to CPU and the section
			// is hidden.
			RenderPref.Instance.Eyesight_IsUseGPU = false;
			m_DeviceShadow.gameObject.SetActive(value: true);
			m_Device.SetActiveTab(0, NotifyEvent: false);
		}
	}

	public bool IsUseGPU()
	{
		return RenderPref.Instance.Eyesight_IsUseGPU;
	}

	public void UpdateFloorColor()
	{
		RenderPref.BackgroundT eyesight_BackgroundType = RenderPref.Instance.Eyesight_BackgroundType;
		// The Background section's tween-finished callbacks run first, which re-lay out the panel
		// once initEventListener has attached handleChildCollapsableWidgetChanged.
		if (m_settings_Background.onFinishTween != null)
		{
			m_settings_Background.onFinishTween(true);
		}
		// Stays transparent black if the background type matches neither case below.
		Color floorColor = new Color(0f, 0f, 0f, 0f);
		switch (eyesight_BackgroundType)
		{
		case RenderPref.BackgroundT.FloorOnly:
		{
			m_BackgroundTabControl.SetActiveTab(0, NotifyEvent: false);
			m_FloorColorTile.color = (floorColor = RenderPref.Instance.Eyesight_FloorColor);
			int favSlotCount = m_FloorColorFavFlow.transform.childCount - 1;
			List<Color> eyesight_FloorColorFav = RenderPref.Instance.Eyesight_FloorColorFav;
			// Fills each slot from the favourites list and hides the slots beyond its end. Only
			// the slot at m_FloorColorFavSelectedIndex shows its highlight.
			for (int i = 0; i < favSlotCount; i++)
			{
				Transform child = m_FloorColorFavFlow.transform.GetChild(i);
				if (i >= eyesight_FloorColorFav.Count)
				{
					child.gameObject.SetActive(value: false);
					continue;
				}
				child.gameObject.SetActive(value: true);
				child.Find("Color").GetComponent<UISprite>().color = eyesight_FloorColorFav[i];
				child.Find("Highlight").gameObject.SetActive(i == m_FloorColorFavSelectedIndex);
			}
			// The add button is shown only while a slot is free: with 4 slots and 3 favourites it
			// stays visible, and with 4 favourites it hides.
			m_FloorColorFavAdd.gameObject.SetActive(eyesight_FloorColorFav.Count < favSlotCount);
			m_FloorColorFavFlow.Reposition();
			break;
		}
		case RenderPref.BackgroundT.Transparent:
			m_BackgroundTabControl.SetActiveTab(1, NotifyEvent: false);
			m_FloorTransShadowOnOff.IsChecked = RenderPref.Instance.Eyesight_IsFloorTransShadow;
			// For the PNG RGBA formats the preview floor is transparent black; for every other
			// format it is grey.
			if (RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA)
			{
				floorColor = new Color(0f, 0f, 0f, 0f);
			}
			else
			{
				floorColor = Color.gray;
			}
			break;
		}
		if (this.onChangeFloorColor != null)
		{
			this.onChangeFloorColor(floorColor);
		}
	}

	private void UpdateRenderQuality()
	{
		RenderPref.RenderQualityT eyesight_RenderQuality = RenderPref.Instance.Eyesight_RenderQuality;
		int tabIndex = 1;
		// Any value without its own arm maps to tab 1, the same tab as High.
		tabIndex = eyesight_RenderQuality switch
		{
			RenderPref.RenderQualityT.Medium => 0, 
			RenderPref.RenderQualityT.High => 1, 
			RenderPref.RenderQualityT.VeryHigh => 2, 
			RenderPref.RenderQualityT.Custom => 3, 
			_ => 1, 
		};
		m_RenderQuality.SetActiveTab(tabIndex, NotifyEvent: false);
		// Only Custom unblocks the samples box and shows the stored custom count. The other levels
		// show GetNumSamples' count for the level behind the blocking sprite.
		if (eyesight_RenderQuality == RenderPref.RenderQualityT.Custom)
		{
			m_RenderSamplesBlocked.gameObject.SetActive(value: false);
			m_RenderSamplesInput.value = RenderPref.Instance.Eyesight_RenderSamplesCustom.ToString();
		}
		else
		{
			m_RenderSamplesBlocked.gameObject.SetActive(value: true);
			m_RenderSamplesInput.value = RenderPref.GetNumSamples(eyesight_RenderQuality, 256).ToString();
		}
	}

	private void UpdateLight()
	{
		IsNeedUpdateLightPresetLabel = true;
		RenderPref.LightT_Eyesight eyesight_LightType = RenderPref.Instance.Eyesight_LightType;
		m_LightType.transform.Find("name").GetComponent<UILabel>().text = eyesight_LightType.ToString();
		// Only the Building and Mechanic light types use a position. For any other type the
		// position popup is blocked and shows "-".
		bool hasPosition = eyesight_LightType == RenderPref.LightT_Eyesight.Building || eyesight_LightType == RenderPref.LightT_Eyesight.Mechanic;
		m_LightPositionBlocked.gameObject.SetActive(!hasPosition);
		if (hasPosition)
		{
			string stringByPresetType = RenderImage_DefaultLightPresetPopup.GetStringByPresetType(RenderPref.Instance.Eyesight_LightPositoinType);
			m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = stringByPresetType;
		}
		else
		{
			m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = "-";
		}
		if (!m_LightRotX.isSelected)
		{
			m_LightRotX.Set(RenderPref.Instance.Eyesight_LightRotX.ToString(), doNotify: false);
		}
		if (!m_LightRotY.isSelected)
		{
			m_LightRotY.Set(RenderPref.Instance.Eyesight_LightRotY.ToString(), doNotify: false);
		}
		// Tab 0 means the light follows the camera and tab 1 means it does not. This call passes
		// NotifyEvent: true.
		m_LightFollowsCameraToggle.SetActiveTab(RenderPref.Instance.Eyesight_LightFollowsCamera ? 0 : 1, NotifyEvent: true);
		// The intensity is divided by 3 for the slider and capped at 3: an intensity of 1.5 gives
		// 0.5, and 12 gives 3.
		m_LightIntensitySlider.Set(Mathf.Min(RenderPref.Instance.Eyesight_LightIntensity / 3f, 3f), false);
		if (!m_LightIntensityInput.isSelected)
		{
			// Rounded to two places, and "0.##" drops trailing zeros: 1.256 shows as "1.26" and
			// 1.2 as "1.2".
			m_LightIntensityInput.Set($"{Math.Round(RenderPref.Instance.Eyesight_LightIntensity, 2):0.##}", doNotify: false);
		}
	}

	/// <summary>
	/// Shows the live camera state: the orbit angles converted from radians to degrees, the pan
	/// from CalcPan, the zoom and the field of view. Fields with focus are skipped so typing is not
	/// overwritten. The field of view is blocked whenever the preview camera is orthographic.
	/// </summary>
	public void UpdateCameraSetup()
	{
		IsNeedUpdateCameraPresetLabel = true;
		RenderPref.CameraPresetT eyesight_CameraPreset = RenderPref.Instance.Eyesight_CameraPreset;
		m_CameraPresetTabControl.SetActiveTab((int)eyesight_CameraPreset, NotifyEvent: false);
		m_CameraRotBlocked.gameObject.SetActive(eyesight_CameraPreset != RenderPref.CameraPresetT.Custom);
		if (!m_CameraRotX.isSelected)
		{
			m_CameraRotX.Set($"{Math.Round(m_orbitControl.fai * 57.29578f, 2):0.##}", doNotify: false);
		}
		if (!m_CameraRotY.isSelected)
		{
			m_CameraRotY.Set($"{Math.Round(m_orbitControl.theta * 57.29578f, 2):0.##}", doNotify: false);
		}
		Vector2 pan = CalcPan();
		if (!m_CameraPanX.isSelected)
		{
			m_CameraPanX.Set($"{Math.Round(pan.x, 2):0.##}", doNotify: false);
		}
		if (!m_CameraPanY.isSelected)
		{
			m_CameraPanY.Set($"{Math.Round(pan.y, 2):0.##}", doNotify: false);
		}
		if (!m_CameraZoomScale.isSelected)
		{
			m_CameraZoomScale.Set($"{Math.Round(m_orbitControl.ZoomScale, 2):0.##}", doNotify: false);
		}
		if (!m_CameraFieldOfView.isSelected)
		{
			m_CameraFieldOfView.Set($"{Math.Round(m_camera.fieldOfView, 2):0.##}", doNotify: false);
		}
		m_CameraFieldOfViewBlocked.gameObject.SetActive(m_preview.m_camera.orthographic);
		m_CameraMode.SetActiveTab(m_preview.m_camera.orthographic ? 1 : 0, NotifyEvent: false);
	}

	/// <summary>
	/// While the section is collapsed, only the summary checkboxes are refreshed. When expanded,
	/// the summary is hidden and the tabs (0 means on) and the min/max fields are filled from
	/// RenderPref.
	/// </summary>
	private void UpdateMaterialEffects()
	{
		if (m_settings_MaterialEffects.isCollapsed)
		{
			m_MaterialEffectsStatus.gameObject.SetActive(value: true);
			m_MaterialEffectsStatusStudLogo.IsChecked = RenderPref.Instance.Eyesight_IsStudLogo;
			m_MaterialEffectsStatusUV.IsChecked = RenderPref.Instance.Eyesight_IsUVDegradation;
			m_MaterialEffectsStatusScratches.IsChecked = RenderPref.Instance.Eyesight_IsScratches;
			return;
		}
		m_MaterialEffectsStatus.gameObject.SetActive(value: false);
		m_StudLogoOnOff.SetActiveTab(RenderPref.Instance.Eyesight_IsStudLogo ? 0 : 1, NotifyEvent: true);
		m_UVDegradationOnOff.SetActiveTab(RenderPref.Instance.Eyesight_IsUVDegradation ? 0 : 1, NotifyEvent: false);
		m_UVDegradationMin.Set($"{Math.Round(RenderPref.Instance.Eyesight_UVDegradationMin, 2):0.##}", doNotify: false);
		m_UVDegradationMax.Set($"{Math.Round(RenderPref.Instance.Eyesight_UVDegradationMax, 2):0.##}", doNotify: false);
		m_ScratchesOnOff.SetActiveTab(RenderPref.Instance.Eyesight_IsScratches ? 0 : 1, NotifyEvent: false);
		m_ScratchesMin.Set($"{Math.Round(RenderPref.Instance.Eyesight_ScratchesMin, 2):0.##}", doNotify: false);
		m_ScratchesMax.Set($"{Math.Round(RenderPref.Instance.Eyesight_ScratchesMax, 2):0.##}", doNotify: false);
	}

	/// <summary>
	/// Clamps a min/max pair to 0 ≤ min ≤ max ≤ 1 and rewrites both fields. doNotify is true only
	/// when the value was corrected, so the onChange handler stores the corrected value. For
	/// example, min "-0.5" becomes 0; with min 0.4, max "0.2" becomes 0.4.
	/// </summary>
	private void OnDeselectMinMaxInput(UIInput minInput, UIInput maxInput)
	{
		if (!float.TryParse(minInput.value, out var minValue))
		{
			minValue = 0f;
			minInput.Set($"{Math.Round(minValue, 2):0.##}", doNotify: true);
		}
		else if (minValue < 0f)
		{
			minValue = 0f;
			minInput.Set($"{Math.Round(minValue, 2):0.##}", doNotify: true);
		}
		else if (minValue > 1f)
		{
			minValue = 1f;
			minInput.Set($"{Math.Round(minValue, 2):0.##}", doNotify: true);
		}
		else
		{
			minInput.Set($"{Math.Round(minValue, 2):0.##}", doNotify: false);
		}
		if (!float.TryParse(maxInput.value, out var maxValue))
		{
			// Text that is not a number falls back to a stored pref value, clamped into [min, 1]
			// the same way.
			maxValue = RenderPref.Instance.Eyesight_UVDegradationMax;
			maxValue = Mathf.Max(Mathf.Min(maxValue, 1f), minValue);
			maxInput.Set($"{Math.Round(maxValue, 2):0.##}", doNotify: true);
			return;
		}
		float clampedMax = Mathf.Max(Mathf.Min(maxValue, 1f), minValue);
		// A difference above 0.001 counts as a correction and notifies listeners; otherwise the
		// text is only reformatted.
		if (!Vertex.FastApproximately(clampedMax, maxValue, 0.001f))
		{
			maxInput.Set($"{Math.Round(clampedMax, 2):0.##}", doNotify: true);
		}
		else
		{
			maxInput.Set($"{Math.Round(clampedMax, 2):0.##}", doNotify: false);
		}
	}

	/// <summary>
	/// Runs on deselect and on submit. Text that is not a number, or a value below the bound, snaps
	/// to min, and a value above snaps to max. A value in range is applied only if it differs from
	/// the current zoom; an unchanged zoom returns without recomputing the modified flag.
	/// </summary>
	private void AdjustZoomScale()
	{
		float min = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
		float max = OrbitControl.ConvertZoomScaleToZoomDistance(50000f);
		if (!float.TryParse(m_CameraZoomScale.value, out var result))
		{
			m_CameraZoomScale.Set(min.ToString(), doNotify: true);
			m_orbitControl.ZoomScale = min;
		}
		else if (result < min)
		{
			m_CameraZoomScale.Set(min.ToString(), doNotify: true);
			m_orbitControl.ZoomScale = min;
		}
		else if (result > max)
		{
			m_CameraZoomScale.Set(max.ToString(), doNotify: true);
			m_orbitControl.ZoomScale = max;
		}
		else
		{
			if (!(m_orbitControl.ZoomScale != result))
			{
				return;
			}
			m_orbitControl.ZoomScale = result;
		}
		IsModifiedCameraSetting = true;
	}

	/// <summary>
	/// The popup's "Remove" entry deletes the favourite at m_FloorColorFavSelectedIndex, and the
	/// slots are then redrawn.
	/// </summary>
	private void OnSelectItemFavColor(SBMenuItem item)
	{
		if (item.OriginalText == "Remove")
		{
			RenderPref.Instance.Remove_Eyesight_FloorColorFav(m_FloorColorFavSelectedIndex);
			UpdateFloorColor();
		}
	}

	private void OnClickFavColor(GameObject go)
	{
		// Objects that are not favourite slots are ignored.
		int index = m_FloorColorFavItems.IndexOf(go);
		if (index < 0)
		{
			return;
		}
		Color eyesight_FloorColor = RenderPref.Instance.Eyesight_FloorColorFav[index];
		// A first click selects a slot and applies its colour. A click on the slot that is already
		// selected opens the colour picker instead.
		if (index == m_FloorColorFavSelectedIndex)
		{
			// NGUI gives the left mouse button touch ID -1, so only a left click opens the picker.
			if (UICamera.currentTouchID != -1)
			{
				return;
			}
			Color prevColor = eyesight_FloorColor;
			ColorPickerDialog colorPickerDialog = ColorPickerDialog.Instantiate(prevColor);
			colorPickerDialog.onColorChange = (ColorPickerDialog.ColorDelegate)Delegate.Combine(colorPickerDialog.onColorChange, (ColorPickerDialog.ColorDelegate)delegate(Color color)
			{
				if (this.onChangeFloorColor != null)
				{
					this.onChangeFloorColor(color);
				}
			});
			// OK updates the floor colour, the tile, this slot's swatch and the stored favourite
			// at the same index.
			colorPickerDialog.onOkay = (ColorPickerDialog.ColorDelegate)Delegate.Combine(colorPickerDialog.onOkay, (ColorPickerDialog.ColorDelegate)delegate(Color color)
			{
				RenderPref.Instance.Eyesight_FloorColor = color;
				m_FloorColorTile.color = color;
				m_FloorColorFavItems[index].transform.Find("Color").GetComponent<UISprite>().color = color;
				RenderPref.Instance.Set_Eyesight_FloorColorFav(index, color);
			});
			colorPickerDialog.onCancel = (ColorPickerDialog.VoidDelegate)Delegate.Combine(colorPickerDialog.onCancel, (ColorPickerDialog.VoidDelegate)delegate
			{
				if (this.onChangeFloorColor != null)
				{
					this.onChangeFloorColor(prevColor);
				}
			});
			return;
		}
		// Moves the highlight from the previous slot to the clicked one and applies its colour to
		// the pref, the tile and the preview.
		if (m_FloorColorFavSelectedIndex != -1)
		{
			m_FloorColorFavFlow.transform.GetChild(m_FloorColorFavSelectedIndex).Find("Highlight").gameObject.SetActive(value: false);
		}
		m_FloorColorFavSelectedIndex = index;
		m_FloorColorFavFlow.transform.GetChild(index).Find("Highlight").gameObject.SetActive(value: true);
		RenderPref.Instance.Eyesight_FloorColor = eyesight_FloorColor;
		m_FloorColorTile.color = eyesight_FloorColor;
		if (this.onChangeFloorColor != null)
		{
			this.onChangeFloorColor(eyesight_FloorColor);
		}
	}

	/// <summary>
	/// Opens a name dialog for a new light preset. The suggested name is the current name, or that
	/// name plus " 2", " 3" and so on until a free one is found: if "Studio" and "Studio 2" exist,
	/// "Studio 3" is offered. Names already in use are rejected, and submitting saves the current
	/// prefs under the new name and selects it.
	/// </summary>
	private void OnClickSaveAs_Light()
	{
		TextInputWindow window = TextInputWindow.Instantiate("", "", "");
		window.Title = "Create Light Preset";
		window.Message = "Choose a name of your new custom preset";
		int suffix = 2;
		string eyesight_Light_PresetName = RenderPref.Instance.Eyesight_Light_PresetName;
		string defaultText = eyesight_Light_PresetName;
		while (RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(defaultText))
		{
			defaultText = eyesight_Light_PresetName + " " + suffix;
			suffix++;
		}
		window.DefaultText = defaultText;
		window.textChecker = delegate(string str)
		{
			if (RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(str))
			{
				window.textCheckerFailureMessageFormat = "\"{0}\" is already in use.";
				return false;
			}
			return true;
		};
		window.onSubmit = delegate(string str)
		{
			RenderManager.Instance.UpdatePresets(str, new RenderBackgroundAndLightConfig(RenderPref.Instance));
			RenderPref.Instance.Eyesight_Light_PresetName = str;
			m_Input_Light_CustomPreset.Set(str, doNotify: false);
			IsModifiedLightSetting = false;
		};
	}

	/// <summary>
	/// Overwrites the current light preset with the live prefs, so the setter's comparison should
	/// now find no difference.
	/// </summary>
	private void OnClickSave_Light()
	{
		RenderManager.Instance.UpdatePresets(RenderPref.Instance.Eyesight_Light_PresetName, new RenderBackgroundAndLightConfig(RenderPref.Instance));
		IsModifiedLightSetting = false;
		IsNeedUpdateLightPresetLabel = true;
	}

	/// <summary>
	/// Overwrites the current camera preset with the live orbit and camera state.
	/// </summary>
	private void OnClickSave_Camera()
	{
		RenderManager.Instance.UpdatePresets(RenderPref.Instance.Eyesight_Camera_PresetName, GenerateRenderCameraConfig());
		IsModifiedCameraSetting = false;
		IsNeedUpdateCameraPresetLabel = true;
	}

	/// <summary>
	/// Same naming and submit flow as OnClickSaveAs_Light, but for camera presets and the camera
	/// dictionary.
	/// </summary>
	private void OnClickSaveAs_Camera()
	{
		TextInputWindow window = TextInputWindow.Instantiate("", "", "");
		window.Title = "Create Camera Preset";
		window.Message = "Choose a name of your new custom preset";
		int suffix = 2;
		string eyesight_Camera_PresetName = RenderPref.Instance.Eyesight_Camera_PresetName;
		string defaultText = eyesight_Camera_PresetName;
		while (RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(defaultText))
		{
			defaultText = eyesight_Camera_PresetName + " " + suffix;
			suffix++;
		}
		window.DefaultText = defaultText;
		window.textChecker = delegate(string str)
		{
			if (RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(str))
			{
				window.textCheckerFailureMessageFormat = "\"{0}\" is already in use.";
				return false;
			}
			return true;
		};
		window.onSubmit = delegate(string str)
		{
			RenderManager.Instance.UpdatePresets(str, GenerateRenderCameraConfig());
			RenderPref.Instance.Eyesight_Camera_PresetName = str;
			m_Input_Camera_CustomPreset.Set(str, doNotify: false);
			IsModifiedCameraSetting = false;
		};
	}

	/// <summary>
	/// Shows the preset name, or the default name when the stored name has no entry. While the
	/// settings differ from the preset, a mark is placed 5 units right of the printed text and
	/// vertically centred on the label. Save is enabled only while there is something to save.
	/// </summary>
	private void initComponents_LightPreset()
	{
		string presetName = RenderPref.Instance.Eyesight_Light_PresetName;
		RenderManager.Instance.m_RendererConfigDic_Light.TryGetValue(presetName, out var value);
		if (value == null)
		{
			presetName = RenderPref.Eyesight_DefaultPresetName;
		}
		m_Input_Light_CustomPreset.Set(presetName, doNotify: false);
		m_Label_Light_CustomPreset_ModifiedMark.gameObject.SetActive(IsModifiedLightSetting);
		if (IsModifiedLightSetting)
		{
			UILabel label = m_Input_Light_CustomPreset.label;
			Bounds bounds = label.CalculateBounds();
			Vector3 min = bounds.min;
			min.x += label.printedSize.x + 5f;
			min.y += bounds.size.y / 2f;
			m_Label_Light_CustomPreset_ModifiedMark.transform.localPosition = min;
		}
		m_Button_Light_CustomPreset_Save.isEnabled = IsModifiedLightSetting;
		m_Button_Light_CustomPreset_SaveAs.isEnabled = true;
	}

	/// <summary>
	/// Camera counterpart of initComponents_LightPreset, using the same name fallback, mark
	/// placement and Save rule.
	/// </summary>
	private void initComponents_CameraPreset()
	{
		string presetName = RenderPref.Instance.Eyesight_Camera_PresetName;
		RenderManager.Instance.m_RendererConfigDic_Camera.TryGetValue(presetName, out var value);
		if (value == null)
		{
			presetName = RenderPref.Eyesight_DefaultPresetName;
		}
		m_Input_Camera_CustomPreset.Set(presetName, doNotify: false);
		m_Label_Camera_CustomPreset_ModifiedMark.gameObject.SetActive(IsModifiedCameraSetting);
		if (IsModifiedCameraSetting)
		{
			UILabel label = m_Input_Camera_CustomPreset.label;
			Bounds bounds = label.CalculateBounds();
			Vector3 min = bounds.min;
			min.x += label.printedSize.x + 5f;
			min.y += bounds.size.y / 2f;
			m_Label_Camera_CustomPreset_ModifiedMark.transform.localPosition = min;
		}
		m_Button_Camera_CustomPreset_Save.isEnabled = IsModifiedCameraSetting;
		m_Button_Camera_CustomPreset_SaveAs.isEnabled = true;
	}

	/// <summary>
	/// Captures the orbit angles converted to degrees, the pan measured by CalcPan, the zoom scale,
	/// the field of view and the projection, together with RenderPref. This snapshot is used both
	/// to save presets and to detect modifications.
	/// </summary>
	private RenderCameraConfig GenerateRenderCameraConfig()
	{
		float rotationX = m_orbitControl.fai * 57.29578f;
		float rotationY = m_orbitControl.theta * 57.29578f;
		Vector2 pan = CalcPan();
		float zoomScale = m_orbitControl.ZoomScale;
		return new RenderCameraConfig(RenderPref.Instance, rotationX, rotationY, pan.x, pan.y, zoomScale, m_camera.fieldOfView, m_camera.orthographic);
	}

	/// <summary>
	/// Many handlers can raise the flags within one frame, so the preset rows are rebuilt at most
	/// once per frame here.
	/// </summary>
	private void Update()
	{
		if (IsNeedUpdateLightPresetLabel)
		{
			initComponents_LightPreset();
			IsNeedUpdateLightPresetLabel = false;
		}
		if (IsNeedUpdateCameraPresetLabel)
		{
			initComponents_CameraPreset();
			IsNeedUpdateCameraPresetLabel = false;
		}
	}
}
