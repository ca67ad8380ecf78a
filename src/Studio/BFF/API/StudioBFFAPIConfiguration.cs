using Studio.BFF.Model;
using Studio.Common.Client;
using UnityEngine;

namespace Studio.BFF.API
{
    public class StudioBFFAPIConfiguration : APIClientConfiguration, IStudioBFFAPIConfiguration
    {
        /// <summary>
        /// The \&quot;api/v*}\&quot; version prefix
        /// </summary>
        private const string k_APIVersionPrefix = "/api/v1/";

        /// <summary>
        /// Id: AnalyticsAPI URL Template: /content/analytics/configuration
        /// </summary>
        [Header("Settings for AnalyticsAPI")]
        [SerializeField]
        private string _getAnalyticsConfigurationSubPath;

        /// <summary>
        /// Id: AppDataAPI URL Template: /appdata/static/{key}
        /// </summary>
        [Header("Settings for AppDataAPI")]
        [SerializeField]
        private string _getStaticAppDataSubPath;

        /// <summary>
        /// Id: AuthorizationAPI URL Template: /authorization/authorization-uri
        /// </summary>
        [Header("Settings for AuthorizationAPI")]
        [SerializeField]
        private string _getAuthorizationUriSubPath;

        /// <summary>
        /// Id: AuthorizationAPI URL Template: /authorization/configuration
        /// </summary>
        [SerializeField]
        private string _getLoginConfigurationSubPath;

        /// <summary>
        /// Id: AuthorizationAPI URL Template: /authorization/token/anonymous
        /// </summary>
        [SerializeField]
        private string _postCreateAnonymousTokenSubPath;

        /// <summary>
        /// Id: AuthorizationAPI URL Template: /authorization/token/login
        /// </summary>
        [SerializeField]
        private string _postCreateLoggedInTokenSubPath;

        /// <summary>
        /// Id: AuthorizationAPI URL Template: /authorization/token/refresh
        /// </summary>
        [SerializeField]
        private string _postRefreshTokenSubPath;

        /// <summary>
        /// Id: ClientInfoAPI URL Template: /client-info/ip-address
        /// </summary>
        [Header("Settings for ClientInfoAPI")]
        [SerializeField]
        private string _getClientIPAddressSubPath;

        /// <summary>
        /// Id: ContentAPI URL Template: /content/notifications/critical
        /// </summary>
        [Header("Settings for ContentAPI")]
        [SerializeField]
        private string _getCriticalNotificationsSubPath;

        /// <summary>
        /// Id: ContentAPI URL Template: /content/external-links
        /// </summary>
        [SerializeField]
        private string _getExternalLinksSubPath;

        /// <summary>
        /// Id: ContentAPI URL Template: /content/featured-items
        /// </summary>
        [SerializeField]
        private string _getFeaturedItemsSubPath;

        /// <summary>
        /// Id: ContentAPI URL Template: /content/notifications/feedback
        /// </summary>
        [SerializeField]
        private string _getFeedbackNotificationsSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/add-to-wanted-list
        /// </summary>
        [Header("Settings for EventTrackingAPI")]
        [SerializeField]
        private string _postAddToWantedListSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/build-together
        /// </summary>
        [SerializeField]
        private string _postBuildTogetherSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/crash
        /// </summary>
        [SerializeField]
        private string _postCrashSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/custom-event
        /// </summary>
        [SerializeField]
        private string _postCustomEventSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/exception-log
        /// </summary>
        [SerializeField]
        private string _postExceptionLogSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/feature-usage
        /// </summary>
        [SerializeField]
        private string _postFeatureUsageSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/launch
        /// </summary>
        [SerializeField]
        private string _postLaunchSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/login
        /// </summary>
        [SerializeField]
        private string _postLoginSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/render-image
        /// </summary>
        [SerializeField]
        private string _postRenderImageSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/sculpture
        /// </summary>
        [SerializeField]
        private string _postSculptureSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/track
        /// </summary>
        [SerializeField]
        private string _postTrackedEventSubPath;

