/*
 * Carries one settable object of any type, null until assigned.
 */
namespace Studio.Application.Signals
{
    public class ContextSignal
    {
        public object Context { get; set; }

        public ContextSignal()
        {
        }
    }
}
