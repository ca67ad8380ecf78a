using System;
using System.Collections.Generic;
using Studio.Common.Jobs;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Runs DoWork for queued jobs on the asynchronous job queue. Each job reports its result to
    /// an optional callback on that queue's thread, then to an optional callback on the main
    /// thread.
    /// </summary>
    public abstract class ProcessWorkQueue<TData, TResult>
    {
        private class PendingJob
        {
            public ProcessData Data;
            public Action<TResult> AsyncOnComplete;
            public Action<TResult> SyncOnComplete;
        }

        private readonly IMainThreadJobQueue _syncJobQueue;
        private readonly IJobQueue<Action> _asyncJobQueue;

        /// <summary>
        /// Jobs queued with shareSameNameJob and not yet done, by name.
        /// </summary>
        private readonly Dictionary<string, PendingJob> _pendingJobsByName = new Dictionary<string, PendingJob>();
        private readonly object _syncRoot = new object();

        protected ProcessWorkQueue(IMainThreadJobQueue syncJobQueue, AsyncJobQueueFactory asyncJobQueueFactory)
        {
            _syncJobQueue = syncJobQueue;
            _asyncJobQueue = asyncJobQueueFactory.Create();
        }

        /// <summary>
        /// Does the work for one job; runs on the asynchronous job queue.
        /// </summary>
        protected abstract TResult DoWork(ProcessData processData);

        /// <summary>
        /// Queues a job. With shareSameNameJob, a job whose name is already queued and not done is
        /// not run again: the callbacks are added to that job and get its result.
        /// </summary>
        protected void QueueWork(string jobName, TData customData, Action<TResult> asyncOnComplete,
            Action<TResult> syncOnComplete, bool shareSameNameJob)
        {
            PendingJob job;
            lock (_syncRoot)
            {
                if (shareSameNameJob && jobName != null && _pendingJobsByName.TryGetValue(jobName, out var queuedJob))
                {
                    queuedJob.AsyncOnComplete += asyncOnComplete;
                    queuedJob.SyncOnComplete += syncOnComplete;
                    return;
                }

                job = new PendingJob
                {
                    Data = new ProcessData(jobName, customData),
                    AsyncOnComplete = asyncOnComplete,
                    SyncOnComplete = syncOnComplete
                };

                if (shareSameNameJob && jobName != null)
                {
                    _pendingJobsByName[jobName] = job;
                }
            }

            _asyncJobQueue.Enqueue(() => Run(job));
        }

        private void Run(PendingJob job)
        {
            TResult result = default;
            try
            {
                result = DoWork(job.Data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Action<TResult> asyncOnComplete;
            Action<TResult> syncOnComplete;
            lock (_syncRoot)
            {
                // Once done, the job takes no more callbacks: a later request for the same name
                // runs the work again.
                if (job.Data.JobName != null && _pendingJobsByName.TryGetValue(job.Data.JobName, out var pendingJob) && pendingJob == job)
                {
                    _pendingJobsByName.Remove(job.Data.JobName);
                }

                asyncOnComplete = job.AsyncOnComplete;
                syncOnComplete = job.SyncOnComplete;
            }

            try
            {
                asyncOnComplete?.Invoke(result);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (syncOnComplete != null)
            {
                _syncJobQueue.Enqueue(() => syncOnComplete(result));
            }
        }
    }
}
