namespace Script.DataModels
{
    /// <summary>
    /// Numbers are explicit, so reordering members keeps each kind's stored value.
    /// </summary>
    public enum ItemType
    {
        Minifig = 0,
        Part = 1,
        Set = 2,
        Book = 3,
        Gear = 4,
        Catalog = 5,
        Instruction = 6,
        UnsortedLot = 7,
        OriginalBox = 8
    }
}
