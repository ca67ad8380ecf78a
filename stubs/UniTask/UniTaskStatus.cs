// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the state of a UniTask.
namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }
}
