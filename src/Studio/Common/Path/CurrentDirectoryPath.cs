/*
 * Returns the process working directory on every read, without caching, so later directory changes
 * show through.
 */
using System;
using UnityEngine;

namespace Studio.Common.Path
{
    [CreateAssetMenu(menuName = "Studio/Common/Current Directory Path")]
    public class CurrentDirectoryPath : DynamicPathBase
    {
        public override string Path => Environment.CurrentDirectory;
    }
}
