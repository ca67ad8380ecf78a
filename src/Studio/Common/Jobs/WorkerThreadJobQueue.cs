using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Studio.Common.Jobs
{
    /// <summary>
    /// Runs jobs one after another on its own background thread, in the order they came. A job
    /// that throws is logged and the others still run.
    /// </summary>
    public class WorkerThreadJobQueue : IJobQueue<Action>, IDisposable
    {
        private readonly BlockingCollection<Action> _jobs = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public WorkerThreadJobQueue()
        {
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = nameof(WorkerThreadJobQueue)
            };
            _thread.Start();
        }

        public void Enqueue(Action job)
        {
            if (job == null || _jobs.IsAddingCompleted)
            {
                return;
            }

            try
            {
                _jobs.Add(job);
            }
            catch (InvalidOperationException)
            {
                // Terminated meanwhile: the job is dropped like any job enqueued after Terminate.
            }
        }

        /// <summary>
        /// Accepts no more jobs; the thread finishes the waiting ones and ends.
        /// </summary>
        public void Terminate()
        {
            _jobs.CompleteAdding();
        }

        public void Dispose()
        {
            Terminate();
        }

        private void Run()
        {
            foreach (var job in _jobs.GetConsumingEnumerable())
            {
                try
                {
                    job();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
