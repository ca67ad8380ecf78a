namespace Studio.DataModel.Physics
{
    public struct ProjectionInfo
    {
    }
}
