/*
 * Signal carrying one settable, untyped Context object for its receivers.
 */
namespace Script.StudioZenject.Signals
{
    public class ContextSignal
    {
        public object Context { get; set; }
    }
}
