/*
 * Gallery event read from JSON, with an id, name, tag, start and end dates, and content; Json.NET
 * parses the dates into DateTime values.
 */
using System;
using Newtonsoft.Json;

namespace Studio.NorveVik.Models.Gallery
{
    public class GalleryActivity
    {
        [JsonProperty("idEvent")]
        public int Id { get; set; }
        [JsonProperty("strEventName")]
        public string Name { get; set; }
        [JsonProperty("strEventTag")]
        public string Tag { get; set; }
        [JsonProperty("udtStartDate")]
        public DateTime StartDate { get; set; }
        [JsonProperty("udtEndDate")]
        public DateTime EndDate { get; set; }
        [JsonProperty("strContent")]
        public string Content { get; set; }
    }
}
