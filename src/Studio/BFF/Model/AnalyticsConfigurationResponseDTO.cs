/*
 * Carries the analytics settings the service returns: a master switch, the list of enabled events
 * and two tracker configurations, each member bound to the camelCase JSON name in its DataMember.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Which analytics the app sends and where.
    /// </summary>
    [DataContract(Name = "AnalyticsConfigurationResponse")]
    public class AnalyticsConfigurationResponseDTO
    {
        /// <summary>
        /// With EmitDefaultValue false a false value is left out when written, and a reader that
        /// finds the key missing gets false.
        /// </summary>
        [DataMember(Name = "isEnabled", EmitDefaultValue = false)]
        public bool IsEnabled { get; set; }

        [DataMember(Name = "enabledEvents", EmitDefaultValue = true)]
        public List<EnabledAnalyticsEventDTO> EnabledEvents { get; set; }

        [DataMember(Name = "snowplowTrackerConfiguration", EmitDefaultValue = true)]
        public SnowplowTrackerConfigurationDTO SnowplowTrackerConfiguration { get; set; }

        [DataMember(Name = "legoCompliantTrackingConfiguration", EmitDefaultValue = true)]
        public LEGOCompliantTrackingConfigurationDTO LegoCompliantTrackingConfiguration { get; set; }
    }
}
