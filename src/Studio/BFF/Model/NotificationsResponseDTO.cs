using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The critical notifications for this app, version and OS.
    /// </summary>
    [DataContract(Name = "NotificationsResponse")]
    public class NotificationsResponseDTO
    {
        [DataMember(Name = "notifications", EmitDefaultValue = true)]
        public List<AppNotificationDTO> Notifications { get; set; }
    }
}
