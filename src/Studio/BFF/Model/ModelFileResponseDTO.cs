using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Where to download a model file, and the headers the download needs.
    /// </summary>
    [DataContract(Name = "ModelFileResponse")]
    public class ModelFileResponseDTO
    {
        [DataMember(Name = "downloadUrl", EmitDefaultValue = true)]
        public string DownloadUrl { get; set; }

        [DataMember(Name = "headers", EmitDefaultValue = true)]
        public Dictionary<string, string> Headers { get; set; }
    }
}
