/*
 * Marks a type whose data is read back through its ToString override.
 */
namespace Script.ActivityTracking
{
    public interface IActivityData
    {
        string ToString();
    }
}
