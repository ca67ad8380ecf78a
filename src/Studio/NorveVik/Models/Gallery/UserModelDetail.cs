/*
 * Full view of one model, extending UserModel with item, lot and color counts, the file name,
 * tags, content blocks, images, part quantities and custom parts.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelDetail : UserModel
    {
        public int ItemsCount { get; set; }
        public int LotsCount { get; set; }
        public int ColorsCount { get; set; }
        public string ModelFileName { get; set; }
        public string[] Tags { get; set; }
        public UserModelContent[] UserModelContents { get; set; }
        public ImageWithThumbnail[] Images { get; set; }
        public UserModelPartQuantity[] Parts { get; set; }
        public UserModelCustomPart[] CustomParts { get; set; }
    }
}
