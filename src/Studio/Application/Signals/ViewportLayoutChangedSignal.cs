/*
 * No payload; the constructor is empty and nothing is stored.
 */
namespace Studio.Application.Signals
{
    public class ViewportLayoutChangedSignal
    {
        public ViewportLayoutChangedSignal()
        {
        }
    }
}
