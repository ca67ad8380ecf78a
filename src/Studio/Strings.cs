/*
 * Holds one constant, the top-level "Studio/" prefix for asset menu names.
 */
namespace Studio
{
    public static class Strings
    {
        public const string k_CreateAssetMenuName = "Studio/";
    }
}
