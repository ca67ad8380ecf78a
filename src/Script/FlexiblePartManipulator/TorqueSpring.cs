/*
 * Holds one angular spring over three mass indices with stiffness k. MapToNative copies these four
 * values into a new NativeTorqueSpring for the physics data model.
 */
using Studio.DataModel.Physics;

namespace Script.FlexiblePartManipulator
{
    public class TorqueSpring
    {
        public int _p1Index;
        public int _p2Index;
        public int _p3Index;
        public float _k;

        public TorqueSpring(int p1Index, int p2Index, int p3Index, float springK)
        {
            _p1Index = p1Index;
            _p2Index = p2Index;
            _p3Index = p3Index;
            _k = springK;
        }

        public NativeTorqueSpring MapToNative()
        {
            NativeTorqueSpring nativeTorqueSpring = new NativeTorqueSpring
                { P1Index = _p1Index, P2Index = _p2Index, P3Index = _p3Index, K = _k };
            return nativeTorqueSpring;
        }
    }
}
