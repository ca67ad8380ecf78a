// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: where faults of
// forgotten tasks and `async UniTaskVoid` methods go: the engine log. Cancellations are not reported.
using System;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskScheduler
    {
        internal static void PublishUnobservedTaskException(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }
            UnityEngine.Debug.LogException(exception);
        }
    }
}
