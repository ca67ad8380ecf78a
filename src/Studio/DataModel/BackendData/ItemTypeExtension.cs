using ItemType = Script.DataModels.ItemType;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Item kinds as one-letter codes: the ITEMTYPE of wanted-list XML files and the type part of
    /// item keys such as "3001:P".
    /// </summary>
    public static class ItemTypeExtension
    {
        /// <summary>
        /// The letters are distinct, so FromLetter reverses them.
        /// </summary>
        public static string Letter(this ItemType val, bool lowercase = false)
        {
            string letter = val switch
            {
                ItemType.Minifig => "M",
                ItemType.Part => "P",
                ItemType.Set => "S",
                ItemType.Book => "B",
                ItemType.Gear => "G",
                ItemType.Catalog => "C",
                ItemType.Instruction => "I",
                ItemType.UnsortedLot => "U",
                ItemType.OriginalBox => "O",
                _ => throw new System.ArgumentOutOfRangeException(nameof(val), val, null)
            };

            return lowercase ? letter.ToLowerInvariant() : letter;
        }

        /// <summary>
        /// Accepts either case; any other character throws.
        /// </summary>
        public static ItemType FromLetter(char letter)
        {
            return letter switch
            {
                'M' or 'm' => ItemType.Minifig,
                'P' or 'p' => ItemType.Part,
                'S' or 's' => ItemType.Set,
                'B' or 'b' => ItemType.Book,
                'G' or 'g' => ItemType.Gear,
                'C' or 'c' => ItemType.Catalog,
                'I' or 'i' => ItemType.Instruction,
                'U' or 'u' => ItemType.UnsortedLot,
                'O' or 'o' => ItemType.OriginalBox,
                _ => throw new System.ArgumentOutOfRangeException(nameof(letter), letter, null)
            };
        }
    }
}
