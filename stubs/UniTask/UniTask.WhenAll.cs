// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: UniTask.WhenAll
// over arrays and sequences. It ends when every task has ended, with the first fault or cancellation
// among them, or with their results in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var sources = tasks.Where(t => t.Source != null).Select(t => t.Source).ToArray();
            var promise = new Promise();
            WhenAllCore(sources, promise, () => promise.TrySetResult());
            return new UniTask(promise);
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            return WhenAll(tasks.ToArray());
        }

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks)
        {
            var promise = new Promise<T[]>();
            var sources = tasks.Where(t => t.Source != null).Select(t => (Promise)t.Source).ToArray();
            WhenAllCore(sources, promise, () =>
            {
                var results = new T[tasks.Length];
                for (var i = 0; i < tasks.Length; i++)
                {
                    results[i] = tasks[i].GetAwaiter().GetResult();
                }
                promise.TrySetResult(results);
            });
            return new UniTask<T[]>(promise);
        }

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks)
        {
            return WhenAll(tasks.ToArray());
        }

        private static void WhenAllCore(Promise[] sources, Promise promise, Action onAllSucceeded)
        {
            var remaining = sources.Length + 1;
            void OneDone()
            {
                if (Interlocked.Decrement(ref remaining) != 0)
                {
                    return;
                }
                // Here the result waits until every task has ended and then takes the first fault
                // or cancellation in array order. UniTask's WhenAll instead faults as soon as any
                // task faults, without waiting for the rest.
                foreach (var source in sources)
                {
                    if (source.Status != UniTaskStatus.Succeeded)
                    {
                        try
                        {
                            source.ThrowIfNotSucceeded();
                        }
                        catch (Exception e)
                        {
                            promise.TrySetException(e);
                        }
                        return;
                    }
                }
                onAllSucceeded();
            }
            foreach (var source in sources)
            {
                source.OnCompleted(OneDone);
            }
            OneDone();
        }
    }
}
