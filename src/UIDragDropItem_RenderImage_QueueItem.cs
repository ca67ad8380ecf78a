using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drag-to-reorder handler for render queue rows. Dragging clones the row into an overlay panel,
/// moves the clone, highlights the drop spot and destroys the clone on release or Escape.
/// </summary>
public class UIDragDropItem_RenderImage_QueueItem : MonoBehaviour
{
	[System.NonSerialized]protected Transform mTrans;
    [System.NonSerialized]protected Transform mParent;
    [System.NonSerialized]protected Collider mCollider;
    [System.NonSerialized]protected UIButton mButton;
    [System.NonSerialized]protected UIRoot mRoot;
    [System.NonSerialized]protected UIGrid mGrid;
    [System.NonSerialized]protected UITable mTable;
    [System.NonSerialized]protected UIDragScrollView mDragScrollView;
    [System.NonSerialized]protected bool mPressed = false;
    [System.NonSerialized]protected bool mDragging = false;
    [System.NonSerialized]protected UICamera.MouseOrTouch mTouch = null;

    private RenderImage_QueueItem m_touchedItem = null;
    protected float m_lastTouchedItemPositionY = 0f;

    Transform mParentOrig;

	protected virtual void Awake ()
	{
		mTrans = transform;
		mCollider = gameObject.GetComponent<Collider>();
		if (mCollider == null)
		{
			mCollider = gameObject.GetComponentInChildren<Collider>();
		}
	}

	protected virtual void OnEnable () {}
	protected virtual void OnDisable () {}

	protected virtual void Start ()
	{
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
		UICamera.onKey += OnKey;
	}

	void OnDestroy()
	{
		mDragging = false;
		UICamera.onKey -= OnKey;
	}

	/// <summary>
	/// Press event, sent by UICamera's OnPress function (attached to the camera).
	/// </summary>
	public virtual void OnPress (bool isPressed)
	{
        // Only touch ID -1 is handled; every other pointer is ignored here and in each drag
        // handler below.
        if (UICamera.currentTouchID != -1)
            return;

        if (isPressed)
        {
            // The first press keeps its touch, so later presses on other touches cannot replace it
            // until the matching release.
            if (!mPressed)
            {
                mTouch = UICamera.currentTouch;
                mPressed = true;
            }
        }
        else if (mPressed && mTouch == UICamera.currentTouch)
        {
            mPressed = false;
            mTouch = null;
        }
    }

	/// <summary>
	/// Drag event, sent by UICamera's OnDrag function (attached to the camera).
	/// </summary>
	
	public virtual void OnDragStart ()
	{
        if (UICamera.currentTouchID != -1)
            return;

        if (!enabled || mTouch != UICamera.currentTouch)
			return;
        StartDragging();
	}

