/*
 * Contract that exposes a single read-only scroll speed setting.
 */
namespace Studio.UI
{
    public interface IScrollSettings
    {
        float ScrollSpeed { get; }
    }
}
