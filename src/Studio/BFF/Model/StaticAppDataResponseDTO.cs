using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A piece of static app data stored under a key.
    /// </summary>
    [DataContract(Name = "StaticAppDataResponse")]
    public class StaticAppDataResponseDTO
    {
        [DataMember(Name = "key", EmitDefaultValue = true)]
        public StaticAppDataKeyDTO Key { get; set; }

        [DataMember(Name = "value", EmitDefaultValue = true)]
        public string Value { get; set; }
    }
}
