/*
 * Draws a color guide on a page. Each part in the data's InfoList becomes one row, made of an icon
 * marked yes or no for the current page, a rendered part texture and, optionally, the color name.
 * The rows are stacked top to bottom inside a padded rect that can have a background and border.
 * Events from the bound Ins_PageDesign_ColorGuideItemMeta only raise dirty flags, and Update turns
 * those flags into a rebuild, restyle, highlight or depth pass in the next frame. Clicks, drags,
 * hover and the context menu send selection, layout and depth changes back through the page view,
 * the menu handler and the BelleMexWrapper. ItemMeta must be assigned before Start runs, since
 * Start reads its ItemData.
 */
using Script.InstructionMaker;
using Studio.Application.Services;
using Studio.DataModel.Camera;
using UnityEngine;
using Zenject;

//Image + label + text
public class Ins_PageDesign_ColorGuideItem : MonoBehaviour, IDepthSetter
{
	public SBRoundedRect m_Background;
	public UIWidget m_Container;
	public UIEventListener m_EventListener;
	public GameObject m_GameObject_Highlight;

	/// <summary>
	/// Base scale passed, together with ComponentScale, to texture creation and material update for
	/// every part row; it is static, so changing it affects all instances.
	/// </summary>
	public static float ColorGuideItemScaleBase = 1.5f;

	private Ins_PageDesign_ColorGuideItemMeta m_ItemMeta;
	/// <summary>
	/// Assigning the same meta is ignored. Otherwise handlers are removed from the old meta and
	/// added to the new one, so an unbound meta no longer raises flags here, and a full rebuild is
	/// requested for the next Update.
	/// </summary>
	public Ins_PageDesign_ColorGuideItemMeta ItemMeta
	{
		set
		{
			if (m_ItemMeta == value)
			{
				return;
			}

			RemoveEventHander();
			m_ItemMeta = value;
			AddEventHandler();

			IsNeedUpdateAll = true;
		}
		get
		{
			return m_ItemMeta;
		}
	}

	public GameObject m_ItemPrefab;
	public UIWidget m_MainWidget;

	public Ins_PageDesign_SlotItem ParentSlot { get; set; }

	public SBPopupListRoot m_PopUpListRoot_ContextMenu;

	public UIWidget m_Rect;

	/// <summary>
	/// Set by the hover callback; together with ItemMeta.IsSelected it decides whether the
	/// highlight shows.
	/// </summary>
	private bool IsHover { get; set; }

	/// <summary>
	/// When true, selection tracking is skipped and the highlight stays off, so rendered output
	/// carries no hover or selection frame.
	/// </summary>
	public bool IsForRendering { get; set; }

	private float prevFloatValue;
	private string prevStringValue;

	/// <summary>
	/// Multiplier for all pixel sizes; sizes cached in ColorGuidePartInfo are stored divided by it
	/// and multiplied back on use.
	/// </summary>
	private int m_componentScale = 1;

	/// <summary>
	/// Starts true so the first Update with a meta runs a full build of the rows.
	/// </summary>
	private bool m_IsNeedUpdateAll = true;
	private bool m_IsNeedUpdateStyle = true;

	/// <summary>
	/// Zenject injection point; the font manager, wrapper and color library are used later for
	/// label fonts, page-design commands and color names.
	/// </summary>
	[Inject]
	public void Init(
		Ins_FontManager insFontManager,
		BelleMexWrapper belleMexWrapper,
		IColorLibrary colorLibrary)
	{
		_insFontManager = insFontManager;
		_belleMexWrapper = belleMexWrapper;
		_colorLibrary = colorLibrary;
	}

	private Ins_FontManager _insFontManager;
	private BelleMexWrapper _belleMexWrapper;
	private IColorLibrary _colorLibrary;

	public int ComponentScale
	{
		get => m_componentScale;
		set => m_componentScale = value;
	}

	public bool IsNeedUpdateAll
	{
		get => m_IsNeedUpdateAll;
		set => m_IsNeedUpdateAll = value;
	}

	public bool IsNeedUpdateStyle
	{
		get => m_IsNeedUpdateStyle;
		set => m_IsNeedUpdateStyle = value;
	}

	public bool IsNeedUpdateDepth { get; set; }

	public bool IsNeedUpdateSelectionState { get; set; }

	public int Depth
	{
		set { ItemMeta.ItemData.Depth = value; }
	}

