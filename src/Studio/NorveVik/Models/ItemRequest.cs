using System;
using Newtonsoft.Json;
using Studio.NorveVik.Enums;

namespace Studio.NorveVik.Models
{
    /// <summary>
    /// A catalog item asked for by type and number. Two requests are equal when type and number
    /// are equal.
    /// </summary>
    public struct ItemRequest : IEquatable<ItemRequest>
    {
        private const char k_TypeSeparator = '-';

        [JsonProperty("type")]
        public BLItemType ItemType { get; set; }

        [JsonProperty("no")]
        public string ItemNumber { get; set; }

        public ItemRequest(BLItemType itemType, string itemNumber)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
        }

        /// <summary>
        /// The item number with its type letter in front, e.g. a part 3001 gives "P-3001".
        /// </summary>
        public string ToItemTypeString()
        {
            return ItemType.Letter() + k_TypeSeparator + ItemNumber;
        }

        /// <summary>
        /// Reads what <see cref="ToItemTypeString"/> writes; the number may itself hold dashes
        /// ("S-6020-1" is set 6020-1). Throws on a string without type letter and separator.
        /// </summary>
        public static ItemRequest ParseItemTypeString(string itemTypeString)
        {
            if (string.IsNullOrEmpty(itemTypeString) || itemTypeString.Length < 2 || itemTypeString[1] != k_TypeSeparator)
            {
                throw new FormatException($"'{itemTypeString}' is not a type letter, '{k_TypeSeparator}' and an item number.");
            }

            return new ItemRequest(BLItemTypeExtension.FromLetter(itemTypeString[0]), itemTypeString.Substring(2));
        }

        public bool Equals(ItemRequest other)
        {
            return ItemType == other.ItemType && ItemNumber == other.ItemNumber;
        }

        public override bool Equals(object obj)
        {
            return obj is ItemRequest other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ItemType, ItemNumber);
        }
    }
}
