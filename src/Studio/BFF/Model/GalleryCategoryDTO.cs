/*
 * Defines gallery category values that travel as JSON strings. StringEnumConverter writes each
 * member as its EnumMember value, which here is always the member name, so Castle goes out as
 * "Castle". The explicit numbers 0 to 18 only matter when the JSON carries an integer, which the
 * converter accepts by default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Studio.BFF.Model {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GalleryCategoryDTO {
        /// <summary>
        /// Unknown has value 0, so an unset field of this type holds it and serializes as
        /// "Unknown".
        /// </summary>
        [EnumMember(Value = "Unknown")] Unknown = 0,
        [EnumMember(Value = "Vehicle")] Vehicle = 1,
        [EnumMember(Value = "Space")] Space = 2,
        [EnumMember(Value = "Mecha")] Mecha = 3,
        [EnumMember(Value = "Building")] Building = 4,
        [EnumMember(Value = "Animal")] Animal = 5,
        [EnumMember(Value = "Character")] Character = 6,
        [EnumMember(Value = "Seasonal")] Seasonal = 7,
        [EnumMember(Value = "Life")] Life = 8,
        [EnumMember(Value = "Misc")] Misc = 9,
        /// <summary>
        /// Names the mappers of 010/018 use; each goes on the wire as its own name.
        /// </summary>
        [EnumMember(Value = "Animals")] Animals = 10,
        [EnumMember(Value = "Castle")] Castle = 11,
        [EnumMember(Value = "City")] City = 12,
        [EnumMember(Value = "Dinosaurs")] Dinosaurs = 13,
        [EnumMember(Value = "Duplo")] Duplo = 14,
        [EnumMember(Value = "Monsters")] Monsters = 15,
        [EnumMember(Value = "Pirates")] Pirates = 16,
        [EnumMember(Value = "Playsets")] Playsets = 17,
        [EnumMember(Value = "Vehicles")] Vehicles = 18
    }

}
