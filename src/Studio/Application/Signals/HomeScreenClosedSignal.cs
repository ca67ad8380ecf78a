/*
 * No data members; only the class type carries any information.
 */
namespace Studio.Application.Signals
{
    public class HomeScreenClosedSignal
    {
        public HomeScreenClosedSignal()
        {
        }
    }
}
