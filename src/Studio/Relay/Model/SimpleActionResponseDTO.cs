using System;
using System.Text;
using UnityEngine;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Studio.Relay.Model
{
    /// <summary>
    /// A generic data structure for holding simple action responses
    /// </summary>
    [DataContract(Name = "SimpleActionResponse")]
    public class SimpleActionResponseDTO
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleActionResponseDTO" /> class.
        /// </summary>
        /// <param name="hostId">hostId of the api call.</param>
        /// <param name="updatedAt">Last time payload sent. .</param>
        public SimpleActionResponseDTO(Guid hostId = default, DateTime updatedAt = default)
        {
            // Defaults are Guid.Empty and DateTime.MinValue. Both are dropped on serialization
            // because EmitDefaultValue is false.
            HostId = hostId;
            UpdatedAt = updatedAt;
        }

        /// <summary>
        /// hostId of the api call
        /// </summary>
        /// <value>hostId of the api call</value>
        [DataMember(Name = "hostId", EmitDefaultValue = false)]
        public Guid HostId { get; set; }

        /// <summary>
        /// Last time payload sent. 
        /// </summary>
        /// <value>Last time payload sent. </value>
        [DataMember(Name = "updatedAt", EmitDefaultValue = false)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("class SimpleActionResponseDTO {\n");
            sb.Append("  HostId: ").Append(HostId).Append("\n");
            sb.Append("  UpdatedAt: ").Append(UpdatedAt).Append("\n");
            sb.Append("}\n");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object using the default JSON serializer
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Keys follow the DataMember names, here "hostId" and "updatedAt".
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
