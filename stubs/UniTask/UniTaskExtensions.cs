// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: Forget, the
// bridges from System.Threading.Tasks.Task, external cancellation, ContinueWith and
// SuppressCancellationThrow, ToCoroutine.
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>Runs the task on without awaiting it; a fault is reported as unobserved.</summary>
        public static void Forget(this UniTask task)
        {
            var source = task.Source;
            source?.OnCompleted(() =>
            {
                if (source.Status == UniTaskStatus.Faulted)
                {
                    try
                    {
                        source.ThrowIfNotSucceeded();
                    }
                    catch (Exception e)
                    {
                        UniTaskScheduler.PublishUnobservedTaskException(e);
                    }
                }
            });
        }

        public static void Forget<T>(this UniTask<T> task)
        {
            Forget((UniTask)task);
        }

        /// <summary>
        /// Wraps a Task. With useCurrentSynchronizationContext the UniTask completes through the
        /// synchronization context current at the call (if any), so awaiting code resumes there.
        /// </summary>
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true)
        {
            var promise = new Promise();
            ForwardWhenDone(task, useCurrentSynchronizationContext, () =>
            {
                if (task.IsCanceled)
                {
                    promise.TrySetCanceled(CanceledException(task));
                }
                else if (task.IsFaulted)
                {
                    promise.TrySetException(task.Exception.InnerException ?? task.Exception);
                }
                else
                {
                    promise.TrySetResult();
                }
            });
            return new UniTask(promise);
        }

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true)
        {
            var promise = new Promise<T>();
            ForwardWhenDone(task, useCurrentSynchronizationContext, () =>
            {
                if (task.IsCanceled)
                {
                    promise.TrySetCanceled(CanceledException(task));
                }
                else if (task.IsFaulted)
                {
                    promise.TrySetException(task.Exception.InnerException ?? task.Exception);
                }
                else
                {
                    promise.TrySetResult(task.Result);
                }
            });
            return new UniTask<T>(promise);
        }

        private static OperationCanceledException CanceledException(Task task)
        {
            try
            {
                task.GetAwaiter().GetResult();
            }
            catch (OperationCanceledException e)
            {
                return e;
            }
            return new OperationCanceledException();
        }

        private static void ForwardWhenDone(Task task, bool useCurrentSynchronizationContext, Action complete)
        {
            var context = useCurrentSynchronizationContext ? SynchronizationContext.Current : null;
            task.ContinueWith(_ =>
            {
                if (context != null)
                {
                    context.Post(__ => complete(), null);
                }
                else
                {
                    complete();
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// Ends with the task, or canceled as soon as the token is canceled (the task itself runs on).
        /// </summary>
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            var source = task.Source;
            if (!cancellationToken.CanBeCanceled || source == null)
            {
                return task;
            }
            var promise = new Promise();
            LinkCancellation(source, promise, cancellationToken, () => promise.TrySetResult());
            return new UniTask(promise);
        }

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            var source = task.Source;
            if (!cancellationToken.CanBeCanceled || source == null)
            {
                return task;
            }
            var promise = new Promise<T>();
            LinkCancellation(source, promise, cancellationToken, () => promise.TrySetResult(source.GetResult()));
            return new UniTask<T>(promise);
        }

        private static void LinkCancellation(Promise source, Promise promise, CancellationToken cancellationToken, Action onSucceeded)
        {
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            source.OnCompleted(() =>
            {
                registration.Dispose();
                if (source.Status == UniTaskStatus.Succeeded)
                {
                    onSucceeded();
                    return;
                }
                try
                {
                    source.ThrowIfNotSucceeded();
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                }
            });
        }

        /// <summary>Runs the action with the task's result once it has succeeded.</summary>
        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction)
        {
            continuationFunction(await task);
        }

        /// <summary>Awaits the task; true when it was canceled instead of throwing.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        /// <summary>A coroutine that waits a frame at a time until the task has ended, then rethrows its fault.</summary>
        public static IEnumerator ToCoroutine(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            while (!awaiter.IsCompleted)
            {
                yield return null;
            }
            awaiter.GetResult();
        }
    }
}
