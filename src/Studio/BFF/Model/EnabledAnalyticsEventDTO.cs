using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An analytics event the server wants to receive.
    /// </summary>
    [DataContract(Name = "EnabledAnalyticsEvent")]
    public class EnabledAnalyticsEventDTO
    {
        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }
    }
}
