namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A spring between masses P1Index and P2Index with rest length RestLen and stiffness K.
    /// </summary>
    public struct NativeSpring
    {
        public int P1Index;
        public int P2Index;
        public float RestLen;
        public float K;
    }
}
