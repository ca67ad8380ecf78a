/*
 * Abstracts a stopwatch's elapsed-time readings and its start, stop, reset and restart controls,
 * with a nested Zenject PlaceholderFactory for creating instances through the container.
 */
using System;
using Zenject;

namespace Studio.Application.Utility
{
    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }
        long ElapsedMilliseconds { get; }
        long ElapsedTicks { get; }
        bool IsRunning { get; }

        void Reset();
        void Start();
        void Stop();
        void Restart();

        public class Factory : PlaceholderFactory<IStopwatch>
        {
        }
    }
}
