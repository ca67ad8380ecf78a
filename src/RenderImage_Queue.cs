/*
 * Shows the render queue as a virtually scrolled list, where a small pool of row objects under the
 * flow layout is rebound to queue entries as the panel scrolls. A meta list mirrors
 * RenderManager's full queue and is rebuilt whenever the manager raises its list-changed event.
 * Selection is held as row indexes into that list, so each rebuild clears it. Update does the
 * deferred work: dirty flags set by scrolling, resizing and list events trigger a height
 * recalculation and then a redraw, and Update also runs drag auto-scroll and fades the drag
 * warning. Buttons, keys and drag callbacks forward pause, render, delete and reorder requests to
 * RenderManager, whose events then refresh this view.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.IO;


using UnityEngine;
using Zenject;
using Script.Services;
using Studio.Application.Services.Info;
using Debug = UnityEngine.Debug;

public class RenderImage_Queue : MonoBehaviour {

	/// <summary>
	/// Length in seconds of the drag-warning fade; Update divides the remaining time by it, so
	/// alpha falls from 1 to 0 over this span.
	/// </summary>
	private const float DRAG_WARNING_SEC = 1.25f ;

	public UIDragScrollViewModified dragScrollViewArea;
	public UIFlow flowlayout;

	/// <summary>
	/// Auto-scroll state: 1 scrolls toward the top, -1 toward the bottom, 0 stopped;
	/// CheckAutoScrollMove sets it and Update clears it when the end is reached.
	/// </summary>
	int m_autoScrollDirection = 0;
	public SBButton m_deleteButton;
	public SBButton m_deleteCompletedButton;
	public SBPopupListRoot m_deviceOccupation;
	public UIWidget m_dragWarning;
	/// <summary>
	/// Counts down in Update; zero means no fade is running, so a warning shown by ShowDragWarning
	/// stays fully opaque until FadeOutDragWarning starts the timer.
	/// </summary>
	float m_dragWarningRemainingSec = 0 ;
	public UISprite m_highlightLine;

	
	bool m_IsDragging = false;
	/// <summary>
	/// Row height in pixels, copied from the prefab in Awake; RedrawAll divides by it, so it must
	/// be non-zero.
	/// </summary>
	int m_itemHeight ;
	public GameObject m_ItemPrefab ;
	public UILabel m_Label_NoItem;
	public UIButton m_pauseButton;
	public RenderImage_Preview m_preview ;
	public UIButton m_renderButton;
	float m_scrollPosition = 0;
	/// <summary>
	/// Widget height at the last redraw; Update compares it with the current height to detect a
	/// resize.
	/// </summary>
	int m_scrollViewHeight = 0;
	
	/// <summary>
	/// Item count times row height; the scroll bar mapping and the auto-scroll end checks are
	/// derived from it.
	/// </summary>
	int m_totalHeight = 0;

	


	public UIScrollView scrollView;


	public UIWidget scrollViewWidget;

	public UIPanel uiPanel;
	public UIScrollBar verticalScrollBar;

	IPovRayExportService _povRayExportService;
	
	public bool IsDragging
	{
		get {
			return m_IsDragging;
		}
		set {
			// Only a real change refreshes the drag shadow of every child row; setting the same
			// value again does nothing.
			if ( m_IsDragging == value ) return ;
			
			m_IsDragging = value;
			
			foreach( Transform child in flowlayout.GetChildList() ) {
				child.GetComponent<RenderImage_QueueItem>().UpdateDragShadow();
			}
		}
	}

	/// <summary>
	/// Both visible lists are cleared and refilled in slot order by every RedrawAll.
	/// </summary>
	List<RenderImage_QueueItemMeta> currentVisibleMetaList = new List<RenderImage_QueueItemMeta>();
	public List<Transform> currentVisibleTransformList = new List<Transform>();

	float m_autoScrollSpeed = 1.0f;
	/// <summary>
	/// Dirty flags consumed in Update; the height recalculation runs first and sets the redraw flag
	/// itself.
	/// </summary>
	bool m_isNeedReDrawAll = true;

	bool m_isNeedToRecalucateItemsHeight = true;

	/// <summary>
	/// Anchor of the last plain or Ctrl/Cmd click for shift ranges; the next field is the far end
	/// of the previous shift range. Both use -1 for none.
	/// </summary>
	int m_lastSelectedRowIndex = -1;
	int m_lastShiftSelectedRowIndex = -1;
	int m_numOfItems = 3;
	/// <summary>
	/// One meta per entry of RenderManager's full list, in the same order; positions here are the
	/// row indexes used by selection, deletion and moves.
	/// </summary>
	public List<RenderImage_QueueItemMeta> m_queueuItemMetaList = new List<RenderImage_QueueItemMeta>();

	/// <summary>
	/// Selected row indexes in the order they were added, not sorted; SelectedRenderQueueItemList
	/// sorts a copy.
	/// </summary>
	List<int> m_selectedRowIndexes = new List<int>();

	//singleton
	public static RenderImage_Queue Current { get; set; }

	//========================================================================================

	void Awake() {
		// Read in Awake, which runs before OnEnable and Start, so the row height is known before
		// the first list rebuild or redraw.
		m_itemHeight = m_ItemPrefab.GetComponent<UIWidget>().height;
		// Static handle to the latest awakened instance, cleared again in OnDestroy.
		Current = this;
	}

	//========================================================================================

	void Start() {
		// The prefab stays in the scene but hidden; RedrawAll activates each clone it makes.
		m_ItemPrefab.gameObject.SetActive( false );
		// Exactly one of Render and Pause is shown: Render while the manager is paused, Pause
		// while it runs.
		m_renderButton.gameObject.SetActive( RenderManager.Instance.IsPaused );
		m_pauseButton.gameObject.SetActive( !RenderManager.Instance.IsPaused );
		m_scrollPosition = this.scrollView.transform.localPosition.y;

		m_highlightLine.gameObject.SetActive( false );

		m_dragWarning.gameObject.SetActive(false);

		// Re-applying the stored value also writes the popup label; if rendering is not paused, it
		// can change process priorities or restart the current job.
		ApplyDeviceOccupation(RenderPref.Instance.DeviceOccupation);
		
		initEventHandler();
		
		RecreateQueueMetaList();

		IsDragging = false;

		// Global key hook for Delete, Backspace and select-all; OnDestroy removes it, together
		// with the manager subscriptions made in initEventHandler.
		UICamera.onKey += OnKey;
	}

	void OnDestroy() {
		RenderManager.Instance.onChangeQueueList -= RecreateQueueMetaList;
		RenderManager.Instance.onChangeQueueProgress -= OnChangeQueueItem;
		RenderManager.Instance.onChangeQueuePaused -= OnChangePause;

		UICamera.onKey -= OnKey;
		Current = null;
	}

	void OnEnable() {
		// Unity calls OnEnable before Start on first activation, so the list is also rebuilt again
		// in Start. The height is computed right away so the scroll bar value can be chosen before
		// the next Update.
		OnChangeQueueItem();
		RecreateQueueMetaList();
		CalculateHeightOfItems();
		if ( IsVisibleScrollBar() ) {
			verticalScrollBar.value = 1.0f ;
		} else {
			verticalScrollBar.value = 0.0f ;
		}

		OnHandleVerticalScrollBarValueChanged();

		foreach( RenderImage_QueueItemMeta itemMeta in m_queueuItemMetaList) {
			// A job is flagged missing when either its LDraw file or the .info file beside it
			// (same path, extension swapped) is absent; this check runs on each enable.
			itemMeta.IsDataFileMissing = !System.IO.File.Exists( itemMeta.RenderQueueItem.LDrawFilePath ) || !System.IO.File.Exists( Path.ChangeExtension( itemMeta.RenderQueueItem.LDrawFilePath, ".info") );
		}

		RenderManager.Instance.ShouldShowQueueDone = false;
	}

	//event bind

	void initEventHandler() {
		
		// The popup handler parses the item's mValue case-insensitively into the enum; Enum.Parse
		// throws if no enum name matches.
		EventDelegate.Add( m_renderButton.onClick, OnClickRender );
		EventDelegate.Add( m_pauseButton.onClick, OnClickPause );
		EventDelegate.Add( m_deleteButton.onClick, OnClickDelete );
		EventDelegate.Add( m_deleteCompletedButton.onClick, OnClickDeleteCompleted );
		m_deviceOccupation.onSelectMenuItem = (menuItem) =>
		{
			var newValue = (RenderPref.DeviceOccupationT)Enum.Parse(
				typeof(RenderPref.DeviceOccupationT), menuItem.mValue, true);
			ApplyDeviceOccupation(newValue);
		};
		RenderManager.Instance.onChangeQueueList += RecreateQueueMetaList;
		RenderManager.Instance.onChangeQueueProgress += OnChangeQueueItem;
		RenderManager.Instance.onChangeQueuePaused += OnChangePause;

		// Momentum scrolling only marks the view dirty; the rows are rebound in the next Update.
		scrollView.onMomentumMove += OnScrollViewMove;
		EventDelegate.Add( verticalScrollBar.onChange , OnHandleVerticalScrollBarValueChanged );
	}

	//========================================================================================

	void Update() {
		// Order matters: a resize or list change first updates the heights, then the same frame
		// redraws with them.
		if ( m_scrollViewHeight != scrollViewWidget.height ) {
			m_isNeedReDrawAll = true;
		}

		if ( m_isNeedToRecalucateItemsHeight ) {
			CalculateHeightOfItems();
		}

		if ( m_isNeedReDrawAll ) {
			RedrawAll();
		}

		if ( m_autoScrollDirection > 0 ) {
			// A clip offset above zero means the view has reached the top, so auto-scroll stops.
			if ( uiPanel.clipOffset.y > 0 ) { //上がりきったら
				m_autoScrollDirection = 0;
			} else {
				// The step scales with m_autoScrollSpeed, so rows dragged further past the edge
				// scroll faster.
				scrollView.Scroll( 0.04f * m_autoScrollSpeed ); //4.24scroll's parameter : tick ( not a second ). so 1 sec = 25 ticks.
			}
		} else if ( m_autoScrollDirection < 0 ) {
			// Stops at the bottom: with total 500, view 200 and clip offset -320, the value is
			// -20, below zero, so scrolling ends.
			if ( m_totalHeight + uiPanel.clipOffset.y - scrollViewWidget.height < 0 ) { //下がりきったら
				m_autoScrollDirection = 0;
			} else {
				scrollView.Scroll( -0.04f * m_autoScrollSpeed ); //4.24scroll's parameter : tick ( not a second ). so 1 sec = 25 ticks.
			}
		}
		// During a fade, alpha is the remaining fraction; for example, 0.625 s left of 1.25 gives
		// 0.5. The widget is hidden once the timer reaches zero.
		if ( m_dragWarningRemainingSec > 0  ) {
			m_dragWarningRemainingSec -= Time.deltaTime;
			if ( m_dragWarningRemainingSec <= 0  ) {
				m_dragWarning.gameObject.SetActive(false);
			} else {
				m_dragWarning.alpha = m_dragWarningRemainingSec/ DRAG_WARNING_SEC ;
			}
		}
	}

	//========================================================================================

	public bool IsVisibleScrollBar () {
		// The scroll bar is needed only when the rows are taller than the view.
		return m_totalHeight > scrollViewWidget.height;
	}

	public bool IsSelectedItem( RenderImage_QueueItemMeta itemMeta ) {
		return m_selectedRowIndexes.Contains ( m_queueuItemMetaList.IndexOf( itemMeta ) ) ;
	}

	public bool IsSelectedDraggable() {
		// An empty selection counts as draggable; any selected job not in the Waiting state blocks
		// the drag.
		bool draggable = true ;
		for (int i = 0 ; i < m_selectedRowIndexes.Count ; i ++ ) {
			if ( m_queueuItemMetaList[m_selectedRowIndexes[i]].RenderQueueItem.QueueItemStatus != RenderStatus.Waiting ) {
				draggable = false;
				break;
			}
		}
		return draggable ;
	}

	public RenderImage_QueueItemMeta GetQueueItemMeta( int index ) {
		// Out-of-range indexes return null instead of throwing.
		if ( index < 0 || index >= m_queueuItemMetaList.Count ) {
			return null;
		}
		return m_queueuItemMetaList[index];
	}

	
	public int GetQueueItemIndex( RenderImage_QueueItemMeta itemMeta ) {
		return m_queueuItemMetaList.IndexOf( itemMeta );
	}
	//========================================================================================

	void CalculateHeightOfItems() {
		// The bar size is the view over the content, with a floor of 0.05. View 200 and total 800
		// give 0.25, while total 8000 would give 0.025 and is raised to 0.05. An empty list gets a
		// full-length bar.
		m_numOfItems = m_queueuItemMetaList.Count();
		m_totalHeight = m_numOfItems * m_itemHeight;

		if ( m_totalHeight != 0 ) {
			verticalScrollBar.barSize = Mathf.Max( scrollViewWidget.height * 1.0f / m_totalHeight, 0.05f );
		} else {
			verticalScrollBar.barSize = 1 ;
		}
		m_isNeedToRecalucateItemsHeight = false;
		m_isNeedReDrawAll = true;
		
	}

	//widgets

	void OnChangeQueueItem ( ) {
		// Render and Pause stay visible as set elsewhere; here they are only enabled or disabled
		// depending on whether the queue has work left.
		bool isExistQueueToDo = RenderManager.Instance.IsExistQueueToDo();
		m_renderButton.isEnabled = isExistQueueToDo;
		m_pauseButton.isEnabled = isExistQueueToDo;
	}

	void OnHandleVerticalScrollBarValueChanged() {
		// Bar value 0..1 maps to clip offset 0..-(total - view). For example, total 800, view 200
		// and value 0.5 give offset -300. The panel moves the opposite way by 300.
		uiPanel.clipOffset = new Vector2 ( 0.0f , - verticalScrollBar.value * ( m_totalHeight - scrollViewWidget.height ) ) ;
		uiPanel.gameObject.transform.localPosition = new Vector3 ( 0.0f , -uiPanel.clipOffset.y , 0.0f ) ;
		m_isNeedReDrawAll = true;
	}

	
	void DestroyAllVisibleItem() {
		// Each row under the flow layout is destroyed at once, not at the end of the frame, and
		// both visible lists are emptied.
		List<Transform> childTransforms = flowlayout.GetChildList();
		for ( int t = 0 ; t < childTransforms.Count ;   t++ ) {
			DestroyImmediate ( childTransforms[t].gameObject);
		}
		currentVisibleTransformList.Clear();
		currentVisibleMetaList.Clear();
	}

	void RedrawAll()
	{
		currentVisibleMetaList.Clear();
		currentVisibleTransformList.Clear();

		m_Label_NoItem.gameObject.SetActive( m_queueuItemMetaList.Count == 0 );
		m_scrollViewHeight = scrollViewWidget.height;

		// Two extra rows beyond the number that fit cover partly visible rows at both edges. For
		// example, view 200 and item 50 give minVisible 4 and a poolSize of 6.
		int minVisible = Mathf.FloorToInt( m_scrollViewHeight * 1.0f / m_itemHeight );//min visible is height integer ppart.
		// Rounding up counts a partly visible row. A poolSize below one is raised to one so that
		// at least one slot is filled.
		int poolSize = Mathf.CeilToInt( m_scrollViewHeight * 1.0f / m_itemHeight );//max shiwing num = ceiling
		if ( poolSize < 1 ) {
			poolSize = 1;
		}

		poolSize += 2;

		int firstIndex = 0;	
		int lastIndex = 0;	
		
		//numOfItems > poolSize のときはscrollがある.
			
		firstIndex = (int)(-uiPanel.clipOffset.y)/m_itemHeight - 1;
		// One row above the first row in view, clamped at 0; a clip offset of -300 with 50-pixel
		// rows gives 5.
		firstIndex = Mathf.Max( firstIndex , 0 ) ;
		lastIndex = firstIndex + m_numOfItems -1 ;
		// The smallest of these wins. With 10 items, firstIndex 5 and poolSize 6: min(14, 9, 10) =
		// 9.
		lastIndex = Mathf.Min(new[] {lastIndex, m_numOfItems - 1, firstIndex + poolSize - 1});
			
		// Slot i always shows a job whose index is congruent to i modulo poolSize. Rows that scroll out
		// are then rebound to the job entering on the other side, and the rows still on screen
		// keep their jobs. For example, with poolSize 6 and firstIndex 4, base 0 gives slots 0..5.
		// Slots 0..3 fall below 4 and move up to jobs 6..9.
		int lowerLimitIndex = firstIndex / poolSize * poolSize;
		// Rows are placed relative to the widget's centre, so half the height shifts row 0 to the
		// top edge.
		float scrollViewHalfHeights = m_scrollViewHeight / 2;

		var childTransforms = flowlayout.GetChildList();
		Transform tr = null;
		for (int i = 0; i <= poolSize - 1; i++)
		{
			int queueMetaIndex = lowerLimitIndex + i;
			// With 10 items, poolSize 6 and firstIndex 5, slots 0..3 become jobs 6..9. Slot 4
			// stays on job 4 because 10 does not exist, and slot 5 keeps job 5.
			if (queueMetaIndex < firstIndex && queueMetaIndex + poolSize < m_numOfItems) {
				queueMetaIndex += poolSize;
			} else if (queueMetaIndex > lastIndex && queueMetaIndex - poolSize >= 0) {
				queueMetaIndex -= poolSize;
			}

			// Rows are reused by position under the flow layout; a new clone is made only when the
			// slot has no row yet.
			if (i >= childTransforms.Count) {
				tr = null;
			} else {
				tr = childTransforms[i];
				tr.gameObject.SetActive(true);
			}

			RenderImage_QueueItemMeta queueItemMeta = null;
			if ( m_queueuItemMetaList.Count > queueMetaIndex ) {
				queueItemMeta = m_queueuItemMetaList[queueMetaIndex];
				if ( tr == null ) {
					tr = Instantiate( m_ItemPrefab ).transform;
					tr.gameObject.SetActive( true );
					tr.SetParent( flowlayout.gameObject.transform );
					tr.localScale = Vector3.one;
				}

				
				RenderImage_QueueItem queueItem = tr.GetComponent<RenderImage_QueueItem>();
				queueItem.ItemMeta = queueItemMeta;
				queueItem.m_queue = this;
				// Both handlers are reassigned on every redraw. They read ItemMeta at click time,
				// so a click follows whatever job the row shows then.
				queueItem.m_uiEventListener.onClick = (go)=>{ OnClickTableRow(m_queueuItemMetaList.IndexOf(queueItem.ItemMeta)); };
				queueItem.m_thumbnailUiEventListener.onClick = (go)=>{ OnClickTableRow(m_queueuItemMetaList.IndexOf(queueItem.ItemMeta)); };

				// Keeping the sibling order equal to the slot number lets the next redraw find the
				// same row at the same childTransforms index.
				tr.SetSiblingIndex( i );

				currentVisibleMetaList.Add( queueItemMeta );
				currentVisibleTransformList.Add( tr );
				
				int addX = 0;
				// A row's y depends only on its job index. For example, index 3 with 50-pixel rows
				// and a 200-pixel view gives -150 + 100 = -50.
				tr.GetComponent<UIWidget>().transform.localPosition = new Vector3( -scrollViewWidget.width/2 + addX , -queueMetaIndex*m_itemHeight + scrollViewHalfHeights + 0  , 0 );
			}

			if ( queueItemMeta == null && tr != null ) {
				// Slots with no job, such as when the queue is shorter than the pool, lose their
				// row entirely.
				DestroyImmediate( tr.gameObject );
				tr = null;
			}
		}

		//hide unused item
		for ( int i = poolSize ; i < childTransforms.Count ; i ++ ) {
			// Rows beyond the pool, left over after the view shrank, are hidden rather than
			// destroyed.
			childTransforms[i].gameObject.SetActive( false );
		}


		scrollView.InvalidateBounds();
		// The bar is synced back from the clip offset, because the panel may have moved by
		// dragging instead of through the bar.
		verticalScrollBar.value = -uiPanel.clipOffset.y / ( m_totalHeight - scrollViewWidget.height ) ;

		//scroll bar を表示するかどうか
		if ( verticalScrollBar.barSize > 0.999f ) {
			verticalScrollBar.gameObject.SetActive( false );
		} else {
			verticalScrollBar.gameObject.SetActive( true );
		}
		
		// When every item fits, scrolling is reset to the top, whatever the earlier offset was.
		if ( m_numOfItems <= minVisible ) {
			uiPanel.clipOffset = Vector2.zero ;
			uiPanel.gameObject.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1.0f ;
			verticalScrollBar.value = 0.0f ;
		}

		if ( verticalScrollBar.value == 1.0f ) {
			var pos = uiPanel.gameObject.transform.localPosition;
			// At the end of the range the panel is pinned exactly: total 800 and view 200 put the
			// panel at y 600 and the clip offset at -600.
			pos.y = m_totalHeight - uiPanel.GetViewSize().y;
			uiPanel.gameObject.transform.localPosition = pos;
			var offset = uiPanel.clipOffset;
			offset.y = -pos.y;
			uiPanel.clipOffset = offset;
		}

		m_isNeedReDrawAll = false;

	}

	public void AdjustScrollBarPositionForItemMeta( RenderImage_QueueItemMeta itemMeta ) {
		// Scrolls just enough to bring the given row fully into view. A missing row height or an
		// empty list leaves the bar untouched.
		if ( m_itemHeight == 0 || m_totalHeight == 0 ) return ;
		
		var lastIndex = GetQueueItemIndex( itemMeta );

		var numShowItems = Mathf.CeilToInt( m_scrollViewHeight * 1.0f / m_itemHeight );//max shiwing num = ceiling
		if ( numShowItems < 1 ) {
			numShowItems = 1;
		}

		float barSpaceNum = m_numOfItems - numShowItems;


		// For example, with 50-pixel rows, a 200-pixel view and offset -120, firstY is 2.4 and
		// lastY is 5.4, so rows 3 to 5 are fully shown.
		var firstY = -uiPanel.clipOffset.y /m_itemHeight;
		var lastY = firstY + m_scrollViewHeight * 1.0f / m_itemHeight - 1;

		int firstI = Mathf.CeilToInt( firstY ) ;
		int lastI = Mathf.FloorToInt( lastY );

		if (lastIndex < firstI) {
			// The shift is rows past the edge over the scrollable row count. Continuing the
			// example with 20 items (16 to scroll), row 7 adds (7 - 5.4) / 16 = 0.1.
			verticalScrollBar.value += ( lastIndex - firstY ) / barSpaceNum ;
			
		} else if ( lastIndex > lastI ) {
			verticalScrollBar.value += ( lastIndex - lastY ) / barSpaceNum ;
		}

		// A full-length bar means nothing scrolls, so the value is forced back to the top.
		if ( verticalScrollBar.barSize == 1 ) {
			verticalScrollBar.value = 0 ;
		}
	}

	void OnScrollViewMove() {
		m_scrollPosition = this.scrollView.transform.localPosition.y;

		// If the panel is taller than the content, a momentum move is undone and the view snaps
		// back to the top.
		if ( uiPanel.height > m_totalHeight ) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.gameObject.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1.0f ;
			verticalScrollBar.value = 0.0f ;
		}
		
		m_isNeedReDrawAll = true;
	}

	
	public delegate void FloatInpuDelegate(float y);

	//========================================================================================

	public void ClearSelected() {
		// Only the index list and the anchors are reset; the IsSelected flags on the metas are
		// left as they are.
		m_selectedRowIndexes.Clear();
		m_lastSelectedRowIndex = -1;
		m_lastShiftSelectedRowIndex = -1;
		m_isNeedReDrawAll = true;
	}
	
	//========================================================================================

	public void RecreateQueueMetaList() {

		// The selection is cleared first because its indexes point into the list about to be
		// replaced.
		ClearSelected();

		m_queueuItemMetaList.Clear();

		// Every rebuild creates new metas, so per-row state is recomputed from each
		// RenderQueueItem. The height update waits for the next Update.
		List<RenderQueueItem> renderQueueList = RenderManager.Instance.RenderQueueFullList ();

		for ( int i = 0 ;  i < renderQueueList.Count ; i ++ ) {
			RenderImage_QueueItemMeta meta = new RenderImage_QueueItemMeta(renderQueueList[i]);
			m_queueuItemMetaList.Add( meta );
		}

		m_isNeedToRecalucateItemsHeight = true;

		// With no jobs left there is no row to attach the drag warning to, so it is hidden and its
		// fade cancelled.
		if ( m_queueuItemMetaList.Count == 0 ) {
			m_dragWarning.gameObject.SetActive(false);
			m_dragWarningRemainingSec = 0 ;
		}
	}
	

	bool IsHoverContainer( GameObject container_GO ) {

		// The mouse position goes through the UI camera into world space, then into the
		// container's local space, and is tested against the widget bounds taken in that same
		// space.
		Vector3 mp = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);

		Vector3 mpLocal = container_GO.transform.worldToLocalMatrix.MultiplyPoint3x4 ( mp ) ;
		UIWidget widget = container_GO.GetComponent<UIWidget>();
		return widget.CalculateBounds ( container_GO.transform).Contains( mpLocal );
			
	}

	//========================================================================================

	
	void OnClickResultOpen ( RenderQueueItem queueItem ) {
		// Only finished jobs open. Animations saved as PNG open their folder, other renders open
		// their target file, and jobs without RenderInfo open the exporter's output path.
		if ( queueItem.QueueItemStatus != RenderStatus.Finished ) {
			return ;
		}

		if ( queueItem.RenderInfo != null ) {
			TELBEVEXRendererConfig conf = queueItem.RenderInfo.config;
			bool isOpenFolder = (conf.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || conf.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA );

			if ( conf.IsAnim && isOpenFolder ) {
				string directoryPath = Path.GetDirectoryName(queueItem.RenderInfo.targetFile) ;
				if( Directory.Exists( directoryPath ) ) {
					Process.Start ( directoryPath );
				} else {
					OkayWindow.Instantiate ( "Failed to open the directory. The directory does not exist. (" + directoryPath + ")", "Directory Open Failure" );
				}
			} else {
				if( File.Exists( queueItem.RenderInfo.targetFile ) ) {
					Process.Start ( queueItem.RenderInfo.targetFile );
				} else {
					OkayWindow.Instantiate ( "Failed to open the file. The file does not exist. (" + queueItem.RenderInfo.targetFile + ")", "Image Open Failure" );
				}
			}
		} else {
			//pov
			string path = queueItem.PovExporter.conf.filePath ;
			if( File.Exists( path ) ) {
				Process.Start ( path );
			} else {
				OkayWindow.Instantiate ( "Failed to open the file. The file does not exist. (" + path + ")", "Image Open Failure" );
			}
		}
	}

	void OnClickPause () {
		// The buttons are swapped here at once; OnChangePause sets them again from the manager's
		// state when it raises the pause event.
		RenderManager.Instance.CancelCurrentQueueItem (true);
		m_renderButton.gameObject.SetActive ( true );
		m_pauseButton.gameObject.SetActive ( false );
	}

	void OnClickRender () {
		RenderManager.Instance.IsPaused = false ;
		m_renderButton.gameObject.SetActive ( false );
		m_pauseButton.gameObject.SetActive ( true );
	}

	void OnChangePause () {
		bool isRendering = !RenderManager.Instance.IsPaused;
		m_renderButton.gameObject.SetActive( !isRendering );
		m_pauseButton.gameObject.SetActive ( isRendering );
	}

	void OnClickDeleteCompleted () {
		RenderManager.Instance.DeleteCompleted();
	}

	void OnClickDeleteAll () {
		RenderManager.Instance.DeleteAll();
	}

	void OnClickDelete() {
		// The live index list is passed; the list-changed event that follows rebuilds the metas
		// and clears this selection.
		RenderManager.Instance.DeleteQueueItems( m_selectedRowIndexes );
	}

	void OnKey( GameObject go, KeyCode keyCode ) {
		if ( keyCode == KeyCode.Delete || keyCode == KeyCode.Backspace ) {
			if ( m_selectedRowIndexes.Count > 0 ) {
				OnClickDelete();
			}
		} else if ( keyCode == KeyCode.A ) {
			// Select-all accepts either Command or Ctrl on any platform, unlike row clicks, which
			// check the OS. It sets IsSelected directly and does not update IsEnabledMoveToLast.
			bool command_or_ctrl_key_pressed = KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl;
			if ( command_or_ctrl_key_pressed ) {
				//A : select all
				m_selectedRowIndexes.Clear();
				for ( int index = 0  ; index < m_queueuItemMetaList.Count ; index ++ ) {
					m_selectedRowIndexes.Add(index);
				}
				m_lastSelectedRowIndex = -1;
				m_lastShiftSelectedRowIndex = -1;
				for ( int i = 0 ; i < m_queueuItemMetaList.Count ; i ++ ) {
					m_queueuItemMetaList[i].IsSelected = true;
				}
			}
		}
	}

	public List<RenderQueueItem> SelectedRenderQueueItemList() {
		List<int> selectedIndexes = new List<int>(m_selectedRowIndexes);
		// An ascending copy, so the jobs come out in queue order whatever order they were clicked
		// in.
		selectedIndexes.Sort( (x, y) => {
			return (x > y) ? 1 :((x == y) ? 0 : -1 );
		});

		List<RenderQueueItem> itemList = new List<RenderQueueItem>();
		for ( int i = 0 ; i < selectedIndexes.Count ; i ++ ) {
			itemList.Add(m_queueuItemMetaList[selectedIndexes[i]].RenderQueueItem);
		}

		return itemList;

	}

	//========================================================================================

	public void OnClickTableRow( int index )
	{
		// Shift extends from the anchor (or row 0 if there is none), first removing the previous
		// shift range. With anchor 2, shift-clicking 5 selects 2..5; shift-clicking 3 next removes
		// 2..5 and adds 2..3.
		bool shiftKey = KeyboardShortCutManager.IsShift;

		if (shiftKey) {
			int offset = m_lastSelectedRowIndex >= 0 ? m_lastSelectedRowIndex : 0;
			if(m_lastShiftSelectedRowIndex >= 0) {
				int sta = Mathf.Min(m_lastShiftSelectedRowIndex, offset);
				int end = Mathf.Max(m_lastShiftSelectedRowIndex, offset);

				for (int i=sta; i<=end; ++i) {
					m_selectedRowIndexes.Remove(i);
				}
			}
			int start = Mathf.Min(index, offset);
			int stop  = Mathf.Max(index, offset);
			for (int i=start; i<=stop; ++i) {
				m_selectedRowIndexes.Add(i);
			}
			m_lastShiftSelectedRowIndex = index;
		} else if (ISystemInfoService.Instance.IsMacOS() ? KeyboardShortCutManager.IsCommand : KeyboardShortCutManager.IsCtrl) {
				if (m_selectedRowIndexes.Contains (index)) {
					m_selectedRowIndexes.Remove (index);
					if (m_lastSelectedRowIndex == index) {
						if (m_selectedRowIndexes.Count > 0) {
							m_lastSelectedRowIndex = m_selectedRowIndexes.Last();
						} else {
							m_lastSelectedRowIndex = -1;
						}
					}
				} else {
					m_selectedRowIndexes.Add (index);
					m_lastSelectedRowIndex = index;
				}
				m_lastShiftSelectedRowIndex = -1;
			} else {
				m_selectedRowIndexes.Clear ();
				m_selectedRowIndexes.Add(index);
				m_lastSelectedRowIndex = index;
				m_lastShiftSelectedRowIndex = -1;
			}

		// Move-to-last stays enabled for a single or empty selection; with several rows, it is
		// enabled only when every selected job is Canceled.
		bool isCanschedule = true;
		if ( m_selectedRowIndexes.Count > 1 ) {
			for ( int i = 0 ; i < m_selectedRowIndexes.Count ; i ++ ) {
				if ( m_queueuItemMetaList[m_selectedRowIndexes[i]].RenderQueueItem.QueueItemStatus != RenderStatus.Canceled ) {
					isCanschedule = false;
					break;
				}
			}
		}

		// Every meta gets its IsSelected flag from the index list, and only Canceled rows take the
		// move-to-last flag.
		for ( int i = 0 ; i < m_queueuItemMetaList.Count ; i ++ ) {
			var isSelected = m_selectedRowIndexes.Contains(i);
			m_queueuItemMetaList[i].IsSelected = isSelected;
			if ( m_queueuItemMetaList[i].RenderQueueItem.QueueItemStatus == RenderStatus.Canceled ) {
				m_queueuItemMetaList[i].IsEnabledMoveToLast = isCanschedule;
			}
		}
	}

	public void OnClickTableRow( RenderImage_QueueItemMeta itemMeta ) {
		OnClickTableRow( m_queueuItemMetaList.IndexOf( itemMeta ) );
	}

	public float GetScrollViewTop() {
		// The clip offset is the view's centre, so top and bottom lie half the widget height
		// either side of it.
		return uiPanel.clipOffset.y + 0.5f * scrollViewWidget.height;
	}

	public float GetScrollViewBottom() {
		return uiPanel.clipOffset.y - 0.5f * scrollViewWidget.height;
	}

	public int CheckAutoScrollMove( float y ,bool forceStop = false ) {
		if ( forceStop ) {
			m_autoScrollDirection = 0;
			return m_autoScrollDirection;
		}
		// y is first shifted by half the view height to match the clip-offset coordinates; the top
		// edge is the clip offset and the bottom is one view height below.
		y -= 0.5f*scrollViewWidget.height;
		var top = uiPanel.clipOffset.y;
		var bottom = top - scrollViewWidget.height;

		float overHeight = m_itemHeight;
		float slotNum;
			
		// Auto-scroll starts once the pointer is within one row of an edge. The top is checked
		// first, so it wins if both edges apply.
		if ( y - top > - overHeight ) {
			slotNum = ( y  - top + overHeight ) / overHeight;
			m_autoScrollDirection = 1;
		} else if ( bottom - y > - overHeight ) {
			slotNum = ( bottom - y + overHeight ) / overHeight;
			m_autoScrollDirection = -1;
		} else {
			slotNum = 0.0f;
			m_autoScrollDirection = 0;
		}

		if ( m_autoScrollDirection != 0 ) {
			// Speed grows with the overshoot and is capped at two rows. With 50-pixel rows, y -
			// top = -25 gives slotNum 0.5 and a speed of 3.
			m_autoScrollSpeed = ( Mathf.Min( slotNum, 2.0f ) ) * 4.0f + 1 ;// ( 1 ~ 5 )
		}
		
		return m_autoScrollDirection;
	}

	public void highlightItem ( float y ) {
		// The line goes to the given local y and is shown; unhighlightItem hides it again.
		var pos = m_highlightLine.gameObject.transform.localPosition;
		pos.y = y;
		m_highlightLine.gameObject.transform.localPosition = pos;
		m_highlightLine.gameObject.SetActive( true );
	}

	public void unhighlightItem ( ) {
		m_highlightLine.gameObject.SetActive( false );
	}

	
	public void OnMoveItems ( RenderImage_QueueItemMeta itemMeta ) {
		// The selected jobs are passed in queue order together with the target row's meta;
		// RenderManager performs the reorder.
		List<RenderQueueItem> selectedTaskList = SelectedRenderQueueItemList ();

		RenderManager.Instance.MoveQueueItems( selectedTaskList, itemMeta );
	}

	public void OnMoveCanceledItemsToLast() {
		List<RenderQueueItem> selectedTaskList = SelectedRenderQueueItemList ();

		RenderManager.Instance.MoveQueueItemsToLast( selectedTaskList );
	}

	public void ShowDragWarning( Transform tr ) {
		// The warning is centred 20 units above the row, measured in the scroll view's space.
		// Setting the timer to 0 keeps it opaque until FadeOutDragWarning runs.
		var bounds = tr.GetComponent<UIWidget>().CalculateBounds(this.scrollView.gameObject.transform);
		Vector3 targetPos = bounds.center;
		var pos = m_dragWarning.gameObject.transform.localPosition ;
		pos.y = targetPos.y + 20 ;
		m_dragWarning.gameObject.transform.localPosition = pos;

		m_dragWarning.alpha = 1;
		m_dragWarningRemainingSec = 0 ;
		m_dragWarning.gameObject.SetActive(true);

	}

	public void FadeOutDragWarning() {
		// The fade starts only if the warning is showing; calling again restarts the full 1.25 s.
		if ( m_dragWarning.gameObject.activeSelf ) {
			m_dragWarningRemainingSec = DRAG_WARNING_SEC ;
		}
	}

	/// Updates settings to the specified configuration.
	private void ApplyDeviceOccupation(RenderPref.DeviceOccupationT newValue)
	{
		// The old value is read before the store so it can be compared, using the enum's numeric
		// order. A paused manager stops here, after the preference and label are updated.
		var oldValue = RenderPref.Instance.DeviceOccupation;
		RenderPref.Instance.DeviceOccupation = newValue;
		m_deviceOccupation.transform.Find("name").GetComponent<UILabel>().text
			= newValue.ToString();
		if (RenderManager.Instance.IsPaused)
			return;
		
		if( ISystemInfoService.Instance.IsMacOS() ) {

			// On macOS, lowering the value re-prioritises running processes. Raising it cancels
			// the current job and unpauses, so that job restarts. An equal value does nothing.
			if ( oldValue > newValue ) {
				//PovRayとorigプロセスの優先順位を変える
				foreach( var queueItem in RenderManager.Instance.RenderQueueFullList()) {
					// Image jobs use their renderer process; other jobs ask the export service for
					// the exporter's process. The priority is read back from the preference after
					// the new value is stored.
					var proc = queueItem.RenderInfo != null ? queueItem.RenderInfo.rendererProcess : _povRayExportService.GetPovRayProcess( queueItem.PovExporter ) ;
						
					if ( proc != null ) {
						proc.PriorityClass = RenderPref.Instance.ProcessPriority;
						Debug.Log( newValue.ToString() + ": " + proc.PriorityClass.ToString() );
					}
				}
			} else if ( oldValue < newValue ) {
				//レンダリング中ならキャンセルする
				RenderManager.Instance.CancelCurrentQueueItem(true);
				RenderManager.Instance.IsPaused = false;
				return;
			}
		} else {
			//PovRayとorigプロセスの優先順位を変える
			foreach( var queueItem in RenderManager.Instance.RenderQueueFullList()) {
				var proc = queueItem.RenderInfo != null ? queueItem.RenderInfo.rendererProcess : _povRayExportService.GetPovRayProcess( queueItem.PovExporter ) ;
					
				if ( proc != null ) {
					proc.PriorityClass = RenderPref.Instance.ProcessPriority;
					Debug.Log( newValue.ToString() + ": " + proc.PriorityClass.ToString() );
				}
			}
		}
	}
	
	/// <summary>
	/// Zenject calls this with the export service; ApplyDeviceOccupation uses it to find exporter
	/// processes.
	/// </summary>
	[Inject]
	public void Init(
		IPovRayExportService povRayExportService
	)
	{
		_povRayExportService = povRayExportService;
	}
}
