/*
 * Lets a palette category row be dragged to a new place in the building palette and rewrites the
 * stored category order on drop. The pressed row never moves itself: StartDragging clones a row
 * from resources, copies the source into it, hands the current NGUI touch to the clone and starts
 * its drag, so later drag events reach the clone. On each move the clone follows the pointer,
 * finds the row it is over and whether the drop goes above or below it, and asks
 * BuildingPalette_Category to draw a line there. On release it moves the matching buckets in the
 * list for the current palette mode, saves the custom order, notifies the palette and destroys
 * itself. While alive it is also shifted by auto scroll, both through a subscribed event and by
 * tracking the panel's clip offset in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UIDragDropItem_BuildingPalette_Category_Item : MonoBehaviour
{
    /// <summary>
    /// Height of one main category row. The drag clone is given this height, and half of it (14, by
    /// integer division) is subtracted from the clone's y to get the point compared against rows.
    /// </summary>
    private const int MAINCATEGORY_HEIGHT = 28;

    /// <summary>
    /// True when the dragged row's bucket has a SubIndex of 0 or less. It chooses between moving a
    /// whole group and moving one bucket, and between the two drop-line searches.
    /// </summary>
    private bool m_isForDraggingMainCategory = false;
    /// <summary>
    /// Set only on the drag clone, to the row that was pressed; it is used to find the main
    /// category whose sub rows bound a sub category drag.
    /// </summary>
    public BuildingPalette_CategoryItem m_draggingOriginalCategoryItem = null;
    /// <summary>
    /// The row component on this same object, taken in Awake. On the clone it is the dragged copy,
    /// and resetTouchedTarget sets it to null.
    /// </summary>
    private BuildingPalette_CategoryItem m_draggingCategoryItem = null;
    /// <summary>
    /// Drop target found by the moves so far. It is null until a row is hit and again after a move
    /// over nothing usable, in which case release only cleans up.
    /// </summary>
    private BuildingPalette_CategoryItem m_lastTouchedCategoryItem = null;
    /// <summary>
    /// Whether the drop goes before (true) or after (false) m_lastTouchedCategoryItem; it is reset
    /// to false on each move that reaches the placement search.
    /// </summary>
    private bool m_IsAboveTheLastTouchedCategoryItem = false;
    /// <summary>
    /// Highlight kind from the last move that reached the placement search; None means release
    /// changes no order.
    /// </summary>
    private BuildingPalette_Category.DragDropHighlightType m_lastHighlightType = BuildingPalette_Category.DragDropHighlightType.None;
    /// <summary>
    /// Panel clipOffset.y seen last, so Update can move the clone by exactly the distance scrolled
    /// since then.
    /// </summary>
    private float m_prevScrollPosition = -1f;

    [System.NonSerialized] protected Transform mTrans;
    [System.NonSerialized] protected Transform mParent;
    [System.NonSerialized] protected Collider mCollider;
    [System.NonSerialized] protected SBButton mButton;
    [System.NonSerialized] protected UIRoot mRoot;
    [System.NonSerialized] protected UIGrid mGrid;
    [System.NonSerialized] protected UITable mTable;
    [System.NonSerialized] protected UIDragScrollView mDragScrollView;
    /// <summary>
    /// Set between a press and its matching release. StartDragging clears it on the source and sets
    /// it on the clone.
    /// </summary>
    [System.NonSerialized] protected bool mPressed = false;
    /// <summary>
    /// Only StartDragging sets this, and only on the clone, so GetIsDragging and Update act only on
    /// a clone.
    /// </summary>
    [System.NonSerialized] protected bool mDragging = false;
    /// <summary>
    /// Touch that started the press. OnDragStart and the release branch of OnPress compare the
    /// current touch against it, so a different touch cannot start or end this drag.
    /// </summary>
    [System.NonSerialized] protected UICamera.MouseOrTouch mTouch = null;

    /// <summary>
    /// Caches the row component and the collider, falling back to a child collider, so
    /// OnDragDropStart can disable it when there is no SBButton.
    /// </summary>
    protected virtual void Awake ()
    {
        mTrans = transform;
        m_draggingCategoryItem = GetComponent<BuildingPalette_CategoryItem>();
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
        mButton = GetComponent<SBButton>();
        mDragScrollView = GetComponent<UIDragScrollView>();
        // Evaluated on the source in Start, and again on the clone when StartDragging calls its
        // Start, each time from that object's own bucket.
        m_isForDraggingMainCategory = (m_draggingCategoryItem != null) && (m_draggingCategoryItem.Bucket != null) && (m_draggingCategoryItem.Bucket.SubIndex <= 0);

        // for auto scroll
        m_prevScrollPosition = BuildingPalette_Category.current.uiPanel.clipOffset.y;
    }

    /// <summary>
    /// Only NGUI touch ID -1, the left mouse button, is handled. The first press records the touch,
    /// and a release clears state only when it comes from that same touch.
    /// </summary>
    public virtual void OnPress (bool isPressed)
    {
        if (UICamera.currentTouchID != -1) return;

        if (isPressed)
        {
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
    /// A drag starts only if this component is enabled and the dragging touch is the one recorded
    /// by OnPress.
    /// </summary>
    public virtual void OnDragStart ()
    {
        if (UICamera.currentTouchID != -1) return;
        if (!enabled || (mTouch != UICamera.currentTouch)) return;

        StartDragging();
    }

    /// <summary>
    /// Runs on the pressed row. The source's mDragging is never set, so each call spawns a new
    /// clone while the source stays in the layout.
    /// </summary>
    public virtual void StartDragging()
    {
        // Remove the pressed event
        if (!mDragging)
        {
            // Clearing the source's pressed flag means its own release handling no longer matches
            // this touch.
            mPressed = false;

            var selection = Instantiate(Resources.Load("BuildingPalette_CategoryItem")) as GameObject;

            // get components
            var sourceCategoryItem = GetComponent<BuildingPalette_CategoryItem>();
            var destCategoryItem = selection.GetComponent<BuildingPalette_CategoryItem>();

            // copy sourceCategoryItem to destCategoryItem
            destCategoryItem.CopyFrom(sourceCategoryItem);

            // setup dest
            selection.transform.SetParent(transform.parent);
            // The clone takes the source's local placement under the same parent, so it starts
            // exactly over the pressed row.
            selection.transform.localPosition = transform.localPosition;
            selection.transform.localRotation = transform.localRotation;
            selection.transform.localScale = transform.localScale;
            // The clone's drag component must be enabled for it to receive the forwarded drag
            // events.
            destCategoryItem.dragDropItem.enabled = true;

            // setup widget
            var sourceWidget = GetComponent<UIWidget>();
            var destWidget = selection.GetComponent<UIWidget>();
            // The clone is always one row tall (28), even when the source is a main category whose
            // widget also spans its sub rows.
            destWidget.height = UIDragDropItem_BuildingPalette_Category_Item.MAINCATEGORY_HEIGHT;
            destWidget.width = sourceWidget.width;
            // One depth above the source, so the clone draws on top of the rows it passes over.
            destWidget.depth++;

            // setup button color
            var dstButtonColor = selection.GetComponent<SBButtonColor>();
            // The colour is copied only when both objects carry SBButtonColor.
            if (dstButtonColor != null && GetComponent<SBButtonColor>() != null)
            {
                dstButtonColor.defaultColor = GetComponent<SBButtonColor>().defaultColor;
            }

            // Pointing every field of the NGUI touch at the clone redirects the following OnDrag
            // and OnDragEnd events from the source to the clone.
            if (mTouch != null)
            {
                mTouch.current = selection;
                mTouch.pressed = selection;
                mTouch.dragged = selection;
                mTouch.last = selection;
            }

            // setup drag drop
            var dragDrop = selection.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>();
            // The fields are set before Start runs, so the clone begins pressed and dragging.
            // Start then recomputes the main category flag from the clone's own bucket and records
            // the current scroll offset. OnDragDropStart then detaches the clone into the drag
            // root.
            dragDrop.m_isForDraggingMainCategory = m_isForDraggingMainCategory;
            dragDrop.m_draggingOriginalCategoryItem = sourceCategoryItem;
            dragDrop.mTouch = mTouch;
            dragDrop.mPressed = true;
            dragDrop.mDragging = true;
            dragDrop.Start();
            dragDrop.OnDragDropStart();

            // The touch is restored as current only when NGUI has none. The source then drops its
            // reference, leaving the clone as the sole holder of the touch.
            if(UICamera.currentTouch == null) UICamera.currentTouch = mTouch;
            mTouch = null;
        }
    }

    /// <summary>
    /// Converts the pixel delta to UI units with the root's pixelSizeAdjustment. mRoot is set only
    /// in OnDragDropStart, so this needs that call to have run on the same object, as it has for
    /// the clone.
    /// </summary>
    public virtual void OnDrag (Vector2 delta)
    {
        if (UICamera.currentTouchID != -1) return;

        OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
    }

    public virtual void OnDragEnd ()
    {
        if (UICamera.currentTouchID != -1) return;

        StopDragging();
    }

    /// <summary>
    /// Uses this object as the drop surface; the drop target itself comes from the state left by
    /// the last OnDragDropMove.
    /// </summary>
    public void StopDragging()
    {
        OnDragDropRelease(gameObject);
    }

    protected virtual void OnDragDropStart ()
    {
        if (UICamera.currentTouchID != -1) return;

        // If a drag scroll view is present, disable it
        if (mDragScrollView != null) mDragScrollView.enabled = false;

        // Disable the collider so that it doesn't intercept events
        if (mButton != null)
        {
            mButton.isEnabled = false;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = false;
        }

        // Remember the previous values
        mParent = mTrans.parent;
        // Root, grid and table are looked up from the original parent before reparenting, so the
        // layout that lost the clone can be told to reposition.
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        if (UIDragDropRoot.root != null)
        {
            // The clone moves under the nearest UIDragDropRoot above its original parent, so the
            // list's layout no longer places it.
            mTrans.parent = NGUITools.FindInParents<UIDragDropRoot>(mParent).transform;
        }

        // Notify the widgets that the parent has changed
        Vector3 pos = mTrans.localPosition;
        // z is zeroed after reparenting, so the clone sits in the plane of its new parent.
        pos.z = 0f;
        mTrans.localPosition = pos;

        TweenPosition tp = GetComponent<TweenPosition>();
        // Tween and spring are stopped so they cannot pull the clone back while it follows the
        // pointer.
        if (tp != null) tp.enabled = false;

        SpringPosition sp = GetComponent<SpringPosition>();
        if (sp != null) sp.enabled = false;

        NGUITools.MarkParentAsChanged(gameObject);

        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;

        // for auto scroll
        BuildingPalette_Category.current.AddOnAutoScrollMoveEvent(OnAutoScrollMove);
    }

    /// <summary>
    /// Acts only on a clone. When the panel's clip offset has moved, the clone moves by the same
    /// amount and the new offset is stored, e.g. an offset going from -100 to -130 moves it by -30.
    /// </summary>
    void Update()
    {
        if (!mDragging) return;

        // for auto scroll
        if (m_prevScrollPosition != BuildingPalette_Category.current.uiPanel.clipOffset.y)
        {
            transform.localPosition = transform.localPosition + new Vector3(0f, BuildingPalette_Category.current.uiPanel.clipOffset.y - m_prevScrollPosition, 0f);
            m_prevScrollPosition = BuildingPalette_Category.current.uiPanel.clipOffset.y;                
        }
    }

    /// <summary>
    /// Each move recomputes the drop target, the above/below flag and the drop line's y. It then
    /// asks the category view to highlight that y and remembers the kind of line drawn.
    /// </summary>
    protected virtual void OnDragDropMove (Vector2 delta)
    {
        if (UICamera.currentTouchID != -1) return;

        // Drag the object along with the touch
        mTrans.localPosition += (Vector3)delta;

        // Determine what we've dropped the object on
        var surface = UICamera.currentTouch.current;
        if (surface == this) return;
        // Over no object, or one with no parent, auto scroll is stopped and the previous target is
        // kept.
        if (surface == null || surface.transform.parent == null)
        {
            BuildingPalette_Category.current.CheckAutoScrollMove(0f, true);
            return;
        }

        UICamera.hoveredObject = gameObject;

        // find target categoryItem
        bool isScrollViewArea = false;
        BuildingPalette_CategoryItem mainCategory, subCategory;
        // Over anything other than a row or the category scroll area, auto scroll stops and the
        // target is cleared, so a release there only cleans up.
        if (!CheckTouchedItem(surface.transform, out mainCategory, out subCategory, out isScrollViewArea))
        {
            BuildingPalette_Category.current.CheckAutoScrollMove(0f, true);

            // reset the last touched items of this
            m_lastTouchedCategoryItem = null;
            return;
        }

        // Over a usable area, auto scroll is driven by the clone's y.
        BuildingPalette_Category.current.CheckAutoScrollMove(mTrans.localPosition.y, false);

        // when touch the dragging item
        if ((mainCategory == m_draggingCategoryItem) || (subCategory == m_draggingCategoryItem)) return;

        // The defaults are None and 0. A sub category drag over the bare scroll area keeps None,
        // so releasing there changes no order.
        BuildingPalette_Category.DragDropHighlightType highlightType = BuildingPalette_Category.DragDropHighlightType.None;
        float posY = 0f;
        m_IsAboveTheLastTouchedCategoryItem = false;
        if (isScrollViewArea)
        {
            if (m_isForDraggingMainCategory)
            {
                highlightType = BuildingPalette_Category.DragDropHighlightType.LineMainCategory;

                var mainCategoryItemsInCategory = BuildingPalette_Category.current.flowlayout.GetChildList();

                // Over the bare scroll area a main category drop is placed only at the ends. At or
                // above y 0 it goes before the first main row with the line at 0; otherwise it
                // goes after the last main row.
                if (mTrans.localPosition.y >= 0)
                {
                    posY = 0f;
                    m_lastTouchedCategoryItem = mainCategoryItemsInCategory[0].GetComponent<BuildingPalette_CategoryItem>();
                    m_IsAboveTheLastTouchedCategoryItem = true;
                }
                else
                {
                    posY = mainCategoryItemsInCategory[mainCategoryItemsInCategory.Count - 1].localPosition.y + mainCategoryItemsInCategory[mainCategoryItemsInCategory.Count - 1].GetComponent<UIWidget>().height;
                    m_lastTouchedCategoryItem = mainCategoryItemsInCategory[mainCategoryItemsInCategory.Count - 1].GetComponent<BuildingPalette_CategoryItem>();
                }
            }
        }
        else
        {
            if (m_isForDraggingMainCategory)
            {
                highlightType = BuildingPalette_Category.DragDropHighlightType.LineMainCategory;

                var mainCategoryItemsInCategory = BuildingPalette_Category.current.flowlayout.GetChildList();
                // The clone's vertical centre is its y minus 14. A row matches when that point
                // lies between its top and bottom: the upper half puts the line on the row's top
                // with the drop above, and the lower half puts it on the bottom with the drop
                // below. Example: a row at y -56 with height 28 spans -56 to -84 with its middle
                // at -70. A clone at -60 gives -74, below the middle, so posY is -84 and the drop
                // goes after that row.
                var draggingPosY = transform.localPosition.y - UIDragDropItem_BuildingPalette_Category_Item.MAINCATEGORY_HEIGHT / 2;
                // If no row spans the point, posY stays 0 and m_lastTouchedCategoryItem keeps its
                // previous value, with the above flag false.
                for (int i = 0; i < mainCategoryItemsInCategory.Count; i++)
                {
                    var mainCategoryItem = mainCategoryItemsInCategory[i];
                    var topOfMainCategoryItem = mainCategoryItem.transform.localPosition.y;
                    var bottomOfMainCategoryItem = mainCategoryItem.transform.localPosition.y - mainCategoryItem.GetComponent<UIWidget>().height;
                    var middleOfMainCategoryItem = mainCategoryItem.transform.localPosition.y - mainCategoryItem.GetComponent<UIWidget>().height / 2;

                    if ((draggingPosY <= topOfMainCategoryItem) && (draggingPosY >= bottomOfMainCategoryItem))
                    {
                        if (draggingPosY > middleOfMainCategoryItem)
                        {
                            posY = topOfMainCategoryItem;
                            m_IsAboveTheLastTouchedCategoryItem = true;
                        }
                        else
                        {
                            posY = bottomOfMainCategoryItem;
                        }

                        m_lastTouchedCategoryItem = mainCategoryItem.GetComponent<BuildingPalette_CategoryItem>();
                        break;
                    }
                }
            }
            else
            {
                highlightType = BuildingPalette_Category.DragDropHighlightType.LineSubCategory;

                // A sub category can only move within the group it came from. Three parents up
                // from the pressed row is the object whose flowLayout holds the sibling sub rows.
                var originalParentMainCategoryItem = m_draggingOriginalCategoryItem.transform.parent.parent.parent;
                // The sub rows' area starts one header row (28) below the main row's top and ends
                // the main widget's height lower, e.g. a main row at -56 gives an area top of -84.
                var topOfOriginalParentMainCategoryItem = originalParentMainCategoryItem.localPosition.y - UIDragDropItem_BuildingPalette_Category_Item.MAINCATEGORY_HEIGHT;
                var bottomOfOriginalParentMainCategoryItem = topOfOriginalParentMainCategoryItem - originalParentMainCategoryItem.GetComponent<UIWidget>().height;
                var draggingPosY = transform.localPosition.y - UIDragDropItem_BuildingPalette_Category_Item.MAINCATEGORY_HEIGHT / 2;

                var subCategoryItemsInParentCategory = originalParentMainCategoryItem.GetComponent<BuildingPalette_CategoryItem>().flowLayout.GetChildList();

                // Beyond either end of that area, the drop is clamped to before the first sibling
                // or after the last one.
                if (draggingPosY >= topOfOriginalParentMainCategoryItem)
                {
                    posY = topOfOriginalParentMainCategoryItem - UIDragDropItem_BuildingPalette_Category_Item.MAINCATEGORY_HEIGHT;
                    m_lastTouchedCategoryItem = subCategoryItemsInParentCategory[0].GetComponent<BuildingPalette_CategoryItem>();
                    m_IsAboveTheLastTouchedCategoryItem = true;                            
                }
                else if (draggingPosY <= bottomOfOriginalParentMainCategoryItem)
                {
                    posY = bottomOfOriginalParentMainCategoryItem;
                    m_lastTouchedCategoryItem = subCategoryItemsInParentCategory[subCategoryItemsInParentCategory.Count - 1].GetComponent<BuildingPalette_CategoryItem>();
                }
                else
                {
                    for (int i = 0; i < subCategoryItemsInParentCategory.Count; i++)
                    {
                        var subCategoryItem = subCategoryItemsInParentCategory[i];
                        // Sub row positions are local to the group, so the area top is added to
                        // bring them into the clone's space; the half-row test then works as for
                        // main rows. Example: with an area top of -84, a sub row at local 0 with
                        // height 28 spans -84 to -112, with its middle at -98.
                        var topOfSubCategoryItem = subCategoryItem.transform.localPosition.y + topOfOriginalParentMainCategoryItem;
                        var bottomOfSubCategoryItem = subCategoryItem.transform.localPosition.y - subCategoryItem.GetComponent<UIWidget>().height + topOfOriginalParentMainCategoryItem;
                        var middleOfSubCategoryItem = subCategoryItem.transform.localPosition.y - subCategoryItem.GetComponent<UIWidget>().height / 2 + topOfOriginalParentMainCategoryItem;

                        if ((draggingPosY <= topOfSubCategoryItem) && (draggingPosY >= bottomOfSubCategoryItem))
                        {
                            if (draggingPosY > middleOfSubCategoryItem)
                            {
                                posY = topOfSubCategoryItem;
                                m_IsAboveTheLastTouchedCategoryItem = true;
                            }
                            else
                            {
                                posY = bottomOfSubCategoryItem;
                            }

                            m_lastTouchedCategoryItem = subCategoryItem.GetComponent<BuildingPalette_CategoryItem>();
                            break;
                        }
                    }
                }
            }
        }
        // The highlight kind is remembered because release reorders only when it is not None.
        BuildingPalette_Category.current.highlightItem(highlightType, posY);
        m_lastHighlightType = highlightType;
    }

    /// <summary>
    /// Returns true for a row or for the category scroll area. Only the touched object's parent is
    /// checked for a row component, and that row's bucket SubIndex decides main (0 or less) or sub.
    /// Otherwise the touched object itself must carry UIDragScrollViewModified and be named
    /// Category, which sets isScrollViewArea. On a false return all outputs stay null or false.
    /// </summary>
    private bool CheckTouchedItem(Transform touchingTransform, out BuildingPalette_CategoryItem mainCategory, out BuildingPalette_CategoryItem subCategory, out bool isScrollViewArea)
    {
        mainCategory = null;
        subCategory = null;
        isScrollViewArea = false;

        if (touchingTransform.parent != null)
        {
            var touchedBuildingPalette_CategoryItem = touchingTransform.parent.GetComponent<BuildingPalette_CategoryItem>();
            if (touchedBuildingPalette_CategoryItem != null)
            {
                if (touchedBuildingPalette_CategoryItem.Bucket.SubIndex <= 0)
                {
                    // touched item is main category
                    mainCategory = touchedBuildingPalette_CategoryItem;
                }
                else
                {
                    // touched item is sub category
                    subCategory = touchedBuildingPalette_CategoryItem;
                }
                return true;
            }
        }

        var dragScrollView = touchingTransform.GetComponent<UIDragScrollViewModified>();
        if ((dragScrollView != null) && dragScrollView.name.Equals("Category"))
        {
            isScrollViewArea = true;
            return true;
        }

        return false;
    }

    protected virtual void OnDragDropRelease (GameObject surface)
    {
        if (UICamera.currentTouchID != -1) return;

        // With no target, no row on the clone, or a drop onto the dragged bucket itself, release
        // only clears the highlight and auto scroll and destroys the clone.
        if ((m_draggingCategoryItem == null) || (m_lastTouchedCategoryItem == null) || (m_draggingCategoryItem.Bucket == m_lastTouchedCategoryItem.Bucket))
        {
            resetTouchedTarget();

            NGUITools.Destroy(gameObject);
            return;
        }
        Debug.Log("OnDragDropRelease: " + m_draggingCategoryItem.Bucket.BucketName + ", m_lastTouchedCategoryItem: " + m_lastTouchedCategoryItem.Bucket.BucketName + ", isAbove: " + m_IsAboveTheLastTouchedCategoryItem);

        if (m_draggingCategoryItem != null && m_lastHighlightType != BuildingPalette_Category.DragDropHighlightType.None)
        {
            List<Bucket> targetBucket = null;
            // The list reordered is the one for the current palette mode: CategoriesForBLMode for
            // Part and CategoriesForXPMode for Shape.
            if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Part)
            {
                targetBucket = PaletteDataBase.Instance.ActiveBuildingPalette.CategoriesForBLMode;
            }
            else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
            {
                targetBucket = PaletteDataBase.Instance.ActiveBuildingPalette.CategoriesForXPMode;
            }

            if (m_isForDraggingMainCategory)
            {
                // A main category moves with its whole group. Every bucket whose Index equals the
                // dragged bucket's Index is collected in list order, removed, and reinserted as
                // one block, so the group keeps its internal order.
                List<Bucket> otherSubCategoryBuckets = new List<Bucket>();
                foreach (Bucket bucket in targetBucket)
                {
                    if (bucket.Index == m_draggingCategoryItem.Bucket.Index)
                    {
                        otherSubCategoryBuckets.Add(bucket);
                    }
                }

                foreach (Bucket bucket in otherSubCategoryBuckets)
                {
                    targetBucket.Remove(bucket);
                }

                // The insert index is taken after the removal so it points into the shortened
                // list. If the target now sits at 3, "above" inserts at 3 and "below" inserts
                // after the last bucket of the target's group.
                var indexOfToMoveCategory = m_IsAboveTheLastTouchedCategoryItem
                    ? targetBucket.IndexOf(m_lastTouchedCategoryItem.Bucket)
                    : targetBucket.FindLastIndex(b => b.Index == m_lastTouchedCategoryItem.Bucket.Index) + 1;

                // A "below" drop lands after the target's whole group.
                targetBucket.InsertRange(indexOfToMoveCategory, otherSubCategoryBuckets);
            }
            else
            {
                // remove the dragging category from the list
                targetBucket.Remove(m_draggingCategoryItem.Bucket);

                // find index and insert 
                var indexOfToMoveCategory = targetBucket.IndexOf(m_lastTouchedCategoryItem.Bucket) + (m_IsAboveTheLastTouchedCategoryItem ? 0 : 1);

                // The index is taken after the removal. Example: from [a, b, X, c], dropping X
                // below c first gives [a, b, c]; c is at 2, adding 1 gives 3, and the result is
                // [a, b, c, X].
                targetBucket.Insert(indexOfToMoveCategory, m_draggingCategoryItem.Bucket);
            }

            // save it to serialize
            Preferences.Instance.BucketLibrary_CustomOrderConfig.UpadateCustomOrder(PaletteDataBase.Instance.ActiveBuildingPalette);

            // apply the new ordered list
            PaletteDataBase.Instance.ActiveBuildingPalette.NotifyCategoryChanged();
        }

        // Reached after a reorder or when the highlight kind was None; either way the clone's drag
        // ends here.
        resetTouchedTarget();

        // Destroy itself
        NGUITools.Destroy(gameObject);
    }

    protected virtual void OnDragDropEnd ()
    {
        if (UICamera.currentTouchID != -1) return;

        Debug.Log(UICamera.currentTouch);
    }

    /// <summary>
    /// Coroutine that waits until the end of the frame before re-enabling the drag scroll view.
    /// </summary>
    protected IEnumerator EnableDragScrollView ()
    {
        yield return new WaitForEndOfFrame();
        if (mDragScrollView != null) mDragScrollView.enabled = true;
    }

    /// <summary>
    /// Ends the drag's effects on the category view: it clears the dragged row, removes the
    /// highlight, stops auto scroll and unsubscribes OnAutoScrollMove. The unsubscription pairs
    /// with the subscription in OnDragDropStart, so later scrolls no longer call into the destroyed
    /// clone.
    /// </summary>
    protected void resetTouchedTarget()
    {
        m_draggingCategoryItem = null;
        BuildingPalette_Category.current.unhighlightItem();
        BuildingPalette_Category.current.CheckAutoScrollMove(0f, true);

        // for auto scroll
        BuildingPalette_Category.current.RemoveOnAutoScrollMoveEvent(OnAutoScrollMove);
    }

    /// <summary>
    /// True only on a drag clone, since mDragging is set nowhere else.
    /// </summary>
    public bool GetIsDragging()
    {
        return mDragging;
    }

    /// <summary>
    /// Auto scroll callback: it shifts the clone by the scroll delta so it stays under the pointer,
    /// and does nothing while mTrans is null.
    /// </summary>
    private void OnAutoScrollMove(float delta)
    {
        if (mTrans == null)
        {
            return;
        }
        // for auto scroll
        Vector3 newPosition = mTrans.localPosition;
        newPosition.y += delta;
        mTrans.localPosition = newPosition;
    }
}
