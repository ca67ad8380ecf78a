namespace Studio.DataModel.Physics
{
    public struct NativeTorqueSpringForEndMass
    {
    }
}
