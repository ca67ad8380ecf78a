using ItemType = Script.DataModels.ItemType;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Item kinds as the one-letter codes of wanted-list XML files (ITEMTYPE).
    /// </summary>
    public static class ItemTypeExtension
    {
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
