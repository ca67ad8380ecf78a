using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Studio.Application.Configuration.Path
{
    /// <summary>
    /// Retrieve a list of New Part update package folders.
    /// </summary>
    public class NewPartsUpdatePathList : INewPartsUpdatePathList, IDisposable
    {
        /// <summary>
        /// Only the most recently constructed instance is held here, and Dispose clears it.
        /// </summary>
        public static NewPartsUpdatePathList Instance { get; private set; }
        
        private List<string> _cachedSortedNewPartsSubFolders;
        private readonly string _newPartsUpdatesDirectory;
        
        public bool HasUpdatesDirectory => Directory.Exists(_newPartsUpdatesDirectory);

        public NewPartsUpdatePathList(StudioPath.NewPartsUpdatesDirectory newPartsUpdatesDirectory)
        {
            _newPartsUpdatesDirectory = newPartsUpdatesDirectory.Path;
            Instance = this;
        }

        /// <summary>
        /// Get the folder list from the folder @ new-parts-update/
        /// </summary>
        /// <returns>folder paths sorted by their integer folder name</returns>
        public List<string> GetSortedNewPartsSubFolders()
        {
            // The sorted list is built once and then returned as the same object until
            // InvalidateCache is called, so callers that change it change the cache too.
            if (_cachedSortedNewPartsSubFolders != null) return _cachedSortedNewPartsSubFolders;
            
            // Creating the folder first means GetDirectories never throws on a fresh install.
            Directory.CreateDirectory(_newPartsUpdatesDirectory);

            var newPartsSubFolders = new List<string>(Directory.GetDirectories(_newPartsUpdatesDirectory));
            
            // Filter and only care about path that the end of subfolder is integer
            newPartsSubFolders.RemoveAll(s => !int.TryParse(System.IO.Path.GetFileName(s), out _));
            
            // Sort by int path, because this integer represent version of the NewParts
            newPartsSubFolders.Sort((a, b) => int.Parse(System.IO.Path.GetFileName(a)) - int.Parse(System.IO.Path.GetFileName(b)));
            
            _cachedSortedNewPartsSubFolders = newPartsSubFolders;
            return _cachedSortedNewPartsSubFolders;
        }
        
        /// <summary>
        /// Call this after packages are added or removed so the next read scans the folder again.
        /// </summary>
        public void InvalidateCache() => _cachedSortedNewPartsSubFolders = null;

        public void Dispose() => Instance = null;
    }
}
