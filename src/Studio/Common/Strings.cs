/*
 * Holds one constant, the "Studio/Common/" prefix for asset menu names.
 */
namespace Studio.Common
{
    public static class Strings
    {
        public const string k_CreateAssetMenuName = "Studio/Common/";
    }
}
