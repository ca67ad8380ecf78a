/*
 * An async auto-reset event. WaitAsync either consumes a stored signal and completes at once or
 * queues a completion source. Set releases the oldest queued waiter, or stores one signal when
 * nobody waits. The queue also serves as the lock guarding both itself and the flag.
 */
using System.Collections.Generic;

namespace Cysharp.Threading.Tasks
{
    // UniTask use single UniTask queue by lock.

    public class UniTaskAsyncAutoResetEvent
    {
        private static readonly UniTask s_Completed = UniTask.FromResult(true);

        private readonly Queue<UniTaskCompletionSource<bool>> _taskQueue = new Queue<UniTaskCompletionSource<bool>>();

        /// <summary>
        /// Holds at most one pending signal, so repeated Set calls with no waiters don't
        /// accumulate.
        /// </summary>
        private bool _signaled;

        public UniTask WaitAsync()
        {
            lock (_taskQueue)
            {
                if (_signaled)
                {
                    _signaled = false;
                    return s_Completed;
                }

                var item = new UniTaskCompletionSource<bool>();
                _taskQueue.Enqueue(item);
                return item.Task;
            }
        }

        public void Set()
        {
            UniTaskCompletionSource<bool> toRelease = null;
            lock (_taskQueue)
            {
                if (_taskQueue.Count > 0)
                    toRelease = _taskQueue.Dequeue();
                else if (!_signaled) _signaled = true;
            }

            // The waiter is completed after the lock is released, so a continuation that runs
            // synchronously doesn't execute while the lock is held.
            toRelease?.TrySetResult(true);
        }
    }
}
