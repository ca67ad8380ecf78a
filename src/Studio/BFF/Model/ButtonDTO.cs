using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A button or toggle of a notification: its text and whether it is shown.
    /// </summary>
    [DataContract(Name = "Button")]
    public class ButtonDTO
    {
        [DataMember(Name = "text", EmitDefaultValue = true)]
        public string Text { get; set; }

        [DataMember(Name = "enabled", EmitDefaultValue = false)]
        public bool Enabled { get; set; }
    }
}
