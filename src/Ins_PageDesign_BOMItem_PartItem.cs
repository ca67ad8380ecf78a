/*
 * Displays one bill-of-materials part entry made of a count label with an optional identifier
 * line, a part texture and a material sprite. The Count, IdStyle and Part setters store their
 * value and raise dirty flags. UpdateAll rebuilds the label text only when its flag is set, then
 * clears it, and refreshes the material whenever both Part and BomData are set. UpdateLayout
 * centres the texture in this object's UIWidget and calls UpdateFontStyle, which restyles and
 * measures the label after running UpdateAll. The font manager comes from Zenject method injection
 * and is used only by UpdateFontStyle.
 */
using UnityEngine;
using Ionic.Zip;
using Zenject;
using Studio.DataModel.Info;

public class Ins_PageDesign_BOMItem_PartItem : MonoBehaviour
{
	private Ins_FontManager _insFontManager;


	public UILabel m_count;
	public UITexture m_texture;
	public UISprite m_Material;

	private bool m_isNeedUpdateCount = false; //标志用于标记是否已经强制需要更新了count部分
	private bool m_isNeedUpdateTexture = false; //标志用于标记是否已经强制需要更新了texture部分
	private bool m_isForRendering = false; //标志用于表示是否是用于渲染的GO

	/// <summary>
	/// Starting at -1 means a first Count of zero or more differs and raises the label flag, while
	/// assigning -1 first is ignored by the equality check.
	/// </summary>
	private int m_countValue = -1;
	private LDrawPart m_part; //对应的part

	private Ins_BOMItemData.IdStyleT m_IdStyle = Ins_BOMItemData.IdStyleT.ItemNo_ColorName;
	/// <summary>
	/// Multiplies the label offsets and font pixel size in UpdateFontStyle and is passed on to the
	/// material update.
	/// </summary>
	private int m_componentScale = 1;

	private string m_fontFamily = "Arial";
	private FontStyle m_fontStyle = FontStyle.Bold;
	private int m_fontSize = 14;
	private Color m_fontcolor = Color.black;

	[Inject]
	public void Init(Ins_FontManager insFontManager)
	{
		_insFontManager = insFontManager;
	}

	/// <summary>
	/// 设置true时表示强制需要更新label和texture，然后下一次UpdateAll调用对应的update之后，flag将重新还原，对应部分不再会更新
	/// </summary>
	public bool IsNeedUpdateAll {
		set {
			m_isNeedUpdateCount = value;
			m_isNeedUpdateTexture = value;
		}
	}

	public Ins_BOMItemData.IdStyleT IdStyle {
		get {
			return m_IdStyle;
		}
		set {
			if (m_IdStyle == value) {
				return;
			}
			m_IdStyle = value;
			m_isNeedUpdateCount = true;
		}
	}

	public bool IsForRendering {
		get {
			return m_isForRendering;
		}
		set {
			m_isForRendering = value;
		}
	}

	public int TextureWidth{get ; set;}

	public int TextureHeight{get ; set;}

	public int Count {
		set {
			if (m_countValue == value) {
				return;
			}
			m_countValue = value;
			m_isNeedUpdateCount = true;
		}
	}

	public LDrawPart Part {
		set {
			m_part = value;
			m_isNeedUpdateTexture = true;
		}
		get {
			return m_part;
		}
	}

	public Ins_BOMItemData BomData { get; set; }

	/// <summary>
	/// 用于比例放大一些UI的尺寸
	/// </summary>
	/// <param name="newScale"></param>
	public void SetComponentScale(int newScale) {
		// Stores the scale only and raises no flag, so it takes effect on the next UpdateFontStyle
		// or UpdateAll call.
		if (newScale == m_componentScale) {
			return;
		}
		m_componentScale = newScale;
	}

	/// <summary>
	/// 手动调用更新位置
	/// </summary>
	public void UpdateLayout()
	{
		// Integer division centres the texture, so a 100x80 widget with a 60x40 texture gives rect
		// (20, -60, 60, 40).
		UIWidget item_mask = GetComponent<UIWidget>();

		//重设texture大小
		m_texture.SetRect((item_mask.width - TextureWidth) / 2, -item_mask.height + ((item_mask.height - TextureHeight) / 2), TextureWidth, TextureHeight);
		UpdateFontStyle();
	}

