/*
 * Lists gallery category filter values, written and read as JSON strings through
 * StringEnumConverter from each EnumMember value, which matches the member name. It holds the
 * names in GalleryCategoryDTO plus Popular, StaffPicks, None and Other. Its numbers are shifted,
 * so a member's integer differs between the two enums: Castle is 11 there and 13 here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GalleryCategoryFilterDTO {
        /// <summary>
        /// Popular has value 0, so it is what an unset filter field holds.
        /// </summary>
        [EnumMember(Value = "Popular")] Popular = 0,
        [EnumMember(Value = "Unknown")] Unknown = 1,
        [EnumMember(Value = "Vehicle")] Vehicle = 2,
        [EnumMember(Value = "Space")] Space = 3,
        [EnumMember(Value = "Mecha")] Mecha = 4,
        [EnumMember(Value = "Building")] Building = 5,
        [EnumMember(Value = "Animal")] Animal = 6,
        [EnumMember(Value = "Character")] Character = 7,
        [EnumMember(Value = "Seasonal")] Seasonal = 8,
        [EnumMember(Value = "Life")] Life = 9,
        [EnumMember(Value = "Misc")] Misc = 10,
        [EnumMember(Value = "StaffPicks")] StaffPicks = 11,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Animals")] Animals = 12,
        [EnumMember(Value = "Castle")] Castle = 13,
        [EnumMember(Value = "City")] City = 14,
        [EnumMember(Value = "Dinosaurs")] Dinosaurs = 15,
        [EnumMember(Value = "Duplo")] Duplo = 16,
        [EnumMember(Value = "Monsters")] Monsters = 17,
        [EnumMember(Value = "None")] None = 18,
        [EnumMember(Value = "Other")] Other = 19,
        [EnumMember(Value = "Pirates")] Pirates = 20,
        [EnumMember(Value = "Playsets")] Playsets = 21,
        [EnumMember(Value = "Vehicles")] Vehicles = 22
    }

}
