using System;
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using Studio.Connectivity;
using Studio.DataModel.Physics;
using UnityEngine;
using Zenject;
using StudioGridType = Studio.Connectivity.GridType;

/// <summary>
/// The snapping engine of build mode. It keeps the connection map of the placed parts (which
/// connection point is joined to which), finds the transform that snaps a moving part's
/// connection onto a matching free connection of the placed parts, and answers which parts are
/// joined to a part, as a whole or on the turning side of a hinge. In build mode it follows the
/// loaded model: all its parts once the file is loaded, then each part added, removed or moved.
/// </summary>
public class GlobalConnectivityManager : IInitializable, IDisposable
{
    /// <summary>
    /// Two points farther apart than this (in LDraw units) are not joined and not snapped.
    /// Half a stud pitch: a drag snaps to the nearest stud.
    /// </summary>
    private const float SnapDistance = 10f;
    private const float JoinDistance = 0.5f;
    private const float AxisAngleTolerance = 1f;

    private readonly IBrickConnectivityService _brickConnectivityService;
    private readonly List<LDrawPart> _parts = new List<LDrawPart>();
    private readonly List<IConnectivity> _connectivities = new List<IConnectivity>();
    private readonly Dictionary<IConnectivity, LDrawPart> _partByConnectivity = new Dictionary<IConnectivity, LDrawPart>();

    [InjectOptional]
    private SignalBus _signalBus;

    [InjectOptional]
    private ILoadedFileService _loadedFileService;

    [InjectOptional]
    private Services.ISubmodelEditingServiceWithLDraw _submodelEditingService;

    [InjectOptional]
    private Script.FlexibleElement.IAssemblyManager _assemblyManager;

    public static GlobalConnectivityManager Instance { get; private set; }

    /// <summary>
    /// Raised after a part is added or removed and the connection map is rebuilt.
    /// </summary>
    public event Action Updated;

    /// <summary>
    /// Every connection point of the placed parts and the points of other parts it is joined to.
    /// </summary>
    public Dictionary<IConnectivity, ICollection<IConnectivity>> ConnectionMap { get; } = new Dictionary<IConnectivity, ICollection<IConnectivity>>();

    public StudioGridType ConnectivityGridSize { get; set; }

    public List<ScreenSpaceGridCell> ScreenSpaceConnectivityGrid { get; } = new List<ScreenSpaceGridCell>();

    public NativeConnectivityInfo[] DraggingConnInfoList { get; private set; } = new NativeConnectivityInfo[0];

    public NativeConnectivityInfo[] DraggingMatrixItemInfoList { get; private set; } = new NativeConnectivityInfo[0];

    [Inject]
    public GlobalConnectivityManager(IBrickConnectivityService brickConnectivityService)
    {
        _brickConnectivityService = brickConnectivityService;
        Instance = this;
    }

    public void Initialize()
    {
        _signalBus?.Subscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
        _signalBus?.Subscribe<PartAddedSignal>(HandlePartAdded);
        _signalBus?.Subscribe<PartRemovedSignal>(HandlePartRemoved);
        _signalBus?.Subscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
        if (_submodelEditingService != null)
        {
            _submodelEditingService.PostEditingSubModelChanged += HandleFileFullyLoaded;
        }
    }

    public void Dispose()
    {
        _signalBus?.TryUnsubscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
        _signalBus?.TryUnsubscribe<PartAddedSignal>(HandlePartAdded);
        _signalBus?.TryUnsubscribe<PartRemovedSignal>(HandlePartRemoved);
        _signalBus?.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
        if (_submodelEditingService != null)
        {
            _submodelEditingService.PostEditingSubModelChanged -= HandleFileFullyLoaded;
        }
    }

    /// <summary>
    /// Follows the model being edited: the loaded model, or the submodel or assembly stepped into,
    /// whose parts share its space.
    /// </summary>
    private void HandleFileFullyLoaded()
    {
        foreach (var part in _parts.ToList())
        {
            removePart(null, part);
        }

        var editingPart = _assemblyManager?.EditingPart ?? _submodelEditingService?.EditingPart;
        foreach (var step in (editingPart?.Model ?? _loadedFileService.LoadedFile.ActiveModel).Steps)
        {
            foreach (var part in step.SubParts)
            {
                addPart(part);
            }
        }
    }

    private void HandlePartAdded(PartAddedSignal signal)
    {
        addPart(signal.Part);
    }

    private void HandlePartRemoved(PartRemovedSignal signal)
    {
        removePart(signal.Step, signal.Part);
    }

    /// <summary>
    /// A moved part leaves its old joints and joins the points at its new place.
    /// </summary>
    private void HandlePrimitivesTransformChanged(PrimitivesTransformChangedSignal signal)
    {
        foreach (var part in signal.Items.OfType<LDrawPart>().Where(_parts.Contains).ToList())
        {
            removePart(null, part);
            addPart(part);
        }
    }

    public IConnectivity GetConnectivityAtIndex(int index)
    {
        return index >= 0 && index < _connectivities.Count ? _connectivities[index] : null;
    }

