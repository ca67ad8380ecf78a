/*
 * Creates, tracks and tears down the on-screen manipulation tools for the current selection:
 * rotation tools (one per pivot), a rotation tool for selectables, two move tools, and two action
 * palettes. Each tool is built by an injected factory and stored in a field or in _rotationTools,
 * and the OnDestroyed handler registered at creation nulls or removes that reference, so the
 * Is...Active properties just read that state. The Activate methods clear existing tools through
 * DestroyAllActionPalettes before creating a new one. Selection and visibility events re-enter
 * through HandleSelectionChanged. Rotation pivots come from walking the selected parts' cached
 * connectivities against the connectivity graph, falling back to a virtual pivot at the selection
 * centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel.Model;
using UnityEngine;
using Zenject;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.MoveTool;
using Script.UI_Script.RotationTool;

namespace Script.UI_Script.ActionPalette
{
    public class ActionPaletteService : IActionPaletteService, IDisposable
    {
        private readonly IRotationTool.Factory _rotationToolFactory;
        private readonly IRotationToolSelectable.Factory _rotationToolSelectableFactory;
        private readonly IMoveTool.Factory _moveToolFactory;
        private readonly IMoveToolForFlexiblePart.Factory _moveToolForFlexiblePartFactory;
        private readonly IActionPaletteForReferenceImage.Factory _actionPaletteForReferenceImageFactory;
        private readonly IActionPaletteForAssemblyAndFlexibleElement.Factory _actionPaletteForAssemblyAndFlexibleElementFactory;
        private readonly IBrickConnectivityService _brickConnectivityService;
        private readonly GlobalConnectivityManager _globalConnectivityManager;
        private readonly Preferences _preferences;
        private readonly SelectionManager _selectionManager;
        private readonly SignalBus _signalBus;
        private readonly ViewportsManager _viewportsManager;

        /// <summary>
        /// A non-null field means that tool is currently alive; each is reset to null only by the
        /// OnDestroyed handler attached when it was created.
        /// </summary>
        private IActionPaletteForReferenceImage _actionPaletteForReferenceImage;
        private IActionPaletteForAssemblyAndFlexibleElement _actionPaletteForAssemblyAndFlexibleElement;
        private IMoveTool _moveTool;
        private IMoveToolForFlexiblePart _moveToolForFlexiblePart;
        private IRotationToolSelectable _rotationToolSelectable;

        /// <summary>
        /// Several rotation tools can coexist, one per rotation pivot; entries leave the list
        /// through each tool's OnDestroyed handler.
        /// </summary>
        private readonly List<IRotationTool> _rotationTools = new();

        /// <summary>
        /// Points to the most recently constructed service, assigned as the constructor's last
        /// step.
        /// </summary>
        public static ActionPaletteService Instance { get; private set; }

        public ActionPaletteService(IRotationTool.Factory rotationToolFactory,
            IRotationToolSelectable.Factory rotationToolSelectableFactory,
            IMoveTool.Factory moveToolFactory,
            IMoveToolForFlexiblePart.Factory moveToolForFlexiblePartFactory,
            IActionPaletteForReferenceImage.Factory actionPaletteForReferenceFactory,
            IActionPaletteForAssemblyAndFlexibleElement.Factory actionPaletteForAssemblyAndFlexibleElementFactory,
            SelectionManager selectionManager, Preferences preferences, GlobalConnectivityManager globalConnectivityManager,
            ViewportsManager viewportsManager, IBrickConnectivityService brickConnectivityService, SignalBus signalBus)
        {
            _rotationToolFactory = rotationToolFactory;
            _rotationToolSelectableFactory = rotationToolSelectableFactory;
            _moveToolFactory = moveToolFactory;
            _moveToolForFlexiblePartFactory = moveToolForFlexiblePartFactory;
            _actionPaletteForReferenceImageFactory = actionPaletteForReferenceFactory;
            _actionPaletteForAssemblyAndFlexibleElementFactory = actionPaletteForAssemblyAndFlexibleElementFactory;

            _selectionManager = selectionManager;
            _preferences = preferences;
            _globalConnectivityManager = globalConnectivityManager;
            _viewportsManager = viewportsManager;
            _brickConnectivityService = brickConnectivityService;
            _signalBus = signalBus;

            // Selection changes and header-brick changes share one handler; Dispose removes these
            // same three subscriptions.
            EventDelegate.Add(_selectionManager.onChanged, HandleSelectionChanged);
            _selectionManager.onChangeHeaderBrick += HandleSelectionChanged;
            _signalBus.Subscribe<PrimitivesVisibilityChangedSignal>(HandlePrimitivesVisibilityChanged);
            Instance = this;
        }

        public void Dispose()
        {
            EventDelegate.Remove(_selectionManager.onChanged, HandleSelectionChanged);
            _selectionManager.onChangeHeaderBrick -= HandleSelectionChanged;
            _signalBus.TryUnsubscribe<PrimitivesVisibilityChangedSignal>(HandlePrimitivesVisibilityChanged);
        }

        /// <summary>
        /// Only a change affecting a selected part matters, so the scan stops at the first changed
        /// primitive that is a selected LDrawPart and then rebuilds the tools once.
        /// </summary>
        private void HandlePrimitivesVisibilityChanged(PrimitivesVisibilityChangedSignal signal)
        {
            bool visibleChanged = false;

            foreach (var primitive in signal.Items)
            {
                if (primitive is LDrawPart part && part.IsSelected)
                {
                    visibleChanged = true;
                    break;
                }
            }

            if (visibleChanged)
            {
                HandleSelectionChanged();
            }
        }

        public bool IsAnyActionPalettesActive
        {
            get
            {
                return _actionPaletteForReferenceImage != null ||
                       _rotationTools.Count > 0 ||
                       _moveTool != null ||
                       _actionPaletteForAssemblyAndFlexibleElement != null ||
                       _rotationToolSelectable != null;
            }
        }

        public bool IsRotationToolActive
        {
            get { return _rotationTools.Count > 0; }
        }

        public bool IsMoveToolActive
        {
            get { return _moveTool != null; }
        }

        /// <summary>
        /// With at least one visible selected part, live rotation tools are destroyed and rebuilt
        /// for the new selection, except in ConnectTool mode where they stay destroyed. When no
        /// visible part is selected and there are no selectables, every tool is removed. With only
        /// hidden parts but some selectables selected, nothing changes.
        /// </summary>
        private void HandleSelectionChanged()
        {
            if (_selectionManager.SelectingCount > 0 && _selectionManager.SelectingList.Exists((p) => !p.IsHided))
            {
                if (IsRotationToolActive)
                {
                    DestroyAllRotationTools();
                    if (_preferences.BelleMexConfig.ToolMode != ToolModeT.ConnectTool)
                    {
                        ActivateRotationTool();
                    }
                }
            }
            else if (_selectionManager.SelectingListSelectables.Count == 0)
            {
                DestroyAllActionPalettes();
            }
        }

        /// <summary>
        /// Maps conn to the connectivities it reaches through the rotatable-connection lookup whose
        /// parent part is not selected; conn is left out of the map when there are none, so every
        /// stored list is non-empty.
        /// </summary>
        private void CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(IConnectivity conn, Dictionary<IConnectivity, ICollection<IConnectivity>> rotatableDirectlyConnectedConnectivityListMap)
        {
            ICollection<IConnectivity> otherConnList = _globalConnectivityManager.getDirectlyConnectedConnectivitiesWithRotatible(conn);
            if (otherConnList == null || otherConnList.Count == 0)
            {
                return;
            }

            List<IConnectivity> altConnList = otherConnList.Where(c => _selectionManager.isAlreadySelecting(c.ParentTransformable as LDrawPart) == false).ToList();
            if (altConnList.Count != 0)
            {
                rotatableDirectlyConnectedConnectivityListMap.Add(conn, altConnList);
            }
        }

        /// <summary>
        /// True when any connectivity directly attached to conn belongs to an unselected part; a
        /// null or empty result from the connectivity manager counts as false.
        /// </summary>
        private bool HasConnectivityConnectedWithNonSelectedBricks(IConnectivity conn)
        {
            ICollection<IConnectivity> otherConnList = _globalConnectivityManager.getDirectlyConnectedConnectivities(conn);
            if (otherConnList == null || otherConnList.Count == 0)
            {
                return false;
            }

            return otherConnList.Any(c => _selectionManager.isAlreadySelecting(c.ParentTransformable as LDrawPart) == false);
        }

        /// <summary>
        /// Refreshes each visible selected part's connectivity cache, then checks its general, stud
        /// and anti-stud lists, returning true at the first link to an unselected brick.
        /// </summary>
        private bool HasConnectivityConnectedWithNonSelectedBricks()
        {
            foreach (LDrawPart part in _selectionManager.SelectingList)
            {
                if (part.IsHided == false)
                {
                    _brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);
                    foreach (Connectivity conn in part.CachedConnectivityList)
                    {
                        if (HasConnectivityConnectedWithNonSelectedBricks(conn))
                        {
                            return true;
                        }
                    }

                    foreach (IConnectivity conn in part.CachedStudMatrixItemList)
                    {
                        if (HasConnectivityConnectedWithNonSelectedBricks(conn))
                        {
                            return true;
                        }
                    }

                    foreach (IConnectivity conn in part.CachedAntiStudMatrixItemList)
                    {
                        if (HasConnectivityConnectedWithNonSelectedBricks(conn))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds candidate pivots in stages: collect rotatable links to unselected parts, drop
        /// links that conflict on the same outside part, drop links whose rotation would reach
        /// their own partner parts, then keep one of each group of linked siblings. isForHinge
        /// stays true except in the isolated-selection fallback.
        /// </summary>
        private ICollection<IConnectivity> GetRotatableConnectivity(out bool isForHinge)
        {
            isForHinge = true;
            Dictionary<IConnectivity, ICollection<IConnectivity>> rotatableConnListMap = new();
            foreach (LDrawPart part in _selectionManager.SelectingList)
            {
                if (part.IsHided == false)
                {
                    _brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);
                    // From the general list only hinge, rail and slide-track connectivities are
                    // candidates; stud and anti-stud matrix items are all passed to the collector.
                    foreach (IConnectivity conn in part.CachedConnectivityList)
                    {
                        var connectivityType = conn.ConnectivityType;
                        if (connectivityType == ConnectivityType.HINGE
                            || connectivityType == ConnectivityType.RAIL
                            || connectivityType == ConnectivityType.SLIDE_TRACK)
                        {
                            CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(conn, rotatableConnListMap);
                        }
                    }

                    foreach (IConnectivity conn in part.CachedStudMatrixItemList)
                    {
                        CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(conn, rotatableConnListMap);
                    }

                    foreach (IConnectivity conn in part.CachedAntiStudMatrixItemList)
                    {
                        CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(conn, rotatableConnListMap);
                    }
                }
            }

            // The virtual pivot is used only when the selection has no link at all to unselected
            // bricks; if rigid links exist but none is rotatable, the method continues and ends up
            // returning an empty key set.
            if (rotatableConnListMap.Count == 0 && !HasConnectivityConnectedWithNonSelectedBricks())
            {
                List<IConnectivity> createVirtualConnList = CreateVirtualConnListForIsolateBricksRotation();
                isForHinge = false;
                return createVirtualConnList;
            }

            // if the same part is reached by connectivities that can't rotate together, disqualify them
            var firstConnByPartMap = new Dictionary<LDrawPart, IConnectivity>();
            var connListByPartMap = new Dictionary<LDrawPart, HashSet<IConnectivity>>();
            var disqualifiedConnectivityList = new List<IConnectivity>();
            var alreadyWarnParts = new HashSet<LDrawPart>();
            var virtualConnectivityForRotationalMap = new Dictionary<IConnectivity, IConnectivity>();
            // The first connectivity to reach each outside part is remembered. When a later one
            // reaches the same part and is not rotatably connected to that first one, the part is
            // marked and every selected connectivity that reached it is disqualified, as is any
            // later one that reaches it. Example: selected hinges A and B both attach to
            // unselected part P and IsRotatableConnectedConnection(A, B) is false, so A and B are
            // both removed.
            foreach (var (conn, altConnList) in rotatableConnListMap)
            {
                foreach (var altConn in altConnList)
                {
                    LDrawPart altConnParentLDraw = altConn.ParentTransformable as LDrawPart;
                    if (alreadyWarnParts.Contains(altConnParentLDraw))
                    {
                        disqualifiedConnectivityList.Add(conn);
                        continue;
                    }

                    if (connListByPartMap.TryGetValue(altConnParentLDraw, out HashSet<IConnectivity> altConnRotatable) == false)
                    {
                        altConnRotatable = new HashSet<IConnectivity>();
                        connListByPartMap.Add(altConnParentLDraw, altConnRotatable);
                    }
                    altConnRotatable.Add(conn); // Add Connectivity in rotatableConnListMap on behalf of altConn
                    if (firstConnByPartMap.TryGetValue(altConnParentLDraw, out IConnectivity anotherConn) == false)
                    {
                        firstConnByPartMap.Add(altConnParentLDraw, conn);
                    }
                    else if (GlobalConnectivityManager.IsRotatableConnectedConnection(anotherConn, conn) == false)
                    {
                        alreadyWarnParts.Add(altConnParentLDraw);
                        disqualifiedConnectivityList.AddRange(altConnRotatable);
                        altConnRotatable.Clear();
                    }
                }
            }

            // Keys are removed after the loop because removing them from the dictionary while it
            // is being enumerated would throw.
            foreach (IConnectivity conn in disqualifiedConnectivityList)
            {
                rotatableConnListMap.Remove(conn);
            }
            disqualifiedConnectivityList.Clear();

            // check if there is a part which has two different connectivity can rotate to same connected part.
            foreach (var (conn, rotatableConnList) in rotatableConnListMap)
            {
                // A connectivity is dropped when the set of parts returned for rotating about it
                // includes the parent part of any connectivity it is linked to.
                var rotationPoints = _globalConnectivityManager.getConnectedPartsForRotation(conn);
                if (rotationPoints != null && rotationPoints.Count != 0)
                {
                    foreach (var otherConn in rotatableConnList)
                    {
                        if (rotationPoints.Contains(otherConn.ParentTransformable as LDrawPart))
                        {
                            disqualifiedConnectivityList.Add(conn);
                            break;
                        }
                    }
                }
            }

            foreach (IConnectivity conn in disqualifiedConnectivityList)
            {
                rotatableConnListMap.Remove(conn);
            }
            disqualifiedConnectivityList.Clear();

            // Check to see if it is a sibling.
            var connivityKeyList = new List<IConnectivity>(rotatableConnListMap.Keys);
            // Compares every remaining pair once (j > i). When IsRotatableConnectedConnection
            // links them, the later key is dropped and the earlier kept; if the earlier is a hinge
            // it gets one virtual hinge at its own position, with its axis along the vector
            // between the two. Example: conn at (0,0,0) and otherConn at (0,0,-2) give axis
            // (0,0,2). Keys already dropped are skipped on both sides.
            for (int i = 0; i < connivityKeyList.Count - 1; i++)
            {
                var conn = connivityKeyList[i];
                if (disqualifiedConnectivityList.Contains(conn) == true)
                {
                    continue;
                }

                for (int j = i + 1; j < connivityKeyList.Count; j++)
                {
                    var otherConn = connivityKeyList[j];
                    if (disqualifiedConnectivityList.Contains(otherConn))
                    {
                        continue;
                    }

                    if (GlobalConnectivityManager.IsRotatableConnectedConnection(conn, otherConn))
                    {
                        if (conn.ConnectivityType == ConnectivityType.HINGE && virtualConnectivityForRotationalMap.ContainsKey(connivityKeyList[i]) == false)
                        {
                            IConnectivity virtualConnectivity = GenerateVirtualConnectivityForHinging(connivityKeyList[i].ParentTransformable as LDrawPart, conn.Position, (conn.Position - otherConn.Position));
                            virtualConnectivityForRotationalMap.Add(conn, virtualConnectivity);
                        }

                        disqualifiedConnectivityList.Add(otherConn);
                    }
                }
            }

            // change ref of hinge connectivity
            foreach (var (conn, virtualConn) in virtualConnectivityForRotationalMap)
            {
                // The virtual hinge takes over the original key's list of outside connectivities,
                // and the original key is removed.
                if (rotatableConnListMap.TryGetValue(conn, out ICollection<IConnectivity> rotatableConnList))
                {
                    rotatableConnListMap[virtualConn] = rotatableConnList;
                    rotatableConnListMap.Remove(conn);
                }
            }
            virtualConnectivityForRotationalMap.Clear();

            foreach (IConnectivity conn in disqualifiedConnectivityList)
            {
                rotatableConnListMap.Remove(conn);
            }
            disqualifiedConnectivityList.Clear();

            // Returns the dictionary's live key collection, which now holds the surviving real
            // connectivities plus any virtual hinges.
            return rotatableConnListMap.Keys;
        }

        /// <summary>
        /// Creates a Ball pivot owned by parentPart whose local position is the world point mapped
        /// through the inverse of the part's transform, with identity rotation. Example: a part
        /// translated to (10,0,0) with no rotation and a point at (12,0,0) give the local position
        /// (2,0,0).
        /// </summary>
        private IConnectivity GenerateVirtualConnectivityForSingleBrickRotation(LDrawPart parentPart, Vector3 connectivityPos)
        {
            Ball conn = new Ball();
            conn.ParentTransformable = parentPart;
            Matrix4x4 invertMat = parentPart.TransformMatrix;
            invertMat = invertMat.inverse;
            conn.TransformMatrix = Matrix4x4.TRS(invertMat.MultiplyPoint3x4(connectivityPos), Quaternion.identity, Vector3.one);
            return conn;
        }

        /// <summary>
        /// Same placement as the ball pivot, but the local rotation is FromToRotation(up,
        /// rotationAxis) preceded by the inverse of the part's Rotation, so once composed with that
        /// rotation the hinge's up direction lines up with rotationAxis.
        /// </summary>
        private IConnectivity GenerateVirtualConnectivityForHinging(LDrawPart parentPart, Vector3 connectivityPos, Vector3 rotationAxis)
        {
            Hinge conn = new Hinge();
            conn.ParentTransformable = parentPart;
            Matrix4x4 invertMat = parentPart.TransformMatrix;
            invertMat = invertMat.inverse;
            conn.TransformMatrix = Matrix4x4.TRS(invertMat.MultiplyPoint3x4(connectivityPos), Quaternion.Inverse(parentPart.Rotation) * Quaternion.FromToRotation(Vector3.up, rotationAxis), Vector3.one);
            return conn;
        }

        /// <summary>
        /// With an active flexible brick, the only pivot is a virtual ball at the selected
        /// sub-brick's mass position, and there is no pivot when no sub-brick is selected.
        /// Otherwise the connectivity analysis decides. Returns true when at least one pivot was
        /// found.
        /// </summary>
        public bool AreSelectedBricksRotatable(out ICollection<IConnectivity> connectionPoints, out bool isForHinge)
        {
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                isForHinge = false;
                connectionPoints = new List<IConnectivity>();

                if (_selectionManager.SelectingSubBrick != null)
                {
                    IConnectivity conn = GenerateVirtualConnectivityForSingleBrickRotation(_selectionManager.SelectingSubBrick, FlexibleBrickManager.Instance.GetMass(_selectionManager.SelectingSubBrick, Vector3.zero).Pos);
                    connectionPoints.Add(conn);
                }
            }
            else
            {
                connectionPoints = GetRotatableConnectivity(out isForHinge);
            }

            if (connectionPoints.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always hides the reference-image and assembly palettes and clears the old rotation-tool
        /// panel children. Creates tools only when returnToSelectAxis is true and something is
        /// selected, and destroys the existing rotation tools instead when nothing is.
        /// </summary>
        public void ShowRotationTool(bool returnToSelectAxis, ICollection<IConnectivity> rotationPoints, bool isForHinge)
        {
            if (rotationPoints == null)
            {
                UnityEngine.Debug.LogError("ShowRotationTool: rotationPoints is null");
                return;
            }

            _viewportsManager.CurrentViewport.CameraForActionPaletteTrs.gameObject.SetActive(true);

            if (_actionPaletteForReferenceImage != null)
            {
                _actionPaletteForReferenceImage.Destroy();
            }

            if (_actionPaletteForAssemblyAndFlexibleElement != null)
            {
                _actionPaletteForAssemblyAndFlexibleElement.Destroy();
            }

            // refresh width of previous rotationTool's background by destroying children
            if (_viewportsManager.CurrentViewport.RotationToolPanelTrs.childCount > 0)
            {
                NGUITools.DestroyChildren(_viewportsManager.CurrentViewport.RotationToolPanelTrs);
            }

            if (returnToSelectAxis == false)
            {
                return;
            }

            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingSubBrick == null)
            {
                DestroyAllRotationTools();
                return;
            }

            // Holds the most recently created tool so that, when exactly one pivot exists, its
            // controller can be opened right away.
            IRotationTool lastSelectableAxisOnNoneState = null;
            int rotationPointsCount = 0;
            foreach (var conn in rotationPoints)
            {
                // Null entries are skipped and not counted, so they never get a tool and do not
                // affect the single-pivot check.
                if (conn == null)
                {
                    continue;
                }

                ++rotationPointsCount;
                IRotationTool rotationTool = _rotationToolFactory.Create();
                lastSelectableAxisOnNoneState = rotationTool;
                rotationTool.TargetConn = conn;
                conn.UpdateConnectivityOrientationInfo();
                rotationTool.IsForHingeTool = isForHinge;
                // Only the first non-null pivot shows the flexible-tool pose in the none state,
                // because the counter is 1 only for that tool.
                rotationTool.ShowPoseOfFlexToolOnNoneState = rotationPointsCount <= 1;

                // Hinge pivots get two arrows, Z and X, and their target pose is refreshed
                // immediately.
                if (conn.ConnectivityType == ConnectivityType.HINGE)
                {
                    rotationTool.AddRotationAxis(IRotationTool.RotationArrowAxisT.Z);
                    rotationTool.AddRotationAxis(IRotationTool.RotationArrowAxisT.X);
                    rotationTool.UpdateTargetPositionNRotation();
                }

                // Removing the tool from the list on destruction keeps IsRotationToolActive
                // accurate. When one tool shows its controller, the others are destroyed; a copy
                // is iterated because each Destroy can shrink _rotationTools through this same
                // OnDestroyed handler.
                rotationTool.OnDestroyed += (rotationToolInstance) => _rotationTools.Remove(rotationToolInstance);
                rotationTool.OnShowController += (rotationToolInstance) =>
                {
                    var rotationToolsCopy = new List<IRotationTool>(_rotationTools);
                    foreach (var rotationToolElement in rotationToolsCopy)
                    {
                        if (rotationToolElement != rotationToolInstance)
                        {
                            rotationToolElement.Destroy();
                        }
                    }
                };
                _rotationTools.Add(rotationTool);
            }

            // 한번만 실행함. 전부가 아니라 한 커넥티비티에 대해서 실행 함.
            if (rotationPointsCount == 1)
            {
                lastSelectableAxisOnNoneState.ShowController();
            }
        }

        /// <summary>
        /// Used for selectables rather than parts. It does not clear other tools itself, and the
        /// reference is nulled when the tool reports its destruction.
        /// </summary>
        public void ShowRotationToolSelectable(ISelectable targetObject)
        {
            var rotationTool = _rotationToolSelectableFactory.Create();
            rotationTool.TargetObject = targetObject;
            rotationTool.AddRotationAxis(IRotationToolSelectable.RotationArrowAxisT.Z);
            rotationTool.AddRotationAxis(IRotationToolSelectable.RotationArrowAxisT.X);
            rotationTool.UpdateTargetPositionNRotation();
            _rotationToolSelectable = rotationTool;
            _rotationToolSelectable.OnDestroyed += () => _rotationToolSelectable = null;
        }

        /// <summary>
        /// Returns early if rotation tools already exist, otherwise clears everything. A part or
        /// sub-brick selection drops selectables from the selection before pivots are computed.
        /// With only selectables selected, the first one gets the selectable rotation tool.
        /// </summary>
        public void ActivateRotationTool()
        {
            if (IsRotationToolActive)
            {
                return;
            }

            DestroyAllActionPalettes();

            if (_selectionManager.SelectingCount > 0 || _selectionManager.SelectingSubBrick != null)
            {
                _selectionManager.ClearSelectionOnlySelectables();

                if (AreSelectedBricksRotatable(out ICollection<IConnectivity> rotationPoints, out bool isForHinge))
                {
                    ShowRotationTool(true, rotationPoints, isForHinge);
                }
                // A selection held by a rigid link to an unselected brick gets no pivot.
                else if (!HasConnectivityConnectedWithNonSelectedBricks())
                {
                    // When nothing is selected this list is empty, and ShowRotationTool then only
                    // clears the panels.
                    List<IConnectivity> createVirtualConnList = CreateVirtualConnListForIsolateBricksRotation();
                    ShowRotationTool(true, createVirtualConnList, false);
                }
            }
            else if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                ShowRotationToolSelectable(_selectionManager.SelectingListSelectables[0]);
            }
        }

        /// <summary>
        /// Returns one virtual ball pivot at the centre of the selection, attached to the header
        /// brick or, failing that, to the first selected part; empty when no part is selected.
        /// </summary>
        private List<IConnectivity> CreateVirtualConnListForIsolateBricksRotation()
        {
            List<IConnectivity> connectionPoints = new List<IConnectivity>();

            if (_selectionManager.SelectingCount == 0)
            {
                return connectionPoints;
            }

            LDrawPart selectedHeaderBrick = _selectionManager.HeaderBrick != null ? _selectionManager.HeaderBrick : _selectionManager.SelectingList[0];
            Vector3 centerOfSelectingList = _selectionManager.CenterOfSelectingList;
            connectionPoints.Add(GenerateVirtualConnectivityForSingleBrickRotation(selectedHeaderBrick, centerOfSelectingList));
            return connectionPoints;
        }

        /// <summary>
        /// The move tool is refused while a flexible brick is active. Existing tools are cleared
        /// before the empty-selection check, so an empty selection still removes them.
        /// </summary>
        public void ActivateMoveTool()
        {
            if (_moveTool != null)
            {
                return;
            }

            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                return;
            }

            DestroyAllActionPalettes();

            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                return;
            }

            _moveTool = _moveToolFactory.Create();
            _moveTool.OnDestroyed += () => _moveTool = null;
        }

        /// <summary>
        /// Requires an active flexible brick. Palettes are cleared even when no mass is selected,
        /// in which case no tool is created.
        /// </summary>
        public void ActivateMoveToolForFlexiblePart()
        {
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            {
                return;
            }

            DestroyAllActionPalettes();

            if (FlexibleBrickManager.Instance.SelectedMass == null)
            {
                return;
            }

            _moveToolForFlexiblePart = _moveToolForFlexiblePartFactory.Create();
            _moveToolForFlexiblePart.OnDestroyed += () => _moveToolForFlexiblePart = null;
        }

        /// <summary>
        /// A palette is created only when exactly one part is selected and its model is an assembly
        /// or a flexible brick. Any other non-empty selection just clears the existing tools.
        /// </summary>
        public void ActivateActionPaletteForAssemblyAndFlexibleElement()
        {
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                return;
            }

            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                return;
            }

            DestroyAllActionPalettes();

            if (_selectionManager.SelectingCount == 1)
            {
                LDrawPart part = _selectionManager.SelectingList[0];
                if (part.Model.IsAssembly || part.Model.IsFlexibleBrick)
                {
                    _actionPaletteForAssemblyAndFlexibleElement = _actionPaletteForAssemblyAndFlexibleElementFactory.Create();
                    _actionPaletteForAssemblyAndFlexibleElement.OnDestroyed += () => _actionPaletteForAssemblyAndFlexibleElement = null;
                }
            }
        }

        /// <summary>
        /// Any non-empty selection outside flexible-brick mode replaces the current tools with the
        /// reference-image palette.
        /// </summary>
        public void ActivateActionPaletteForReferenceImage()
        {
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                return;
            }

            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                return;
            }

            DestroyAllActionPalettes();
            _actionPaletteForReferenceImage = _actionPaletteForReferenceImageFactory.Create();
            _actionPaletteForReferenceImage.OnDestroyed += () => _actionPaletteForReferenceImage = null;
        }

        /// <summary>
        /// Destroys every live tool; this method does not null the fields itself, as that is left
        /// to the OnDestroyed handlers registered when each tool was created.
        /// </summary>
        public void DestroyAllActionPalettes()
        {
            if (_actionPaletteForReferenceImage != null)
            {
                _actionPaletteForReferenceImage.Destroy();
            }

            DestroyAllRotationTools();

            if (_moveTool != null)
            {
                _moveTool.Destroy();
            }

            if (_moveToolForFlexiblePart != null)
            {
                _moveToolForFlexiblePart.Destroy();
            }

            _rotationToolSelectable?.Destroy();
            _actionPaletteForAssemblyAndFlexibleElement?.Destroy();
        }

        private void DestroyAllRotationTools()
        {
            var rotationToolsCopy = new List<IRotationTool>(_rotationTools); //to clear while enumerating
            foreach (var rotationTool in rotationToolsCopy)
            {
                rotationTool.Destroy();
            }
        }
    }
}
