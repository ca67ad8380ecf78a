/*
 * Draws an elbow-shaped arrow that starts on the edge of a callout box and ends somewhere in the
 * step area, and lets the user drag both ends. UpdateAll reads the stored position from the meta's
 * data and the style from the parent callout's data. It caches the callout and step bounds, places
 * both points, and then redraws the head, the color, the lines and the controllers. Dragging moves
 * a point in local space and redraws the lines. On drag end, the start snaps to an edge, the end
 * is aligned with it, and the normalized position is saved through the injected wrapper. Data and
 * selection changes only set flags, and Update applies them on the next frame; drags rely on the
 * bounds that UpdateAll cached.
 */
using UnityEngine;

using Zenject;

public class Ins_PageDesign_CalloutArrowItem : MonoBehaviour
{
    /// <summary>
    /// Side of the callout bounds that a point lies on or is snapped to; None means the point is
    /// not within tolerance of any side.
    /// </summary>
    private enum CalloutEdgeT
    {
        None,
        Left,
        Right,
        Bottom,
        Top,
    }

    public delegate void VoidDelegate();

    BelleMexWrapper _belleMexWrapper;

    public UIWidget m_StartPoint;

    public UISprite m_StartLine;

    public UIWidget m_StartController;

    public UIWidget m_EndPoint;

    public UISprite m_EndLine;

    public UIWidget m_EndController;

    public UIWidget m_EndHead;

    public UISprite m_Corner;

    /// <summary>
    /// Bounds of the parent callout widget, refreshed only by UpdateAll. The start point is stored
    /// as a fraction of this box, and start drags are clamped to it.
    /// </summary>
    private Bounds m_cachedCalloutBounds;
    /// <summary>
    /// Bounds of the parent step widget, relative to this transform. The end point is stored as an
    /// offset from the start, as a fraction of this box's size.
    /// </summary>
    private Bounds m_cachedStepBounds;

    /// <summary>
    /// Last committed orientation. IsHorizontalFirst falls back to it when the start lies
    /// diagonally outside a corner of the callout. It is updated by UpdateAll and after each drag
    /// end.
    /// </summary>
    private bool m_prevIsHorizontalFirst = false;
    /// <summary>
    /// True when the first segment runs horizontally and the second vertically. It is recomputed on
    /// every line redraw.
    /// </summary>
    private bool m_isHorizontalFirst = false;
    /// <summary>
    /// Thickness already multiplied by ComponentScale; it is used when
    /// UpdateLinesBetweenStartAndEnd gets no thickness.
    /// </summary>
    private int m_thickness = 0;
    private Ins_StyleHelper.ArrowStyleT m_arrowType = Ins_StyleHelper.ArrowStyleT.None;

