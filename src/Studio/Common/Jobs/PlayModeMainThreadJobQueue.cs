using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Studio.Common.Jobs
{
    /// <summary>
    /// Main-thread queue of play mode: jobs enqueued from any thread run in the next Update, in
    /// the order they came. A job that throws is logged and the others still run.
    /// </summary>
    public class PlayModeMainThreadJobQueue : MonoBehaviour, IMainThreadJobQueue
    {
        private readonly ConcurrentQueue<Action> _jobs = new ConcurrentQueue<Action>();
        private volatile bool _terminated;

        public void Enqueue(Action job)
        {
            if (job == null || _terminated)
            {
                return;
            }

            _jobs.Enqueue(job);
        }

        /// <summary>
        /// Drops the waiting jobs and accepts no more.
        /// </summary>
        public void Terminate()
        {
            _terminated = true;
            while (_jobs.TryDequeue(out _))
            {
            }
        }

        /// <summary>
        /// Runs the jobs waiting at the start of the frame; jobs they enqueue wait for the next one.
        /// </summary>
        private void Update()
        {
            var count = _jobs.Count;
            for (var i = 0; i < count && !_terminated && _jobs.TryDequeue(out var job); i++)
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

        private void OnDestroy()
        {
            Terminate();
        }
    }
}
