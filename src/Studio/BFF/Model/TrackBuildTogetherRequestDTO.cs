using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Body of the BuildTogether tracking event. No caller fills it yet, so it declares no fields.
    /// </summary>
    [DataContract(Name = "TrackBuildTogetherRequest")]
    public class TrackBuildTogetherRequestDTO
    {
    }
}
