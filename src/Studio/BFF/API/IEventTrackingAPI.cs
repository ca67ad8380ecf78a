using Cysharp.Threading.Tasks;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;

#nullable enable

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to cover EventTracking features
    /// </summary>
    public interface IEventTrackingAPI
    {
        /// <summary>
        /// Logs a WantedList event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackAddToWantedListRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostAddToWantedListAsync(TrackAddToWantedListRequestDTO? trackAddToWantedListRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs a BuildTogether event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackBuildTogetherRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostBuildTogetherAsync(TrackBuildTogetherRequestDTO? trackBuildTogetherRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs an application Crash event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackCrashRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostCrashAsync(TrackCrashRequestDTO? trackCrashRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs a Custom event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackCustomRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostCustomEventAsync(TrackCustomRequestDTO? trackCustomRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs an Check and Fix event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackExceptionRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostExceptionLogAsync(TrackExceptionRequestDTO? trackExceptionRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Track which feature the user is using (e.g.: WantedMaker, Building Tools, etc.)
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackFeatureUsageRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostFeatureUsageAsync(TrackFeatureUsageRequestDTO? trackFeatureUsageRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs a Launch event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackLaunchRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostLaunchAsync(TrackLaunchRequestDTO? trackLaunchRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs a Login event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackLoginRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostLoginAsync(TrackLoginRequestDTO? trackLoginRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs an RenderImage event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackRenderImageRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostRenderImageAsync(TrackRenderImageRequestDTO? trackRenderImageRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs a Sculpture (Virtual Building) event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackSculptureRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostSculptureAsync(TrackSculptureRequestDTO? trackSculptureRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// This endpoint is supposed to be used for internal google analytics
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackGenericEventRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostTrackedEventAsync(TrackGenericEventRequestDTO? trackGenericEventRequestDTO = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Logs an upload MOC event to Azure Application Insights
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="trackUploadMocRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse</returns>
        UniTask<APIResponse<object>> PostUploadMocAsync(TrackUploadMocRequestDTO? trackUploadMocRequestDTO = null, CancellationToken cancellationToken = default);
    }
}
