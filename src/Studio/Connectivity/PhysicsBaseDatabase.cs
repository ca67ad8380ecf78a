/*
 * Caches parsed physics files by model id and exposes each file's item list through the subclass's
 * GetListFromFile. Files arrive in one of two ways: one at a time through PhysicsFileReaderQueue,
 * stored when the queue reports completion, or all at once from a prepared dictionary that
 * replaces the cache. A lookup made before a load completes finds no file.
 */
using System.Collections.Generic;
using System.IO;

namespace Studio.Connectivity
{
    public abstract class PhysicsBaseDatabase<TBase, TFile> where TBase : IPhysics where TFile : PhysicsFile
    {
        private readonly Dictionary<string, TFile> _loadedPhysicsBaseMap = new Dictionary<string, TFile>();
        private readonly PhysicsFileReaderQueue _fileReaderQueue;

        protected abstract List<TBase> GetListFromFile(TFile file);

        protected PhysicsBaseDatabase(PhysicsFileReaderQueue readerQueue)
        {
            _fileReaderQueue = readerQueue;
        }

        public virtual void LoadPhysicsForModel(string filePath, string overrideId = null,
            System.Action<List<TBase>> onComplete = null)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var id = overrideId;
            if (string.IsNullOrEmpty(id))
            {
                // With no override, the id is the file name without extension; for example,
                // "parts/3001.conn" gives "3001".
                id = Path.GetFileNameWithoutExtension(filePath);
            }

            // The id can still be empty when the path ends in a separator or names only an
            // extension.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            // Cannot sync this because file reading will take too long.
            _fileReaderQueue.DeserializeFile(filePath, null, file =>
            {
                // This lambda is the sync completion callback; a failed read or a file of another
                // type reports null and leaves the cache unchanged.
                var physicsBase = file as TFile;
                if (physicsBase == null)
                {
                    onComplete?.Invoke(null);
                    return;
                }

                // Replaces any file already stored under the same id.
                _loadedPhysicsBaseMap[id] = physicsBase;
                onComplete?.Invoke(GetListFromFile(physicsBase));
            });
        }

        public virtual void LoadPhysicsForModel(Dictionary<string, TFile> modelIdToPhysicsFileDic)
        {
            // The cache is cleared before the null check, so passing null or an empty dictionary
            // empties it.
            _loadedPhysicsBaseMap.Clear();

            if (modelIdToPhysicsFileDic == null || modelIdToPhysicsFileDic.Count == 0)
            {
                return;
            }

            foreach (var file in modelIdToPhysicsFileDic)
            {
                // Add cannot meet a duplicate here, because the map was just cleared and the
                // source keys are unique.
                _loadedPhysicsBaseMap.Add(file.Key, file.Value);
            }
        }

        public virtual List<TBase> GetPhysicsListForModel(string modelId)
        {
            // If physics is not loaded yet, GetPhysics will be null.
            _loadedPhysicsBaseMap.TryGetValue(modelId, out var file);
            // A missing id leaves file null, and both shown subclasses then return null; a null
            // modelId makes TryGetValue throw.
            return GetListFromFile(file);
        }

        public virtual void Clear()
        {
            _loadedPhysicsBaseMap.Clear();
        }
    }
}
