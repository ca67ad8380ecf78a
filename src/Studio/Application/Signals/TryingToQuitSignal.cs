/*
 * Empty class with no declared members, using the implicit constructor.
 */
namespace Studio.Application.Signals
{
    public class TryingToQuitSignal
    {
    }
}
