// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: where faults of
// forgotten tasks and `async UniTaskVoid` methods go. Cancellations are not reported.
using System;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskScheduler
    {
        public static event Action<Exception> UnobservedTaskException;

        internal static void PublishUnobservedTaskException(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }
            var handler = UnobservedTaskException;
            if (handler != null)
            {
                handler(exception);
                return;
            }
            UnityEngine.Debug.LogException(exception);
        }
    }
}
