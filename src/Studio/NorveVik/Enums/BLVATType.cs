/*
 * Four VAT kinds with explicit values zero through three, Default being zero.
 */
namespace Studio.NorveVik.Enums
{
    public enum BLVATType
    {
        Default = 0,
        EU = 1,
        Norway = 2,
        UK = 3
    }
}
