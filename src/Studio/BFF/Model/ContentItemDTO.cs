using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One block of a model description: HTML text, a media file or an external link.
    /// </summary>
    [DataContract(Name = "ContentItem")]
    public class ContentItemDTO
    {
        [DataMember(Name = "contentType", EmitDefaultValue = true)]
        public ContentItemTypeDTO? ContentType { get; set; }

        [DataMember(Name = "htmlText", EmitDefaultValue = true)]
        public string HtmlText { get; set; }

        [DataMember(Name = "mediaFile", EmitDefaultValue = true)]
        public MediaFileDTO MediaFile { get; set; }

        [DataMember(Name = "externalLinkUrl", EmitDefaultValue = true)]
        public string ExternalLinkUrl { get; set; }
    }
}