    /// <summary>
    /// Registers a placed part's connection points and joins them to the matching points of the
    /// parts already placed.
    /// </summary>
    public void addPart(LDrawPart part)
    {
        if (part == null || _parts.Contains(part))
        {
            return;
        }

        _parts.Add(part);
        foreach (var conn in GetConnectivities(part))
        {
            // World positions are cached on the points; the part may have moved since.
            conn.UpdateConnectivityOrientationInfo();
            _connectivities.Add(conn);
            _partByConnectivity[conn] = part;
            var connected = new List<IConnectivity>();
            ConnectionMap[conn] = connected;
            foreach (var other in ConnectionMap.Keys.ToList())
            {
                if (_partByConnectivity[other] == part || IsJoined(conn, other) == false)
                {
                    continue;
                }

                connected.Add(other);
                ConnectionMap[other].Add(conn);
            }
        }

        Updated?.Invoke();
    }

    /// <summary>
    /// Takes a part's points out of the map and unjoins the points they were joined to.
    /// </summary>
    public void removePart(LDrawStep step, LDrawPart part)
    {
        if (part == null || _parts.Remove(part) == false)
        {
            return;
        }

        foreach (var conn in _partByConnectivity.Where(p => p.Value == part).Select(p => p.Key).ToList())
        {
            foreach (var other in ConnectionMap[conn])
            {
                ConnectionMap[other].Remove(conn);
            }

            ConnectionMap.Remove(conn);
            _partByConnectivity.Remove(conn);
            _connectivities.Remove(conn);
        }

        Updated?.Invoke();
    }

    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(IConnectivity conn)
    {
        return conn != null && ConnectionMap.TryGetValue(conn, out var connected) ? connected : new List<IConnectivity>();
    }

    /// <summary>
    /// The points joined to conn of a selected part (the caller passes the selection's points).
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesOfSelectingBricks(IConnectivity conn)
    {
        return getDirectlyConnectedConnectivities(conn);
    }

    /// <summary>
    /// The joined points that can turn about conn's axis.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesWithRotatible(IConnectivity conn)
    {
        return getDirectlyConnectedConnectivities(conn).Where(other => IsRotatable(conn) && IsRotatable(other)).ToList();
    }

    /// <summary>
    /// Every part reached from part through joined points, part included.
    /// </summary>
    public List<LDrawPart> getConnectedParts(LDrawPart part, ICollection<LDrawPart> excludedParts = null)
    {
        return Flood(part, (conn, other) => excludedParts == null || excludedParts.Contains(_partByConnectivity[other]) == false);
    }

    /// <summary>
    /// The parts that turn with conn's part when it turns about conn: the parts reached from it
    /// without crossing the joints at conn.
    /// </summary>
    public List<LDrawPart> getConnectedPartsForRotation(IConnectivity conn)
    {
        return getConnectedPartsForRotation(conn, conn.DirectionVector);
    }

    /// <summary>
    /// As above, about axis; other rotatable joints on the same axis line are not crossed either.
    /// </summary>
    public List<LDrawPart> getConnectedPartsForRotation(IConnectivity conn, Vector3 axis)
    {
        if (conn == null || _partByConnectivity.TryGetValue(conn, out var part) == false)
        {
            return new List<LDrawPart>();
        }

        return Flood(part, (from, other) => from != conn && other != conn && IsOnSameAxis(from, conn.Position, axis) == false);
    }

    /// <summary>
    /// Two rotatable points turn together when both lie on one axis line.
    /// </summary>
    public static bool IsRotatableConnectedConnection(IConnectivity conn, IConnectivity otherConn)
    {
        return IsRotatable(conn) && IsOnSameAxis(otherConn, conn.Position, conn.DirectionVector);
    }

    /// <summary>
    /// Snaps the dragged part: its origin is meant to go to worldAdditionalOffset (on the ground or
    /// plane) when the mouse ray hit no part, else to endPointPos (at the hit); the nearest free
    /// matching point of the placed parts within the snap distance decides the transform (with
    /// cameraRig: the placed point nearest the mouse ray, as the part hangs back along that ray).
    /// Returns false when no point matches.
    /// </summary>
    public bool getTransformToSnapIn(out Matrix4x4 newTransform, ViewportCameraRig cameraRig, bool notCollided, Vector3 endPointPos, Vector3 worldAdditionalOffset, LDrawPart draggingBrick, bool useNearestPoint)
    {
        newTransform = Matrix4x4.identity;
        if (draggingBrick == null)
        {
            return false;
        }

        var intended = draggingBrick.TransformMatrix;
        intended.SetColumn(3, notCollided ? worldAdditionalOffset : endPointPos);
        intended.m33 = 1;
        return FindSnap(GetConnectivities(draggingBrick), intended, draggingBrick, cameraRig, out newTransform);
    }

