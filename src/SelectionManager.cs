using System;
using System.Collections.Generic;
using System.Linq;

using Script.Supports;
using Studio.DataModel.Model;

using UnityEngine;

/// <summary>
/// Keeps the build-mode selection: the selected parts (in the order they were selected), the
/// selected non-part selectables (reference images), the header brick, the pointing (hover) info
/// and the drag state with the transforms the selection had when the drag began.
/// Bound as a single instance by the installer; the last one made is Instance.
/// </summary>
public class SelectionManager : ISelectionManager
{
    public static SelectionManager Instance { get; private set; }

    private readonly List<LDrawPart> _selectingList = new List<LDrawPart>();
    private readonly HashSet<LDrawPart> _selectingSet = new HashSet<LDrawPart>();
    private readonly List<ISelectable> _selectingListSelectables = new List<ISelectable>();

    private LDrawPart _headerBrick;
    private bool _isOnDraggingBrick;
    private PointingBrickInfo _pointingBrickInfo;

    /// <summary>
    /// NGUI-style lists executed after every change of the selection, after a clear, and when the
    /// dragging state changes.
    /// </summary>
    public List<EventDelegate> onChanged = new List<EventDelegate>();
    public List<EventDelegate> onCleared = new List<EventDelegate>();
    public List<EventDelegate> onChangeDraggingState = new List<EventDelegate>();

    /// <summary>
    /// Raised before the selection is cleared, while it still holds the parts.
    /// </summary>
    public event Action onPrepareClear;

    /// <summary>
    /// Raised after onChangeDraggingState has run.
    /// </summary>
    public event Action onPostChangeDraggingState;

    public event Action onChangeHeaderBrick;

    public SelectionManager()
    {
        Instance = this;
    }

    public List<EventDelegate> OnChanged => onChanged;

    /// <summary>
    /// The selected parts in selection order. The list itself is returned; callers that change the
    /// selection while walking it copy it first.
    /// </summary>
    public List<LDrawPart> SelectingList => _selectingList;

    public int SelectingCount => _selectingList.Count;

    public List<ISelectable> SelectingListSelectables => _selectingListSelectables;

    /// <summary>
    /// A copy of the selection in model order: parts of one model by step, then by place in the
    /// step; parts without a step keep their selection order at the end.
    /// </summary>
    public List<LDrawPart> SortedSelectingList
    {
        get
        {
            var order = new Dictionary<LDrawPart, int>();
            for (var i = 0; i < _selectingList.Count; i++)
            {
                order[_selectingList[i]] = i;
            }

            var sorted = new List<LDrawPart>(_selectingList);
            sorted.Sort((a, b) =>
            {
                var result = CompareModelOrder(a, b);
                return result != 0 ? result : order[a].CompareTo(order[b]);
            });
            return sorted;
        }
    }

    /// <summary>
    /// The part the selection is measured from: the first part selected unless set otherwise.
    /// </summary>
    public LDrawPart HeaderBrick
    {
        get => _headerBrick;
        set
        {
            if (_headerBrick == value)
            {
                return;
            }

            _headerBrick = value;
            onChangeHeaderBrick?.Invoke();
        }
    }

    /// <summary>
    /// The selected part that reaches lowest (smallest bounds minimum in y); null when nothing is
    /// selected.
    /// </summary>
    public LDrawPart BottomBrick
    {
        get
        {
            LDrawPart bottom = null;
            var lowest = float.MaxValue;
            foreach (var part in _selectingList)
            {
                var y = part.getLeftTopNearCorner().y;
                if (bottom == null || y < lowest)
                {
                    bottom = part;
                    lowest = y;
                }
            }
            return bottom;
        }
    }

    /// <summary>
    /// A part picked inside a selected submodel or flexible element (not itself in the selection).
    /// </summary>
    public LDrawPart SelectingSubBrick { get; set; }

    public LDrawPart DraggingBrick { get; set; }

    public ISelectable DraggingSelectable { get; set; }

    public bool IsOnDraggingBrickByPaste { get; set; }

    /// <summary>
    /// Setting a new value runs the dragging-state notifications.
    /// </summary>
    public bool IsOnDraggingBrick
    {
        get => _isOnDraggingBrick;
        set
        {
            if (_isOnDraggingBrick == value)
            {
                return;
            }

            _isOnDraggingBrick = value;
            if (!value)
            {
                IsOnDraggingBrickByPaste = false;
            }
            NotifyonChangeDraggingState();
        }
    }

    public Vector3 StartHitPosInWorld { get; set; }

    public Vector3 StartBrickPosInWorld { get; set; }

    public Vector3 PointingPosInWorld { get; set; }

