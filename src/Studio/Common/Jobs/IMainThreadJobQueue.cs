using System;

namespace Studio.Common.Jobs
{
    /// <summary>
    /// Runs jobs on the main (player loop) thread.
    /// </summary>
    public interface IMainThreadJobQueue : IJobQueue<Action>
    {
    }
}
