using UnityEngine;

namespace Studio.Common.Path
{
    /// <summary>
    /// A folder under the engine's temporary cache folder.
    /// </summary>
    [CreateAssetMenu(menuName = "Studio/Common/Unity Temporary Cache Path")]
    public class UnityTemporaryCachePath : DynamicPathBase
    {
        [SerializeField]
        private string _relativePath;

        private string _completePath;

        /// <summary>
        /// Cached, and resolved only once per ReInitialize. With an empty relative path it is the
        /// temporary cache folder itself.
        /// </summary>
        public override string Path
        {
            get
            {
                if (_completePath != null)
                {
                    return _completePath;
                }

                _completePath = System.IO.Path.GetFullPath(UnityEngine.Application.temporaryCachePath + "/" + _relativePath);
                return _completePath;
            }
        }

        public override void ReInitialize()
        {
            _completePath = null;
        }
    }
}
