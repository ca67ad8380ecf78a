/*
 * Holds the settings for one POV-Ray export or render: camera, image size and aspect ratio, the
 * LGEO mode, quality, lighting and material constants. Both constructors start from the defaults
 * set by loadsettings. The string constructor then overwrites only the subset that ToJsonData
 * writes, so the two act as a round trip. SetCameraSetting captures the camera state from Unity
 * objects. ImageHeight reads m_width and m_height, which getAspectRatioString overwrites for
 * preset ratios, so call that method before reading the height.
 */
using System;
using Newtonsoft.Json.Linq;
using Studio.Application.Utility;
using Studio.DataModel.Camera;
using UnityEngine;

public class PovConfig
{
	/// <summary>
	/// The IsUseLgeo helpers compare these values by their order (None &lt; ColorOnly &lt; All), so
	/// inserting or reordering members changes what those helpers return.
	/// </summary>
	public enum UseLgeoT
	{
		None,
		ColorOnly,
		All
	}

	public CameraControlInfo cameraControlInfo;

	public float cameraFov;

	public Vector3 cameraPosition;

	public Vector3 cameraTargetPos;

	public Vector3 cameraUp;

	public string filePath;

	public string ioPath;

	public bool IsQueueItem;

	public float m_ambient;

	public Color m_backgroundColor;

	public float m_chromeAmbient;

	public float m_chromeBril;

	public float m_chromeDiffuse;

	public float m_chromeRefl;

	public float m_chromeRough;

	public float m_chromeSpec;

	public bool m_conditionalEdges;

	public float m_customAspectRatio;

	public float m_diffuse;

	public float m_edgeRadius;

	public bool m_edges;

	public string m_fileVersion;

	public bool m_findReplacements;

	public bool m_floor;

	public long m_floorAxis;

	public Color m_floorColor;

	public float m_height;

	public bool m_hideStuds;

	/// <summary>
	/// Stored height, returned by ImageHeight only when m_selectedAspectRatio is -1. It is also the
	/// value serialized, whatever ratio is selected.
	/// </summary>
	private float m_imageHeight;

	public bool m_inlinePov;

	public int m_maxTraceLevel;

	public bool m_mesh2;

	public bool m_noLightGeom;

	public float m_phong;

	public float m_phongSize;

	public bool m_primSub;

	public int m_quality;

	public float m_radius;

	public float m_refl;

	public bool m_refls;

	public float m_rubberPhong;

	public float m_rubberPhongSize;

	public float m_rubberRefl;

	public float m_seamWidth;

	/// <summary>
	/// -1 means a free size from ImageWidth and m_imageHeight; getAspectRatioString maps the other
	/// values to presets.
	/// </summary>
	public long m_selectedAspectRatio;

	public int m_shadowSoftness;

	public bool m_shads;

	public bool m_smoothCurves;

	public float m_transFilter;

	public float m_transIoR;

	public float m_transRefl;

	public float m_transTransmit;

	public bool m_unmirrorStuds;

	public UseLgeoT m_useLgeo;

	public float m_width;

	public float m_xPan;

	public float m_yPan;

	public string povPath;

	public PovrayPref.LightPositionT LightPositionType { get; set; }

	public float ImageWidth { get; set; }

	/// <summary>
	/// For a preset ratio, the height comes from the width. For example, ImageWidth 1024 with
	/// m_width 16 and m_height 9 gives 576. The setter always stores the value, even while the
	/// getter ignores it.
	/// </summary>
	public float ImageHeight
	{
		get
		{
			if (m_selectedAspectRatio == -1)
			{
				return m_imageHeight;
			}
			return ImageWidth / m_width * m_height;
		}
		set
		{
			m_imageHeight = value;
		}
	}

	public string ImageFormat { get; set; }

	public PovrayPref.RenderQualityT RenderQuality { get; set; }

	public PovConfig()
	{
		loadsettings();
	}

