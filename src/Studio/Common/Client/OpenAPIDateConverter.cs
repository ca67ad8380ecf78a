using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.Common.Client
{
    /// <summary>
    /// Converter for converting JSON date strings into the ISO date format.
    /// </summary>
    public class OpenAPIDateConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Any time of day is dropped on write, and input must match this pattern on read.
        /// </summary>
        public OpenAPIDateConverter()
        {
            DateTimeFormat = "yyyy-MM-dd";
        }
    }
}
