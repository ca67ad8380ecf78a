/*
 * Wraps a list of gallery activities for serialization as the data contract
 * GalleryActivityListResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The current and past gallery activities.
    /// </summary>
    [DataContract(Name = "GalleryActivityListResponse")]
    public class GalleryActivityListResponseDTO
    {
        /// <summary>
        /// EmitDefaultValue true keeps "activities" in the serialized output even when the list is
        /// null.
        /// </summary>
        [DataMember(Name = "activities", EmitDefaultValue = true)]
        public List<GalleryActivityDTO> Activities { get; set; }
    }
}
