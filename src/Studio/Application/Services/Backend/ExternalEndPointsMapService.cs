/*
 * Loads an optional JSON file that maps original URIs to redirect URIs. Each pair is registered as
 * a host resolver on both the shared default request client and the injected one, and is kept for
 * TryGetRedirectUriString. Initialize completes at most once, and EnsureInitialized lets callers
 * trigger it before a lookup. If the file is missing, nothing is registered and the flag stays
 * false, so a later call checks the file again.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Studio.NorveVik;
using Studio.Common.Client;
using Studio.Common.Path;
using Zenject;

namespace Studio.Application.Services.Backend
{
	public class ExternalEndPointsMapService : IExternalEndPointsMapService, IInitializable
	{
		private readonly string _externalEndPointsMappingFilePath;
		private readonly IFileSystemService _fileSystem;
		private readonly IRequestClient _requestClient;

		private readonly Dictionary<string, string> _endPointsDictionary = new();
		private bool _isInitialized;

		public ExternalEndPointsMapService(IFileSystemService fileSystem, DynamicPathBase externalEndpointsMapFilePath, IRequestClient requestClient)
		{
			_externalEndPointsMappingFilePath = externalEndpointsMapFilePath.Path;
			_fileSystem = fileSystem;
			_requestClient = requestClient;
		}

		public void Initialize()
		{
			if(_isInitialized)
				return;
			if(!_fileSystem.FileExists(_externalEndPointsMappingFilePath))
				return;
			
			var jsonString = _fileSystem.ReadAllText(_externalEndPointsMappingFilePath);
			var mappingInfo = JsonConvert.DeserializeObject<EndPointsMappingInfoJson>(jsonString);

			foreach (var mappingEntry in mappingInfo.EndPoints)
			{
				// Indexer assignment means a repeated OriginalUri keeps the last entry's redirect
				// instead of throwing.
				_endPointsDictionary[mappingEntry.OriginalUri] = mappingEntry.RedirectUri;
				RequestClient.DefaultClient.AddHostResolver(mappingEntry.OriginalUri, mappingEntry.RedirectUri);
				_requestClient.AddHostResolver(mappingEntry.OriginalUri, mappingEntry.RedirectUri);
			}
			_isInitialized = true;
		}

		public void EnsureInitialized()
		{
			Initialize();
		}

		/// <summary>
		/// Matches the exact original string only, and finds nothing before a successful
		/// initialization.
		/// </summary>
		public bool TryGetRedirectUriString(string originalUriString, out string redirectUri)
		{
			return _endPointsDictionary.TryGetValue(originalUriString, out redirectUri);
		}
		
		private class EndPointsMappingInfoJson
		{
			public MappingEntry[] EndPoints { get; set; }
		}

		private class MappingEntry
		{
			public string Description { get; set; }
			public string OriginalUri { get; set; }
			public string RedirectUri { get; set; }
		}
	}
}
