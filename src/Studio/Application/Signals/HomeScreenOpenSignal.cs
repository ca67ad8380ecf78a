/*
 * Payload-free class whose constructor takes and stores nothing.
 */
namespace Studio.Application.Signals
{
    public class HomeScreenOpenSignal
    {
        public HomeScreenOpenSignal()
        {
        }
    }
}
