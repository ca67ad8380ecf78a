/*
 * Path asset whose Path is the FullPath text exactly as entered, with no resolving, caching or
 * slash fixing.
 */
using UnityEngine;

namespace Studio.Common.Path
{
    [CreateAssetMenu(menuName = "Studio/Common/Absolute Path")]
    public class AbsolutePath : DynamicPathBase
    {
        [Tooltip("Absolute path on a disk, or in a URL format.")]
        public string FullPath;

        public override string Path => FullPath;
    }
}