    /// <summary>
    /// What the mouse points at now; PreviousPointingBrickInfo holds what it pointed at before the
    /// last move (see ShiftPreviousPointingBricks).
    /// </summary>
    public PointingBrickInfo PointingBrickInfo
    {
        get => _pointingBrickInfo;
        set => _pointingBrickInfo = value;
    }

    public PointingBrickInfo PreviousPointingBrickInfo { get; private set; }

    /// <summary>
    /// The transforms the selected parts had when the selection or the drag started (see
    /// updateInitialTransform); undo of a drag starts from these.
    /// </summary>
    public Dictionary<LDrawPart, Matrix4x4> InitialTransformMap { get; } = new Dictionary<LDrawPart, Matrix4x4>();

    /// <summary>
    /// The transforms taken during a drag (see updateDraggingTransform), used as the rotation hint
    /// for the rest of the drag.
    /// </summary>
    public Dictionary<LDrawPart, Matrix4x4> DraggingTransformMap { get; } = new Dictionary<LDrawPart, Matrix4x4>();

    public Dictionary<ISelectable, Matrix4x4> DraggingTransformMapSelectables { get; } = new Dictionary<ISelectable, Matrix4x4>();

    public Vector3 CenterOfSelectingList => GetBoundsOfSelectingBricks().center;

    public Vector3 CenterOfSelectingListSelectables => GetBoundsOfSelectingSelectables().center;

    public bool isAlreadySelecting(LDrawPart part)
    {
        return part != null && _selectingSet.Contains(part);
    }

    /// <summary>
    /// Adds a part. isSilent skips the change notification, for callers that change the selection
    /// many times and call NotifyChange once at the end.
    /// </summary>
    public void addToSelection(LDrawPart part, bool isSilent = false)
    {
        if (part == null || !_selectingSet.Add(part))
        {
            return;
        }

        _selectingList.Add(part);
        part.IsSelected = true;
        InitialTransformMap[part] = part.TransformMatrix;
        if (HeaderBrick == null)
        {
            HeaderBrick = part;
        }

        if (!isSilent)
        {
            NotifyChange();
        }
    }

    public void addToSelection(IEnumerable<LDrawPart> parts, bool isSilent = false)
    {
        if (parts == null)
        {
            return;
        }

        var changed = false;
        foreach (var part in parts.ToList())
        {
            if (part != null && !_selectingSet.Contains(part))
            {
                addToSelection(part, true);
                changed = true;
            }
        }

        if (changed && !isSilent)
        {
            NotifyChange();
        }
    }

    public void removeFromSelection(LDrawPart part, bool isSilent = false)
    {
        if (part == null || !_selectingSet.Remove(part))
        {
            return;
        }

        _selectingList.Remove(part);
        part.IsSelected = false;
        InitialTransformMap.Remove(part);
        DraggingTransformMap.Remove(part);
        if (HeaderBrick == part)
        {
            HeaderBrick = _selectingList.Count > 0 ? _selectingList[0] : null;
        }

        if (!isSilent)
        {
            NotifyChange();
        }
    }

    public void RemoveFromSelection(IEnumerable<LDrawPart> parts)
    {
        if (parts == null)
        {
            return;
        }

        var changed = false;
        foreach (var part in parts.ToList())
        {
            if (part != null && _selectingSet.Contains(part))
            {
                removeFromSelection(part, true);
                changed = true;
            }
        }

        if (changed)
        {
            NotifyChange();
        }
    }

    public void AddToSelection(ISelectable selectable)
    {
        if (selectable == null || _selectingListSelectables.Contains(selectable))
        {
            return;
        }

        _selectingListSelectables.Add(selectable);
        selectable.IsSelected = true;
        NotifyChange();
    }

    public void RemoveFromSelection(ISelectable selectable)
    {
        if (selectable == null || !_selectingListSelectables.Remove(selectable))
        {
            return;
        }

        selectable.IsSelected = false;
        DraggingTransformMapSelectables.Remove(selectable);
        NotifyChange();
    }

    /// <summary>
    /// Drops the selected selectables and keeps the selected parts.
    /// </summary>
    public void ClearSelectionOnlySelectables()
    {
        if (_selectingListSelectables.Count == 0)
        {
            return;
        }

        foreach (var selectable in _selectingListSelectables)
        {
            selectable.IsSelected = false;
        }
        _selectingListSelectables.Clear();
        DraggingTransformMapSelectables.Clear();
        NotifyChange();
    }

