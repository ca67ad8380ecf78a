using System.IO;
using Studio.Common.Jobs;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Threaded Queue for reading connectivity and collider files.
    /// </summary>
    public class PhysicsFileReaderQueue : ProcessWorkQueue<string, PhysicsFile>
    {
        private readonly PhysicsFileReader _fileReader;
        private readonly IPhysicsDatabaseSettings _settings;

        public PhysicsFileReaderQueue(IMainThreadJobQueue syncJobQueue, AsyncJobQueueFactory asyncJobQueueFactory,
            PhysicsFileReader fileReader, IPhysicsDatabaseSettings settings) : base(syncJobQueue, asyncJobQueueFactory)
        {
            _fileReader = fileReader;
            _settings = settings;
        }

        /// <summary>
        /// Deserialized the file by using the specified reader.
        /// </summary>
        /// <param name="path">Path to the file, make sure to provide full path.</param>
        /// <param name="asyncOnComplete">Async Completion Callback</param>
        /// <param name="syncOnComplete">Sync completion callback</param>
        public void DeserializeFile(string path, System.Action<PhysicsFile> asyncOnComplete = null,
            System.Action<PhysicsFile> syncOnComplete = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var jobName = Path.GetFileName(path);
            // The job is named by the file name without directory only, so two paths ending in the
            // same name share that name.
            QueueWork(jobName, path, asyncOnComplete, syncOnComplete, true);
        }

        protected override PhysicsFile DoWork(ProcessData readerData)
        {
            // Returns null on failure; callers see this as a file that could not be read.
            var path = readerData.CustomData as string;
            if (path == null)
            {
                Debug.LogError($"Custom data {readerData.CustomData} in PhysicsFileReaderQueue is not a string.");
                return null;
            }

            // Note for read only database, no need to allocate the file as stream, but we cannot assume that this
            // read is readonly.
            var stream = _settings.FileSystem.OpenFile(path);
            try
            {
                // Non-seekable streams are copied into memory first, because the readers compare
                // Position with Length to find the end of data.
                if (!stream.CanSeek)
                {
                    var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    stream.Dispose();
                    ms.Position = 0;
                    stream = ms;
                }

                _fileReader.TryReadFile(stream, path, out var physicsFile);
                return physicsFile;
            }
            finally
            {
                // Disposes whichever stream is current at the end, which is the memory copy when
                // one was made.
                stream.Dispose();
            }
        }
    }
}
