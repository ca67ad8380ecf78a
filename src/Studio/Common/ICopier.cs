/*
 * Contract for copying state into an existing instance, returning a bool.
 */
namespace Studio.Common
{
    public interface ICopier<in T>
        where T : class
    {
        bool CopyInto(T destination);
    }
}
