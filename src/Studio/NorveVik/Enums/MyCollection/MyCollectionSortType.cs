/*
 * Three explicit sort keys, one through three, for collection items.
 */
namespace Studio.NorveVik.Enums.MyCollection
{
    public enum MyCollectionSortType
    {
        ItemName = 1,
        ItemNumber = 2,
        Condition = 3,
    }
}
