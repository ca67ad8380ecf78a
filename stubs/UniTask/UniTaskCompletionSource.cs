// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: completion sources
// whose Task any number of callers can await. The first TrySet* wins; awaiting continuations run on
// the thread that calls it.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly Promise _promise = new Promise();

        public UniTask Task => new UniTask(_promise);

        public bool TrySetResult()
        {
            return _promise.TrySetResult();
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return _promise.TrySetCanceled(cancellationToken);
        }

        public bool TrySetException(Exception exception)
        {
            return _promise.TrySetException(exception);
        }
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly Promise<T> _promise = new Promise<T>();

        public UniTask<T> Task => new UniTask<T>(_promise);

        public bool TrySetResult(T result)
        {
            return _promise.TrySetResult(result);
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return _promise.TrySetCanceled(cancellationToken);
        }

        public bool TrySetException(Exception exception)
        {
            return _promise.TrySetException(exception);
        }
    }
}
