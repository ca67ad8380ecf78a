// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the point of the
// engine's frame at which a frame wait resumes.
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update = 0,
        LastPostLateUpdate = 1
    }
}
