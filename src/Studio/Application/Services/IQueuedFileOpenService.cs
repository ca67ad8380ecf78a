/*
 * Queues files to open, each with a setModified flag. It processes the queue on request and can
 * await all files currently queued.
 */
using Cysharp.Threading.Tasks;
using System;

namespace Studio.Application.Services
{
    public interface IQueuedFileOpenService : IDisposable
    {
        void Enqueue(string filePath, bool setModified);
        void StartProcessingQueue();
        UniTask WaitForAllCurrentFilesToBeOpenedAsync();
    }
}
