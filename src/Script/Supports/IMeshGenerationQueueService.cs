/*
 * Queue entry point that takes one LDrawModel per call.
 */
namespace Script.Supports
{
    public interface IMeshGenerationQueueService
    {
        void Add(LDrawModel model);
    }
}
