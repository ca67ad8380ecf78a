// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the per-frame
// queues behind the frame waits, run by the engine stand-in's player loop on its thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskPlayerLoop
    {
        private static readonly object _gate = new object();
        private static readonly List<Func<bool>>[] _queues = { new List<Func<bool>>(), new List<Func<bool>>() };
        private static int _mainThreadId = -1;
        private static int _frameCount;

        public static int FrameCount => _frameCount;

        public static double DeltaTime => 1.0 / 60.0;

        public static double UnscaledDeltaTime => 1.0 / 60.0;

        public static bool IsMainThread => Environment.CurrentManagedThreadId == _mainThreadId;

        /// <summary>Adds an item run once a frame at the timing while it returns true.</summary>
        public static void Add(PlayerLoopTiming timing, Func<bool> item)
        {
            lock (_gate)
            {
                _queues[(int)timing].Add(item);
            }
        }

        /// <summary>Runs the items of one timing; items added meanwhile wait for the next frame.</summary>
        public static void Run(PlayerLoopTiming timing)
        {
            _mainThreadId = Environment.CurrentManagedThreadId;
            if (timing == PlayerLoopTiming.Update)
            {
                Interlocked.Increment(ref _frameCount);
            }
            Func<bool>[] items;
            var queue = _queues[(int)timing];
            lock (_gate)
            {
                items = queue.ToArray();
                queue.Clear();
            }
            List<Func<bool>> again = null;
            foreach (var item in items)
            {
                bool runAgain;
                try
                {
                    runAgain = item();
                }
                catch (Exception e)
                {
                    UniTaskScheduler.PublishUnobservedTaskException(e);
                    runAgain = false;
                }
                if (runAgain)
                {
                    (again ??= new List<Func<bool>>()).Add(item);
                }
            }
            if (again != null)
            {
                lock (_gate)
                {
                    queue.InsertRange(0, again);
                }
            }
        }
    }
}
