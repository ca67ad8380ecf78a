/*
 * Asynchronous auto-reset event for UniTask. WaitAsync completes at once and consumes the signal
 * if one is stored, or else queues a completion source. Set releases the oldest queued waiter, or
 * with none queued stores a signal. Every state change happens under a lock on the queue.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

namespace Studio.Common.Client.Default
{
    public class UniTaskAsyncAutoResetEvent
    {
        private readonly Queue<UniTaskCompletionSource<bool>> _taskQueue = new Queue<UniTaskCompletionSource<bool>>();

        /// <summary>
        /// Holds at most one signal, so repeated Set calls with no waiters collapse into one.
        /// </summary>
        private bool _signaled;

        private static readonly UniTask s_Completed = UniTask.FromResult(true);

        public UniTask WaitAsync()
        {
            lock (_taskQueue)
            {
                if (_signaled)
                {
                    _signaled = false;
                    return s_Completed;
                }

                var completionSource = new UniTaskCompletionSource<bool>();
                _taskQueue.Enqueue(completionSource);
                return completionSource.Task;
            }
        }

        public void Set()
        {
            UniTaskCompletionSource<bool> toRelease = null;

            lock (_taskQueue)
            {
                if (_taskQueue.Count > 0)
                    toRelease = _taskQueue.Dequeue();
                else if (!_signaled)
                    _signaled = true;
            }

            // Completed after leaving the lock, so a continuation that runs synchronously does not
            // run while the lock is held.
            toRelease?.TrySetResult(true);
        }
    }
}
