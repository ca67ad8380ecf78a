/*
 * Lists new-parts update subfolders in sorted order, with a cache that callers can invalidate.
 */
using System.Collections.Generic;

namespace Studio.Application.Configuration.Path
{
    public interface INewPartsUpdatePathList
    {
        bool HasUpdatesDirectory { get; }
        List<string> GetSortedNewPartsSubFolders();
        void InvalidateCache();
    }
}
