/*
 * Lets the user drag step rows or brick rows in an NGUI step list and drop them onto another row
 * to move the current selection. When a left-mouse press on a row turns into a drag, StartDragging
 * sets up the selection (steps in StepList, or bricks in SelectionManager), creates a BrickItem
 * prefab copy over the row, and hands the NGUI touch to that copy. The copy then follows the
 * pointer. Each move finds the row under it with CheckTouchedItem, picks a highlight type and y
 * position, and stores them in m_touchedItemMeta and m_lastTouchedItemPositionY. On release those
 * two stored values choose the destination step or brick for the StepList move call, and the copy
 * unsubscribes from auto-scroll and destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One component plays two roles: on the original row it only reacts to press and drag start, while
/// on the clone built in StartDragging (mDragging true) it gets the move and release events that
/// the redirected touch sends.
/// </summary>
public class UIDragDropItem_StepList_Item : MonoBehaviour
{
	[System.NonSerialized]
	protected Transform mTrans;
	[System.NonSerialized]
	protected Transform mParent;
	[System.NonSerialized]
	protected Collider mCollider;
	[System.NonSerialized]
	protected UIButton mButton;
	[System.NonSerialized]
	protected UIRoot mRoot;
	[System.NonSerialized]
	protected UIGrid mGrid;
	[System.NonSerialized]
	protected UITable mTable;
	[System.NonSerialized]
	protected UIDragScrollView mDragScrollView;
	[System.NonSerialized]
	protected bool mPressed = false;
	[System.NonSerialized]
	protected bool mDragging = false;
	[System.NonSerialized]
	protected UICamera.MouseOrTouch mTouch = null;
    /// <summary>
    /// True when this row carries StepList_StepItem; it is copied onto the clone so the move and
    /// drop logic knows whether steps or bricks are being moved.
    /// </summary>
    private bool m_isForDraggingStep = false;
    /// <summary>
    /// Meta of the row that last produced a highlight; it is null before the first highlight and
    /// after resetTouchedTarget, and a release while it is null moves nothing.
    /// </summary>
    private IStepList_ItemMeta m_touchedItemMeta = null;
    /// <summary>
    /// Local y of the last highlight line (or a row top minus 1); later row positions are compared
    /// with it to decide whether a drop lands above or below a row.
    /// </summary>
    protected float m_lastTouchedItemPositionY;
    /// <summary>
    /// Model that owns the dragged rows, set only on the clone; rows that belong to any other model
    /// send the move to the end of this model's last step.
    /// </summary>
    protected StepList_SubModelItemMeta m_parentModelMeta;

    protected virtual void Awake()
    {
        mTrans = transform;
        m_isForDraggingStep = GetComponent<StepList_StepItem>() != null;

        // A collider on a child is accepted as a fallback, so OnDragDropStart can still turn off
        // hit testing on rows that have no UIButton.
        mCollider = gameObject.GetComponent<Collider>();
        if (mCollider == null)
        {
            mCollider = gameObject.GetComponentInChildren<Collider>();
        }
    }

    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }

    protected virtual void Start()
    {
        // The clone also runs this explicitly from StartDragging, because OnDragDropStart needs
        // mButton and mDragScrollView in the same frame, before Unity would call Start itself.
        mButton = GetComponent<UIButton>();
        mDragScrollView = GetComponent<UIDragScrollView>();
    }

    public virtual void OnPress(bool isPressed)
    {
        // NGUI uses touch ID -1 for the left mouse button, so every handler here ignores other
        // buttons and finger touches.
        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        if (isPressed)
        {
            // Only the first press is recorded; the release check below clears the state only for
            // that same touch, so a release from another pointer leaves it alone.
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

    public virtual void OnDragStart()
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        // A drag starts only from the touch recorded in OnPress; a drag whose press this row never
        // saw is ignored.
        if (!enabled || mTouch != UICamera.currentTouch)
        {
            return;
        }

        StartDragging();
    }

    public virtual void StartDragging()
    {
        // mDragging is set only on the clone, so the original row can start a new clone on every
        // drag.
        if (!mDragging)
        {
            StepList_StepItem stepItem = GetComponent<StepList_StepItem>();
            IStepList_PartItem partItem = GetComponent<IStepList_PartItem>();
            
            // Step drag: the brick selection is cleared. If the grabbed step is already in the
            // selected step set, the whole set moves; otherwise the set is replaced by this step
            // alone.
            if (m_isForDraggingStep)
            {
                SelectionManager.Instance.clearSelection();
                if (!StepList.current.IsStepItemMetaContainedInSelectedStepItemSet(stepItem.StepItemMeta))
                {
                    StepList.current.clearSelctingStepList();
                    StepList.current.AddStepItemMetaToSelectedStepItemSet(stepItem.StepItemMeta);
                }
            }
            else
            {
                // Brick drag: the step selection is cleared, and the pointed brick keeps the
                // current brick selection if it is already part of it; otherwise it becomes the
                // only selected brick.
                StepList.current.clearSelctingStepList();
                
                if (SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.PointingBrickInfo.PointingBrick) == false)
                {
                    SelectionManager.Instance.clearSelection();
                    SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrickInfo.PointingBrick, false);
                }
            }

            mPressed = false;

            // The prefab copy carries IStepList_PartItem and this component, and it stands in for
            // the row while it is dragged.
            GameObject clone = Instantiate(Resources.Load("UI Elements/StepList/BrickItem")) as GameObject;
            // Immediately pass the press onto the temporary copy
            IStepList_PartItem stepPartItem = clone.GetComponent<IStepList_PartItem>();
            
            if (stepPartItem != null)
            {
                if (m_isForDraggingStep)
                {
                    // The title shows a count when more than one item moves, e.g. three selected
                    // steps give "Multiple Steps(3)"; otherwise it copies the title of the grabbed
                    // row.
                    if (StepList.current.SelectedStepItemSetCount() > 1)
                    {
                        stepPartItem.Title = "Multiple Steps(" + StepList.current.SelectedStepItemSetCount().ToString() + ")";
                    }
                    else
                    {
                        stepPartItem.Title = stepItem.Title;
                    }
                }
                else
                {
                    if (SelectionManager.Instance.SelectingList.Count > 1)
                    {
                        stepPartItem.Title = "Multiple Bricks(" + SelectionManager.Instance.SelectingList.Count.ToString() + ")";
                    }
                    else
                    {
                        stepPartItem.Title = partItem.Title;
                    }
                }
            }

            clone.transform.Find("Icon").gameObject.SetActive(false);
            clone.transform.Find("WarningIcon").gameObject.SetActive(false);
            // The same parent and the same local position, rotation and scale place the clone
            // exactly over the row it was taken from.
            clone.transform.SetParent(transform.parent.transform);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;

            UIWidget originalWidget = GetComponent<UIWidget>();
            UIWidget currentWidget = clone.GetComponent<UIWidget>();

            // The clone gets a fixed height of 22 and the original's width, and one more depth so
            // NGUI draws it on top of the list rows.
            currentWidget.height = 22;
            currentWidget.width = originalWidget.width;
            currentWidget.depth = currentWidget.depth + 1;

            UIButtonColor color = clone.GetComponent<UIButtonColor>();
            if (color != null && GetComponent<UIButtonColor>() != null)
            {
                color.defaultColor = GetComponent<UIButtonColor>().defaultColor;
            }

            // Pointing every field of the NGUI touch at the clone makes the later drag and release
            // events for this touch go to the clone instead of the original row.
            if (mTouch != null)
            {
                mTouch.current = clone;
                mTouch.pressed = clone;
                mTouch.dragged = clone;
                mTouch.last = clone;
            }
            
            UIDragDropItem_StepList_Item script = clone.GetComponent<UIDragDropItem_StepList_Item>();
            // Copying the touch and setting pressed and dragging mark the clone as the active
            // drag; its m_isForDraggingStep must match so it highlights and drops the right kind
            // of item.
            script.m_isForDraggingStep = m_isForDraggingStep;
            script.mTouch = mTouch;
            script.mPressed = true;
            script.mDragging = true;

            // Start runs before OnDragDropStart so the clone's button and drag-scroll references
            // exist when OnDragDropStart disables them.
            script.Start();

            script.OnDragDropStart();
            if (m_isForDraggingStep)
            {
                // For a brick the model is reached through its parent step, so both cases give the
                // model that holds the dragged selection.
                script.m_parentModelMeta = stepItem.StepItemMeta.ParentModelItemMeta;
            }
            else
            {
                script.m_parentModelMeta = partItem.PartItemMeta.ParentStepItemMeta.ParentModelItemMeta;
            }

            // When NGUI holds no current touch, the recorded one is put back so later handlers
            // that read UICamera.currentTouch still see this drag.
            if (UICamera.currentTouch == null)
            {
                UICamera.currentTouch = mTouch;
            }
            
            // The original row drops its touch reference; from here on only the clone tracks this
            // pointer.
            mTouch = null;
        }
    }

    public virtual void OnDrag(Vector2 delta)
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }
        // mRoot is set in OnDragDropStart; scaling by pixelSizeAdjustment turns the screen-pixel
        // delta into the UI root's local units.
        OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
    }

    public virtual void OnDragEnd()
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }
        StopDragging();
    }

    /// <summary>
    /// The release logic runs at once, using the item's own GameObject as the surface.
    /// </summary>
    public void StopDragging()
    {
        OnDragDropRelease(gameObject);
    }

    protected virtual void OnDragDropStart()
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        // With the scroll view, button or collider turned off, the clone no longer takes raycasts,
        // so UICamera.currentTouch.current in OnDragDropMove reports the row beneath the pointer.
        if (mDragScrollView != null)
        {
            mDragScrollView.enabled = false;
        }

        if (mButton != null)
        {
            mButton.isEnabled = false;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = false;
        }
        
        // The original parent is recorded first, because the root, grid and table lookups have to
        // start from there before the clone may be moved under a drag-drop root.
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        if (UIDragDropRoot.root != null)
        {
            // While a UIDragDropRoot exists, the clone is moved under it, so the grid or table it
            // came from no longer lays it out.
            mTrans.parent = NGUITools.FindInParents<UIDragDropRoot>(mParent).transform;
        }

        // Prevent the object from moving forward
        Vector3 pos = mTrans.localPosition;
        // Setting z to 0 keeps the clone in the UI plane no matter what depth offset it had.
        pos.z = 0f;
        mTrans.localPosition = pos;

        // Any tween or spring on the clone is stopped so nothing pulls it away from the pointer.
        TweenPosition tw = GetComponent<TweenPosition>();
        if (tw != null)
        {
            tw.enabled = false;
        }

        SpringPosition sp = GetComponent<SpringPosition>();
        if (sp != null)
        {
            sp.enabled = false;
        }

        // NGUI is told the hierarchy changed, and the containing grid or table is asked to lay out
        // again now that the clone has left it.
        NGUITools.MarkParentAsChanged(gameObject);
        
        if (mTable != null)
        {
            mTable.repositionNow = true;
        }

        if (mGrid != null)
        {
            mGrid.repositionNow = true;
        }

        // While the list auto-scrolls the clone moves by the same amount; the handler is removed
        // again in resetTouchedTarget.
        StepList.current.AddOnAutoScrollMoveEvent(OnAutoScrollMove);
    }

    protected virtual void OnDragDropMove(Vector2 delta)
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }
        mTrans.localPosition += (Vector3)delta;
        
        // The object under the pointer, whose collider is still active while the clone's is off.
        GameObject draggedObject = UICamera.currentTouch.current;
        if (draggedObject == this)
        {
            return;
        }

        StepList.DragDropHighlightType highlightMode = StepList.DragDropHighlightType.None;
        float highlightPosition = 0f;

        // When nothing or only a root object is under the pointer, auto-scroll stops and the
        // current highlight stays as it is.
        if (draggedObject == null || draggedObject.transform.parent == null)
        {
            StepList.current.CheckAutoScrollMove(0, true);
            return;
        }

        UICamera.hoveredObject = gameObject;
        StepList_StepItem      stepItem = null;
        IStepList_PartItem     partItem = null;
        StepList_ItemForEmptyStep emptyItem = null;
        StepList_AddStep           addItem = null;
        IStepList_ItemMeta     itemMeta = null;
        StepList_SubModelItemMeta relatedModelMeta = null;
        
        bool isScrollViewArea, isTargetParent;
        bool valid = true;
        
        if (CheckTouchedItem(draggedObject.transform,
                             out stepItem,
                             out partItem,
                             out emptyItem,
                             out addItem,
                             out itemMeta,
                             out relatedModelMeta,
                             out isScrollViewArea,
                             out isTargetParent) == false)
        {
            StepList.current.CheckAutoScrollMove(0, true);
            return;
        }
        
        // Auto-scroll is judged from the clone's y, presumably so that dragging near the list's
        // edges scrolls it.
        StepList.current.CheckAutoScrollMove(mTrans.localPosition.y, false);

        // The same row as last time leaves both the highlight and the stored y unchanged.
        if (itemMeta == m_touchedItemMeta)
        {
            return;
        }
        
        // ParentTransform of ScrollView has overlapped BoxCollider which starts when ScrollViewArea.
        // and the ScrollView has been set under the ModelItemSet.
        // In this case, if we miss touching item exactly, the transform and relatedModelMeta is exactly the one of ScrollView and it will make the invalid process.

        if (isTargetParent)
        {
            // When CheckTouchedItem only matched on the parent, the rest of this method works with
            // that parent object.
            draggedObject = draggedObject.transform.parent.gameObject;
        }

        bool bProcessNextAction = false;
        bool bTransformCheck    = true;
        
        Transform targetTransform = null;
        
        // The add-step button, the scroll area, or a row from another model all go to the
        // end-of-list handling below, which targets the last step of the dragged model.
        if (addItem != null)
        {
            bProcessNextAction = true;
        }
        else if (isScrollViewArea || relatedModelMeta != m_parentModelMeta)
        {
            // The y test uses the clone's own transform when the touched area has no model (the
            // scroll area), and the touched object's transform otherwise.
            Transform transform = mTrans;
            if (relatedModelMeta != null)
            {
                // If relatedModelMeta is null, the target item is located individually sub-model (not Top-Level)
                // so relatedModelMeta is obtained from the draggedObject not stepItem.
                transform = draggedObject.transform;
            }
            // The end-of-list handling runs only if that y is below the last highlight line;
            // otherwise the method returns and the earlier highlight stays.
            if (IsItemBelowTouchedTarget(transform))
            {
                bProcessNextAction = true;
            }
            else
            {
                return;
            }
        }
        else if (m_isForDraggingStep == true)
        {
            // Step drag: over a step row the line sits at that row; over a brick it goes under the
            // last brick of that brick's step; over an empty-step placeholder it goes under the
            // placeholder.
            if (stepItem != null)
            {
                highlightMode     = StepList.DragDropHighlightType.LineStep;
                highlightPosition = stepItem.transform.localPosition.y;
            }
            else if (partItem != null)
            {
                if (partItem.PartItemMeta == null)
                {
                    return;
                }
                List<StepList_PartItemMeta> subMetaList = partItem.PartItemMeta.ParentStepItemMeta.SubItemMetaList;

                if (subMetaList.Count == 0)
                {
                    return;
                }

                // Example: if the step's last brick has its top at y -200 and a height of 22, the
                // line is drawn at -222.
                IStepList_PartItem bottomItem = subMetaList[subMetaList.Count - 1].PartItem;

                // A last brick whose row is not instantiated marks the result invalid, so the
                // highlight is removed further down instead of being drawn.
                if (bottomItem == null)
                {
                    valid = false;
                }
                else
                {
                    highlightMode     = StepList.DragDropHighlightType.LineStep;
                    highlightPosition = bottomItem.Transform.localPosition.y;
                    highlightPosition -= bottomItem.Transform.GetComponent<UIWidget>().height;
                }
            }
            else if (emptyItem != null)
            {
                // Step 임을 강조하는 네모칸 아래에 스탭 이동을 강조하는 Line 을 보여준다.
                highlightMode     = StepList.DragDropHighlightType.LineStep;
                highlightPosition = emptyItem.transform.localPosition.y;
                highlightPosition -= emptyItem.transform.GetComponent<UIWidget>().height;
            }
            else
            {
                return;
            }
        }
        else
        {
            // Brick drag: a step row gets a box highlight; a brick or empty-step row gets a line
            // at its position, worked out after this branch through targetTransform.
            if (stepItem != null)
            {
                highlightMode     = StepList.DragDropHighlightType.Box;
                highlightPosition = stepItem.transform.localPosition.y;
            }
            else if (partItem != null)
            {
                if (partItem.PartItemMeta == null)
                {
                    return;
                }
                targetTransform = partItem.Transform;
            }
            else if (emptyItem != null)
            {
                targetTransform = emptyItem.transform;
                // Turning off bTransformCheck keeps the line at the placeholder's top instead of
                // moving it below.
                bTransformCheck = false;
            }
            else
            {
                return;
            }
        }
        
        if (bProcessNextAction)
        {
            // End-of-list target: the last step of the dragged model, found through
            // m_stepToStepItemMap.
            List<LDrawStep> steps = m_parentModelMeta.Model.Steps;
            LDrawStep lastStep = steps[steps.Count - 1];
            StepList_StepItemMeta lastStepItemMeta = m_parentModelMeta.m_stepToStepItemMap[lastStep];
            stepItem = lastStepItemMeta.StepItem;
            // For a collapsed last step, a step drag puts the line below that step row. The stored
            // y is set 1 under its top so the check further down subtracts the row height: a top
            // at -100 with a height of 22 draws the line at -122. A brick drag puts a box on that
            // step.
            if (stepItem != null && stepItem.IsCollapsed)
            {
                itemMeta = lastStepItemMeta;
                if (m_isForDraggingStep)
                {
                    targetTransform = stepItem.transform;
                    m_lastTouchedItemPositionY = (targetTransform.localPosition.y - 1f);
                }   // 닫혀있으면서 드래그중인 스탭이면 스탭아이템을 표시해준다.
                else
                {
                    highlightMode     = StepList.DragDropHighlightType.Box;
                    targetTransform   = null;
                    highlightPosition = stepItem.transform.localPosition.y;
                }
            }
            else if (lastStepItemMeta.SubItemMetaList.Count == 0)
            {
                // A last step with no bricks is followed by its empty-step placeholder; only a
                // placeholder found at that next index becomes the target, anything else ends the
                // method.
                itemMeta = StepList.current.GetItemMetaForIndex(lastStepItemMeta.Index + 1);

                if(itemMeta != null && itemMeta.MetaType == MetaTypeT.EmptyStep)
                {
                    partItem = (itemMeta as StepList_PartItemMeta).PartItem;

                    if (partItem != null)
                    {
                        targetTransform = partItem.Transform;

                        if (m_isForDraggingStep)
                        {
                            m_lastTouchedItemPositionY = targetTransform.localPosition.y - 1f;
                        }
                        else
                        {
                            bTransformCheck = false;
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Otherwise the last brick of the last step is the target; its stored y is set 1
                // under its top so the line is drawn below it.
                StepList_PartItemMeta bottomItem = lastStepItemMeta.SubItemMetaList[lastStepItemMeta.SubItemMetaList.Count - 1];
                itemMeta = bottomItem;
                if (bottomItem.PartItem != null)
                {
                    targetTransform = bottomItem.PartItem.Transform;
                    m_lastTouchedItemPositionY = (targetTransform.localPosition.y - 1f);
                }
                else
                {
                    valid = false;
                }
            }
        }
        
        if (targetTransform != null)
        {
            if (m_isForDraggingStep)
            {
                highlightMode = StepList.DragDropHighlightType.LineStep;
            }
            else
            {
                highlightMode = StepList.DragDropHighlightType.LineItem;
            }
            // The line starts at the target row's top. If the previous line sits lower (the
            // pointer is moving down), it shifts down by the row height to the row's bottom edge:
            // a previous line at -150 and a row top at -120 with a height of 22 give -142.
            highlightPosition = targetTransform.localPosition.y;

            // ========================================
            // Line Item 과 Line Step 을 보여주는 현상 개선.
            
            // 스탭 또는 브릭을 드래그중일 때, 
            // 끌고 있는 아이템의 앞단이 아무연도 관련이 없을 경우 혼란 스럽기 때문에 Line 을 맨 아래에 보여준다.
            // ========================================        
            if (m_touchedItemMeta != null & bTransformCheck == true)
            {
                if (m_lastTouchedItemPositionY < highlightPosition)
                {
                    highlightPosition -= targetTransform.GetComponent<UIWidget>().height;
                }
            }
        }

        // The touched meta is stored even for an invalid result, but only a valid one updates the
        // stored y and draws the highlight; an invalid one removes it.
        if (highlightMode != StepList.DragDropHighlightType.None)
        {
            m_touchedItemMeta = itemMeta;

            if (valid)
            {
                m_lastTouchedItemPositionY = highlightPosition;

                StepList.current.highlightItem(highlightMode, highlightPosition);
            }
            else
            {
                StepList.current.unhighlightItem();
            }
        }
    }
    
    /// <summary>
    /// Tests the target and at most one parent (two passes) for step, brick, sub-model, empty-step
    /// and add-step components in that order, and returns on the first match. isTargetParent
    /// becomes true once the target has moved up to its parent.
    /// </summary>
    private bool CheckTouchedItem(Transform targetTransform,
                                  out StepList_StepItem        stepItem,
                                  out IStepList_PartItem       partItem,
                                  out StepList_ItemForEmptyStep emptyItem,
                                  out StepList_AddStep         addItem,
                                  out IStepList_ItemMeta       itemMeta,
                                  out StepList_SubModelItemMeta relatedModelMeta,
                                  out bool isScrollViewArea,
                                  out bool isTargetParent)
    {
        stepItem           = null;
        partItem           = null;
        emptyItem          = null;
        addItem            = null;
        itemMeta           = null;
        relatedModelMeta   = null;
        isScrollViewArea   = false;
        isTargetParent     = false;
        
        // it is able to fail searching for related script assigned on GameObject if target localBox is larger than BoxCollider we assigned.
        // so search it force.
        for (int i = 0; i < 2; ++i)
        {
            stepItem = targetTransform.GetComponent<StepList_StepItem>();
            if (stepItem != null)
            {
                relatedModelMeta = stepItem.StepItemMeta.ParentModelItemMeta;
                itemMeta         = stepItem.StepItemMeta;
                return true;
            }
            
            partItem = targetTransform.GetComponent<StepList_PartItem>();
            if (partItem != null && partItem.PartItemMeta != null)
            {
                relatedModelMeta = partItem.PartItemMeta.ParentStepItemMeta.ParentModelItemMeta;
                itemMeta         = partItem.PartItemMeta;
                return true;
            }
            
            partItem = targetTransform.GetComponent<StepList_SubModelItem>();
            if (partItem != null && partItem.PartItemMeta != null)
            {
                relatedModelMeta = partItem.PartItemMeta.ParentStepItemMeta.ParentModelItemMeta;
                itemMeta         = partItem.PartItemMeta;
                return true;
            }
            
            emptyItem = targetTransform.GetComponent<StepList_ItemForEmptyStep>();
            if (emptyItem != null)
            {
                relatedModelMeta = emptyItem.PartItemMeta.ParentStepItemMeta.ParentModelItemMeta;
                itemMeta         = emptyItem.PartItemMeta;
                return true;
            }

            addItem = targetTransform.GetComponent<StepList_AddStep>();
            if (addItem != null)
            {
                // The add-step button carries no meta of its own, so it is tied to the dragged
                // model and itemMeta stays null.
                relatedModelMeta = m_parentModelMeta;
                return true;
            }
            
            // Prevent to fail touching.
            UIDragScrollViewModified script = targetTransform.GetComponent<UIDragScrollViewModified>();
            // The scroll area is told apart only by its GameObject name, and it is reported with
            // no item or model.
            if (script != null && script.name.Equals("ScrollViewArea"))
            {
                isScrollViewArea = true;
                return true;
            }
            
            // If Failed to touching properly, have another chance that set higher parent as a target.
            targetTransform  = targetTransform.parent;
            if (targetTransform == null)
            {
                return false;
            }
            isTargetParent   = true;
        }
        
        return false;
    }

    protected bool IsItemBelowTouchedTarget(Transform transform)
    {
        // Returns true only after an earlier highlight, and only when this transform lies lower
        // (smaller y) than the last highlight line.
        float positionY = transform.localPosition.y;
        // Because a transform which is overlapped to ScrollViewArea is located below data.
        // so We can guess that the transform is located below previous touched item.
        // If we assume that the position of touched item in y-axis is lower than previous touched one,
        // we do not process anymore, but update touched item.
        if (m_touchedItemMeta != null && positionY < m_lastTouchedItemPositionY)
        {
            return true;
        }
        return false;
    }

    protected virtual void OnDragDropRelease(GameObject surface)
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }
        
        // A release that never produced a highlight moves nothing; it only cleans up and destroys
        // the clone.
        if (m_touchedItemMeta != null)
        {
            if (m_isForDraggingStep == true)
            {
                StepList_StepItemMeta targetStep = null;

                // The target step is worked out from the meta type: a step meta is used directly,
                // while brick, sub-model and empty-step metas give their parent step.
                if (m_touchedItemMeta.MetaType == MetaTypeT.StepItem)
                {
                    targetStep = m_touchedItemMeta as StepList_StepItemMeta;
                }
                else if (m_touchedItemMeta.MetaType == MetaTypeT.PartItem)
                {
                    targetStep = (m_touchedItemMeta as StepList_PartItemMeta).ParentStepItemMeta;
                }
                else if (m_touchedItemMeta.MetaType == MetaTypeT.SubModelItem)
                {
                    targetStep = (m_touchedItemMeta as StepList_SubModelItemMeta).ParentStepItemMeta;
                }
                else if (m_touchedItemMeta.MetaType == MetaTypeT.EmptyStep)
                {
                    targetStep = (m_touchedItemMeta as StepList_PartItemMeta).ParentStepItemMeta;
                }

                if (targetStep != null)
                {
                    if (targetStep.StepItem != null)
                    {
                        // A last line at or above the step row's top means the drop was meant
                        // before that step, so the previous step in the model becomes the target;
                        // for the first step, null is passed on.
                        float positionY = targetStep.StepItem.transform.localPosition.y;
                        if (m_lastTouchedItemPositionY >= positionY)
                        {
                            List<StepList_StepItemMeta> stepMetaList = m_parentModelMeta.StepMetaList;
                            int indexOfPreviousStep = stepMetaList.IndexOf(targetStep);
                            if (indexOfPreviousStep > 0)
                            {
                                targetStep = stepMetaList[indexOfPreviousStep - 1];
                            }
                            else
                            {
                                targetStep = null;
                            }
                        }
                    }
                    StepList.current.MoveSelectedStepsToStep(targetStep);
                }

            }
            else
            {
                StepList_PartItemMeta targetPart = null;

                // Brick drop: a step row or an empty-step placeholder moves the selected bricks
                // into that step.
                if (m_touchedItemMeta.MetaType == MetaTypeT.StepItem)
                {
                    StepList.current.MoveSelectedBricksToStep(m_touchedItemMeta as StepList_StepItemMeta);
                }
                else if (m_touchedItemMeta.MetaType == MetaTypeT.EmptyStep)
                {
                    StepList.current.MoveSelectedBricksToStep((m_touchedItemMeta as StepList_PartItemMeta).ParentStepItemMeta);   
                } 
                else if (m_touchedItemMeta.MetaType == MetaTypeT.PartItem || 
                         m_touchedItemMeta.MetaType == MetaTypeT.SubModelItem)
                {
                    targetPart = m_touchedItemMeta as StepList_PartItemMeta;
                    if (targetPart.PartItem != null)
                    {
                        // A brick top above the last line means the line was drawn at the brick's
                        // bottom edge, so the drop goes after it. With bricks A, B, C and the line
                        // under B, C is passed on; under the last brick, the step itself is passed
                        // on.
                        if (targetPart.PartItem.Transform.localPosition.y > m_lastTouchedItemPositionY)
                        {
                            StepList_StepItemMeta targetStep = targetPart.ParentStepItemMeta;
                            List<StepList_PartItemMeta> subMetaList = targetStep.SubItemMetaList;
                            if (subMetaList[subMetaList.Count - 1] == targetPart)
                            {
                                StepList.current.MoveSelectedBricksToStep(targetStep);
                            }
                            else
                            {
                                int currentPartIndex = subMetaList.IndexOf(targetPart);
                                StepList_PartItemMeta nextPartItem = subMetaList[currentPartIndex + 1];
                                StepList.current.MoveSelectedBricksToBrick(nextPartItem);
                            }
                        }
                        else
                        {
                            StepList.current.MoveSelectedBricksToBrick(targetPart);
                        }
                    }
                    else
                    {
                        StepList.current.MoveSelectedBricksToBrick(targetPart);    
                    }
                }
            }
        }

        // Unsubscribing from auto-scroll and clearing the highlight run before the clone is
        // destroyed, so StepList never calls back into a destroyed object.
        resetTouchedTarget();
        NGUITools.Destroy(gameObject);
    }

    protected virtual void OnDragDropEnd()
    {
        if (UICamera.currentTouchID != -1)
        {
            return;
        }
        Debug.Log(UICamera.currentTouch);
    }

    protected IEnumerator EnableDragScrollView()
    {
        // Waits until the end of the current frame before turning the drag scroll view back on.
        yield return new WaitForEndOfFrame();
        if (mDragScrollView != null)
        {
            mDragScrollView.enabled = true;
        }
    }

    protected void resetTouchedTarget()
    {
        m_touchedItemMeta = null;
        m_lastTouchedItemPositionY = 0f;

        StepList.current.unhighlightItem();
        StepList.current.CheckAutoScrollMove(0, true);
        StepList.current.RemoveOnAutoScrollMoveEvent(OnAutoScrollMove);
    }

    public bool GetIsDragging()
    {
        return mDragging;
    }

    /// <summary>
    /// Moves the clone by the same y delta as the list's auto-scroll, keeping it in step with the
    /// scrolling content.
    /// </summary>
    private void OnAutoScrollMove(float delta)
    {
        Vector3 position = mTrans.localPosition;
        position.y += delta;
        mTrans.localPosition = position;    
    }
}
