/*
 * Has no properties; an instance holds nothing but its type.
 */
namespace Studio.Application.Signals.FileState
{
    public class PrepareFileLoadingSignal
    {
        public PrepareFileLoadingSignal()
        {
        }
    }
}
