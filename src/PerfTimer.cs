/*
 * Static pool of ten stopwatches, addressed by index, for ad-hoc timing. Initialize must run first
 * because the slots start out null. Indices of ten or more are ignored, and ElaspedMilliseconds
 * returns -1 for them. Start does nothing on a running watch, and Reset clears only a stopped one.
 */
using System.Diagnostics;

public static class PerfTimer
{
    private const int k_swCount = 10; // Number of available stopwatches 
    private static readonly Stopwatch[] _sw = new Stopwatch[k_swCount];

    public static void Initialize()
    {
        for (int i = 0; i < k_swCount; ++i)
        {
            _sw[i] = new Stopwatch();
        }
    }

    public static void Start(int index)
    {
        if (index < k_swCount && !_sw[index].IsRunning)
        {
            _sw[index].Start();
        }
    }

    public static void Stop(int index)
    {
        if (index < k_swCount && _sw[index].IsRunning)
        {
            _sw[index].Stop();
        }
    }

    public static void Reset(int index)
    {
        if (index < k_swCount && !_sw[index].IsRunning)
        {
            _sw[index].Reset();
        }
    }

    public static long ElaspedMilliseconds(int index)
    {
        if (index < k_swCount)
        {
            return _sw[index].ElapsedMilliseconds;
        }
        return -1L;

    }
}
