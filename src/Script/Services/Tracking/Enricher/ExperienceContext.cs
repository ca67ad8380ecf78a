/*
 * Builds the context attached to tracked events: the constructor sets Name and Version, derives
 * Schema from them, and fills Data with the lower-cased environment, the language and the app
 * version.
 */
using System.Collections.Generic;
using Studio.Snowplow.Tracking;

namespace Script.Services.Tracking.Enricher
{
    /// <summary>
    /// Context sent with every tracked event: the environment the program runs in, its language and
    /// its version.
    /// </summary>
    public class ExperienceContext : ITrackingContext
    {
        public enum Environment
        {
            Development,
            Production
        }

        public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public ExperienceContext(Environment environment, string language, string appVersion)
        {
            Name = "experience_context";
            Version = "1-0-0";
            // Name and Version must be assigned first; this yields
            // "iglu:com.studio/experience_context/jsonschema/1-0-0".
            Schema = $"iglu:com.studio/{Name}/jsonschema/{Version}";

            // Production is stored as "production".
            Data.Add("environment", environment.ToString().ToLowerInvariant());
            Data.Add("language", language);
            Data.Add("appVersion", appVersion);
        }

        public string Name { get; }

        public string Version { get; }

        public string Schema { get; }
    }
}
