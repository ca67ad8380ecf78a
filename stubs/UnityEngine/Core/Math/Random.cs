// Stand-in for the game engine (UnityEngine): Random, a seeded pseudo-random generator.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Draws from System.Random and keeps the state as a seed plus a draw count, so setting the
    /// state replays that many draws. For the same seed, the numbers differ from Unity's.
    /// </summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal int s0;
            internal int calls;
        }

        private static System.Random _rng = new System.Random();
        private static State _state = new State { s0 = Environment.TickCount };

        public static void InitState(int seed)
        {
            _rng = new System.Random(seed);
            _state = new State { s0 = seed };
        }

        public static State state
        {
            get => _state;
            set
            {
                _rng = new System.Random(value.s0);
                for (var i = 0; i < value.calls; i++) _rng.Next();
                _state = value;
            }
        }

        private static double Next()
        {
            _state.calls++;
            return _rng.NextDouble();
        }

        public static float value => (float)Next();

        /// <summary>
        /// NextDouble stays below 1, so maxInclusive is not normally returned, unlike Unity; value
        /// also stays below 1.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Next() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            _state.calls++;
            return _rng.Next(minInclusive, maxExclusive);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do
                {
                    v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = insideUnitSphere;
                }
                while (v.sqrMagnitude < 1e-6f);
                return v.normalized;
            }
        }

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        /// <summary>
        /// This simply returns rotation, so its angles are uniform rather than its spread over all
        /// rotations, unlike Unity.
        /// </summary>
        public static Quaternion rotationUniform => rotation;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
