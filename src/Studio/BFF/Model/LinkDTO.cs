using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A link: its text and URL.
    /// </summary>
    [DataContract(Name = "Link")]
    public class LinkDTO
    {
        [DataMember(Name = "text", EmitDefaultValue = true)]
        public string Text { get; set; }

        [DataMember(Name = "href", EmitDefaultValue = true)]
        public string Href { get; set; }
    }
}
