using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The feedback prompts for this app, version and OS.
    /// </summary>
    [DataContract(Name = "FeedbackNotificationsResponse")]
    public class FeedbackNotificationsResponseDTO
    {
        [DataMember(Name = "feedbackNotifications", EmitDefaultValue = true)]
        public List<FeedbackNotificationDTO> FeedbackNotifications { get; set; }
    }
}
