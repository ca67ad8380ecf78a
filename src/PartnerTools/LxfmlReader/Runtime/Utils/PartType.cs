/*
 * The kinds a part can be, used by LxfmlPart.PartType.
 */
namespace PartnerTools.LxfmlReader.Runtime.Utils
{
    public enum PartType
    {
        /// <summary>
        /// None comes first, so default(PartType) is None, and a part whose kind is never set reads
        /// as None.
        /// </summary>
        None,
        Rigid,
        Sticker,
        Flex,
        Brick
    }
}
