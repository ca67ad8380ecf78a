namespace Studio.DataModel.Physics
{
    public struct NativeFlexibleMass
    {
    }
}
