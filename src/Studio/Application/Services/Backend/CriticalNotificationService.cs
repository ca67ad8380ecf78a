/*
 * Fetches critical notifications for the running app from the content API and hides the ones the
 * user has dismissed. LoadCriticalNotificationsAsync builds the request from the app channel,
 * version and OS, and throws on a non-OK status. It then passes each returned item through the
 * dismissal preferences before mapping it to the data model. DismissCriticalNotification writes to
 * the same preferences, so a dismissed id is left out of every later load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Info;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

namespace Studio.Application.Services.Backend
{
    public class CriticalNotificationService : ICriticalNotificationService
    {
        private readonly ICriticalNotificationPreferences _preferences;
        private readonly IContentAPI _contentAPI;
        private readonly IAppVersionService _appVersionService;
        private readonly ISystemInfoService _systemInfoService;

        public CriticalNotificationService(ICriticalNotificationPreferences preferences, IContentAPI contentAPI, IAppVersionService appVersionService, ISystemInfoService systemInfoService)
        {
            _preferences = preferences;
            _contentAPI = contentAPI;
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
        }

        public async UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync(CancellationToken cancellationToken = default)
        {
	        var appTypeDTO = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Stable;
	        var appVersion = _appVersionService.AppVersion.ToString();
	        // Both Windows variants map to one OS value, and any other OSType throws
	        // NotSupportedException before a request is sent. FeaturedItemService logs and returns
	        // an empty list in the same case.
	        var osTypeDTO = _systemInfoService.OSType switch
	        {
		        OSType.Windows32 or OSType.Windows64 => OSTypeDTO.Windows,
		        OSType.macOS => OSTypeDTO.Mac,
		        OSType.Linux => OSTypeDTO.Linux,
		        _ => throw new NotSupportedException("Unsupported OS")
	        };
	        var osVersion = _systemInfoService.OSVersion;
	        
	        var response = await _contentAPI.GetCriticalNotificationsAsync(appTypeDTO, appVersion, osTypeDTO, osVersion, "en", cancellationToken);
			// Any status other than OK throws with the status and error text, so callers must
			// handle StudioWebServiceException. An OK response whose data or Notifications is null
			// or empty yields an empty list.
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				throw new StudioWebServiceException("Failed to load critical notifications.", response.StatusCode, response.ErrorText);
			}

			var result = new List<CriticalNotification>();
			if(response.Data?.Notifications is { Count: > 0 })
				result.AddRange(response.Data.Notifications.Where(Filter).Select(notification => notification.MapToDataModel()));
			
			return result;
        }

        /// <summary>
        /// Runs once per returned DTO against the stored preference, so an id saved by
        /// DismissCriticalNotification stays hidden until that preference changes.
        /// </summary>
        private bool Filter(AppNotificationDTO notification)
        {
            return !_preferences.IsCriticalNotificationDismissed(notification.Id); // filter out dismissed
        }

        public void DismissCriticalNotification(CriticalNotification notification)
        {
	        // A notification with EnableDismiss false is rejected with InvalidOperationException
	        // and nothing is written to preferences.
	        if (!notification.EnableDismiss)
	        {
		        throw new InvalidOperationException($"Notification {notification.Id} does not support dismiss.");
	        }
	        _preferences.SetCriticalNotificationDismissed(notification.Id, true);
        }
    }
}
