/*
 * Account reply that adds the numeric UploadId of an upload.
 */
using Newtonsoft.Json;

namespace Studio.NorveVik.Models.Account
{
    public class UploadFileResponse : AccountResponse
    {
        public int UploadId { get; set; }
    }
}
