/*
 * Nine item kinds with implicit values zero through eight, in declared order.
 */
namespace Studio.NorveVik.Enums
{
    public enum BLItemType
    {
        MINIFIG,
        PART,
        SET,
        BOOK,
        GEAR,
        CATALOG,
        INSTRUCTION,
        UNSORTED_LOT,
        ORIGINAL_BOX
    }
}
