/*
 * Burst-compiled job that flattens every connectivity test case written to a native stream into
 * one native list, reading the stream's for-each indices in ascending order so the list keeps
 * index order and, within an index, write order.
 */
using Studio.DataModel.Physics;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace Studio.Application.Jobs.Physics
{
    [BurstCompile]
    public struct CopyConnectivityTestCasesToListJob : IJob
    {
        [ReadOnly]
        public NativeStream.Reader TestCaseReader;

        [WriteOnly]
        public NativeList<NativeConnectivityTestCase> TestCaseList;

        public void Execute()
        {
            for (var i = 0; i != TestCaseReader.ForEachCount; i++)
            {
                // Each index has to be begun before reading and ended afterwards.
                // RemainingItemCount is read once, before the loop, because it drops with every
                // Read.
                TestCaseReader.BeginForEachIndex(i);
                var rangeItemCount = TestCaseReader.RemainingItemCount;
                for (var j = 0; j < rangeItemCount; j++)
                {
                    TestCaseList.Add(TestCaseReader.Read<NativeConnectivityTestCase>());
                }

                TestCaseReader.EndForEachIndex();
            }
        }
    }
}