	/// <summary>
	/// Every key written by ToJsonData must be present, because a missing key yields null and its
	/// ToString call throws. Numbers and enums are parsed from the same string forms that
	/// ToJsonData produces. Fields not listed keep their loadsettings defaults.
	/// </summary>
	public PovConfig(string contents)
		: this()
	{
		JToken jToken = JToken.Parse(contents);
		IsQueueItem = bool.Parse(jToken["IsQueueItem"].ToString());
		ioPath = jToken["ioPath"].ToString();
		povPath = jToken["povPath"].ToString();
		filePath = jToken["filePath"].ToString();
		cameraFov = float.Parse(jToken["cameraFov"].ToString());
		cameraPosition = Vector3Utility.parstString(jToken["cameraPosition"].ToString());
		cameraTargetPos = Vector3Utility.parstString(jToken["cameraTargetPos"].ToString());
		cameraUp = Vector3Utility.parstString(jToken["cameraUp"].ToString());
		cameraControlInfo = new CameraControlInfo(jToken["cameraControlInfo"].ToString());
		LightPositionType = (PovrayPref.LightPositionT)Enum.Parse(typeof(PovrayPref.LightPositionT), jToken["lightPositionType"].ToString());
		ImageWidth = float.Parse(jToken["imageWidth"].ToString());
		// Assigned to the backing field so that the stored height is restored even when a preset
		// ratio would make the property ignore it.
		m_imageHeight = float.Parse(jToken["imageHeight"].ToString());
		ImageFormat = jToken["imageFormat"].ToString();
		RenderQuality = (PovrayPref.RenderQualityT)Enum.Parse(typeof(PovrayPref.RenderQualityT), jToken["renderQuality"].ToString());
		m_useLgeo = (UseLgeoT)Enum.Parse(typeof(UseLgeoT), jToken["useLgeo"].ToString());
		m_quality = int.Parse(jToken["quality"].ToString());
		m_shadowSoftness = int.Parse(jToken["shadowSoftness"].ToString());
		m_maxTraceLevel = int.Parse(jToken["maxTraceLevel"].ToString());
		m_floor = bool.Parse(jToken["floor"].ToString());
		m_floorColor = StudioColorUtility.ParseStringToColor(jToken["floorColor"].ToString());
	}

	/// <summary>
	/// Because of the enum order, IsUseLgeo and IsUseLgeoColor are both true for ColorOnly and All.
	/// Only IsUseLgeoModel separates All from the rest.
	/// </summary>
	public bool IsUseLgeo()
	{
		return m_useLgeo > UseLgeoT.None;
	}

	public bool IsUseLgeoColor()
	{
		return m_useLgeo >= UseLgeoT.ColorOnly;
	}

	public bool IsUseLgeoModel()
	{
		return m_useLgeo == UseLgeoT.All;
	}

	/// <summary>
	/// Maps the stud-logo choice to m_quality: 2 without the logo, 3 with it. PovStat reports this
	/// value as "StudLogo".
	/// </summary>
	public static int GetQualityByLogo(bool isShowLogo)
	{
		if (!isShowLogo)
		{
			return 2;
		}
		return 3;
	}

	public void SetDetails(bool isUseLgeo, bool isShowStudLogo, int shadowSoftness, int maxTraceLevel)
	{
		// A false flag gives ColorOnly rather than None, so this method never switches LGEO off
		// entirely.
		m_useLgeo = (isUseLgeo ? UseLgeoT.All : UseLgeoT.ColorOnly);
		m_quality = GetQualityByLogo(isShowStudLogo);
		m_shadowSoftness = shadowSoftness;
		m_maxTraceLevel = maxTraceLevel;
	}

	/// <summary>
	/// Each null argument is replaced on its own from the current viewport's rig, so a given camera
	/// can end up paired with the viewport's orbit control.
	/// </summary>
	public void SetCameraSetting(UnityEngine.Camera camera = null, OrbitControl orbitControl = null)
	{
		if (camera == null)
		{
			camera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
		}
		cameraFov = camera.fieldOfView;
		if (orbitControl == null)
		{
			orbitControl = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl;
		}
		cameraControlInfo = new CameraControlInfo();
		orbitControl.exportTo(cameraControlInfo);
		// These are set after exportTo, so the camera's projection values are the ones kept in the
		// info.
		cameraControlInfo.IsOrthographicMode = camera.orthographic;
		cameraControlInfo.OrthographicScale = camera.orthographicSize;
		// Position and up come from the orbit control's transform, not from the camera argument.
		Transform transform = orbitControl.transform;
		cameraPosition = transform.position;
		cameraTargetPos = orbitControl.targetPos;
		cameraUp = transform.up;
	}

