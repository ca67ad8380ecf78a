/*
 * Keeps the OS mouse pointer in step with the editor's tool mode, selection mode, brick dragging
 * and UI hover. UpdateState works out a MouseState, and the CursorState setter raises a redraw
 * flag only when the value changes. Update then applies the matching texture and hotspot once per
 * frame. Outside the viewport, which counts as entered while any subscriber is registered, most
 * states fall back to None, so the plain arrow is shown. Config, selection and hover events
 * registered in Start all go back through UpdateState.
 */
using System.Collections.Generic;
using Studio.Application.RuntimeInfo.DataTypes;
using UnityEngine;
using Zenject;

public class MouseCursorManager : MonoBehaviour, Studio.UI.Handler.ICursorHandler<MouseCursorManager.MouseState>
{
	/// <summary>
	/// Normal doubles as a request to work out the state in UpdateState, so it can only result from
	/// Select mode with the Default selection mode, never from being passed in.
	/// </summary>
	public enum MouseState
	{
		None,
		Normal,
		Link,
		SelectByColor,
		SelectByType,
		SelectByTypeColor,
		SelectByConnected,
		SelectAndRotate,
		DraggingBrick,
		RotatingBrick,
		PaintBucket,
		EyeDropper,
		MoveTool,
		HingeTool,
		CloneTool,
		HideTool,
		RulerTool,
		ConnectTool,
		FlexibleElementTool,
		Camera_Pan,
		Camera_Rotate,
		Resize_Horizontal,
		Resize_Vertical,
		Resize_DiagonalLeftTop,
		Resize_DiagonalRightTop,
		Tutorial_NotAllowed,
		DraggingComponent,
		TextEdit,
		Hand_Default,
		Hand_Grab,

		// Names the page design view uses for the two hand cursors while panning.
		Openhand = Hand_Default,
		Closedhand = Hand_Grab,
	}

	#region Instance Field Define
	/// <summary>
	/// Static handle to the last instance that ran Init or Start, for callers without an injected
	/// reference.
	/// </summary>
	public static MouseCursorManager Current;

	private Preferences _preferences;
	private SelectionManager _selectionManager;
	private StudioMode _studioMode;
	/// <summary>
	/// Set when the state or a hovered link label changes, and cleared by Update after it applies
	/// the pointer, so repeated changes within one frame cost a single Cursor.SetCursor call.
	/// </summary>
	private bool _isNeedUpdateCursor;
	/// <summary>
	/// True while at least one subscriber is registered; when false, UpdateState keeps only
	/// UI-specific states such as links, resize handles and text edit.
	/// </summary>
	private bool IsInViewportArea => _dedicatedCursorSubscriberSet.Count > 0;

	/// <summary>
	/// Pointer textures assigned in the inspector; UpdateCursor pairs each with a hotspot, except
	/// cursorForSnapTool, which is used for ConnectTool.
	/// </summary>
	public Texture2D cursorByColor;
	public Texture2D cursorByConnected;
	public Texture2D cursorByDefaultCursor;
	public Texture2D cursorByDefaultSelect;
	public Texture2D cursorByType;
	public Texture2D cursorByTypeColor;
	public Texture2D cursorSelectAndRotate;
	public Texture2D cursorForCameraPan;
	public Texture2D cursorForCloneTool;
	public Texture2D cursorForDraggingBrick;
	public Texture2D cursorForEyeDropper;
	public Texture2D cursorForFlexibleElementTool;
	public Texture2D cursorForHandDefault;
	public Texture2D cursorForHandGrab;
	public Texture2D cursorForHideTool;
	public Texture2D cursorForLink;
	public Texture2D cursorForMoveTool;
	public Texture2D cursorForHingeTool;
	public Texture2D cursorForPaintBucket;
	public Texture2D cursorForResize_DiagonalLeftTop;
	public Texture2D cursorForResize_DiagonalRightTop;
	public Texture2D cursorForResize_Horizontal;
	public Texture2D cursorForResize_Vertical;
	public Texture2D cursorForRotationBrick;
	public Texture2D cursorForRulerTool;
	public Texture2D cursorForSnapTool;
	public Texture2D cursorForTextEdit;
	public Texture2D cursorForTutorial_NotAllowed;
	
	/// <summary>
	/// A set, so repeated subscriptions by the same object count once, and a single unsubscribe
	/// removes it.
	/// </summary>
	private readonly HashSet<object> _dedicatedCursorSubscriberSet = new HashSet<object>();

