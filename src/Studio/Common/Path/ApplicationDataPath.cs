/*
 * Resolves an application data folder once and caches it. On a Windows player it is _relativePath
 * taken from the streaming-assets path asset; elsewhere it is the current-directory asset's path.
 * Either way, GetFullPath makes it absolute and collapses "..". ReInitialize clears the cache and
 * resets both referenced assets.
 */
using System.IO;
using UnityEngine;

namespace Studio.Common.Path
{
    [CreateAssetMenu(menuName = "Studio/Common/Application Data Path")]
    public class ApplicationDataPath : DynamicPathBase
    {
        [SerializeField]
        private string _relativePath = "../..";
        [SerializeField] 
        private string _editorRelativePath = "DataForRelease";
        
        [SerializeField]
        private DynamicPathBase _streamingAssetsPath;
        [SerializeField]
        private DynamicPathBase _currentDirectoryPath;

        private string _completePath;
        
        public override string Path
        {
            get
            {
                if (_completePath != null)
                {
                    return _completePath;
                }

                var streamingAssetsPath = _streamingAssetsPath ? _streamingAssetsPath.Path : string.Empty;
                var currentDirectoryPath = _currentDirectoryPath ? _currentDirectoryPath.Path : string.Empty;

                // With the default "../..", a streaming-assets path of
                // C:/Game/App_Data/StreamingAssets resolves to C:\Game. GetFullPath throws on an
                // empty string, so on other platforms the current-directory asset must be assigned
                // and return a path.
                _completePath = UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ? $"{streamingAssetsPath}/{_relativePath}" : currentDirectoryPath ?? string.Empty;
                _completePath = System.IO.Path.GetFullPath(_completePath);
                return _completePath;
            }
        }

        /// <summary>
        /// Called from the base OnValidate as well, so the next Path read rebuilds from the current
        /// inspector values and the referenced assets' fresh paths.
        /// </summary>
        public override void ReInitialize()
        {
            _completePath = null;
            if (_streamingAssetsPath)
            {
                _streamingAssetsPath.ReInitialize();
            }

            if (_currentDirectoryPath)
            {
                _currentDirectoryPath.ReInitialize();
            }
        }
    }
}
