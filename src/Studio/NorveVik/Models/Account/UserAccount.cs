/*
 * Signed-in account details, including status numbers and consent text; Avatar holds a Unity
 * texture, so this type needs the UnityEngine assembly.
 */
namespace Studio.NorveVik.Models.Account
{
    public class UserAccount
    {
        public int UserNumber { get; set; }
        public string UserId { get; set; }
        public string Username { get; set; }
        public string UserType { get; set; }
        public int UserBStatus { get; set; }
        public int UserSStatus { get; set; }
        public string ToSConsent { get; set; }

        public UnityEngine.Texture2D Avatar { get; set; }
    }
}