	private MouseState _cursorState = MouseState.Normal;
	public MouseState CursorState
	{
		get => _cursorState;
		// Writing the current value again is a no-op, so it neither queues a redraw nor reapplies
		// the texture.
		private set
		{
			if (_cursorState == value) return;
			
			_cursorState = value;
			_isNeedUpdateCursor = true;
		}
	}
	#endregion

	/// <summary>
	/// Runs at injection, before Start, so the collaborators are in place before Start registers
	/// events.
	/// </summary>
	[Inject]
	public void Init(Preferences preferences, SelectionManager selectionManager, StudioMode studioMode)
	{
		_preferences = preferences;
		_selectionManager = selectionManager;
		_studioMode = studioMode;

		Current = this;
	}

	// 이벤트 시스템(Raycast 기반)의 경우 별도로 처리해주지 않고 뷰포트 레이캐스팅상 시스템의 이벤트 감지에 대한 커서 갱신이 필요한 경우 사용하도록한다.
	// 예) ESC 키를 눌러 입력 필드에 있던게 강제로 해제되는 경우
	public void SubscribeToUseDedicatedCursor(bool isSubscription, object subscriber)
	{
		// Removing an object that was never added changes nothing, but the state is still
		// recomputed.
		if (isSubscription)
			_dedicatedCursorSubscriberSet.Add(subscriber);
		else
			_dedicatedCursorSubscriberSet.Remove(subscriber);
		
		UpdateState();
	}

