/*
 * Draws one bill-of-materials block on an instruction page as a grid of part thumbnails with
 * counts, and keeps it in step with its data. Change events from the assigned ItemMeta only set
 * dirty flags. Each frame, Update then runs at most one of the full rebuild, the style refresh or
 * the selection refresh, plus a separate depth sync. The full rebuild spills following BOM data
 * onto later pages, lays out one rect per part in rows or columns inside the padded widget, and
 * reuses or creates child part items to show them. Drag, resize, click, hover and context-menu
 * input go through the page view's selection and through BelleMexWrapper.
 */
using System;
using System.Collections.Generic;
using Script.InstructionMaker;
using Studio.BFF;
using Studio.DataModel.Info;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMItem : MonoBehaviour, IDepthSetter
{
	//--------------------------------
	// constants
	//--------------------------------
	const int k_LargeBrickSizeStud = 16;
	/// <summary>
	/// Threshold in LDraw units that IsLargePart checks against each axis of a part's bounds.
	/// </summary>
	const float k_LargeBrickSizeLDU = 320f;

	//--------------------------------
	// static members
	//--------------------------------
	public static float BOMItemScaleBase = 2.5f;

	//--------------------------------
	// public variables
	//--------------------------------
	public bool IsForRendering
	{
		get { return m_isForRendering; }
		set { m_isForRendering = value; }
	}
	/// <summary>
	/// Page hosting this item; UpdateAll reads its canvas size and its page meta, so it must be set
	/// before the first rebuild.
	/// </summary>
	public Ins_PageDesign_PageItem ParentPageItem { get; set; }

	//--------------------------------
	// serialized variables
	//--------------------------------
	[SerializeField]
	[Tooltip("UI Prefab for BOM Item Part Item to be displayed on page view")]
	GameObject bomItemPartItemPrefab;

	[SerializeField]
	Transform m_Container;

	[SerializeField]
	UIEventListener m_EventListener;

	[SerializeField]
	GameObject m_GameObject_Controller;

	[SerializeField]
	GameObject m_GameObject_ResizeBars;

	/// <summary>
	/// When true, the item keeps no selection state and shows no controls; UpdateAll copies it to a
	/// part item only when it creates that item.
	/// </summary>
	bool m_isForRendering;

	Ins_PageDesign_BOMItemMeta m_ItemMeta;

	[SerializeField]
	UIWidget m_MainWidget;

	[SerializeField]
	SBPopupListRoot m_PopUpListRoot_ContextMenu;

	[SerializeField]
	SBRoundedRect m_RoundedRect_Background;

	//--------------------------------
	// private variables
	//--------------------------------
	BOMManager _bomManager;
	Ins_FontManager _insFontManager;
	Ins_PageDesign_BOMItem_PartItem_Factory _bomItemPartItemPrefabFactory;

	/// <summary>
	/// Multiplier applied to every pixel size, font size, border and widget rect; stored content
	/// rects stay in unscaled units.
	/// </summary>
	int m_componentScale = 1;

	//--------------------------------
	// private properties
	//--------------------------------
	private bool IsNeedUpdateAll { get; set; }
	/// <summary>
	/// Set by depth events and by Start; Update handles it apart from the other flags.
	/// </summary>
	public bool IsNeedUpdateDepth { get; set; }
	bool IsNeedUpdateStyle { get; set; }
	bool IsNeedUpdateSelection { get; set; }

	bool IsHover { get; set; }

	/// <summary>
	/// Assigning a different meta moves the event subscriptions from the old meta to the new one
	/// and schedules a full rebuild; assigning the same instance does nothing. Start reads
	/// ItemMeta.ItemData, so a meta must be assigned before Start runs.
	/// </summary>
	public Ins_PageDesign_BOMItemMeta ItemMeta
	{
		get { return m_ItemMeta; }
		set
		{
			if (m_ItemMeta == value)
			{
				return;
			}

			if (m_ItemMeta != null)
			{
				RemoveEventHandler();
			}

			m_ItemMeta = value;

			if (m_ItemMeta != null)
			{
				AddEventHandler();
			}

			IsNeedUpdateAll = true;
		}
	}

	//--------------------------------
	// public methods
	//--------------------------------
	public int ComponentScale
	{
		set => m_componentScale = value;
		get => m_componentScale;
	}

	/// <summary>
	/// Writes only to the item data; Update copies ItemData.Depth into the DepthController once
	/// IsNeedUpdateDepth is set.
	/// </summary>
	public int Depth
	{
		set { ItemMeta.ItemData.Depth = value; }
	}



	//--------------------------------
	// event handlers
	//--------------------------------
	void AddEventHandler()
	{
		// Data and parts-list changes force a full rebuild, style changes only a restyle, and
		// depth changes only a depth sync; the work itself waits for Update.
		m_ItemMeta.onChanged += HandleDataChanged;
		m_ItemMeta.onDepthChanged += HandleDepthChanged;
		m_ItemMeta.onPartsListChanged += HandlePartsListChanged;
		m_ItemMeta.onStyleChanged += HandleStyleChanged;
	}

	void RemoveEventHandler()
	{
		// Must mirror AddEventHandler, so that a replaced or destroyed meta keeps no delegate
		// pointing at this component.
		m_ItemMeta.onChanged -= HandleDataChanged;
		m_ItemMeta.onDepthChanged -= HandleDepthChanged;
		m_ItemMeta.onPartsListChanged -= HandlePartsListChanged;
		m_ItemMeta.onStyleChanged -= HandleStyleChanged;
	}

	void HandleDataChanged() => IsNeedUpdateAll = true;

	void HandleDepthChanged() => IsNeedUpdateDepth = true;

	void HandlePartsListChanged() => IsNeedUpdateAll = true;

	void HandleStyleChanged() => IsNeedUpdateStyle = true;

	/// <summary>
	/// A part is large when its model bounds reach the threshold on any single axis: a bounds size
	/// of (340, 24, 40) is large, while (300, 300, 300) is not.
	/// </summary>
	public static bool IsLargePart(LDrawPart part)
	{
		Vector3 bounds = part.Model.Bounds.size;
		return bounds.x >= k_LargeBrickSizeLDU || bounds.y >= k_LargeBrickSizeLDU || bounds.z >= k_LargeBrickSizeLDU;
	}

	/// <summary>
	/// Clears its flag first, then spills following BOM data, sizes the widget, computes one
	/// texture and rect per part, fills the container's part items and restyles. It needs the
	/// injected services and ParentPageItem.
	/// </summary>
	public void UpdateAll()
	{
		IsNeedUpdateAll = false;

		Ins_BOMItemData itemData = ItemMeta.ItemData;

		// If "IsHasNewlyAddedFollowingBOMData" == true, then Add overflowing Instruction BOM Item Data 
		if (itemData.IsHasNewlyAddedFollowingBOMData)
		{
			// Cleared before the loop so the spill runs once; each placed entry's flag is cleared
			// as well.
			itemData.IsHasNewlyAddedFollowingBOMData = false;

			// Every entry after this one's Index is placed one per page, each on the page after
			// the previous one.
			List<Ins_BOMItemData> bomItemDataList = _bomManager.GetBomDataList(itemData.ID);
			Ins_PageDesign_PageItemMeta currentPageItemMeta = ParentPageItem.ItemMeta;

			for (int index = itemData.Index + 1; index < bomItemDataList.Count; ++index)
			{
				// The index is looked up from the latest page used, so each entry lands after the
				// one before it.
				int currentPageIndex = Ins_PageDesign_PageCardList.Current.GetPageIndex(currentPageItemMeta);

				// An existing next page is used only when it is empty or a BOM page.
				if (Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count > currentPageIndex + 1 &&
				    Ins_PageDesign_PageCardList.Current.PageItemMetaList[currentPageIndex + 1].IsEmptyOrBOMPage())
				{
					// 다음 페이지로 넘어감
					currentPageItemMeta = Ins_PageDesign_PageCardList.Current.PageItemMetaList[currentPageIndex + 1];
				}
				else
				{
					// 페이지 새로 생성
					currentPageItemMeta = Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(currentPageItemMeta, false);
				}

				// Each spilled entry goes into the first slot of its page.
				currentPageItemMeta.SlotMetaList[0].AddContent(bomItemDataList[index]);
				bomItemDataList[index].IsHasNewlyAddedFollowingBOMData = false;
			}
		}

		// Without a customized rect, the widget fills the page canvas and the stored content rect
		// is the canvas divided by ComponentScale: a 1600x1200 canvas at scale 2 gives a 1600x1200
		// widget and an 800x600 stored rect.
		if (!itemData.IsUsingCustomizedContentRect)
		{
			m_MainWidget.width = ParentPageItem.PageCanvasWidth;
			m_MainWidget.height = ParentPageItem.PageCanvasHeight;

			Rect defaultContentRect = new Rect(0, 0, ParentPageItem.PageCanvasWidth / ComponentScale, ParentPageItem.PageCanvasHeight / ComponentScale);

			// The rect is written only when it differs; at scales other than 1 it goes through
			// SetContentRectWithoutNotify instead of the setter.
			if (itemData.ContentRect != defaultContentRect)
			{
				if (ComponentScale == 1)
				{
					itemData.ContentRect = defaultContentRect;
				}
				else
				{
					itemData.SetContentRectWithoutNotify(defaultContentRect);
				}
			}
		}

		// The widget rect is the stored content rect scaled up, and the part layout below measures
		// against this widget size.
		m_MainWidget.SetRect(itemData.ContentRect.x * ComponentScale, itemData.ContentRect.y * ComponentScale, itemData.ContentRect.width * ComponentScale, itemData.ContentRect.height * ComponentScale);
		List<BOMManager.PartQuantity> partList = _bomManager.GetPartsList(itemData);

		// With no parts, the item removes itself from the first slot of its parent page and
		// destroys its GameObject, skipping layout and styling.
		if (partList == null || partList.Count == 0)
		{
			ParentPageItem.ItemMeta.SlotMetaList[0].RemoveContent(ItemMeta);
			Destroy(gameObject);
			return;
		}

		int count = 0;
		List<Rect> partRect = new List<Rect>();
		List<Texture> partTexture = new List<Texture>();
		float _FEED_X = 0;
		float _FEED_Y = 0;
		float _ITEM_HEIGHT = 0;
		float _ITEM_WIDTH = 0;

		// Padding components are left, right, bottom and top in that order; padding and part
		// margin are both converted from millimetres to pixels and then scaled.
		Vector4 padding = Ins_StyleHelper.LengthUnit.ConvertUnits(itemData.PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
		float MARGIN_LEFT = padding.x;
		float MARGIN_RIGHT = padding.y;
		float MARGIN_BOTTOM = padding.z;
		float MARGIN_TOP = padding.w;

		Vector2 partMargin = Ins_StyleHelper.LengthUnit.ConvertUnits(itemData.MarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
		float PART_MARGIN_X = partMargin.x;
		float PART_MARGIN_Y = partMargin.y;

		// Right and bottom limits of the part area. Y runs downward as negative values, so the
		// column layout compares against -PART_BOX_END_Y.
		float PART_BOX_END_X = m_MainWidget.width - MARGIN_RIGHT;
		float PART_BOX_END_Y = m_MainWidget.height - MARGIN_BOTTOM;

		// Parts flagged by IsLargePart use largeBrickItemScale; the rest use brickItemScale, which
		// adds the LargeBrickScale factor when enabled. Example: base 2.5, ItemScale 1 and
		// LargeBrickScale 1.5 give 2.5 for large parts and 3.75 for the others.
		float largeBrickItemScale = BOMItemScaleBase * itemData.ItemScale;
		float brickItemScale = itemData.EnableLargeBrickScale ? (largeBrickItemScale * itemData.LargeBrickScale) : largeBrickItemScale;

		float totalPixelWidth = 0;
		// Number of label lines per part for the chosen IdStyle. It multiplies the text band
		// reserved under each item and becomes the count label's maxLineCount; unlisted styles
		// keep 1.
		int padding_text = 1;

		switch (itemData.IdStyle)
		{
			case Ins_BOMItemData.IdStyleT.DoNotShow:
				padding_text = 1;
				break;

			case Ins_BOMItemData.IdStyleT.ItemNo_ColorCode: // fall through
			case Ins_BOMItemData.IdStyleT.ElementID:
				padding_text = 2;
				break;

			case Ins_BOMItemData.IdStyleT.ItemNo_ColorName:
				padding_text = 3;
				break;
		}

		// Height of the text band per item: a font size that converts to 10 px, at scale 1 with
		// ItemNo_ColorName, reserves 30 px.
		float fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(itemData.FontSize) * ComponentScale * padding_text;
		_FEED_X = MARGIN_LEFT;
		_FEED_Y = -MARGIN_TOP;

		// Row mode takes two passes. The first finds the tallest item that fits on the first line.
		// The second places items left to right and, on overflow, wraps and measures the tallest
		// item of the new line from that item onward.
		if (itemData.IsShownAsRow)
		{
			// calculate positions
			float maxHeight = 0;
			_ITEM_WIDTH = 0;
			_ITEM_HEIGHT = 0;

			float partFeedX = _FEED_X;
			float partFeedY = _FEED_Y;

			totalPixelWidth = partFeedX;

			// calculate max height in this line
			for (int i = 0; i < partList.Count; ++i)
			{
				LDrawPart part = partList[i].Part;
				Vector2 textureSize;
				float size = IsLargePart(part) ? largeBrickItemScale : brickItemScale;
				Texture texture = TextureSizeManager.CreateTexture(part, size, ComponentScale, out textureSize);

				// Width is the largest of three values: the texture width plus 8 times the scale,
				// a count width of FontSize*(digits+1)*scale taken from Log10 of the quantity, and
				// the label width. Quantity 12 at FontSize 8 and scale 1 gives 8*3 = 24.
				int width = Mathf.Max((int)textureSize.x + 8 * ComponentScale, itemData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(partList[i].Quantity)))* ComponentScale);
				width = Mathf.Max(width, _insFontManager.GetTextWidth(Ins_PageDesign_BOMItem_PartItem.GetLabel(itemData.IdStyle, part), itemData.FontFamilty, itemData.FontStyle, itemData.FontSize * ComponentScale));

				Vector2 size2 = new Vector2(width, textureSize.y + 8 * ComponentScale);

				// The sum of widths and margins stops at the first item that passes the right
				// limit. With left 10, limit 390, widths 100 and margin 20, the items end at 110,
				// 230 and 350, then 470 stops the sum after three items.
				totalPixelWidth += (int)size2.x;
				if (totalPixelWidth > PART_BOX_END_X)
				{
					break;
				}
				totalPixelWidth += PART_MARGIN_X;

				maxHeight = Mathf.Max(maxHeight, (int)size2.y);
			}

			// feed in a row
			for (int i = 0; i < partList.Count; ++i)
			{
				LDrawPart part = partList[i].Part;
				Vector2 textureSize;
				float size = IsLargePart(part) ? largeBrickItemScale : brickItemScale;
				Texture texture = TextureSizeManager.CreateTexture(part, size, ComponentScale, out textureSize);

				int width = Mathf.Max((int)textureSize.x + 8 * ComponentScale, itemData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(partList[i].Quantity))) * ComponentScale);
				width = Mathf.Max(width, _insFontManager.GetTextWidth(Ins_PageDesign_BOMItem_PartItem.GetLabel(itemData.IdStyle, part), itemData.FontFamilty, itemData.FontStyle, itemData.FontSize * ComponentScale));

				Vector2 size2 = new Vector2(width, textureSize.y + 8 * ComponentScale);

				_ITEM_WIDTH = (int)size2.x;
				_ITEM_HEIGHT = (int)size2.y;

				// When this item would pass the right limit, x returns to the left margin and y
				// drops by the line height, the vertical part margin and the text band. The
				// tallest item of the new line is then measured from i onward.
				if (partFeedX + _ITEM_WIDTH > PART_BOX_END_X)
				{
					partFeedX = _FEED_X;
					partFeedY = (int)(partFeedY - maxHeight - PART_MARGIN_Y - fontSize);
					maxHeight = 0;

					totalPixelWidth = partFeedX;
					for (int j = i; j < partList.Count; ++j)
					{
						LDrawPart part2 = partList[j].Part;
						Vector2 textureSize2;
						Texture texture2 = TextureSizeManager.CreateTexture(part2, IsLargePart(part2) ? largeBrickItemScale : brickItemScale, ComponentScale, out textureSize2);

						width = Mathf.Max((int)textureSize2.x + 8 * ComponentScale, itemData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(partList[j].Quantity))) * ComponentScale);
						width = Mathf.Max(width, _insFontManager.GetTextWidth(Ins_PageDesign_BOMItem_PartItem.GetLabel(itemData.IdStyle, part2), itemData.FontFamilty, itemData.FontStyle, itemData.FontSize * ComponentScale));

						size2 = new Vector2(width, textureSize2.y + 8 * ComponentScale);

						totalPixelWidth += (int)size2.x;
						if (totalPixelWidth > PART_BOX_END_X)
						{
							break;
						}
						totalPixelWidth += PART_MARGIN_X;

						maxHeight = Mathf.Max(maxHeight, size2.y);
					}
				}

				// Every item of a line gets the same y, one tallest-item height below the line
				// top.
				Rect rect = new Rect(partFeedX, partFeedY - maxHeight, _ITEM_WIDTH, _ITEM_HEIGHT);

				partFeedX += _ITEM_WIDTH + PART_MARGIN_X;

				partTexture.Add(texture);
				partRect.Add(rect);
			}
		}
		else
		{
			// Column mode stacks items downward. When the next item plus its text band would pass
			// the bottom limit, a new column starts right of this column's widest item plus the
			// part margin.
			float maxWidth = 0;
			_ITEM_WIDTH = 0;
			_ITEM_HEIGHT = 0;

			float partFeedX = _FEED_X;
			float partFeedY = _FEED_Y;

			for (int i = 0; i < partList.Count; ++i)
			{
				LDrawPart part = partList[i].Part;
				Vector2 textureSize;
				float size = IsLargePart(part) ? largeBrickItemScale : brickItemScale;
				Texture texture = TextureSizeManager.CreateTexture(part, size, ComponentScale, out textureSize);

				int width = Mathf.Max((int)textureSize.x + 8 * ComponentScale, itemData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10((float)partList[i].Quantity))) * ComponentScale);
				width = Mathf.Max(width, _insFontManager.GetTextWidth(Ins_PageDesign_BOMItem_PartItem.GetLabel(itemData.IdStyle, part), itemData.FontFamilty, itemData.FontStyle, itemData.FontSize * ComponentScale));

				Vector2 size2 = new Vector2(width, textureSize.y + 8 * ComponentScale);

				_ITEM_WIDTH = (int)size2.x;
				_ITEM_HEIGHT = (int)size2.y;

				if (partFeedY - _ITEM_HEIGHT - fontSize < -PART_BOX_END_Y)
				{
					partFeedX = (int)(partFeedX + maxWidth + PART_MARGIN_X);
					partFeedY = _FEED_Y;
					maxWidth = 0;
				}

				maxWidth = Mathf.Max(maxWidth, size2.x);

				Rect rect = new Rect(partFeedX, partFeedY - _ITEM_HEIGHT, _ITEM_WIDTH, _ITEM_HEIGHT);

				// Each step down covers the item height, its text band and the vertical part
				// margin.
				partFeedY -= _ITEM_HEIGHT + fontSize + PART_MARGIN_Y;

				partTexture.Add(texture);
				partRect.Add(rect);
			}
		}

		// create objects
		NGUITools.DestroyChildren(m_Container);

		// One part item per computed rect, matched by index with partList and partTexture; an
		// existing child at index i is reused, otherwise the factory makes a new one.
		for (int i = 0; i < partRect.Count; ++i)
		{
			LDrawPart part = partList[i].Part;
			Rect rect = partRect[i];

			Transform item_trans = null;

			if (i < m_Container.childCount)
				item_trans = m_Container.GetChild(i);

			Ins_PageDesign_BOMItem_PartItem partItem;

			if (item_trans == null)
			{
				// New items are parented to the container at unit scale, and IsForRendering is set
				// only at this point.
				partItem = _bomItemPartItemPrefabFactory.Create(bomItemPartItemPrefab);
				GameObject go = partItem.gameObject;
				go.SetActive(true);
				go.transform.SetParent(m_Container);
				go.transform.localScale = Vector3.one;

				partItem.IsForRendering = IsForRendering;
			}
			else
			{
				partItem = item_trans.GetComponent<Ins_PageDesign_BOMItem_PartItem>();
			}

			// Texture, rect, font and scale are applied before UpdateLayout, and the data fields
			// before UpdateAll; maxLineCount is set after the part item's own update.
			partItem.TextureWidth = partTexture[i].width;
			partItem.TextureHeight = partTexture[i].height;
			partItem.m_texture.mainTexture = partTexture[i];
			partItem.GetComponent<UIWidget>().SetRect(rect.x, rect.y, rect.width, rect.height);

			partItem.SetFontStyle(itemData.FontFamilty, itemData.FontStyle, itemData.FontSize, itemData.FontColor);

			partItem.SetComponentScale(ComponentScale);
			partItem.UpdateLayout();

			partItem.IdStyle = m_ItemMeta.ItemData.IdStyle;
			partItem.Count = partList[i].Quantity;
			partItem.Part = part;
			partItem.BomData = itemData;
			partItem.IsNeedUpdateAll = true;
			partItem.UpdateAll();
			partItem.m_count.maxLineCount = padding_text;

			count++;
		}

		// update style
		UpdateStyle();

		GetComponent<DepthController>().Refresh();
	}

	/// <summary>
	/// Turns the widget's position and size into a rect whose y is the lower edge (top y minus
	/// height), the same convention as the content rect, and passes it with the item data to
	/// BelleMexWrapper.
	/// </summary>
	void HandleUpdateLayout(bool useUndo = true)
	{
		Rect rect = default;
		rect.x = m_MainWidget.transform.localPosition.x;
		rect.y = m_MainWidget.transform.localPosition.y - m_MainWidget.height;
		rect.width = m_MainWidget.width;
		rect.height = m_MainWidget.height;

		var itemData = ItemMeta.ItemData;
		BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_Translate(itemData, rect);
	}

	//--------------------------------
	// mono events
	//--------------------------------
	void Start()
	{
		// Handler setup reads ItemMeta's depth, so the meta must already be assigned; after that,
		// the first depth sync is scheduled and the selection state is worked out.
		initEventHandler();

		IsNeedUpdateDepth = true;
		HandleSelectingComponentChanged();
	}

	void initEventHandler()
	{
		// Starting a drag selects this item and registers its widget as the one being dragged;
		// without a current page view, neither happens.
		m_EventListener.onDragStart += (obj) =>
		{
			if (Ins_PageDesign_PageView.Current != null)
			{
				Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
				Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_MainWidget;
			}
		};

		// Ending a drag commits the new position through HandleUpdateLayout, even when no page
		// view is current.
		m_EventListener.onDragEnd += (obj) =>
		{
			if (Ins_PageDesign_PageView.Current != null)
			{
				Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
				Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
			}

			HandleUpdateLayout();
		};

		m_EventListener.onClick += (obj) =>
		{
			if (Ins_PageDesign_PageView.Current != null)
			{
				Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
			}
		};

		// Hover only marks the selection display as dirty; Update applies it.
		m_EventListener.onHover += (obj, isOver) =>
		{
			IsHover = isOver;
			IsNeedUpdateSelection = true;
		};

		// Entries are matched on their original text; any entry other than the two named ones is
		// passed to the DepthController as a depth command.
		m_PopUpListRoot_ContextMenu.onSelectMenuItem += item =>
		{
			string itemTitle = item.OriginalText;
			switch (itemTitle)
			{
				case "Delete":
					if (Ins_MenuHandler.Current != null)
						Ins_MenuHandler.Current.HandleDelete(null);
					break;
				case "Thumbnail angle":
					HandleThumbnailAngleContextMenu();
					break;
				default:
					// change depth
					{
						int prevDepth = m_ItemMeta.ItemData.Depth;
						this.GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
						int currentDepth = m_ItemMeta.ItemData.Depth;

						// The change is reported with bounds widened by one on each side: moving
						// from 3 to 5 sends old 2 and new 6, and moving from 5 to 3 sends old 6
						// and new 2.
						if (currentDepth > prevDepth)
						{
							BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(itemData: m_ItemMeta.ItemData, oldDepth: prevDepth - 1, newDepth: currentDepth + 1);
						}
						else
						{
							BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(itemData: m_ItemMeta.ItemData, oldDepth: prevDepth + 1, newDepth: currentDepth - 1);
						}
					}
					break;
			}
		};

		// Depth is copied from the data before the first frame.
		GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;

		// Ending a drag on any resize bar commits the new size the same way a move does.
		foreach (UIEventListener eventListener in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>())
			eventListener.onDragEnd += (obj) => HandleUpdateLayout();

		// This is a static event, and OnDestroy removes the handler so the destroyed item is not
		// called afterwards.
		Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
	}

	private void HandleThumbnailAngleContextMenu()
	{
		// Opens the angle window for this BOM's parts. On save it stores the angles, drops each
		// part's cached texture and schedules a rebuild, so the thumbnails are made again.
		List<BOMManager.PartQuantity> keyValueList = _bomManager.GetPartsList(ItemMeta.ItemData);
		List<LDrawPart> parts = new List<LDrawPart>();
		foreach (var pair in keyValueList) parts.Add(pair.Part);

		List<PartInfo> partInfoList = PartInfoService.Instance.GetCustomPreviewAngleListFromLDrawPartsList(parts);

		PartsThumbnailAngleSettingWindow.Instantiate(partInfoList, ModelLibrary.Instance)
			.onClickSave += () =>
		{
			PartInfoService.Instance.SetCustomPreviewAngle(partInfoList);
			foreach (BOMManager.PartQuantity part in keyValueList)
				RenderTextureGenerator.ClearTextureCache(part.Part);
			IsNeedUpdateAll = true;
		};
	}

	void OnDestroy()
	{
		// Releases both the meta subscriptions and the static selection handler.
		RemoveEventHandler();
		Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
	}

	void HandleSelectingComponentChanged()
	{
		if (!IsForRendering)
		{
			// Selected only when the page view is selecting a BOM and that BOM is this item's
			// meta.
			ItemMeta.IsSelected = Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM &&
								   Ins_PageDesign_PageView.Current.SelectingBOMItemMeta == ItemMeta;

			if (ItemMeta.IsSelected)
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
			}
			else
			{
				// The page view's depth controller is cleared only if it is still this one, so a
				// controller another item just registered stays in place.
				if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
				{
					Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
				}
			}
			IsNeedUpdateSelection = true;
		}
	}

	void UpdateBackgroundStyle()
	{
		if (ItemMeta == null)
		{
			return;
		}

		// A disabled background or border becomes a clear colour or zero thickness; border
		// thickness and radius scale with ComponentScale.
		Ins_BOMItemData itemData = ItemMeta.ItemData;

		// update graphic rect
		m_RoundedRect_Background.UpdateTexture(m_MainWidget.width, m_MainWidget.height,
			itemData.IsUseBackground ? itemData.BackgroundColor : Color.clear,
			itemData.IsUseBorder ? itemData.BorderThickness * ComponentScale : 0,
			itemData.IsUseBorder ? itemData.BorderColor : Color.clear,
			itemData.BorderRadius * ComponentScale);

		// With neither a background nor a border, the rect is hidden entirely.
		if (!itemData.IsUseBackground && !itemData.IsUseBorder)
		{
			m_RoundedRect_Background.gameObject.SetActive(false);
		}
		else
		{
			m_RoundedRect_Background.gameObject.SetActive(true);
		}
	}

	void UpdatePartCountFont()
	{
		if (ItemMeta == null)
		{
			return;
		}

		// Children without a part item component are skipped.
		for (int i = 0; i < m_Container.childCount; i++)
		{
			Ins_PageDesign_BOMItem_PartItem item = m_Container.GetChild(i).GetComponent<Ins_PageDesign_BOMItem_PartItem>();

			if (item == null)
			{
				continue;
			}

			item.IdStyle = m_ItemMeta.ItemData.IdStyle;
			item.UpdateFontStyle();
			item.UpdateAll();
		}
	}

	/// <summary>
	/// Clears its own flag, then applies background, label font and selection; UpdateSelectionState
	/// clears its own flag too.
	/// </summary>
	public void UpdateStyle()
	{
		IsNeedUpdateStyle = false;

		UpdateBackgroundStyle();
		UpdatePartCountFont();
		UpdateSelectionState();
	}

	void UpdateSelectionState()
	{
		IsNeedUpdateSelection = false;

		if (!IsForRendering)
		{
			// The controller shows on hover or selection; the resize bars show only when selected.
			if (IsHover || ItemMeta.IsSelected)
			{
				m_GameObject_Controller.SetActive(true);
				m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
			}
			else
			{
				m_GameObject_Controller.SetActive(false);
			}
		}
	}

	void Update()
	{
		// At most one of these three runs per frame, highest first. UpdateAll runs UpdateStyle,
		// which runs UpdateSelectionState, and each clears its flag, so a full rebuild also
		// settles pending style and selection changes.
		if (IsNeedUpdateAll)
		{
			UpdateAll();
		}
		else if (IsNeedUpdateStyle)
		{
			UpdateStyle();
		}
		else if (IsNeedUpdateSelection)
		{
			UpdateSelectionState();
		}

		// Depth sync is independent of the chain above and can run in the same frame.
		if (IsNeedUpdateDepth)
		{
			IsNeedUpdateDepth = false;
			GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
			GetComponent<DepthController>().RecalculateDepth();
		}
	}

	/// <summary>
	/// Zenject method injection; UpdateAll and the thumbnail menu use these services, so injection
	/// must come before the first rebuild.
	/// </summary>
	[Inject]
	public void Init(BOMManager bomManager,
			Ins_FontManager insFontManager,
			Ins_PageDesign_BOMItem_PartItem_Factory bomItemPartItemPrefabFactory)
	{
		_bomManager = bomManager;
		_insFontManager = insFontManager;
		_bomItemPartItemPrefabFactory = bomItemPartItemPrefabFactory;
	}
}
