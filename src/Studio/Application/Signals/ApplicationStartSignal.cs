/*
 * Holds no data, so an instance conveys nothing beyond its type.
 */
namespace Studio.Application.Signals
{
    public class ApplicationStartSignal
    {
        public ApplicationStartSignal()
        {
        }
    }
}
