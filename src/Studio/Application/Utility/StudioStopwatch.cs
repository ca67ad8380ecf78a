/*
 * Implements IStopwatch by forwarding every member unchanged to a private
 * System.Diagnostics.Stopwatch, so timing code can depend on the interface. A new instance starts
 * stopped at zero, and Restart zeroes and starts it in one call.
 */
using System;
using System.Diagnostics;

namespace Studio.Application.Utility
{
    public class StudioStopwatch : IStopwatch
    {
        private readonly Stopwatch _stopwatch;

        public StudioStopwatch()
        {
            _stopwatch = new Stopwatch();
        }

        public TimeSpan Elapsed => _stopwatch.Elapsed;

        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;

        public long ElapsedTicks => _stopwatch.ElapsedTicks;

        public bool IsRunning => _stopwatch.IsRunning;

        public void Reset()
        {
            _stopwatch.Reset();
        }

        public void Start()
        {
            _stopwatch.Start();
        }

        public void Stop()
        {
            _stopwatch.Stop();
        }

        public void Restart()
        {
            _stopwatch.Restart();
        }
    }
}