	/// <summary>
	/// Resets every setting to its default. In particular, 1024x768 with the 4:3 pair and ratio -1
	/// makes ImageHeight return 768.
	/// </summary>
	public void loadsettings()
	{
		m_fileVersion = "3.7";
		m_primSub = true;
		m_noLightGeom = false;
		m_seamWidth = 0.325f;
		m_edges = false;
		m_conditionalEdges = false;
		ImageWidth = 1024f;
		m_imageHeight = 768f;
		m_width = 4f;
		m_height = 3f;
		m_xPan = 0f;
		m_yPan = 0f;
		m_radius = 0f;
		m_findReplacements = false;
		m_useLgeo = UseLgeoT.All;
		m_inlinePov = true;
		m_smoothCurves = true;
		m_hideStuds = false;
		m_unmirrorStuds = true;
		// Without the logo this gives 2.
		m_quality = GetQualityByLogo(isShowLogo: false);
		m_shadowSoftness = 0;
		m_maxTraceLevel = 4;
		m_floor = true;
		m_floorAxis = 1L;
		m_refls = true;
		m_shads = true;
		m_mesh2 = true;
		m_selectedAspectRatio = -1L;
		m_customAspectRatio = 1.5f;
		m_backgroundColor = new Color(1f, 1f, 1f, 1f);
		m_floorColor = new Color(0.8f, 0.8f, 0.8f, 1f);
		m_edgeRadius = 0.15f;
		m_ambient = 0f;
		m_diffuse = 1f;
		m_refl = 0.025f;
		m_phong = 1f;
		m_phongSize = 40f;
		m_transRefl = 0.015f;
		m_transFilter = 0.75f;
		m_transTransmit = 0.15f;
		m_transIoR = 1.25f;
		m_rubberRefl = 0f;
		m_rubberPhong = 0.1f;
		m_rubberPhongSize = 10f;
		m_chromeAmbient = 0.25f;
		m_chromeDiffuse = 0.6f;
		m_chromeRefl = 0.5f;
		m_chromeBril = 5f;
		m_chromeSpec = 0.7f;
		m_chromeRough = 0.01f;
	}

	/// <summary>
	/// Returns the ratio in a form for POV output. For preset cases it also sets m_width and
	/// m_height as a side effect, which ImageHeight then uses. Case -1 changes nothing, and case 7
	/// keeps the current pair. Case 8 uses the custom ratio: 1.5 sets 1.5 by 1 and returns the
	/// formatted quotient. Any other value, including 0 and 2, falls back to 4/3.
	/// </summary>
	public string getAspectRatioString()
	{
		switch (m_selectedAspectRatio)
		{
		case -1L:
			return "image_width/image_height";
		case 1L:
			m_width = 5f;
			m_height = 4f;
			return "5/4";
		case 3L:
			m_width = 3f;
			m_height = 2f;
			return "3/2";
		case 4L:
			m_width = 5f;
			m_height = 3f;
			return "5/3";
		case 5L:
			m_width = 16f;
			m_height = 9f;
			return "16/9";
		case 6L:
			m_width = 235f;
			m_height = 100f;
			// Returned as one number, while the stored 235 by 100 pair makes ImageHeight equal the
			// width divided by 2.35.
			return "2.35";
		case 7L:
			return PovHelper.floatToString(m_width, 6) + "/" + PovHelper.floatToString(m_height, 6);
		case 8L:
			m_width = m_customAspectRatio;
			m_height = 1f;
			return PovHelper.floatToString(m_width / m_height, 6);
		default:
			m_width = 4f;
			m_height = 3f;
			return "4/3";
		}
	}

	public float getHFov(float verticalFov)
	{
		// Uses ImageHeight, so a preset aspect ratio is reflected in the result; the sizes are
		// truncated to whole pixels.
		return RenderManager.GetHFov(verticalFov, (int)ImageWidth, (int)ImageHeight);
	}

	/// <summary>
	/// Every value is written as a string and read back by the string constructor.
	/// cameraControlInfo must be set first, either by SetCameraSetting or from JSON. The raw
	/// m_imageHeight is written, not the derived ImageHeight.
	/// </summary>
	public JToken ToJsonData()
	{
		return new JObject
		{
			["IsQueueItem"] = IsQueueItem.ToString(),
			["ioPath"] = ioPath,
			["povPath"] = povPath,
			["filePath"] = filePath,
			["cameraFov"] = cameraFov.ToString(),
			["cameraPosition"] = Vector3Utility.getString(cameraPosition),
			["cameraTargetPos"] = Vector3Utility.getString(cameraTargetPos),
			["cameraUp"] = Vector3Utility.getString(cameraUp),
			["cameraControlInfo"] = cameraControlInfo.ToString(),
			["lightPositionType"] = LightPositionType.ToString(),
			["imageWidth"] = ImageWidth.ToString(),
			["imageHeight"] = m_imageHeight.ToString(),
			["imageFormat"] = ImageFormat,
			["renderQuality"] = RenderQuality.ToString(),
			["useLgeo"] = m_useLgeo.ToString(),
			["quality"] = m_quality.ToString(),
			["shadowSoftness"] = m_shadowSoftness.ToString(),
			["maxTraceLevel"] = m_maxTraceLevel.ToString(),
			["floor"] = m_floor.ToString(),
			["floorColor"] = StudioColorUtility.ColorToString(m_floorColor)
		};
	}

	public override string ToString()
	{
		return ToJsonData().ToString();
	}
}
