/*
 * Keeps render settings in a KeyValuePreferences store, passing "Povray" to the base constructor,
 * with two sets of detail values: the live ones and the Custom copies that get stored. The
 * constructor reads the stored values and then calls SetDetailsByRenderQuality, so the live
 * details follow the chosen quality: a preset derives them, and Custom copies the stored Custom
 * values. Detail setters write to storage only while quality is Custom, so changes made under a
 * preset are lost on the next quality change or reload. The floor, light and quality setters store
 * every change at once.
 */
using UnityEngine;

public class PovrayPref : KeyValuePreferences
{
	private bool m_isFloorTrans;
	private LightPositionT m_lightPositionType;
	private RenderQualityT renderQuality;
	private bool m_isUseLgeo;
	private bool m_isStudLogo;
	private int m_shadowSoftness;
	private int m_maxTraceLevel;
	/// <summary>
	/// Custom copies of the four detail values; these are what gets stored and what Custom quality
	/// restores, while the live fields above may hold preset-derived values.
	/// </summary>
	private bool m_isUseLgeoCustom;
	private bool m_isStudLogoCustom;
	private int m_shadowSoftnessCustom;
	private int m_maxTraceLevelCustom;
	private string imageFormat;
	private bool m_isCloseOnRender;

	public enum LightPositionT {
		LeftFrontWithSub,
		LeftFront,
		Left,
		LeftBack,
		RightFrontWithSub,
		RightFront,
		Right,
		RightBack,
		Front,
		Back,
	};

	public enum RenderQualityT {
		Low,
		Medium,
		High,
		Custom
	}

	private enum PovrayPrefType {
		IsFloorTrans,
		LightPositionType,
		RenderQuality,
		IsUseLgeo,
		IsStudLogo,
		ShadowSoftness,
		MaxTraceLevel,
	}

