/*
 * A step that also yields a value that other steps can await.
 */
using Cysharp.Threading.Tasks;

namespace Studio.Startup.Initialization
{
    public interface IInitializationStepWithResult<T> : IInitializationStep
    {
        UniTask<T> AwaitResultAsync();
    }
}
