/*
 * Describes a user by numeric id, user name and avatar URL.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A user profile.
    /// </summary>
    [DataContract(Name = "PriviNexUser")]
    public class PriviNexUserDTO
    {
        /// <summary>
        /// A UserId of 0 is not written, being the int default.
        /// </summary>
        [DataMember(Name = "userId", EmitDefaultValue = false)]
        public int UserId { get; set; }

        [DataMember(Name = "username", EmitDefaultValue = true)]
        public string Username { get; set; }

        [DataMember(Name = "avatarUrl", EmitDefaultValue = true)]
        public string AvatarUrl { get; set; }
    }
}