    public virtual void StartDragging()
    {
        if (!mDragging)
        {
            RenderImage_QueueItem target = GetComponent<RenderImage_QueueItem>();

            // Dragging an unselected row first makes it the only selection, so the drag always
            // carries the row under the pointer.
            if (!RenderImage_Queue.Current.IsSelectedItem(target.ItemMeta))
            {
                RenderImage_Queue.Current.ClearSelected();
                RenderImage_Queue.Current.OnClickTableRow(target.ItemMeta);
            }
            mPressed = false;

            // If the selection cannot be dragged, a warning shows and no clone is made; mPressed
            // is already cleared, so this row stays inert until pressed again.
            if (!RenderImage_Queue.Current.IsSelectedDraggable())
            {
                RenderImage_Queue.Current.ShowDragWarning(transform);
                return;
            }

            GameObject go = GameObject.Instantiate<GameObject>(RenderImage_Queue.Current.m_ItemPrefab);
            // The clone is placed in the overlay panel so it draws above the list. Its local
            // position is the source's world position converted into that panel's space.
            Transform parent_transform = GameObject.Find("PanelForOverlayDepth1").transform;
            go.transform.parent = parent_transform;
            go.transform.localPosition = parent_transform.transform.worldToLocalMatrix.MultiplyPoint3x4(transform.position);
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale * 0.75f;

            UIWidget widget = go.GetComponent<UIWidget>();
            // Scaling to 0.75 shrinks the widget toward its pivot. This offset shifts it back so
            // the shrink stays centred. Example: width 200, scale 0.75, pivot x 0 gives 200 * 0.25
            // * 0.5 = 25 to the right.
            go.transform.localPosition += new Vector3(widget.width * (1f - go.transform.localScale.x) * (0.5f - widget.pivotOffset.x),
					                       widget.height * (1f - go.transform.localScale.y) * (0.5f - widget.pivotOffset.y),
					                       0f);
            RenderImage_QueueItem go_target = go.GetComponent<RenderImage_QueueItem>();
            go_target.ItemMeta = target.ItemMeta;
            go_target.m_queue = target.m_queue;

            UIDragDropItem_RenderImage_QueueItem drag_script = go.GetComponent<UIDragDropItem_RenderImage_QueueItem>();
            // The clone keeps the list's original parent so drag positions can later be measured
            // in the list's own space.
            drag_script.mParentOrig = this.transform.parent;
            go.gameObject.SetActive(true);
            if (mTouch != null)
            {
                // The touch is retargeted to the clone so NGUI sends the rest of this drag's
                // events to it, not to the source row.
                mTouch.current = go;
                mTouch.pressed = go;
                mTouch.dragged = go;
                mTouch.last = go;
            }

            UIDragDropItem_RenderImage_QueueItem drag = go.GetComponent<UIDragDropItem_RenderImage_QueueItem>();
            drag.mTouch = mTouch;
            drag.mPressed = true;
            drag.mDragging = true;
            // Start is called by hand so the clone has its button and scroll view before
            // OnDragDropStart turns them off in the same frame.
            drag.Start();
            drag.OnDragDropStart();

            if (UICamera.currentTouch == null)
                UICamera.currentTouch = mTouch;
            // Clearing the source's touch makes its OnDrag and OnDragEnd fail the touch check, so
            // only the clone reacts from now on.
            mTouch = null;
            RenderImage_Queue.Current.IsDragging = true;
        }
    }

    public virtual void OnDrag(Vector2 delta)
    {
        if (UICamera.currentTouchID != -1)
            return;

        if (!enabled || mTouch != UICamera.currentTouch)
            return;

        // mRoot is set only in OnDragDropStart, so this relies on mDragging being true only on a
        // clone that has run it. The scale turns screen pixels into UI units.
        if(mDragging)
            OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
    }

	/// <summary>
	/// Release event, sent by UICamera's OnPress function (attached to the camera).
	/// </summary>
	public virtual void OnDragEnd ()
	{
        if (UICamera.currentTouchID != -1)
            return;

        if (!enabled || mTouch != UICamera.currentTouch)
			return;

        RenderImage_Queue.Current.FadeOutDragWarning();

        if (mDragging)
            StopDragging();
    }

    public void StopDragging()
    {
        OnDragDropRelease(gameObject);
        RenderImage_Queue.Current.IsDragging = false;
    }

    protected virtual void OnDragDropStart ()
	{
        if (UICamera.currentTouchID != -1)
            return;

        // Disable the scroll view
        if (mDragScrollView != null)
			mDragScrollView.enabled = false;

		// Disable the collider so that it doesn't catch events
		if (mButton != null)
		{
			mButton.isEnabled = false;
		}
		else if (mCollider != null)
		{
			mCollider.enabled = false;
		}

        // Every child button and collider is turned off so the clone never becomes the hovered or
        // drop target itself.
        foreach(UIButton button in gameObject.GetComponentsInChildren<UIButton>())
            button.enabled = false;

        foreach(SBButton button in gameObject.GetComponentsInChildren<SBButton>())
            button.enabled = false;

        foreach(Collider collider in gameObject.GetComponentsInChildren<Collider>())
            collider.enabled = false;

        // Re-parent the item
        mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

        if (UIDragDropRoot.root != null)
			mTrans.parent = NGUITools.FindInParents<UIDragDropRoot>(mParent).transform;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;

		// Disable the spring movement (TweenPosition)
		TweenPosition tp = GetComponent<TweenPosition>();
		if (tp != null) tp.enabled = false;

		// Disable the spring movement (SpringPosition)
		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null) sp.enabled = false;

