/*
 * Converts the item type enum to its upper-case name string and to a one-letter code, and parses
 * such a letter back. Letter and FromLetter are inverses for each of the nine listed members: SET
 * gives S, and both S and s give SET back. Any value or letter outside those cases throws
 * ArgumentOutOfRangeException.
 */
namespace Studio.NorveVik.Enums
{
    public static class BLItemTypeExtension
    {
        /// <summary>
        /// Each name equals the member's own identifier, so UNSORTED_LOT gives UNSORTED_LOT.
        /// </summary>
        public static string Name(this BLItemType val)
        {
            return val switch
            {
                BLItemType.MINIFIG => "MINIFIG",
                BLItemType.PART => "PART",
                BLItemType.SET => "SET",
                BLItemType.BOOK => "BOOK",
                BLItemType.GEAR => "GEAR",
                BLItemType.CATALOG => "CATALOG",
                BLItemType.INSTRUCTION => "INSTRUCTION",
                BLItemType.UNSORTED_LOT => "UNSORTED_LOT",
                BLItemType.ORIGINAL_BOX => "ORIGINAL_BOX",
                _ => throw new System.ArgumentOutOfRangeException(nameof(val), val, null)
            };
        }
        
        /// <summary>
        /// The value snippet for using the type as a URL query parameter
        /// </summary>
        public static string Letter(this BLItemType val, bool lowercase = false)
        {
            // The wanted-list search joins these letters with commas for its type parameter.
            // lowercase changes only the letter's case, so GEAR gives g.
            return val switch
            {
                BLItemType.MINIFIG => lowercase ? "m" : "M",
                BLItemType.PART => lowercase ? "p" : "P",
                BLItemType.SET => lowercase ? "s" : "S",
                BLItemType.BOOK => lowercase ? "b" : "B",
                BLItemType.GEAR => lowercase ? "g" : "G",
                BLItemType.CATALOG => lowercase ? "c" : "C",
                BLItemType.INSTRUCTION => lowercase ? "i" : "I",
                BLItemType.UNSORTED_LOT => lowercase ? "u" : "U",
                BLItemType.ORIGINAL_BOX => lowercase ? "o" : "O",
                _ => throw new System.ArgumentOutOfRangeException(nameof(val), val, null)
            };
        }
        
        public static BLItemType FromLetter(char letter)
        {
            // Either case is accepted, so output from Letter parses back to the same type whether
            // or not lowercase was used.
            return letter switch
            {
                'M' or 'm' => BLItemType.MINIFIG,
                'P' or 'p' => BLItemType.PART,
                'S' or 's' => BLItemType.SET,
                'B' or 'b' => BLItemType.BOOK,
                'G' or 'g' => BLItemType.GEAR,
                'C' or 'c' => BLItemType.CATALOG,
                'I' or 'i' => BLItemType.INSTRUCTION,
                'U' or 'u' => BLItemType.UNSORTED_LOT,
                'O' or 'o' => BLItemType.ORIGINAL_BOX,
                _ => throw new System.ArgumentOutOfRangeException(nameof(letter), letter, null)
            };
        }
    }
}
