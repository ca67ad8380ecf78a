/*
 * Extension methods that await a UniTask and copy its outcome onto a UniTaskCompletionSource: the
 * result, a cancellation or an exception. They are async void, so a call returns at the first
 * await and cannot itself be awaited. Every exception from the task is routed into the source.
 */
using Cysharp.Threading.Tasks;

namespace Studio.Application.Utility
{
    public static class UniTaskUtility
    {
        public static async void AttachToCompletionSource<T>(this UniTask<T> task,
            UniTaskCompletionSource<T> completionSource)
        {
            try
            {
                var result = await task;
                // The Try methods leave an already completed source unchanged instead of throwing.
                completionSource.TrySetResult(result);
            }
            catch (System.OperationCanceledException operationCanceledException)
            {
                // This catch comes before the general one, so cancellation reaches the source as
                // cancelled, with its original token, not as a fault.
                completionSource.TrySetCanceled(operationCanceledException.CancellationToken);
            }
            catch (System.Exception exception)
            {
                completionSource.TrySetException(exception);
            }
        }

        public static async void AttachToCompletionSource(this UniTask task, UniTaskCompletionSource completionSource)
        {
            try
            {
                await task;
                completionSource.TrySetResult();
            }
            catch (System.OperationCanceledException operationCanceledException)
            {
                completionSource.TrySetCanceled(operationCanceledException.CancellationToken);
            }
            catch (System.Exception exception)
            {
                completionSource.TrySetException(exception);
            }
        }
    }
}
