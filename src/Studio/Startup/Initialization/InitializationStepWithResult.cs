/*
 * Lets a result-producing initialization step run through the plain ExecuteAsync contract while
 * other code awaits its value later. ExecuteAsync runs the subclass's ExecuteWithResultAsync and
 * passes its outcome (a value, a cancellation or an exception) into one completion source, which
 * AwaitResultAsync hands out. When ShouldWaitForResult is false, the work is started but not
 * awaited.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;
using System;
using System.Threading;

namespace Studio.Startup.Initialization
{
    public abstract class InitializationStepWithResult<T> : IInitializationStepWithResult<T>
    {
        public abstract bool IsCritical { get; }
        public abstract bool RequiresInternetConnection { get; }
        public abstract OptionalFeature? RequiredFeature { get; }
        public abstract InitializationType InitializationType { get; }

        /// <summary>
        /// Settled by InternalExecuteWithResultAsync. The Try methods ignore every attempt after
        /// the first, so running ExecuteAsync again leaves the first outcome in place.
        /// </summary>
        private readonly UniTaskCompletionSource<T> _completionSource = new();

        protected abstract UniTask<T> ExecuteWithResultAsync(CancellationToken cancellationToken);

        protected virtual bool ShouldWaitForResult => true;

        public virtual UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            if (ShouldWaitForResult)
                return InternalExecuteWithResultAsync(cancellationToken);
            
            // The caller goes on at once. A failure is rethrown into the forgotten task, so only
            // AwaitResultAsync delivers it to waiters.
            InternalExecuteWithResultAsync(cancellationToken).Forget();
            return UniTask.CompletedTask;
        }

        private async UniTask InternalExecuteWithResultAsync(CancellationToken cancellationToken)
        {
            try
            {
                var result = await ExecuteWithResultAsync(cancellationToken);
                _completionSource.TrySetResult(result);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is recorded as cancelled, not as a fault, before it is rethrown to
                // the caller.
                _completionSource.TrySetCanceled();
                throw;
            }
            catch (Exception ex)
            {
                _completionSource.TrySetException(ex);
                throw;
            }
        }

        public UniTask<T> AwaitResultAsync()
        {
            return _completionSource.Task;
        }
    }
}
