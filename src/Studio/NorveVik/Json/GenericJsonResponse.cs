/*
 * Wraps a response as a meta block with a status code and a data payload of type T.
 */
using Newtonsoft.Json;

namespace Studio.NorveVik.Json
{
    public class GenericJsonResponse<T>
    {
        [JsonProperty("meta")]
        public JsonResponseMeta Meta { get; set; }
        
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
