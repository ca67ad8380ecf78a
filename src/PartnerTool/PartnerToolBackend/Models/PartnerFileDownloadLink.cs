/*
 * Describes a downloadable backend file: its name, presigned URL, optional UTC expiry and
 * modification times, and size.
 */
using System;

namespace PartnerTool.PartnerToolBackend.Models
{
    public class PartnerFileDownloadLink
    {
        public string Name { get; set; }
        public string PresignedUrl { get; set; }
        public DateTime? UtcExpiration { get; set; }
        public DateTime? UtcLastModified { get; set; }
        public int Size { get; set; }
    }
}
