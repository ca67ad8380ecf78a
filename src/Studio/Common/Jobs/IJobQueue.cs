/*
 * Contract for a queue that accepts jobs and can be terminated.
 */
namespace Studio.Common.Jobs
{
    public interface IJobQueue<in T>
    {
        void Enqueue(T job);

        void Terminate();
    }
}
