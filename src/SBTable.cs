/*
 * Displays a scrollable NGUI table whose header cells and row objects are built from column
 * definitions and a list of per-row cell data lists. Calls such as createTable, addRow, removeRows
 * and header-click sorting only change data and set flags. Update then works through those flags
 * in a fixed order: rebuild the header, recompute total height and scrollbar size, then redraw the
 * visible rows. Only a small window of row objects exists at a time; on each redraw those rows are
 * destroyed, re-instantiated from prefabs and placed by their data index. Scroll, scrollbar and
 * screen-size events only request another redraw, and row and header clicks are forwarded to the
 * public delegates.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
public class SBTable : MonoBehaviour
{
	/// <summary>
	/// Holds only the row components built by the latest RedrawAll, that is the visible window and
	/// not one per data row; it is cleared and refilled on each redraw.
	/// </summary>
	public List<SBTable_Row> RowList { get{ return rowList; } }
	/// <summary>
	/// Returns null for an index outside headerDataList rather than throwing.
	/// </summary>
	public SBTable_CellHeaderData HeaderData( int index ) {
		if( index<0 || index>=headerDataList.Count )
			return null;
		return headerDataList[index];
	}

	//------------------------------------------------------------------------------
	public enum CellType
	{
		/// <summary>
		/// Selects which prefab RedrawAll instantiates for a cell; Number and Text share the text
		/// prefab, and sortTableBy compares ValueForSorting only for Number columns and Text
		/// otherwise.
		/// </summary>
		Text = 0,
		TextWithIcon,
		Image,
		Number,
		ForColorInModelInfo,
		Link,
		EditibleText,
		CheckBox,
		Button
	}

	/// <summary>
	/// m_isNeedRebuildAll starts false, so this reads true until a reset, row change or redrawTable
	/// marks a rebuild, and reads true again once Update has handled it.
	/// </summary>
	public bool IsInitialized
	{
		get { return !m_isNeedRebuildAll; }
	}
	//------------------------------------------------------------------------------
	public delegate void SBTableRowDelegate( SBTable_Row row );
	/// <summary>
	/// Invoked through OnClickRow, which each created row receives as its onClick callback.
	/// </summary>
	public SBTableRowDelegate onClickedRow;
	public SBTableRowDelegate onDoubleClickedRow;
	public delegate void SBTableHeaderDelegate( SBTable_CellHeader cellHeader );
	/// <summary>
	/// When set, this replaces the built-in sort on a header click; when null, sortTableBy toggles
	/// that column's order.
	/// </summary>
	public SBTableHeaderDelegate onClickHeaderCell;
	public delegate void VoidDelegate();
	public VoidDelegate onCompleteDrawContents;

	//------------------------------------------------------------------------------
	private	int	mLastColumnLeftAnchorOffset;
	/// <summary>
	/// Maps a column index to the flag stored by the last sort of that column; a missing key counts
	/// as false.
	/// </summary>
	private Dictionary<int, bool> sortingStateDic = new Dictionary<int, bool>();
	private List<SBTable_CellHeaderData> headerDataList = new List<SBTable_CellHeaderData>();
	/// <summary>
	/// Each inner list is one data row with one SBTable_CellData per column in header order;
	/// RedrawAll indexes headerDataList by cell position, so a row must not have more cells than
	/// there are headers.
	/// </summary>
	public List<List<SBTable_CellData>> rowDataList = new List<List<SBTable_CellData>>();

	//------------------------------------------------------------------------------
	private UIFlow bodyFlowLayout;
	public Transform trsHeader;
	public Transform trsScrollView;
	public Transform trsFlowLayout;
	public UIScrollBar verticalScrollBar;
	private UIScrollView uiScrollViewForBody;
	private UIPanel uiPanel;
	private UIWidget scrollViewWidget;

	//------------------------------------------------------------------------------
	private bool m_isNeedRedrawHeader;
	private bool m_UseSorting;
	private List<SBTable_Row> rowList = new List<SBTable_Row>();

	public Color m_selectingColor;
	private const int k_MinimumRowHeight = 10;
	/// <summary>
	/// Pixel height of every row. RedrawAll divides by it, and Start raises the inspector value to
	/// at least k_MinimumRowHeight; createTable later overwrites it without that clamp.
	/// </summary>
	public int m_rowHeight = k_MinimumRowHeight;
	/// <summary>
	/// Scroll view height seen by the last RedrawAll; Update compares it with the live height to
	/// detect a resize. It starts at 0, so the first Update with a nonzero height also triggers a
	/// redraw.
	/// </summary>
	private int m_scrollViewHeight;
	private List<SBTable_Row> currentVisibleRow = new List<SBTable_Row>();
	/// <summary>
	/// Row count times m_rowHeight, set in CalculateIndexingOfItems and used for the scrollbar's
	/// size and value.
	/// </summary>
	private float m_totalHeight;
	/// <summary>
	/// Dirty flags consumed by Update in the order rebuild, recalculate, redraw; each flag is
	/// cleared before its work runs.
	/// </summary>
	private bool m_isNeedReDrawAll;
	private bool m_isNeedRebuildAll;
	private bool m_isNeedToRecalucateItemIndex;

	//==============================================================================
	//
	// one row event
	//
	//==============================================================================
	private void OnClickRow( SBTable_Row row ) {
		if( onClickedRow != null ) {
			onClickedRow( row );
		}
	}

	private void OnDoubleClickRow( SBTable_Row row ) {
		if( onDoubleClickedRow != null ) {
			onDoubleClickedRow( row );
		}
	}

	//==============================================================================
	//
	// APIs
	//
	//==============================================================================
	public void resetTable() {
		// Clears columns and data; createTable must be called again afterwards, since it appends
		// to headerDataList and accumulates the last-column offset.
		headerDataList.Clear();
		rowDataList.Clear();
		mLastColumnLeftAnchorOffset = 0;
		m_isNeedRedrawHeader = true;
		m_isNeedRebuildAll = true;
	}


	/// <summary>
	/// Keeps the column definitions and drops only the data rows.
	/// </summary>
	public void resetTableContents() {
		rowDataList.Clear();
		m_isNeedRebuildAll = true;
	}

	public void addRow( List<SBTable_CellData> cellDataList ) {
		rowDataList.Add( cellDataList );
		m_isNeedRebuildAll = true;
	}

	public void removeRows( List<int> rowIndexes ) {
		// All indexes are resolved to row references before anything is removed, so earlier
		// removals don't shift later indexes. A duplicate index yields the same list twice, and
		// the second Remove finds nothing. An index out of range throws before any row is removed.
		List<List<SBTable_CellData>> removeTarget = new List<List<SBTable_CellData>>();
		for( int i = 0; i < rowIndexes.Count; i++ )
			removeTarget.Add( rowDataList[ rowIndexes[ i ] ] );
		for( int i = 0; i < removeTarget.Count; i++ )
			rowDataList.Remove( removeTarget[ i ] );
		
		m_isNeedRebuildAll = true;
	}

	public void setRowDataList( List<List<SBTable_CellData>> newList ) {
		// Stores the caller's list itself, not a copy, so later sorting and removal change that
		// list.
		rowDataList = newList;
		m_isNeedRebuildAll = true;
	}

	//==============================================================================
	//
	// Drawing
	//
	//==============================================================================
	private void RedrawAll() {
		// Keeps usingItemCount slots, and slot i shows the data row whose index equals i modulo
		// usingItemCount, so as the view scrolls a slot's row moves by whole windows.
		currentVisibleRow.Clear();

		m_scrollViewHeight = scrollViewWidget.height;

		// show row count
		int visibleRowCount = Mathf.FloorToInt( m_scrollViewHeight*1.0f/m_rowHeight );
		// The slots cover one partly visible row plus two spares; for example, view height 95 and
		// row height 20 give visibleRowCount 4 and usingItemCount 5 + 2 = 7.
		int usingItemCount = Mathf.CeilToInt( m_scrollViewHeight*1.0f/m_rowHeight );
		if( usingItemCount < 1 )
			usingItemCount = 1;
		usingItemCount += 2;	// for more rows to be hidden;

		int beginVisibleDataIndex	= 0;
		int lastVisibleDataIndex	= 0;

		// First data row to draw is one above the top visible row, clamped at 0; for example,
		// clipOffset.y -130 with 20-pixel rows gives 130 / 20 - 1 = 5.
		beginVisibleDataIndex = ( int )( -uiPanel.clipOffset.y ) / m_rowHeight - 1;
		beginVisibleDataIndex = Mathf.Max( beginVisibleDataIndex, 0 );
		lastVisibleDataIndex = beginVisibleDataIndex + rowDataList.Count - 1;
		// The last row is capped by both the data and the slot count; with 30 rows, begin 5 and 7
		// slots this is min(34, 29, 11) = 11.
		lastVisibleDataIndex = Mathf.Min( new int[]{ lastVisibleDataIndex, rowDataList.Count - 1, beginVisibleDataIndex + usingItemCount - 1 } );
		
		// Start of the window block that contains the first row; begin 5 with 7 slots gives 0.
		int baseItemIndex = ( beginVisibleDataIndex / usingItemCount ) * usingItemCount;

		float positionY_offset = -m_rowHeight;
		
		List<Transform> childList = bodyFlowLayout.GetChildList();
		Transform currentChildTransform = null;

		rowList.Clear();
		for( int i = 0; i <= usingItemCount - 1; i++ ) {
			int dataIndex = baseItemIndex + i;
			// An index outside [begin, last] is shifted by one window so the slots land in range;
			// with base 0, begin 5 and last 11, slots 0 to 4 become rows 7 to 11 and slots 5 and 6
			// stay rows 5 and 6.
			if( dataIndex < beginVisibleDataIndex && dataIndex + usingItemCount < rowDataList.Count )
				dataIndex = dataIndex + usingItemCount;
			else if( dataIndex > lastVisibleDataIndex  && dataIndex - usingItemCount >= 0 )
				dataIndex = dataIndex - usingItemCount;

			if( i >= childList.Count ) {
				currentChildTransform = null;
			}
			else {
				currentChildTransform = childList[i];
			}

			// The old object in a slot is destroyed immediately, not at frame end, so the slot
			// holds only the new row within this same call; slots whose index lies past the data
			// are just emptied.
			if( dataIndex < rowDataList.Count ) {
				// remove last created items
				if( currentChildTransform != null )
					DestroyImmediate( currentChildTransform.gameObject );

				// create a row gogject
				GameObject rowGO = Instantiate( Resources.Load( "UI Elements/Table/Row" ) ) as GameObject;
				SBTable_Row rowSC = rowGO.GetComponent<SBTable_Row>();
				rowList.Add( rowSC );
				// Rows report clicks to this table, which forwards them to the public delegates.
				rowSC.onClick = OnClickRow;
				rowSC.onDoubleClick = OnDoubleClickRow;

				UIWidget rowWidget = rowGO.GetComponent<UIWidget>();
				rowGO.transform.SetParent( trsFlowLayout );
				rowGO.transform.localScale = Vector3.one;
				rowGO.transform.localPosition = Vector3.zero;

				// resize row
				rowWidget.height = m_rowHeight;

				// table view와 연동
				rowWidget.leftAnchor.target = trsScrollView;
				// Anchoring both sides to the scroll view with zero offset makes each row span the
				// view's width.
				rowWidget.leftAnchor.absolute = 0;
				rowWidget.rightAnchor.target = trsScrollView;
				rowWidget.rightAnchor.absolute = 0;
				rowWidget.UpdateAnchors();

				// set color
				rowGO.transform.Find( "SpriteForSelection" ).GetComponent<UISprite>().color = m_selectingColor;
				
				// set location
				Transform containerForCell = rowGO.transform.Find( "Container" );
				List<SBTable_CellData> cellDataList = rowDataList[dataIndex];
				// The prefab is chosen by cell type; types without their own branch, such as Text
				// and Number, fall through to the text cell.
				for( int j = 0; j < cellDataList.Count; j++ ) {
					GameObject cellGO = null;
					if( cellDataList[j].CellType == CellType.Image )
						cellGO = addCell_Image(rowGO, containerForCell, j, cellDataList[j] );
					else if( cellDataList[j].CellType == CellType.TextWithIcon )
						cellGO = addCell_TextWithIcon(rowGO, containerForCell, j, cellDataList[j] );
					else if( cellDataList[j].CellType == CellType.ForColorInModelInfo )
						cellGO = addCell_ForColorInModelInfo(rowGO, containerForCell, j, cellDataList[j] );
					else if( cellDataList[j].CellType == CellType.Link )
						cellGO = addCell_Link(rowGO, containerForCell, j, cellDataList[j] );
					else if (cellDataList[j].CellType == CellType.EditibleText)
						cellGO = addCell_EditibleText(rowGO, containerForCell, j, cellDataList[j]);
					else if (cellDataList[j].CellType == CellType.CheckBox)
						cellGO = addCell_CheckBox(rowGO, containerForCell, j, cellDataList[j]);
					else if (cellDataList[j].CellType == CellType.Button)
						cellGO = addCell_Button(rowGO, containerForCell, j, cellDataList[j]);
					else
						cellGO = addCell_Text(rowGO, containerForCell, j, cellDataList[j] );

					rowWidget = cellGO.GetComponent<UIWidget>();
					
					// The last cell is stretched: it is anchored to the row with left offset
					// mLastColumnLeftAnchorOffset and right offset 0. For example, widths 100, 80
					// and 60 place it from 180 to the row's right edge.
					if( j == cellDataList.Count - 1 ) {
						rowWidget.SetAnchor( rowGO );
						rowWidget.rightAnchor.absolute = 0;
						rowWidget.leftAnchor.absolute = mLastColumnLeftAnchorOffset;
						rowWidget.topAnchor.absolute = 0;
						rowWidget.bottomAnchor.absolute = 0;
					}
					rowWidget.UpdateAnchors();

					rowSC.CellList.Add( cellGO.GetComponent<SBTable_ICell>() );
				}

				// set
				currentChildTransform = rowGO.transform;
				// The data index is stored as the object name, and updateScrollPosForRow parses it
				// back.
				currentChildTransform.name = dataIndex.ToString();
				// Keeps child order equal to slot order, so on the next redraw GetChildList
				// returns slot i's object at position i.
				currentChildTransform.SetSiblingIndex( i );

				currentVisibleRow.Add( rowSC );
			}
			else if( currentChildTransform != null )
				DestroyImmediate( currentChildTransform.gameObject );
			
			// Places the row by data index, not by slot: y = -(dataIndex + 1) * m_rowHeight. For
			// example, row 7 with 20-pixel rows goes to -160.
			if( currentChildTransform != null )
				currentChildTransform.GetComponent<UIWidget>().SetRect( 0, -dataIndex * m_rowHeight + positionY_offset, scrollViewWidget.width, m_rowHeight );
		}	// end for

		// Lets the scroll view recompute its content bounds from the rows just placed.
		uiScrollViewForBody.InvalidateBounds();

		// 스크롤바 정보 업데이트
		if( verticalScrollBar != null ) {
			float scrollHeight = m_totalHeight - scrollViewWidget.height;
			// The value is the fraction scrolled; for example, 600 total, 95 visible and
			// clipOffset.y -130 give 130 / 505 ≈ 0.257. A zero scroll range yields 0 instead of
			// dividing by it.
			verticalScrollBar.value = scrollHeight == 0.0f ? 0.0f : ( -uiPanel.clipOffset.y ) / scrollHeight;
			
			// The bar is hidden when it would fill nearly the whole track, which means all content
			// fits.
			if( verticalScrollBar.barSize > 0.999f )
				verticalScrollBar.gameObject.SetActive( false );
			else
				verticalScrollBar.gameObject.SetActive( true );
			
			// 조건에 따라 리스크롤 방지
			if( rowDataList.Count < visibleRowCount ) {
				// With fewer rows than fully visible lines, the view is pinned to the top and the
				// bar is reset.
				uiPanel.clipOffset = Vector2.zero;
				uiPanel.transform.localPosition = Vector3.zero;
				
				verticalScrollBar.barSize = 1;
				verticalScrollBar.value = 0;
			}
		}
	}

	private GameObject addCell_Image( GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData ) {
		// Every addCell_ method instantiates its prefab under the row's Container and names it
		// after the column header. It then writes the column width and alignment and the row
		// height into the given cell data, so the caller's object is changed before the cell
		// component receives it.
		GameObject createdGO = Instantiate( Resources.Load( "UI Elements/Table/Cell_Image" ), container ) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_Image createdSC = createdGO.GetComponent<SBTable_Cell_Image>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[ columnIndex ].Alignment;
		cellData.Height = m_rowHeight;

		if( cellData.Texture == null ) {
			// Generated from Part only when no texture is set, then kept on the cell data, so
			// later redraws of this row reuse it.
			cellData.Texture = RenderTextureGenerator.makeTexture( cellData.Part );
		}
		createdSC.CellData = cellData;
		
		return createdGO;
	}
	private GameObject addCell_EditibleText(GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData) {
		GameObject createdGO = Instantiate(Resources.Load("UI Elements/Table/Cell_EditibleText"), container) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_EditibleText createdSC = createdGO.GetComponent<SBTable_Cell_EditibleText>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;

		return createdGO;
	}

	private GameObject addCell_CheckBox(GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData) {
		GameObject createdGO = Instantiate(Resources.Load("UI Elements/Table/Cell_CheckBox"), container) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_CheckBox createdSC = createdGO.GetComponent<SBTable_Cell_CheckBox>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;

		return createdGO;
	}

	private GameObject addCell_Button(GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData) {
		GameObject createdGO = Instantiate(Resources.Load("UI Elements/Table/Cell_Button"), container) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_Button createdSC = createdGO.GetComponent<SBTable_Cell_Button>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;
		return createdGO;
	}
	private GameObject addCell_Text( GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData ) {
		GameObject createdGO = Instantiate( Resources.Load("UI Elements/Table/Cell_Text"), container ) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_Text createdSC = createdGO.GetComponent<SBTable_Cell_Text>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[ columnIndex ].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;
		
		return createdGO;
	}

	private GameObject addCell_Link( GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData ) {
		GameObject createdGO = Instantiate( Resources.Load("UI Elements/Table/Cell_Link"), container ) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_Link createdSC = createdGO.GetComponent<SBTable_Cell_Link>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[ columnIndex ].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;
		
		return createdGO;
	}

	private GameObject addCell_TextWithIcon( GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData ) {
		GameObject createdGO = Instantiate( Resources.Load("UI Elements/Table/Cell_TextWithIcon"), container ) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_TextWithIcon createdSC = createdGO.GetComponent<SBTable_Cell_TextWithIcon>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[ columnIndex ].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;
		
		return createdGO;
	}

	private GameObject addCell_ForColorInModelInfo( GameObject goRowGO, Transform container, int columnIndex, SBTable_CellData cellData ) {
		GameObject createdGO = Instantiate( Resources.Load("UI Elements/Table/Cell_ForColorInModelInfo"), container ) as GameObject;
		createdGO.transform.localScale = Vector3.one;
		createdGO.transform.localPosition = Vector3.zero;
		createdGO.transform.name = headerDataList[columnIndex].Text;
		SBTable_Cell_ForColorInModelInfo createdSC = createdGO.GetComponent<SBTable_Cell_ForColorInModelInfo>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[ columnIndex ].Alignment;
		cellData.Height = m_rowHeight;
		createdSC.CellData = cellData;
		
		return createdGO;
	}

	//==============================================================================
	//
	// Drawing Table
	//
	//==============================================================================
	public void redrawTable() {
		// Only sets the flag; the rebuild happens in the next Update.
		m_isNeedRebuildAll = true;
	}


	//--------------------------------
	// Header Handle
	//--------------------------------
	private void removeHeader() {
		// Nothing to destroy on the first header build.
		if( trsHeader.childCount == 0 )
			return;
		
		NGUITools.DestroyChildren( trsHeader );
	}

	public void createTable( List<string> listColumnName, List<int> listColumnWidth, List<CellType> listColumnType, List<NGUIText.Alignment> listColumnAlignment, int heightRow, bool useSorting ) {
		// The width, type and alignment lists are read at every index of listColumnName, so they
		// must be at least as long. Headers are appended, not replaced, and this method raises no
		// rebuild, so header cells appear once something such as addRow, resetTable or redrawTable
		// sets m_isNeedRebuildAll.
		m_UseSorting = useSorting;

		m_rowHeight = heightRow;
		for( int i = 0; i < listColumnName.Count; i++ ) {
			SBTable_CellHeaderData headerData = new SBTable_CellHeaderData();
			headerData.Text = listColumnName[i];
			headerData.Width = listColumnWidth[i];
			headerData.CellType = listColumnType[i];
			headerData.Alignment = listColumnAlignment[i];

			if (i != listColumnName.Count - 1)
			{
				// Every column except the last adds its width here, giving the left edge of the
				// last column. The field is cleared by resetTable before the table is rebuilt.
				mLastColumnLeftAnchorOffset += listColumnWidth[i];
			}
			headerDataList.Add(headerData);
		}

		m_isNeedRedrawHeader = true;
	}
	
	protected void repositionHeader() {
		// Refreshes anchors on every header cell, then lets the UITable lay them out in order.
		trsHeader.BroadcastMessage( "UpdateAnchors" );
		trsHeader.GetComponent<UITable>().Reposition();
	}
	
	protected void resizeTableWidget() {
		transform.BroadcastMessage( "UpdateAnchros" );
	}

	protected void redrawHeader() {
		// Recreates all header cells from headerDataList; with sorting enabled, each cell's click
		// goes to OnClickHeader. The last cell is stretched the same way as the last cell in a
		// row, using mLastColumnLeftAnchorOffset.
		removeHeader();
	
		foreach( var item in headerDataList ) {
			GameObject cellGO = Instantiate( Resources.Load("UI Elements/Table/Cell_Header") ) as GameObject;
			cellGO.transform.parent = trsHeader;
			cellGO.transform.localScale = Vector3.one;
			cellGO.transform.localPosition = Vector3.zero;
			cellGO.transform.name = item.Text;
			SBTable_CellHeader child_scHeaderCell = cellGO.GetComponent<SBTable_CellHeader>();
			child_scHeaderCell.HeaderData = item;
			
			if( m_UseSorting ) {
				child_scHeaderCell.enableButton();
				child_scHeaderCell.onClick += OnClickHeader;
			}

			// Reference comparison against the final list entry.
			if( item == headerDataList[headerDataList.Count - 1] ) {
				var widget = cellGO.GetComponent<UIWidget>();
				widget.SetAnchor( trsHeader );
				widget.rightAnchor.absolute = 0;
				widget.leftAnchor.absolute = mLastColumnLeftAnchorOffset;
			}
		}

		repositionHeader();
	}

	private void OnClickHeader( SBTable_CellHeader cellHeader ) {
		if( onClickHeaderCell != null ){
			onClickHeaderCell(cellHeader);
		}
		else{
			sortTableBy( cellHeader );
		}
	}
	
	//------------------------------------------------------------------------------
	//
	// Scroll Events
	//
	//------------------------------------------------------------------------------
	public void updateScrollPos() {
		if( uiScrollViewForBody != null ) {
			uiScrollViewForBody.UpdatePosition();
		}
	}

	public void updateScrollPosForRow( SBTable_Row table_row ) {
		// Scrolls just far enough to bring the given row into view. The row's name holds its data
		// index, and the first cell's height gives the row height, so the row needs at least one
		// cell. For example, 30 rows, panel 95 and height 20 give 4.75 visible lines; at value
		// 0.5, top is 12.625. Row 10 then scrolls to 10 / 25.25 ≈ 0.396, row 20 scrolls to (20 -
		// 4.75 + 1) / 25.25 ≈ 0.644, and rows 13 to 16 leave the view unchanged.
		int rowIndex = int.Parse( table_row.name );

		float positionRatio;
		int totalRowCount = rowDataList.Count;
		float visibleRowCount = uiScrollViewForBody.panel.height / table_row.CellList[0].CellData.Height;
		float top = uiScrollViewForBody.verticalScrollBar.value * ( totalRowCount - visibleRowCount );

		if( rowIndex < top ) {
			positionRatio = rowIndex / ( totalRowCount - visibleRowCount );
			uiScrollViewForBody.SetDragAmount( 0, positionRatio, false );
		}
		else if ( rowIndex > top + visibleRowCount - 1 ) {
			positionRatio = ( rowIndex - visibleRowCount + 1 ) / ( totalRowCount - visibleRowCount );
			uiScrollViewForBody.SetDragAmount( 0, positionRatio, false );
		}
	}
	
	private void sortTableBy( SBTable_CellHeader cellHeader ) {
		// Direction alternates per column. The local flag holds the previous state, and its
		// inverse is stored for the next click. With false, both comparers put larger values
		// first, so the first click on a column sorts descending and the next sorts ascending.
		int index = headerDataList.IndexOf( cellHeader.HeaderData );
		bool isSortedIncr = false;
		if( !sortingStateDic.TryGetValue( index, out isSortedIncr ) )
			isSortedIncr = false;
		sortingStateDic[ index ] = !isSortedIncr;

		bodyFlowLayout.sorting = UIFlow.Sorting.Custom;
		if( cellHeader.CellType == CellType.Number ) {
			rowDataList.Sort(delegate( List<SBTable_CellData> x, List<SBTable_CellData> y ) {
				double xValue = x[ index ].ValueForSorting;
				double yValue = y[ index ].ValueForSorting;
				if( xValue > yValue ) {
					if( isSortedIncr == false )
						return -1;
					return 1;
				}
				else if ( xValue == yValue )
					return 0;
				
				//xValue < yValue
				return (isSortedIncr == true ? 1 : -1 ) * -1;
			});
		}
		else {
			rowDataList.Sort(delegate( List<SBTable_CellData> x, List<SBTable_CellData> y ) {
				// Text columns use String.Compare, which compares culture-sensitively.
				return (isSortedIncr == true ? 1 : -1 ) * String.Compare( x[ index ].Text, y[ index ].Text );
				});
		}

		// The data is already reordered here; Update recalculates and then redraws on its next
		// pass.
		m_isNeedToRecalucateItemIndex = true;
	}

	private void DestroyAllVisibleItem() {
		// Destroys immediately, so the redraw later in the same Update sees no old children.
		List<Transform> childList = bodyFlowLayout.GetChildList();
		for( int i = 0; i < childList.Count; i++ )
			DestroyImmediate( childList[ i ].gameObject );
	}

	private void ReBuildAll() {
		// Header rebuild followed by a height recalculation; Update sets the redraw flag after
		// this returns.
		redrawHeader();
		
		m_isNeedToRecalucateItemIndex = true;
	}
	
	private void CalculateIndexingOfItems() {
		m_totalHeight = rowDataList.Count * m_rowHeight;

		// Calculate positions
		if( verticalScrollBar != null ) {
			// Bar size is the visible fraction with a floor of 0.05; for example, 95 / 600 ≈
			// 0.158.
			verticalScrollBar.barSize = Mathf.Max ( scrollViewWidget.height / m_totalHeight, 0.05f);
		}

		m_isNeedReDrawAll = true;
	}

	//------------------------------------------
	// event from hierarchy
	//------------------------------------------
	void OnScrollViewMove() {
		// When the content is shorter than the panel, momentum scrolling is undone by pinning the
		// view to the top.
		if( uiScrollViewForBody.GetComponent<UIPanel>().height > m_totalHeight )
		{
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			// Return scrollbar to top.
			
			if( verticalScrollBar != null ) {
				verticalScrollBar.barSize = 1.0f;
				verticalScrollBar.value = 0.0f;
			}
		}
		m_isNeedReDrawAll = true;
	}
	
	void OnHandleVerticalScrollBarValueChanged () {
		if( verticalScrollBar == null ) {
			return;
		}
		// Maps the bar value onto the scroll range and moves the panel transform the opposite way;
		// for example, value 0.5, 600 total and 95 visible give clipOffset.y -252.5 and local y
		// 252.5.
		uiPanel.clipOffset = new Vector2 (0, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
		uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
		
		m_isNeedReDrawAll = true;
	}

	//==============================================================================
	//
	// Unity Built-in
	//
	//==============================================================================
	private void getChildComponents() {
		// The sizing widget is the scroll view's parent, while the panel and scroll view sit on
		// trsScrollView itself.
		bodyFlowLayout = trsFlowLayout.GetComponent<UIFlow>();
		uiScrollViewForBody = trsScrollView.GetComponent<UIScrollView>();

		scrollViewWidget = trsScrollView.parent.GetComponent<UIWidget>();
		
		uiPanel = trsScrollView.GetComponent<UIPanel>();
		
	}

	private void initEventHandler() {
		uiScrollViewForBody.onMomentumMove += OnScrollViewMove;

		if( verticalScrollBar != null ) {
			EventDelegate.Add( verticalScrollBar.onChange, new EventDelegate.Callback(OnHandleVerticalScrollBarValueChanged) );
		}

		// This subscription is removed again in OnDestroy.
		Preferences.Instance.onScreenSizeChanged += HandleScreenSizeChanged;
	}

	void Start() {
		m_rowHeight = Mathf.Max( k_MinimumRowHeight, m_rowHeight );
		// Start must run before Update, which reads scrollViewWidget and uiPanel.
		getChildComponents();
		initEventHandler();
	}

	private void OnDestroy() {
		Preferences.Instance.onScreenSizeChanged -= HandleScreenSizeChanged;
	}

	private void HandleScreenSizeChanged() {
		m_isNeedReDrawAll = true;
	}

	void Update () {
		
		// A height change can change the slot count, so all rows are dropped and redrawn.
		if( m_scrollViewHeight != scrollViewWidget.height ) {
			DestroyAllVisibleItem();
			m_isNeedReDrawAll = true;
		}

		// Running these steps in this order lets one frame go from a data change to drawn rows,
		// with m_totalHeight set before RedrawAll uses it for the scrollbar.
		if( m_isNeedRebuildAll ) {
			m_isNeedRebuildAll = false;
			
			ReBuildAll();
			
			m_isNeedReDrawAll = true;
		}
		
		if( m_isNeedToRecalucateItemIndex ) {
			m_isNeedToRecalucateItemIndex = false;
			
			CalculateIndexingOfItems();
		}

		if( m_isNeedReDrawAll ) {
			m_isNeedReDrawAll = false;

			RedrawAll();
		}
	}
}
