/*
 * Builds and queries a connection graph between the connection points of a set of parts and
 * between the parts themselves. RebuildAll clears every map, then for each part sorts its
 * connection points into grid-cell buckets and links each point to points of other parts that
 * share a cell and pass IsConnectableWithTransform. A second pass groups those links by
 * neighbouring part, so each part gets a list of (own point, other point) pairs per neighbour,
 * whose length serves as a clutch-power count. The query methods read these maps and hold no state
 * of their own, so they reflect only the most recent RebuildAll.
 */
using System;
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel;
using UnityEngine;
using Zenject;

public class ConnectivityTool
{
    /// <summary>
    /// Lazily creates one shared instance under a lock, so concurrent first calls still produce a
    /// single object.
    /// </summary>
    public static ConnectivityTool Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null) _instance = new ConnectivityTool();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Adjacency of connection points. Links are always added in both directions, so if A's set
    /// holds B, then B's set holds A. A point with no link has no entry.
    /// </summary>
    public Dictionary<IConnectivity, HashSet<IConnectivity>> connectionMap = new();

    /// <summary>
    /// Buckets connection points by their position rounded to the EDITING grid; two points can only
    /// be linked if they share at least one bucket.
    /// </summary>
    public Dictionary<Vector3, HashSet<IConnectivity>> posInMediumToConnectivitySet = new();
    /// <summary>
    /// Every bucket cell covered by a connection point with non-zero Length, used by
    /// updateConnection to find its candidates.
    /// </summary>
    Dictionary<IConnectivity, HashSet<Vector3>> connectivityToPosSetInMediumMap = new();
    /// <summary>
    /// The single bucket cell of each zero-Length connection point.
    /// </summary>
    Dictionary<IConnectivity, Vector3> connectivityToPosInMedium = new();

    /// <summary>
    /// Per part, each directly connected neighbour with the list of (own point, neighbour point)
    /// pairs that join them. A list is created only when its first pair is added, so every stored
    /// list holds at least one pair.
    /// </summary>
    public Dictionary<LDrawPart, ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>>>
        partToDirectlyConnectingPartListWithClutchPowerMap = new(); //(IConnectivity,IConnectivity) for Counting Clutch Power (number of pins)

    private IBrickConnectivityService _brickConnectivityService;

    private static ConnectivityTool _instance = null;
    private static object syncRoot = new object();

    const float PRECISION_FLOAT_ZERO = 0.02f;
    const float PRECISION_FLOAT_ONE = 0.98f;
    const float PRECISION_Brick_SnapIn = 1f * 2;


    public ConnectivityTool()
    {
        // Resolves the connectivity service from the Zenject project container; it refreshes each
        // part's cached connection lists before they are read.
        _brickConnectivityService = ProjectContext.Instance.Container.Resolve<IBrickConnectivityService>();
    }

    /// <summary>
    /// Two passes are required: pass one fills the buckets and connectionMap for all parts, and
    /// pass two reads connectionMap, so every link must exist before any pair list is built. Each
    /// part may appear only once, because the final Add throws on a duplicate key.
    /// </summary>
    public void RebuildAll(List<LDrawPart> partList)
    {
        clear();

        //Loop Step 1 - Collect connectivities
        foreach (var part in partList)
        {
            updateConnectivityPosMapNConnections(part);
        }

        //Loop Step 2
        LDrawPart targetBlock = null;
        for (int i = 0; i < partList.Count; i++)
        {
            // The connection points are visited twice: a part processed earlier only gets its
            // links to later parts when those later parts run, through the reverse entries that
            // updateConnection adds.
            targetBlock = partList[i];
            Dictionary<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>
                connectingPart2ConnPairListMap = new(); //(IConnectivity,IConnectivity) ==> KeyValuePair


            _brickConnectivityService.UpdateCachedConnectivityIfNeeded(targetBlock);
            foreach (IConnectivity conn in targetBlock.CachedConnectivityList)
            {
                var connType = conn.ConnectivityType;
                // Besides the two types excluded from bucketing, POLE0 and POLE1_DOUBLE points are
                // skipped here. They can still be linked, and can appear as the neighbour side of
                // another part's pair, but add no pairs from their own part's side.
                if (connType == ConnectivityType.CHILLDINGOSE_STOP ||
                    connType == ConnectivityType.BAR || 
                    connType == ConnectivityType.POLE0 || 
                    connType == ConnectivityType.POLE1_DOUBLE)
                {
                    continue;
                }
                foreach (var pairOfConnPart in getDirectlyConnectedPartsWithConnectivity(conn))
                {
                    List<KeyValuePair<IConnectivity, IConnectivity>> pairList = new();
                    if (!connectingPart2ConnPairListMap.TryGetValue(pairOfConnPart.Key, out pairList))
                    {
                        pairList = new();
                        connectingPart2ConnPairListMap.Add(pairOfConnPart.Key, pairList);
                    }
                    // One entry per linked point pair, so two parts joined at three point pairs
                    // produce a list of length three.
                    pairList.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, pairOfConnPart.Value));
                }
            }

            // Stud and anti-stud items are grouped without any type filter.
            foreach (var conn in targetBlock.CachedStudMatrixItemList)
            {
                foreach (var pairOfConnPart in getDirectlyConnectedPartsWithConnectivity(conn))
                {
                    List<KeyValuePair<IConnectivity, IConnectivity>> pairList = new();

                    if (!connectingPart2ConnPairListMap.TryGetValue(pairOfConnPart.Key, out pairList))
                    {
                        pairList = new();
                        connectingPart2ConnPairListMap.Add(pairOfConnPart.Key, pairList);
                    }
                    
                    pairList.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, pairOfConnPart.Value));
                }
            }

            foreach (var conn in targetBlock.CachedAntiStudMatrixItemList)
            {
                foreach (var pairOfConnPart in getDirectlyConnectedPartsWithConnectivity(conn))
                {
                    List<KeyValuePair<IConnectivity, IConnectivity>> pairList = null;

                    if (!connectingPart2ConnPairListMap.TryGetValue(pairOfConnPart.Key, out pairList))
                    {
                        pairList = new();
                        connectingPart2ConnPairListMap.Add(pairOfConnPart.Key, pairList);
                    }

                    pairList.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, pairOfConnPart.Value));
                }
            }


            // Stores the neighbour map itself, which the part's ICollection view exposes as
            // neighbour/pair-list entries.
            partToDirectlyConnectingPartListWithClutchPowerMap.Add(targetBlock,
                connectingPart2ConnPairListMap);
        }
    }

    /// <summary>
    /// Empties every map, including connectionMap. A rebuild therefore starts from no links, and
    /// links built from any earlier call are discarded.
    /// </summary>
    public void clear()
    {
        connectionMap.Clear();
        posInMediumToConnectivitySet.Clear();
        connectivityToPosSetInMediumMap.Clear();
        connectivityToPosInMedium.Clear();
        partToDirectlyConnectingPartListWithClutchPowerMap.Clear();
    }

    /// <summary>
    /// Buckets all of one part's points first, then links them. Linking checks only points already
    /// in the buckets, so during RebuildAll a part links to itself (skipped) and to parts processed
    /// before it.
    /// </summary>
    void updateConnectivityPosMapNConnections(LDrawPart part)
    {
        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);

        //Loop Step 1
        if (part.CachedConnectivityList != null)
        {
            foreach (Connectivity conn in part.CachedConnectivityList)
            {
                var connType = conn.ConnectivityType;
                // These two types are neither bucketed nor linked, so they never appear in
                // connectionMap.
                if (connType == ConnectivityType.CHILLDINGOSE_STOP ||
                    connType == ConnectivityType.BAR)
                {
                    continue;
                }

                // Refreshes Position and DirectionVector before they are rounded into cells.
                conn.UpdateConnectivityOrientationInfo();
                // A zero-Length point occupies one cell. A longer point, such as an axle or
                // slider, is sampled along its length and registered in every cell it touches.
                if (conn.Length == 0)
                {
                    var posInMediumFine = GridExtensions.RoundToGridUnit(GridType.EDITING, conn.Position);
                    connectivityToPosInMedium[conn] = posInMediumFine;
                    HashSet<IConnectivity> hexSet = null;
                    if (!posInMediumToConnectivitySet.TryGetValue(
                            posInMediumFine, out hexSet))
                    {
                        hexSet = new();
                        posInMediumToConnectivitySet.Add(posInMediumFine, hexSet);
                    }

                    hexSet.Add(conn);
                }
                else
                {
                    // Samples use the finer EDITING_FINE step but are rounded to EDITING cells.
                    // Neighbouring samples can land in the same cell, and the HashSets merge them.
                    var posInMediumFineSet = getPosListForAxleNSlider(conn, true);
                    foreach (var posInMediumFine in posInMediumFineSet)
                    {
                        var posInMediumFineTmp = GridExtensions.RoundToGridUnit(GridType.EDITING, posInMediumFine);
                        HashSet<IConnectivity> hexSet = null;
                        if (!posInMediumToConnectivitySet.TryGetValue(
                                posInMediumFineTmp, out hexSet))
                        {
                            hexSet = new();
                            posInMediumToConnectivitySet.Add(posInMediumFineTmp, hexSet);
                        }

                        hexSet.Add(conn);

                        HashSet<Vector3> hexPosSet = null;
                        if (!connectivityToPosSetInMediumMap.TryGetValue(
                                conn, out hexPosSet))
                        {
                            hexPosSet = new();
                            connectivityToPosSetInMediumMap.Add(conn, hexPosSet);
                        }

                        hexPosSet.Add(posInMediumFineTmp);

                    }
                }
            }
        }

        if (part.CachedStudMatrixItemList != null)
        {
            foreach (var conn in part.CachedStudMatrixItemList)
            {
                conn.UpdateConnectivityOrientationInfo();
                var posInMediumFine = GridExtensions.RoundToGridUnit(GridType.EDITING, conn.Position);
                connectivityToPosInMedium[conn] = posInMediumFine;
                HashSet<IConnectivity> hexSet = null;
                if (!posInMediumToConnectivitySet.TryGetValue(
                        posInMediumFine, out hexSet))
                {
                    hexSet = new();
                    posInMediumToConnectivitySet.Add(posInMediumFine, hexSet);
                }
                hexSet.Add(conn);
            }
        }

        if (part.CachedAntiStudMatrixItemList != null)
        {
            foreach (var conn in part.CachedAntiStudMatrixItemList)
            {
                conn.UpdateConnectivityOrientationInfo();
                var posInMediumFine = GridExtensions.RoundToGridUnit(GridType.EDITING, conn.Position);
                connectivityToPosInMedium[conn] = posInMediumFine;
                HashSet<IConnectivity> hexSet = null;
                if (!posInMediumToConnectivitySet.TryGetValue(
                        posInMediumFine, out hexSet))
                {
                    hexSet = new();
                    posInMediumToConnectivitySet.Add(posInMediumFine, hexSet);
                }
                hexSet.Add(conn);
            }
        }

        //Loop Step 2 - if we havenot collect all connectivities, part of connectivity will not be actually updated. 
        if (part.CachedConnectivityList != null)
        {
            foreach (Connectivity conn in part.CachedConnectivityList)
            {
                var connType = conn.ConnectivityType;
                if (connType == ConnectivityType.CHILLDINGOSE_STOP ||
                    connType == ConnectivityType.BAR)
                {
                    continue;
                }

                updateConnection(conn);
            }
        }

        if (part.CachedStudMatrixItemList != null)
        {
            foreach (var conn in part.CachedStudMatrixItemList)
            {
                updateConnection(conn);
            }
        }

        if (part.CachedAntiStudMatrixItemList != null)
        {
            foreach (var conn in part.CachedAntiStudMatrixItemList)
            {
                updateConnection(conn);
            }
        }
    }

    /// <summary>
    /// Finds partners among points in the same cells, skipping points owned by the same
    /// ParentTransformable, and records each accepted pair in both directions. connSet is created
    /// only on the first accepted partner, so a point without partners gets no entry.
    /// </summary>
    void updateConnection(IConnectivity conn)
    {
        HashSet<IConnectivity> connSet = null;
        HashSet<IConnectivity> setForSecondConn = null;

        if (conn.Length == 0)
        {
            Vector3 posInMedium;
            // The point was never bucketed, for example because it has Length > 0 or an excluded
            // type, so there is nothing to check.
            if (!connectivityToPosInMedium.TryGetValue(conn, out posInMedium))
                return;

            foreach (var connTmp in posInMediumToConnectivitySet[posInMedium])
            {
                //Don't see from same obj, but anyone from other are fine.
                if (connTmp.ParentTransformable == conn.ParentTransformable)
                {
                    continue;
                }

                if (conn.IsConnectableWithTransform(connTmp))
                {
                    if (connSet == null)
                    {
                        connSet = new();
                        // Add rather than an indexer: by this point the conn has not yet been
                        // entered in connectionMap, because points of its own part skip it and
                        // points of later parts are not yet bucketed.
                        connectionMap.Add(conn, connSet);
                    }

                    connSet.Add(connTmp);

                    if (!connectionMap.TryGetValue(connTmp, out setForSecondConn))
                    {
                        setForSecondConn = new();
                        connectionMap.Add(connTmp, setForSecondConn);
                    }

                    setForSecondConn.Add(conn);
                }
                else
                {
                    continue;
                }

            }
        }
        else
        {
            //collect posSet for conn
            HashSet<Vector3> posSetInMedium;
            // Zero-Length points take the branch above, so only points with Length > 0 reach this
            // map.
            if (!connectivityToPosSetInMediumMap.TryGetValue(conn, out posSetInMedium))
                return;

            //for each posSet, collect conns and check, all conns should be the same posSet
            foreach (var posInMedium in posSetInMedium)
            {
                // A partner found in several shared cells is checked again each time, but the
                // HashSets keep one entry.
                foreach (var connTmp in posInMediumToConnectivitySet[posInMedium])
                {
                    if (connTmp.ParentTransformable == conn.ParentTransformable)
                    {
                        continue;
                    }

                    if (conn.IsConnectableWithTransform(connTmp))
                    {
                        if (connSet == null)
                        {
                            connSet = new();
                            connectionMap.Add(conn, connSet);
                        }

                        connSet.Add(connTmp);

                        if (!connectionMap.TryGetValue(connTmp, out setForSecondConn))
                        {
                            setForSecondConn = new();
                            connectionMap.Add(connTmp, setForSecondConn);
                        }

                        setForSecondConn.Add(conn);

                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks from Position backwards along DirectionVector in steps of the chosen grid unit's
    /// length while the distance stays below Length, then adds the far end exactly. With a step of
    /// 1 and Length 2.5, for example, it yields offsets 0, 1 and 2 plus the end at 2.5.
    /// </summary>
    HashSet<Vector3> getPosListForAxleNSlider(IConnectivity conn, bool isUsingFine = false)
    {
        var gridType = GridType.EDITING;
        if (isUsingFine)
        {
            gridType = GridType.EDITING_FINE;
        }

        HashSet<Vector3> posSet = new HashSet<Vector3>();
        var targetPos = conn.Position;


        while ((targetPos - conn.Position).magnitude < conn.Length)
        {
            posSet.Add(targetPos);
            targetPos -= GridExtensions.UnitValue(gridType).magnitude * conn.DirectionVector;
        }
        posSet.Add(conn.Position - conn.DirectionVector * conn.Length);

        return posSet;
    }

    /// <summary>
    /// Returns the set stored in connectionMap, not a copy, so callers that change it change the
    /// graph. It returns null when the point has no links.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(
        IConnectivity targetConn
    )
    {
        HashSet<IConnectivity> directConnSet;
        connectionMap.TryGetValue(targetConn, out directConnSet);
        return directConnSet;
    }

    //This function must be used immediately after rebuild();
    public void getDirectlyConnectedParts(LDrawPart part, bool isCameraInverted, out List<LDrawPart> upwardList, out List<LDrawPart> downwardList)
    {
        // Both lists may hold the same part more than once, because several points of this part
        // can link to the same neighbour.
        upwardList = new List<LDrawPart>();
        downwardList = new List<LDrawPart>();

        List<LDrawPart> checkingPartList = null;
        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);

        // Generic connectivities are always counted as upward, whatever their direction.
        foreach (IConnectivity selfConn in part.CachedConnectivityList)
        {
            foreach (LDrawPart directConnPart in getDirectlyConnectedParts(selfConn))
            {
                upwardList.Add(directConnPart);
            }
        }

        foreach (var selfConn in part.CachedStudMatrixItemList)
        {
            // Rounding to three decimals means a nearly horizontal stud whose dot product is, say,
            // -0.0004 rounds to 0 and counts as upward. With isCameraInverted, a stud direction of
            // (0,1,0) gives -1 and goes downward.
            if (Math.Round(
                    Vector3.Dot(selfConn.DirectionVector, Vector3.up) * (isCameraInverted ? -1 : 1),
                    3) < 0)
            {
                checkingPartList = downwardList;
            }
            else
            {
                checkingPartList = upwardList;
            }

            foreach (LDrawPart directConnPart in getDirectlyConnectedParts(selfConn))
            {
                checkingPartList.Add(directConnPart);
            }
        }

        foreach (var selfConn in part.CachedAntiStudMatrixItemList)
        {

            // For anti-studs, the direction is compared with Vector3.down, so an anti-stud whose
            // direction is (0,-1,0) gives 1 and counts as upward unless the camera is inverted.
            if (Math.Round(
                    Vector3.Dot(selfConn.DirectionVector, Vector3.down) * (isCameraInverted ? -1 : 1),
                    3) < 0)
            {
                checkingPartList = downwardList;
            }
            else
            {
                checkingPartList = upwardList;
            }

            foreach (LDrawPart directConnPart in getDirectlyConnectedParts(selfConn))
            {
                checkingPartList.Add(directConnPart);
            }
        }
    }

    /// <summary>
    /// Same classification as the two-list overload, but it keeps only upward neighbours, removes
    /// duplicates through a HashSet, and does not round. A dot product of -0.0004 is skipped here,
    /// although the other overload counts it as upward.
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedPartsWithOnlyUpward(LDrawPart part, bool isCameraInverted)
    {
        HashSet<LDrawPart> upwardList = new HashSet<LDrawPart>();

        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(part);
        foreach (IConnectivity selfConn in part.CachedConnectivityList)
        {
            foreach (LDrawPart directConnPart in getDirectlyConnectedParts(selfConn))
            {
                upwardList.Add(directConnPart);
            }
        }

        foreach (var selfConn in part.CachedStudMatrixItemList)
        {
            if (Vector3.Dot(selfConn.DirectionVector, Vector3.up) * (isCameraInverted ? -1 : 1) <
                0)
            {
                continue;
            }

            foreach (LDrawPart directConnPart in getDirectlyConnectedParts(selfConn))
            {
                upwardList.Add(directConnPart);
            }
        }

        foreach (var selfConn in part.CachedAntiStudMatrixItemList)
        {

            if (Vector3.Dot(selfConn.DirectionVector, Vector3.down) * (isCameraInverted ? -1 : 1) <
                0)
            {
                continue;
            }

            foreach (LDrawPart directConnPart in getDirectlyConnectedParts(selfConn))
            {
                upwardList.Add(directConnPart);
            }
        }
        return upwardList;
    }

    /// <summary>
    /// Maps each linked point to its owner through an `as` cast, merging several links into one
    /// entry per part. It returns an empty set when the point has no links.
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedParts(IConnectivity targetConn)
    {
        HashSet<LDrawPart> directConnSet = new();
        var directConnSetTmp = getDirectlyConnectedConnectivities(targetConn);
        if (directConnSetTmp == null)
        {
            return directConnSet;
        }

        foreach (IConnectivity directConn in directConnSetTmp)
        {
            directConnSet.Add(directConn.ParentTransformable as LDrawPart);
        }

        return directConnSet;
    }

    /// <summary>
    /// Like getDirectlyConnectedParts, but keeps the partner point with each part, so RebuildAll
    /// can record which point pairs join two parts.
    /// </summary>
    public ICollection<KeyValuePair<LDrawPart, IConnectivity>> getDirectlyConnectedPartsWithConnectivity(
        IConnectivity targetConn
    )
    {
        HashSet<KeyValuePair<LDrawPart, IConnectivity>> directConnSetWithConn = new();

        var directConnSetTmp = getDirectlyConnectedConnectivities(targetConn);
        if (directConnSetTmp == null)
        {
            return directConnSetWithConn;
        }

        foreach (IConnectivity directConn in directConnSetTmp)
        {
            directConnSetWithConn.Add(
                new KeyValuePair<LDrawPart, IConnectivity>(
                    directConn.ParentTransformable as LDrawPart, directConn
                ));
        }

        return directConnSetWithConn;
    }

    /// <summary>
    /// Breadth-first search from targetPart over the neighbour lists built by RebuildAll. It
    /// follows a neighbour only when more than clutchPower point pairs join them. The result always
    /// contains targetPart itself.
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsWithClutchPower(LDrawPart targetPart, int clutchPower)
    {
        ICollection<
            KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>> connectingPartListWithClutchPower;
        List<LDrawPart>
            checkingStack = new List<LDrawPart>();
        HashSet<LDrawPart> foundPartList = new HashSet<LDrawPart>();

        checkingStack.Add(targetPart);

        while (checkingStack.Count != 0)
        {
            targetPart = checkingStack[0];
            checkingStack.RemoveAt(0);

            // A part can be queued several times before it is dequeued; this check expands it only
            // once.
            if (!foundPartList.Contains(targetPart)) //Not visited
            {
                foundPartList.Add(targetPart);

                if (partToDirectlyConnectingPartListWithClutchPowerMap.TryGetValue(targetPart,
                        out connectingPartListWithClutchPower))
                {
                    foreach (var connectingPartWithClutchPower in connectingPartListWithClutchPower)
                    {
                        // Strictly greater than: with clutchPower 2, a neighbour joined by 3 pairs
                        // is followed, but one joined by exactly 2 is not. Lists come from the
                        // current part's own points only, so the count from A to B can differ from
                        // the count from B to A.
                        if (!foundPartList.Contains(connectingPartWithClutchPower.Key) &&
                            connectingPartWithClutchPower.Value.Count > clutchPower)
                        {
                            checkingStack.Add(connectingPartWithClutchPower.Key);
                        }
                    }
                }
            }
        }

        return foundPartList;
    }

    /// <summary>
    /// Threshold 0 follows every recorded neighbour, since each stored pair list holds at least one
    /// pair, and so returns the whole linked group.
    /// </summary>
    public ICollection<LDrawPart> getConnectedParts(LDrawPart targetPart)
    {
        return getConnectedPartsWithClutchPower(targetPart, 0);
    }
}
