// Stand-in for the game engine (UnityEngine.Video): video clips and the video player. The player
// keeps its state and its clock; no frame is decoded or drawn.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1,
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4,
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3,
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5,
    }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; set; }

        public ulong frameCount { get; set; }

        public double frameRate { get; set; } = 30.0;

        public double length => frameRate > 0 ? frameCount / frameRate : 0.0;

        public uint width { get; set; }

        public uint height { get; set; }

        public ushort audioTrackCount { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        private VideoClip _clip;
        private string _url;
        private bool _prepared;
        private bool _preparing;
        private bool _playing;
        private bool _paused;
        private double _timeAtStart;
        private float _clockAtStart;

        [field: NonSerialized]
        public event EventHandler prepareCompleted;

        [field: NonSerialized]
        public event EventHandler started;

        /// <summary>
        /// This stub never raises loopPointReached, frameReady or clockResyncOccurred. Unity raises
        /// loopPointReached when playback reaches the end, and raises frameReady when
        /// sendFrameReadyEvents is on.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler loopPointReached;

        [field: NonSerialized]
        public event EventHandler seekCompleted;

        [field: NonSerialized]
        public event ErrorEventHandler errorReceived;

        [field: NonSerialized]
        public event FrameReadyEventHandler frameReady;

        [field: NonSerialized]
        public event TimeEventHandler clockResyncOccurred;

        public VideoSource source { get; set; } = VideoSource.VideoClip;

        public VideoClip clip
        {
            get { return _clip; }
            set
            {
                _clip = value;
                source = VideoSource.VideoClip;
                ResetPlayback();
            }
        }

        public string url
        {
            get { return _url; }
            set
            {
                _url = value;
                source = VideoSource.Url;
                ResetPlayback();
            }
        }

        public bool playOnAwake { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public bool isLooping { get; set; }

        public bool skipOnDrop { get; set; } = true;

        public float playbackSpeed { get; set; } = 1f;

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.RenderTexture;

        public RenderTexture targetTexture { get; set; }

        public Camera targetCamera { get; set; }

        public float targetCameraAlpha { get; set; } = 1f;

        public Renderer targetMaterialRenderer { get; set; }

        public string targetMaterialProperty { get; set; } = "_MainTex";

        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public bool sendFrameReadyEvents { get; set; }

        public bool isPrepared => _prepared;

        public bool isPlaying => _playing && !_paused;

        public bool isPaused => _paused;

        /// <summary>
        /// This is always true here. Unity reports false for sources that cannot seek.
        /// </summary>
        public bool canSetTime => true;

        public Texture texture => _prepared ? targetTexture : null;

        public double length => _clip != null && source == VideoSource.VideoClip ? _clip.length : 0.0;

        public double frameRate => _clip != null ? _clip.frameRate : 0.0;

        public ulong frameCount => _clip != null ? _clip.frameCount : 0UL;

        public uint width => _clip != null ? _clip.width : (uint)(targetTexture != null ? targetTexture.width : 0);

        public uint height => _clip != null ? _clip.height : (uint)(targetTexture != null ? targetTexture.height : 0);

        // Playback position from the engine clock since Play, wrapped when looping.
        public double time
        {
            get
            {
                var t = _timeAtStart;
                if (_playing && !_paused)
                {
                    t += (Time.time - _clockAtStart) * playbackSpeed;
                }
                var len = length;
                if (len > 0)
                {
                    t = isLooping ? t % len : Math.Min(t, len);
                }
                return t;
            }
            set
            {
                _timeAtStart = Math.Max(0.0, value);
                _clockAtStart = Time.time;
                seekCompleted?.Invoke(this);
            }
        }

        public long frame
        {
            get { return (long)Math.Floor(time * frameRate); }
            set { time = frameRate > 0 ? value / frameRate : 0.0; }
        }

        private void ResetPlayback()
        {
            _prepared = false;
            _preparing = false;
            _playing = false;
            _paused = false;
            _timeAtStart = 0;
        }

        // Preparation finishes on the next loop step (or at once without a loop): the source must exist.
        public void Prepare()
        {
            if (_prepared || _preparing)
            {
                return;
            }
            _preparing = true;
            Action finish = FinishPrepare;
            if (EngineLoop.IsStarted && !EngineLoop.HasQuit)
            {
                EngineLoop.Post(finish);
            }
            else
            {
                finish();
            }
        }

        private void FinishPrepare()
        {
            if (!_preparing)
            {
                return;
            }
            _preparing = false;
            var error = SourceError();
            if (error != null)
            {
                _playing = false;
                errorReceived?.Invoke(this, error);
                return;
            }
            _prepared = true;
            prepareCompleted?.Invoke(this);
            if (_playing)
            {
                _clockAtStart = Time.time;
                started?.Invoke(this);
            }
        }

        private string SourceError()
        {
            if (source == VideoSource.VideoClip)
            {
                return _clip == null ? "No video clip set." : null;
            }
            if (string.IsNullOrEmpty(_url))
            {
                return "No URL set.";
            }
            if (Uri.TryCreate(_url, UriKind.Absolute, out var uri) && !uri.IsFile)
            {
                return null;
            }
            var path = uri != null && uri.IsFile ? uri.LocalPath : _url;
            return File.Exists(path) ? null : "Can't play movie [" + _url + "]";
        }

        public void Play()
        {
            if (_playing && !_paused)
            {
                return;
            }
            if (_paused)
            {
                _paused = false;
                _clockAtStart = Time.time;
                return;
            }
            _playing = true;
            if (_prepared)
            {
                _clockAtStart = Time.time;
                started?.Invoke(this);
            }
            else
            {
                Prepare();
            }
        }

        public void Pause()
        {
            if (!_playing || _paused)
            {
                return;
            }
            _timeAtStart = time;
            _paused = true;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _prepared = false;
            _preparing = false;
            _timeAtStart = 0;
        }

        public void StepForward()
        {
            frame = frame + 1;
        }

        /// <summary>
        /// Both direct-audio setters ignore their arguments in this stub. Unity mutes the track or
        /// sets its volume when audioOutputMode is Direct.
        /// </summary>
        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }
    }
}
