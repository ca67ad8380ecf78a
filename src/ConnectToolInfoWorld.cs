/*
 * Draws clickable markers for connection points every frame while the connect tool is active, and
 * passes the marker nearest on screen into the shared ToolBar_SnapTool.Current state. LateUpdate
 * calls UpdateConnectToolControlInfo, which branches on the snap tool's IsSecondClick. Before the
 * second click, markers cover the selected brick being pointed at, and the nearest one sets the
 * From fields. After it, a starting marker is rebuilt from those From fields, and markers cover
 * another, unselected brick, filtered by angle and, in multi-point mode, by a distance band; the
 * nearest one sets the To fields. Marker objects are owned by controlInfoPointList and
 * fromConnInfoPoint and are destroyed through clearConnectoToolControlInfo.
 */
using System.Collections.Generic;
using Script.Supports;
using Studio.Application.Services;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

/// <summary>
/// Shows clickable markers for connection points while the connect tool is active. The first click
/// picks a point on the selected part; the second picks a matching point on another part.
/// </summary>
public class ConnectToolInfoWorld : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it holds whichever instance ran Start most recently.
    /// </summary>
    public static ConnectToolInfoWorld Current;

    private enum ConnectToolInfoT
    {
        SelectFromConn,
    }

    /// <summary>
    /// A connection drawn as a cylinder is split into clickable segments: 10 units long for pins
    /// and flexible sections, 1 unit for everything else.
    /// </summary>
    const int CylinderLengthPin = 10;
    const int CylinderLengthDefault = 1;

    /// <summary>
    /// Tolerance passed to IsConnectableWithRotation for every candidate target in the second-click
    /// phase, for the first starting point, the second, or both, depending on the mode.
    /// </summary>
    const float AngleThresholdInDegreeForSnap = 90f;

    /// <summary>
    /// Candidate markers currently in the scene; clearConnectoToolControlInfo destroys each
    /// marker's GameObject before it empties the list, so every entry here must be a live
    /// ControlInfoPoint.
    /// </summary>
    private List<ControlInfoPoint> controlInfoPointList = new List<ControlInfoPoint>();
    private readonly LDrawPart prevPointingBrick;
    private readonly LDrawPart prevPointingInSubModel;
    /// <summary>
    /// Marker for the chosen starting connection, used only in the second-click phase; null means
    /// it has not been built yet, which triggers its creation at the start of that phase.
    /// </summary>
    private ControlInfoPoint fromConnInfoPoint;

    private SelectionManager _selectionManager;
    private Preferences _preferences;
    private ViewportsManager _viewportsManager;
    private IBrickConnectivityService _brickConnectivityService;

    /// <summary>
    /// Normally only the candidate markers are removed; clearAll also removes the marker for the
    /// already chosen starting point.
    /// </summary>
    void clearConnectoToolControlInfo(bool clearAll = false)
    {
        if (controlInfoPointList.Count != 0)
        {
            foreach (var item in controlInfoPointList)
            {
                // Destroying the GameObject removes the marker from the scene, but the list still
                // holds the reference until the Clear below, so the Clear must follow.
                UnityEngine.Object.Destroy(item.gameObject);
            }

            controlInfoPointList.Clear();
        }

        // With the default argument the starting marker survives; callers pass true when the tool
        // mode changes or when no selected brick is being pointed at.
        if (clearAll == true && fromConnInfoPoint != null)
        {
            UnityEngine.Object.Destroy(fromConnInfoPoint.gameObject);
            fromConnInfoPoint = null;
        }
    }

    /// <summary>
    /// An Axle whose SubType maps to Pin, PinW or FlexibleSection gets CylinderLengthPin; every
    /// other connectivity, including other axle subtypes, gets CylinderLengthDefault. For example,
    /// a pin of length 25 yields three segments, while a non-pin axle of length 3 yields three
    /// 1-unit segments.
    /// </summary>
    static int GetConnectionCylinderLength(IConnectivity conn)
    {
        if (conn is Axle axle)
        {
            var axleType = (AxleType)axle.SubType;
            if (axleType == AxleType.Pin || axleType == AxleType.PinW || axleType == AxleType.FlexibleSection)
            {
                return CylinderLengthPin;
            }
        }

        return CylinderLengthDefault;
    }
    
    void UpdateConnectToolControlInfo()
    {
        // This check runs every frame, so leaving the connect tool destroys both the candidate
        // markers and the starting marker right away.
        if (_preferences.BelleMexConfig.ToolMode != ToolModeT.ConnectTool)
        {
            clearConnectoToolControlInfo(true);
            return;
        }

        // Every connection position and direction passes through this matrix before a marker is
        // placed, so marker positions and the offsets stored below are in the matrix's output
        // space rather than in the connection's own space.
        var guideMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

        Vector3 targetPos;

        // The snap tool's IsSecondClick chooses the phase: false builds starting-point markers on
        // the selected brick, and true builds target markers on a different brick.
        if (ToolBar_SnapTool.Current.IsSecondClick == false)
        {
            var pointingBrick = _selectionManager.PointingBrickInfo.PointingBrick;
            // In this phase the brick being pointed at must be selected; if it is not, or nothing
            // is pointed at, the else branch clears every marker.
            if (pointingBrick != null && pointingBrick.IsSelected)
            {
                if (_selectionManager.PointingBrickInfo.PointingBrick != prevPointingBrick ||
                    _selectionManager.PointingBrickInfo.PointingBrickInSubModel != prevPointingInSubModel)
                {
                    clearConnectoToolControlInfo();

                    // Candidates come from GetConnectivitiesForBrickPointedTo, which drops holes
                    // and plain studs and thins the stud grid; the second phase applies no such
                    // thinning.
                    foreach (var conn in GetConnectivitiesForBrickPointedTo())
                    {
                        conn.UpdateConnectivityOrientationInfo();
                        targetPos = conn.Position;

                        ControlInfoPoint button = null;
                        // A zero-length connection gets a single cube; longer ones get one
                        // cylinder per segment.
                        if (conn.Length == 0f)
                        {
                            // The false argument marks this as a candidate marker; the starting
                            // marker further down is created with true.
                            button = ControlInfoPoint.InstantiateCube(
                                guideMatrix.MultiplyPoint3x4(targetPos),
                                false);

                            button.Conn = conn;
                            controlInfoPointList.Add(button);
                        }
                        else
                        {
                            // Because i is an int stepping over a float Length, a length of 2.5
                            // with 1-unit segments gives segments at 0, 1 and 2, and the Min below
                            // clips the last one to 0.5.
                            var segLength = GetConnectionCylinderLength(conn);
                            // For example, length 25 with 10-unit segments gives segments at 0, 10
                            // and 20; the last one is clipped to 5. The first and last segments
                            // are marked as pin ends.
                            for (int i = 0; i < conn.Length; i += segLength)
                            {
                                var isPin = (i == 0 || i + segLength >= conn.Length);
                                // The centre of each segment along the direction; for the example
                                // above this is 5, 15 and 25.
                                var distanceAlongDir = i + segLength / 2f;
                                button = ControlInfoPoint.InstantiateCylinder(
                                    guideMatrix.MultiplyPoint3x4(
                                        targetPos - conn.DirectionVector * distanceAlongDir),
                                    Mathf.Min(conn.Length - i, segLength),
                                    guideMatrix.MultiplyVector(conn.DirectionVector),
                                    false,
                                    isPin);

                                button.Conn = conn;
                                // Recorded on the marker so that picking it stores how far along
                                // the connection the chosen segment lies; the second phase reads
                                // this back to align its target grid.
                                button.DistanceAlongDir = distanceAlongDir;
                                controlInfoPointList.Add(button);
                            }
                        }
                    }
                }

                // add snap info
                Camera raycastCamera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera;
                // The comparison happens in screen space, so the marker that wins is the one
                // nearest the last hit point on screen, not the one nearest in 3D.
                Vector2 rayStart =
                    raycastCamera.WorldToScreenPoint(_viewportsManager.CurrentViewport.ViewportBrickControl
                        .LastHitPos);
                Vector2 po;
                // Starting at float.MaxValue lets the first marker become the best so far; with no
                // markers, target stays null and the snap-tool fields keep their earlier values.
                float maxDist = float.MaxValue;
                ControlInfoPoint target = null;

                // Picks the marker nearest on screen to the last hit point. In multi-point mode it
                // fills the second starting point, otherwise the first.
                foreach (var item in controlInfoPointList)
                {
                    targetPos = item.Position;
                    po = raycastCamera.WorldToScreenPoint(targetPos);
                    // The strict less-than means that on a tie the earlier marker in the list
                    // keeps the win.
                    if ((rayStart - po).magnitude < maxDist)
                    {
                        maxDist = (rayStart - po).magnitude;
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                        {
                            ToolBar_SnapTool.Current.FromConnectivity_SecondPoint = item.Conn;
                            // The offset runs from the transformed connection position to the
                            // chosen marker; the second phase adds it back so the starting marker
                            // appears at the chosen segment rather than at the connection's end.
                            ToolBar_SnapTool.Current.FromOffset_SecondPoint =
                                item.Position - guideMatrix.MultiplyPoint3x4(item.Conn.Position);
                            ToolBar_SnapTool.Current.DistanceAlongDir_SecondPoint = item.DistanceAlongDir;
                        }
                        else
                        {
                            ToolBar_SnapTool.Current.FromConnectivity = item.Conn;
                            ToolBar_SnapTool.Current.FromOffset =
                                item.Position - guideMatrix.MultiplyPoint3x4(item.Conn.Position);
                            ToolBar_SnapTool.Current.DistanceAlongDir = item.DistanceAlongDir;
                        }

                        target = item;
                    }
                }

                // Only the single winning marker is highlighted; the others stay unhighlighted.
                if (target != null)
                    target.Highlight();

                // During the first click no starting marker should be shown.
                if (fromConnInfoPoint != null)
                {
                    Object.Destroy(fromConnInfoPoint.gameObject);
                    fromConnInfoPoint = null;
                }
            }
            else
            {
                clearConnectoToolControlInfo(true);
            }
        }
        else
        {
            // During the second click the candidate markers are rebuilt every frame, unlike the
            // first-click path.
            clearConnectoToolControlInfo();

            // The starting marker is created once and kept until the tool leaves this state.
            if (fromConnInfoPoint == null)
            {
                // Multi-point mode rebuilds the marker at the second starting point and single
                // mode at the first. In both modes a zero-length connection gets a cube; otherwise
                // it gets one cylinder with a single segment's length, placed at the recorded
                // offset.
                if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                {
                    // FromConnectivity_SecondPoint must already have been set by a first-phase
                    // pick in multi-point mode, because it is dereferenced here without a null
                    // check.
                    if (ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Length == 0f)
                    {
                        fromConnInfoPoint =
                            ControlInfoPoint.InstantiateCube(
                                guideMatrix.MultiplyPoint3x4(
                                    ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position),
                                true);
                    }
                    else
                    {
                        fromConnInfoPoint =
                            ControlInfoPoint.InstantiateCylinder(
                                guideMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint
                                    .Position + ToolBar_SnapTool.Current.FromOffset_SecondPoint),
                                GetConnectionCylinderLength(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint),
                                guideMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint
                                    .DirectionVector), true);
                    }
                }
                else
                {
                    if (ToolBar_SnapTool.Current.FromConnectivity.Length == 0f)
                    {
                        fromConnInfoPoint =
                            ControlInfoPoint.InstantiateCube(
                                guideMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position),
                                true);
                    }
                    else
                    {
                        fromConnInfoPoint =
                            ControlInfoPoint.InstantiateCylinder(
                                guideMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position +
                                                             ToolBar_SnapTool.Current.FromOffset),
                                GetConnectionCylinderLength(ToolBar_SnapTool.Current.FromConnectivity),
                                guideMatrix.MultiplyPoint3x4(
                                    ToolBar_SnapTool.Current.FromConnectivity.DirectionVector), true);
                    }
                }
            }

            // Only parts other than the starting part, and not selected, can be targets.
            if (_selectionManager.PointingBrickInfo.PointingBrick != null &&
                _selectionManager.PointingBrickInfo.PointingBrick != ToolBar_SnapTool.Current.FromPart &&
                !_selectionManager.PointingBrickInfo.PointingBrick.IsSelected)
            {
                var pointingBrick = _selectionManager.PointingBrickInfo.PointingBrick;
                var pointingBrickInSubModel = _selectionManager.PointingBrickInfo.PointingBrickInSubModel;

                var neighborConnectivityList = new List<IConnectivity>();

                // Refreshes the brick's cache before the three cached lists below are read.
                _brickConnectivityService.UpdateCachedConnectivityIfNeeded(pointingBrick);

                foreach (var conn in pointingBrick.CachedConnectivityList)
                {
                    if (IsPointingBricksConnectivity(pointingBrickInSubModel, conn))
                    {
                        // In single mode a target must fit the first starting point within 90
                        // degrees; in multi-point mode it must fit the second starting point
                        // instead.
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect ||
                            conn.IsConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity,
                                AngleThresholdInDegreeForSnap))
                        {
                            if (!ToolBar_SnapTool.Current.IsMultiPointConnect ||
                                conn.IsConnectableWithRotation(
                                    ToolBar_SnapTool.Current.FromConnectivity_SecondPoint,
                                    AngleThresholdInDegreeForSnap))
                            {
                                neighborConnectivityList.Add(conn);
                            }
                        }
                    }
                }

                // Stud grid entries are taken without the odd row and column thinning used in
                // GetConnectivitiesForBrickPointedTo, so every stud can become a target.
                foreach (var conn in pointingBrick.CachedStudMatrixItemList)
                {
                    if (IsPointingBricksConnectivity(pointingBrickInSubModel, conn))
                    {
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect ||
                            conn.IsConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity,
                                AngleThresholdInDegreeForSnap))
                        {
                            if (!ToolBar_SnapTool.Current.IsMultiPointConnect ||
                                conn.IsConnectableWithRotation(
                                    ToolBar_SnapTool.Current.FromConnectivity_SecondPoint,
                                    AngleThresholdInDegreeForSnap))
                            {
                                neighborConnectivityList.Add(conn);
                            }
                        }
                    }
                }

                foreach (var conn in pointingBrick.CachedAntiStudMatrixItemList)
                {
                    if (IsPointingBricksConnectivity(pointingBrickInSubModel, conn))
                    {
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect ||
                            conn.IsConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity,
                                AngleThresholdInDegreeForSnap))
                        {
                            if (!ToolBar_SnapTool.Current.IsMultiPointConnect ||
                                conn.IsConnectableWithRotation(
                                    ToolBar_SnapTool.Current.FromConnectivity_SecondPoint,
                                    AngleThresholdInDegreeForSnap))
                            {
                                neighborConnectivityList.Add(conn);
                            }
                        }
                    }
                }

                // calHinge is true only in multi-point mode when hinges are not ignored; the hinge
                // band below also needs IsHingeable.
                var calHinge = !ToolBar_SnapTool.Current.IsIgnoreHinge &&
                               ToolBar_SnapTool.Current.IsMultiPointConnect;
                // Allowed distance band from the first target point. With a hinge, the band runs
                // from |d1-d0| to d0+d1, e.g. 3 and 5 give 2 to 8. Otherwise it is the starting
                // distance plus or minus 1.
                float connDistLimit_Lower = 0.0f;
                float connDistLimit = int.MaxValue;
                if (calHinge &&
                    ToolBar_SnapTool.Current.IsHingeable &&
                    ToolBar_SnapTool.Current.IsMultiPointConnect)
                {
                    // Both distances run from HingeableConn to a starting point, meaning that
                    // point's connection position plus its offset. Two points held at fixed
                    // distances d0 and d1 from a common pivot can only be between |d1-d0| and
                    // d0+d1 apart, which gives the band.
                    float dist0 = (ToolBar_SnapTool.Current.HingeableConn.Position -
                                   ToolBar_SnapTool.Current.FromConnectivity.Position -
                                   ToolBar_SnapTool.Current.FromOffset).magnitude;
                    float dist1 = (ToolBar_SnapTool.Current.HingeableConn.Position -
                                   ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position -
                                   ToolBar_SnapTool.Current.FromOffset_SecondPoint).magnitude;
                    connDistLimit = dist0 + dist1;
                    connDistLimit_Lower = Mathf.Abs(dist1 - dist0);
                }

                // Without a hinge, this overrides the values set above.
                if (!calHinge || !ToolBar_SnapTool.Current.IsHingeable)
                {
                    // For example, a FromConnDistance of 6 gives a band from 5 to 7.
                    connDistLimit = ToolBar_SnapTool.Current.FromConnDistance + 1.0f;
                    connDistLimit_Lower = ToolBar_SnapTool.Current.FromConnDistance - 1.0f;
                }

                // Each surviving candidate becomes a cube or a row of cylinder segments, as in the
                // first phase, but in multi-point mode the distance band can drop single markers.
                foreach (var conn in neighborConnectivityList)
                {
                    conn.UpdateConnectivityOrientationInfo();
                    targetPos = conn.Position;

                    ControlInfoPoint button = null;
                    if (conn.Length == 0f)
                    {
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                        {
                            // The radius is measured from the first target point, which is
                            // ToConnectivity plus ToOffset as written by an earlier single-mode
                            // pick, to this candidate.
                            float radius = (targetPos - ToolBar_SnapTool.Current.ToConnectivity.Position -
                                            ToolBar_SnapTool.Current.ToOffset).magnitude;
                            // In multi-point mode, a target outside the distance band cannot keep
                            // both links, so no marker is drawn for it.
                            if (radius < connDistLimit_Lower || radius > connDistLimit) continue;
                        }

                        button = ControlInfoPoint.InstantiateCube(
                            guideMatrix.MultiplyPoint3x4(targetPos),
                            false);

                        button.Conn = conn;
                        controlInfoPointList.Add(button);
                    }
                    else
                    {
                        // distSQ starts as the DistanceAlongDir recorded for whichever starting
                        // point is in use, and is then shifted into this connection's grid.
                        var distSQ = (ToolBar_SnapTool.Current.IsMultiPointConnect)
                            ? ToolBar_SnapTool.Current.DistanceAlongDir_SecondPoint
                            : ToolBar_SnapTool.Current.DistanceAlongDir;
                        var fromConn = (ToolBar_SnapTool.Current.IsMultiPointConnect)
                            ? ToolBar_SnapTool.Current.FromConnectivity_SecondPoint
                            : ToolBar_SnapTool.Current.FromConnectivity;
                        // When the two connections point opposite ways, the offset is measured
                        // from the other end.
                        if (Vector3.Dot(fromConn.DirectionVector, conn.DirectionVector) < 0f)
                            distSQ = fromConn.Length - distSQ;

                        // Aligns the segment grid so that pin ends fall where they line up with
                        // the starting connection; the modulo test below then marks every 10th
                        // unit as a pin end.
                        distSQ += conn.Length - fromConn.Length;
                        // Uses the finer of the two segment lengths so both connections' grids can
                        // be matched.
                        int segLength = Mathf.Min(GetConnectionCylinderLength(conn),
                            GetConnectionCylinderLength(fromConn));

                        for (int i = 0; i < conn.Length; i += segLength)
                        {
                            var distanceAlongDir = i + segLength / 2f;
                            // C# % keeps the sign of its left operand, but any multiple of 10,
                            // negative ones included, still gives 0, so pin ends that fall before
                            // the grid origin are still found.
                            var isPin = (Mathf.RoundToInt(distanceAlongDir - distSQ) % CylinderLengthPin == 0);
                            var pos = targetPos - conn.DirectionVector * distanceAlongDir;
                            if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                            {
                                float radius = (pos - ToolBar_SnapTool.Current.ToConnectivity.Position -
                                                ToolBar_SnapTool.Current.ToOffset).magnitude;
                                // continue skips only this segment, so other segments of the same
                                // connection can still get markers.
                                if (radius < connDistLimit_Lower || radius > connDistLimit) continue;
                            }

                            button = ControlInfoPoint.InstantiateCylinder(
                                guideMatrix.MultiplyPoint3x4(pos),
                                Mathf.Min(conn.Length - i, segLength),
                                guideMatrix.MultiplyVector(conn.DirectionVector),
                                false,
                                isPin);

                            button.Conn = conn;
                            controlInfoPointList.Add(button);
                        }
                    }
                }

                // add snap info
                Camera raycastCamera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera;
                // This is the same nearest-on-screen pick as the first phase, but it writes the To
                // fields and stores no DistanceAlongDir.
                Vector2 rayStart =
                    raycastCamera.WorldToScreenPoint(_viewportsManager.CurrentViewport.ViewportBrickControl
                        .LastHitPos);
                Vector2 po;
                float maxDist = float.MaxValue;
                ControlInfoPoint target = null;

                foreach (var item in controlInfoPointList)
                {
                    targetPos = item.Position;
                    po = raycastCamera.WorldToScreenPoint(targetPos);
                    if ((rayStart - po).magnitude < maxDist)
                    {
                        maxDist = (rayStart - po).magnitude;
                        if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                        {
                            // Multi-point mode writes the second target. Single mode writes
                            // ToConnectivity and ToOffset, which the multi-point distance band
                            // later measures from.
                            ToolBar_SnapTool.Current.ToConnectivity_SecondPoint = item.Conn;
                            ToolBar_SnapTool.Current.ToOffset_SecondPoint =
                                item.Position - guideMatrix.MultiplyPoint3x4(item.Conn.Position);
                        }
                        else
                        {
                            ToolBar_SnapTool.Current.ToConnectivity = item.Conn;
                            ToolBar_SnapTool.Current.ToOffset =
                                item.Position - guideMatrix.MultiplyPoint3x4(item.Conn.Position);
                        }

                        target = item;
                    }
                }

                if (target != null)
                    target.Highlight();
            }
        }
    }

    /// <summary>
    /// This method dereferences PointingBrick without a check, so it relies on the caller having
    /// already tested it for null.
    /// </summary>
    List<IConnectivity> GetConnectivitiesForBrickPointedTo()
    {
        var pointingBrick = _selectionManager.PointingBrickInfo.PointingBrick;
        var pointingBrickInSubModel = _selectionManager.PointingBrickInfo.PointingBrickInSubModel;
        var ret = new List<IConnectivity>();

        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(pointingBrick);

        foreach (var connectivity in pointingBrick.CachedConnectivityList)
        {
            // Holes and plain studs are left out of the list; studs from the stud grid are added
            // below at odd row and column only.
            if (!(connectivity is Hole || connectivity is Stud) 
                && IsPointingBricksConnectivity(pointingBrickInSubModel, connectivity))
            {
                ret.Add(connectivity);
            }
        }

        foreach (var connectivity in pointingBrick.CachedStudMatrixItemList)
        {
            // Keeps only odd row and odd column entries, which gives one marker in every 2x2 block
            // of the grid.
            if (IsPointingBricksConnectivity(pointingBrickInSubModel, connectivity) && connectivity.ColumnIndex % 2 == 1 && connectivity.RowIndex % 2 == 1)
            {
                ret.Add(connectivity);
            }
        }

        // Anti-stud grid entries are all kept, without the odd-index thinning applied to the stud
        // grid.
        foreach (var connectivity in pointingBrick.CachedAntiStudMatrixItemList)
        {
            if (IsPointingBricksConnectivity(pointingBrickInSubModel, connectivity))
            {
                ret.Add(connectivity);
            }
        }
        return ret;
    }

    private static bool IsPointingBricksConnectivity(LDrawPart pointingBrickInASubModel,
        IConnectivity conn)
    {
        // For a part inside a submodel, only connections copied from that part count; otherwise
        // every connection counts.
        return pointingBrickInASubModel == null
            ? true
            : IsACopiedConnectivityFrom(pointingBrickInASubModel, conn);
    }

    private static bool IsACopiedConnectivityFrom(LDrawPart fromPart, IConnectivity conn)
    {
        // A modified flexible or assembly part matches by containment of the sub-part; any other
        // part matches by identity.
        return !fromPart.Model.IsModifiedFlexibleOrAssemblyBrick
            ? conn.OriginalParentTransformable == fromPart
            : fromPart.Model.ContainsSubPart(conn.OriginalParentTransformable as LDrawPart);
    }

    void Start()
    {
        // Runs once, after Zenject injection has normally already called Init.
        Current = this;
    }
    
    /// <summary>
    /// Runs in LateUpdate, after this frame's pointing and selection updates.
    /// </summary>
    void LateUpdate()
    {
        UpdateConnectToolControlInfo();
    }
    
    /// <summary>
    /// Zenject calls this with its bindings for the four types. All four fields are dereferenced
    /// during LateUpdate without null checks, so this must run before the first LateUpdate.
    /// </summary>
    [Inject]
    public void Init(SelectionManager selectionManager, 
        Preferences preferences,
        ViewportsManager viewportsManager,
        IBrickConnectivityService brickConnectivityService)
    {
        _selectionManager = selectionManager;
        _preferences = preferences;
        _viewportsManager = viewportsManager;
        _brickConnectivityService = brickConnectivityService;
    }
}
