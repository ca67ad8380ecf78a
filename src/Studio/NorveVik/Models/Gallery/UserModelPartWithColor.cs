/*
 * A UserModelPart in one color, with the image for that color and a matched color count.
 */
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelPartWithColor
    {
        public UserModelPart Part { get; set; }
        public int ColorID { get; set; }
        public UserModelPartImage Image { get; set; }
        public int MatchedColorCount { get; set; }
    }
}