		// Notify the widgets that the parent has changed
		NGUITools.MarkParentAsChanged(gameObject);
        
        if (mTable != null)
        {
            mTable.repositionNow = true;
        }

        if (mGrid != null)
            mGrid.repositionNow = true;
    }

	protected virtual void OnDragDropMove (Vector2 delta)
	{
        if (UICamera.currentTouchID != -1)
            return;

        // The clone follows the pointer first. The drop spot is then worked out from the object
        // now under the touch.
        mTrans.localPosition += (Vector3)delta;

        GameObject target = UICamera.currentTouch.current;
        if (target == null)
            return;

        RenderImage_QueueItem target_parent = target.transform.GetComponentInParent<RenderImage_QueueItem>();
        if (target_parent != null)
        {
            target = target_parent.gameObject;
        }

        if (target == gameObject)
            return;

        UICamera.hoveredObject = gameObject;

        RenderImage_QueueItem touched_item = null;
        bool isScrollViewArea = false;

        // The clone's position in the list's space drives auto-scroll.
        Vector3 mPos = mParentOrig.worldToLocalMatrix.MultiplyPoint3x4(mTrans.position);

        bool isItem = CheckTouchedItem(target.transform, out touched_item, out isScrollViewArea);

        // Auto-scroll runs on every move. A negative result (near the bottom edge) with no row hit
        // counts as the scroll area, as though the pointer were below the rows.
        if(isItem)
            RenderImage_Queue.Current.CheckAutoScrollMove(mPos.y);
        else if (RenderImage_Queue.Current.CheckAutoScrollMove(mPos.y) < 0)
            isScrollViewArea = true;


        float draggedItem_y = 0f;
        Transform touchedTransform = null;
        bool dropToUpper = false;

        if (touched_item != null)
        {
            draggedItem_y = touched_item.transform.localPosition.y;

            if (touched_item.ItemMeta == null)
                return;

            // Compares against the last highlight position (y grows upward): a row above the
            // previous spot, reached moving up, means the drop goes below it.
            dropToUpper = m_lastTouchedItemPositionY < draggedItem_y;
        }
        else if (isScrollViewArea)  // in area but not in item then select first child
        {
            List<Transform> currentItemList = RenderImage_Queue.Current.currentVisibleTransformList;
            for (int i = 0; i < currentItemList.Count; i++)
            {
                RenderImage_QueueItem findingTarget = currentItemList[i].GetComponent<RenderImage_QueueItem>();
                if (i == 0)
                {
                    touched_item = findingTarget;
                    continue;
                }

                if (touched_item.transform.localPosition.y > findingTarget.transform.localPosition.y)
                    touched_item = findingTarget;
            }

            dropToUpper = true;
        }
        else
        {
            // Outside the list the highlight falls back to the topmost Ready row, and the drop
            // goes above it. If no row is Ready, touched_item stays null and this move is skipped.
            List<Transform> currentItemList = RenderImage_Queue.Current.currentVisibleTransformList;

            for(int i = 0; i < currentItemList.Count; i++)
            {
                RenderImage_QueueItem findingTarget = currentItemList[i].GetComponent<RenderImage_QueueItem>();
                if(findingTarget.ItemMeta.RenderQueueItem.QueueItemStatus == RenderStatus.Ready)
                {
                    if (touched_item == null)
                        touched_item = findingTarget;
                    else if (touched_item.transform.localPosition.y < findingTarget.transform.localPosition.y)
                        touched_item = findingTarget;
                }
            }

            dropToUpper = false;
        }

        if (touched_item == null)
            return;

        m_touchedItem = touched_item;
        touchedTransform = touched_item.transform;
        draggedItem_y = touched_item.transform.localPosition.y;

        if(dropToUpper)
        {
            // A drop below the row moves the highlight down by one row height, to its lower edge.
            // Example: row y -120, height 60 gives -180.
            draggedItem_y -= touchedTransform.GetComponent<UIWidget>().height;
        }

        m_lastTouchedItemPositionY = draggedItem_y;
        RenderImage_Queue.Current.highlightItem(draggedItem_y);
    }

    bool CheckTouchedItem(Transform targetTransform, out RenderImage_QueueItem queueItem, out bool isScrollViewArea)
    {
        queueItem = null;
        isScrollViewArea = false;

        queueItem = targetTransform.GetComponent<RenderImage_QueueItem>();

        // 이 item에 닿인 상태
        if(queueItem != null)
        {
            // Completed, Uploading, Failed 상태의 Item 이라면 넘긴다.
            if(queueItem.ItemMeta.RenderQueueItem.QueueItemStatus != RenderStatus.Ready)
            {
                queueItem = null;
                return false;
            }
            return true;
        }

        // 영역은 ScrollView Scale까지 contain 되므로 여기서 판단하면
        // 정확치 않음. 그냥 ScrollView에 닿였으면 잡히도록 처리
        if(targetTransform == RenderImage_Queue.Current.dragScrollViewArea.transform)
        {
            isScrollViewArea = true;
            return true;
        }

        return false;
    }

	/// <summary>
	/// Drop event, received by the game object struck by the mouse when OnPress(false) is called.
	/// </summary>
		
	protected virtual void OnDragDropRelease (GameObject surface)
	{
        if (UICamera.currentTouchID != -1)
            return;

        if (m_touchedItem != null)
        {
            RenderImage_QueueItemMeta targetMeta = m_touchedItem.ItemMeta;
            float targetItemHeight = m_touchedItem.transform.localPosition.y;

            // A highlight at or above the row's own y (its upper edge; y grows upward) means a
            // drop above it: the target becomes the entry at index - 1, or null at index 0, which
            // OnMoveItems gets as "no predecessor". Otherwise the drop goes below the row.
            if (m_lastTouchedItemPositionY >= targetItemHeight)
            {
                int nextTargetIndex = RenderImage_Queue.Current.GetQueueItemIndex(targetMeta);

                if (nextTargetIndex > 0)
                {
                    targetMeta = RenderImage_Queue.Current.GetQueueItemMeta(nextTargetIndex - 1);
                }
                else
                {
                    targetMeta = null;
                }
            }

            RenderImage_Queue.Current.OnMoveItems(targetMeta);

        }

        // Reset runs before destroy to clear the highlight and stop auto-scroll, whether or not a
        // target was found.
        resetTouchedTarget();
        DestroyObject();
    }

	/// <summary>
	/// Called at the end of the drag-n-drop operation.
	/// </summary>
	
	protected virtual void OnDragDropEnd ()
	{
        if (UICamera.currentTouchID != -1)
            return;
        Debug.Log(UICamera.currentTouch);
	}

	/// <summary>
	/// Enable the drag scroll view script at the end of the frame.
	/// </summary>
	
	protected System.Collections.IEnumerator EnableDragScrollView()
	{
		yield return new WaitForEndOfFrame();
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}

    protected void resetTouchedTarget()
    {
        m_touchedItem = null;
        m_lastTouchedItemPositionY = 0f;
        RenderImage_Queue.Current.unhighlightItem();
        // Passing true with 0 stops auto-scroll, so the list does not keep scrolling after the
        // drop.
        RenderImage_Queue.Current.CheckAutoScrollMove(0f, true);
    }

    void OnKey(GameObject go, KeyCode keyCode )
    {
        if (!mDragging)
            return;

        // Escape ends the drag with nothing moved. The selection stays as it was.
        if (keyCode == KeyCode.Escape)
        {
            RenderImage_Queue.Current.IsDragging = false;
            resetTouchedTarget();
            DestroyObject();
        }
    }

    void DestroyObject()
    {
        mDragging = false;
        NGUITools.Destroy(this.gameObject);
    }
}
