/*
 * Path asset for a folder under the user's local application data directory. The first Path read
 * joins that folder with _relativePath, normalizes it through GetFullPath and caches it;
 * ReInitialize, also run from the base OnValidate, drops the cache.
 */
using System;
using UnityEngine;

namespace Studio.Common.Path
{
    [CreateAssetMenu(menuName = "Studio/Common/Cached Application Data Directory Path")]
    public class CachedApplicationDataDirectoryPath : DynamicPathBase
    {
        [SerializeField] 
        private string _relativePath;
        
        private string _completePath;

        public override string Path
        {
            get
            {
                if (_completePath != null)
                {
                    return _completePath;
                }

                _completePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + _relativePath;
                _completePath = System.IO.Path.GetFullPath(_completePath);
                return _completePath;
            }
        }

        public override void ReInitialize()
        {
            _completePath = null;
        }
    }
}
