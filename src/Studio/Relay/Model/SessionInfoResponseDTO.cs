using System;
using System.Text;
using UnityEngine;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Studio.Relay.Model
{
    /// <summary>
    /// Response model for Session Info
    /// </summary>
    [DataContract(Name = "SessionInfoResponse")]
    public class SessionInfoResponseDTO
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionInfoResponseDTO" /> class.
        /// </summary>
        /// <param name="id">Session Id.</param>
        /// <param name="hostName">Hostname of the Proxy Host or the Relay Server assigned to host.</param>
        /// <param name="ipAddress">IP Address of the Relay Service..</param>
        /// <param name="portNo">Port Number of the Relay Service..</param>
        /// <param name="serverDateTime">Time on the server..</param>
        public SessionInfoResponseDTO(Guid id = default, string hostName = default, string ipAddress = default, int portNo = default, DateTime serverDateTime = default)
        {
            // All arguments are optional. A default id of Guid.Empty and a port of 0 can both mean
            // "not supplied".
            Id = id;
            HostName = hostName;
            IpAddress = ipAddress;
            PortNo = portNo;
            ServerDateTime = serverDateTime;
        }

        /// <summary>
        /// Session Id
        /// </summary>
        /// <value>Session Id</value>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        /// <summary>
        /// Hostname of the Proxy Host or the Relay Server assigned to host
        /// </summary>
        /// <value>Hostname of the Proxy Host or the Relay Server assigned to host</value>
        [DataMember(Name = "hostName", EmitDefaultValue = true)]
        public string HostName { get; set; }

        /// <summary>
        /// IP Address of the Relay Service.
        /// </summary>
        /// <value>IP Address of the Relay Service.</value>
        [DataMember(Name = "ipAddress", EmitDefaultValue = true)]
        public string IpAddress { get; set; }

        /// <summary>
        /// Port Number of the Relay Service.
        /// </summary>
        /// <value>Port Number of the Relay Service.</value>
        [DataMember(Name = "portNo", EmitDefaultValue = false)]
        public int PortNo { get; set; }

        /// <summary>
        /// Time on the server.
        /// </summary>
        /// <value>Time on the server.</value>
        [DataMember(Name = "serverDateTime", EmitDefaultValue = false)]
        public DateTime ServerDateTime { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("class SessionInfoResponseDTO {\n");
            sb.Append("  Id: ").Append(Id).Append("\n");
            sb.Append("  HostName: ").Append(HostName).Append("\n");
            sb.Append("  IpAddress: ").Append(IpAddress).Append("\n");
            sb.Append("  PortNo: ").Append(PortNo).Append("\n");
            // DateTime is appended using the current culture, so this text varies by locale and is
            // not meant for parsing.
            sb.Append("  ServerDateTime: ").Append(ServerDateTime).Append("\n");
            sb.Append("}\n");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object using the default JSON serializer
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Uses the DataMember names, so the keys match the wire form, e.g. "portNo".
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
