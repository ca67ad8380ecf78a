/*
 * No fields or properties; an instance carries nothing but its type.
 */
namespace Studio.Application.Signals
{
    public class ColorMapChangedSignal
    {
        public ColorMapChangedSignal()
        {
        }
    }
}
