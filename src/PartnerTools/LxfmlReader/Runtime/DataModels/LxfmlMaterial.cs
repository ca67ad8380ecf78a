/*
 * Colour, material and shader numbers for one material entry on a part.
 */
namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlMaterial
    {
        public int ColorId { get; set; }
        /// <summary>
        /// Nullable, so a material type that is absent stays null instead of reading as 0, unlike
        /// ColorId and ShaderId.
        /// </summary>
        public int? MaterialType { get; set; }
        public int ShaderId { get; set; }   
    }
}
