/*
 * Fetches featured items for the current app channel, version and OS from the content API and maps
 * them to data-model objects. Its own checks for an unsupported OS, cancellation after the request
 * and a non-OK status log where relevant and return an empty array instead of throwing.
 * FeaturedItemServiceSettings is a small serializable holder for a data file path with a default
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Info;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;

namespace Studio.Application.Services.Backend
{
	[Serializable]
	public class FeaturedItemServiceSettings
	{
		public string FeaturedItemDataFilePath
		{
			get => _featuredItemDataFilePath;
			set => _featuredItemDataFilePath = value;
		}
		/// <summary>
		/// Unity serializes the private field, and the property only exposes it; the initializer
		/// supplies the default path.
		/// </summary>
		[SerializeField]
		private string _featuredItemDataFilePath = "/Featured/FeaturedItems.json";
	}
	public class FeaturedItemService : IFeaturedItemService
    {
        private readonly IContentAPI _contentAPI;
        private readonly IAppVersionService _appVersionService;
        private readonly ISystemInfoService _systemInfoService;
        public FeaturedItemService(IContentAPI contentAPI, IAppVersionService appVersionService, ISystemInfoService systemInfoService)
        {
	        _contentAPI = contentAPI;
	        _appVersionService = appVersionService;
	        _systemInfoService = systemInfoService;
        }

        public async UniTask<IReadOnlyList<FeaturedItem>> GetItemsAsync(CancellationToken cancellationToken)
        {
	        var appTypeDTO = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Stable;
	        var appVersion = _appVersionService.AppVersion.ToString();
	        // An unknown OS type becomes null instead of throwing, so the check below can log it
	        // and return an empty array before any request.
	        var osTypeDTO = _systemInfoService.OSType switch
	        {
		        OSType.Windows32 or OSType.Windows64 => OSTypeDTO.Windows,
		        OSType.macOS => OSTypeDTO.Mac,
		        OSType.Linux => OSTypeDTO.Linux,
		        _ => null as OSTypeDTO?
	        };
	        if (!osTypeDTO.HasValue)
	        {
		        Debug.LogException(new NotSupportedException("Unsupported OS"));
		        return Array.Empty<FeaturedItem>();
	        }
	        var osVersion = _systemInfoService.OSVersion;

	        var response = await _contentAPI.GetFeaturedItemsAsync(appTypeDTO, appVersion, osTypeDTO.Value, osVersion, "en", cancellationToken);
	        // Checked after the await, so a token cancelled during the request returns an empty
	        // array instead of processing the response.
	        if (cancellationToken.IsCancellationRequested)
		        return Array.Empty<FeaturedItem>();
			
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				Debug.LogException(new StudioWebServiceException("Failed to load featured items.", response.StatusCode, response.ErrorText));
				return Array.Empty<FeaturedItem>();
			}

			var result = new List<FeaturedItem>();
			// An OK response with missing or empty FeaturedItems yields an empty list. Otherwise
			// the items keep the response's order, each mapped by MapToDataModel.
			if(response.Data?.FeaturedItems is { Count: > 0 })
				result.AddRange(response.Data.FeaturedItems.Select(featuredItem => featuredItem.MapToDataModel()));
			
			return result;
        }
    }
}
