/*
 * Immutable holder of a single integer colour code set by its constructor.
 */
namespace Studio.Application.Signals
{
    public class CurrentColorChangedSignal
    {
        public CurrentColorChangedSignal(int ldrawColorCode)
        {
            LDrawColorCode = ldrawColorCode;
        }

        public int LDrawColorCode { get; }
    }
}
