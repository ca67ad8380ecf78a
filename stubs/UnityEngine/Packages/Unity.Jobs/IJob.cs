// Stand-in for the engine's Unity.Jobs package (IJob, IJobParallelFor and their Schedule/Run extensions), written from the program's calls.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    /// <summary>
    /// Schedule first completes the dependency, then runs the job on the calling thread (on a
    /// copy of the job struct, as the engine does) and returns a completed handle.
    /// </summary>
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Execute();
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
        }
    }

    /// <summary>Runs Execute(0) .. Execute(arrayLength - 1) in order on the calling thread.</summary>
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            dependsOn.Complete();
            for (var i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (var i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
        }
    }
}
