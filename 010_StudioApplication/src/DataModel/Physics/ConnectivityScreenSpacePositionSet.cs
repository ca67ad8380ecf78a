namespace Studio.DataModel.Physics
{
    public struct ConnectivityScreenSpacePositionSet
    {
    }
}
