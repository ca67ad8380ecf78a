/*
 * Describes a feedback prompt bound to a feature tag: the limits on when it may appear, the prompt
 * and button texts, and a separate title, text and image for after confirmation.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A feedback prompt tied to a feature; ActivationCooldown is in seconds.
    /// </summary>
    [DataContract(Name = "FeedbackNotification")]
    public class FeedbackNotificationDTO
    {
        [DataMember(Name = "id", EmitDefaultValue = true)]
        public string Id { get; set; }

        [DataMember(Name = "title", EmitDefaultValue = true)]
        public string Title { get; set; }

        [DataMember(Name = "featureTag", EmitDefaultValue = true)]
        public string FeatureTag { get; set; }

        /// <summary>
        /// MinUses, MaxAppearances, ShowDelay and ActivationCooldown are plain ints with
        /// EmitDefaultValue false, so a zero is not written and an absent key reads as zero; a zero
        /// cannot be told apart from a missing value.
        /// </summary>
        [DataMember(Name = "minUses", EmitDefaultValue = false)]
        public int MinUses { get; set; }

        [DataMember(Name = "maxAppearances", EmitDefaultValue = false)]
        public int MaxAppearances { get; set; }

        [DataMember(Name = "showDelay", EmitDefaultValue = false)]
        public int ShowDelay { get; set; }

        [DataMember(Name = "activationCooldown", EmitDefaultValue = false)]
        public int ActivationCooldown { get; set; }

        [DataMember(Name = "prompt", EmitDefaultValue = true)]
        public string Prompt { get; set; }

        [DataMember(Name = "confirmText", EmitDefaultValue = true)]
        public string ConfirmText { get; set; }

        [DataMember(Name = "dismissText", EmitDefaultValue = true)]
        public string DismissText { get; set; }

        /// <summary>
        /// The Confirmation members form their own group of title, text and image, apart from
        /// Prompt with its ConfirmText and DismissText.
        /// </summary>
        [DataMember(Name = "confirmationTitle", EmitDefaultValue = true)]
        public string ConfirmationTitle { get; set; }

        [DataMember(Name = "confirmationText", EmitDefaultValue = true)]
        public string ConfirmationText { get; set; }

        [DataMember(Name = "confirmationImage", EmitDefaultValue = true)]
        public MediaFileDTO ConfirmationImage { get; set; }
    }
}
