/*
 * Plain data record for one instruction file: an id, file and cover URLs, and two sequence
 * integers.
 */
namespace Studio.DRAVILIX.Models
{
    public class BuildingInstructionFile
    {
        public string Id { get; set; }
        public string FileUrl { get; set; }
        public string CoverUrl { get; set; }
        public int SequenceNo { get; set; }
        public int SequenceCount { get; set; }
    }
}
