namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A bending spring over three masses (P2Index in the middle) with stiffness K.
    /// </summary>
    public struct NativeTorqueSpring
    {
        public int P1Index;
        public int P2Index;
        public int P3Index;
        public float K;
    }
}
