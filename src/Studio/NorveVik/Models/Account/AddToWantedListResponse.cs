/*
 * Account reply that adds a token, a count of unknown items and an upload URL.
 */
namespace Studio.NorveVik.Models.Account
{
    public class AddToWantedListResponse : AccountResponse
    {
        public string Token { get; set; }
        public int NumberOfUnknownItems { get; set; }
        public string CompleteUploadUrl { get; set; }
    }
}
