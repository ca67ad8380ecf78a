/*
 * Names item types as JSON strings. StringEnumConverter writes each member as its EnumMember
 * value, the same text as its name, and the explicit numbers 0 to 14 apply only to integer JSON
 * input.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ItemTypeDTO {
        [EnumMember(Value = "Minifig")] Minifig = 0,
        [EnumMember(Value = "Part")] Part = 1,
        [EnumMember(Value = "Set")] Set = 2,
        [EnumMember(Value = "Book")] Book = 3,
        [EnumMember(Value = "Gear")] Gear = 4,
        [EnumMember(Value = "Catalog")] Catalog = 5,
        [EnumMember(Value = "Instruction")] Instruction = 6,
        [EnumMember(Value = "UnsortedLot")] UnsortedLot = 7,
        [EnumMember(Value = "OriginalBox")] OriginalBox = 8,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Document")] Document = 9,
        [EnumMember(Value = "Higher")] Higher = 10,
        [EnumMember(Value = "Lower")] Lower = 11,
        [EnumMember(Value = "P")] P = 12,
        /// <summary>
        /// SET and Set differ only in case. Reading tries an exact match first, so each string
        /// comes back as its own member.
        /// </summary>
        [EnumMember(Value = "SET")] SET = 13,
        [EnumMember(Value = "Unassigned")] Unassigned = 14
    }

}
