// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the awaitable
// UniTask and UniTask<T> structs (`async UniTask` methods, completed tasks, awaiting).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        // null: completed successfully.
        internal readonly Promise Source;

        internal UniTask(Promise source)
        {
            Source = source;
        }

        public static readonly UniTask CompletedTask = new UniTask();

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }

        public static UniTask<T> FromResult<T>(T value)
        {
            return new UniTask<T>(value);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise _source;

            internal Awaiter(UniTask task)
            {
                _source = task.Source;
            }

            public bool IsCompleted => _source == null || _source.IsCompleted;

            public void GetResult()
            {
                if (_source == null)
                {
                    return;
                }
                // An unfinished task blocks the calling thread here until it completes. UniTask
                // throws InvalidOperationException instead, because it only supports getting a
                // result through await.
                _source.Wait();
                _source.ThrowIfNotSucceeded();
            }

            public void OnCompleted(Action continuation)
            {
                if (_source == null)
                {
                    continuation();
                    return;
                }
                _source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        // null: completed successfully with _result.
        internal readonly Promise<T> Source;
        private readonly T _result;

        internal UniTask(Promise<T> source)
        {
            Source = source;
            _result = default;
        }

        internal UniTask(T result)
        {
            Source = null;
            _result = result;
        }

        public UniTaskStatus Status => Source?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }

        public static implicit operator UniTask(UniTask<T> task)
        {
            return new UniTask(task.Source);
        }

        public Task<T> AsTask()
        {
            var source = Source;
            if (source == null)
            {
                return Task.FromResult(_result);
            }
            var tcs = new TaskCompletionSource<T>();
            source.OnCompleted(() =>
            {
                try
                {
                    tcs.TrySetResult(source.GetResult());
                }
                catch (OperationCanceledException e)
                {
                    tcs.TrySetCanceled(e.CancellationToken);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            });
            return tcs.Task;
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise<T> _source;
            private readonly T _result;

            internal Awaiter(UniTask<T> task)
            {
                _source = task.Source;
                _result = task._result;
            }

            public bool IsCompleted => _source == null || _source.IsCompleted;

            public T GetResult()
            {
                if (_source == null)
                {
                    return _result;
                }
                // Like the non-generic awaiter, this blocks until the source completes, where
                // UniTask would throw for a task that has not yet completed.
                _source.Wait();
                return _source.GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                if (_source == null)
                {
                    continuation();
                    return;
                }
                _source.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }
}
