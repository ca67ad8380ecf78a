/*
 * Displays one callout of a step item on an NGUI page and lets the user move, resize and select
 * it. Metadata events and widget callbacks only set dirty flags, and Update later consumes them.
 * UpdateAll rebuilds the child step and arrow objects from the callout data and then restyles.
 * UpdateStyle sets fonts, the multiplier label, the background, the arrows and the dividers, and
 * it calls UpdateGrid to lay out cells and size the widget. User edits are sent through
 * BelleMexWrapper.Instance. ParentStepItem and CallOutItemMeta must be assigned before Start,
 * which reads both.
 */
using System;
using UnityEngine;
using Zenject;

/// <summary>
/// Zenject factory that takes a prefab GameObject and yields the callout component on the created
/// object.
/// </summary>
public class Ins_PageDesign_StepItem_Callout_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_StepItem_Callout> { }

/// <summary>
/// The Depth setter at the end of the class writes straight into the callout's item data.
/// </summary>
public class Ins_PageDesign_StepItem_Callout : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{
	[SerializeField, Tooltip("Prefab for Step Item Call Out Arrow Item Instruction Page Design")]
	GameObject _calloutArrowItemPrefab;
	
	/// <summary>
	/// Zenject calls this with the font manager and the arrow factory. UpdateAll and UpdateStyle
	/// use both, so those methods must not run before injection.
	/// </summary>
	[Inject]
	public void Init(Ins_FontManager insFontManager, Ins_PageDesign_CalloutArrowItem_Factory calloutArrowItemPrefabFactory)
	{
		_insFontManager = insFontManager;
		_calloutArrowItemPrefabFactory = calloutArrowItemPrefabFactory;
	}

	Ins_FontManager _insFontManager;
	Ins_PageDesign_CalloutArrowItem_Factory _calloutArrowItemPrefabFactory;

	public GameObject CalloutStepItemPrefab;

	public UIWidget m_MainWidget;
	public UIWidget m_Container;
	public UIWidget m_ArrowParent;
	public SBRoundedRect m_RoundedRect;
	public UILabel m_Multiplier;
	public SBPopupListRoot m_PopUpListRoot_ContextMenu;
	public GameObject m_GameObject_OverlayPanel;
	public GameObject m_GameObject_ResizeBars;
	public GameObject m_GameObject_DividerContainer;

	/// <summary>
	/// Divider prefabs are loaded lazily through Resources.Load on first use. Because they are
	/// static, every callout instance shares them.
	/// </summary>
	static GameObject s_DividerPrefab_Hori;
	static GameObject s_DividerPrefab_Vert;

	Vector2 m_widgetSize = Vector2.zero;
	bool m_isChangedWidgetSize = false;
	/// <summary>
	/// Holds the grid max-per-line captured when a resize drag starts, so the drag-end command can
	/// record the change from that value. It is -1 until the first drag.
	/// </summary>
	int m_prevMaxPerLineValue = -1;
	/// <summary>
	/// Size of one grid cell in pixels, written by UpdateGrid. The resize-drag thresholds read it,
	/// so they use the layout from the last UpdateGrid.
	/// </summary>
	Vector2 m_StepSize = Vector2.zero;

	bool IsSelected { get; set; }
	bool IsHover { get; set; }

	// 이 콜아웃이 만들어지고 나서 한번만 사용되는 변수이다.
	bool m_isForRendering = false;

	/// <summary>
	/// When true, selection handling leaves the page view's depth controller and the child
	/// colliders alone. UpdateAll copies this value to every created step and arrow.
	/// </summary>
	public bool IsForRendering
	{
		get { return m_isForRendering; }
		set { m_isForRendering = value; }
	}

	/// <summary>
	/// StepItemMeta and ComponentScale below both dereference this, so it must be set before they
	/// are read.
	/// </summary>
	public Ins_PageDesign_StepItem ParentStepItem { get; set; }
	public Ins_PageDesign_StepItemMeta StepItemMeta => ParentStepItem.StepItemMeta;
	public Ins_PageDesign_CallOutItemMeta m_meta;
	public Ins_PageDesign_CallOutItemMeta CallOutItemMeta
	{
		get { return m_meta; }
		// Returning on the same instance prevents duplicate subscriptions. The old meta is
		// unsubscribed before the swap so its events stop reaching this object.
		set
		{
			if (m_meta == value)
			{
				return;
			}

			RemoveEventHander();
			m_meta = value;
			AddEventHandler();
		}
	}

