namespace Studio.DataModel.Physics
{
    public struct ScreenSpaceGridCell
    {
    }
}
