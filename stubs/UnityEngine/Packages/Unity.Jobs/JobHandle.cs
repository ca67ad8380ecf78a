// Stand-in for the engine's Unity.Jobs package (JobHandle), written from the program's calls.
using System.Threading.Tasks;

namespace Unity.Jobs
{
    /// <summary>
    /// Handle of a scheduled job. The job stand-ins run Execute when they are scheduled, so most
    /// handles are already complete; a handle may also wrap work still running on the pool, which
    /// Complete waits for (and rethrows its exception).
    /// </summary>
    public struct JobHandle
    {
        internal Task m_Task;

        internal JobHandle(Task task)
        {
            m_Task = task;
        }

        public bool IsCompleted => m_Task == null || m_Task.IsCompleted;

        public void Complete()
        {
            m_Task?.GetAwaiter().GetResult();
        }

        public static void ScheduleBatchedJobs()
        {
        }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1)
        {
            if (job0.m_Task == null)
            {
                return job1;
            }
            if (job1.m_Task == null)
            {
                return job0;
            }
            return new JobHandle(Task.WhenAll(job0.m_Task, job1.m_Task));
        }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2)
        {
            return CombineDependencies(CombineDependencies(job0, job1), job2);
        }
    }
}
