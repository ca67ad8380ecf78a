// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the element
// scheduler (schedule.Execute(...).Every/StartingIn/Until/Pause/Resume). Items of elements attached to a panel run
// from the engine's player loop, after Update.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime => now - start;
    }

    /// <summary>
    /// The engine's interface also has Until, ForDuration and ExecuteLater; this one has none of
    /// them. As a result, _until and _endMs in ScheduledItem always keep their unset values, so
    /// items here stop only by Pause or by running once.
    /// </summary>
    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    internal sealed class VisualElementScheduler : IVisualElementScheduler
    {
        private readonly VisualElement _owner;

        public VisualElementScheduler(VisualElement owner)
        {
            _owner = owner;
        }

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent) => new ScheduledItem(_owner, timerUpdateEvent).Start();

        public IVisualElementScheduledItem Execute(Action updateEvent) => new ScheduledItem(_owner, _ => updateEvent()).Start();
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        private static readonly List<ScheduledItem> s_Active = new List<ScheduledItem>();
        private static bool s_Hooked;

        private readonly Action<TimerState> _action;
        private long _startMs;
        private long _delayMs;
        private long _intervalMs = -1;
        private long _endMs = -1;
        private long _lastRunMs;
        private Func<bool> _until;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            _action = action;
        }

        public VisualElement element { get; }
        public bool isActive { get; private set; }

        private static long NowMs => (long)(Time.realtimeSinceStartupAsDouble * 1000.0);

        public ScheduledItem Start()
        {
            _startMs = NowMs;
            _lastRunMs = _startMs;
            Resume();
            return this;
        }

        public void Resume()
        {
            if (isActive) return;
            isActive = true;
            Hook();
            s_Active.Add(this);
        }

        public void Pause()
        {
            if (!isActive) return;
            isActive = false;
            s_Active.Remove(this);
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            _delayMs = delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            _intervalMs = intervalMs;
            return this;
        }

        private static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.AfterUpdate += Tick;
        }

        /// <summary>Runs the due items of elements that are in a panel, as the panel's scheduler does each frame.</summary>
        internal static void Tick()
        {
            var now = NowMs;
            foreach (var item in s_Active.ToArray())
            {
                if (!item.isActive || item.element.panel == null) continue;
                if (now - item._startMs < item._delayMs) continue;
                if (item._until != null && item._until())
                {
                    item.Pause();
                    continue;
                }
                if (item._endMs >= 0 && now - item._startMs - item._delayMs > item._endMs)
                {
                    item.Pause();
                    continue;
                }
                if (item._intervalMs > 0 && item._lastRunMs != item._startMs && now - item._lastRunMs < item._intervalMs) continue;
                var state = new TimerState { start = item._lastRunMs, now = now };
                item._lastRunMs = now;
                if (item._intervalMs < 0) item.Pause();
                item._action(state);
            }
        }
    }
}
