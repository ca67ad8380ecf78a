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
        OriginalBox = 8,

        /// <summary>
        /// The back end's further item kinds (ItemTypeDTO), which the 010 mapping carries over.
        /// </summary>
        Document = 9,
        Higher = 10,
        Lower = 11,
        Unassigned = 12,

        /// <summary>
        /// Names other callers of the inventory data use for the same kinds: LEGOSet for a set,
        /// and the catalog's upper-case MINIFIG and PART.
        /// </summary>
        LEGOSet = Set,
        MINIFIG = Minifig,
        PART = Part,
    }
}
