/*
 * Measures frame rate from the time between ticks and raises events when the rolling average
 * crosses a low threshold. The stopwatch restarts at the end of each Tick, so its reading at the
 * next Tick is one frame's duration. These durations fill a queue whose total stays within a
 * millisecond window, and the average is frames divided by total time. Sampling pauses while the
 * application is unfocused.
 */
using UnityEngine;
using Zenject;
using Studio.Application.Utility;
using System.Collections.Generic;
using System;

namespace Studio.Application.Analytics.FPSReporting
{
    public class FPSMonitoringService : IFPSMonitoringService, ITickable, IDisposable
    {
        private readonly IStopwatch.Factory _fpsStopwatchFactory;

        private readonly int _lowFPSThreshold;
        private readonly int _msToCalculateAvgFPS;

        /// <summary>
        /// These two always equal the count and the sum of _frameTimes, because
        /// UpdateQueuedFrameTimes changes all three together.
        /// </summary>
        private int _frameCount = 0;
        private int _totalFrameTimeMilliseconds = 0;

        private bool _isPaused;
        private IStopwatch _fpsStopwatch;

        private readonly Queue<int> _frameTimes = new Queue<int>();

        public event Action<int, DateTime> LowFPSStartEvent;
        public event Action<int, DateTime> LowFPSEndEvent;

        public float AverageFPS { get; private set; }
        public bool IsLowFPS { get; private set; }

        private long _lastFrameTime;
        private DateTime _lastFrameDate;
        
        public FPSMonitoringService(FPSMonitoringServiceConfig config, IStopwatch.Factory fpsStopwatchFactory)
        {
            _fpsStopwatchFactory = fpsStopwatchFactory;
            
            _lowFPSThreshold = config.LowFPSThreshold;
            _msToCalculateAvgFPS = config.MillisecondsToCalculateAverageFPS;
        }

        /// <summary>
        /// Zenject calls [Inject] methods after construction. Sampling starts paused, and no frame
        /// is measured until a focus-gained event calls Resume.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            _isPaused = true;
            _fpsStopwatch = _fpsStopwatchFactory.Create();
            UnityEngine.Application.focusChanged += OnApplicationFocusChanged;
        }

        private void OnApplicationFocusChanged(bool inFocus)
        {
            if (inFocus)
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }

        private void Pause()
        {
            _isPaused = true;
            _fpsStopwatch.Reset();
        }

        private void Resume()
        {
            _isPaused = false;
            _fpsStopwatch.Restart();
        }

        public void Tick()
        {
            if (_isPaused)
            {
                return;
            }
            
            // Stopping before the read, and restarting at the end, makes each reading span from
            // one Tick to the next, including all work between frames.
            _fpsStopwatch.Stop();

            _lastFrameDate = DateTime.Now;
            _lastFrameTime = _fpsStopwatch.ElapsedMilliseconds;

            UpdateQueuedFrameTimes((int)_fpsStopwatch.ElapsedMilliseconds);

            // For example, queued frames of 16, 17 and 16 ms give 3 * 1000 / 49 ≈ 61.2 FPS. If
            // every queued frame read 0 ms, the float division gives Infinity rather than
            // throwing.
            AverageFPS = _frameCount * 1000f / _totalFrameTimeMilliseconds;
            UpdateLowFPSEvent();

            _fpsStopwatch.Restart();
        }

        private void UpdateLowFPSEvent()
        {
            if (!IsLowFPS && AverageFPS < _lowFPSThreshold)
            {
                IsLowFPS = true;

                // The start time is back-dated to the beginning of the frame that crossed the
                // threshold: the tick time minus that frame's duration.
                var lowFPSStartDate = _lastFrameDate - TimeSpan.FromMilliseconds(_lastFrameTime);
                LowFPSStartEvent?.Invoke((int)AverageFPS, lowFPSStartDate);
            }
            else if (IsLowFPS && AverageFPS >= _lowFPSThreshold)
            {
                IsLowFPS = false;
                
                LowFPSEndEvent?.Invoke((int)AverageFPS, _lastFrameDate);
            }
        }


        /// <summary>
        /// With a 1000 ms window, a queue of 500 and 490 (sum 990) plus a 30 ms frame drops the 500
        /// and keeps 490 + 30 = 520. A frame longer than the window empties the queue and is kept
        /// alone.
        /// </summary>
        private void UpdateQueuedFrameTimes(int timeToRenderNextFrame)
        {
            //Update the queue
            while (_totalFrameTimeMilliseconds + timeToRenderNextFrame > _msToCalculateAvgFPS && _frameTimes.Count != 0)
            {
                _totalFrameTimeMilliseconds -= _frameTimes.Dequeue();
                _frameCount--;
            }

            //Add the last frame to the queue
            _totalFrameTimeMilliseconds += timeToRenderNextFrame;
            _frameTimes.Enqueue(timeToRenderNextFrame);
            _frameCount++;
        }

        public void Dispose()
        {
            _fpsStopwatch = null;

            UnityEngine.Application.focusChanged -= OnApplicationFocusChanged;
        }
    }
}
