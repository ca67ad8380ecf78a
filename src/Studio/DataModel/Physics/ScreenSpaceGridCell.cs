using Unity.Collections;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A cell of the screen-space grid with the connection samples that fall in it. An empty
    /// cell's list is not created.
    /// </summary>
    public struct ScreenSpaceGridCell
    {
        public NativeList<NativeConnectivitySampleInfo> MatrixItemList;

        public int Count => MatrixItemList.IsCreated ? MatrixItemList.Length : 0;

        public NativeConnectivitySampleInfo this[int index] => MatrixItemList[index];
    }
}
