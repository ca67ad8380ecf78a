/*
 * A sticker placement, kept as a part reference string and an anchor string.
 */
namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlSticker
    {
        public string StuckToPartRef { get; set; }
        public string Anchor { get; set; }
    }
}
