/*
 * Turns one connection point into a lazily produced run of screen positions. The struct keeps
 * copies of the connection and projection. Each foreach gets a fresh struct Enumerator that
 * computes one sample per MoveNext by stepping along the normalized direction and projecting with
 * WorldToScreen. GridType is only carried for callers, and the samples never use it. Enumerating
 * through the struct type avoids boxing, while the interface GetEnumerator methods box the
 * enumerator.
 */
using StudioGridType = Studio.Connectivity.GridType;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// The screen-space samples of one connection point: its start, then one every
    /// k_SampleSpacing (one stud, 20 LDU) along its direction up to its length.
    /// </summary>
    public struct ConnectivityScreenSpacePositionSet : IEnumerable<NativeConnectivitySampleInfo>
    {
        private const float k_SampleSpacing = 20f;

        private readonly NativeConnectivityInfo _connectivity;
        private readonly ProjectionInfo _projection;

        public StudioGridType GridType { get; }

        /// <summary>
        /// The arguments are taken by ref only to skip a copy on the call; they are copied into
        /// fields here, so later changes to the caller's values are not seen.
        /// </summary>
        public ConnectivityScreenSpacePositionSet(ref NativeConnectivityInfo connectivity, ref ProjectionInfo projection, StudioGridType gridType)
        {
            _connectivity = connectivity;
            _projection = projection;
            GridType = gridType;
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(_connectivity, _projection);
        }

        IEnumerator<NativeConnectivitySampleInfo> IEnumerable<NativeConnectivitySampleInfo>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<NativeConnectivitySampleInfo>
        {
            private readonly NativeConnectivityInfo _connectivity;
            private readonly ProjectionInfo _projection;
            private readonly int _count;
            private int _index;

            public Enumerator(NativeConnectivityInfo connectivity, ProjectionInfo projection)
            {
                _connectivity = connectivity;
                _projection = projection;
                // The length is not negative here, so the cast rounds down.
                _count = 1 + (int)(math.max(connectivity.DirVectorAndLength.w, 0f) / k_SampleSpacing);
                // Starting at -1 lets the first MoveNext land on sample 0, as IEnumerator expects.
                _index = -1;
                Current = default;
            }

            public NativeConnectivitySampleInfo Current { get; private set; }

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                _index++;
                if (_index >= _count)
                    return false;

                // normalizesafe returns zero for a zero direction, so every sample then sits on
                // the start point instead of turning into NaN.
                var direction = math.normalizesafe(_connectivity.DirVectorAndLength.xyz);
                // The w of the offset is 0, so only xyz move and WorldPos keeps its w; e.g. sample
                // 2 lies 40 units along the direction.
                var worldPos = _connectivity.WorldPos + new float4(direction * (_index * k_SampleSpacing), 0f);
                var screenPos = _projection.WorldToScreen(worldPos);
                Current = new NativeConnectivitySampleInfo
                {
                    Connectivity = _connectivity,
                    ScreenPosition = screenPos,
                    ScreenPositionRounded = (int2)math.round(screenPos),
                };
                return true;
            }

            public void Reset()
            {
                // Only the index is rewound; Current keeps the last sample until the next
                // MoveNext.
                _index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
