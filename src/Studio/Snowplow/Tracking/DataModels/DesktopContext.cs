/*
 * Builds the Snowplow desktop context payload. The constructor first sets the name and version,
 * then builds the Iglu schema URI from them, and finally fills Data with the OS fields and any
 * optional fields that were supplied.
 */
using System.Collections.Generic;

namespace Studio.Snowplow.Tracking.DataModels
{
    /// <summary>
    /// Desktop Context https://github.com/snowplow/iglu-central/pull/311
    /// </summary>
    public class DesktopContext : ITrackingContext
    {
        /// <summary>
        /// Created with the instance and filled only by the constructor's Add calls, so each key
        /// appears at most once.
        /// </summary>
        public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public DesktopContext(
            string osType, string osVersion,
            string osServicePack = null, bool? osIs64Bit = null, 
            string deviceManufacturer = null, string deviceModel = null, int? deviceProcessorCount = null)
        {
            Name = "desktop_context";
            Version = "1-0-0";
            // Needs Name and Version to be set first; with the values above it yields
            // iglu:com.snowplowanalytics.snowplow/desktop_context/jsonschema/1-0-0.
            Schema = $"iglu:com.snowplowanalytics.snowplow/{Name}/jsonschema/{Version}";

            // osType and osVersion are always added, even when null.
            Data.Add("osType", osType);
            Data.Add("osVersion", osVersion);
            // Null or empty optional strings are left out, so the key is missing rather than
            // empty; nullable values are left out only when null.
            if (!string.IsNullOrEmpty(osServicePack))
            {
                Data.Add("osServicePack", osServicePack);
            }
            if (osIs64Bit.HasValue)
            {
                Data.Add("osIs64Bit", osIs64Bit);
            }
            if (!string.IsNullOrEmpty(deviceManufacturer))
            {
                Data.Add("deviceManufacturer", deviceManufacturer);
            }
            if (!string.IsNullOrEmpty(deviceModel))
            {
                Data.Add("deviceModel", deviceModel);
            }
            if (deviceProcessorCount.HasValue)
            {
                Data.Add("deviceProcessorCount", deviceProcessorCount.Value);
            }
        }

        public string Name { get; }

        public string Version { get; }

        public string Schema { get; }
    }
}
