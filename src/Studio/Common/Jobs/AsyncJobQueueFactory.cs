using System;
using Zenject;

namespace Studio.Common.Jobs
{
    /// <summary>
    /// Creates the queue that runs jobs off the main thread (a worker thread, or the main thread
    /// where there are no threads).
    /// </summary>
    public class AsyncJobQueueFactory : PlaceholderFactory<IJobQueue<Action>>
    {
    }
}
