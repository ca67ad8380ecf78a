/*
 * Handles dragging the current selection out of the step editor's part list, using NGUI touch
 * events. OnPress records the touch and arms a drag only while a brick is being pointed at.
 * OnDragStart, given a nonempty selection, spawns a clone of DraggablePrefab, hands the touch to
 * the clone and runs its setup directly. The clone then follows drag deltas and remembers the
 * hovered drop target: a step card, a part item or the part-list area. On drag end it applies the
 * drop for that target and destroys itself. Every NGUI callback returns early unless
 * UICamera.currentTouchID is -1, NGUI's left mouse button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Script.InstructionMaker.StepEditor;

public class Ins_UIDragDropItem_StepEditor_PartList : MonoBehaviour
{
	public GameObject DraggablePrefab;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Transform mParent;
	[System.NonSerialized] protected Collider mCollider;
	[System.NonSerialized] protected UIButton mButton;
	[System.NonSerialized] protected UIRoot mRoot;
	[System.NonSerialized] protected UIGrid mGrid;
	[System.NonSerialized] protected UITable mTable;
	[System.NonSerialized] protected UIDragScrollView mDragScrollView;
	[System.NonSerialized] protected bool mPressed;
	[System.NonSerialized] protected bool mDragging;
	[System.NonSerialized] protected UICamera.MouseOrTouch mTouch;

	private bool m_isClone;
	/// <summary>
	/// Last drop target recorded while moving; read on release and cleared by resetTouchedTarget.
	/// </summary>
	private Transform m_touched_Tr;
	protected Ins_StepEditor_SubModelItemMeta m_parentModelMeta;
	/// <summary>
	/// True only between a press made while a brick is pointed at and the release; OnDragStart
	/// requires it.
	/// </summary>
	private bool isReadyToDragStart;
	protected Vector2 m_lastTouchedItemPosition = Vector2.zero;

	/// <summary>
	/// True when the drop would insert the selection beside a part, as a reorder, rather than move
	/// it into that part's submodel.
	/// </summary>
	private bool IsDraggingForReorder { get; set; }

	protected virtual void OnDragDropStart()
	{
		if (UICamera.currentTouchID != -1) return;

		if (mDragScrollView != null)
			mDragScrollView.enabled = false;

		if (mButton != null)
			mButton.isEnabled = false;
		else if (mCollider != null)
			mCollider.enabled = false;

		// Parent, root, grid and table are captured before reparenting, because the lookups must
		// start from the original parent.
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		// Moving the clone under the drag-drop root lets it leave its list. The local z is then
		// zeroed so it stays on the UI plane.
		if (UIDragDropRoot.root != null)
			mTrans.parent = NGUITools.FindInParents<UIDragDropRoot>(mParent).transform;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;

		TweenPosition tween = GetComponent<TweenPosition>();
		if (tween != null) tween.enabled = false;

		SpringPosition spring = GetComponent<SpringPosition>();
		if (spring != null) spring.enabled = false;

		NGUITools.MarkParentAsChanged(gameObject);

		// Flags the grid or table the item came from so that it lays out again.
		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;

		m_isClone = true;
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		if (UICamera.currentTouchID != -1) return;

		// delta arrives already scaled by the root's pixelSizeAdjustment in OnDrag.
		mTrans.localPosition += (Vector3)delta;

		GameObject touchedObject = UICamera.currentTouch.current;
		// While the pointer is over the clone itself, the previous highlight and target are kept.
		if (touchedObject == gameObject) return;
		if (touchedObject == null)
		{
			// ClearHighlight leaves m_touched_Tr unchanged, so the last recorded target still
			// applies if the button is released here.
			ClearHighlight();
			return;
		}

		if (touchedObject.TryGetComponent<Ins_StepEditor_StepCardItem>(out var stepCardItem))
		{
			Vector2 position = stepCardItem.transform.position;
			// A step card without step meta changes neither the highlight nor the target.
			if (stepCardItem.StepItemMeta == null) return;
			Ins_StepEditor.Current.ShowBoxHighlight(position, stepCardItem.GetComponent<UIWidget>().localSize);
			m_touched_Tr = touchedObject.transform;
			return;
		}

		if (touchedObject.TryGetComponent<Ins_StepEditor_PartItem>(out var partItem))
		{
			HandleDragDropMoveOnPartItem(touchedObject, partItem);
			return;
		}

		// The part-list area only counts as a target while the sort preference allows reordering.
		if (touchedObject.TryGetComponent<Ins_StepEditor_Viewport_PartListBoxSelect>(out var partListBoxSelect) && IsValidSortByModeForReorder())
		{
			HandleDragDropMoveOnPartListBoxSelect(touchedObject, partListBoxSelect);
			return;
		}

		ClearHighlight();
	}

	private void ClearHighlight()
	{
		// Resets the editor's current step to the step of the first selected brick before hiding
		// the highlight.
		if (SelectionManager.Instance.SelectingCount > 0)
			Ins_StepEditor.Current.CurrentStep = SelectionManager.Instance.SelectingList[0].ParentStep;
		Ins_StepEditor.Current.HideHighlight();
	}

	private void HandleDragDropMoveOnPartItem(GameObject touchedObject, Ins_StepEditor_PartItem partItem)
	{
		// The pointer counts as inside the part only between 12 local units from the left edge and
		// 12 from the right. For a width of 100, a pointer at local x 50 on a valid target means a
		// move into the submodel, while x 5 or 95 means a reorder.
		int margin = 12;
		Vector2 position = partItem.transform.position;
		UIWidget widget = partItem.GetComponent<UIWidget>();
		Vector2 size = widget.localSize;
		float leftBound = partItem.transform.TransformPoint(new Vector3(margin, 0f, 0f)).x;
		float rightBound = partItem.transform.TransformPoint(new Vector3(size.x - margin, 0f, 0f)).x;

		IsDraggingForReorder = !IsValidPartItemForDrop(partItem)
			|| !(UICamera.lastWorldPosition.x > leftBound)
			|| !(UICamera.lastWorldPosition.x < rightBound);

		Vector2 highlightSize;
		if (IsDraggingForReorder)
		{
			Vector3 center = widget.worldCenter;
			// For a reorder the highlight becomes a 2-unit-wide bar at the item's left edge. It
			// moves to the right edge when the pointer is past the widget's center.
			if (UICamera.lastWorldPosition.x > center.x)
				position.x = partItem.transform.TransformPoint((Vector3)size).x;
			highlightSize = partItem.GetComponent<UIWidget>().localSize;
			highlightSize.x = 2f;
		}
		else
		{
			highlightSize = partItem.GetComponent<UIWidget>().localSize;
		}

		// The reorder bar is hidden in other sort modes, but the target is still recorded so that
		// the release can show the informing dialog.
		if (!IsDraggingForReorder || IsValidSortByModeForReorder())
			Ins_StepEditor.Current.ShowBoxHighlight(position, highlightSize);

		m_touched_Tr = touchedObject.transform;
	}

	private void HandleDragDropMoveOnPartListBoxSelect(GameObject touchedObject, Ins_StepEditor_Viewport_PartListBoxSelect partListBoxSelect)
	{
		IsDraggingForReorder = true;
		// Over the part-list area the drop is always a reorder next to the nearest item in the
		// pointed row; with no such item the highlight is cleared.
		Ins_StepEditor_PartItem nearestItem = partListBoxSelect.GetNearestPartItemFromMousePointingRowForReorder();
		if (nearestItem != null)
		{
			UIWidget widget = nearestItem.GetComponent<UIWidget>();
			Vector3 center = widget.worldCenter;
			Vector2 position = nearestItem.transform.position;
			Vector2 size = widget.localSize;
			if (UICamera.lastWorldPosition.x > center.x)
				position.x = nearestItem.transform.TransformPoint((Vector3)size).x;
			Vector2 highlightSize = nearestItem.GetComponent<UIWidget>().localSize;
			highlightSize.x = 2f;
			Ins_StepEditor.Current.ShowBoxHighlight(position, highlightSize);
			m_touched_Tr = touchedObject.transform;
			return;
		}

		ClearHighlight();
	}

	/// <summary>
	/// A drop into a part is valid only when the part has meta, is not itself selected, and belongs
	/// to a user-level submodel. The submodel service must also accept moving the current selection
	/// into it.
	/// </summary>
	private bool IsValidPartItemForDrop(Ins_StepEditor_PartItem item)
	{
		Ins_StepEditor_PartItemMeta meta = item.PartItemMeta;
		if (meta != null)
		{
			LDrawPart part = meta.Part;
			if (part != null && !part.IsSelected)
			{
				LDrawModel model = part.Model;
				if (model != null && model.IsUserLevelSubModel)
					return Services.SubmodelService.Instance.CanMovePartsIntoSubmodel(SelectionManager.Instance.SelectingList, part);
			}
		}
		return false;
	}

	private bool IsValidSortByModeForReorder()
	{
		// Reordering is allowed only when the step editor part-list sort preference is 0.
		return Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy == 0;
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		if (UICamera.currentTouchID != -1) return;
		// Only the clone has mDragging set, by StartDragging, so only the clone performs the drop.
		if (!mDragging) return;

		SelectionManager.Instance.IsOnDraggingBrick = false;

		if (m_touched_Tr != null)
		{
			if (m_touched_Tr.TryGetComponent<Ins_StepEditor_StepCardItem>(out var stepCardItem) && stepCardItem.StepItemMeta != null)
			{
				// Dropping on a step card moves the selected bricks into that card's step and
				// marks the current step modified.
				Ins_StepEditor_StepCardList.Current.MoveSelectedBricks(stepCardItem.StepItemMeta.Step, null);
				Ins_StepEditor.Current.NotifyCurrentStepModified();
			}
			else if (m_touched_Tr.TryGetComponent<Ins_StepEditor_PartItem>(out var partItem))
			{
				// A reorder under a different sort mode shows the informing dialog instead of
				// moving anything.
				if (IsDraggingForReorder && !IsValidSortByModeForReorder())
					Ins_StepEditor_StepCardList.Current.TryToShowInformingDialogForReorder();
				else if (IsDraggingForReorder)
					HandleDropForReorder(partItem);
				else
					Ins_StepEditor.Current.MoveSelectedPartsIntoSubmodel(partItem.PartItemMeta.Part);
			}
			else if (m_touched_Tr.TryGetComponent<Ins_StepEditor_Viewport_PartListBoxSelect>(out var partListBoxSelect))
			{
				Ins_StepEditor_PartItem nearestItem = partListBoxSelect.GetNearestPartItemFromMousePointingRowForReorder();
				if (nearestItem != null)
					HandleDropForReorder(nearestItem);
			}
		}

		// Cleanup and destruction run on every release, even when there was no target.
		resetTouchedTarget();
		NGUITools.Destroy(gameObject);
	}

	/// <summary>
	/// Left of the part's center, the selection is placed before the part. Right of it, the next
	/// primitive in the step is passed instead. If the part is last, null is passed. Because of the
	/// "as" cast, a next primitive that is not an LDrawPart, such as a comment, is also passed as
	/// null.
	/// </summary>
	private void HandleDropForReorder(Ins_StepEditor_PartItem partItem)
	{
		LDrawPart part = partItem.PartItemMeta.Part;
		LDrawStep step = part.ParentStep;
		Vector2 size = partItem.GetComponent<UIWidget>().localSize;
		Vector3 center = partItem.transform.TransformPoint((Vector3)(size / 2f));

		if (UICamera.lastWorldPosition.x > center.x)
		{
			List<LDrawPrimitive> primitives = step.SubPrimitives;
			if ((object)primitives.Last() == part)
			{
				Ins_StepEditor_StepCardList.Current.MoveSelectedBricks(step, null);
				return;
			}
			// index + 1 is in range because the last-primitive case has already returned.
			int index = primitives.IndexOf(part);
			LDrawPrimitive next = primitives[index + 1];
			Ins_StepEditor_StepCardList.Current.MoveSelectedBricks(step, next as LDrawPart);
			return;
		}

		Ins_StepEditor_StepCardList.Current.MoveSelectedBricks(step, part);
	}

	protected virtual void OnDragDropEnd()
	{
		if (UICamera.currentTouchID != -1) return;
		Debug.Log(UICamera.currentTouch);
	}

	/// <summary>
	/// Waits until the end of the frame before re-enabling scrolling, so the current frame's drag
	/// does not scroll the list.
	/// </summary>
	protected IEnumerator EnableDragScrollView()
	{
		yield return new WaitForEndOfFrame();
		if (mDragScrollView != null)
			mDragScrollView.enabled = true;
	}

	protected void resetTouchedTarget()
	{
		m_touched_Tr = null;
		m_lastTouchedItemPosition = Vector2.zero;
		Ins_StepEditor.Current.HideHighlight();
		Ins_StepEditor_StepCardList.Current.CheckAutoScrollMove(0f, true);
	}

	private void OnAutoScrollMove(float delta)
	{
		Debug.Log("OnAutoScrollMove");
		Vector3 pos = mTrans.localPosition;
		pos.y += delta;
		mTrans.localPosition = pos;
	}

	/// <summary>
	/// Also called directly on the clone by StartDragging. The collider is taken from this object
	/// or, failing that, from a child.
	/// </summary>
	protected virtual void Awake()
	{
		mTrans = transform;
		mCollider = gameObject.GetComponent<Collider>();
		if (mCollider == null)
			mCollider = gameObject.GetComponentInChildren<Collider>();
	}

	protected virtual void OnEnable() { }

	protected virtual void OnDisable() { }

	protected virtual void Start()
	{
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	private void OnDestroy() { }

	/// <summary>
	/// A release clears the stored touch only if it is the same touch that started the press.
	/// </summary>
	public virtual void OnPress(bool isPressed)
	{
		if (UICamera.currentTouchID != -1) return;

		if (isPressed)
		{
			if (!mPressed)
			{
				mTouch = UICamera.currentTouch;
				mPressed = true;
			}
			if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null)
				isReadyToDragStart = true;
		}
		else
		{
			if (mPressed && mTouch == UICamera.currentTouch)
			{
				mPressed = false;
				mTouch = null;
			}
			isReadyToDragStart = false;
		}
	}

	public virtual void OnDragStart()
	{
		if (UICamera.currentTouchID != -1) return;
		if (!enabled || mTouch != UICamera.currentTouch) return;
		// Dragging needs a nonempty selection and a press that was armed by a pointed brick.
		if (SelectionManager.Instance.SelectingCount == 0 || !isReadyToDragStart) return;

		StartDragging();
	}

	public virtual void OnDrag(Vector2 delta)
	{
		if (UICamera.currentTouchID != -1) return;
		if (!mDragging) return;

		// mRoot is set in OnDragDropStart; multiplying by pixelSizeAdjustment converts screen
		// pixels into UI units.
		OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
	}

	public virtual void OnDragEnd()
	{
		if (UICamera.currentTouchID != -1) return;
		if (!mDragging) return;

		StopDragging();
	}

	/// <summary>
	/// The original item stays in the list. The clone is placed at the mouse position under the
	/// "PanelForOverlay" object, and the touch's current, pressed, dragged and last fields are
	/// pointed at the clone so that NGUI sends it the remaining drag events.
	/// </summary>
	public virtual void StartDragging()
	{
		if (mDragging) return;

		mPressed = false;

		GameObject clone = Instantiate(DraggablePrefab);
		clone.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		clone.transform.position = UICamera.current.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
		clone.transform.localRotation = transform.localRotation;
		clone.transform.localScale = transform.localScale;

		if (mTouch != null)
		{
			mTouch.current = clone;
			mTouch.pressed = clone;
			mTouch.dragged = clone;
			mTouch.last = clone;
		}

		Ins_UIDragDropItem_StepEditor_PartList item = clone.GetComponent<Ins_UIDragDropItem_StepEditor_PartList>();
		item.mTouch = mTouch;
		item.mPressed = true;
		item.mDragging = true;
		// Start has not run yet on a fresh instance, so it is called here so that mButton and
		// mDragScrollView are set before OnDragDropStart reads them.
		item.Awake();
		item.Start();
		item.OnDragDropStart();

		if (UICamera.currentTouch == null)
			UICamera.currentTouch = mTouch;

		// The original drops the touch. Its mDragging stays false, so its own drag callbacks
		// return early.
		mTouch = null;
	}

	public void StopDragging()
	{
		// Passes its own object as the surface argument, which OnDragDropRelease does not read.
		OnDragDropRelease(gameObject);
	}
}