    /// <summary>
    /// Clears parts and selectables. onPrepareClear runs first, while the selection still holds
    /// them; then onCleared and onChanged. Clearing an empty selection notifies nothing.
    /// </summary>
    public void clearSelection()
    {
        if (_selectingList.Count == 0 && _selectingListSelectables.Count == 0 && SelectingSubBrick == null)
        {
            return;
        }

        onPrepareClear?.Invoke();

        foreach (var part in _selectingList)
        {
            part.IsSelected = false;
        }
        foreach (var selectable in _selectingListSelectables)
        {
            selectable.IsSelected = false;
        }

        _selectingList.Clear();
        _selectingSet.Clear();
        _selectingListSelectables.Clear();
        InitialTransformMap.Clear();
        DraggingTransformMap.Clear();
        DraggingTransformMapSelectables.Clear();
        SelectingSubBrick = null;
        HeaderBrick = null;

        EventDelegate.Execute(onCleared);
        NotifyChange();
    }

    public void NotifyChange()
    {
        EventDelegate.Execute(onChanged);
    }

    public void NotifyonChangeDraggingState()
    {
        EventDelegate.Execute(onChangeDraggingState);
        onPostChangeDraggingState?.Invoke();
    }

    /// <summary>
    /// Takes the current transforms of the selected parts as the start of the next move.
    /// </summary>
    public void updateInitialTransform()
    {
        InitialTransformMap.Clear();
        foreach (var part in _selectingList)
        {
            InitialTransformMap[part] = part.TransformMatrix;
        }
    }

    /// <summary>
    /// Takes the current transforms of the selection as the hint for the rest of a drag.
    /// </summary>
    public void updateDraggingTransform()
    {
        DraggingTransformMap.Clear();
        foreach (var part in _selectingList)
        {
            DraggingTransformMap[part] = part.TransformMatrix;
        }

        DraggingTransformMapSelectables.Clear();
        foreach (var selectable in _selectingListSelectables)
        {
            DraggingTransformMapSelectables[selectable] = Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
        }
    }

    /// <summary>
    /// Moves the current pointing info into PreviousPointingBrickInfo (on each mouse move).
    /// </summary>
    public void ShiftPreviousPointingBricks()
    {
        PreviousPointingBrickInfo = _pointingBrickInfo;
    }

    public void ClearPreviousPointingBricks()
    {
        PreviousPointingBrickInfo = default(PointingBrickInfo);
    }

    public Bounds GetBoundsOfSelectingBricks()
    {
        return GetBoundsBricks(_selectingList);
    }

    /// <summary>
    /// The box around the selected selectables, each taken as its scaled local size around its
    /// position and rotation.
    /// </summary>
    public Bounds GetBoundsOfSelectingSelectables()
    {
        var hasBounds = false;
        var bounds = new Bounds();
        foreach (var selectable in _selectingListSelectables)
        {
            var matrix = Matrix4x4.TRS(selectable.Position, selectable.Rotation, Vector3.Scale(selectable.LocalSize * 0.5f, selectable.Scale));
            for (var x = -1; x <= 1; x += 2)
            {
                for (var y = -1; y <= 1; y += 2)
                {
                    for (var z = -1; z <= 1; z += 2)
                    {
                        var corner = matrix.MultiplyPoint3x4(new Vector3(x, y, z));
                        if (!hasBounds)
                        {
                            bounds = new Bounds(corner, Vector3.zero);
                            hasBounds = true;
                        }
                        else
                        {
                            bounds.Encapsulate(corner);
                        }
                    }
                }
            }
        }
        return bounds;
    }

    /// <summary>
    /// The box around the given parts (their world corners); an empty box at the origin for none.
    /// </summary>
    public static Bounds GetBoundsBricks(IEnumerable<LDrawPart> parts)
    {
        var hasBounds = false;
        var bounds = new Bounds();
        foreach (var part in parts)
        {
            if (part == null)
            {
                continue;
            }

            var min = part.getLeftTopNearCorner();
            var max = part.getRightBottomFarCorner();
            if (!hasBounds)
            {
                bounds.SetMinMax(Vector3.Min(min, max), Vector3.Max(min, max));
                hasBounds = true;
            }
            else
            {
                bounds.Encapsulate(min);
                bounds.Encapsulate(max);
            }
        }
        return bounds;
    }

    private static int CompareModelOrder(LDrawPart a, LDrawPart b)
    {
        var stepA = a.ParentStep;
        var stepB = b.ParentStep;
        if (stepA == null || stepB == null)
        {
            // Parts without a step go after those with one.
            return (stepA == null ? 1 : 0) - (stepB == null ? 1 : 0);
        }

        if (stepA != stepB)
        {
            if (stepA.ParentModel == null || stepA.ParentModel != stepB.ParentModel)
            {
                return 0;
            }

            var steps = stepA.ParentModel.Steps;
            return steps.IndexOf(stepA).CompareTo(steps.IndexOf(stepB));
        }

        var primitives = stepA.SubPrimitives;
        return primitives.IndexOf(a).CompareTo(primitives.IndexOf(b));
    }
}
