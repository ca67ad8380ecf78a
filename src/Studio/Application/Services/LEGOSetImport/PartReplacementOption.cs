using System;
using Newtonsoft.Json;

namespace Studio.Application.Services.LEGOSetImport
{
    public struct PartReplacementOption: IEquatable<PartReplacementOption>
    {
        private const string k_CatalogURLFormat = "{0}?P={1}";
        
        /// <summary>
        /// The LDraw file name.
        /// </summary>
        public string LDrawFileName { get; set; }
        
        /// <summary>
        /// LDraw color code that is used for the part in the preview.
        /// </summary>
        public int LDrawColorCodeForPreview { get; set; }
        
        /// <summary>
        /// PriviNex item number of the part.
        /// </summary>
        public string PriviNexItemNumber { get; set; }

        /// <summary>
        /// PriviNex color id that is used for the part in the preview.
        /// </summary>
        public int BLColorIDForPreview { get; set; }
        
        /// <summary>
        /// The description of the part.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Is this part a custom part?
        /// </summary>
        public bool IsCustomPart { get; set; }

        /// <summary>
        /// Gets the catalog URL of this part.
        /// </summary>
        public readonly string GetCatalogURL(string baseUrl)
        {
            if (!string.IsNullOrEmpty(PriviNexItemNumber))
            {
                // Gives "{baseUrl}?P={item}"; the item number is inserted without URL encoding.
                return string.Format(k_CatalogURLFormat, baseUrl, PriviNexItemNumber);
            }
            else
            {
                // Without an item number there is no link, so callers get an empty string, not
                // null.
                return string.Empty;
            }
        }

        public readonly bool Equals(PartReplacementOption other)
        {
            // Compares every field, so two options for the same part differ if their descriptions
            // or preview colors differ.
            return LDrawFileName == other.LDrawFileName && LDrawColorCodeForPreview == other.LDrawColorCodeForPreview && PriviNexItemNumber == other.PriviNexItemNumber && BLColorIDForPreview == other.BLColorIDForPreview && Description == other.Description && IsCustomPart == other.IsCustomPart;
        }

        public override readonly bool Equals(object obj)
        {
            return obj is PartReplacementOption other && Equals(other);
        }

        public override readonly int GetHashCode()
        {
            // Uses the same fields as Equals, keeping the hash consistent for dictionaries and
            // sets.
            return HashCode.Combine(LDrawFileName, LDrawColorCodeForPreview, PriviNexItemNumber, BLColorIDForPreview, Description, IsCustomPart);
        }

        public override readonly string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
