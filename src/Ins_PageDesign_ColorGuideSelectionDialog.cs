/*
 * Shows a draggable popup that lists parts used in step slots on the current page, plus same-name
 * parts in other colors from other pages, and lets the user tick rows to build a color guide list.
 * Instantiate loads the prefab and places it under the overlay panel. Start wires the buttons and
 * fills the table through InitTable, AddContents and AddRowDataInTable. Table rows and
 * m_partInfoList entries are appended together, so row i always matches record i, and
 * OnClickCreate depends on that pairing. Each close button calls onClose and destroys the object,
 * and OnDestroy then undoes the event filter and shadow that Start set up.
 */
using System.Collections.Generic;
using Studio.DataModel.Info;
using UnityEngine;
using Studio.Application.Services;

public class Ins_PageDesign_ColorGuideSelectionDialog : MonoBehaviour
{
	/// <summary>
	/// Per-row record that keeps the part shown in a table row and whether that part came from the
	/// current page.
	/// </summary>
	private class PartInfo
	{
		public LDrawPart part;

		public Texture partTexture;

		/// <summary>
		/// Set from membership in the currentPageParts set built in AddContents; it drives the
		/// ordering in OnClickCreate.
		/// </summary>
		public bool isForCurrentPage;
	}

	/// <summary>
	/// Receives null when the dialog is cancelled and a list, possibly empty, when Create is
	/// pressed, so callers can tell the two apart.
	/// </summary>
	public delegate void OnCloseDelegate(List<ColorGuidePartInfo> partInfoList);

	public OnCloseDelegate onClose;

	public SBButton m_ButtonClose;

	public SBButton m_ButtonCancel;

	public SBButton m_ButtonCreate;

	public SBTable m_Table;

	public UILabel m_Label_NoParts;

	/// <summary>
	/// Index-aligned with m_Table rows: entry i describes row i, because AddRowDataInTable adds to
	/// both at the same time.
	/// </summary>
	private List<PartInfo> m_partInfoList = new List<PartInfo>();

	public static Ins_PageDesign_ColorGuideSelectionDialog Instantiate()
	{
		GameObject dialogObject = Object.Instantiate(Resources.Load("InstructionMaker/PageDesign/Ins_PageDesign_ColorGuideSelectionDialog")) as GameObject;
		Ins_PageDesign_ColorGuideSelectionDialog dialog = dialogObject.GetComponent<Ins_PageDesign_ColorGuideSelectionDialog>();
		// If no object named PanelForOverlay exists, the dialog stays unparented but is still
		// scaled and positioned.
		GameObject overlayPanel = GameObject.Find("PanelForOverlay");
		if (overlayPanel != null)
		{
			dialogObject.transform.SetParent(overlayPanel.transform);
		}
		dialogObject.transform.localScale = Vector3.one;
		dialogObject.transform.localPosition = Vector3.zero;
		UIDragObject dragObject = dialogObject.GetComponent<UIDragObject>();
		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = dialogObject.GetComponent<UIWidget>();
		// Dragging is confined to the panel on the first registered UIRoot.
		dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		return dialog;
	}