        /// <summary>
        /// Id: EventTrackingAPI URL Template: /events/upload-moc
        /// </summary>
        [SerializeField]
        private string _postUploadMocSubPath;

        /// <summary>
        /// Id: GalleryActivitiesAPI URL Template: /gallery/activities
        /// </summary>
        [Header("Settings for GalleryActivitiesAPI")]
        [SerializeField]
        private string _getActivitiesSubPath;

        /// <summary>
        /// Id: GalleryActivitiesAPI URL Template: /gallery/activities/{eventId}/models
        /// </summary>
        [SerializeField]
        private string _getActivityModelsSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/category/{category}
        /// </summary>
        [Header("Settings for GalleryModelAPI")]
        [SerializeField]
        private string _getGalleryModelsSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/{modelId}
        /// </summary>
        [SerializeField]
        private string _getModelDetailsSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/{modelId}/file
        /// </summary>
        [SerializeField]
        private string _getModelFileSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/{modelId}/is-liked
        /// </summary>
        [SerializeField]
        private string _getModelIsLikedSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/is-liked
        /// </summary>
        [SerializeField]
        private string _getModelsAreLikedSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/my-models
        /// </summary>
        [SerializeField]
        private string _getMyGalleryModelsSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/my-liked-models
        /// </summary>
        [SerializeField]
        private string _getMyLikedModelsSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/staffpicks
        /// </summary>
        [SerializeField]
        private string _getStaffPicksGalleryModelsSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/upload
        /// </summary>
        [SerializeField]
        private string _getUploadModelURLResponseSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/{modelId}/view
        /// </summary>
        [SerializeField]
        private string _postModelViewSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/upload
        /// </summary>
        [SerializeField]
        private string _postUploadModelSubPath;

        /// <summary>
        /// Id: GalleryModelAPI URL Template: /gallery/models/{modelId}/is-liked
        /// </summary>
        [SerializeField]
        private string _putModelIsLikedSubPath;

        /// <summary>
        /// Id: ItemInfoAPI URL Template: /info/{itemType}/{itemNumber}/inventory
        /// </summary>
        [Header("Settings for ItemInfoAPI")]
        [SerializeField]
        private string _getInventorySubPath;

        /// <summary>
        /// Id: ItemInfoAPI URL Template: /info/batch/meta
        /// </summary>
        [SerializeField]
        private string _postBatchMetaInfoQuerySubPath;

        /// <summary>
        /// Id: ItemInfoAPI URL Template: /info/batch/pcc-mapping
        /// </summary>
        [SerializeField]
        private string _postBatchPartColorCodeMappingsQuerySubPath;

        /// <summary>
        /// Id: ItemInfoAPI URL Template: /info/batch/similar
        /// </summary>
        [SerializeField]
        private string _postBatchSimilarItemsQuerySubPath;

        /// <summary>
        /// Id: LEGOSetsAPI URL Template: /sets/collection
        /// </summary>
        [Header("Settings for LEGOSetsAPI")]
        [SerializeField]
        private string _getCollectionLEGOSetsSubPath;

        /// <summary>
        /// Id: LEGOSetsAPI URL Template: /sets/categories
        /// </summary>
        [SerializeField]
        private string _getLEGOSetCategoriesSubPath;

        /// <summary>
        /// Id: LEGOSetsAPI URL Template: /sets/{setNumber}/instructions
        /// </summary>
        [SerializeField]
        private string _getLEGOSetInstructionsSubPath;

        /// <summary>
        /// Id: LEGOSetsAPI URL Template: /sets
        /// </summary>
        [SerializeField]
        private string _getLEGOSetsSubPath;

        /// <summary>
        /// Id: LEGOSetsAPI URL Template: /sets/popular
        /// </summary>
        [SerializeField]
        private string _getPopularLEGOSetsSubPath;

