namespace Studio.DataModel.Physics
{
    public struct NativeSpring
    {
    }
}
