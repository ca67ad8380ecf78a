/*
 * Holds one spring's two mass indices, stiffness and rest length, and MapToNative copies them into
 * a NativeSpring; the manipulators build one per neighbouring mass pair.
 */
using Studio.DataModel.Physics;

namespace Script.FlexiblePartManipulator
{
    public class Spring
    {
        private int _p1Index;
        private int _p2Index;
        private float _restlen;
        private float _k;

        public Spring(int p1Index, int p2Index, float k, float length)
        {
            _p1Index = p1Index;
            _p2Index = p2Index;
            _k = k;
            _restlen = length;
        }

        public NativeSpring MapToNative()
        {
            return new NativeSpring
            {
                P1Index = _p1Index,
                P2Index = _p2Index,
                K = _k,
                RestLen = _restlen
            };
        }
    }
}
