/*
 * Describes one featured entry by title, media file, link target and display mode, each under its
 * JSON name.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A featured item on the home screen.
    /// </summary>
    [DataContract(Name = "FeaturedItem")]
    public class FeaturedItemDTO
    {
        [DataMember(Name = "title", EmitDefaultValue = true)]
        public string Title { get; set; }

        [DataMember(Name = "mediaFile", EmitDefaultValue = true)]
        public MediaFileDTO MediaFile { get; set; }

        [DataMember(Name = "url", EmitDefaultValue = true)]
        public LinkDTO Url { get; set; }

        /// <summary>
        /// A non-nullable enum, so an absent key leaves the enum's zero value.
        /// </summary>
        [DataMember(Name = "featuredItemDisplayMode", EmitDefaultValue = true)]
        public FeaturedItemDisplayModeDTO FeaturedItemDisplayMode { get; set; }
    }
}
