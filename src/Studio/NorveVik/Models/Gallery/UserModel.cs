/*
 * Summary of one gallery model: ids, counts, dates, images and moderation state, with its builder
 * in UserBuilder; UserModelDetail extends it and UserModelList holds arrays of it.
 */
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Gallery
{
    public class UserModel
    {
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public UserBuilder UserBuilder { get; set; }
        public int ModelCategoryId { get; set; }
        public int ModelStatus { get; set; }
        public int ModelPreviousStatus { get; set; }
        public int ViewCount { get; set; }
        public int DownloadCount { get; set; }
        public int LikesCount { get; set; }
        public int CommentsCount { get; set; }
        /// <summary>
        /// CreationDate is a plain long, while ModifiedDate, PublishDate and RecentLikeDate are
        /// nullable longs that stay null when no value is given.
        /// </summary>
        public long CreationDate { get; set; }
        public long? ModifiedDate { get; set; }
        public long? PublishDate { get; set; }
        public ActiveElementsVerifiedStatus ActiveElementsVerified { get; set; }
        public UploadedFile MainImage { get; set; }
        public UploadedFile MainThumbnail { get; set; }
        public bool IsDownloadable { get; set; }
        public bool CanShowPartList { get; set; }
        public bool HideAccessNotification { get; set; }
        public string DescriptionLegacy { get; set; }
        public string ModelNameTags { get; set; }
        public long? RecentLikeDate { get; set; }
        public int UploadedFrom { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public BadgeType BadgeType { get; set; }
        public ModerationAction ModerationAction { get; set; }
        public ModerationAction PreviousAccess { get; set; }
        public bool IsForcedPrivate { get; set; }
        public bool IsModelLiked { get; set; }

        /// <summary>
        /// Compares the account's UserNumber with UserBuilder.User.UserId; a null user yields
        /// false, but UserBuilder and its User must be set, or the call throws a
        /// NullReferenceException.
        /// </summary>
        public bool IsOwnedBy(UserAccount user)
        {
            return user != null && user.UserNumber == UserBuilder.User.UserId;
        }
    }
}
