// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: which clock
// UniTask.Delay counts.
namespace Cysharp.Threading.Tasks
{
    public enum DelayType
    {
        /// <summary>Game time: the engine's scaled frame time.</summary>
        DeltaTime = 0,
        /// <summary>The engine's frame time, ignoring the time scale.</summary>
        UnscaledDeltaTime = 1,
        /// <summary>Wall-clock time.</summary>
        Realtime = 2
    }
}