        /// <summary>
        /// Id: LEGOSetsAPI URL Template: /sets/wanted
        /// </summary>
        [SerializeField]
        private string _getWantedLEGOSetsSubPath;

        /// <summary>
        /// Id: MyInventoryAPI URL Template: /my-inventory/my-parts
        /// </summary>
        [Header("Settings for MyInventoryAPI")]
        [SerializeField]
        private string _getMyPartsSubPath;

        /// <summary>
        /// Id: PriceGuideAPI URL Template: /price-guide/batch
        /// </summary>
        [Header("Settings for PriceGuideAPI")]
        [SerializeField]
        private string _postBatchPriceGuideQuerySubPath;

        /// <summary>
        /// Id: StatusAPI URL Template: /status
        /// </summary>
        [Header("Settings for StatusAPI")]
        [SerializeField]
        private string _getAPIStatusSubPath;

        /// <summary>
        /// Id: ThirdPartyServicesStatusAPI URL Template: /third-party-services/services-status
        /// </summary>
        [Header("Settings for ThirdPartyServicesStatusAPI")]
        [SerializeField]
        private string _getServicesStatusSubPath;

        /// <summary>
        /// Id: WantedListAPI URL Template: /wanted/upload
        /// </summary>
        [Header("Settings for WantedListAPI")]
        [SerializeField]
        private string _postWantedListUploadSubPath;

