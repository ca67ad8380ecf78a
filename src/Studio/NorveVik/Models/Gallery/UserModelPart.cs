/*
 * Catalog part used by a model: its id, type string, number, alternate numbers, name, and its
 * default and legacy large images.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelPart
    {
        public int ItemID { get; set; }
        public string ItemType { get; set; }
        public string ItemNumber { get; set; }
        public string AlternateNumbers { get; set; }
        public string ItemName { get; set; }
        public UserModelPartImage DefaultImage { get; set; }
        public UserModelPartImage LegacyLargeImage { get; set; }
    }
}
