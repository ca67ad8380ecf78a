/*
 * Reads an endpoint-mapping JSON file at startup and registers each OriginalUri to RedirectUri
 * pair as a host resolver on both the NorveVik default request client and the injected request
 * client. The same pairs go into a dictionary that TryGetRedirectUriString reads. If the file does
 * not exist, nothing is registered and every lookup returns false.
 */
using Studio.Common.Path;
using Studio.Application.Services;
using System.Collections.Generic;
using UnityEngine;
using System;
using Studio.Application.Services.Backend;

namespace Script.Services
{
    /// <summary>
    /// Parsed with Unity's JsonUtility, which fills public fields whose names match the JSON keys,
    /// so these field names must stay in step with the file.
    /// </summary>
    [Serializable]
    class EndPointsMappingInfoJson
    {
        public MappingEntry[] EndPoints;
    }

    [Serializable]
    class MappingEntry
    {
        public string Description;

        public string OriginalUri;

        public string RedirectUri;
    }

    public class ExternalEndPointsMapService : IExternalEndPointsMapService, Zenject.IInitializable
    {
        /// <summary>
        /// Resolved once in the constructor from the injected dynamic path.
        /// </summary>
        string _externalEndPointsMappingFilePath;

        IFileSystemService _fileSystem;

        Studio.Common.Client.IRequestClient _requestClient;

        Dictionary<string, string> _endPointsDictionary = new Dictionary<string, string>();

        public ExternalEndPointsMapService(IFileSystemService fileSystem,
            DynamicPathBase externalEndpointsMapFilePath,
            Studio.Common.Client.IRequestClient requestClient)
        {
            _externalEndPointsMappingFilePath = externalEndpointsMapFilePath.Path;

            _fileSystem = fileSystem;
            _requestClient = requestClient;

        }

        public void Initialize()
        {
            // A missing mapping file is a normal case: requests then go to their original hosts.
            if(!_fileSystem.FileExists(_externalEndPointsMappingFilePath))
            {
                return;
            }

            var fileJsonString = _fileSystem.ReadAllText(_externalEndPointsMappingFilePath);

            var endPointsMappingInfoJson = JsonUtility.FromJson<EndPointsMappingInfoJson>(fileJsonString);
            foreach (var item in endPointsMappingInfoJson.EndPoints)
            {
                // Indexer assignment means a repeated OriginalUri replaces the earlier entry in
                // the dictionary instead of throwing.
                _endPointsDictionary[item.OriginalUri] = item.RedirectUri;

                Studio.NorveVik.RequestClient.DefaultClient.AddHostResolver(item.OriginalUri, item.RedirectUri);
                _requestClient.AddHostResolver(item.OriginalUri, item.RedirectUri);
            }
        }

        public bool TryGetRedirectUriString(string originalUriString, out string redirectUri)
        {
            // An exact key match with the default string comparer, so case and trailing slashes
            // must match the file entry.
            return _endPointsDictionary.TryGetValue(originalUriString, out redirectUri);
        }
    }
}