    private bool m_isSelected = false;
    private bool m_isForRendering = false;

    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper)
    {
        _belleMexWrapper = belleMexWrapper;
    }

    public Ins_PageDesign_StepItem_Callout ParentCalloutItem { get; set; }

    /// <summary>
    /// Reads through ParentCalloutItem, so that property must be set before any layout or drag code
    /// runs.
    /// </summary>
    public int ComponentScale { get { return ParentCalloutItem.ComponentScale; } }

    /// <summary>
    /// Current selected   
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            // Only a real change raises the flag, so repeated assignments of the same value do not
            // force a controller refresh.
            if (m_isSelected == value) return;
            m_isSelected = value;
            IsNeedUpdateSelectionState = true;
        }
    }



    /// <summary>
    /// Flag to tell update got changed
    /// </summary>
    private bool IsNeedUpdateSelectionState { get; set; }

    /// <summary>
    /// Over state
    /// </summary>
    private bool IsHover { get; set; }

    /// <summary>
    /// When true, HandleSelectingComponentChanged does not force a selection refresh; only an
    /// actual change of IsSelected schedules one.
    /// </summary>
    public bool IsForRendering
    {
        get
        {
            return m_isForRendering;
        }
        set
        {
            m_isForRendering = value;
        }
    }

    public Ins_PageDesign_CalloutArrowItemMeta m_ItemMeta = null;

    public Ins_PageDesign_CalloutArrowItemMeta CallOutArrowItemMeta
    {
        get
        {
            return m_ItemMeta;
        }
        set
        {
            // Reassigning the same meta returns early, which avoids subscribing HandleDataChanged
            // twice. The setter itself does not schedule a redraw; that needs UpdateAll or an
            // onChanged from the meta.
            if (m_ItemMeta == value)
            {
                return;
            }
            // Unsubscribes from the old meta first, so only the current meta can trigger updates.
            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
        }
    }

    private bool IsNeedUpdateAll { get; set; }

    private void AddEventHandler()
    {
        if (m_ItemMeta == null)
        {
            return;
        }
        m_ItemMeta.onChanged += HandleDataChanged;
    }
    private void RemoveEventHander()
    {
        if (m_ItemMeta == null)
        {
            return;
        }
        m_ItemMeta.onChanged -= HandleDataChanged;
    }

    /// <summary>
    /// Only sets a flag, so several data changes in one frame lead to a single UpdateAll in the
    /// next Update.
    /// </summary>
    private void HandleDataChanged()
    {
        IsNeedUpdateAll = true;
    }

    // Use this for initialization
    void Start()
    {
        // Both controllers get drag handlers; only the start controller gets a drag-start handler.
        // Clicks on either controller, on both line colliders and on the head all select this
        // arrow.
        UIEventListener objControllerEventListener_Start = m_StartController.GetComponent<UIEventListener>();
        UIEventListener objControllerEventListener_End = m_EndController.GetComponent<UIEventListener>();
        objControllerEventListener_Start.onDragStart = OnDragStart_StartPoint;
        objControllerEventListener_Start.onDrag = OnDrag_StartPoint;
        objControllerEventListener_Start.onDragEnd = OnDragEnd_StartPoint;
        objControllerEventListener_End.onDrag = OnDrag_EndPoint;
        objControllerEventListener_End.onDragEnd = OnDragEnd_EndPoint;
        objControllerEventListener_Start.onClick = OnClick;
        objControllerEventListener_End.onClick = OnClick;

        // Each line sprite needs a child named "Collider" with a UIEventListener, otherwise this
        // lookup fails.
        UIEventListener objStartSprite = m_StartLine.transform.Find("Collider").GetComponent<UIEventListener>();
        objStartSprite.onClick = OnClick;
        UIEventListener objEndSprite = m_EndLine.transform.Find("Collider").GetComponent<UIEventListener>();
        objEndSprite.onClick = OnClick;
        m_EndHead.GetComponent<UIEventListener>().onClick = OnClick;

        // Subscribes to a static event, which OnDestroy removes again so a destroyed item is no
        // longer called.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;

        // Syncs with whatever is selected at startup instead of waiting for the next change.
        HandleSelectingComponentChanged();
    }
    private void OnDestroy()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
        RemoveEventHander();
    }
    private void HandleSelectingComponentChanged()
    {
        // Selected only when the page view's selected arrow meta is this item's meta and the
        // selected type is CallOutArrow. Unlike OnClick, this reads
        // Ins_PageDesign_PageView.Current without a null check.
        IsSelected = Ins_PageDesign_PageView.Current.SelectingCalloutArrowItemMeta ==
            CallOutArrowItemMeta &&
            Ins_PageDesign_PageView.Current.SelectingComponentType ==
            Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow;
        if (IsForRendering == false)
        {
            IsNeedUpdateSelectionState = true;
        }
    }

    private void OnHover(GameObject obj, bool isOver)
    {
        IsHover = isOver;
        IsNeedUpdateSelectionState = true;
    }





    private void OnClick(GameObject go)
    {
        if (Ins_PageDesign_PageView.Current != null)
        {
            // Selection is requested from the page view rather than by setting IsSelected here.
            Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutArrowItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
        }
    }


    /// <summary>
    /// The drag controllers are shown only while the arrow is selected.
    /// </summary>
    public void SetEnabledController(bool value)
    {
        m_StartController.gameObject.SetActive(value);
        m_EndController.gameObject.SetActive(value);
    }


    private void Update()
    {
        // A full update wins and returns early, because UpdateAll ends with UpdateSelectionState,
        // which clears the selection flag as well.
        if (IsNeedUpdateAll == true)
        {
            IsNeedUpdateAll = false;
            UpdateAll();
            return;
        }
        if (IsNeedUpdateSelectionState == true)
        {
            UpdateSelectionState();
        }
    }

    public void UpdateAll()
    {
        // Requires the meta, its ParentCalloutMeta, ParentCalloutItem and that item's
        // ParentStepItem to all be set.
        Ins_CalloutArrowItemData itemData = m_ItemMeta.ItemData;
        CallOutItemData parentItemData = m_ItemMeta.ParentCalloutMeta.ItemData;

        Vector4 arrowPosition = itemData.ArrowPosition;
        Ins_StyleHelper.ArrowStyleT arrowType = parentItemData.ArrowStyle;
        Color color = parentItemData.ArrowColor;
        // For example, an arrow thickness of 2 at ComponentScale 2 gives 4 pixels.
        int thickness = parentItemData.ArrowThickness * ComponentScale;

        // An all-zero position is treated as unplaced. The default starts at x = 0.5 of the
        // callout width on its bottom edge (y fraction 0). The end sits 0.1 of the step height
        // below the start.
        if (arrowPosition.Equals(Vector4.zero))
        {
            arrowPosition = new Vector4(0.5f, 0, 0, -0.1f);
        }

        // With no arrow style, both points are hidden and the method returns before the bounds,
        // m_thickness and m_arrowType are updated, so they keep their previous values.
        if (arrowType == Ins_StyleHelper.ArrowStyleT.None)
        {
            m_StartPoint.gameObject.SetActive(false);
            m_EndPoint.gameObject.SetActive(false);
            return;
        }
        else
        {
            m_StartPoint.gameObject.SetActive(true);
            m_EndPoint.gameObject.SetActive(true);
        }
        m_thickness = thickness;
        m_arrowType = arrowType;

        m_cachedCalloutBounds = ParentCalloutItem.GetComponent<UIWidget>().CalculateBounds();
        m_cachedStepBounds = ParentCalloutItem.ParentStepItem.GetComponent<UIWidget>().CalculateBounds(transform);

        // Turns the normalized Vector4 into local positions using the bounds cached just above, so
        // the bounds must be cached first.
        CalculateArrowLocalPosition(arrowPosition, out Vector3 startPosition, out Vector3 endPosition);
        SetStartPoint(startPosition);
        SetEndPoint(endPosition);

        // Also stored as the previous orientation, so the corner-region fallback in
        // IsHorizontalFirst starts from the freshly laid-out arrow.
        m_prevIsHorizontalFirst = m_isHorizontalFirst = IsHorizontalFirst();

        UpdateArrowEndHead(arrowType, thickness);
        // Runs after UpdateArrowEndHead, because UpdateColor only tints active head sprites and
        // the head sprite was just activated there.
        UpdateColor(color);
        UpdateLinesBetweenStartAndEnd();

        UpdateSelectionState();
    }

    private void UpdateArrowEndHead(Ins_StyleHelper.ArrowStyleT arrowType, int thickness = -1)
    {
        // The head needs children named Arrow1 and Arrow2.
        UISprite objArrow1 = m_EndHead.transform.Find("Arrow1").GetComponent<UISprite>();
        UISprite objArrow2 = m_EndHead.transform.Find("Arrow2").GetComponent<UISprite>();
        UISprite objActiveSprite;
        // TriangleEmpty shows Arrow1, TriangleFilled shows Arrow2, and every other style hides
        // both.
        if (arrowType == Ins_StyleHelper.ArrowStyleT.TriangleEmpty)
        {
            objArrow1.gameObject.SetActive(true);
            objArrow2.gameObject.SetActive(false);
            objActiveSprite = objArrow1;
        }
        else if (arrowType == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
        {
            objArrow1.gameObject.SetActive(false);
            objArrow2.gameObject.SetActive(true);
            objActiveSprite = objArrow2;
        }
        else
        {
            objArrow1.gameObject.SetActive(false);
            objArrow2.gameObject.SetActive(false);
            objActiveSprite = null;
        }

        if (thickness > 0)
        {
            // The head scales with half the thickness; for example, thickness 6 gives a scale of
            // 3.
            float arrowScale = thickness / 2f;
            m_EndHead.transform.localScale = new Vector3(arrowScale, arrowScale, 1);

            string halfSuffix = "-half";

            if (objActiveSprite != null)
            {
                // Below 4 pixels the "-half" sprite variant is used. The suffix check keeps this
                // idempotent: thickness 3 turns "name" into "name-half", and a later thickness of
                // 4 strips it back to "name".
                if (thickness < 4)
                {
                    if (objActiveSprite.spriteName.EndsWith(halfSuffix) == false)
                    {
                        objActiveSprite.spriteName += halfSuffix;
                    }
                }
                else
                {
                    if (objActiveSprite.spriteName.EndsWith(halfSuffix) == true)
                    {
                        objActiveSprite.spriteName = objActiveSprite.spriteName.Substring(0, objActiveSprite.spriteName.Length - halfSuffix.Length);
                    }
                }
            }
        }
    }

    private void UpdateColor(Color color)
    {
        m_StartLine.color = color;
        m_EndLine.color = color;

        // GetComponentsInChildren without includeInactive only returns active sprites, so a hidden
        // head sprite keeps its old color.
        UISprite[] listArrowSprites = m_EndHead.GetComponentsInChildren<UISprite>();
        foreach (UISprite objSprite in listArrowSprites)
        {
            objSprite.color = color;
        }

        m_Corner.color = color;
    }

    /// <summary>
    /// Inverse of CalculateArrowLocalPosition. For example, with callout min (0,0), size (200,100)
    /// and start (100,0), xy becomes (0.5,0). With the end at (100,-30) and a step size of
    /// (400,300), zw becomes (0,-0.1).
    /// </summary>
    private Vector4 CalculateArrowPosition()
    {
        Vector3 startPosition = m_StartPoint.transform.localPosition;
        Vector2 arrowPositionMin = new Vector2((startPosition.x - m_cachedCalloutBounds.min.x) / m_cachedCalloutBounds.size.x, (startPosition.y - m_cachedCalloutBounds.min.y) / m_cachedCalloutBounds.size.y);

        Vector3 vecDistance = m_EndPoint.transform.localPosition - startPosition;
        vecDistance.x = vecDistance.x / m_cachedStepBounds.size.x;
        vecDistance.y = vecDistance.y / m_cachedStepBounds.size.y;

        return new Vector4(arrowPositionMin.x, arrowPositionMin.y, vecDistance.x, vecDistance.y);
    }

    private void CalculateArrowLocalPosition(Vector4 arrowPosition, out Vector3 startPosition, out Vector3 endPosition)
    {
        // The start is the callout min plus a fraction of the callout size, and the end is the
        // start plus a fraction of the step size. With the numbers above, (0.5,0,0,-0.1) gives a
        // start of (100,0) and an end of (100,-30).
        startPosition = m_cachedCalloutBounds.min + new Vector3(m_cachedCalloutBounds.size.x * arrowPosition.x, m_cachedCalloutBounds.size.y * arrowPosition.y, 0);
        endPosition = startPosition + new Vector3(m_cachedStepBounds.size.x * arrowPosition.z, m_cachedStepBounds.size.y * arrowPosition.w, 0);
    }

    private void OnDragStart_StartPoint(GameObject go)
    {
    }

    /// <summary>
    /// The drag delta is ignored. The mouse position goes from screen to world through the UI
    /// camera, then into the callout widget's local space.
    /// </summary>
    public void OnDrag_StartPoint(GameObject go, Vector2 delta)
    {
        var objWidget = ParentCalloutItem.GetComponent<UIWidget>();
        var mousePosition = Input.mousePosition;
        var world = UICamera.currentCamera.ScreenToWorldPoint(mousePosition);
        var local = objWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(world);

        // Clamping keeps the start on or inside the cached callout bounds.
        local.x = Mathf.Min(m_cachedCalloutBounds.max.x, Mathf.Max(m_cachedCalloutBounds.min.x, local.x));
        local.y = Mathf.Min(m_cachedCalloutBounds.max.y, Mathf.Max(m_cachedCalloutBounds.min.y, local.y));

        SetStartPoint(local);
        UpdateLinesBetweenStartAndEnd();
    }

    public void OnDragEnd_StartPoint(GameObject go)
    {
        var startPosition = m_StartPoint.transform.localPosition;
        var endPosition = m_EndPoint.transform.localPosition;

        // If FindTargetEdge returns None, the start is not moved onto any edge.
        var edgeT = FindTargetEdge(m_cachedCalloutBounds, startPosition, endPosition, m_isHorizontalFirst);
        if (edgeT == CalloutEdgeT.Left)
        {
            startPosition.x = m_cachedCalloutBounds.min.x;
        }
        else if (edgeT == CalloutEdgeT.Right)
        {
            startPosition.x = m_cachedCalloutBounds.max.x;
        }
        else if (edgeT == CalloutEdgeT.Bottom)
        {
            startPosition.y = m_cachedCalloutBounds.min.y;
        }
        else if (edgeT == CalloutEdgeT.Top)
        {
            startPosition.y = m_cachedCalloutBounds.max.y;
        }
        // Passing true aligns the end with the start according to the current orientation, so the
        // saved arrow is a clean elbow or a straight line.
        SetStartPoint(startPosition, true);

        UpdateLinesBetweenStartAndEnd();
        // Commits the orientation that was used during the drag as the fallback for later layouts.
        m_prevIsHorizontalFirst = m_isHorizontalFirst;

        // Saves the position in the same normalized form that UpdateAll reads back.
        _belleMexWrapper.Ins_PageDesign_ChangeSubModelCalloutArrowPosition(CallOutArrowItemMeta.ItemData, CalculateArrowPosition(), true);
    }

    /// <summary>
    /// Unlike the start, the end is not clamped and may go anywhere.
    /// </summary>
    public void OnDrag_EndPoint(GameObject go, Vector2 delta)
    {
        var objWidget = ParentCalloutItem.GetComponent<UIWidget>();
        var mousePosition = Input.mousePosition;
        var world = UICamera.currentCamera.ScreenToWorldPoint(mousePosition);
        var local = objWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(world);

        SetEndPoint(local);
        UpdateLinesBetweenStartAndEnd();
    }

    public void OnDragEnd_EndPoint(GameObject go)
    {
        var endPosition = m_EndPoint.transform.localPosition;
        SetEndPoint(endPosition, true);

        UpdateLinesBetweenStartAndEnd();
        m_prevIsHorizontalFirst = m_isHorizontalFirst;

        _belleMexWrapper.Ins_PageDesign_ChangeSubModelCalloutArrowPosition(CallOutArrowItemMeta.ItemData, CalculateArrowPosition(), true);
    }



    /// <summary>
    /// Sides are checked in the order left, right, bottom, top with a tolerance of 2 ×
    /// ComponentScale, so a point near a corner reports Left or Right.
    /// </summary>
    private CalloutEdgeT FindOnEdge(Bounds bounds, Vector3 point)
    {
        CalloutEdgeT result = CalloutEdgeT.None;
        if (Vertex.FastCompare(point.x, bounds.min.x, 2 * ComponentScale) == 0)
        {
            result = CalloutEdgeT.Left;
        }
        else if (Vertex.FastCompare(point.x, bounds.max.x, 2 * ComponentScale) == 0)
        {
            result = CalloutEdgeT.Right;
        }
        else if (Vertex.FastCompare(point.y, bounds.min.y, 2 * ComponentScale) == 0)
        {
            result = CalloutEdgeT.Bottom;
        }
        else if (Vertex.FastCompare(point.y, bounds.max.y, 2 * ComponentScale) == 0)
        {
            result = CalloutEdgeT.Top;
        }
        return result;
    }

    private CalloutEdgeT FindTargetEdge(Bounds bounds, Vector3 startPoint, Vector3 endPoint, bool isHorizontalFirst)
    {
        // A start that already lies on an edge keeps that edge.
        var startResult = FindOnEdge(bounds, startPoint);
        if (startResult == CalloutEdgeT.None)
        {
            // When the end is inside the callout, the edge nearest to the start is used.
            if (m_cachedCalloutBounds.Contains(endPoint))
            {
                // find nearest edge
                startResult = FindNearestEdge(bounds, startPoint);
            }
            else
            {
                // Otherwise the edge faces the end along the first segment's axis. If the end is
                // not beyond the bounds on that axis, the result stays None.
                if (isHorizontalFirst)
                {
                    if (endPoint.x > bounds.max.x)
                        startResult = CalloutEdgeT.Right;
                    else if (endPoint.x < bounds.min.x)
                        startResult = CalloutEdgeT.Left;
                }
                else
                {
                    if (endPoint.y > bounds.max.y)
                        startResult = CalloutEdgeT.Top;
                    else if (endPoint.y < bounds.min.y)
                        startResult = CalloutEdgeT.Bottom;
                }
            }
        }
        return startResult;
    }

    /// <summary>
    /// Returns the edge the point already lies on, or else the side with the smallest absolute
    /// distance. Ties favor Left over Right, Bottom over Top, and the horizontal side over the
    /// vertical. Example: bounds (0,0)-(200,100) and point (30,80) give left 30 and top 20, so the
    /// result is Top. Every call is logged.
    /// </summary>
    private CalloutEdgeT FindNearestEdge(Bounds bounds, Vector3 point)
    {
        CalloutEdgeT result = FindOnEdge(bounds, point);
        if (result == CalloutEdgeT.None)
        {
            Vector2 distanceFromMin = bounds.min - point;
            Vector2 distanceFromMax = bounds.max - point;

            float distanceLeft = Mathf.Abs(distanceFromMin.x);
            float distanceRight = Mathf.Abs(distanceFromMax.x);
            float distanceBottom = Mathf.Abs(distanceFromMin.y);
            float distanceTop = Mathf.Abs(distanceFromMax.y);

            bool isSmallerThenRight = distanceLeft <= distanceRight;
            bool isSmallerThenTop = distanceBottom <= distanceTop;
            if (isSmallerThenRight)
            {
                if (isSmallerThenTop)
                {
                    result = distanceLeft <= distanceBottom ? CalloutEdgeT.Left : CalloutEdgeT.Bottom;
                }
                else
                {
                    result = distanceLeft <= distanceTop ? CalloutEdgeT.Left : CalloutEdgeT.Top;
                }
            }
            else
            {
                if (isSmallerThenTop)
                {
                    result = distanceRight <= distanceBottom ? CalloutEdgeT.Right : CalloutEdgeT.Bottom;
                }
                else
                {
                    result = distanceRight <= distanceTop ? CalloutEdgeT.Right : CalloutEdgeT.Top;
                }
            }
        }

        Debug.Log($"FindNearestEdge p={point}, bounds.min={bounds.min}, bounds.max={bounds.max} -> {result}");
        return result;
    }
    public void SetStartPoint(Vector3 startPosition, bool onDragEnd = false)
    {
        // Coordinates are truncated toward zero, so -3.7 becomes -3.
        m_StartPoint.transform.localPosition = new Vector2((int)startPosition.x, (int)startPosition.y);
        if (onDragEnd == true)
        {
            // A non-zero head offset means the last layout drew a straight single segment. The end
            // is then moved onto the start's row (horizontal-first) or column, which removes the
            // small offset that was within tolerance.
            if (m_EndHead.transform.localPosition.Equals(Vector3.zero) == false)
            {
                if (m_isHorizontalFirst == true)
                {
                    m_EndPoint.transform.localPosition = new Vector2(m_EndPoint.transform.localPosition.x, m_StartPoint.transform.localPosition.y);
                }
                else
                {
                    m_EndPoint.transform.localPosition = new Vector2(m_StartPoint.transform.localPosition.x, m_EndPoint.transform.localPosition.y);
                }
            }
        }
    }
    public void SetEndPoint(Vector3 endPosition, bool onDragEnd = false)
    {

        // Coordinates are truncated toward zero, as in SetStartPoint.
        m_EndPoint.transform.localPosition = new Vector2((int)endPosition.x, (int)endPosition.y);
        if (onDragEnd == true)
        {
            // 최종적으로 꺽인 모양으로 만들기 위해 캐고 EndPoint의 정사각형도 조정해줍니다.
            if (m_EndHead.transform.localPosition.Equals(Vector3.zero) == false)
            {
                // Same alignment rule as in SetStartPoint: the end takes the start's y when
                // horizontal-first and the start's x otherwise.
                if (m_isHorizontalFirst == true)
                {
                    m_EndPoint.transform.localPosition = new Vector2(m_EndPoint.transform.localPosition.x, m_StartPoint.transform.localPosition.y);
                }
                else
                {
                    m_EndPoint.transform.localPosition = new Vector2(m_StartPoint.transform.localPosition.x, m_EndPoint.transform.localPosition.y);
                }
            }
        }
    }

    private bool IsHorizontalFirst()
    {
        var startPosition = m_StartPoint.transform.localPosition;
        var endPosition = m_EndPoint.transform.localPosition;

        // true : ──┼
        // false : │
        //         ──► 
        bool result = false;

        // A start on a left or right edge goes horizontal first when the end lies outward of it. A
        // start on a bottom or top edge goes horizontal first only when the end lies back toward
        // the callout.
        var edgeT = FindOnEdge(m_cachedCalloutBounds, startPosition);
        if (edgeT == CalloutEdgeT.None)
        {
            if (m_cachedCalloutBounds.Contains(endPosition))
            {
                // With the end inside the callout and the nearest side being left or right, the
                // first segment is horizontal only when the y values match within ComponentScale.
                // For top or bottom, it is horizontal unless the x values match.
                var nearestEdgeT = FindNearestEdge(m_cachedCalloutBounds, startPosition);
                if (nearestEdgeT == CalloutEdgeT.Left || nearestEdgeT == CalloutEdgeT.Right)
                {
                    result = Vertex.FastCompare(startPosition.y, endPosition.y, 1 * ComponentScale) == 0;
                }
                else
                {
                    result = Vertex.FastCompare(startPosition.x, endPosition.x, 1 * ComponentScale) != 0;
                }
            }
            else
            {
                // With the end outside, a start strictly between the callout's y range goes
                // horizontal first, and a start strictly within its x range goes vertical. Corner
                // regions keep the previous orientation.
                if (startPosition.y > m_cachedCalloutBounds.min.y && startPosition.y < m_cachedCalloutBounds.max.y)
                {
                    result = true;
                }
                else if (startPosition.x > m_cachedCalloutBounds.min.x && startPosition.x < m_cachedCalloutBounds.max.x)
                {
                    result = false;
                }
                else
                {
                    result = m_prevIsHorizontalFirst;
                }
            }
        }
        else if (edgeT == CalloutEdgeT.Left)
        {
            result = endPosition.x <= startPosition.x;
        }
        else if (edgeT == CalloutEdgeT.Right)
        {
            result = endPosition.x >= startPosition.x;
        }
        else if (edgeT == CalloutEdgeT.Bottom)
        {
            result = endPosition.y > startPosition.y;
        }
        else if (edgeT == CalloutEdgeT.Top)
        {
            result = endPosition.y < startPosition.y;
        }
        return result;
    }

    private void UpdateLinesBetweenStartAndEnd(int thickness = -1)
    {
        if (thickness < 0)
        {
            thickness = m_thickness;
        }
        // Thickness is split into ceiling and floor halves, so 5 gives 3 and 2 and the total stays
        // exact.
        var outLeftAbs = Mathf.CeilToInt(thickness / 2f);
        var outRightAbs = Mathf.FloorToInt(thickness / 2f);

        var startPosition = m_StartPoint.transform.localPosition;
        var endPosition = m_EndPoint.transform.localPosition;
        var vecDistance = endPosition - startPosition;

        // ┕
        // ────
        var arrowWidth = 4;
        var cornerSize = 0;
        bool isArrow = m_arrowType != Ins_StyleHelper.ArrowStyleT.None;
        if (isArrow == true)
        {
            // The corner square and the straight-line extension use the full thickness, but only
            // when there is an arrow style.
            cornerSize = thickness;
        }

        // Recomputed on every redraw, so drag-end handlers read the orientation that matches the
        // current points.
        m_isHorizontalFirst = IsHorizontalFirst();

        if (m_isHorizontalFirst == true)
        {
            // The start point is rotated ±90 degrees so its child line points toward the end. The
            // line's length is set through its negative bottom anchor, equal to |dx|.
            var flipX = endPosition.x < startPosition.x;
            var rotateAngle = flipX ? -90 : 90;
            m_StartPoint.transform.localRotation = Quaternion.AngleAxis(rotateAngle, new Vector3(0, 0, 1));

            m_StartLine.bottomAnchor.absolute = (int)-(Mathf.Abs(vecDistance.x));
            m_StartLine.leftAnchor.absolute = -outLeftAbs;
            m_StartLine.rightAnchor.absolute = outRightAbs;

            // A cross offset within max(8 × ComponentScale, 3 × thickness) draws a straight arrow.
            // For example, with scale 1 and thickness 2 the tolerance is 8, so a dy of 7 hides the
            // second segment.
            if (Vertex.FastCompare(startPosition.y, endPosition.y, Mathf.Max(arrowWidth * ComponentScale * 2, thickness * 3)) == 0)
            {
                m_EndLine.gameObject.SetActive(false);
                if (isArrow == true)
                {
                    m_EndPoint.transform.localRotation = Quaternion.AngleAxis(rotateAngle + 180, new Vector3(0, 0, 1));
                    var ty = endPosition.y - startPosition.y;
                    // The head is shifted in the end point's rotated frame by dy, so it sits at
                    // the end of the start line rather than at the end point itself.
                    m_EndHead.transform.localPosition = new Vector3(flipX ? -ty : ty, 1, 0);
                    // The line is lengthened by cornerSize so it reaches under the head.
                    m_StartLine.bottomAnchor.absolute += cornerSize;
                }
            }
            else
            {
                // The end line is rotated 180 degrees when the end lies below the start, and its
                // length is |dy|.
                var isVertical = endPosition.y < startPosition.y;
                var endLineRotateAngle = isVertical ? 180 : 0;
                m_EndPoint.transform.localRotation = Quaternion.AngleAxis(endLineRotateAngle, new Vector3(0, 0, 1));

                // The end line is shortened by cornerSize at the junction, and the corner square
                // fills that gap.
                m_EndLine.topAnchor.absolute = -cornerSize;
                m_EndLine.bottomAnchor.absolute = (int)-(Mathf.Abs(vecDistance.y));
                m_EndLine.gameObject.SetActive(true);
                m_EndHead.transform.localPosition = Vector3.zero;
                if (isVertical == true)
                {
                    // The ceiling and floor halves are swapped for the rotated line so that both
                    // segments share the same edges.
                    m_EndLine.leftAnchor.absolute = -outRightAbs;
                    m_EndLine.rightAnchor.absolute = outLeftAbs;
                }
                else
                {
                    m_EndLine.leftAnchor.absolute = -outLeftAbs;
                    m_EndLine.rightAnchor.absolute = outRightAbs;
                }
                // The corner is placed at bottom minus top, which is -|dy| + cornerSize. For
                // example, dy -40 with thickness 4 puts a 4×4 corner at (0,-36).
                m_Corner.transform.localPosition = new Vector3(0, m_EndLine.bottomAnchor.absolute - m_EndLine.topAnchor.absolute, 0);
                m_Corner.width = thickness;
                m_Corner.height = thickness;
            }
        }
        else
        {
            // Vertical-first mirrors the horizontal case. The start line is rotated 0 or 180
            // degrees with length |dy|, and the end line is rotated ±90 degrees with length |dx|.
            var isVertical = endPosition.y < startPosition.y;
            var rotateAngle = isVertical ? 0 : 180;
            m_StartPoint.transform.localRotation = Quaternion.AngleAxis(rotateAngle, new Vector3(0, 0, 1));

            m_StartLine.bottomAnchor.absolute = (int)-(Mathf.Abs(vecDistance.y));
            m_StartLine.leftAnchor.absolute = -outLeftAbs;
            m_StartLine.rightAnchor.absolute = outRightAbs;

            if (Vertex.FastCompare(startPosition.x, endPosition.x, Mathf.Max(arrowWidth * ComponentScale * 2, thickness * 3)) == 0)
            {
                m_EndLine.gameObject.SetActive(false);
                if (isArrow == true)
                {
                    m_EndPoint.transform.localRotation = Quaternion.AngleAxis(rotateAngle + 180, new Vector3(0, 0, 1));
                    var tx = endPosition.x - startPosition.x;
                    m_EndHead.transform.localPosition = new Vector3(isVertical ? tx : -tx, 1, 0);
                    m_StartLine.bottomAnchor.absolute += cornerSize;
                }
            }
            else
            {
                // A true value means the end lies left of the start.
                var isHorizontal = endPosition.x < startPosition.x;
                var endLineRotateAngle = isHorizontal ? 90 : -90;
                m_EndPoint.transform.localRotation = Quaternion.AngleAxis(endLineRotateAngle, new Vector3(0, 0, 1));

                m_EndLine.topAnchor.absolute = -cornerSize;
                m_EndLine.bottomAnchor.absolute = (int)-(Mathf.Abs(vecDistance.x));
                m_EndLine.gameObject.SetActive(true);
                m_EndHead.transform.localPosition = Vector3.zero;
                if (isHorizontal == true)
                {
                    m_EndLine.leftAnchor.absolute = -outRightAbs;
                    m_EndLine.rightAnchor.absolute = outLeftAbs;
                }
                else
                {
                    m_EndLine.leftAnchor.absolute = -outLeftAbs;
                    m_EndLine.rightAnchor.absolute = outRightAbs;
                }
                m_Corner.transform.localPosition = new Vector3(0, m_EndLine.bottomAnchor.absolute - m_EndLine.topAnchor.absolute, 0);
                m_Corner.width = thickness;
                m_Corner.height = thickness;
            }
        }
    }

    private void UpdateSelectionState()
    {
        // Clears the flag and shows the controllers only while the arrow is selected.
        IsNeedUpdateSelectionState = false;
        SetEnabledController(IsSelected);
    }
}
