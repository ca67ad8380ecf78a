/*
 * Carries one start-up notice as sent by the service: an id, a title, body text, an optional
 * image, three buttons and a learn-more link.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A critical notification shown at start-up.
    /// </summary>
    [DataContract(Name = "AppNotification")]
    public class AppNotificationDTO
    {
        [DataMember(Name = "id", EmitDefaultValue = true)]
        public string Id { get; set; }

        [DataMember(Name = "title", EmitDefaultValue = true)]
        public string Title { get; set; }

        [DataMember(Name = "content", EmitDefaultValue = true)]
        public string Content { get; set; }

        [DataMember(Name = "image", EmitDefaultValue = true)]
        public MediaFileDTO Image { get; set; }

        /// <summary>
        /// The three ButtonDTO members and LearnMoreLink are reference types, so any of them can be
        /// null after reading when the service leaves the key out.
        /// </summary>
        [DataMember(Name = "confirmButton", EmitDefaultValue = true)]
        public ButtonDTO ConfirmButton { get; set; }

        [DataMember(Name = "dismissToggle", EmitDefaultValue = true)]
        public ButtonDTO DismissToggle { get; set; }

        [DataMember(Name = "updateButton", EmitDefaultValue = true)]
        public ButtonDTO UpdateButton { get; set; }

        [DataMember(Name = "learnMoreLink", EmitDefaultValue = true)]
        public LinkDTO LearnMoreLink { get; set; }
    }
}
