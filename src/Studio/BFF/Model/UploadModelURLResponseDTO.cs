using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Where to upload a model file: URL, form fields to send with it, the key it gets and the size limit in bytes.
    /// </summary>
    [DataContract(Name = "UploadModelURLResponse")]
    public class UploadModelURLResponseDTO
    {
        [DataMember(Name = "url", EmitDefaultValue = true)]
        public string Url { get; set; }

        [DataMember(Name = "fields", EmitDefaultValue = true)]
        public Dictionary<string, string> Fields { get; set; }

        [DataMember(Name = "fileKey", EmitDefaultValue = true)]
        public string FileKey { get; set; }

        [DataMember(Name = "uploadSizeLimit", EmitDefaultValue = true)]
        public int? UploadSizeLimit { get; set; }
    }
}