	/// <summary>
	/// 设置BOM部件个数显示的文字的样式
	/// </summary>
	/// <param name="fontFamily"></param>
	/// <param name="fontStyle"></param>
	/// <param name="fontSize">尺寸为point</param>
	/// <param name="fontcolor"></param>
	public void SetFontStyle(string fontFamily, FontStyle fontStyle, int fontSize, Color fontcolor) {
		m_fontFamily = fontFamily;
		m_fontStyle = fontStyle;
		m_fontSize = fontSize;
		m_fontcolor = fontcolor;
	}

	public void UpdateFontStyle()
	{
		// The point size becomes pixels first and is then multiplied by the component scale, so
		// the font grows together with the offsets below.
		int fontSizePixel = Ins_FontManager.ConvertFontSizePointsToPixels(m_fontSize) * m_componentScale;
		UIWidget item_mask = GetComponent<UIWidget>();
		// The width of six font heights is provisional; it is replaced by the measured text size
		// at the end of this method.
		m_count.SetRect(4 * m_componentScale, -item_mask.height + 4 * m_componentScale - fontSizePixel, fontSizePixel * 6, fontSizePixel);

		// The label font is swapped only when the family, style or pixel size differs from the
		// label's current settings.
		if (!m_count.ambigiousFont.name.Equals(m_fontFamily) || m_count.fontStyle != m_fontStyle || m_count.fontSize != fontSizePixel) {
			// 更改字体
			_insFontManager.ChangeFontForLabel(m_count, m_fontFamily, m_fontStyle, fontSizePixel);
		}
		m_count.color = m_fontcolor;

		// Runs before measuring so that the printed size reflects the current count text.
		UpdateAll();
		m_count.UpdateNGUIText();
		Vector2 size = NGUIText.CalculatePrintedSize(m_count.text, false);
		m_count.width = Mathf.CeilToInt(size.x);
		m_count.height = Mathf.CeilToInt(size.y);
	}


	/// <summary>
	/// Returns an empty string for DoNotShow and for parts that are not BL items; any other style
	/// reads part.Model, so the part must be non-null.
	/// </summary>
	public static string GetLabel(Ins_BOMItemData.IdStyleT idStyle, LDrawPart part) {
		string label = "";
		if (idStyle != Ins_BOMItemData.IdStyleT.DoNotShow) {
			// Only PriviNex items get an identifier; other parts leave the label empty.
			if (part.Model.IsBLItem) {
				if (idStyle == Ins_BOMItemData.IdStyleT.ItemNo_ColorCode){ //比如：3001, 12
					label = part.Model.ModelName + ", " + part.LDrawColor.BLColorID;
				} else if (idStyle == Ins_BOMItemData.IdStyleT.ItemNo_ColorName){ //比如：3001\r\nBright Red
					label = part.Model.ModelName + "\r\n" + part.LDrawColor.ColorName;
				} else if (idStyle == Ins_BOMItemData.IdStyleT.ElementID) { //比如：ElementID
					// Kept when the part has no BL item number or no element info is found.
					label = "\r\nUnknown";
					if (!string.IsNullOrEmpty(part.Model.PartInfo.BLItemNo)) {
						PartColorInfo info = PartInfoService.Instance.getElementInfo(part.Model.PartInfo.BLItemNo, part.LDrawColor.BLColorID);
						if (info != null) {
							label = info.ElementId;
						}
					}
				}
			}
		}
		return label;
	}

	public void UpdateAll(bool forRendering = false)
	{
		if (m_count == null) {
			//防止销毁后调用
			return;
		}

		if (m_isNeedUpdateCount) {
			// With count 3 and ItemNo_ColorCode this gives "3x", a line break and "3001, 12";
			// DoNotShow leaves a trailing line break.
			m_count.text = m_countValue.ToString() + "x\r\n" + GetLabel(IdStyle, m_part);
			m_isNeedUpdateCount = false;
		}

		if (Part != null && BomData != null) {
			// For example, a base-times-ItemScale product of 0.5 with a LargeBrickScale of 0.8
			// gives 0.4 for a large part.
			float itemScaleCoefficient = Ins_PageDesign_BOMItem.BOMItemScaleBase * BomData.ItemScale;
			if (BomData.EnableLargeBrickScale && Ins_PageDesign_BOMItem.IsLargePart(Part)) {
				itemScaleCoefficient = itemScaleCoefficient * BomData.LargeBrickScale;
			}

			Ins_PageDesign_StepItem_PartItem.updateMaterial(m_Material, Part, itemScaleCoefficient, m_componentScale);
		}

	}
}