    /// <summary>
    /// Snaps one point (e.g. a flexible part's end) whose parent is meant to be at cachedMatrix.
    /// </summary>
    public bool GetTransformToSnapIn(out Matrix4x4 newTransform, ViewportCameraRig cameraRig, Matrix4x4 cachedMatrix, IConnectivity connectivity)
    {
        return FindSnap(new[] { connectivity }, cachedMatrix, null, null, out newTransform);
    }

    /// <summary>
    /// Snaps a sub-part (a flexible part's end node) whose origin is meant to go to targetPos.
    /// </summary>
    public bool getTransformToSnapInForSubBrick(out Matrix4x4 newTransform, ViewportCameraRig cameraRig, Vector3 targetPos, LDrawPart subBrick, bool isHit)
    {
        newTransform = Matrix4x4.identity;
        if (subBrick == null)
        {
            return false;
        }

        var intended = subBrick.TransformMatrix;
        intended.SetColumn(3, targetPos);
        intended.m33 = 1;
        return FindSnap(GetConnectivities(subBrick), intended, subBrick, null, out newTransform);
    }

    private bool FindSnap(IEnumerable<IConnectivity> movingConnectivities, Matrix4x4 intended, LDrawPart movingPart, ViewportCameraRig cameraRig, out Matrix4x4 newTransform)
    {
        newTransform = Matrix4x4.identity;
        var ray = cameraRig != null ? cameraRig.RaycastCamera.ScreenPointToRay(Input.mousePosition) : default;
        float best = SnapDistance;
        bool found = false;
        foreach (var moving in movingConnectivities)
        {
            var original = moving.ParentTransformable.TransformMatrix;
            moving.UpdateConnectivityOrientationInfo(intended);
            var movingPosition = moving.Position;
            foreach (var placed in ConnectionMap.Keys)
            {
                if (_partByConnectivity[placed] == movingPart || ConnectionMap[placed].Count != 0)
                {
                    continue;
                }

                // Along the ray, the part's nearest point decides (a tiny share of the distance).
                float distance = cameraRig != null
                    ? Vector3.Cross(ray.direction, placed.Position - ray.origin).magnitude + 0.001f * Vector3.Distance(movingPosition, placed.Position)
                    : Vector3.Distance(movingPosition, placed.Position);
                if (distance > best || moving.IsConnectable(placed) == false)
                {
                    continue;
                }

                var result = moving.GetTransformMatrixForConnection(placed);
                if (result.IsSuccess)
                {
                    best = distance;
                    newTransform = result.NewTransform;
                    found = true;
                }
            }

            moving.UpdateConnectivityOrientationInfo(original);
        }

        return found;
    }

    private List<LDrawPart> Flood(LDrawPart start, Func<IConnectivity, IConnectivity, bool> canCross)
    {
        var result = new List<LDrawPart> { start };
        for (int i = 0; i < result.Count; i++)
        {
            var current = result[i];
            foreach (var conn in _partByConnectivity.Where(p => p.Value == current).Select(p => p.Key).ToList())
            {
                foreach (var other in ConnectionMap[conn])
                {
                    var otherPart = _partByConnectivity[other];
                    if (result.Contains(otherPart) == false && canCross(conn, other))
                    {
                        result.Add(otherPart);
                    }
                }
            }
        }

        return result;
    }

    private IEnumerable<IConnectivity> GetConnectivities(LDrawPart part)
    {
        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);
        foreach (var conn in part.CachedConnectivityList)
        {
            yield return conn;
        }

        foreach (var conn in part.CachedStudMatrixItemList)
        {
            yield return conn;
        }

        foreach (var conn in part.CachedAntiStudMatrixItemList)
        {
            yield return conn;
        }
    }

    private static bool IsJoined(IConnectivity conn, IConnectivity other)
    {
        return Vector3.Distance(conn.Position, other.Position) <= JoinDistance && conn.IsConnectable(other) && conn.IsConnectableWithRotation(other);
    }

    private static bool IsRotatable(IConnectivity conn)
    {
        switch (conn.ConnectivityType)
        {
            case ConnectivityType.Hinge:
            case ConnectivityType.Axle:
            case ConnectivityType.Hole:
            case ConnectivityType.Ball:
            case ConnectivityType.ClutchPin:
            case ConnectivityType.Connectivity_Hole_Cir:
            case ConnectivityType.Connectivity_ClutchPin:
            case ConnectivityType.Connectivity_BarHole_Cir:
                return true;
            default:
                return false;
        }
    }

    private static bool IsOnSameAxis(IConnectivity conn, Vector3 axisPoint, Vector3 axis)
    {
        float angle = Vector3.Angle(conn.DirectionVector, axis);
        return IsRotatable(conn) && (angle < AxisAngleTolerance || angle > 180f - AxisAngleTolerance) && IsOnAxis(conn.Position, axisPoint, axis);
    }

    private static bool IsOnAxis(Vector3 point, Vector3 axisPoint, Vector3 axis)
    {
        var offset = point - axisPoint;
        return Vector3.Cross(offset, axis.normalized).magnitude <= JoinDistance;
    }
}
