using System.Collections.Generic;
using Studio.Connectivity;

namespace Studio.Application.Services
{
    public interface IBrickConnectivityService
    {
        /// <summary>
        /// Updates the part's cached connectivity by calling UpdateConnectivity if the value of connectivityCacheValid is false.
        /// Connectivity is read-only.
        /// </summary>
        void UpdateCachedConnectivityIfNeeded(global::LDrawPart part);
        
        /// <summary>
        /// These lists are IReadOnlyList, so callers cannot add or remove connectivity through
        /// them. UpdateCachedConnectivityIfNeeded refreshes the cache.
        /// </summary>
        IReadOnlyList<IConnectivity> GetConnectivityList(global::LDrawPart part);
        
        IReadOnlyList<MatrixItem> GetStudMatrixItemList(global::LDrawPart part);
        
        IReadOnlyList<MatrixItem> GetAntiStudMatrixItemList(global::LDrawPart part);
    }
}
