/*
 * Declares one read-only endpoint address per BFF operation, on top of the shared client
 * configuration. Each API class passes the matching property as the path argument to
 * IAPIClient.RequestAsync, together with the configuration itself. For example,
 * ThirdPartyServicesStatusAPI sends a GET to GetServicesStatusUrl, and WantedListAPI sends a POST
 * to PostWantedListUploadUrl. The clients also read AccessToken and call PrepareAuthorizationAsync
 * through this interface before each request.
 */
using System.Net.Http;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    public interface IStudioBFFAPIConfiguration : IAPIClientConfiguration
    {
        /// <summary>
        /// Each name is the operation name with Url in place of Async; for example,
        /// GetAnalyticsConfigurationUrl serves GetAnalyticsConfigurationAsync. A new endpoint needs
        /// a property here and an implementation in every configuration class.
        /// </summary>
        string GetAnalyticsConfigurationUrl { get; }
        string GetStaticAppDataUrl { get; }
        string GetAuthorizationUriUrl { get; }
        string GetLoginConfigurationUrl { get; }
        string PostCreateAnonymousTokenUrl { get; }
        string PostCreateLoggedInTokenUrl { get; }
        string PostRefreshTokenUrl { get; }
        string GetClientIPAddressUrl { get; }
        string GetCriticalNotificationsUrl { get; }
        string GetExternalLinksUrl { get; }
        string GetFeaturedItemsUrl { get; }
        string GetFeedbackNotificationsUrl { get; }
        string PostAddToWantedListUrl { get; }
        string PostBuildTogetherUrl { get; }
        string PostCrashUrl { get; }
        string PostCustomEventUrl { get; }
        string PostExceptionLogUrl { get; }
        string PostFeatureUsageUrl { get; }
        string PostLaunchUrl { get; }
        string PostLoginUrl { get; }
        string PostRenderImageUrl { get; }
        string PostSculptureUrl { get; }
        string PostTrackedEventUrl { get; }
        string PostUploadMocUrl { get; }
        string GetActivitiesUrl { get; }
        string GetActivityModelsUrl { get; }
        string GetGalleryModelsUrl { get; }
        string GetModelDetailsUrl { get; }
        string GetModelFileUrl { get; }
        string GetModelIsLikedUrl { get; }
        string GetModelsAreLikedUrl { get; }
        string GetMyGalleryModelsUrl { get; }
        string GetMyLikedModelsUrl { get; }
        string GetStaffPicksGalleryModelsUrl { get; }
        string GetUploadModelURLResponseUrl { get; }
        string PostModelViewUrl { get; }
        string PostUploadModelUrl { get; }
        string PutModelIsLikedUrl { get; }
        string GetInventoryUrl { get; }
        string PostBatchMetaInfoQueryUrl { get; }
        string PostBatchPartColorCodeMappingsQueryUrl { get; }
        string PostBatchSimilarItemsQueryUrl { get; }
        string GetCollectionLEGOSetsUrl { get; }
        string GetLEGOSetCategoriesUrl { get; }
        string GetLEGOSetInstructionsUrl { get; }
        string GetLEGOSetsUrl { get; }
        string GetPopularLEGOSetsUrl { get; }
        string GetWantedLEGOSetsUrl { get; }
        string GetMyPartsUrl { get; }
        string PostBatchPriceGuideQueryUrl { get; }
        string GetAPIStatusUrl { get; }
        /// <summary>
        /// Read by ThirdPartyServicesStatusAPI as the path of its GET request.
        /// </summary>
        string GetServicesStatusUrl { get; }
        /// <summary>
        /// Read by WantedListAPI as the path of its POST request.
        /// </summary>
        string PostWantedListUploadUrl { get; }
    }
}