	/// <summary>
	/// Both the data-changed and style-changed events map to HandleChangedStyle, so edited data
	/// restyles and resizes the existing rows; only assigning a new ItemMeta rebuilds them.
	/// </summary>
	void AddEventHandler()
	{
		if (m_ItemMeta == null) return;

		m_ItemMeta.onChanged += HandleChangedStyle;
		m_ItemMeta.onStyleChanged += HandleChangedStyle;
		m_ItemMeta.onDepthChanged += HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
	}

	void RemoveEventHander()
	{
		if (m_ItemMeta == null) return;

		m_ItemMeta.onChanged -= HandleChangedStyle;
		m_ItemMeta.onStyleChanged -= HandleChangedStyle;
		m_ItemMeta.onDepthChanged -= HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
	}

	// Event methods
	void HandleChangedStyle()
	{
		IsNeedUpdateStyle = true;
	}

	void HandleDepthChanged()
	{
		IsNeedUpdateDepth = true;
	}

	void HandleChangedSelectionState()
	{
		IsNeedUpdateSelectionState = true;
	}

	// Unity Methods
	void Start()
	{
		// Hides the template row so only instantiated copies show.
		m_ItemPrefab.gameObject.SetActive(false);

		initEventListner();

		// Seeds the depth controller from the data and queues a recalculation; the selection check
		// afterwards syncs the highlight and the page's selected depth controller with the current
		// selection.
		GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
		IsNeedUpdateDepth = true;
		HandleSelectingComponentChanged();
	}

	void OnDestroy()
	{
		// Unhooks from the meta and from the static page view event, which would otherwise keep
		// calling into this destroyed object.
		RemoveEventHander();
		Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
	}

