using System;
using System.Text;
using UnityEngine;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Studio.Relay.Model
{
    /// <summary>
    /// A generic data structure for holding action responses, including the typical fields and a payload which holds the real content
    /// </summary>
    [DataContract(Name = "ActionResponse")]
    public class ActionResponseDTO
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionResponseDTO" /> class.
        /// </summary>
        /// <param name="hostId">hostId that sent the response.</param>
        /// <param name="payload">A dictionary with additional information about the action. Payload is serialized into JSON using different object serializer because of this, you must implement ToString on payload objects..</param>
        /// <param name="updatedAt">Server time..</param>
        public ActionResponseDTO(Guid hostId = default, byte[] payload = default, DateTime updatedAt = default)
        {
            // Defaults give Guid.Empty, a null payload and DateTime.MinValue. Any of them can
            // stand for a field missing from the response.
            HostId = hostId;
            Payload = payload;
            UpdatedAt = updatedAt;
        }

        /// <summary>
        /// hostId that sent the response
        /// </summary>
        /// <value>hostId that sent the response</value>
        [DataMember(Name = "hostId", EmitDefaultValue = false)]
        public Guid HostId { get; set; }

        /// <summary>
        /// A dictionary with additional information about the action. Payload is serialized into JSON using different object serializer because of this, you must implement ToString on payload objects.
        /// </summary>
        /// <value>A dictionary with additional information about the action. Payload is serialized into JSON using different object serializer because of this, you must implement ToString on payload objects.</value>
        [DataMember(Name = "payload", EmitDefaultValue = true)]
        public byte[] Payload { get; set; }

        /// <summary>
        /// Server time.
        /// </summary>
        /// <value>Server time.</value>
        [DataMember(Name = "updatedAt", EmitDefaultValue = false)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Appending a byte array prints its type name, not its bytes, so this text does not
            // show payload content.
            StringBuilder sb = new StringBuilder();

            sb.Append("class ActionResponseDTO {\n");
            sb.Append("  HostId: ").Append(HostId).Append("\n");
            sb.Append("  Payload: ").Append(Payload).Append("\n");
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
            // Indented output is meant for reading or logging. It carries the same fields and
            // member names as the wire form.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