	/// <summary>
	/// Integer multiplier applied to every pixel size, padding, margin and font size in layout and
	/// styling.
	/// </summary>
	public int ComponentScale => ParentStepItem.ComponentScale;

	
	/// <summary>
	/// These dirty flags are set by event handlers and cleared by the matching Update* method when
	/// Update runs it.
	/// </summary>
	bool IsNeedUpdateSelectionState { get; set; }
	bool IsNeedUpdateAll { get; set; }
	bool IsNeedUpdateDepth { get; set; }
	public bool IsNeedUpdateStyle { get; set; }

	void AddEventHandler()
	{
		if (m_meta == null)
		{
			return;
		}

		m_meta.onChanged += HandleCallOutDataChanged;
		m_meta.onStyleChanged += HandleCallOutStyleDataChanged;
		m_meta.onDepthChanged += HandleDepthChanged;
	}

	void RemoveEventHander()
	{
		if (m_meta == null)
		{
			return;
		}

		m_meta.onChanged -= HandleCallOutDataChanged;
		m_meta.onStyleChanged -= HandleCallOutStyleDataChanged;
		m_meta.onDepthChanged -= HandleDepthChanged;
	}

	void HandleDepthChanged()
	{
		IsNeedUpdateDepth = true;
	}

	void HandleCallOutDataChanged()
	{
		IsNeedUpdateAll = true;
	}

	void HandleCallOutStyleDataChanged()
    {
		IsNeedUpdateStyle = true;
	}

	void HandleWidgetSizeChanged()
	{
		m_isChangedWidgetSize = true;
	}

	private void Start()
	{
		// callbacks
		m_MainWidget.onChange += HandleWidgetSizeChanged;
		// This is a static event, so OnDestroy must unsubscribe it or the page view keeps calling
		// into a destroyed object.
		Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
		// Multiplier Moved
		m_Multiplier.GetComponent<UIEventListener>().onDragEnd = (go) =>
		{
			// After the label is dragged, every current callout setting is resent unchanged except
			// the multiplier position, which takes the label's new local position, as one undoable
			// change.
			Vector3 localPosition = m_Multiplier.transform.localPosition;
			var item = CallOutItemMeta.ItemData;

			BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
				item,
				item.IsUseGlobalStyle,
				item.IsCalloutAsRows,
				item.IsUseBackground,
				item.BgColor,
				item.IsUseBorder,
				item.BorderColor,
				item.BorderThickness,
				item.BorderRadius,
				item.IsShowDivider,
				item.DividerColor,
				item.DividerThickness,
				item.CallOutFontFamily,
				item.CallOutFontStyle,
				item.CallOutFontSize,
				item.CallOutFontColor,
				item.IsShowMultiplier,
				localPosition,
				item.MultiplierFontFamily,
				item.MultiplierFontStyle,
				item.MultiplierFontSize,
				item.MultiplierFontColor,
				item.ArrowStyle,
				item.ArrowThickness,
				item.ArrowColor,
				item.PaddingInMili,
				item.MarginInMili,
				item.PaddingUnit,
				useUndo: true);
		};

		// The chosen menu entry's text is passed as a command to this object's DepthController.
		m_PopUpListRoot_ContextMenu.onSelectMenuItem += (item) =>
		{
			DepthController depthController = GetComponent<DepthController>();
			depthController.HandleDepthControlCmd(item.OriginalText);
		};

		// resize bars
		for (int i = 0; i < m_GameObject_ResizeBars.transform.childCount; i++)
		{
			// Every child of the resize-bar container must carry a UIEventListener here and a
			// UIDragResize, which OnDragResizeBar and UpdateResizeBar read for its pivot.
			var listener = m_GameObject_ResizeBars.transform.GetChild(i).GetComponent<UIEventListener>();
			listener.onDrag = OnDragResizeBar;
			listener.onDragStart = OnDragStartResizeBar;
			listener.onDragEnd = OnDragEndResizeBar;
		}

