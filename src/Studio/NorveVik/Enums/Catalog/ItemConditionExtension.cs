/*
 * Maps the item condition enum to the one-letter codes X, N and U and back; anything else throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace Studio.NorveVik.Enums.Catalog
{
    public static class ItemConditionExtension
    {
        public static string Letter(this ItemCondition condition)
        {
            return condition switch
            {
                ItemCondition.Any => "X",
                ItemCondition.New => "N",
                ItemCondition.Used => "U",
                _ => throw new ArgumentOutOfRangeException(nameof(condition), condition, null)
            };
        }
        
        public static ItemCondition FromLetter(string letter)
        {
            // Matching is exact and case-sensitive: n, a null string or NEW all fall to the
            // default arm and throw.
            return letter switch
            {
                "X" => ItemCondition.Any,
                "N" => ItemCondition.New,
                "U" => ItemCondition.Used,
                _ => throw new ArgumentOutOfRangeException(nameof(letter), letter, null)
            };
        }
    }
}
