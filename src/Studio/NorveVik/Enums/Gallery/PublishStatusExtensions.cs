/*
 * Derives a publish status from a user model's fields and maps publish statuses to the strings
 * used in API calls.
 */
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Enums.Gallery
{
    public static class PublishStatusExtensions
    {
        /// <summary>
        /// Status 1 splits on CanShowPartList, and status 2 splits on whether PublishDate is set.
        /// So status 2 with a publish date gives Private, while 98 and 2 without a date both give
        /// Draft, and any other status gives NotVisible.
        /// </summary>
        public static PublishStatus GetPublishStatusFlag(this UserModel userModel) => userModel.ModelStatus switch
        {
            1 => userModel.CanShowPartList ? PublishStatus.FullAccess : PublishStatus.Display,
            2 => userModel.PublishDate == null ? PublishStatus.Draft : PublishStatus.Private,
            98 => PublishStatus.Draft,
            _ => PublishStatus.NotVisible,
        };


        public static bool TryGetAPIString(this PublishStatus status, out string apiString)
        {
            switch (status)
            {
                case PublishStatus.Draft:
                    apiString = "draft";
                    return true;
                case PublishStatus.Private:
                    apiString = "private";
                    return true;
                case PublishStatus.Display:
                    apiString = "display";
                    return true;
                case PublishStatus.FullAccess:
                    apiString = "full-access";
                    return true;
                case PublishStatus.All:
                    apiString = "all";
                    return true;
            }

            // Reached for NotVisible or any other status not listed above.
            apiString = null;
            return false;
        }
    }
}
