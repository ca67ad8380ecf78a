/*
 * Explicit OS values, with Win64 at 100, Win32 at 200 and Mac at 300, declared in reverse.
 */
namespace Studio.NorveVik.Enums
{
    public enum OSType
    {
        Mac = 300,
        Win32 = 200,
        Win64 = 100
    }
}
