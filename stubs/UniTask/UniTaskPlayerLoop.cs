// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the per-frame
// queues behind the frame waits. The engine stand-in's player loop runs them on its thread: Update at
// the start of each frame before any script (EngineLoop.BeforeUpdate), LastPostLateUpdate at the end
// of the frame (EngineLoop.EndOfFrame). While no player loop has started (code run outside the player,
// e.g. by tests), a background thread runs them at the target frame rate instead.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskPlayerLoop
    {
        private static readonly object _gate = new object();
        private static readonly List<Func<bool>>[] _queues = { new List<Func<bool>>(), new List<Func<bool>>() };
        private static Thread _idleThread;
        private static int _idleFrameCount;
        private static double _idleDeltaTime;

        static UniTaskPlayerLoop()
        {
            EngineLoop.BeforeUpdate += () => Run(PlayerLoopTiming.Update);
            EngineLoop.EndOfFrame += () => Run(PlayerLoopTiming.LastPostLateUpdate);
        }

        public static int FrameCount => EngineLoop.IsStarted ? Time.frameCount : _idleFrameCount;

        public static double DeltaTime => EngineLoop.IsStarted ? Time.deltaTime : _idleDeltaTime;

        public static double UnscaledDeltaTime => EngineLoop.IsStarted ? Time.unscaledDeltaTime : _idleDeltaTime;

        public static bool IsMainThread => EngineLoop.IsStarted ? EngineLoop.IsMainThread : Thread.CurrentThread == _idleThread;

        /// <summary>Adds an item run once a frame at the timing while it returns true.</summary>
        public static void Add(PlayerLoopTiming timing, Func<bool> item)
        {
            lock (_gate)
            {
                _queues[(int)timing].Add(item);
                if (_idleThread == null && !EngineLoop.IsStarted)
                {
                    _idleThread = new Thread(RunWhileNoPlayerLoop) { IsBackground = true, Name = "UniTask frames (no player loop)" };
                    _idleThread.Start();
                }
            }
        }

        /// <summary>Runs the items of one timing; items added meanwhile wait for the next frame.</summary>
        private static void Run(PlayerLoopTiming timing)
        {
            Func<bool>[] items;
            var queue = _queues[(int)timing];
            lock (_gate)
            {
                if (queue.Count == 0)
                {
                    return;
                }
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

        private static void RunWhileNoPlayerLoop()
        {
            var clock = Stopwatch.StartNew();
            var last = clock.Elapsed;
            while (true)
            {
                var fps = UnityEngine.Application.targetFrameRate > 0 ? UnityEngine.Application.targetFrameRate : 60;
                Thread.Sleep(TimeSpan.FromSeconds(1.0 / fps));
                if (EngineLoop.IsStarted)
                {
                    last = clock.Elapsed;
                    continue;
                }
                var now = clock.Elapsed;
                _idleDeltaTime = (now - last).TotalSeconds;
                last = now;
                _idleFrameCount++;
                Run(PlayerLoopTiming.Update);
                Run(PlayerLoopTiming.LastPostLateUpdate);
            }
        }
    }
}
