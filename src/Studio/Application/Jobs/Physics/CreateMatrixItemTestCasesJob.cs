/*
 * Parallel Burst job that turns each dragged connectivity item into candidate connection test
 * cases against items already bucketed in a screen-space grid. An index projects its dragged item
 * to one or more screen positions and applies every snap offset to each. It looks up the grid cell
 * under each shifted position and writes one test case per compatible target. Output goes to a
 * NativeStream with one stream index per dragged item. Compatibility is decided by connectivity
 * type, a subtype table and the bar and hollow-stud flags.
 */
using StudioGridType = Studio.Connectivity.GridType;
using Studio.Connectivity;
using ConnectivityType = Studio.Connectivity.ConnectivityType;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Studio.DataModel.Physics;
using Studio.DataModel.Preferences.DataTypes;
using Studio.DataModel.Info;

namespace Studio.Application.Jobs.Physics
{
    [BurstCompile]
    public struct CreateMatrixItemTestCasesJob : IJobParallelFor
    {
        /// <summary>
        /// Subtype value treated as a bar, both in the hollow-stud filters and in the subtype
        /// table.
        /// </summary>
        private const int BarSubType = 30;

        public ProjectionInfo ProjectionInfo;

        public int2 GridDimensions;
        public StudioGridType GridType;
        [ReadOnly]
        public NativeList<NativeConnectivityInfo> DraggingMatrixItemList;
        [ReadOnly]
        public NativeArray<ScreenSpaceGridCell> ScreenSpaceGrid;
        [ReadOnly]
        public NativeList<int2> SnapScreenOffsets;
        [WriteOnly]
        public NativeStream.Writer TestCaseWriter;

        public void Execute(int index)
        {
            // Begin and EndForEachIndex bracket this item's writes, so each item has its own block
            // in the stream even when it writes nothing.
            TestCaseWriter.BeginForEachIndex(index);

            var draggingMatrixItem = DraggingMatrixItemList[index];
            var draggingItemScreenPositionSet = new ConnectivityScreenSpacePositionSet(
                ref draggingMatrixItem,
                ref ProjectionInfo,
                GridType);
            foreach (var draggingItemScreenPosition in draggingItemScreenPositionSet)
            {
                foreach (var snapOffset in SnapScreenOffsets)
                {
                    // The offset lets a position reach neighbouring cells; if the grid unit were
                    // 8, an offset of (-8,0) would look one cell to the left.
                    var roundedDraggingItemScreenPosWithOffset = draggingItemScreenPosition.ScreenPositionRounded + snapOffset;

                    var gridIndex = RoundedScreenPosToConnectivityGridIndex(roundedDraggingItemScreenPosWithOffset);
                    // Positions that fall off the grid are skipped.
                    if (gridIndex < 0)
                        continue;

                    var matrixItemList = ScreenSpaceGrid[gridIndex].MatrixItemList;

                    // A cell whose item list was never created has nothing to test.
                    if (!matrixItemList.IsCreated)
                        continue;

                    foreach (var otherMatrixItem in matrixItemList)
                    {
                        // Type and subtype must pair before the bar and hole flags are checked.
                        if (!MatrixItemIsConnectable(draggingMatrixItem, otherMatrixItem.Connectivity))
                            continue;

                        // A hollow stud marked as taking a bar accepts only a bar-subtype
                        // counterpart, and one marked as taking a hole rejects bars; the same two
                        // rules are applied from the dragged side below.
                        if (otherMatrixItem.IsHollowStudConnectingToBar && draggingMatrixItem.SubType != BarSubType)
                            continue;

                        if (otherMatrixItem.IsHollowStudConnectingToHole && draggingMatrixItem.SubType == BarSubType)
                            continue;

                        if (draggingItemScreenPosition.IsHollowStudConnectingToBar && otherMatrixItem.Connectivity.SubType != BarSubType)
                            continue;

                        if (draggingItemScreenPosition.IsHollowStudConnectingToHole && otherMatrixItem.Connectivity.SubType == BarSubType)
                            continue;

                        var testCase = new NativeConnectivityTestCase
                        {
                            ConnectionInfoFrom = draggingItemScreenPosition,
                            ConnectionInfoTo = otherMatrixItem,
                            ScreenDistance = math.distance(
                                    draggingItemScreenPosition.ScreenPosition,
                                    otherMatrixItem.ScreenPosition)
                        };

                        TestCaseWriter.Write(testCase);
                    }
                }
            }

            TestCaseWriter.EndForEachIndex();
        }

        /// <summary>
        /// A connection needs one stud and one hole-or-technic-hole, in either order. The stud's
        /// subtype always becomes draggingSubType, whichever side it is on, and the hole's subtype
        /// must be in that stud's allowed set.
        /// </summary>
        private static bool MatrixItemIsConnectable(in NativeConnectivityInfo conn1, in NativeConnectivityInfo conn2)
        {
            int draggingSubType;
            int targetSubType;
            if (conn1.ConnectivityType == ConnectivityType.Stud)
            {
                if (conn2.ConnectivityType != ConnectivityType.HoleOrTechnicHole)
                    return false;

                draggingSubType = conn1.SubType;
                targetSubType = conn2.SubType;
            }
            else if (conn1.ConnectivityType == ConnectivityType.HoleOrTechnicHole)
            {
                if (conn2.ConnectivityType != ConnectivityType.Stud)
                    return false;

                draggingSubType = conn2.SubType;
                targetSubType = conn1.SubType;
            }
            else
            {
                return false;
            }

            switch (draggingSubType)
            {
                // Stud subtype -2 matches any hole subtype. For example, stud 20 matches holes 10,
                // 20 or 30, while stud 60 matches only 20. A stud subtype not listed here never
                // connects.
                case -2:
                    return true;
                case 3:
                    return targetSubType == 20
                    || targetSubType == 25;
                case 10:
                    return targetSubType == 10
                    || targetSubType == 20;
                case 20:
                    return targetSubType == 10
                    || targetSubType == 20
                    || targetSubType == BarSubType;
                case 40:
                    return targetSubType == 40;
                case 50:
                    return targetSubType == 50;
                case 60:
                    return targetSubType == 20;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts a rounded screen position to a flat row-major cell index, or -1 outside the
        /// grid. With viewport minimum (10,10), unit 8 and width 4, position (35,27) gives cell
        /// (3,2) and index 11. Integer division truncates toward zero, so a position less than one
        /// unit below the minimum still lands in row or column 0.
        /// </summary>
        private int RoundedScreenPosToConnectivityGridIndex(int2 roundedScreenPos)
        {
            var posInGrid = (roundedScreenPos - (int2)math.round(ProjectionInfo.ViewportMin))
            / GridType.UnitValueXZ();
            if (posInGrid.x < 0
                || posInGrid.y < 0
                || posInGrid.x >= GridDimensions.x
                || posInGrid.y >= GridDimensions.y)
                return -1;

            return posInGrid.x + posInGrid.y * GridDimensions.x;
        }
    }
}