	/// <summary>
	/// Any state other than Normal is taken as given; Normal means work it out from dragging, tool
	/// mode and selection mode, in that order of priority.
	/// </summary>
	public void UpdateState(MouseState state = MouseState.Normal)
	{
		if (state == MouseState.Normal)
		{
			// Brick dragging outranks the active tool, so every tool shows the drag pointer while
			// a brick is held.
			if (_selectionManager.IsOnDraggingBrick)
				CursorState = MouseState.DraggingBrick;
			else
			{
				// A tool mode with no case here leaves CursorState as it was.
				switch (_preferences.BelleMexConfig.ToolMode)
				{
					case ToolModeT.Hinge:
						CursorState = MouseState.HingeTool;
						break;

					case ToolModeT.Move:
						CursorState = MouseState.MoveTool;
						break;

					case ToolModeT.Clone:
						CursorState = MouseState.CloneTool;
						break;

					case ToolModeT.Hide:
						CursorState = MouseState.HideTool;
						break;

					case ToolModeT.ConnectTool:
						CursorState = MouseState.ConnectTool;
						break;

					case ToolModeT.FlexibleElementTool:
						CursorState = MouseState.FlexibleElementTool;
						break;
					
					case ToolModeT.EyeDropper:
						CursorState = MouseState.EyeDropper;
						break;

					case ToolModeT.PaintBucket:
						CursorState = MouseState.PaintBucket;
						break;

					case ToolModeT.Ruler:
						CursorState = MouseState.RulerTool;
						break;

					case ToolModeT.Hand:
						// Reads UICamera's drag flag at the moment of the call, so the grab hand
						// only appears if something calls UpdateState again once dragging starts,
						// for example the hover handler.
						CursorState = UICamera.isDragging ? MouseState.Hand_Grab : MouseState.Hand_Default;
						break;

					case ToolModeT.Select:
						// Build mode reads SelectionMode, and every other studio mode reads
						// Ins_SelectionMode; a selection mode without a case leaves the state
						// unchanged.
						var selectionModeType = _studioMode == StudioMode.Build ? _preferences.BelleMexConfig.SelectionMode : _preferences.BelleMexConfig.Ins_SelectionMode;
						switch (selectionModeType)
						{
							case SelectionModeType.Default:
								CursorState = MouseState.Normal;
								break;

							case SelectionModeType.Color:
								CursorState = MouseState.SelectByColor;
								break;

							case SelectionModeType.ColorNType:
								CursorState = MouseState.SelectByTypeColor;
								break;

							case SelectionModeType.Connected:
								CursorState = MouseState.SelectByConnected;
								break;

							case SelectionModeType.Type:
								CursorState = MouseState.SelectByType;
								break;

							case SelectionModeType.Rotate:
								CursorState = MouseState.SelectAndRotate;
								break;
						}

						break;
				}
			}
		}
		else
		{
			CursorState = state;
		}

		// This runs after the state is chosen. For example, with the Move tool and no subscribers,
		// MoveTool is set and then replaced by None in the same call, so no redraw for MoveTool is
		// queued.
		if (!IsInViewportArea)
		{
			// The listed states belong to UI elements outside the viewport, so they keep their
			// pointer there; every other state becomes None.
			switch (CursorState)
			{
				case MouseState.Link:
				case MouseState.Resize_Horizontal:
				case MouseState.Resize_Vertical:
				case MouseState.Resize_DiagonalLeftTop:
				case MouseState.Resize_DiagonalRightTop:
				case MouseState.Tutorial_NotAllowed:
				case MouseState.DraggingComponent:
				case MouseState.TextEdit:
					break;
				default:
				{
					CursorState = MouseState.None;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Passing Normal here works the same as SetDefaultCursor.
	/// </summary>
	public void SetCursor(MouseState cursor)
	{
		UpdateState(cursor);
	}

	public void SetDefaultCursor()
	{
		UpdateState();
	}

	#region Private Method

	/// <summary>
	/// The hovered-label check runs before the state switch, so a link label under the pointer
	/// shows the link cursor whatever the current state is.
	/// </summary>
	void UpdateCursor()
	{
		//Hover UI Icon의 경우에는 특별하게 다뤄야함.
		if (UICamera.hoveredObject != null && UICamera.hoveredObject.GetComponent<UILabel>() != null &&
			UICamera.hoveredObject.GetComponent<UILabel>().mIsALink)
			Cursor.SetCursor(cursorForLink, new Vector2(11, 6), CursorMode.Auto);
		else
		{
			switch (CursorState)
			{
				case MouseState.None:
					// Hotspots are pixel offsets from the texture's top-left corner; (4, 1) sets
					// the click point near an arrow tip, and (15, 15) sets it near the center of
					// the resize and pan images.
					Cursor.SetCursor(cursorByDefaultCursor, new Vector2(4, 1), CursorMode.Auto);
					break;
				case MouseState.Link:
					Cursor.SetCursor(cursorForLink, new Vector2(11, 6), CursorMode.Auto);
					break;

				case MouseState.Normal:
					Cursor.SetCursor(cursorByDefaultSelect, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.SelectByColor:
					Cursor.SetCursor(cursorByColor, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.SelectByTypeColor:
					Cursor.SetCursor(cursorByTypeColor, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.SelectByConnected:
					Cursor.SetCursor(cursorByConnected, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.SelectByType:
					Cursor.SetCursor(cursorByType, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.SelectAndRotate:
					Cursor.SetCursor(cursorSelectAndRotate, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.TextEdit:
					Cursor.SetCursor(cursorForTextEdit, new Vector2(15, 15), CursorMode.Auto);
					break;

				case MouseState.RotatingBrick:
					Cursor.SetCursor(cursorForRotationBrick, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.DraggingBrick:
					Cursor.SetCursor(cursorForDraggingBrick, new Vector2(8, 8), CursorMode.Auto);
					break;

				case MouseState.PaintBucket:
					Cursor.SetCursor(cursorForPaintBucket, new Vector2(8, 8), CursorMode.Auto);
					break;

				case MouseState.EyeDropper:
					Cursor.SetCursor(cursorForEyeDropper, new Vector2(7, 23), CursorMode.Auto);
					break;

				case MouseState.MoveTool:
					Cursor.SetCursor(cursorForMoveTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.HingeTool:
					Cursor.SetCursor(cursorForHingeTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.CloneTool:
					Cursor.SetCursor(cursorForCloneTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.HideTool:
					Cursor.SetCursor(cursorForHideTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.RulerTool:
					Cursor.SetCursor(cursorForRulerTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.ConnectTool:
					Cursor.SetCursor(cursorForSnapTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				case MouseState.FlexibleElementTool:
					Cursor.SetCursor(cursorForFlexibleElementTool, new Vector2(4, 1), CursorMode.Auto);
					break;

				// Dragging a component reuses the camera-pan image and hotspot.
				case MouseState.Camera_Pan:
				case MouseState.DraggingComponent:
					Cursor.SetCursor(cursorForCameraPan, new Vector2(15, 15), CursorMode.Auto);
					break;

				// 리사이즈 모드에 대한 커서
				case MouseState.Resize_Horizontal:
					Cursor.SetCursor(cursorForResize_Horizontal, new Vector2(15, 15), CursorMode.Auto);
					break;
				case MouseState.Resize_Vertical:
					Cursor.SetCursor(cursorForResize_Vertical, new Vector2(15, 15), CursorMode.Auto);
					break;
				case MouseState.Resize_DiagonalLeftTop:
					Cursor.SetCursor(cursorForResize_DiagonalLeftTop, new Vector2(15, 15), CursorMode.Auto);
					break;
				case MouseState.Resize_DiagonalRightTop:
					Cursor.SetCursor(cursorForResize_DiagonalRightTop, new Vector2(15, 15), CursorMode.Auto);
					break;
				
				case MouseState.Tutorial_NotAllowed:
					Cursor.SetCursor(cursorForTutorial_NotAllowed, new Vector2(4, 1), CursorMode.Auto);
					break;
				
				case MouseState.Hand_Default:
					Cursor.SetCursor(cursorForHandDefault, new Vector2(14, 10), CursorMode.Auto);
					break;
					
				case MouseState.Hand_Grab:
					Cursor.SetCursor(cursorForHandGrab, new Vector2(14, 10), CursorMode.Auto);
					break;
			}
		}
	}
	#endregion

	#region UIEvent
	/// <summary>
	/// The new mode is not used, because UpdateState reads the tool mode from the config again.
	/// </summary>
	void HandleToolModeChanged(ToolModeT changedToolMode)
	{
		UpdateState();
	}

	void HandleSelectionModeChanged()
	{
		UpdateState();
	}

	void HandleDraggingStateChanged()
	{
		UpdateState();
	}

	void HandleOnOver(GameObject obj, bool isOver)
	{
		// A link label's pointer is picked in UpdateCursor, not by the state, so entering or
		// leaving one queues a redraw even when the state stays the same.
		var label = obj != null ? obj.GetComponent<UILabel>() : null;
		if (label != null && label.mIsALink)
			_isNeedUpdateCursor = true;
		UpdateState();
	}

	#endregion

	#region Cycle Method
	/// <summary>
	/// Called only from Start, after injection has filled _selectionManager and _preferences, which
	/// it dereferences.
	/// </summary>
	void initEventHandler()
	{
		EventDelegate.Add(_selectionManager.onChangeDraggingState, HandleDraggingStateChanged);
		_preferences.BelleMexConfig.onChangedSelectionMode += HandleSelectionModeChanged;
		_preferences.BelleMexConfig.onChangedInsSelectionMode += HandleSelectionModeChanged;
		_preferences.BelleMexConfig.onChangedToolMode += HandleToolModeChanged;
		UICamera.onHover += HandleOnOver;
	}

	/// <summary>
	/// Mirrors initEventHandler handler for handler, so none of these sources keeps calling into a
	/// destroyed instance.
	/// </summary>
	void OnDestroy()
	{
		EventDelegate.Remove(_selectionManager.onChangeDraggingState, HandleDraggingStateChanged);
		_preferences.BelleMexConfig.onChangedSelectionMode -= HandleSelectionModeChanged;
		_preferences.BelleMexConfig.onChangedInsSelectionMode -= HandleSelectionModeChanged;
		_preferences.BelleMexConfig.onChangedToolMode -= HandleToolModeChanged;
		UICamera.onHover -= HandleOnOver;
	}
	
	/// <summary>
	/// Runs UpdateState once so the pointer matches the current config before any event fires.
	/// </summary>
	void Start()
	{
		Current = this;
		initEventHandler();
		UpdateState();
	}

	/// <summary>
	/// A dirty flag read once per frame, so the pointer changes on the next frame, not at the
	/// moment UpdateState is called.
	/// </summary>
	private void Update()
	{
		if (_isNeedUpdateCursor)
		{
			_isNeedUpdateCursor = false;
			UpdateCursor();
		}
	}
	
	#endregion

	/// <summary>
	/// Chooses the resize pointer from where the handle sits relative to the center, given as
	/// offset.
	/// </summary>
	public static MouseState GetResizeMouseState(Vector2 offset, bool isSideHandle)
	{
		if (isSideHandle)
		{
			// Ties go to vertical. For example, (3, -1) gives Resize_Horizontal, and (2, 2) gives
			// Resize_Vertical.
			return Mathf.Abs(offset.x) > Mathf.Abs(offset.y) ? MouseState.Resize_Horizontal : MouseState.Resize_Vertical;
		}
		else
		{
			// A positive product means both signs are the same, so (2, 2) or (-2, -2) gives
			// DiagonalRightTop; (-2, 2), or any offset with a zero component, gives
			// DiagonalLeftTop.
			return offset.x * offset.y > 0f ? MouseState.Resize_DiagonalRightTop : MouseState.Resize_DiagonalLeftTop;
		}
	}

	#region UI_Control
	/// <summary>
	/// Sets only _selectionManager, the same field the other Init assigns.
	/// </summary>
	[Inject]
	public void Init(SelectionManager selectionManager)
	{
		_selectionManager = selectionManager;
	}
	#endregion
}
