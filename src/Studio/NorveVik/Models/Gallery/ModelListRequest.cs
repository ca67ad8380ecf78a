/*
 * Paged query for the model list, serialized to JSON with filter, sort and user settings.
 */
using Studio.NorveVik.Enums.Gallery;
using Newtonsoft.Json;

namespace Studio.NorveVik.Models.Gallery
{
    public struct ModelListRequest
    {
        /// <summary>
        /// As a struct, an unset request has Page and PageSize 0 and a null TextFilter.
        /// </summary>
        [JsonProperty("Page")]
        public int Page { get; set; }
        [JsonProperty("PageSize")]
        public int PageSize { get; set; }
        [JsonProperty("SortType")]
        public SortType SortType { get; set; }
        /// <summary>
        /// This is serialized under the key Order, not under the property name.
        /// </summary>
        [JsonProperty("Order")]
        public SortOrder SortOrder { get; set; }
        [JsonProperty("PublishedFilter")]
        public PublishedFilter PublishedFilter { get; set; }
        [JsonProperty("VisibilityFilter")]
        public VisibilityFilter VisibilityFilter { get; set; }
        [JsonProperty("CategoryFilter")]
        public CategoryFilter CategoryFilter { get; set; }
        [JsonProperty("TextFilter")]
        public string TextFilter { get; set; }
        [JsonProperty("UserId")]
        public int UserId { get; set; }
    }
}
