
/*
 * Public profile of a gallery user: its id and names, UserType, SellerStatus and BuyerStatus,
 * profile image id and revision, FeedbackScore, CountryCode and idState, and flags; UserBuilder
 * pairs it with UserBuilderStats.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class User
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public UserType UserType { get; set; }
        public string UserTypeName { get; set; }
        public SellerStatus SellerStatus { get; set; }
        public BuyerStatus BuyerStatus { get; set; }
        public int ProfileImageId { get; set; }
        public int ProfileRevision { get; set; }
        public int FeedbackScore { get; set; }
        public string CountryCode { get; set; }
        public int idState { get; set; }
        public bool HasAboutMe { get; set; }
        public bool HasMergeLog { get; set; }
        public string PreviousUserName { get; set; }
        public bool IsRegistered { get; set; }
    }
}
