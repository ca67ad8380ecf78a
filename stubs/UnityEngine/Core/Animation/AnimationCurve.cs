// Stand-in for the game engine (UnityEngine): AnimationCurve (Hermite curve through keyframes), Keyframe, WrapMode and
// Gradient with real evaluation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public enum WeightedMode
    {
        None,
        In,
        Out,
        Both
    }

    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
            weightedMode = WeightedMode.None;
            inWeight = 1f / 3f;
            outWeight = 1f / 3f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
            weightedMode = WeightedMode.None;
            inWeight = 1f / 3f;
            outWeight = 1f / 3f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
            : this(time, value, inTangent, outTangent)
        {
            this.inWeight = inWeight;
            this.outWeight = outWeight;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public float inWeight { get; set; }
        public float outWeight { get; set; }
        public WeightedMode weightedMode { get; set; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList();
        }

        public Keyframe this[int index] => m_Keys[index];
        public int length => m_Keys.Count;
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public int AddKey(Keyframe key)
        {
            if (m_Keys.Any(k => k.time == key.time)) return -1;
            m_Keys.Add(key);
            m_Keys = m_Keys.OrderBy(k => k.time).ToList();
            return m_Keys.IndexOf(key);
        }

        public int MoveKey(int index, Keyframe key)
        {
            m_Keys.RemoveAt(index);
            return AddKey(key);
        }

        public void RemoveKey(int index) => m_Keys.RemoveAt(index);

        public void ClearKeys() => m_Keys.Clear();

        /// <summary>
        /// The weight argument is ignored here: the middle key just gets the slope between its two
        /// neighbours as both tangents, and the first and last keys are left unchanged, whereas
        /// Unity uses weight to blend the smoothed tangents.
        /// </summary>
        public void SmoothTangents(int index, float weight)
        {
            if (index <= 0 || index >= m_Keys.Count - 1) return;
            var prev = m_Keys[index - 1];
            var next = m_Keys[index + 1];
            var k = m_Keys[index];
            var slope = (next.value - prev.value) / (next.time - prev.time);
            k.inTangent = slope;
            k.outTangent = slope;
            m_Keys[index] = k;
        }

        private float WrapTime(float time)
        {
            var first = m_Keys[0].time;
            var last = m_Keys[m_Keys.Count - 1].time;
            var span = last - first;
            if (span <= 0f) return first;
            var mode = time < first ? preWrapMode : postWrapMode;
            if (time >= first && time <= last) return time;
            switch (mode)
            {
                case WrapMode.Loop:
                    return first + Mathf.Repeat(time - first, span);
                case WrapMode.PingPong:
                    return first + Mathf.PingPong(time - first, span);
                default:
                    return Mathf.Clamp(time, first, last);
            }
        }

        /// <summary>
        /// Evaluation is always plain Hermite over the key tangents; inWeight, outWeight and
        /// weightedMode are stored but never read, unlike Unity, which shapes weighted keys by
        /// their weights.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (m_Keys.Count == 1) return m_Keys[0].value;
            time = WrapTime(time);
            for (var i = 0; i < m_Keys.Count - 1; i++)
            {
                var a = m_Keys[i];
                var b = m_Keys[i + 1];
                if (time > b.time) continue;
                var dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                var t = (time - a.time) / dt;
                var t2 = t * t;
                var t3 = t2 * t;
                var h00 = 2f * t3 - 3f * t2 + 1f;
                var h10 = t3 - 2f * t2 + t;
                var h01 = -2f * t3 + 3f * t2;
                var h11 = t3 - t2;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return m_Keys[m_Keys.Count - 1].value;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            var tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public bool Equals(AnimationCurve other) => other != null && m_Keys.SequenceEqual(other.m_Keys);
        public override bool Equals(object obj) => obj is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_Keys.Count;
    }

    public enum GradientMode
    {
        Blend,
        Fixed,
        PerceptualBlend
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = (value ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = (value ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            var c = EvaluateKeys(m_ColorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = EvaluateKeys(m_AlphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        private Vector4 EvaluateKeys((float time, Vector4 value)[] keys, float time)
        {
            if (keys.Length == 0) return Vector4.one;
            if (time <= keys[0].time) return keys[0].value;
            for (var i = 0; i < keys.Length - 1; i++)
            {
                if (time > keys[i + 1].time) continue;
                // PerceptualBlend falls through to the same linear Lerp as Blend here, whereas
                // Unity blends that mode in a perceptual colour space.
                if (mode == GradientMode.Fixed) return keys[i + 1].value;
                var span = keys[i + 1].time - keys[i].time;
                var t = span > 0f ? (time - keys[i].time) / span : 1f;
                return Vector4.Lerp(keys[i].value, keys[i + 1].value, t);
            }
            return keys[keys.Length - 1].value;
        }

        public bool Equals(Gradient other) => other != null && m_ColorKeys.SequenceEqual(other.m_ColorKeys) && m_AlphaKeys.SequenceEqual(other.m_AlphaKeys) && mode == other.mode;
        public override bool Equals(object obj) => obj is Gradient g && Equals(g);
        public override int GetHashCode() => m_ColorKeys.Length ^ (m_AlphaKeys.Length << 4);
    }
}
