using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Body of the Exception tracking event. No caller fills it yet, so it declares no fields.
    /// </summary>
    [DataContract(Name = "TrackExceptionRequest")]
    public class TrackExceptionRequestDTO
    {
    }
}
