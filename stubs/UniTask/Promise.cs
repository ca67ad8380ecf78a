// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the completion
// source behind every UniTask. Continuations run on the thread that completes it (as UniTask does),
// or at once when the source is already complete.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    internal class Promise
    {
        private readonly object _gate = new object();
        private List<Action> _continuations;
        private ExceptionDispatchInfo _exception;
        private volatile UniTaskStatus _status;

        public UniTaskStatus Status => _status;

        public bool IsCompleted => _status != UniTaskStatus.Pending;

        public bool TrySetCanceled(CancellationToken cancellationToken)
        {
            return TryComplete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException(cancellationToken)), null);
        }

        public bool TrySetCanceled(OperationCanceledException exception)
        {
            return TryComplete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(exception), null);
        }

        public bool TrySetException(Exception exception)
        {
            if (exception is OperationCanceledException canceled)
            {
                return TrySetCanceled(canceled);
            }
            return TryComplete(UniTaskStatus.Faulted, ExceptionDispatchInfo.Capture(exception), null);
        }

        protected bool TryComplete(UniTaskStatus status, ExceptionDispatchInfo exception, Action storeResult)
        {
            List<Action> continuations;
            lock (_gate)
            {
                if (_status != UniTaskStatus.Pending)
                {
                    return false;
                }
                storeResult?.Invoke();
                _exception = exception;
                _status = status;
                continuations = _continuations;
                _continuations = null;
            }
            if (continuations != null)
            {
                foreach (var continuation in continuations)
                {
                    continuation();
                }
            }
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            lock (_gate)
            {
                // Any number of continuations can wait on one source. A UniTask here can therefore
                // be awaited more than once, whereas UniTask throws when a second continuation is
                // registered on the same task.
                if (_status == UniTaskStatus.Pending)
                {
                    (_continuations ??= new List<Action>()).Add(continuation);
                    return;
                }
            }
            continuation();
        }

        /// <summary>Throws the fault or cancellation the source ended with.</summary>
        public void ThrowIfNotSucceeded()
        {
            switch (_status)
            {
                case UniTaskStatus.Succeeded:
                    return;
                case UniTaskStatus.Pending:
                    throw new InvalidOperationException("The UniTask has not completed yet.");
                default:
                    _exception.Throw();
                    return;
            }
        }

        /// <summary>Blocks the calling thread until the source completes.</summary>
        public void Wait()
        {
            if (IsCompleted)
            {
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                OnCompleted(done.Set);
                done.Wait();
            }
        }

        public bool TrySetResult()
        {
            return TryComplete(UniTaskStatus.Succeeded, null, null);
        }
    }

    internal sealed class Promise<T> : Promise
    {
        private T _result;

        public bool TrySetResult(T result)
        {
            return TryComplete(UniTaskStatus.Succeeded, null, () => _result = result);
        }

        public T GetResult()
        {
            ThrowIfNotSucceeded();
            return _result;
        }
    }
}
