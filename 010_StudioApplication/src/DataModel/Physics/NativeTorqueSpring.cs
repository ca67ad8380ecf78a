namespace Studio.DataModel.Physics
{
    public struct NativeTorqueSpring
    {
    }
}
