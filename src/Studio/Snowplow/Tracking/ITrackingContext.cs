using System.Collections.Generic;

namespace Studio.Snowplow.Tracking
{
    public interface ITrackingContext
    {
        /// <summary>
        /// The Name of the data structure.  Often includes underscores vice camel casing.  But is flexible enough to be anything the developer wants. 
        /// 
        /// Example:
        /// lobby_panel_action_context
        /// internet_connection
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Expected to identify the schema that Data conforms to.
        /// </summary>
        string Schema { get; }

        string Version { get; }

        /// <summary>
        /// KVP describing the data being tracked
        /// </summary>
        IDictionary<string, object> Data { get; }
    }
}
