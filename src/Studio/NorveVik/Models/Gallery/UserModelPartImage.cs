/*
 * Image reference for a part: color id, user image number and username.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelPartImage
    {
        public int ColorID { get; set; }
        public int UserImage { get; set; }
        public string UsernameImage { get; set; }
    }
}