	/// <summary>
	/// Both close paths destroy the object, so this cleanup runs once for either one and balances
	/// the Add and ShowShadow calls in Start.
	/// </summary>
	private void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
		PanelForOverlay.HideShadow();
	}

	private void Start()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpDialog");
		EventDelegate.Add(m_ButtonClose.onClick, OnClickCancel);
		EventDelegate.Add(m_ButtonCancel.onClick, OnClickCancel);
		EventDelegate.Add(m_ButtonCreate.onClick, OnClickCreate);
		InitTable();
		PanelForOverlay.ShowShadow();
	}

	private void OnClickCancel()
	{
		if (onClose != null)
		{
			// Cancel passes null instead of an empty list so the caller can tell it apart from a
			// Create with nothing ticked.
			onClose(null);
		}
		Object.Destroy(base.gameObject);
	}

	private void OnClickCreate()
	{
		// Without a listener, no list is built and the dialog is simply destroyed.
		if (onClose != null)
		{
			List<ColorGuidePartInfo> selectedParts = new List<ColorGuidePartInfo>();
			List<ColorGuidePartInfo> sortedParts = new List<ColorGuidePartInfo>();
			for (int i = 0; i < m_partInfoList.Count; i++)
			{
				PartInfo partInfo = m_partInfoList[i];
				// Column 0 is the checkbox column set up in InitTable; row i is read against
				// record i.
				if (m_Table.rowDataList[i][0].IsChecked)
				{
					// Only the part name, color code and current-page flag are carried over; the
					// three vector arguments start at zero.
					selectedParts.Add(new ColorGuidePartInfo(partInfo.part.PartName, partInfo.part.ColorCode, partInfo.isForCurrentPage, Vector2.zero, Vector2.zero, Vector2.zero));
				}
			}
			// Stable partition: current-page parts go to the front in their original order, and
			// the others follow in theirs. For example, selected [A other, B cur, C other, D cur]
			// becomes [B, A], then [B, A, C], then [B, D, A, C].
			int currentPageCount = 0;
			for (int j = 0; j < selectedParts.Count; j++)
			{
				if (selectedParts[j].isForCurrentPage)
				{
					sortedParts.Insert(currentPageCount, selectedParts[j]);
					currentPageCount++;
				}
				else
				{
					sortedParts.Add(selectedParts[j]);
				}
			}
			onClose(sortedParts);
		}
		Object.Destroy(base.gameObject);
	}

	private void OnClickTableRow(SBTable_Row row)
	{
	}

	public void InitTable()
	{
		// The five column lists must have the same length and order; the checkbox column must stay
		// first for OnClickCreate.
		List<int> columnWidthList = new List<int> { 40, 60, 80, 180, 140 };
		List<string> columnNameList = new List<string> { " ", "Image", "Item no.", "Name", "Color" };
		List<SBTable.CellType> columnTypeList = new List<SBTable.CellType>
		{
			SBTable.CellType.CheckBox,
			SBTable.CellType.Image,
			SBTable.CellType.Text,
			SBTable.CellType.Text,
			SBTable.CellType.ForColorInModelInfo
		};
		List<NGUIText.Alignment> columnAlignmentList = new List<NGUIText.Alignment>
		{
			NGUIText.Alignment.Center,
			NGUIText.Alignment.Center,
			NGUIText.Alignment.Left,
			NGUIText.Alignment.Left,
			NGUIText.Alignment.Center
		};
		int itemHeight = 60;
		bool sortableFirstRow = false;
		m_Table.createTable(columnNameList, columnWidthList, columnTypeList, columnAlignmentList, itemHeight, sortableFirstRow);
		m_Table.onClickedRow = OnClickTableRow;
		m_Table.onDoubleClickedRow = OnClickTableRow;
		// Keeps the scroll position updated after each table redraw.
		m_Table.onCompleteDrawContents += ResetScrollPosition;
		AddContents();
	}

	private void ResetScrollPosition()
	{
		m_Table.updateScrollPos();
	}

	/// <summary>
	/// Returns 0.5 when the color group index is 0. Otherwise it returns the mean of the color
	/// family enum values, for example families 2 and 4 give 3. If the sum is 0, which includes an
	/// empty family list, the result stays 0 and no division happens.
	/// </summary>
	private float ColorFamilySortValue(LDrawPart part)
	{
		float result = 0f;
		if (part.LDrawColor.ColorGroupIndex == 0)
		{
			result = 0.5f;
		}
		else
		{
			foreach (StudioColorFamily colorFamily in part.LDrawColor.ColorFamilyList)
			{
				result += (int)colorFamily;
			}
			if (result > 0f)
			{
				result /= (float)part.LDrawColor.ColorFamilyList.Count;
			}
		}
		return result;
	}

	private void AddContents()
	{
		// Maps (part name, color family) to the parts for that key, held by color code; the first
		// part seen for each color code wins.
		Dictionary<KeyValuePair<string, StudioColorFamily>, Dictionary<int, LDrawPart>> partsByNameAndFamily = new Dictionary<KeyValuePair<string, StudioColorFamily>, Dictionary<int, LDrawPart>>();
		// Holds the parts that first added a color code under some key during the current-page
		// pass.
		HashSet<LDrawPart> currentPageParts = new HashSet<LDrawPart>();
		foreach (Ins_PageDesign_SlotItemMeta slotMeta in Ins_PageDesign_PageView.Current.CurrentPageMeta.SlotMetaList)
		{
			if (!slotMeta.IsForStep)
			{
				continue;
			}
			foreach (LDrawPart part in slotMeta.Contents.StepMeta.PartList)
			{
				foreach (StudioColorFamily colorFamily in part.LDrawColor.ColorFamilyList)
				{
					KeyValuePair<string, StudioColorFamily> key = new KeyValuePair<string, StudioColorFamily>(part.PartName, colorFamily);
					int colorCode = part.LDrawColor.ColorCode;
					if (!partsByNameAndFamily.ContainsKey(key))
					{
						partsByNameAndFamily.Add(key, new Dictionary<int, LDrawPart>());
					}
					if (!partsByNameAndFamily[key].ContainsKey(colorCode))
					{
						partsByNameAndFamily[key].Add(colorCode, part);
						currentPageParts.Add(part);
					}
				}
			}
		}
		// Other pages can only extend keys that already exist, so a part from another page is
		// listed only when it shares a name and a color family with a current-page part. Color
		// codes already present are skipped.
		foreach (Ins_PageDesign_PageCardItemMeta pageCardMeta in Ins_PageDesign_PageCardList.Current.m_pageCardMetaList)
		{
			foreach (Ins_PageDesign_SlotItemMeta otherSlotMeta in pageCardMeta.PageItemMeta.SlotMetaList)
			{
				if (!otherSlotMeta.IsForStep)
				{
					continue;
				}
				foreach (LDrawPart otherPart in otherSlotMeta.Contents.StepMeta.PartList)
				{
					foreach (StudioColorFamily otherColorFamily in otherPart.LDrawColor.ColorFamilyList)
					{
						KeyValuePair<string, StudioColorFamily> otherKey = new KeyValuePair<string, StudioColorFamily>(otherPart.PartName, otherColorFamily);
						if (partsByNameAndFamily.ContainsKey(otherKey))
						{
							int otherColorCode = otherPart.LDrawColor.ColorCode;
							if (!partsByNameAndFamily[otherKey].ContainsKey(otherColorCode))
							{
								partsByNameAndFamily[otherKey].Add(otherColorCode, otherPart);
							}
						}
					}
				}
			}
		}
		// Merges the per-family maps by part name, so a part that belongs to several families
		// appears once per color code.
		Dictionary<string, Dictionary<int, LDrawPart>> partsByName = new Dictionary<string, Dictionary<int, LDrawPart>>();
		foreach (KeyValuePair<KeyValuePair<string, StudioColorFamily>, Dictionary<int, LDrawPart>> entry in partsByNameAndFamily)
		{
			if (entry.Value.Count == 0)
			{
				continue;
			}
			string partName = entry.Key.Key;
			foreach (KeyValuePair<int, LDrawPart> colorEntry in entry.Value)
			{
				if (!partsByName.ContainsKey(partName))
				{
					partsByName.Add(partName, new Dictionary<int, LDrawPart>());
				}
				if (!partsByName[partName].ContainsKey(colorEntry.Key))
				{
					partsByName[partName].Add(colorEntry.Key, colorEntry.Value);
				}
			}
		}
		// With no parts, Create is disabled and the no-parts label is shown instead of rows.
		if (partsByName.Count > 0)
		{
			foreach (KeyValuePair<string, Dictionary<int, LDrawPart>> partEntry in partsByName)
			{
				Dictionary<int, LDrawPart> partsByColor = partEntry.Value;
				List<LDrawPart> sortedParts = new List<LDrawPart>();
				sortedParts.AddRange(partsByColor.Values);
				// Values near 1 sort first. Values within 1 of each other, or the pair 2 and 9,
				// are ordered by luminance computed with BT.709 weights; the negation reverses an
				// ascending luminance comparison so brighter colors come first. Anything else
				// sorts by ascending family value, for example 3 versus 3.5 goes to luminance
				// while 3 versus 6 returns -1.
				sortedParts.Sort(delegate(LDrawPart part1, LDrawPart part2)
				{
					float sortValue1 = ColorFamilySortValue(part1);
					float sortValue2 = ColorFamilySortValue(part2);
					if (Vertex.FastApproximately(sortValue1, 1f, 0.001f) && !Vertex.FastApproximately(sortValue2, 1f, 0.001f))
					{
						return -1;
					}
					if (Vertex.FastApproximately(sortValue2, 1f, 0.001f) && !Vertex.FastApproximately(sortValue1, 1f, 0.001f))
					{
						return 1;
					}
					if (Mathf.Abs(sortValue1 - sortValue2) <= 1f || (Vertex.FastApproximately(sortValue1, 2f, 0.001f) && Vertex.FastApproximately(sortValue2, 9f, 0.001f)) || (Vertex.FastApproximately(sortValue2, 2f, 0.001f) && Vertex.FastApproximately(sortValue1, 9f, 0.001f)))
					{
						Color color1 = IColorLibrary.Instance.GetColorForLDrawCode(part1.LDrawColor.LDrawColorCode);
						float luminance1 = 0.2126f * color1.r + 0.7152f * color1.g + 0.0722f * color1.b;
						Color color2 = IColorLibrary.Instance.GetColorForLDrawCode(part2.LDrawColor.LDrawColorCode);
						float luminance2 = 0.2126f * color2.r + 0.7152f * color2.g + 0.0722f * color2.b;
						return Vertex.FastCompare(-luminance1, -luminance2, 0.0005f);
					}
					if (sortValue1 < sortValue2)
					{
						return -1;
					}
					if (sortValue1 > sortValue2)
					{
						return 1;
					}
					return 0;
				});
				// Rows are appended grouped by part name, and within each group in the sorted
				// color order.
				foreach (LDrawPart part in sortedParts)
				{
					PartInfo partInfo = new PartInfo();
					partInfo.part = part;
					partInfo.isForCurrentPage = currentPageParts.Contains(part);
					AddRowDataInTable(partInfo);
				}
			}
			m_ButtonCreate.isEnabled = true;
			m_Label_NoParts.gameObject.SetActive(value: false);
		}
		else
		{
			m_ButtonCreate.isEnabled = false;
			m_Label_NoParts.gameObject.SetActive(value: true);
		}
		// Draws once after all rows are added, which also triggers ResetScrollPosition.
		m_Table.redrawTable();
	}

	/// <summary>
	/// Builds the five cells in column order, then appends the row and its record together to keep
	/// the index pairing.
	/// </summary>
	private void AddRowDataInTable(PartInfo partInfo)
	{
		Texture texture = partInfo.partTexture;
		List<SBTable_CellData> rowData = new List<SBTable_CellData>();
		SBTable_CellData cellData = new SBTable_CellData(isChecked: false);
		cellData.Part = partInfo.part;
		rowData.Add(cellData);
		cellData = new SBTable_CellData(texture);
		cellData.Part = partInfo.part;
		rowData.Add(cellData);
		cellData = new SBTable_CellData(partInfo.part.Model.ModelName);
		rowData.Add(cellData);
		cellData = new SBTable_CellData(partInfo.part.Model.Description);
		rowData.Add(cellData);
		cellData = new SBTable_CellData(partInfo.part.LDrawColor.ColorName);
		// The color cell's type is set explicitly to match the fifth column type in InitTable.
		cellData.CellType = SBTable.CellType.ForColorInModelInfo;
		rowData.Add(cellData);
		m_Table.addRow(rowData);
		m_partInfoList.Add(partInfo);
	}
}