        /// <summary>
        /// URL Template: /content/analytics/configuration
        /// </summary>
        public string GetAnalyticsConfigurationUrl
        {
            // All of the address getters below share one rule. They are rebuilt on every read, so
            // a change to BasePath or to a sub path takes effect at the next read. Placeholders
            // such as {key} or {modelId} stay as literal text in the result, and callers must
            // substitute them before sending a request.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getAnalyticsConfigurationSubPath}"; }
        }
        /// <summary>
        /// URL Template: /appdata/static/{key}
        /// </summary>
        public string GetStaticAppDataUrl
        {
            // The result still contains the literal "{key}" placeholder; the caller fills it in.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getStaticAppDataSubPath}"; }
        }
        /// <summary>
        /// URL Template: /authorization/authorization-uri
        /// </summary>
        public string GetAuthorizationUriUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getAuthorizationUriSubPath}"; }
        }
        /// <summary>
        /// URL Template: /authorization/configuration
        /// </summary>
        public string GetLoginConfigurationUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getLoginConfigurationSubPath}"; }
        }
        /// <summary>
        /// URL Template: /authorization/token/anonymous
        /// </summary>
        public string PostCreateAnonymousTokenUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postCreateAnonymousTokenSubPath}"; }
        }
        /// <summary>
        /// URL Template: /authorization/token/login
        /// </summary>
        public string PostCreateLoggedInTokenUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postCreateLoggedInTokenSubPath}"; }
        }
        /// <summary>
        /// URL Template: /authorization/token/refresh
        /// </summary>
        public string PostRefreshTokenUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postRefreshTokenSubPath}"; }
        }
        /// <summary>
        /// URL Template: /client-info/ip-address
        /// </summary>
        public string GetClientIPAddressUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getClientIPAddressSubPath}"; }
        }
        /// <summary>
        /// URL Template: /content/notifications/critical
        /// </summary>
        public string GetCriticalNotificationsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getCriticalNotificationsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /content/external-links
        /// </summary>
        public string GetExternalLinksUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getExternalLinksSubPath}"; }
        }
        /// <summary>
        /// URL Template: /content/featured-items
        /// </summary>
        public string GetFeaturedItemsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getFeaturedItemsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /content/notifications/feedback
        /// </summary>
        public string GetFeedbackNotificationsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getFeedbackNotificationsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/add-to-wanted-list
        /// </summary>
        public string PostAddToWantedListUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postAddToWantedListSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/build-together
        /// </summary>
        public string PostBuildTogetherUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postBuildTogetherSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/crash
        /// </summary>
        public string PostCrashUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postCrashSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/custom-event
        /// </summary>
        public string PostCustomEventUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postCustomEventSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/exception-log
        /// </summary>
        public string PostExceptionLogUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postExceptionLogSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/feature-usage
        /// </summary>
        public string PostFeatureUsageUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postFeatureUsageSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/launch
        /// </summary>
        public string PostLaunchUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postLaunchSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/login
        /// </summary>
        public string PostLoginUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postLoginSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/render-image
        /// </summary>
        public string PostRenderImageUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postRenderImageSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/sculpture
        /// </summary>
        public string PostSculptureUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postSculptureSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/track
        /// </summary>
        public string PostTrackedEventUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postTrackedEventSubPath}"; }
        }
        /// <summary>
        /// URL Template: /events/upload-moc
        /// </summary>
        public string PostUploadMocUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postUploadMocSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/activities
        /// </summary>
        public string GetActivitiesUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getActivitiesSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/activities/{eventId}/models
        /// </summary>
        public string GetActivityModelsUrl
        {
            // The result still contains the literal "{eventId}" placeholder; the caller fills it
            // in.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getActivityModelsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/category/{category}
        /// </summary>
        public string GetGalleryModelsUrl
        {
            // The result still contains the literal "{category}" placeholder; the caller fills it
            // in.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getGalleryModelsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/{modelId}
        /// </summary>
        public string GetModelDetailsUrl
        {
            // The result still contains the literal "{modelId}" placeholder; the caller fills it
            // in.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getModelDetailsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/{modelId}/file
        /// </summary>
        public string GetModelFileUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getModelFileSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/{modelId}/is-liked
        /// </summary>
        public string GetModelIsLikedUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getModelIsLikedSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/is-liked
        /// </summary>
        public string GetModelsAreLikedUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getModelsAreLikedSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/my-models
        /// </summary>
        public string GetMyGalleryModelsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getMyGalleryModelsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/my-liked-models
        /// </summary>
        public string GetMyLikedModelsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getMyLikedModelsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/staffpicks
        /// </summary>
        public string GetStaffPicksGalleryModelsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getStaffPicksGalleryModelsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/upload
        /// </summary>
        public string GetUploadModelURLResponseUrl
        {
            // The same template as PostUploadModelUrl, but it is kept in its own field, so the two
            // can be pointed at different paths.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getUploadModelURLResponseSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/{modelId}/view
        /// </summary>
        public string PostModelViewUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postModelViewSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/upload
        /// </summary>
        public string PostUploadModelUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postUploadModelSubPath}"; }
        }
        /// <summary>
        /// URL Template: /gallery/models/{modelId}/is-liked
        /// </summary>
        public string PutModelIsLikedUrl
        {
            // The same template as GetModelIsLikedUrl, but it is kept in its own field, so the GET
            // and PUT addresses can diverge.
            get { return $"{BasePath}{k_APIVersionPrefix}{_putModelIsLikedSubPath}"; }
        }
        /// <summary>
        /// URL Template: /info/{itemType}/{itemNumber}/inventory
        /// </summary>
        public string GetInventoryUrl
        {
            // Two placeholders, "{itemType}" and "{itemNumber}", remain in the result for the
            // caller to fill in.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getInventorySubPath}"; }
        }
        /// <summary>
        /// URL Template: /info/batch/meta
        /// </summary>
        public string PostBatchMetaInfoQueryUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postBatchMetaInfoQuerySubPath}"; }
        }
        /// <summary>
        /// URL Template: /info/batch/pcc-mapping
        /// </summary>
        public string PostBatchPartColorCodeMappingsQueryUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postBatchPartColorCodeMappingsQuerySubPath}"; }
        }
        /// <summary>
        /// URL Template: /info/batch/similar
        /// </summary>
        public string PostBatchSimilarItemsQueryUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postBatchSimilarItemsQuerySubPath}"; }
        }
        /// <summary>
        /// URL Template: /sets/collection
        /// </summary>
        public string GetCollectionLEGOSetsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getCollectionLEGOSetsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /sets/categories
        /// </summary>
        public string GetLEGOSetCategoriesUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getLEGOSetCategoriesSubPath}"; }
        }
        /// <summary>
        /// URL Template: /sets/{setNumber}/instructions
        /// </summary>
        public string GetLEGOSetInstructionsUrl
        {
            // The result still contains the literal "{setNumber}" placeholder; the caller fills it
            // in.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getLEGOSetInstructionsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /sets
        /// </summary>
        public string GetLEGOSetsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getLEGOSetsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /sets/popular
        /// </summary>
        public string GetPopularLEGOSetsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getPopularLEGOSetsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /sets/wanted
        /// </summary>
        public string GetWantedLEGOSetsUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getWantedLEGOSetsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /my-inventory/my-parts
        /// </summary>
        public string GetMyPartsUrl
        {
            // This is the address MyInventoryAPI requests; changing the sub path changes where
            // GetMyPartsAsync goes.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getMyPartsSubPath}"; }
        }
        /// <summary>
        /// URL Template: /price-guide/batch
        /// </summary>
        public string PostBatchPriceGuideQueryUrl
        {
            // This is the address PriceGuideAPI posts the batch query to.
            get { return $"{BasePath}{k_APIVersionPrefix}{_postBatchPriceGuideQuerySubPath}"; }
        }
        /// <summary>
        /// URL Template: /status
        /// </summary>
        public string GetAPIStatusUrl
        {
            // This is the address StatusAPI requests for the online check.
            get { return $"{BasePath}{k_APIVersionPrefix}{_getAPIStatusSubPath}"; }
        }
        /// <summary>
        /// URL Template: /third-party-services/services-status
        /// </summary>
        public string GetServicesStatusUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_getServicesStatusSubPath}"; }
        }
        /// <summary>
        /// URL Template: /wanted/upload
        /// </summary>
        public string PostWantedListUploadUrl
        {
            get { return $"{BasePath}{k_APIVersionPrefix}{_postWantedListUploadSubPath}"; }
        }

        /// <summary>
        /// Every default below is a full path with the prefix cut off. Substring starts at the
        /// prefix length, 8, and keeps the rest of the string. For example, "/api/v1/status" has
        /// length 14, so Substring(8, 6) gives "status". Each literal must begin with exactly the
        /// value of k_APIVersionPrefix. If it did not, the wrong characters would be cut, and a
        /// literal shorter than 8 characters would throw ArgumentOutOfRangeException. These values
        /// are only defaults, and serialized inspector values replace them after deserialization.
        /// </summary>
        public StudioBFFAPIConfiguration() : base()
        {
                // Setting up initial configuration for API AnalyticsAPI
                _getAnalyticsConfigurationSubPath = "/api/v1/content/analytics/configuration".Substring(k_APIVersionPrefix.Length, "/api/v1/content/analytics/configuration".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API AppDataAPI
                _getStaticAppDataSubPath = "/api/v1/appdata/static/{key}".Substring(k_APIVersionPrefix.Length, "/api/v1/appdata/static/{key}".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API AuthorizationAPI
                _getAuthorizationUriSubPath = "/api/v1/authorization/authorization-uri".Substring(k_APIVersionPrefix.Length, "/api/v1/authorization/authorization-uri".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API AuthorizationAPI
                _getLoginConfigurationSubPath = "/api/v1/authorization/configuration".Substring(k_APIVersionPrefix.Length, "/api/v1/authorization/configuration".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API AuthorizationAPI
                _postCreateAnonymousTokenSubPath = "/api/v1/authorization/token/anonymous".Substring(k_APIVersionPrefix.Length, "/api/v1/authorization/token/anonymous".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API AuthorizationAPI
                _postCreateLoggedInTokenSubPath = "/api/v1/authorization/token/login".Substring(k_APIVersionPrefix.Length, "/api/v1/authorization/token/login".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API AuthorizationAPI
                _postRefreshTokenSubPath = "/api/v1/authorization/token/refresh".Substring(k_APIVersionPrefix.Length, "/api/v1/authorization/token/refresh".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ClientInfoAPI
                _getClientIPAddressSubPath = "/api/v1/client-info/ip-address".Substring(k_APIVersionPrefix.Length, "/api/v1/client-info/ip-address".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ContentAPI
                _getCriticalNotificationsSubPath = "/api/v1/content/notifications/critical".Substring(k_APIVersionPrefix.Length, "/api/v1/content/notifications/critical".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ContentAPI
                _getExternalLinksSubPath = "/api/v1/content/external-links".Substring(k_APIVersionPrefix.Length, "/api/v1/content/external-links".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ContentAPI
                _getFeaturedItemsSubPath = "/api/v1/content/featured-items".Substring(k_APIVersionPrefix.Length, "/api/v1/content/featured-items".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ContentAPI
                _getFeedbackNotificationsSubPath = "/api/v1/content/notifications/feedback".Substring(k_APIVersionPrefix.Length, "/api/v1/content/notifications/feedback".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postAddToWantedListSubPath = "/api/v1/events/add-to-wanted-list".Substring(k_APIVersionPrefix.Length, "/api/v1/events/add-to-wanted-list".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postBuildTogetherSubPath = "/api/v1/events/build-together".Substring(k_APIVersionPrefix.Length, "/api/v1/events/build-together".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postCrashSubPath = "/api/v1/events/crash".Substring(k_APIVersionPrefix.Length, "/api/v1/events/crash".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postCustomEventSubPath = "/api/v1/events/custom-event".Substring(k_APIVersionPrefix.Length, "/api/v1/events/custom-event".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postExceptionLogSubPath = "/api/v1/events/exception-log".Substring(k_APIVersionPrefix.Length, "/api/v1/events/exception-log".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postFeatureUsageSubPath = "/api/v1/events/feature-usage".Substring(k_APIVersionPrefix.Length, "/api/v1/events/feature-usage".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postLaunchSubPath = "/api/v1/events/launch".Substring(k_APIVersionPrefix.Length, "/api/v1/events/launch".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postLoginSubPath = "/api/v1/events/login".Substring(k_APIVersionPrefix.Length, "/api/v1/events/login".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postRenderImageSubPath = "/api/v1/events/render-image".Substring(k_APIVersionPrefix.Length, "/api/v1/events/render-image".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postSculptureSubPath = "/api/v1/events/sculpture".Substring(k_APIVersionPrefix.Length, "/api/v1/events/sculpture".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postTrackedEventSubPath = "/api/v1/events/track".Substring(k_APIVersionPrefix.Length, "/api/v1/events/track".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API EventTrackingAPI
                _postUploadMocSubPath = "/api/v1/events/upload-moc".Substring(k_APIVersionPrefix.Length, "/api/v1/events/upload-moc".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryActivitiesAPI
                _getActivitiesSubPath = "/api/v1/gallery/activities".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/activities".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryActivitiesAPI
                _getActivityModelsSubPath = "/api/v1/gallery/activities/{eventId}/models".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/activities/{eventId}/models".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getGalleryModelsSubPath = "/api/v1/gallery/models/category/{category}".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/category/{category}".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getModelDetailsSubPath = "/api/v1/gallery/models/{modelId}".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/{modelId}".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getModelFileSubPath = "/api/v1/gallery/models/{modelId}/file".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/{modelId}/file".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getModelIsLikedSubPath = "/api/v1/gallery/models/{modelId}/is-liked".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/{modelId}/is-liked".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getModelsAreLikedSubPath = "/api/v1/gallery/models/is-liked".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/is-liked".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getMyGalleryModelsSubPath = "/api/v1/gallery/models/my-models".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/my-models".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getMyLikedModelsSubPath = "/api/v1/gallery/models/my-liked-models".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/my-liked-models".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getStaffPicksGalleryModelsSubPath = "/api/v1/gallery/models/staffpicks".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/staffpicks".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _getUploadModelURLResponseSubPath = "/api/v1/gallery/models/upload".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/upload".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _postModelViewSubPath = "/api/v1/gallery/models/{modelId}/view".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/{modelId}/view".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _postUploadModelSubPath = "/api/v1/gallery/models/upload".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/upload".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API GalleryModelAPI
                _putModelIsLikedSubPath = "/api/v1/gallery/models/{modelId}/is-liked".Substring(k_APIVersionPrefix.Length, "/api/v1/gallery/models/{modelId}/is-liked".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ItemInfoAPI
                _getInventorySubPath = "/api/v1/info/{itemType}/{itemNumber}/inventory".Substring(k_APIVersionPrefix.Length, "/api/v1/info/{itemType}/{itemNumber}/inventory".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ItemInfoAPI
                _postBatchMetaInfoQuerySubPath = "/api/v1/info/batch/meta".Substring(k_APIVersionPrefix.Length, "/api/v1/info/batch/meta".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ItemInfoAPI
                _postBatchPartColorCodeMappingsQuerySubPath = "/api/v1/info/batch/pcc-mapping".Substring(k_APIVersionPrefix.Length, "/api/v1/info/batch/pcc-mapping".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ItemInfoAPI
                _postBatchSimilarItemsQuerySubPath = "/api/v1/info/batch/similar".Substring(k_APIVersionPrefix.Length, "/api/v1/info/batch/similar".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API LEGOSetsAPI
                _getCollectionLEGOSetsSubPath = "/api/v1/sets/collection".Substring(k_APIVersionPrefix.Length, "/api/v1/sets/collection".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API LEGOSetsAPI
                _getLEGOSetCategoriesSubPath = "/api/v1/sets/categories".Substring(k_APIVersionPrefix.Length, "/api/v1/sets/categories".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API LEGOSetsAPI
                _getLEGOSetInstructionsSubPath = "/api/v1/sets/{setNumber}/instructions".Substring(k_APIVersionPrefix.Length, "/api/v1/sets/{setNumber}/instructions".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API LEGOSetsAPI
                _getLEGOSetsSubPath = "/api/v1/sets".Substring(k_APIVersionPrefix.Length, "/api/v1/sets".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API LEGOSetsAPI
                _getPopularLEGOSetsSubPath = "/api/v1/sets/popular".Substring(k_APIVersionPrefix.Length, "/api/v1/sets/popular".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API LEGOSetsAPI
                _getWantedLEGOSetsSubPath = "/api/v1/sets/wanted".Substring(k_APIVersionPrefix.Length, "/api/v1/sets/wanted".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API MyInventoryAPI
                _getMyPartsSubPath = "/api/v1/my-inventory/my-parts".Substring(k_APIVersionPrefix.Length, "/api/v1/my-inventory/my-parts".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API PriceGuideAPI
                _postBatchPriceGuideQuerySubPath = "/api/v1/price-guide/batch".Substring(k_APIVersionPrefix.Length, "/api/v1/price-guide/batch".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API StatusAPI
                _getAPIStatusSubPath = "/api/v1/status".Substring(k_APIVersionPrefix.Length, "/api/v1/status".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API ThirdPartyServicesStatusAPI
                _getServicesStatusSubPath = "/api/v1/third-party-services/services-status".Substring(k_APIVersionPrefix.Length, "/api/v1/third-party-services/services-status".Length - k_APIVersionPrefix.Length);
                // Setting up initial configuration for API WantedListAPI
                _postWantedListUploadSubPath = "/api/v1/wanted/upload".Substring(k_APIVersionPrefix.Length, "/api/v1/wanted/upload".Length - k_APIVersionPrefix.Length);
        }
    }
}
