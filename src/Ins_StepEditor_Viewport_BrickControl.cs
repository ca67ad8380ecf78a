/*
 * Turns pointer input over a step-editor viewport into brick selection and dragging, and draws
 * bounding boxes for the pointed, selected and current-step parts. The UI callbacks (OnHover,
 * OnPress, OnClick, OnDragStart, OnDrag, OnDragEnd, OnMouseMove) raycast against the
 * GameWorldForStepEditor layer and resolve the hit collider to its owning part with FindRootPart.
 * They write the outcome into shared SelectionManager state such as PointingBrickInfo,
 * DraggingBrick and IsOnDraggingBrick. Each part's bounding corners are cached in world space and
 * projected to screen space, so rubber-band selection can test them against the drag rectangle.
 * Model, camera and step events only set dirty flags or queue parts; LateUpdate rebuilds the
 * caches, retries failed rebuilds on the next frame, and then draws the boxes.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Studio.DataModel.Info;
using Edge2d = Studio.DataModel.Math.Edge2d;
using Studio.Application.Services;
using Zenject;
using Script.Supports;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals.FileState;

using Script.StudioZenject.Signals;

public class Ins_StepEditor_Viewport_BrickControl : MonoBehaviour
{
    /// <summary>
    /// Sizes of the fixed edge and corner buffers: a screen rectangle has 4 edges, and a projected
    /// bounding box is handled as 8 corners joined by 12 edges.
    /// </summary>
    private const int k_RectEdgeCount = 4;
    private const int k_BoxEdgeCount = 12;
    private const int k_VertexCount = 8;

    /// <summary>
    /// Thin line drawer from the camera rig; it receives the red boxes of selected parts and the
    /// yellow boxes of current-step parts.
    /// </summary>
    private BoundBoxes_drawLines _boundingBoxDraw;
    private IColorLibrary _colorLibrary;
    private SignalBus _signalBus;

    private ISelectedColorService _selectedColorService;
    private ViewportsManager _viewportsManager;
    /// <summary>
    /// Thick line drawer from the camera rig; it receives only the orange box of the part under the
    /// pointer.
    /// </summary>
    private BoundBoxes_drawLines _thickBoundingBoxDraw;

    /// <summary>
    /// Widget that shows the rubber-band rectangle; its visibility follows IsOnAreaSelectionMode.
    /// </summary>
    private UISprite areaSelectionBox;
    /// <summary>
    /// Screen position of the last accepted mouse-down, used as the fixed corner of the rubber-band
    /// rectangle.
    /// </summary>
    private Vector2 dragStartMousePos;
    /// <summary>
    /// Edge buffers that are refilled on every rectangle update and for every tested part, so the
    /// intersection test allocates nothing per part.
    /// </summary>
    private Edge2d[] _partEdges = new Edge2d[k_BoxEdgeCount];
    private Edge2d[] _rectEdges = new Edge2d[k_RectEdgeCount];

    private bool m_isOnAreaSelectionMode = false;

    /// <summary>
    /// Per-part caches: screen-space box corners for rubber-band tests, world-space corners
    /// transformed by the parent combined matrix, and outline lines built lazily from the world
    /// corners. All three are created in Start, and a part's line entry is dropped whenever its
    /// world corners change.
    /// </summary>
    private Dictionary<LDrawPart, Vector2[]> partToScreenVertexListMap = null;
    private Dictionary<LDrawPart, Vector3[]> partToWorldVertexListMap = null;
    private Dictionary<LDrawPart, Vector3[,]> partToWorldBoundingLineListMap = null;
    /// <summary>
    /// Selection captured at mouse-down while Ctrl or Command is held; drawAreaSelectionBox adds it
    /// back so the rubber band extends the earlier selection instead of replacing it.
    /// </summary>
    private ICollection<LDrawPart> prevSeletingBricks = null;
    private Camera uiCamera = null;
    private Camera viewportCamera = null;

    /// <summary>
    /// Dirty flags read by LateUpdate: the screen flag rebuilds only the projections, and the world
    /// flag rebuilds both caches from the active model.
    /// </summary>
    private bool mUpdatePartToScreenVertextListMap = true;
    public bool mUpdatePartToWorldVertextListMap = true;
    /// <summary>
    /// Parts queued for a single-part refresh of both caches in the next LateUpdate.
    /// </summary>
    private HashSet<LDrawPart> updatePartToWorldPartSet = new HashSet<LDrawPart>();

    /// <summary>
    /// When true, every pointer callback except OnHover returns at once.
    /// </summary>
    public bool IgnoreEvent { get; set; } = false;

    private bool IsOnAreaSelectionMode
    {
        get
        {
            return m_isOnAreaSelectionMode;
        }
        // Setting the mode also shows or hides the rectangle widget, so areaSelectionBox must
        // already have been looked up in Start before this is assigned.
        set
        {
            m_isOnAreaSelectionMode = value;
            areaSelectionBox.gameObject.SetActive(m_isOnAreaSelectionMode);
        }
    }

    /// <summary>
    /// Set by OnHover; OnPress, OnDragStart, OnDrag, OnMouseMove and both paste handlers ignore the
    /// viewport while this is false.
    /// </summary>
    public bool IsHover { get; private set; }

    /// <summary>
    /// Captured in OnClick for touch ID -2, and kept until the next such click.
    /// </summary>
    public Vector3 HittedPosForPopUpMenu { get; private set; } = Vector3.zero;

    public Vector3 LastHittedPos
    {
        // Recomputed on every read from the current mouse position: the point where the ray hits a
        // collider on the step-editor layer or, when nothing is hit, the ground estimate from
        // getTargetPosition.
        get
        {
            Vector3 hittedPos = Vector3.zero;
            RaycastHit hitInfo;

            if (Physics.Raycast(viewportCamera.ScreenPointToRay(Input.mousePosition), out hitInfo, Mathf.Infinity,
                  1 << LayerMask.NameToLayer("GameWorldForStepEditor")))
            {
                hittedPos = hitInfo.point;
            }
            else
            {
                hittedPos = getTargetPosition(viewportCamera);
            }

            return hittedPos;
        }
    }

    /// <summary>
    /// Intersects a ray with the plane through pOrigin with normal pn. lineTo is used as the ray
    /// direction, not as an end point, and it is returned unchanged when the ray is nearly parallel
    /// (|D| &lt; 0.0001) or the plane lies behind lineFrom. Example: lineFrom (0,10,0), direction
    /// (0,-1,0), plane at the origin with normal (0,-1,0) give w = (0,10,0), D = 1, N = 10, sI =
    /// 10, and the result is (0,0,0).
    /// </summary>
    public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
    {
        Vector3 u = lineTo;
        Vector3 w = lineFrom - pOrigin;

        float D = Vector3.Dot(pn, u); // d: a * b. u.vu.
        float N = -Vector3.Dot(pn, w); // N: 점 c 에서 제일 가까운곳까지의 거리. c + t*u. t는 직선벡터에 곱해지는 상수. t = N/D. // u * t + c

        if (Mathf.Abs(D) < 0.0001f) // segment is parallel to plane
        {
            return lineTo;
        }

        float sI = N / D; // 몇배를 해야 노말 플레인에 닿을지.
        if (sI < 0) // no intersection
        {
            return lineTo;
        }
        return lineFrom + sI * u;
    }

    /// <summary>
    /// Estimates a ground point under the mouse. A perspective camera intersects its ray with the
    /// plane y = 0. An orthographic camera starts from the ray origin. If Vertex.FastApproximately,
    /// given 0.1 as its third argument, reports the ray's y direction as about 0, the origin's
    /// height is copied into the horizontal axis the ray points along, negated for a negative
    /// direction. For any other ray the height is zeroed.
    /// </summary>
    private static Vector3 getTargetPosition(Camera camera)
    {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        if (camera.orthographic)
        {
            // All rays of an orthographic camera share one direction, so only the origin under the
            // cursor changes with mouse position.
            Vector3 newPos = camera.ScreenPointToRay(UnityEngine.Input.mousePosition).origin * 1f;

            if (Vertex.FastApproximately(ray.direction.y, 0, 0.1f))
            {
                if (Vertex.FastApproximately(ray.direction.x, 1, 0.1f))
                {
                    newPos.x = newPos.y;
                }
                else if (Vertex.FastApproximately(ray.direction.x, -1, 0.1f))
                {
                    newPos.x = -newPos.y;
                }
                else if (Vertex.FastApproximately(ray.direction.z, 1, 0.1f))
                {
                    newPos.z = newPos.y;
                }
                else if (Vertex.FastApproximately(ray.direction.z, -1, 0.1f))
                {
                    newPos.z = -newPos.y;
                }
            }
            else
            {
                newPos.y = 0f;
            }

            return newPos;
        }
        else
        {
            // The plane through the origin with normal Vector3.down is the horizontal plane y = 0;
            // the ray direction is passed as lineTo.
            return lineToPlaneIntersection(Vector3.zero, Vector3.down, camera.transform.position, ray.direction);
        }
    }

    private void OnHover(bool isHover)
    {
        _viewportsManager.IsHoverViewport = isHover;
        IsHover = isHover;

        if (isHover)
        {
            // Removing before adding keeps a single onPrepareClear subscription when hover is
            // reported repeatedly, so a selection clear cancels a brick drag only while the
            // pointer is over this viewport.
            SelectionManager.Instance.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
            SelectionManager.Instance.onPrepareClear += OnPrepareClearSelectionForDraggingBrick;
        }
        else
        {
            SelectionManager.Instance.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
        }
    }

    /// <summary>
    /// Any selection clear announced while hovering rolls back a brick drag that is still in
    /// progress.
    /// </summary>
    private void OnPrepareClearSelectionForDraggingBrick()
    {
        DragCancelBrickAction();
    }

    /// <summary>
    /// A left click while IsOnDraggingBrick is set, for example a drag begun by OnPasteBricks,
    /// commits it through DragEndBrickAction. Otherwise the ray hit decides the new selection
    /// according to the selection mode, and a click on empty space clears the selection.
    /// </summary>
    private void OnClick()
    {
        if (IgnoreEvent)
        {
            return;
        }

        // Touch ID -2 only records where the popup menu should open; it then stops at the next
        // check, because only ID -1 is handled further.
        if (UICamera.currentTouchID == -2)
        {
            HittedPosForPopUpMenu = LastHittedPos;
        }

        if (UICamera.currentTouchID != -1)
        {
            ///
            ///   terminals.
            ///
            return;
        }

        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            DragEndBrickAction();
        }
        else
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(viewportCamera.ScreenPointToRay(Input.mousePosition), out hitInfo, Mathf.Infinity,
                  1 << LayerMask.NameToLayer("GameWorldForStepEditor")))
            {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                var part = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);

                // Falls back to the root part when FindRootPart found no inner part, so the Color
                // mode below still has a part to compare.
                if (firstHitPartInSubModel == null)
                {
                    firstHitPartInSubModel = part;
                }

                // Parts that have no drawable element in the step-editor world are not selectable
                // here.
                if (!Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
                {
                    return;
                }

                // Ctrl or Command turns the click into an additive change instead of a
                // replacement.
                var isCommandsPressed = Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl;

                // Single mode: with the modifier, a selected part is removed and an unselected one
                // is added. Without it, a click on a selected part changes nothing, and a click on
                // an unselected part replaces the selection with that part.
                if (Preferences.Instance.BelleMexConfig.Ins_SelectionMode == SelectionModeType.Single)
                {
                    if (part.IsSelected)
                    {
                        if (isCommandsPressed)
                        {
                            SelectionManager.Instance.removeFromSelection(part);
                        }
                    }
                    else
                    {
                        if (isCommandsPressed == false)
                        {
                            SelectionManager.Instance.clearSelection();
                        }

                        SelectionManager.Instance.addToSelection(part);
                    }
                }
                else
                {
                    // The group modes below replace the selection unless the modifier is held,
                    // then add every matching part from the search set.
                    if (isCommandsPressed == false)
                    {
                        SelectionManager.Instance.clearSelection();
                    }

                    List<LDrawPart> searchingParts = null;

                    // Search set: the sub-bricks of the part under assembly editing, else those of
                    // the part under sub-model editing, else the parts of the current step.
                    if (AssemblyManager.Instance.EditingPart != null)
                    {
                        searchingParts = AssemblyManager.Instance.EditingPart.AllSubBricks;
                    }
                    else if (SubModelEditingManager.Instance.EditingPart != null)
                    {
                        searchingParts = SubModelEditingManager.Instance.EditingPart.AllSubBricks;
                    }
                    else
                    {
                        searchingParts = Ins_StepEditor.Current.CurrentStep.SubParts;
                    }

                    // Hidden parts in the search set are unhidden before matching, whether or not
                    // they end up selected.
                    foreach (var p in searchingParts)
                    {
                        if (p.IsHided == true) {
                            p.IsHided = false;
                        }
                    }

                    switch (Preferences.Instance.BelleMexConfig.Ins_SelectionMode)
                    {
                        // Color mode compares against the innermost hit part's color rather than
                        // the root part's, and skips user-level sub-models.
                        case SelectionModeType.Color:
                        {
                            foreach (var p in searchingParts)
                            {
                                if (p.ColorCode == firstHitPartInSubModel.ColorCode)
                                {
                                    if (p.Model.IsUserLevelSubModel == false)
                                    {
                                        SelectionManager.Instance.addToSelection(p);
                                    }
                                }
                            }
                        }
                        break;
                        // Color-and-type mode: same color as the root part, not a user-level
                        // sub-model, and either the same model or, for two flexible bricks, the
                        // same original file name (PartName when OriginalFilename is null or
                        // empty).
                        case SelectionModeType.ColorNType:
                        {
                            foreach (var p in searchingParts)
                            {
                                if (p.ColorCode == part.ColorCode)
                                {
                                    if (p.Model.IsUserLevelSubModel == false)
                                    {
                                        if (p.Model == part.Model)
                                        {
                                            SelectionManager.Instance.addToSelection(p);
                                        }
                                        else if (part.Model.IsFlexibleBrick && p.Model.IsFlexibleBrick)
                                        {
                                            var parentOriginalName = (string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename);
                                            var currOriginalName = (string.IsNullOrEmpty(p.Model.OriginalFilename) ? p.PartName : p.Model.OriginalFilename);
                                            if (parentOriginalName.Equals(currOriginalName))
                                            {
                                                SelectionManager.Instance.addToSelection(p);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                        // The connectivity graph is rebuilt from the search set on every such
                        // click before the parts connected to the root part are collected.
                        case SelectionModeType.Connected:
                        {
                            var connectivityTool = ConnectivityTool.Instance;
                            connectivityTool.RebuildAll(searchingParts);
                            SelectionManager.Instance.addToSelection(connectivityTool.getConnectedParts(part));
                        }
                        break;
                        // Type mode applies the same model or flexible-name test as ColorNType,
                        // without the color and user-level sub-model checks.
                        case SelectionModeType.Type:
                        {
                            foreach (var p in searchingParts)
                            {
                                if (p.Model == part.Model)
                                {
                                    SelectionManager.Instance.addToSelection(p);
                                }
                                else if (part.Model.IsFlexibleBrick && p.Model.IsFlexibleBrick)
                                {
                                    var parentOriginalName = string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename;
                                    var currOriginalName = string.IsNullOrEmpty(p.Model.OriginalFilename) ? p.PartName : p.Model.OriginalFilename;

                                    if (parentOriginalName.Equals(currOriginalName))
                                    {
                                        SelectionManager.Instance.addToSelection(p);
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
            else
            {
                // A click that hits nothing clears the selection in every mode.
                SelectionManager.Instance.clearSelection();
            }
        }
    }

    /// <summary>
    /// Mouse-down prepares a possible brick drag or rubber-band selection, and mouse-up resets the
    /// shared drag state. Presses with Left Shift or Space held are ignored here.
    /// </summary>
    private void OnPress(bool isDown)
    {
        if (IgnoreEvent)
        {
            return;
        }

        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.Space))
        {
            return;
        }

        if (IsHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            ///
            ///  skip waht we don't control.
            ///
            return;
        }

        if (isDown == true)     //  mouse down.   //  track mouse location to find the which part is hitted.
        {
            var pointingBrickInfo = SelectionManager.Instance.PointingBrickInfo;

            RaycastHit hitInfo;

            // A drag candidate needs both a pointed brick in PointingBrickInfo and a fresh ray
            // hit. The dragging brick is the root of the fresh hit, and its start position is its
            // Position transformed into world space by the parent combined matrix.
            if ((pointingBrickInfo.PointingBrick != null) &&
                (Physics.Raycast(viewportCamera.ScreenPointToRay(Input.mousePosition), out hitInfo, Mathf.Infinity,
                                  1 << LayerMask.NameToLayer("GameWorldForStepEditor"))))
            {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                var hitPart = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);

                SelectionManager.Instance.DraggingBrick = hitPart;
                SelectionManager.Instance.StartHitPosInWorld = hitInfo.point;
                SelectionManager.Instance.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.DraggingBrick.Position);
            }

            // Recorded on every accepted mouse-down, as the fixed corner for drawAreaSelectionBox.
            dragStartMousePos.x = Input.mousePosition.x;
            dragStartMousePos.y = Input.mousePosition.y;
            pointingBrickInfo = SelectionManager.Instance.PointingBrickInfo;

            // An empty-space press with the Brush tool starts a fresh rubber band. With the
            // modifier, the current selection is copied into an array as a snapshot to keep;
            // without it, the selection is cleared.
            if (pointingBrickInfo.PointingBrick == null && //  is Empty.
                Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Brush)
            {
                SelectionManager.Instance.DraggingBrick = null;

                if (Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl)
                {
                    prevSeletingBricks = SelectionManager.Instance.SelectingList.ToArray();
                }
                else
                {
                    prevSeletingBricks = null;
                    SelectionManager.Instance.clearSelection();
                }
            }
        }
        else //  mouse up.
        {
            // Mouse-up clears the drag state and zeroes both start positions; it neither commits
            // nor reverts a move.
            SelectionManager.Instance.IsOnDraggingBrick = false;
            SelectionManager.Instance.DraggingBrick = null;
            SelectionManager.Instance.StartBrickPosInWorld = Vector3.zero;
            SelectionManager.Instance.StartHitPosInWorld = Vector3.zero;
        }
    }

    /// <summary>
    /// Turns a press into a brick drag or a rubber band. A DraggingBrick set by OnPress is made
    /// part of the selection, which is replaced unless the modifier is held, and
    /// updateInitialTransform runs before the drag flag is raised. With no DraggingBrick, any tool
    /// but Hand shows the selection rectangle.
    /// </summary>
    private void OnDragStart()
    {
        if (IgnoreEvent)
        {
            return;
        }

        if (IsHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            ///
            ///   terminals.
            ///
            return;
        }

        if (!SelectionManager.Instance.IsOnDraggingBrick)
        {
            //  @see CameraGesture

            if (SelectionManager.Instance.DraggingBrick != null)
            {
                if (SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.DraggingBrick) == false)
                {
                    if (Ins_KeyboardShortCutManager.IsCommand == false && Ins_KeyboardShortCutManager.IsCtrl == false)
                    {
                        SelectionManager.Instance.clearSelection();
                    }

                    SelectionManager.Instance.addToSelection(SelectionManager.Instance.DraggingBrick);
                }

                // Captures the selection's starting transforms, which DragCancelBrickAction reads
                // back from InitialTransformMap to undo the move.
                SelectionManager.Instance.updateInitialTransform();
                SelectionManager.Instance.IsOnDraggingBrick = true;
            }
            else
            {
                SelectionManager.Instance.IsOnDraggingBrick = false;

                if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.Hand)
                {
                    IsOnAreaSelectionMode = true;
                }
            }
        }
    }

    /// <summary>
    /// Hides the rectangle and lowers the brick-drag flag without committing or reverting any
    /// brick.
    /// </summary>
    private void OnDragEnd()
    {
        if (IgnoreEvent)
        {
            return;
        }

        IsOnAreaSelectionMode = false;
        SelectionManager.Instance.IsOnDraggingBrick = false;
    }

    /// <summary>
    /// Walks up from the hit transform to the part that owns it. firstHitPartInSubModel is the hit
    /// transform's own part, or else its nearest ancestor part. firstHitPartColor is the first
    /// ancestor color other than 16 (in LDraw, 16 means the color is inherited) and stays 16 if
    /// there is none. Returns null when an ancestor has no Ins_DrawableElement.
    /// </summary>
    private static LDrawPart FindRootPart(Transform tempTransform, out LDrawPart firstHitPartInSubModel, out int firstHitPartColor)
    {
        firstHitPartInSubModel = null;
        firstHitPartColor = 16;

        if (tempTransform.GetComponent<Ins_DrawableElement>() != null)  //  it has Collider ?
        {
            firstHitPartInSubModel = tempTransform.GetComponent<Ins_DrawableElement>().LDrawPart;
        }

        // Example: World > A > B > hit C. Without editing, the walk steps C to B to A and returns
        // A; while A is being edited it stops at B, whose parent is A, and returns B.
        while (!tempTransform.parent.name.Equals("GameWorldForStepEditor"))
        {
            LDrawPart part;

            // An ancestor without Ins_DrawableElement makes GetComponent return null, so the
            // property access throws; the exception is logged and the method returns null.
            try
            {
                part = tempTransform.parent.GetComponent<Ins_DrawableElement>().LDrawPart;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }

            if (firstHitPartInSubModel == null)
            {
                firstHitPartInSubModel = part;
            }

            if (firstHitPartColor == 16)
            {
                if (part.ColorCode != 16)
                {
                    firstHitPartColor = part.ColorCode;
                }
            }

            if ((SubModelEditingManager.Instance.EditingPart == part) ||
                (AssemblyManager.Instance.EditingPart == part))
            {
                break;
            }

            tempTransform = tempTransform.parent;
        }

        LDrawPart hitPart;

        if (tempTransform != null)
        {
            hitPart = tempTransform.GetComponent<Ins_DrawableElement>().LDrawPart;
        }
        else
        {
            return null;
        }

        return hitPart;
    }

    /// <summary>
    /// While no brick is being dragged, each drag update redraws the rubber band; during a brick
    /// drag nothing happens here.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (IgnoreEvent)
        {
            return;
        }

        if (IsHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            ///
            ///   terminals.
            ///
            return;
        }


        if (!SelectionManager.Instance.IsOnDraggingBrick)
        {
            inDragAction();
        }
    }

    /// <summary>
    /// Restores the dragging brick to the transform recorded by updateInitialTransform, or to
    /// identity when none was recorded, then lowers the drag flag. Does nothing when no drag is
    /// active.
    /// </summary>
    private void DragCancelBrickAction()
    {
        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            var transformMap = SelectionManager.Instance.InitialTransformMap;

            if (SelectionManager.Instance.DraggingBrick != null)
            {
                Matrix4x4 mat;

                if (!transformMap.TryGetValue(SelectionManager.Instance.DraggingBrick, out mat))
                {
                    mat = Matrix4x4.identity;
                }

                BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, mat, false, true);
            }

            SelectionManager.Instance.IsOnDraggingBrick = false;
        }
    }

    /// <summary>
    /// Commits a brick drag. When collision checking applies and any selected part's drawable
    /// element is Invalid, it returns with the drag still active. Otherwise the current
    /// TransformMatrix is applied to the selection, the initial transforms are captured again, and
    /// a snap-in effect plays.
    /// </summary>
    public void DragEndBrickAction(bool ignoreCollisionCheck = false)
    {
        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            if (ignoreCollisionCheck == false)
            {
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    foreach (var p in SelectionManager.Instance.SelectingList)
                    {
                        if (Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic[p].State == Studio.Presentation.World.DrawableElementState.Invalid)
                        {
                            return;
                        }
                    }
                }
            }

            // The paste origin is read before the drag flag is cleared, and its negation is passed
            // as the third argument to translateSelectingBricks.
            var fromPasteByInside = SelectionManager.Instance.IsOnDraggingBrickByPaste;

            SelectionManager.Instance.IsOnDraggingBrick = false;
            BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, SelectionManager.Instance.DraggingBrick.TransformMatrix, !fromPasteByInside, true);
            // Capturing again here makes the committed placement the state a later cancel
            // restores.
            SelectionManager.Instance.updateInitialTransform();
            SelectionManager.Instance.DraggingBrick = null;

            UI_Script.Viewport.SnapInEffect.Start();
        }

        // Left Alt clones after the drop. This also runs when no drag was active, but not when the
        // collision check returned early.
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            ToolBar_Clone.Current.PerformClone();
        }
    }

    public void inDragAction()
    {
        if (!SelectionManager.Instance.IsOnDraggingBrick)
        {
            // The rectangle is updated only without Shift, Space or Ctrl, and outside the
            // paint-bucket, eye-dropper and hand tools. Otherwise the rectangle is hidden.
            if (!Ins_KeyboardShortCutManager.IsShift && !Input.GetKey(KeyCode.Space) &&
                 !Ins_KeyboardShortCutManager.IsCtrl && Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.PaintBucket && Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.EyeDropper &&
                 Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.Hand)
            {
                ///
                ///   Camera.
                ///

                drawAreaSelectionBox();
            }
            else
            {
                // Only the widget is hidden; the selection stays as the last rectangle update left
                // it.
                IsOnAreaSelectionMode = false;
            }
        }
    }

    /// <summary>
    /// Tracks what the pointer is over: PointingBrickInfo gets the root part under the cursor or an
    /// empty value, and OnPress later relies on it. With the EyeDropper tool, the palette indicator
    /// also previews the hit root part's color, or the selected color when nothing is hit.
    /// </summary>
    private void OnMouseMove(Vector2 delta)
    {
        if (IgnoreEvent)
        {
            return;
        }

        if (IsHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            ///
            ///   terminals.
            ///
            return;
        }

        if (IsHover == false)
        {
            return;
        }

        var ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;

        if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.EyeDropper)
        {
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity,
                 1 << LayerMask.NameToLayer("GameWorldForStepEditor")))     //  it has Collider ?
            {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                var hitPart = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);

                SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(hitPart);
            }
            else
            {
                SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo();
            }
        }
        else
        {
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity,
                  1 << LayerMask.NameToLayer("GameWorldForStepEditor")))     //  it has Collider ?
            {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                var hitPart = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);
                var color = hitPart.ColorCode;

                ColorPalette.current.setIndicatorColor(color);
                SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(hitPart);
            }
            else
            {
                ColorPalette.current.setIndicatorColor(_selectedColorService.SelectedLDrawColor);
                SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo();
            }
        }
    }

    /// <summary>
    /// Runs every LateUpdate and adds this frame's lines: an orange thick box for the pointed part
    /// unless a brick is dragged, yellow boxes for every part of the current step when ghost mode
    /// is off, and red boxes for selected parts. Pointed and selected boxes use the cached world
    /// corners and reuse outline lines cached on first use; parts missing from the world cache get
    /// no box.
    /// </summary>
    private void drawBoundingBox()
    {
        var searchPart = SelectionManager.Instance.PointingBrickInfo.PointingBrick;
        if (!SelectionManager.Instance.IsOnDraggingBrick && searchPart != null && partToWorldVertexListMap.ContainsKey(searchPart))
        {
            Vector3[,] lines;
            var boundingVertices = partToWorldVertexListMap[searchPart];

            if (!partToWorldBoundingLineListMap.TryGetValue(searchPart, out lines))
            {
                LineMeshBuilder.GetOutlinesForBoxVertices(out lines, boundingVertices);
                partToWorldBoundingLineListMap.Add(searchPart, lines);
            }

            _thickBoundingBoxDraw.AddLines(lines, _colorLibrary.GetAppColor(AppColor.Orange1));
        }

        if (InstructionModeUIManager.Current != null && !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
        {
            // Current-step boxes are recomputed every frame from the combined matrix and are not
            // cached.
            var primitives = Ins_StepEditor.Current.CurrentStep.SubPrimitives;
            for (int i = 0; i < primitives.Count; i++)
            {
                var primitive = primitives[i];
                if (primitive is LDrawPart)
                {
                    var part = primitive as LDrawPart;
                    var totalMatrix = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * part.TransformMatrix);
                    var boundingVertices = part.GetBoundsVertices(totalMatrix);

                    _boundingBoxDraw.AddBoxLinesFromVertices(boundingVertices, _colorLibrary.GetAppColor(AppColor.Yellow0));
                }
            }            
        }

        var selectingList = SelectionManager.Instance.SelectingList;
        for (int i = 0; i < selectingList.Count; i++)
        {
            var part = selectingList[i];
            Vector3[] boundingVertices;
            if (partToWorldVertexListMap.TryGetValue(part, out boundingVertices))
            {
                Vector3[,] lines;
                if (!partToWorldBoundingLineListMap.TryGetValue(part, out lines))
                {
                    LineMeshBuilder.GetOutlinesForBoxVertices(out lines, boundingVertices);
                    partToWorldBoundingLineListMap.Add(part, lines);
                }

                _boundingBoxDraw.AddLines(lines, _colorLibrary.GetAppColor(AppColor.Red0));
            }
        }
    }

    /// <summary>
    /// Recomputes the rubber band from the drag start and the current mouse position. Example:
    /// start (100,300) and mouse (250,120) give x 100..250 and y 120..300. The widget sits at
    /// screen corner (100,300) mapped to UI world space, sized by the world span divided by the UI
    /// root scale. Every cached part is then added or removed by the hit test, so shrinking the
    /// rectangle deselects parts again.
    /// </summary>
    private void drawAreaSelectionBox()
    {
        Vector2 curMousePos = Input.mousePosition;

        float minX = Math.Min(dragStartMousePos.x, curMousePos.x);
        float maxY = Math.Max(dragStartMousePos.y, curMousePos.y);
        float maxX = Math.Max(dragStartMousePos.x, curMousePos.x);
        float minY = Math.Min(dragStartMousePos.y, curMousePos.y);

        Vector3 dragStartMousePosInWorld = uiCamera.ScreenToWorldPoint(new Vector2(minX, maxY));
        Vector3 curMousePosInWorld = uiCamera.ScreenToWorldPoint(new Vector2(maxX, minY));
        Vector3 scale = UIRoot.list[0].transform.localScale;

        float width = (curMousePosInWorld.x - dragStartMousePosInWorld.x) / scale.x;
        float height = (dragStartMousePosInWorld.y - curMousePosInWorld.y) / scale.y;

        areaSelectionBox.transform.position = dragStartMousePosInWorld;

        areaSelectionBox.width = (int)width;
        areaSelectionBox.height = (int)height;

        Rect rect = new Rect();
        rect.xMin = minX;
        rect.yMin = minY;
        rect.xMax = maxX;
        rect.yMax = maxY;

        SetupRectEdges(minX, maxX, maxY, minY);

        foreach (var item in partToScreenVertexListMap)
        {
            bool isIntersecting = false;
            Vector2[] field = item.Value;

            // A part counts as hit if any of its projected corners lies inside the rectangle.
            for (int i = 0; i < field.Length; i++)
            {
                if (rect.Contains(field[i]))
                {
                    isIntersecting = true;
                    break;
                }
            }

            // check edge intersecting
            if ((!isIntersecting) && (field.Length == k_VertexCount))
            {
                // setup part edges
                SetupPartEdges(field);

                // check intersection of edges
                for (int i = 0; i < _rectEdges.Length; i++)
                {
                    // Otherwise, for a full 8-corner box, each of the 4 rectangle edges is tested
                    // against each of the 12 box edges, and the first crossing found ends both
                    // loops.
                    for (int j = 0; j < _partEdges.Length; j++)
                    {
                        if (Edge2d.IsIntersecting(_rectEdges[i], _partEdges[j]))
                        {
                            isIntersecting = true;
                            break;
                        }
                    }

                    if (isIntersecting)
                    {
                        break;
                    }
                }
            }

            // Parts outside the rectangle are removed, which also drops earlier selections until
            // the snapshot below restores them.
            if (isIntersecting)
            {
                SelectionManager.Instance.addToSelection(item.Key);
            }
            else
            {
                SelectionManager.Instance.removeFromSelection(item.Key);
            }
        }   //  foreach (var item in partToScreenVertexListMap)

        // Releasing the modifier during the drag discards the snapshot for the rest of this drag,
        // so earlier selections are no longer kept.
        if (Ins_KeyboardShortCutManager.IsCommand == false && Ins_KeyboardShortCutManager.IsCtrl == false)
        {
            prevSeletingBricks = null;
        }

        // The snapshot from OnPress is added back after the loop, giving the union of the old
        // selection and the rectangle's parts.
        if (prevSeletingBricks != null)
        {
            SelectionManager.Instance.addToSelection(prevSeletingBricks);
        }
    }

    /// <summary>
    /// Fills _rectEdges as a closed loop of left, top, right and bottom edges; the caller passes
    /// maxY as top because screen y grows upward.
    /// </summary>
    private void SetupRectEdges(float left, float right, float top, float bottom)
    {
        _rectEdges[0].V0 = new Vector2(left, bottom);
        _rectEdges[0].V1 = new Vector2(left, top);

        _rectEdges[1].V0 = new Vector2(left, top);
        _rectEdges[1].V1 = new Vector2(right, top);

        _rectEdges[2].V0 = new Vector2(right, top);
        _rectEdges[2].V1 = new Vector2(right, bottom);

        _rectEdges[3].V0 = new Vector2(right, bottom);
        _rectEdges[3].V1 = new Vector2(left, bottom);
    }

    /// <summary>
    /// Treats the 8 corners as two faces, 0-3 and 4-7, each joined in order into a loop, plus four
    /// edges linking corner i to corner i + 4. drawAreaSelectionBox calls this only for arrays of
    /// exactly 8 points.
    /// </summary>
    private void SetupPartEdges(Vector2[] partToScreenVertexArray)
    {
        _partEdges[0].V0 = partToScreenVertexArray[0];
        _partEdges[0].V1 = partToScreenVertexArray[1];

        _partEdges[1].V0 = partToScreenVertexArray[1];
        _partEdges[1].V1 = partToScreenVertexArray[2];

        _partEdges[2].V0 = partToScreenVertexArray[2];
        _partEdges[2].V1 = partToScreenVertexArray[3];

        _partEdges[3].V0 = partToScreenVertexArray[3];
        _partEdges[3].V1 = partToScreenVertexArray[0];


        _partEdges[4].V0 = partToScreenVertexArray[4];
        _partEdges[4].V1 = partToScreenVertexArray[5];

        _partEdges[5].V0 = partToScreenVertexArray[5];
        _partEdges[5].V1 = partToScreenVertexArray[6];

        _partEdges[6].V0 = partToScreenVertexArray[6];
        _partEdges[6].V1 = partToScreenVertexArray[7];

        _partEdges[7].V0 = partToScreenVertexArray[7];
        _partEdges[7].V1 = partToScreenVertexArray[4];


        _partEdges[8].V0 = partToScreenVertexArray[0];
        _partEdges[8].V1 = partToScreenVertexArray[4];

        _partEdges[9].V0 = partToScreenVertexArray[1];
        _partEdges[9].V1 = partToScreenVertexArray[5];

        _partEdges[10].V0 = partToScreenVertexArray[2];
        _partEdges[10].V1 = partToScreenVertexArray[6];

        _partEdges[11].V0 = partToScreenVertexArray[3];
        _partEdges[11].V1 = partToScreenVertexArray[7];
    }

    /// <summary>
    /// Refreshes one part that is already in the world cache: its entry and cached lines are
    /// dropped, its bounds are read again and transformed by the parent combined matrix, and its
    /// screen corners are projected again. A part not in the cache is ignored, and a part whose
    /// bounds come back null stays out of the world cache.
    /// </summary>
    private void updatePartToWorldVertexListMap(LDrawPart part)
    {
        if (partToWorldVertexListMap.ContainsKey(part))
        {
            ///
            /// Remove
            ///
            partToWorldVertexListMap.Remove(part);
            partToWorldBoundingLineListMap.Remove(part);

            //
            //  update
            //
            var boundingVertices = part.GetBoundsVertices();

            if (boundingVertices == null)
            {
                return;
            }

            var matrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

            var newWorldVertexList = new Vector3[boundingVertices.Length];

            for (int i = 0; i < boundingVertices.Length; i++)
            {
                newWorldVertexList[i] = matrix.MultiplyPoint3x4(boundingVertices[i]);
            }

            partToWorldVertexListMap[part] = newWorldVertexList;
            updatePartToScreenVertexListMap(part);
        }
    }

    /// <summary>
    /// Rebuilds the world cache for active-model parts that belong to the current step. It returns
    /// false, and LateUpdate retries next frame, in these cases: a model is still opening (caches
    /// left intact), no file is loaded or the model is not fully loaded (caches left empty), or a
    /// part had no bounds (other parts still cached).
    /// </summary>
    private bool updatePartToWorldVertexListMap()
    {
        if (Ins_GameWorldForStepEditor.Current.IsOnOpenOrLoadingModel == true)
        {
            return false;
        }

        partToWorldVertexListMap.Clear();
        partToWorldBoundingLineListMap.Clear();

        if (LoadedFileService.Instance.LoadedFile == null)
        {
            return false;
        }

        if (LoadedFileService.Instance.LoadedFile.ActiveModel.IsFullyLoaded == false)
        {
            return false;
        }

        bool isSucceed = true;
        Vector3[] boundingVertices;

        foreach (var item in LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList)
        {
            if (item.ParentStep == Ins_StepEditor.Current.CurrentStep)
            {
                boundingVertices = item.GetBoundsVertices();
                if (boundingVertices != null)
                {
                    var matrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
                    var worldVertexList = new Vector3[boundingVertices.Length];
                    for (int i = 0; i < boundingVertices.Length; i++)
                    {
                        worldVertexList[i] = matrix.MultiplyPoint3x4(boundingVertices[i]);
                    }
                    partToWorldVertexListMap[item] = worldVertexList;
                }
                else
                {
                    isSucceed = false;
                }
            }
        }

        return isSucceed;
    }

    /// <summary>
    /// Projects one part's world corners into screen space, reusing its array when one exists; only
    /// the first k_VertexCount world corners are read.
    /// </summary>
    private void updatePartToScreenVertexListMap(LDrawPart part)
    {
        if (!partToScreenVertexListMap.TryGetValue(part, out Vector2[] screenVertexList))
        {
            screenVertexList = new Vector2[k_VertexCount];
            partToScreenVertexListMap[part] = screenVertexList;
        }

        Vector2 tempVector2;
        Vector3[] worldVertexList = partToWorldVertexListMap[part];

        for (int i = 0; i < k_VertexCount; i++)
        {
            // WorldToScreenPoint returns a Vector3; assigning it to a Vector2 drops the depth and
            // keeps x and y.
            tempVector2 = viewportCamera.WorldToScreenPoint(worldVertexList[i]);
            screenVertexList[i] = new Vector2(tempVector2.x, tempVector2.y);
        }
    }

    /// <summary>
    /// Rebuilds the screen cache from every part in the world cache. It returns false when no fully
    /// loaded model exists. It also stops early, leaving the cache partly filled, when a part's
    /// drawable element is marked destroyed and was created in another frame (CreatedFrame not -1);
    /// LateUpdate then retries.
    /// </summary>
    private bool updatePartToScreenVertexListMap()
    {
        partToScreenVertexListMap.Clear();

        if (LoadedFileService.Instance.LoadedFile == null)
        {
            return false;
        }

        if (LoadedFileService.Instance.LoadedFile.ActiveModel.IsFullyLoaded == false)
        {
            return false;
        }

        Vector2[] screenVertexList;
        Vector2 v2;
        foreach (var part in partToWorldVertexListMap.Keys)
        {
            Ins_DrawableElement drawableElement;
            if (Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out drawableElement)
                && (drawableElement.CreatedFrame != Time.frameCount && drawableElement.CreatedFrame != -1 && drawableElement.IsDestroyed == true))
            {
                return false;
            }

            screenVertexList = new Vector2[k_VertexCount];
            partToScreenVertexListMap[part] = screenVertexList;

            Vector3[] worldVertexList = partToWorldVertexListMap[part];
            for (int i = 0; i < k_VertexCount; i++)
            {
                v2 = viewportCamera.WorldToScreenPoint(worldVertexList[i]);
                screenVertexList[i] = new Vector2(v2.x, v2.y);
            }
        }

        return true;
    }

    /// <summary>
    /// Handler for PostEditingSubModelChanged; it only requests a full rebuild in the next
    /// LateUpdate.
    /// </summary>
    private void UpdatePartToWorldVertextListMap()
    {
        mUpdatePartToWorldVertextListMap = true;
    }

    /// <summary>
    /// Handler for camera rig changes (viewport update, zoom, position, transform). These make the
    /// projections stale, so only the screen cache is rebuilt, and the viewports manager is told
    /// the view changed.
    /// </summary>
    private void OnUpdatePartToScreenVertextListMap()
    {
        _viewportsManager.NotifyViewportChanged();

        mUpdatePartToScreenVertextListMap = true;
    }

    /// <summary>
    /// Only parts of the active model, or of the model under sub-model editing, are tracked. A new
    /// part is first stored with its untransformed bounds, possibly null, because the single-part
    /// refresh in the next LateUpdate skips parts absent from the cache.
    /// </summary>
    private void OnAddPart(LDrawPart part)
    {
        if ((part.ParentStep.ParentModel == LoadedFileService.Instance.LoadedFile.ActiveModel) ||
            (SubModelEditingManager.Instance.IsEditingPart && (part.ParentStep.ParentModel == SubModelEditingManager.Instance.EditingPart.Model)))
        {
            if (partToWorldVertexListMap.ContainsKey(part) == false)
            {
                var boundVertices = part.GetBoundsVertices();

                partToWorldVertexListMap[part] = boundVertices;
            }

            if (!updatePartToWorldPartSet.Contains(part))
            {
                updatePartToWorldPartSet.Add(part);
            }

            partToWorldBoundingLineListMap.Remove(part);
        }
    }//  private void OnAddPart(LDrawPart part)

    /// <summary>
    /// Subscribed for both the transform and the model-change signal; each changed primitive goes
    /// through OnTranslatePart.
    /// </summary>
    private void HandlePrimitivesChanged<T>(ItemsChangedBaseSignal<T> signal) where T : LDrawPrimitive
    {
        foreach (var p in signal.Items)
        {
            OnTranslatePart(p);
        }
    }

    /// <summary>
    /// Queues a moved or changed part for refresh. A part shown in the step-editor world queues
    /// itself. A part in the sub-model editing history recomputes the parent combined transform and
    /// queues every part of the edited model, because all their world corners use that matrix.
    /// Primitives that are not parts, or have no parent step, are ignored.
    /// </summary>
    private void OnTranslatePart(LDrawPrimitive primitive)
    {
        if (primitive is LDrawPart)
        {
            if (primitive.ParentStep == null)
            {
                return;
            }

            if (Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.ContainsKey(primitive as LDrawPart))
            {
                updatePartToWorldPartSet.Add(primitive as LDrawPart);
            }
            else if (SubModelEditingManager.Instance.IsEditingPart && SubModelEditingManager.Instance.EditingPartHistoryList.Contains(primitive as LDrawPart))
            {
                SubModelEditingManager.Instance.UpdateParentCombinedTransfom();

                foreach (var part in SubModelEditingManager.Instance.EditingPart.Model.SubLDrawPartsList)
                {
                    updatePartToWorldPartSet.Add(part);
                }
            }
        }
    }

    private void OnLDrawPartModelModified(LDrawPart part)
    {
        mUpdatePartToWorldVertextListMap = true;
    }

    /// <summary>
    /// Drops a removed part from all three caches and, if it is the brick being dragged, ends the
    /// drag without committing or restoring it.
    /// </summary>
    private void OnRemovePart(LDrawStep step, LDrawPart part)
    {
        if ((part == SelectionManager.Instance.DraggingBrick) &&
            (true == SelectionManager.Instance.IsOnDraggingBrick))
        {
            SelectionManager.Instance.IsOnDraggingBrick = false;
        }

        partToWorldVertexListMap.Remove(part);
        partToScreenVertexListMap.Remove(part);
        partToWorldBoundingLineListMap.Remove(part);
    }

    /// <summary>
    /// While hovering, a brick drag still active when a paste is about to run is committed first.
    /// </summary>
    private void OnPreparePasteBricks()
    {
        if (IsHover == false)
        {
            return;
        }

        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            DragEndBrickAction();
        }
    }

    /// <summary>
    /// Starts a paste drag on the hovered viewport: the first selected part becomes the dragging
    /// brick, the pointing position is the current LastHittedPos, and IsOnDraggingBrickByPaste
    /// marks the drag for DragEndBrickAction. Nothing happens when the selection is empty.
    /// </summary>
    private void OnPasteBricks()
    {
        if (IsHover)
        {
            if (SelectionManager.Instance.SelectingCount != 0)
            {
                var selectingList = SelectionManager.Instance.SelectingList;

                SelectionManager.Instance.DraggingBrick = selectingList[0];
                // Unlike OnPress, both start positions use Position without the parent combined
                // matrix.
                SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
                SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
                SelectionManager.Instance.IsOnDraggingBrick = true;

                SelectionManager.Instance.PointingPosInWorld = LastHittedPos;

                SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
            }
        }
    }

    /// <summary>
    /// Used for step changes and fully loaded files; it requests a full rebuild of both caches.
    /// </summary>
    private void OnCompleteOpenModel()
    {
        mUpdatePartToWorldVertextListMap = true;
    }

    /// <summary>
    /// Called from Start after the caches exist; the handlers write to those caches, and _signalBus
    /// must already have been set by Init.
    /// </summary>
    private void initEventHandler()
    {
        UICamera.onMouseMove += OnMouseMove;
        Ins_GameWorldForStepEditor.Current.onAddedPart += OnAddPart;
        Ins_GameWorldForStepEditor.Current.onRemovedPart += OnRemovePart;

        // The camera rig under the ViewportCamera child reports the camera changes that make the
        // screen projections stale.
        ViewportCameraRig viewportCameraRig = transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>();

        viewportCameraRig.UIViewport.onViewportUpdated += OnUpdatePartToScreenVertextListMap;
        viewportCameraRig.OrbitControl.onChangeZoom += OnUpdatePartToScreenVertextListMap;
        viewportCameraRig.OrbitControl.onChangePosition += OnUpdatePartToScreenVertextListMap;
        viewportCameraRig.OrbitControl.onSetTransform += OnUpdatePartToScreenVertextListMap;

        SubModelEditingManager.Instance.PostEditingSubModelChanged += UpdatePartToWorldVertextListMap;

        Script.Supports.ICopyNPasteService.Instance.OnPasted += OnPasteBricks;
        Script.Supports.ICopyNPasteService.Instance.OnPreparePasted += OnPreparePasteBricks;

        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, OnCompleteOpenModel);

        // The generic handler is closed over LDrawPrimitive or LDrawPart to match each signal's
        // item type; OnDestroy unsubscribes with the same closed method groups.
        _signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesChanged<LDrawPrimitive>);
        _signalBus.Subscribe<PartsModelChangedSignal>(HandlePrimitivesChanged<LDrawPart>);
        _signalBus.Subscribe<FileFullyLoadedSignal>(OnCompleteOpenModel);
    }

    /// <summary>
    /// Each frame runs a full rebuild if requested, then a screen-only rebuild if still requested,
    /// then the queued single-part refreshes, and finally the bounding-box drawing. Each flag is
    /// lowered before its rebuild and raised again on failure, so a failed rebuild is retried on
    /// the next frame.
    /// </summary>
    private void LateUpdate()
    {
        if (mUpdatePartToWorldVertextListMap)
        {
            mUpdatePartToWorldVertextListMap = false;

            if (updatePartToWorldVertexListMap() == false)
            {
                mUpdatePartToWorldVertextListMap = true;
            }

            //
            //  need to update screenVertex immediately in same frame.
            //
            mUpdatePartToScreenVertextListMap = false;

            if (updatePartToScreenVertexListMap() == false)
            {
                mUpdatePartToScreenVertextListMap = true;
            }
        }

        if (mUpdatePartToScreenVertextListMap)
        {
            mUpdatePartToScreenVertextListMap = false;

            if (updatePartToScreenVertexListMap() == false)
            {
                mUpdatePartToScreenVertextListMap = true;
            }
        }

        // The queue is copied and cleared before processing, so any part queued during the loop
        // waits for the next frame instead of changing the set being enumerated.
        HashSet<LDrawPart> copiedChangedPart = new HashSet<LDrawPart>(updatePartToWorldPartSet);
        updatePartToWorldPartSet.Clear();

        foreach (LDrawPart part in copiedChangedPart)
        {
            updatePartToWorldVertexListMap(part);
        }

        // Drawn after the refreshes, so the boxes use this frame's corners.
        drawBoundingBox();
    }

    /// <summary>
    /// The caches are created before initEventHandler subscribes the handlers that write to them.
    /// </summary>
    private void Start()
    {
        partToScreenVertexListMap = new Dictionary<LDrawPart, Vector2[]>();
        partToWorldVertexListMap = new Dictionary<LDrawPart, Vector3[]>();
        partToWorldBoundingLineListMap = new Dictionary<LDrawPart, Vector3[,]>();

        // The first registered UI camera converts screen positions for the rectangle widget.
        uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();

        ViewportCameraRig viewportCameraRig = transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>();

        viewportCamera = viewportCameraRig.RaycastCamera;
        _boundingBoxDraw = viewportCameraRig.BoundingBoxDrawer;
        _thickBoundingBoxDraw = viewportCameraRig.ThickBoundingBoxDrawer;

        areaSelectionBox = transform.Find("AreaSelectionBox").GetComponent<UISprite>();
        // Depth -1 places the rectangle widget behind widgets of higher depth in the same panel.
        areaSelectionBox.GetComponent<UISprite>().depth = -1;

        initEventHandler();
    }

    /// <summary>
    /// Removes handlers added in initEventHandler. The step-editor world may already be gone during
    /// teardown, hence the null check, and TryUnsubscribe does not throw for a missing
    /// subscription.
    /// </summary>
    private void OnDestroy()
    {
        UICamera.onMouseMove -= OnMouseMove;

        if (Ins_GameWorldForStepEditor.Current != null)
        {
            Ins_GameWorldForStepEditor.Current.onAddedPart -= OnAddPart;
            Ins_GameWorldForStepEditor.Current.onRemovedPart -= OnRemovePart;
        }

        Script.Supports.ICopyNPasteService.Instance.OnPasted -= OnPasteBricks;
        Script.Supports.ICopyNPasteService.Instance.OnPreparePasted -= OnPreparePasteBricks;

        SubModelEditingManager.Instance.PostEditingSubModelChanged -= UpdatePartToWorldVertextListMap;

        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, OnCompleteOpenModel);

        _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesChanged<LDrawPrimitive>);
        _signalBus.TryUnsubscribe<PartsModelChangedSignal>(HandlePrimitivesChanged<LDrawPart>);
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnCompleteOpenModel);
    }

    /// <summary>
    /// Zenject calls this injection method; the stored services are used by OnHover, OnMouseMove,
    /// drawBoundingBox, initEventHandler and OnDestroy.
    /// </summary>
    [Inject]
    public void Init(
        IColorLibrary colorLibrary,
        SignalBus signalBus,
        ISelectedColorService selectedColorService,
        ViewportsManager viewportsManager)
    {
        _colorLibrary = colorLibrary;
        _signalBus = signalBus;
        _selectedColorService = selectedColorService;
        _viewportsManager = viewportsManager;
    }
} //  public class Ins_StepEditor_Viewport_BrickControl : MonoBehaviour