		// Depth is taken from the stored data, and the flag makes the next Update recalculate it.
		// The selection sync then sets the initial overlay and collider state.
		GetComponent<DepthController>().Depth = CallOutItemMeta.ItemData.Depth;
		m_MainWidget.ResizeCollider();
		IsNeedUpdateDepth = true;
		HandleSelectingComponentChanged();
	}

	private void OnDestroy()
	{
		Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
		RemoveEventHander();
	}

	void HandleSelectingComponentChanged()
	{
		// The callout counts as selected only when the page view's selected meta is this one and
		// the selected component type is CallOut.
		IsSelected =
			Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == CallOutItemMeta &&
			Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOut;

		if (!IsForRendering)
		{
			// 선택된 애가 없거나, 내가 선택된게 아니었지만 선택한 depthController가 나였다면,
			// 선택 Depth Controller를 내가 선택됐으면 그대로 나를,
			// 내가 아니었고 이전 선택이 나였다면, null로 처리.
			if (IsSelected)
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController =
					GetComponent<DepthController>();
			}
			else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController ==
				GetComponent<DepthController>())
			{
				Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
			}

			// Unlike IsSelected, this ignores the component type, so the child steps become
			// clickable whenever this callout's meta is the selected one.
			bool isSelectedCallOut =
				Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == CallOutItemMeta;
			for (int i = 0; i < m_Container.transform.childCount; i++)
			{
				m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>()
					.SetEnabledCollider(isSelectedCallOut);
			}
		}

		IsNeedUpdateSelectionState = true;
	}

	private void OnHover(bool isOver)
	{
		IsHover = isOver;
		IsNeedUpdateSelectionState = true;
	}

	private void OnClick()
	{
		Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None);
	}

	void OnDragStart()
	{
		Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None);
		// The main widget is registered as the dragged component until OnDragEnd clears it.
		Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_MainWidget;
	}

	void OnDragEnd()
	{
		// The final position is stored as a slot-relative rect with undo.
		BelleMexWrapper.Instance.Ins_PageDesign_ChangeCalloutRect(
			CallOutItemMeta.ItemData,
			CalculateSlotRect(),
			useUndo: true);

		Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
	}

	/// <summary>
	/// Position comes from the parent slot, and the size is the widget size divided by the slot
	/// size. For example, a 200x100 widget in an 800x400 slot gives a width and height of 0.25.
	/// </summary>
	Rect CalculateSlotRect()
	{
		var position = ParentStepItem.ParentSlot.GetComponentSlotPosition(m_MainWidget);
		return new Rect(position.x,
						position.y,
						(float)m_MainWidget.width / (float)ParentStepItem.ParentSlot.SlotWidth,
						(float)m_MainWidget.height / (float)ParentStepItem.ParentSlot.SlotHeight);
	}

	/// <summary>
	/// Each drag event changes the per-line count by at most one. The count grows when the pointer
	/// passes the outer edge of the dragged side and shrinks when the pointer moves inward by more
	/// than one cell plus that side's padding. Only Left and Right bars act in row mode, and only
	/// Top and Bottom bars act in column mode.
	/// </summary>
	public void OnDragResizeBar(GameObject obj, Vector2 delta)
	{
		var steps = m_Container.transform.childCount;
		var curMaxPerLine = CallOutItemMeta.ItemData.CalloutGridMaxPerLine;
		// A stored value of 0 means all steps sit on one line, so it is treated as the step count.
		var maxPerLine = curMaxPerLine == 0 ? steps : curMaxPerLine;

		var mainBounds = m_MainWidget.CalculateBounds(m_MainWidget.parent.transform);

		var widgetWorldPosition = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		var widgetLocalPosition = m_MainWidget.parent.transform.worldToLocalMatrix.MultiplyPoint3x4(widgetWorldPosition);
		// After this subtraction, 0 is the widget's left or bottom edge and the bounds size is its
		// right or top edge, in parent space.
		widgetLocalPosition -= mainBounds.min;

		var temp = maxPerLine;
		var dragResize = obj.GetComponent<UIDragResize>();
		Vector2 posOffsetMultiplier = Vector2.zero;
		Vector4 calloutPaddingInPixel = CallOutItemMeta.ItemData.PaddingInPixel * ComponentScale;
		float calloutPaddingLeft = calloutPaddingInPixel.x;
		float calloutPaddingRight = calloutPaddingInPixel.y;
		float calloutPaddingTop = calloutPaddingInPixel.z;
		float calloutPaddingBottom = calloutPaddingInPixel.w;
		
		if (CallOutItemMeta.ItemData.IsCalloutAsRows)
		{
			if (dragResize.pivot == UIWidget.Pivot.Left)
			{
				if( delta.x < 0 )
				{
					// 늘림
					if( maxPerLine >= steps)
					{
						return;
					}

					if( widgetLocalPosition.x <= 0)
                    {
						++temp;
                    }
				}
				else
                {
					// 줄임
					if (temp < 2)
					{
						return;
					}

					if( widgetLocalPosition.x >= m_StepSize.x + calloutPaddingLeft)
					{
						--temp;
					}
				}
				 
				
				// The multiplier scales the size change into a position shift. A left-bar drag
				// moves the widget by minus the width change, a top-bar drag moves it by plus the
				// height change, and the right and bottom bars move nothing.
				posOffsetMultiplier = new Vector2(-1, 0);
			}
			else if (dragResize.pivot == UIWidget.Pivot.Right)
			{
				if( delta.x > 0)
				{
					// 늘림
					if( maxPerLine >= steps )
					{
						return;
					}

					if (widgetLocalPosition.x >= mainBounds.size.x )
                    {						
						++temp;
					}
				}
				else
                {
					// 줄임
					if( temp < 2 )
                    {
						return;
                    }

					if( widgetLocalPosition.x <= mainBounds.size.x - (m_StepSize.x + calloutPaddingRight))
                    {
						--temp;
                    }
				}

				posOffsetMultiplier = new Vector2(0, 0);
			}
		}
		else
        {
			if( dragResize.pivot == UIWidget.Pivot.Bottom )
            {
				if( delta.y < 0)
                {
					// 늘림
					if (maxPerLine >= steps)
					{
						return;
					}

					if (widgetLocalPosition.y <= 0)
					{
						++temp;
					}
				}
				else
                {
					// 줄임
					if (temp < 2)
					{
						return;
					}

					if (widgetLocalPosition.y >= m_StepSize.y + calloutPaddingBottom)
					{
						--temp;
					}
				}
				
				posOffsetMultiplier = new Vector2(0, 0);
			}
			else if(dragResize.pivot == UIWidget.Pivot.Top )
            {
				if( delta.y > 0)
                {
					// 늘림
					if (maxPerLine >= steps)
					{
						return;
					}

					if (widgetLocalPosition.y >= mainBounds.size.y)
					{
						++temp;
					}
				}
				else
                {
					// 줄임
					if (temp < 2)
					{
						return;
					}

					if (widgetLocalPosition.y <= mainBounds.size.y - (m_StepSize.y + calloutPaddingTop))
					{
						--temp;
					}
				}

				posOffsetMultiplier = new Vector2(0, 1);
			}
		}

		// Reaching the step count is stored as 0, the one-line form. For example, 5 steps with
		// temp 5 stores 0.
		int newMaxPerLineValue = temp >= steps 
			? 0 
			: temp;

		if( curMaxPerLine != newMaxPerLineValue )
		{
			// Example in row mode with 5 steps, going from 2 to 3 per line: rows change from
			// ceil(5/2)=3 to ceil(5/3)=2. That gives sizeDiff = (stepX * 1, stepY * -1).
			int prevNumRowOrColumn = Mathf.CeilToInt((float)steps / (float)maxPerLine);
			int newNumRowOrColumn = Mathf.CeilToInt((float)steps / (float)temp );
			Vector2 sizeDiff;
			if(CallOutItemMeta.ItemData.IsCalloutAsRows)
            {
				sizeDiff = new Vector2(
					m_StepSize.x * (temp - maxPerLine),
					m_StepSize.y * (newNumRowOrColumn - prevNumRowOrColumn));
            }
			else
            {
				sizeDiff = new Vector2(
					m_StepSize.x * (newNumRowOrColumn - prevNumRowOrColumn),
					m_StepSize.y * (temp - maxPerLine));
			}
			
			Vector3 posOffset = new Vector3(
				sizeDiff.x * posOffsetMultiplier.x,
				sizeDiff.y * posOffsetMultiplier.y);

			{
				Debug.Log(
					"sizeDiff: " + sizeDiff +
					", resizePiviot: " + posOffsetMultiplier +
					", widget.pivot: " + m_MainWidget.pivotOffset + " -> diff " + posOffset);
			}

			m_MainWidget.transform.localPosition += posOffset;
			// Changes sent during the drag skip undo. OnDragEndResizeBar issues the single
			// undoable command.
			BelleMexWrapper.Instance.Ins_PageDesign_ChangeCalloutGridMaxPerLine(
				CallOutItemMeta.ItemData,
				newMaxPerLineValue,
				CalculateSlotRect(),
				useUndo: false);
		}
	}

	public void OnDragStartResizeBar(GameObject obj)
	{
		m_prevMaxPerLineValue = CallOutItemMeta.ItemData.CalloutGridMaxPerLine;
	}

	public void OnDragEndResizeBar(GameObject obj)
	{
		// The pre-drag value is restored first, so the undoable command covers the change across
		// the whole drag and not just the last step.
		var maxPerLineValue = CallOutItemMeta.ItemData.CalloutGridMaxPerLine;
		CallOutItemMeta.ItemData.CalloutGridMaxPerLine = m_prevMaxPerLineValue;

		BelleMexWrapper.Instance.Ins_PageDesign_ChangeCalloutGridMaxPerLine(
			CallOutItemMeta.ItemData,
			maxPerLineValue,
			CalculateSlotRect(),
			useUndo: true);
	}

	/// <summary>
	/// Clears its flag, rebuilds all step and arrow children from the data, then runs UpdateStyle
	/// and UpdateSelectionState, so one call covers every pending kind of update.
	/// </summary>
	public void UpdateAll()
	{
		IsNeedUpdateAll = false;

		var stepItemData = CallOutItemMeta.ItemData;
		var itemScale = stepItemData.ItemScale;
		var calloutStepData = stepItemData.GetCalloutStepDataList()[0];

		// remove child items
		for (int i = 0; i < m_Container.transform.childCount; i++)
		{
			NGUITools.DestroyChildren(m_Container.transform);
		}

		// Unity destroys objects at the end of the frame. Detaching removes the dying children
		// now, so later childCount loops see only the new steps.
		m_Container.transform.DetachChildren();

		// step items
		{
			int stepNumber = 1;
			foreach (var step in CallOutItemMeta.ItemData.GetCalloutStepDataList())
			{
				var stepItem = Instantiate(CalloutStepItemPrefab);
				stepItem.transform.SetParent(m_Container.transform);
				stepItem.transform.localScale = Vector3.one;
				stepItem.transform.localPosition = Vector3.zero;

				// Each step gets its own meta with a 1-based step number and links to the slot and
				// this callout.
				var stepItemMeta = new Ins_PageDesign_CalloutStepItemMeta(step);
				stepItemMeta.ParentSlotMeta = ParentStepItem.ParentSlot.SlotMeta;
				stepItemMeta.ParentCalloutMeta = CallOutItemMeta;
				stepItemMeta.StepNumber = stepNumber++;
				var script = stepItem.GetComponent<Ins_PageDesign_CalloutStepItem>();
				script.IsForRendering = IsForRendering;
				script.CallOutStepItemMeta = stepItemMeta;
				script.ParentCalloutItem = this;
			}
		}

		// arrow items
		NGUITools.DestroyChildren(m_ArrowParent.transform);

		foreach (var arrow in CallOutItemMeta.ItemData.GetCalloutArrowDataList())
		{
			// Arrows are created through the injected factory, while steps are plain Instantiate
			// copies of CalloutStepItemPrefab.
			var arrowItem = _calloutArrowItemPrefabFactory.Create(_calloutArrowItemPrefab);
            var go = arrowItem.gameObject;
            go.transform.SetParent(m_ArrowParent.transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;

			var arrowItemMeta = new Ins_PageDesign_CalloutArrowItemMeta(arrow);
			arrowItemMeta.ParentSlotMeta = ParentStepItem.ParentSlot.SlotMeta;
			arrowItemMeta.ParentCalloutMeta = CallOutItemMeta;
			arrowItem.ParentCalloutItem = this;
			arrowItem.IsForRendering = IsForRendering;
			arrowItem.CallOutArrowItemMeta = arrowItemMeta;
		}

		// refresh depth value
		GetComponent<DepthController>().Refresh();

		UpdateStyle();
		UpdateSelectionState();
	}

	void UpdateResizeBar()
	{
		// Resize bars appear only with more than one step, and only the pair matching the
		// orientation: Left and Right for rows, Top and Bottom for columns.
		bool activeResize = CallOutItemMeta.ItemData.GetCalloutStepsCount() > 1;
		for( int i = 0; i < m_GameObject_ResizeBars.transform.childCount; i++)
        {
			var objResizeBar = m_GameObject_ResizeBars.transform.GetChild(i).gameObject;
			var resizeBarPivot = objResizeBar.GetComponent<UIDragResize>().pivot;

			if (CallOutItemMeta.ItemData.IsCalloutAsRows)
			{
				objResizeBar.SetActive(activeResize && (resizeBarPivot == UIWidget.Pivot.Left || resizeBarPivot == UIWidget.Pivot.Right));
			}
			else
            {
				objResizeBar.SetActive(activeResize && (resizeBarPivot == UIWidget.Pivot.Top || resizeBarPivot == UIWidget.Pivot.Bottom));
			}
		}
	}

	public void UpdateStyle()
	{
		IsNeedUpdateStyle = false;

		var data = CallOutItemMeta.ItemData;
		var widget = m_MainWidget;
		// Font points are converted to pixels and then multiplied by ComponentScale. Step number
		// labels are shown only when there is more than one step.
		int fontSize_pixel = Ins_FontManager.ConvertFontSizePointsToPixels(data.CallOutFontSize) * ComponentScale;
		bool showStepNumber = data.GetCalloutStepsCount() > 1;

		// step items
		for (int i = 0; i < m_Container.transform.childCount; i++)
		{
			var calloutStepItem = m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>();
			var stepData = calloutStepItem.CallOutStepItemMeta.ItemData;

			calloutStepItem.m_stepNumber.gameObject.SetActive(showStepNumber);
			if (showStepNumber)
			{
				// The font manager is called only when the label's family, style or size differs
				// from the data. Size and color are then set every time.
				if( !calloutStepItem.m_stepNumber.ambigiousFont.name.Equals(data.CallOutFontFamily) ||
					calloutStepItem.m_stepNumber.fontStyle != data.CallOutFontStyle ||
					calloutStepItem.m_stepNumber.fontSize != fontSize_pixel )
				{
					_insFontManager.ChangeFontForLabel(calloutStepItem.m_stepNumber, data.CallOutFontFamily, data.CallOutFontStyle, fontSize_pixel);
				}
				
				calloutStepItem.m_stepNumber.fontSize = fontSize_pixel;
				calloutStepItem.m_stepNumber.color = data.CallOutFontColor;
			}

			calloutStepItem.UpdateAll();
			calloutStepItem.IsReady = true;
		}

		// UpdateGrid runs before the multiplier, background and collider steps because it sets the
		// widget's width and height, which they read.
		Vector2 textureSize = data.StepItemTextureSize * ComponentScale;
		UpdateGrid(textureSize.x, textureSize.y, fontSize_pixel);
		UpdateResizeBar();

		// multiplier
		bool showMultiplier = data.MultiplierValue > 1 && data.IsShowMultiplier;
		m_Multiplier.gameObject.SetActive(showMultiplier);

		if (showMultiplier)
		{
			int fontSize_pixelForMul = Ins_FontManager.ConvertFontSizePointsToPixels(data.MultiplierFontSize) * ComponentScale;
			if (!m_Multiplier.ambigiousFont.name.Equals(data.MultiplierFontFamily) ||
				m_Multiplier.fontStyle != data.MultiplierFontStyle ||
				m_Multiplier.fontSize != fontSize_pixelForMul)
            {
				_insFontManager.ChangeFontForLabel(m_Multiplier, data.MultiplierFontFamily, data.MultiplierFontStyle, fontSize_pixelForMul);
			}

			m_Multiplier.fontSize = fontSize_pixelForMul;
			m_Multiplier.color = data.MultiplierFontColor;

			Vector2 localPos = Vector2.zero;
			// With no stored position, a default is computed from the widget size and pivot
			// offset, minus the label's printed size and a padding of 4 pixels times the scale.
			if (!data.IsInitializedMultiplierPos)
			{
				localPos = new Vector3(
					 widget.localSize.x * (1 - widget.pivotOffset.x),
					 widget.localSize.y * (-widget.pivotOffset.y),
					 0);
				Vector2 textSize = m_Multiplier.printedSize;
				int textPadding = 4 * ComponentScale;
				localPos -= new Vector2(
					textSize.x * (1 - m_Multiplier.pivotOffset.x),
					textSize.y * (1 - m_Multiplier.pivotOffset.y) + textPadding);

				// Only the value computed at scale 1 is stored, so the stored position is
				// unscaled. The else branch multiplies it by ComponentScale.
				if (ComponentScale == 1)
				{
					data.MultiplierPos = localPos;
				}
			}
			else
			{
				localPos = data.MultiplierPos;
				localPos = new Vector2(localPos.x * ComponentScale, localPos.y * ComponentScale);
			}

			m_isChangedWidgetSize = false;
			m_Multiplier.transform.localPosition = localPos;
			m_Multiplier.text = data.MultiplierValue.ToString() + "x";
		}

		// bg
		m_RoundedRect.UpdateTexture(
			widget.width,
			widget.height,
			data.IsUseBackground ? data.BgColor : Color.clear,
			// border
			data.IsUseBorder ? data.BorderThickness * ComponentScale : 0,
			data.IsUseBorder ? data.BorderColor : Color.clear,
			data.BorderRadius * ComponentScale);

		// The rounded-rect texture is still updated but then hidden when neither background nor
		// border is used.
		if (!data.IsUseBackground && !data.IsUseBorder)
		{
			m_RoundedRect.gameObject.SetActive(false);
		}
		else
		{
			m_RoundedRect.gameObject.SetActive(true);
		}

		// 모든 화살표 업데이트
		for (int i = 0; i < m_ArrowParent.transform.childCount; i++)
		{
			var calloutArrowItem = m_ArrowParent.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutArrowItem>();
			if( calloutArrowItem != null )
            {
				calloutArrowItem.UpdateAll();
            }
		}
		
		m_MainWidget.ResizeCollider();
		Vector4 calloutMarginInPixel = data.MarginInPixel * ComponentScale;

		// Divider
		if (data.IsShowDivider && data.GetCalloutStepsCount() > data.CalloutGridMaxPerLine && data.CalloutGridMaxPerLine > 0)
		{
			NGUITools.DestroyChildren(m_GameObject_DividerContainer.transform);

			float prevPos = float.MinValue;
			int dividerWidgetDepth = m_MainWidget.depth;
			// The depth is rounded down to a multiple of 10 and then 9 is added. For example, a
			// main widget depth of 23 gives dividers depth 29.
			dividerWidgetDepth = dividerWidgetDepth - (dividerWidgetDepth % 10) + 9;

			for (int i = 0; i < m_Container.transform.childCount; i++)
			{
				Transform stepTransform = m_Container.transform.GetChild(i);

				// Children are in grid order from UpdateGrid. The first child sets the reference
				// coordinate, and each later change of row or column coordinate adds one divider,
				// so n lines give n-1 dividers.
				if (prevPos == float.MinValue)
				{
					if (data.IsCalloutAsRows)
					{
						prevPos = stepTransform.localPosition.y;
					}
					else
					{
						prevPos = stepTransform.localPosition.x;
					}
				}
				else
				{
					if (!data.IsCalloutAsRows &&
						(stepTransform.localPosition.x != prevPos))
					{
						prevPos = stepTransform.localPosition.x;
						if (s_DividerPrefab_Vert == null)
						{
							s_DividerPrefab_Vert = (GameObject)Resources.Load("InstructionMaker/PageDesign/Ins_PageDesign_CalloutDivider_vert");
						}

						var divider = Instantiate(s_DividerPrefab_Vert);
						divider.transform.SetParent(m_GameObject_DividerContainer.transform);
						divider.transform.localScale = Vector3.one;
						UISprite sprite = divider.GetComponent<UISprite>();
						sprite.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
						// The divider is anchored to the container and sits half a margin before
						// the new column, inset by 8 pixels per scale vertically. Example with
						// scale 1, horizontal margin 10, thickness 1 and prevPos 110: left 102 and
						// right 103, a 1-pixel line.
						sprite.SetAnchor(
							m_Container.gameObject,
							0,
							(int)(prevPos - (calloutMarginInPixel.x / 2) - (data.DividerThickness + 2) * ComponentScale),
							0,
							8 * ComponentScale,
							0,
							(int)(prevPos - (calloutMarginInPixel.x / 2) - (2) * ComponentScale),
							1,
							-8 * ComponentScale);
						sprite.color = data.DividerColor;
						sprite.depth = dividerWidgetDepth;
					}
					else if (
					data.IsCalloutAsRows &&
					stepTransform.localPosition.y != prevPos)
					{
						prevPos = stepTransform.localPosition.y;
						if (s_DividerPrefab_Hori == null)
						{
							s_DividerPrefab_Hori = (GameObject)Resources.Load("InstructionMaker/PageDesign/Ins_PageDesign_CalloutDivider_hori");
						}

						var divider = Instantiate(s_DividerPrefab_Hori);
						divider.transform.SetParent(m_GameObject_DividerContainer.transform);
						divider.transform.localScale = Vector3.one;
						var sprite = divider.GetComponent<UISprite>();
						sprite.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
						// The horizontal divider sits half a vertical margin above the new row,
						// relative to the container's top, and is inset by 8 pixels per scale
						// horizontally. Example with prevPos -60, margin 10 and thickness 1:
						// bottom -53 and top -52.
						sprite.SetAnchor(
							m_Container.gameObject,
							0,
							8 * ComponentScale,
							1,
							(int)(prevPos + (calloutMarginInPixel.y / 2) + ComponentScale * 2),
							1,
							-8 * ComponentScale,
							1,
							(int)(prevPos + (calloutMarginInPixel.y / 2) + (data.DividerThickness + 2) * ComponentScale));
						sprite.color = data.DividerColor;
						sprite.depth = dividerWidgetDepth;
					}
				}
			}

			m_GameObject_DividerContainer.SetActive(true);
		}
		else
		{
			m_GameObject_DividerContainer.SetActive(false);
		}

		// refresh depth value
		GetComponent<DepthController>().Refresh();
	}

	/// <summary>
	/// Cell size is the texture size, plus one font line in height when there is more than one
	/// step. Rows mode places index i at row i/maxPerLine and column i%maxPerLine, and columns mode
	/// swaps these. Example in rows mode with 5 steps, 2 per line, 50x40 cells, margin 10 and no
	/// padding: width 2*50+10=110, and 3 rows give height 3*40+2*10=140.
	/// </summary>
	void UpdateGrid(float textureWidth, float textureHeight, float fontSize_pixel)
	{
		var data = CallOutItemMeta.ItemData;
		m_StepSize = new Vector2(textureWidth, textureHeight);
		
		if (data.GetCalloutStepsCount() > 1)
		{
			m_StepSize.y += fontSize_pixel;
		}

		UIWidget widget = m_MainWidget;

		// calculate resize bar's position then children items position.
		Vector4 calloutPaddingInPixel = data.PaddingInPixel * ComponentScale;
		Vector2 calloutMarginInPixel = data.MarginInPixel * ComponentScale;
		
		int totalChildCount = m_Container.transform.childCount;
		int curMaxPerLine = data.CalloutGridMaxPerLine;
		int maxPerLine = curMaxPerLine == 0 ? totalChildCount : curMaxPerLine;

		if (data.IsCalloutAsRows)
		{
			for (int i = 0; i < m_Container.transform.childCount; i++)
			{
				var stepWidget = m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>().GetComponent<UIWidget>();
				stepWidget.width = Mathf.CeilToInt(m_StepSize.x);
				stepWidget.height = Mathf.CeilToInt(m_StepSize.y);

				int row = i / maxPerLine;
				int column = i % maxPerLine;
				stepWidget.transform.localPosition = new Vector2(
					(m_StepSize.x + calloutMarginInPixel.x) * column,
					-(m_StepSize.y + calloutMarginInPixel.y) * row);
			}

			int numRows = Mathf.CeilToInt((float)totalChildCount / (float)maxPerLine);
			widget.width = Mathf.CeilToInt(m_StepSize.x * maxPerLine +
							calloutMarginInPixel.x * (maxPerLine - 1) +
							(calloutPaddingInPixel.x + calloutPaddingInPixel.y));
			widget.height = Mathf.CeilToInt(m_StepSize.y * numRows +
							calloutMarginInPixel.y * (numRows - 1) +
							(calloutPaddingInPixel.z + calloutPaddingInPixel.w));
		}
		else
		{
			for (int i = 0; i < m_Container.transform.childCount; i++)
			{
				var stepWidget = m_Container.transform.GetChild(i).GetComponent<Ins_PageDesign_CalloutStepItem>().GetComponent<UIWidget>();
				stepWidget.width = Mathf.CeilToInt(m_StepSize.x);
				stepWidget.height = Mathf.CeilToInt(m_StepSize.y);

				int row = i % maxPerLine;
				int column = i / maxPerLine;
				stepWidget.transform.localPosition = new Vector2(
					(m_StepSize.x + calloutMarginInPixel.x) * column,
					-(m_StepSize.y + calloutMarginInPixel.y) * row);
			}

			int numColumns = Mathf.CeilToInt((float)totalChildCount / (float)maxPerLine);
			widget.width = Mathf.CeilToInt(m_StepSize.x * numColumns +
							calloutMarginInPixel.x * (numColumns - 1) +
							(calloutPaddingInPixel.x + calloutPaddingInPixel.y));
			widget.height = Mathf.CeilToInt(m_StepSize.y * maxPerLine +
							calloutMarginInPixel.y * (maxPerLine - 1) +
							(calloutPaddingInPixel.z + calloutPaddingInPixel.w));
		}

		// The container is inset from the main widget by the padding through its anchor offsets.
		UIWidget containerWidget = m_Container.GetComponent<UIWidget>();
		containerWidget.leftAnchor.absolute = (int)calloutPaddingInPixel.x;
		containerWidget.rightAnchor.absolute = -(int)calloutPaddingInPixel.y;
		containerWidget.bottomAnchor.absolute = (int)calloutPaddingInPixel.z;
		containerWidget.topAnchor.absolute = -(int)calloutPaddingInPixel.w;

		// 처음 만들어 지는 콜아웃인 경우 처리
		// 다른 콜아웃에 겹쳐서 추가되도록 유도함
		if ( Vertex.FastApproximately(data.CalloutRect.width, 0, 0.001f) )
		{
			widget.transform.localPosition = Vector3.zero;
			data.CalloutRect = CalculateSlotRect();
		}
		else
        {
			// Otherwise the stored slot-relative position is converted back into a local position.
			widget.transform.localPosition = ParentStepItem.ParentSlot.GetComponentLocalPosition(widget, data.CalloutRect.position);
		}
	}

	/// <summary>
	/// The overlay shows on hover or selection, and the resize bars show only when selected. When
	/// neither applies, only the overlay is switched off.
	/// </summary>
	void UpdateSelectionState()
	{
		IsNeedUpdateSelectionState = false;
		if (IsSelected || IsHover)
		{
			m_GameObject_OverlayPanel.SetActive(true);
			m_GameObject_ResizeBars.SetActive(IsSelected);
		}
		else
		{
			m_GameObject_OverlayPanel.SetActive(false);
		}
	}

	/// <summary>
	/// At most one of the three update paths runs per frame, in priority order. UpdateAll also
	/// performs the other two, while UpdateStyle leaves a pending selection update for a later
	/// frame. Depth is handled separately.
	/// </summary>
	void Update()
	{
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

		if(IsNeedUpdateDepth)
        {
			IsNeedUpdateDepth = false;
			GetComponent<DepthController>().Depth = CallOutItemMeta.ItemData.Depth;
			GetComponent<DepthController>().RecalculateDepth();
        }
	}

	/// <summary>
	/// This writes the data only and sets no dirty flag, so the displayed depth follows once the
	/// meta raises its depth event.
	/// </summary>
	public int Depth { set => CallOutItemMeta.ItemData.Depth = value; }
}
