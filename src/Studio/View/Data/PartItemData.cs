/*
 * Describes one part choice offered when substituting parts: its LDraw file name, preview colour
 * codes under LDraw and BL numbering, identifier, description, catalog link and custom-part flag.
 * Two shared sentinel values stand for the skip and no-suggestions entries, and value equality
 * over every property lets a chosen value be matched against them and against list items.
 */
namespace Studio.View.Data
{
    public struct PartItemData : System.IEquatable<PartItemData>
    {
        /// <summary>
        /// Sentinel for declining substitution, recognized through Equals, so any instance with the
        /// same property values counts as this entry.
        /// </summary>
        public static readonly PartItemData SkipReplacingPart = new PartItemData
        {
            ID = "Skip",
            LDrawFileName = "Skip",
            Description = "Skip. Don't substitute.",
            CatalogURL = null,
            IsCustomPart = false
        };

        public static readonly PartItemData NoSuggestedReplacementData = new PartItemData
        {
            ID = "No suggestions",
            LDrawFileName = "No suggestions",
            Description = "None available.",
            CatalogURL = "",
            IsCustomPart = false
        };
        
        public string LDrawFileName { get; set; }
        public int LDrawColorCodeForPreview { get; set; }
        public int BLColorCodeForPreview { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }
        public string CatalogURL { get; set; }
        public bool IsCustomPart { get; set; }

        /// <summary>
        /// Compares all seven properties, strings by ordinal ==, so two null strings match; the
        /// default struct equals neither sentinel because its ID is null.
        /// </summary>
        public bool Equals(PartItemData other)
        {
            return LDrawFileName == other.LDrawFileName &&
                LDrawColorCodeForPreview == other.LDrawColorCodeForPreview &&
                BLColorCodeForPreview == other.BLColorCodeForPreview &&
                ID == other.ID &&
                Description == other.Description &&
                CatalogURL == other.CatalogURL &&
                IsCustomPart == other.IsCustomPart;
        }

        public override bool Equals(object obj)
        {
            return obj is PartItemData other && Equals(other);
        }

        /// <summary>
        /// Hashes the same seven properties Equals compares, so equal values always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(LDrawFileName, LDrawColorCodeForPreview, BLColorCodeForPreview, ID, Description, CatalogURL, IsCustomPart);
        }
    }
}