	// Methods
	void initEventListner()
	{
		// Static event subscription; OnDestroy removes it.
		Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;

		m_EventListener.onClick += (GameObject gameObject) =>
		{
			// Clicking or starting a drag makes this item the page's selected component.
			Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
		};
		m_EventListener.onDragStart += (GameObject gameObject) =>
		{
			Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
			// While a drag runs, the page holds the rect being moved; onDragEnd clears it after
			// the new layout is saved.
			Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = this.m_Rect;
		};
		m_EventListener.onDragEnd += (GameObject gameObject) =>
		{
			// Saves the rect's new position before the page drops the drag reference.
			HandleUpdateLayout();
			Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
		};
		m_EventListener.onHover += (GameObject gameObject, bool isOver) =>
		{
			IsHover = isOver;
			IsNeedUpdateSelectionState = true;
		};

		m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) =>
		{
			// Menu entries are matched by their original text.
			switch (item.OriginalText)
			{
				case "Delete":
				case "Copy":
				case "Cut":
				case "Paste":
					{
						// The four edit commands go to the global menu handler if one exists;
						// otherwise they do nothing.
						if (Ins_MenuHandler.Current != null)
						{
							Ins_MenuHandler.Current.handleMenuSelection(item.OriginalText);
						}
						break;
					}

				default:
					{
						// Any other entry is treated as a depth command: the depth is read before
						// and after the controller runs it, and the direction of the change picks
						// which pair of depth arguments goes to the wrapper.
						int oldDepth = m_ItemMeta.ItemData.Depth;
						GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
						int newDepth = m_ItemMeta.ItemData.Depth;
						if (newDepth > oldDepth)
						{
							_belleMexWrapper.Ins_PageDesign_ColorGuide_ChangeDepth(m_ItemMeta.ItemData, oldDepth - 1, newDepth + 1);
						}
						else
						{
							_belleMexWrapper.Ins_PageDesign_ColorGuide_ChangeDepth(m_ItemMeta.ItemData, oldDepth + 1, newDepth - 1);
						}
						break;
					}
			}
		};
	}

	/// <summary>
	/// At most one of the three content passes runs per frame, highest first; that covers the
	/// others because UpdateAll calls UpdateStyle, UpdateStyle calls UpdateSelectionState, and each
	/// clears its own flag. Depth is handled separately, so it can update in the same frame as any
	/// of them.
	/// </summary>
	void Update()
	{
		if (m_ItemMeta == null) return;
		
		if (IsNeedUpdateAll)
		{
			UpdateAll();
		}
		else if (IsNeedUpdateStyle)
		{
			UpdateStyle();
		}
		else if (IsNeedUpdateSelectionState)
		{
			UpdateSelectionState();
		}

		if (IsNeedUpdateDepth)
		{
			IsNeedUpdateDepth = false;

			GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
			GetComponent<DepthController>().RecalculateDepth();
		}
    }

	/// <summary>
	/// Runs at Start and on every page selection change. Setting IsSelected fires the meta's
	/// selection event, which raises the selection flag a second way.
	/// </summary>
	void HandleSelectingComponentChanged()
	{
		if (IsForRendering == false)
		{
			ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta;

			if (ItemMeta.IsSelected)
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
			}
			else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
			{
				// Clears the page's selected depth controller only when it is this item's, so
				// deselecting here never removes another item's registration.
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
			}
			IsNeedUpdateSelectionState = true;
		}
	}

	void UpdateSelectionState()
	{
		IsNeedUpdateSelectionState = false;

		// Highlight shows when the item is selected or hovered, but never on a rendering copy.
		if ((ItemMeta.IsSelected || IsHover) && IsForRendering == false)
		{
			m_GameObject_Highlight.SetActive(true);
		}
		else
		{
			m_GameObject_Highlight.SetActive(false);
		}
	}

	void HandleUpdateLayout()
	{
		// Measures the content rect from the rect's current position and sends it as one change
		// command, with every other style field taken unchanged from the data.
		Ins_ColorGuideItemData data = ItemMeta.ItemData;

		Rect contentRect = CalcuateContentRect();

		_belleMexWrapper.Ins_PageDesign_StepItem_ChangePartColorGuide(data, data.IsPartColorGuideUseGlobalStyle, contentRect,
			data.IsPartColorGuideUseBackground, data.PartColorGuideBgColor, data.IsPartColorGuideUseBorder, data.PartColorGuideBorderColor,
			data.PartColorGuideBorderThickness, data.PartColorGuideBorderRadius, data.IsShowColorName, data.PartColorGuideFontFamily,
			data.PartColorGuideFontStyle, data.PartColorGuideFontSize, data.PartColorGuideFontColor, data.PartColorGuidePaddingInMili,
			data.PartColorGuideAssemblyMarginInMili, data.PaddingUnit, true);
	}

	void UpdateAll()
	{
		// Rows are rebuilt before styling because UpdateSize measures the newly created children.
		IsNeedUpdateAll = false;

		UpdateContents();
		UpdateStyle();
	}

	void UpdateStyle()
	{
		IsNeedUpdateStyle = false;

		// Size comes first so m_Rect has its final width and height before positioning uses them.
		UpdateSize();
		UpdateSelectionState();

		Ins_ColorGuideItemData data = m_ItemMeta.ItemData;

		// Set Default Rect of Color Guide Item
		if (Vertex.FastApproximately(data.ContentRect.height, 0, 0.001f)
			|| Vertex.FastApproximately(data.ContentRect.width, 0, 0.001f))
		{
			m_Rect.transform.localPosition = new Vector2(
				m_MainWidget.width - m_Rect.width * (1 - m_Rect.pivotOffset.x),
				m_Rect.height * m_Rect.pivotOffset.y);

			data.ContentRect = CalcuateContentRect();
		}

		// Turns the stored fractional position back into a pivot-based local position, the inverse
		// of CalcuateContentRect. Example: content x 0.5, main width 800, rect width 200 and pivot
		// 0.5 give 0.5 * 800 + 100 = 500.
		m_Rect.transform.localPosition = new Vector2(
			data.ContentRect.x * m_MainWidget.width + m_Rect.width * m_Rect.pivotOffset.x,
			data.ContentRect.y * m_MainWidget.height + m_Rect.height * m_Rect.pivotOffset.y);

		GetComponent<DepthController>().Refresh();
	}

	/// <summary>
	/// x and y are the rect position with the pivot offset removed, as fractions of the main widget
	/// size; width and height are in millimetres divided by ComponentScale. Example: local x 500,
	/// width 200, pivot 0.5 and main width 800 give (500 - 100) / 800 = 0.5.
	/// </summary>
	Rect CalcuateContentRect()
	{
		return new Rect
		{
			x = (m_Rect.transform.localPosition.x - m_Rect.width * m_Rect.pivotOffset.x)
				/ m_MainWidget.width,
			y = (m_Rect.transform.localPosition.y - m_Rect.height * m_Rect.pivotOffset.y)
				/ m_MainWidget.height,
			width = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width) / ComponentScale,
			height = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height) / ComponentScale
		};
	}

	void UpdateContents()
	{
		// Old rows are removed even when there is no meta, leaving an empty container.
		NGUITools.DestroyChildren(m_Container.transform);

		if (m_ItemMeta == null)
		{
			return;
		}

		Ins_ColorGuideItemData data = m_ItemMeta.ItemData;

		CameraControlInfo cameraControlInfo = new();
		cameraControlInfo.IsOrthographicMode = true;

		// Rows are created in InfoList order, which UpdateSize relies on when it pairs child i
		// with InfoList[i].
		foreach (ColorGuidePartInfo partInfo in data.InfoList)
		{
			LDrawPart part = new(partInfo.partName)
			{
				ColorCode = partInfo.colorCode
			};

			Vector2 texSize;
			
			float mate_scale = 1f;
			// The created texture's size comes back through texSize and sets the row's UITexture
			// size.
			Texture texture = TextureSizeManager.CreateTexture(part, ColorGuideItemScaleBase * mate_scale, ComponentScale, out texSize);

			GameObject item = Instantiate(m_ItemPrefab);
			item.SetActive(true);

			Transform trans = item.transform;
			// Parented to the container with reset scale and position; UpdateSize places it later.
			trans.SetParent(m_Container.transform);
			trans.localScale = Vector3.one;
			trans.localPosition = Vector3.zero;

			// The icon sprite shows whether the part is used on the current page.
			trans.Find("Icon").GetComponent<UISprite>().spriteName = partInfo.isForCurrentPage
				? "color-guide-yes"
				: "color-guide-no";

			UITexture texObj = trans.Find("Texture").GetComponent<UITexture>();
			texObj.mainTexture = texture;
			texObj.width = (int)texSize.x;
			texObj.height = (int)texSize.y;

			// The material overlay is updated with the same scale as the texture.
			Ins_PageDesign_StepItem_PartItem.updateMaterial(texObj.transform.Find("Material").GetComponent<UISprite>(), part, ColorGuideItemScaleBase * mate_scale, m_componentScale);
		}
	}

	void UpdateBackground()
	{
		if (m_ItemMeta == null)
		{
			return;
		}

		Ins_ColorGuideItemData data = m_ItemMeta.ItemData;
		// Border thickness and corner radius scale with ComponentScale; a disabled background or
		// border is drawn transparent, and a disabled border gets zero thickness.
		m_Background.UpdateTexture(
			m_Rect.width,
			m_Rect.height,
			data.IsPartColorGuideUseBackground ? data.PartColorGuideBgColor : Color.clear,
			data.IsPartColorGuideUseBorder ? data.PartColorGuideBorderThickness * ComponentScale : 0,
			data.IsPartColorGuideUseBorder ? data.PartColorGuideBorderColor : Color.clear,
			data.PartColorGuideBorderRadius * ComponentScale);
		// With neither a background nor a border there is nothing to draw, so the object is
		// hidden.
		if (!data.IsPartColorGuideUseBackground && !data.IsPartColorGuideUseBorder)
		{
			m_Background.gameObject.SetActive(false);
		}
		else
		{
			m_Background.gameObject.SetActive(true);
		}
	}

	void UpdateSize()
	{
		if (m_ItemMeta == null)
		{
			return;
		}

		// Determine Item Sizes
		Ins_ColorGuideItemData data = m_ItemMeta.ItemData;
		int childCount = m_Container.transform.childCount;
		// The padding components map as x left, y right, z bottom and w top, converted to pixels
		// at the current scale.
		Vector4 padding = Ins_StyleHelper.LengthUnit.ConvertUnits(data.PartColorGuidePaddingInMili,
			Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
		float paddingLeft = padding.x, paddingRight = padding.y, paddingBottom = padding.z, paddingTop = padding.w;
		Vector2 margin = Ins_StyleHelper.LengthUnit.ConvertUnits(data.PartColorGuideAssemblyMarginInMili,
			Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
		// y is the top of the next row and moves downward, so it is zero or negative.
		float maxWidth = 0, y = 0;

		for (int i = 0; i < childCount; i++)
		{
			Transform itemTransform = m_Container.transform.GetChild(i);
			UIWidget itemWidget = itemTransform.GetComponent<UIWidget>();
			// InfoList is indexed by child position, so the rows must match InfoList in count and
			// order.
			ColorGuidePartInfo partInfo = data.InfoList[i];
			UISprite icon = itemTransform.Find("Icon").GetComponent<UISprite>();
			icon.width = 24 * ComponentScale;
			icon.height = 18 * ComponentScale;

			UITexture texture = itemTransform.Find("Texture").GetComponent<UITexture>();
			UILabel colorNameLabel = itemTransform.Find("Label").GetComponent<UILabel>();

			// Texture, label and row sizes are measured once and cached in partInfo in unscaled
			// units; a zero vector means not yet measured. Example: with ComponentScale 2, a 100
			// by 60 texture is cached as 50 by 30 and scaled back to 100 by 60.
			if (partInfo.textureSize.Equals(Vector2.zero))
			{
				Vector2 w = texture.localSize / ComponentScale;
				partInfo.textureSize = new Vector2(Mathf.RoundToInt(w.x), Mathf.RoundToInt(w.y));
			}
			Vector2 texSize = partInfo.textureSize * ComponentScale;

			// Row width is icon plus margin plus texture, and row height is the taller of icon and
			// texture; the icon is centred on that height.
			float itemWidth = icon.width + margin.x + texSize.x,
				itemHeight = Mathf.Max(icon.height, texSize.y);

			icon.transform.localPosition = new Vector3(0, -itemHeight / 2);
			texture.transform.localPosition = new Vector3(icon.width + margin.x, 0);

			// Set Color Name
			if (data.IsShowColorName)
			{
				// The font is changed only when the family, style or pixel size differs from the
				// label's, so an unchanged label keeps its current font.
				int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(data.PartColorGuideFontSize) * ComponentScale;
				if (!colorNameLabel.ambigiousFont.name.Equals(data.PartColorGuideFontFamily)
					|| (colorNameLabel.fontStyle != data.PartColorGuideFontStyle)
					|| (colorNameLabel.fontSize != fontSize))
				{
					_insFontManager.ChangeFontForLabel(colorNameLabel, data.PartColorGuideFontFamily, data.PartColorGuideFontStyle,
						fontSize);
				}

				colorNameLabel.color = data.PartColorGuideFontColor;

				int colorCode = data.InfoList[i].colorCode;
				// The label text is the color name looked up by the part's LDraw color code.
				colorNameLabel.text = _colorLibrary.GetStudioColorForLDrawCode(colorCode).ColorName;

				colorNameLabel.transform.localPosition =
					new Vector3(texture.transform.localPosition.x + texSize.x + margin.x, -itemHeight / 2, 0);
				colorNameLabel.gameObject.SetActive(true);

				if (partInfo.labelSize.Equals(Vector2.zero))
				{
					colorNameLabel.UpdateNGUIText();
					NGUIText.regionWidth = 1000000;
					Vector2 w = NGUIText.CalculatePrintedSize(colorNameLabel.text) / ComponentScale;
					// The measured text size is rounded up after adding one pixel in each
					// direction, then cached.
					partInfo.labelSize = new Vector2(Mathf.CeilToInt(w.x + 1), Mathf.CeilToInt(w.y + 1));
				}

				colorNameLabel.width = Mathf.RoundToInt(partInfo.labelSize.x * ComponentScale);
				colorNameLabel.height = Mathf.RoundToInt(partInfo.labelSize.y * ComponentScale);

				// The label adds a second margin plus its own width, and the row height grows if
				// the label is taller.
				itemWidth += margin.x + colorNameLabel.width;
				itemHeight = Mathf.Max(itemHeight, colorNameLabel.height);
			}
			else
			{
				colorNameLabel.gameObject.SetActive(false);
			}

			// The row size is cached from the first measurement and reused on later passes.
			if (partInfo.itemSize.Equals(Vector2.zero))
			{
				partInfo.itemSize = new Vector2(Mathf.CeilToInt(itemWidth / ComponentScale), Mathf.CeilToInt(itemHeight / ComponentScale));
			}
			itemWidget.width = (int)partInfo.itemSize.x * ComponentScale;
			itemWidget.height = (int)partInfo.itemSize.y * ComponentScale;
			itemTransform.localPosition = new Vector2(0, y);

			// Rows stack downward with margin.y between them but not after the last one. Example:
			// rows 40 and 30 high with margin 5 sit at 0 and -45, leaving y at -75.
			y -= itemHeight;
			if (i < childCount - 1)
			{
				y -= margin.y;
			}

			maxWidth = Mathf.Max(maxWidth, itemWidget.width);
		}

		// Set Size
		m_Container.leftAnchor.absolute = Mathf.CeilToInt(paddingLeft);
		// The container is inset by the padding on every side; the right and top insets are
		// negative so those edges move inward.
		m_Container.rightAnchor.absolute = Mathf.CeilToInt(-paddingRight);
		m_Container.bottomAnchor.absolute = Mathf.CeilToInt(paddingBottom);
		m_Container.topAnchor.absolute = Mathf.CeilToInt(-paddingTop);
		// The rect size is the widest row plus horizontal padding, and the stacked height plus
		// vertical padding; the rows above with 10 pixel padding give 75 + 10 + 10 = 95.
		m_Rect.width = Mathf.CeilToInt(maxWidth + paddingLeft + paddingRight);
		m_Rect.height = Mathf.CeilToInt(-y + paddingBottom + paddingTop);

		// The background is redrawn last because it uses m_Rect's new width and height.
		UpdateBackground();
	}
}