	public PovrayPref() : base("Povray") {
		m_isFloorTrans = GetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), false);
		m_lightPositionType = (LightPositionT) GetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), 0);

		int rq = GetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)RenderQualityT.Medium);
		// Stored values above Custom are mapped to High, e.g. a stored 7 becomes 2.
		if (rq > (int)RenderQualityT.Custom) {
			rq = (int)RenderQualityT.High;
		}
		renderQuality = (RenderQualityT)rq;

		m_isUseLgeoCustom = GetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), false);
		m_isStudLogoCustom = GetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), false);
		// These defaults make an unset Custom profile match the Low preset: no LGEO, no stud logo,
		// no soft shadow, trace level 4.
		m_shadowSoftnessCustom = GetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), 0);
		m_maxTraceLevelCustom = GetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), 4);

		// Runs through the property setters, so it fills the live fields without writing anything
		// back: under a preset the setters skip storage, and under Custom the Custom copies
		// already equal the new values.
		SetDetailsByRenderQuality(renderQuality);
	}

	/// <summary>
	/// Writes the Custom detail values, not the live ones, under the same keys that the constructor
	/// later reads back as Custom values.
	/// </summary>
	public void flush()
	{
		SetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), m_isFloorTrans);
		SetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)m_lightPositionType);
		SetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)renderQuality);
		SetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), m_isUseLgeoCustom);
		SetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), m_isStudLogoCustom);
		SetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), m_shadowSoftnessCustom);
		SetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), m_maxTraceLevelCustom);
	}

	/// <summary>
	/// Floor で透明を除外する           
	/// </summary>
	public bool IsFloorTrans {
		get {
			return m_isFloorTrans;
		}
		set {
			// Equal values return early, so an unchanged setting causes no storage write.
			if (m_isFloorTrans == value) {
				return;
			}
			m_isFloorTrans = value;
			SetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), value);
		}
	}

	/// <summary>
	/// ライト
	/// </summary>
	public LightPositionT LightPositionType {
		get {
			return m_lightPositionType;
		}
		set {
			if (m_lightPositionType == value) {
				return;
			}
			m_lightPositionType = value;
			SetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)value);
		}
	}

	public RenderQualityT RenderQuality
	{
		get {
			return renderQuality;
		}
		set {
			if (renderQuality == value) {
				return;
			}
			renderQuality = value;
			SetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)value);
			// Must follow the assignment above, because the detail setters read renderQuality to
			// decide whether to store. If it ran earlier while leaving Custom, the preset values
			// would overwrite the Custom copies.
			SetDetailsByRenderQuality(value);
		}
	}

	/// <summary>
	/// LGEO を使用
	/// </summary>
	public bool IsUseLgeo {
		get {
			return m_isUseLgeo;
		}
		set {
			if (m_isUseLgeo == value) {
				return;
			}
			m_isUseLgeo = value;
			// A change reaches the Custom copy and storage only under Custom quality; under a
			// preset it changes the live value alone.
			if (renderQuality == RenderQualityT.Custom && m_isUseLgeoCustom != value) {
				m_isUseLgeoCustom = value;
				SetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), value);
			}
		}
	}

	/// <summary>
	/// LEGO ロゴ・スタッドを表示
	/// </summary>
	public bool IsStudLogo {
		get {
			return m_isStudLogo;
		}
		set {
			if (m_isStudLogo == value) {
				return;
			}
			m_isStudLogo = value;
			if (renderQuality == RenderQualityT.Custom && m_isStudLogoCustom != value) {
				m_isStudLogoCustom = value;
				SetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), value);
			}
		}
	}

	/// <summary>
	/// 影のぼかし
	/// 	 0なし
	/// 	 1あり
	/// </summary>
	public int ShadowSoftness {
		get {
			return m_shadowSoftness;
		}
		set {
			if (m_shadowSoftness == value) {
				return;
			}
			m_shadowSoftness = value;
			if (renderQuality == RenderQualityT.Custom && m_shadowSoftnessCustom != value) {
				m_shadowSoftnessCustom = value;
				SetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), value);
			}
		}
	}

	/// <summary>
	/// レイの反射回数
	/// </summary>
	public int MaxTraceLevel {
		get {
			return m_maxTraceLevel;
		}
		set {
			if (m_maxTraceLevel == value) {
				return;
			}
			m_maxTraceLevel = value;
			if (renderQuality == RenderQualityT.Custom && m_maxTraceLevelCustom != value) {
				m_maxTraceLevelCustom = value;
				SetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), value);
			}
		}
	}

	/// <summary>
	/// Step index of the live trace level via ConvertMaxTraceLevelToStep; it is -1 when the level
	/// is not 4, 5, 6 or 8.
	/// </summary>
	public int MaxTraceStep {
		get {
			return ConvertMaxTraceLevelToStep(m_maxTraceLevel);
		}
	}

	/// <summary>
	/// Maps steps 0 to 3 to trace levels 4, 5, 6 and 8 (7 is skipped); ConvertMaxTraceLevelToStep
	/// inverts these four pairs.
	/// </summary>
	public static int ConvertMaxTraceStepToLevel(int step) {
		switch (step) {
			case 0:
				return 4;
			case 1:
				return 5;
			case 2:
				return 6;
			case 3:
				return 8;
			default:
				return -1; // invalid mtl
		}
	}

	public static int ConvertMaxTraceLevelToStep(int mtl) {
		switch (mtl) {
			case 4:
				return 0;
			case 5:
				return 1;
			case 6:
				return 2;
			case 8:
				return 3;
			default:
				return -1; // invalid step
		}
	}

	private void SetDetailsByRenderQuality(RenderQualityT quality) {
		if (quality == RenderQualityT.Custom) {
			IsUseLgeo = m_isUseLgeoCustom;
			IsStudLogo = m_isStudLogoCustom;
			ShadowSoftness = m_shadowSoftnessCustom;
			MaxTraceLevel = m_maxTraceLevelCustom;
		} else {
			// Presets turn details on cumulatively: Medium adds LGEO, and High adds stud logos,
			// soft shadows and trace level 5. E.g. Medium gives true, false, 0, 4.
			IsUseLgeo = ((int)quality > (int)RenderQualityT.Low);
			IsStudLogo = ((int)quality > (int)RenderQualityT.Medium);
			ShadowSoftness = ((int)quality >= (int)RenderQualityT.High) ? 1 : 0;
			MaxTraceLevel = ((int)quality >= (int)RenderQualityT.High) ? 5 : 4;
		}
	}
}
