// Stand-in for the engine's Unity.Profiling package (ProfilerMarker), written from the program's calls.
using System;

namespace Unity.Profiling
{
    /// <summary>A named profiler sample. No profiler is attached, so Begin/End and Auto scopes record nothing.</summary>
    public readonly struct ProfilerMarker
    {
        private readonly string _name;

        public ProfilerMarker(string name)
        {
            _name = name;
        }

        public string Name => _name;

        public void Begin()
        {
        }

        public void End()
        {
        }

        public AutoScope Auto()
        {
            return new AutoScope(this);
        }

        /// <summary>Begins the marker when created and ends it when disposed.</summary>
        public readonly struct AutoScope : IDisposable
        {
            private readonly ProfilerMarker _marker;

            internal AutoScope(ProfilerMarker marker)
            {
                _marker = marker;
                marker.Begin();
            }

            public void Dispose()
            {
                _marker.End();
            }
        }
    }
}
