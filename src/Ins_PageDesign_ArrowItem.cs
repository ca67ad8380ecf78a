/*
 * Draws one arrow as a chain of segment widgets and lets the user select it, move it, move single
 * points, add points and change its depth. Events from the item meta only set dirty flags, and
 * Update acts on them at most once per frame: UpdateContents rebuilds the widgets when the point
 * count changes and rebinds all input handlers, then UpdateSelectionState shows or hides the frame
 * and the point handles. While the arrow or a point is dragged, the preview comes from the live
 * data or from a display offset. The finished edit is then sent to the injected BelleMexWrapper,
 * together with a copy of the point list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Script.InstructionMaker.PageDesign;
using Zenject;

/// <summary>
/// Scene view of one arrow: keeps a chain of segment widgets in step with
/// ItemMeta.ItemData.PointList, handles dragging the whole arrow or single points, and sends
/// finished edits through BelleMexWrapper so they can be undone.
/// </summary>
public class Ins_PageDesign_ArrowItem : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{

    /// <summary>
    /// Setting a different meta moves the three event subscriptions from the old meta to the new
    /// one and asks for a full redraw; the early return on the same value keeps the handlers from
    /// being added twice.
    /// </summary>
    public Ins_PageDesign_ArrowItemMeta ItemMeta
    {
        get
        {
            return m_ItemMeta;
        }
        set
        {
            if (m_ItemMeta == value) return;

            RemoveEventHander();

            m_ItemMeta = value;

            AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }

    public bool IsForRendering { get; set; }
    public int ComponentScale { get; set; }

    public bool IsNeedUpdateAll
    {
        get { return m_IsNeedUpdateAll; }
        set { m_IsNeedUpdateAll = value; }
    }
    public bool IsNeedUpdateDepth { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }
    /// <summary>
    /// Only stores the depth in the data; the DepthController takes it up in Update once
    /// IsNeedUpdateDepth has been raised.
    /// </summary>
    public int Depth
    {
        set
        {
            ItemMeta.ItemData.Depth = value;
        }
    }

    /// <summary>
    /// Colour of the point handle whose index equals ItemMeta.SelectedPointIndex; every other
    /// handle is drawn gray.
    /// </summary>
    public Color COLOR_FOR_ARROW_CONTROLLER = new Color(15f / 255f, 126f / 255f, 255f / 255f);

    void AddEventHandler()
    {
        if (m_ItemMeta == null) return;

        m_ItemMeta.onChanged += HandleChanged;
        m_ItemMeta.onDepthChanged += HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    void RemoveEventHander()
    {
        if (m_ItemMeta == null) return;

        m_ItemMeta.onChanged -= HandleChanged;
        m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    /// <summary>
    /// These handlers only raise flags, so several meta events in one frame still lead to a single
    /// refresh in Update.
    /// </summary>
    void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }
    void HandleDepthChanged()
    {
        IsNeedUpdateDepth = true;
    }
    void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// True while the pointer is over any segment line; UpdateSelectionState uses this to show the
    /// frame on hover as well as on selection.
    /// </summary>
    bool IsHover()
    {
        for (int i = 0; i < m_SegmentList.Count; ++i)
        {
            if (m_SegmentList[i].IsHover) return true;
        }

        return false;
    }


    Ins_PageDesign_ArrowItemMeta m_ItemMeta;
    bool m_IsNeedUpdateAll = true;

    public UIWidget m_MainWidget;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    public UIWidget m_Rect;
    public UIEventListener m_EventListener_Rect;
    public UIWidget m_SegmentContainer;
    public GameObject m_SegmentPrefab;
    public Ins_PageDesign_ArrowItem_EndSegment m_EndSegment;
    /// <summary>
    /// Position the dragged point had before the drag; OnDragEndController puts it back into the
    /// live data before it submits the edit.
    /// </summary>
    Vector2 m_Controller_DragStartPosition;
    /// <summary>
    /// While m_isDraggingRect is true, UpdateContents and RefreshRect add the frame's displacement
    /// from this start position to every point, so the arrow follows the drag without the data
    /// changing.
    /// </summary>
    Vector2 m_RectDragStartPosition;
    bool m_isDraggingRect = false;
    List<Ins_PageDesign_ArrowItem_Segment> m_SegmentList = new List<Ins_PageDesign_ArrowItem_Segment>();
    /// <summary>
    /// Indexes of the segments whose snap guide line is shown, or -1 for none; OnDragCotroller sets
    /// them and ClearControllerSelection and OnDragEndController reset them.
    /// </summary>
    int m_SegmentIndexToShowGuide = -1;
    int m_SegmentIndexToShowGuide2 = -1;
    float prevFloatValue;
    string prevStringValue;


    /// <summary>
    /// Sets the initial depth and selection state, hides the segment template so that only clones
    /// are shown, and links the end segment back to this arrow.
    /// </summary>
    void Start()
    {
        initEventListner();

        GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
        IsNeedUpdateDepth = true;

        HandleSelectingComponentChanged();

        m_SegmentPrefab.SetActive(false);
        m_EndSegment.ParentArrow = this;

        // A global click hook, removed again in OnDestroy, that drops the point selection when the
        // user clicks anywhere but a point handle.
        UICamera.onClick += this.CheckOnClickController;
    }

    void OnDestroy()
    {
        RemoveEventHander();

        Ins_PageDesign_PageView.OnSelectingComponentChanged -= this.HandleSelectingComponentChanged;

        UICamera.onClick -= this.CheckOnClickController;
    }

    /// <summary>
    /// A handle counts if it is a segment's own controller or the end segment's second controller,
    /// which stands for the last point; any other click target clears the point selection.
    /// </summary>
    void CheckOnClickController(GameObject go)
    {
        for (int i = 0; i < m_SegmentList.Count; ++i)
        {
            if ((m_SegmentList[i].m_Sprite_Controller.gameObject == go)
                || ((m_SegmentList[i] == m_EndSegment) && (m_EndSegment.m_Sprite_Controller2.gameObject == go)))
            {
                return;
            }
        }

        ClearControllerSelection();
    }

    void OnDragStart_Rect(GameObject obj)
    {
        m_RectDragStartPosition = m_Rect.transform.localPosition;
        m_isDraggingRect = true;
    }
    /// <summary>
    /// The drag itself changes no data; it only asks for a redraw, and the redraw reads the current
    /// frame offset.
    /// </summary>
    void OnDrag_Rect(GameObject obj, Vector2 delta)
    {
        IsNeedUpdateAll = true;
    }
    /// <summary>
    /// Turns the frame's total displacement into a shifted copy of the point list and submits it;
    /// the flag is cleared afterwards so that later redraws stop adding the offset.
    /// </summary>
    void OnDragEnd_Rect(GameObject obj)
    {
        Vector2 offset = (Vector2)m_Rect.transform.localPosition - m_RectDragStartPosition;
        m_belleMexWrapper.Ins_PageDesign_ChangeArrowItem(ItemMeta.ItemData, ItemMeta.ItemData.CreateShiftedPointList(offset), true);
        m_isDraggingRect = false;
    }


    void initEventListner()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged += this.HandleSelectingComponentChanged;

        m_EventListener_Rect.onDragStart += OnDragStart_Rect;
        m_EventListener_Rect.onDrag += OnDrag_Rect;
        m_EventListener_Rect.onDragEnd += OnDragEnd_Rect;

        // generate picker menu listener
        m_PopUpListRoot_ContextMenu.onPopup += () =>
        {
            // close the other panel's
            ClearControllerSelection();
            ClearSegmentSelection();
        };
        // Delete, Copy, Cut and Paste go to the global menu handler when one exists, and otherwise
        // do nothing; every other menu text is treated as a depth command.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) =>
        {
            switch (item.OriginalText)
            {
                case "Delete":
                case "Copy":
                case "Cut":
                case "Paste":
                    if (Ins_MenuHandler.Current != null)
                    {
                        Ins_MenuHandler.Current.handleMenuSelection(item.OriginalText);
                        return;
                    }
                    break;
                default:
                    // The range sent to the wrapper is the old and new depth, each widened by one:
                    // 3 to 5 sends (2, 6), 5 to 3 sends (6, 2), and an unchanged 4 goes to the
                    // else branch and sends (5, 3).
                    int oldDepth = ItemMeta.ItemData.Depth;
                    GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                    int newDepth = ItemMeta.ItemData.Depth;

                    if (newDepth > oldDepth)
                        m_belleMexWrapper.Ins_PageDesign_ArrowItem_ChangeDepth(ItemMeta.ItemData, (oldDepth - 1), (newDepth + 1), true);
                    else
                        m_belleMexWrapper.Ins_PageDesign_ArrowItem_ChangeDepth(ItemMeta.ItemData, (oldDepth + 1), (newDepth - 1), true);
                    break;
            }
        };
    }

    /// <summary>
    /// Does nothing until a meta is assigned.
    /// </summary>
    void Update()
    {
        if (m_ItemMeta == null)
        {
            return;
        }

        // UpdateAll already runs UpdateSelectionState, so the else keeps that work from being done
        // twice in one frame.
        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }
        else if (IsNeedUpdateSelectionState)
        {
            UpdateSelectionState();
        }

        if (IsNeedUpdateDepth)
        {
            IsNeedUpdateDepth = false;
            GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecalculateDepth();
        }
    }

    /// <summary>
    /// Copies made for rendering never take part in selection. The selected arrow registers its
    /// DepthController with the page view, and an arrow that loses the selection clears that entry
    /// only if the entry still points to its own controller.
    /// </summary>
    void HandleSelectingComponentChanged()
    {
        if (IsForRendering == false)
        {
            ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingArrowItemMeta;

            if (ItemMeta.IsSelected)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }

            IsNeedUpdateSelectionState = true;
        }
    }

    /// <summary>
    /// The frame is shown on selection or hover, but the point handles only on selection. Because
    /// UpdateAll calls this after UpdateContents, the frame state set here overrides the visibility
    /// set at the end of UpdateContents.
    /// </summary>
    void UpdateSelectionState()
    {
        IsNeedUpdateSelectionState = false;

        if (IsForRendering == false &&
            (ItemMeta.IsSelected || IsHover()))
        {
            m_Rect.gameObject.SetActive(true);
        }
        else
        {
            m_Rect.gameObject.SetActive(false);
        }

        bool isControllerVisible = ItemMeta.IsSelected && (IsForRendering == false);

        for (int i = 0; i < m_SegmentList.Count; ++i)
        {
            m_SegmentList[i].SetActiveControllers(isControllerVisible);
        }

        ItemMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    /// <summary>
    /// Centres the frame on the content rect plus any drag offset. Only the size is multiplied by
    /// ComponentScale and cut to an int: a width of 12.5 at scale 2 gives 25.
    /// </summary>
    void RefreshRect()
    {
        Ins_ArrowItemData itemData = ItemMeta.ItemData;

        Vector2 offset = m_isDraggingRect ? (Vector2)m_Rect.transform.localPosition - m_RectDragStartPosition : Vector2.zero;

        m_Rect.transform.localPosition = itemData.ContentRect.center + offset;
        m_Rect.width = (int)(itemData.ContentRect.width * ComponentScale);
        m_Rect.height = (int)(itemData.ContentRect.height * ComponentScale);
    }

    public void UpdateAll()
    {
        UpdateContents();
        UpdateSelectionState();
    }

    /// <summary>
    /// Clears the flag before the null check, so a null meta does not cause a retry on every frame.
    /// </summary>
    void UpdateContents()
    {
        IsNeedUpdateAll = false;
        if (m_ItemMeta == null)
        {
            return;
        }

        Ins_ArrowItemData itemData = m_ItemMeta.ItemData;

        Vector2 offset = m_isDraggingRect ? (Vector2)m_Rect.transform.localPosition - m_RectDragStartPosition : Vector2.zero;
        int segmentCount = m_SegmentList.Count;
        // Despite its name this holds the number of segments: n points make n-1 segments, one for
        // each pair of neighbouring points.
        int pointCount = itemData.PointList.Count - 1;

        // On a count mismatch every child of the container except the end segment is destroyed and
        // the chain is built again from the template.
        if (segmentCount != pointCount)
        {
            List<GameObject> toDelete = new List<GameObject>();
            for (int i = 0; i < m_SegmentContainer.transform.childCount; ++i)
            {
                GameObject childObj = m_SegmentContainer.transform.GetChild(i).gameObject;

                if (childObj != m_EndSegment.gameObject)
                {
                    toDelete.Add(childObj);
                }
            }
            for (int i = 0; i < toDelete.Count; ++i)
            {
                Destroy(toDelete[i]);
            }

            m_SegmentList.Clear();

            // Builds one fewer clone than segments, because the end segment always fills the last
            // place: 4 points give 3 segments, made of 2 clones plus the end segment.
            for (int i = 0; i < pointCount - 1; ++i)
            {
                GameObject newSegment = Instantiate(m_SegmentPrefab);

                Transform t = newSegment.transform;
                newSegment.GetComponent<Ins_PageDesign_ArrowItem_Segment>().ParentArrow = this;
                newSegment.transform.SetParent(m_SegmentContainer.transform);
                t.localScale = Vector3.one;
                newSegment.SetActive(true);

                m_SegmentList.Add(newSegment.GetComponent<Ins_PageDesign_ArrowItem_Segment>());
            }
            m_SegmentList.Add(m_EndSegment);
        }

        GetComponent<DepthController>().Refresh();

        RefreshRect();

        for (int i = 0; i < m_SegmentList.Count; ++i)
        {
            // idx is copied on each pass so that every lambda keeps its own index; the for
            // variable i is shared by all iterations.
            int idx = i;
            Ins_PageDesign_ArrowItem_Segment segment = m_SegmentList[idx];
            Vector2 pointStart = itemData.PointList[idx] + offset;
            Vector2 pointEnd = itemData.PointList[idx + 1] + offset;

            // Handlers are assigned with = rather than +=, so running this loop on every redraw
            // replaces the bindings instead of stacking them.
            segment.m_EventListener_Line.onHover = (GameObject go, bool state) =>
            {
                segment.IsHover = state;
                IsNeedUpdateSelectionState = true;
            };
            segment.m_EventListener_Line.onClick = (GameObject go) =>
            {
                ClearSegmentSelection();
                ClearControllerSelection();

                // A segment can only be selected once the arrow itself is already selected; the
                // first click just selects the arrow in the page view.
                if (ItemMeta.IsSelected)
                {
                    segment.IsSelected = true;
                    ItemMeta.SelectedSegmentIndex = idx;
                }
                Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);

                // Opens the context menu when the click was a right-button release.
                if (Input.GetMouseButtonUp(1))
                {
                    m_PopUpListRoot_ContextMenu.Show();
                }


            };

            segment.m_EventListener_Line.onDoubleClick = (GameObject go) =>
            {
                segment.IsSelected = false;

                OnDoubleClickLine(idx);
            };
            // Dragging any line moves the whole arrow, the same way as dragging the frame.
            segment.m_EventListener_Line.onDragStart = OnDragStart_Rect;
            segment.m_EventListener_Line.onDrag = OnDrag_Rect;
            segment.m_EventListener_Line.onDragEnd = OnDragEnd_Rect;

            // A segment's own controller stands for its start point, PointList[idx].
            segment.m_EventListener_Controller.onClick = (GameObject go) =>
            {
                OnSelectController(go, idx);
            };
            segment.m_EventListener_Controller.onDragStart = (GameObject go) =>
            {
                OnSelectController(go, idx);
            };
            segment.m_EventListener_Controller.onDrag = (GameObject go, Vector2 delta) =>
            {
                OnDragCotroller(idx);
            };
            segment.m_EventListener_Controller.onDragEnd = (GameObject go) =>
            {
                OnDragEndController(idx);
            };
            segment.m_Sprite_Controller.color = (idx == ItemMeta.SelectedPointIndex) ? COLOR_FOR_ARROW_CONTROLLER : Color.gray;

            // Only the first segment draws the start arrowhead; the other segments get NONE.
            Ins_StyleHelper.ArrowStyleT startStyleT = (idx == 0) ? itemData.StartStyle : Ins_StyleHelper.ArrowStyleT.NONE;

            // Clone segments draw only the line, while the end segment also draws the end style.
            if (idx < m_SegmentList.Count - 1)
            {
                segment.Redraw(pointStart * ComponentScale, pointEnd * ComponentScale, itemData.Color, itemData.Thickness * ComponentScale, startStyleT);
            }
            else
            {
                m_EndSegment.Redraw(pointStart * ComponentScale, pointEnd * ComponentScale, itemData.Color, itemData.Thickness * ComponentScale, startStyleT, itemData.EndStyle);
                // The end segment's second controller stands for the last point, one index past
                // its start.
                int idx_2 = idx + 1;
                m_EndSegment.m_EventListener_Controller2.onClick = (GameObject go) =>
                {
                    OnSelectController(go, idx_2);
                };
                m_EndSegment.m_EventListener_Controller2.onDragStart = (GameObject go) =>
                {
                    OnSelectController(go, idx_2);
                };
                m_EndSegment.m_EventListener_Controller2.onDrag = (GameObject go, Vector2 delta) =>
                {
                    OnDragCotroller(idx_2);
                };
                m_EndSegment.m_EventListener_Controller2.onDragEnd = (GameObject go) =>
                {
                    OnDragEndController(idx_2);
                };
                m_EndSegment.m_Sprite_Controller2.color = (idx_2 == ItemMeta.SelectedPointIndex) ? COLOR_FOR_ARROW_CONTROLLER : Color.gray;
            }

            // The guide line shows on segments named by either guide index, so a point snapped
            // against both neighbours lights both of its segments.
            segment.m_Sprite_SnapInGuideLine.gameObject.SetActive(((idx == m_SegmentIndexToShowGuide) || (idx == m_SegmentIndexToShowGuide2)));
        }

        // Hides the lines and frame for an invisible item; UpdateAll then sets the frame again in
        // UpdateSelectionState.
        m_SegmentContainer.gameObject.SetActive(m_ItemMeta.ItemData.IsVisible);
        m_Rect.gameObject.SetActive(m_ItemMeta.ItemData.IsVisible);
    }
    void ClearSegmentSelection()
    {
        for (int i = 0; i < m_SegmentList.Count; ++i)
        {
            m_SegmentList[i].IsSelected = false;
        }
    }
    /// <summary>
    /// Removes highlight from all handles and undoes the depth raise of 2 that OnSelectController
    /// gave the selected handle and its child Sprite.
    /// </summary>
    void ClearControllerSelection()
    {
        for (int i = 0; i < m_SegmentList.Count; ++i)
        {
            m_SegmentList[i].ClearControllerHighlight();
        }

        if (ItemMeta.SelectedPointIndex != -1)
        {
            // Maps a point to its handle: a point index below the segment count belongs to that
            // segment's controller, and the last point belongs to the end segment's second
            // controller. With 4 points and 3 segments, point 3 maps to segment 2 and uses
            // Controller2.
            int index = (ItemMeta.SelectedPointIndex < m_SegmentList.Count) ?
                        ItemMeta.SelectedPointIndex :
                        ItemMeta.SelectedPointIndex - 1;

            Ins_PageDesign_ArrowItem_Segment targetSegment = m_SegmentList[index];

            if (ItemMeta.SelectedPointIndex < m_SegmentList.Count)
            {
                targetSegment.m_Sprite_Controller.depth -= 2;
                targetSegment.m_Sprite_Controller.transform.Find("Sprite").GetComponent<UISprite>().depth -= 2;
            }
            else
            {
                m_EndSegment.m_Sprite_Controller2.depth -= 2;
                m_EndSegment.m_Sprite_Controller2.transform.Find("Sprite").GetComponent<UISprite>().depth -= 2;
            }
        }

        // Also clears the segment selection index and both guide indexes, so no guide line stays
        // visible after the next redraw.
        ItemMeta.SelectedPointIndex = -1;
        ItemMeta.SelectedSegmentIndex = -1;

        m_SegmentIndexToShowGuide = -1;
        m_SegmentIndexToShowGuide2 = -1;
    }

    /// <summary>
    /// Clearing first lowers any handle raised before, so the raise of 2 below stays paired with
    /// the lowering of 2 in ClearControllerSelection.
    /// </summary>
    void OnSelectController(GameObject go, int pointIndex)
    {
        ClearSegmentSelection();
        ClearControllerSelection();

        go.GetComponent<UISprite>().color = COLOR_FOR_ARROW_CONTROLLER;
        // Stored so that the drag can be made undoable at its end.
        m_Controller_DragStartPosition = m_ItemMeta.ItemData.PointList[pointIndex];

        if (ItemMeta.SelectedPointIndex != pointIndex)
        {
            ItemMeta.SelectedPointIndex = pointIndex;

            go.GetComponent<UIWidget>().depth += 2;
            go.transform.Find("Sprite").GetComponent<UISprite>().depth += 2;
        }
    }
    /// <summary>
    /// The pointer is moved into the main widget's local space. It first snaps to any arrow's start
    /// or end point; failing that, it snaps the point to 45-degree directions from its neighbouring
    /// points.
    /// </summary>
    void OnDragCotroller(int index)
    {
        Ins_ArrowItemData itemData = m_ItemMeta.ItemData;

        Vector3 point = m_MainWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition));
        Vector3 snapInPoint_StartEnd;

        if (GetNearestSnapInPoint_StartEnd(point, index, out snapInPoint_StartEnd))
        {
            point = snapInPoint_StartEnd;
        }
        else
        {
            List<int> targetPointIndexes = new List<int>();
            List<int> segmentIndexToShowGuideList = new List<int>();

            // Neighbours and their segments: for point 2 of a 4-point arrow the neighbours are 1
            // and 3, with guide segments 1 and 2; point 0 has only neighbour 1, with segment 0.
            if (index > 0)
            {
                targetPointIndexes.Add(index - 1);
                segmentIndexToShowGuideList.Add(index - 1);
            }
            if (index < (itemData.PointList.Count - 1))
            {
                targetPointIndexes.Add(index + 1);
                segmentIndexToShowGuideList.Add(index);
            }

            int targetPointIndex = targetPointIndexes[0];
            Vector3 referencePoint = (Vector3)itemData.PointList[targetPointIndex];
            Vector3 referencePoint2 = referencePoint;
            Vector3 snappedPoint;
            // A result above 0 means a direction matched, and snappedPoint then lies on that
            // direction at the pointer's distance.
            float maxAngle = GetNearestSnapInPoint(point, referencePoint, out snappedPoint);

            m_SegmentIndexToShowGuide = -1;
            if (maxAngle > 0f)
            {
                point = snappedPoint;
                m_SegmentIndexToShowGuide = segmentIndexToShowGuideList[0];
            }

            m_SegmentIndexToShowGuide2 = -1;
            // When both neighbours match, the point goes to where the line from the first
            // neighbour through the first snap meets the line from the second neighbour through
            // its snap, so both angles hold; when only the second neighbour matches, that snap is
            // used alone.
            if (targetPointIndexes.Count > 1)
            {
                int targetPointIndex_2 = targetPointIndexes[1];
                referencePoint2 = (Vector3)itemData.PointList[targetPointIndex_2];

                Vector3 snappedPoint2;
                float maxAngle2 = GetNearestSnapInPoint(point, referencePoint2, out snappedPoint2);
                if (maxAngle2 > 0f)
                {
                    if (m_SegmentIndexToShowGuide < 0)
                    {
                        point = snappedPoint2;
                        m_SegmentIndexToShowGuide2 = segmentIndexToShowGuideList[1];
                    }
                    else
                    {
                        Vector2 intersectPoint;
                        if (GetIntersectionPointCoordinates(referencePoint, point, referencePoint2, snappedPoint2, out intersectPoint))
                        {
                            point = intersectPoint;
                            m_SegmentIndexToShowGuide2 = segmentIndexToShowGuideList[1];
                        }
                    }
                }
            }
        }

        // Writes the live data on every drag step; the edit only becomes a wrapper command in
        // OnDragEndController.
        itemData.ReplacePoint(index, (Vector2)point);
    }

    /// <summary>
    /// Projects pnt onto the infinite line through the two points. If they coincide, Unity's
    /// Normalize yields a zero vector and linePnt is returned.
    /// </summary>
    public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 linePnt2, Vector3 pnt)
    {
        Vector3 lineDir = linePnt2 - linePnt;
        lineDir.Normalize();
        float dot = Vector3.Dot(pnt - linePnt, lineDir);

        return linePnt + lineDir * dot;
    }
    /// <summary>
    /// Record of the last snap; m_prevSnapped is cleared once the pointer is more than 30 units
    /// from m_prevSnappedPoint.
    /// </summary>
    float m_prevSnappedDetachDur = 0f;
    Vector3 m_prevSnappedPoint;
    bool m_prevSnapped = false;
    /// <summary>
    /// Looks for the nearest first or last point of every arrow on the page within 10 units; ret
    /// stays at mousePoint when none is found. For example, with the pointer at (0,0) and end
    /// points at (6,0) and (0,8), (6,0) wins because 8 is not below 6.
    /// </summary>
    public bool GetNearestSnapInPoint_StartEnd(Vector3 mousePoint, int pointIndex, out Vector3 ret)
    {
        bool isSnapped = false;
        float minDist = 10.0f;
        ret = mousePoint;

        if (m_prevSnapped)
        {
            if (Vector2.Distance(m_prevSnappedPoint, mousePoint) > 30)
            {
                m_prevSnapped = false;
            }
        }


        foreach (Ins_PageDesign_IContentItemMetaNew metaData in ItemMeta.ParentPageMeta.Contents.ContentsList)
        {
            Ins_PageDesign_ArrowItemMeta targetItemMeta = metaData as Ins_PageDesign_ArrowItemMeta;

            if ((targetItemMeta != null) && (targetItemMeta.ItemData.PointList.Count >= 2))
            {
                int endControllerIndex = targetItemMeta.ItemData.PointList.Count - 1;
                List<Vector2> targetList = new List<Vector2>();

                // On its own arrow, a dragged end point is left out so it cannot snap to itself,
                // but a middle point can still snap onto its own arrow's ends.
                if (targetItemMeta == ItemMeta)
                {
                    if (pointIndex != 0)
                        targetList.Add(targetItemMeta.ItemData.PointList[0]);

                    if (pointIndex != endControllerIndex)
                        targetList.Add(targetItemMeta.ItemData.PointList[endControllerIndex]);
                }
                else
                {
                    targetList.Add(targetItemMeta.ItemData.PointList[0]);
                    targetList.Add(targetItemMeta.ItemData.PointList[endControllerIndex]);
                }

                foreach (Vector2 eachPoint in targetList)
                {
                    float newDist = Vector2.Distance(mousePoint, eachPoint);

                    if (newDist < minDist)
                    {
                        minDist = newDist;
                        ret = eachPoint;
                        isSnapped = true;
                    }
                }
            }
        }

        if (isSnapped)
        {
            m_prevSnapped = true;
            m_prevSnappedPoint = ret;
        }

        return isSnapped;
    }
    /// <summary>
    /// Tests eight directions 45 degrees apart around refPoint, each at the pointer's distance, and
    /// returns the best dot product above 0.998 (within about 3.6 degrees), or -1. With ref (0,0)
    /// and point (100,3), the 0-degree direction gives about 0.9996, so ret becomes about (100.04,
    /// 0).
    /// </summary>
    public float GetNearestSnapInPoint(Vector3 point, Vector3 refPoint, out Vector3 ret)
    {
        float[] stepBase = new float[2]{0, 45};
        float maxAngle = -1;

        float dist = Vector3.Distance(refPoint, point);
        // If the point equals refPoint the distance is 0, every dot becomes NaN and fails the
        // test, so the result is -1 with ret left at point.
        Vector3 normalizedPoint = (refPoint - point) / dist;
        ret = point;

        for (int i = 0; i < 4; ++i) // 4 directions
        {
            for (int j = 0; j < stepBase.Length; ++j)
            {
                float angle = (i * 90 + stepBase[j]) * Mathf.Deg2Rad;
                Vector3 checkPoint = refPoint + dist * new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));

                float dot = Vector3.Dot((refPoint - checkPoint) / Vector3.Distance(refPoint, checkPoint), normalizedPoint);
                if (dot > 0.998f)
                {
                    if (dot > maxAngle)
                    {
                        maxAngle = dot;
                        ret = checkPoint;
                    }
                }
            }
        }

        return maxAngle;
    }

    /// <summary>
    /// Crosses the infinite lines A1-A2 and B1-B2. tmp is their cross term; when it is near 0 the
    /// lines are treated as parallel and false is returned.
    /// </summary>
    public bool GetIntersectionPointCoordinates(Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2, out Vector2 intersectPoint)
    {
        var tmp = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);

        if (Vertex.FastApproximately(tmp, 0f, 0.005f) || ((Vertex.FastApproximately(tmp, -1f, 0.005f))))
        {
            intersectPoint = Vector2.zero;
            return false;
        }

        // mu is the parameter along B1-B2 at which the lines meet, so the intersection is B1 + (B2
        // - B1) * mu.
        var mu = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / tmp;
        intersectPoint = new Vector2(B1.x + (B2.x - B1.x) * mu, B1.y + (B2.y - B1.y) * mu);

        return true;
    }

    /// <summary>
    /// The drag has already changed the live list. This keeps a copy of that dragged state in
    /// oldPointList, puts the drag-start position back into the live data, and submits the copy, so
    /// the wrapper sees both the state before and the state after.
    /// </summary>
    void OnDragEndController(int index)
    {
        m_SegmentIndexToShowGuide = -1;
        m_SegmentIndexToShowGuide2 = -1;

        Ins_ArrowItemData itemData = m_ItemMeta.ItemData;

        List<Vector2> oldPointList = new List<Vector2>(itemData.PointList);

        itemData.PointList.RemoveAt(index);
        itemData.PointList.Insert(index, m_Controller_DragStartPosition);

        m_belleMexWrapper.Ins_PageDesign_ChangeArrowItem(itemData, oldPointList, true);
    }

    /// <summary>
    /// Adds a point after segment index, under the pointer but placed on the segment. The new list
    /// is sent through the wrapper, and the live data is not changed here.
    /// </summary>
    void OnDoubleClickLine(int index)
    {
        int pointIndex = index + 1;
        Ins_ArrowItemData itemData = m_ItemMeta.ItemData;
        Vector3 point = m_MainWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition));
        Vector2 p1 = itemData.PointList[index];
        Vector2 p2 = itemData.PointList[index + 1];

        // A vertical segment keeps the pointer's y and takes p1's x; otherwise y is interpolated
        // from x. For example, with p1 (0,0), p2 (10,20) and the pointer at x 4, the new point is
        // (4,8).
        if (Vertex.FastApproximately(p1.x, p2.x, 0.001f))
        {
            point = new Vector3(p1.x, point.y);
        }
        else
        {
            point = new Vector3(point.x, p1.y + (p2.y - p1.y) * ((point.x - p1.x) / (p2.x - p1.x)), 0);
        }

        List<Vector2> oldPointList = new List<Vector2>(itemData.PointList);
        oldPointList.Insert(pointIndex, point);

        m_belleMexWrapper.Ins_PageDesign_ChangeArrowItem(itemData,
        oldPointList, true);
    }

    BelleMexWrapper m_belleMexWrapper;

    /// <summary>
    /// Zenject calls this to supply the wrapper through which all undoable edits of this arrow are
    /// sent.
    /// </summary>
    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper)
    {
        m_belleMexWrapper = belleMexWrapper;
    }
}
