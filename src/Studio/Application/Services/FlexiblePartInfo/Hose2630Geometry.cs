using System;
using System.Runtime.CompilerServices;

namespace Studio.Application.Services.FlexiblePartInfo
{
    /// <summary>
    /// Link lengths and control-point layout of the 2630 flexible hose.
    /// The hose has 36 links: an 11 LDU link at each end and 10 LDU links in between.
    /// Each control point sits between two neighbouring links.
    /// </summary>
    public static class Hose2630Geometry
    {
        /// <summary>
        /// Length of the first and last link, in LDU; every other link is InnerLinkLength.
        /// </summary>
        public const float EndLinkLength = 11f;
        public const float InnerLinkLength = 10f;

        /// <summary>
        /// Links repeat a small, large, large, small radius pattern every four links, which
        /// IsSmallRadiusLink and RadiusTransitionCount rely on.
        /// </summary>
        private const int k_LinksPerRibPeriod = 4;

        private static readonly float[] s_LinkLengths =
            {
                EndLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength, InnerLinkLength,
                EndLinkLength,
            };

        /// <summary>Legacy LDU link lengths (11, 10,10, 20, 10,10, 20, ..., 10,10, 11).</summary>
        private static readonly float[] s_LegacyLinkLengths =
            {
                EndLinkLength,
                InnerLinkLength, InnerLinkLength,
                InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, InnerLinkLength * 2f, InnerLinkLength,
                InnerLinkLength, EndLinkLength,
            };

        /// <summary>
        /// Computed once at type load: 11 + 34 * 10 + 11 = 362 LDU.
        /// </summary>
        private static readonly float s_TotalLength = Sum(s_LinkLengths);

        public static ReadOnlySpan<float> LinkLengths => s_LinkLengths;
        public static int LinkCount => s_LinkLengths.Length;
        /// <summary>
        /// One control point between each pair of neighbouring links, so 36 links give 35 points.
        /// </summary>
        public static int ControlPointCount => s_LinkLengths.Length - 1;
        public static float TotalLength => s_TotalLength;
        /// <summary>
        /// The legacy layout merges pairs of inner links into 20 LDU links, so it has fewer links
        /// than the current one.
        /// </summary>
        public static int LegacyLinkCount => s_LegacyLinkLengths.Length;
        public static int LegacyControlPointCount => s_LegacyLinkLengths.Length - 1;
        /// <summary>Two radius transitions per rib period of four links.</summary>
        public static int RadiusTransitionCount => LinkCount / k_LinksPerRibPeriod * 2;

        /// <summary>The first and last link of each rib period.</summary>
        public static bool IsSmallRadiusLink(int linkIndex) => linkIndex % k_LinksPerRibPeriod == 0
                                                                || linkIndex % k_LinksPerRibPeriod == 3;

        /// <summary>Control points at multiples of 4, except the last control point.</summary>
        public static bool IsBarControlPoint(int controlPointIndex) => controlPointIndex % 4 == 0
            && controlPointIndex != ControlPointCount - 1;

        /// <summary>Distance along the centreline from the head to control point k
        /// is the sum of link lengths 0..k.</summary>
        public static float GetControlPointDistanceFromHead(int controlPointIndex) => Sum(s_LinkLengths, controlPointIndex + 1);

        /// <summary>Resolves an along-hose coordinate to a link in the legacy LDU lengths
        /// (11, 10,10, 20, ..., 10,10, 11).</summary>
        public static int GetLegacyLinkAtDistance(float distanceFromHead, out float fractionWithinLink)
        {
            float start = 0f;

            // Walks the links from the head, keeping start as the distance at which the current
            // link begins.
            for (int linkIndex = 0; linkIndex < s_LegacyLinkLengths.Length; linkIndex++)
            {
                float length = s_LegacyLinkLengths[linkIndex];

                // A distance past the tail falls into the last link, so any input resolves to some
                // link.
                if (distanceFromHead <= start + length || linkIndex == s_LegacyLinkLengths.Length - 1)
                {
                    // Clamped so a negative distance reports 0 in link 0 and an overlong one
                    // reports 1 in the last link; for example, 16 LDU gives link 1 at fraction
                    // 0.5.
                    fractionWithinLink = Math.Clamp((distanceFromHead - start) / length, 0f, 1f);

                    return linkIndex;
                }

                start += length;
            }

            // Reached only if the legacy array is empty, since the last index always returns
            // inside the loop.
            fractionWithinLink = 0f;

            return 0;
        }

        /// <summary>
        /// With the default count the whole array is summed; a count of k sums the first k lengths,
        /// and zero or a negative count gives 0.
        /// </summary>
        private static float Sum(float[] linkLengths, int count = System.Int32.MaxValue)
        {
            float sum = 0f;

            for (int i = 0; i < linkLengths.Length && i < count; i++)
            {
                sum += linkLengths[i];
            }

            return sum;
        }
    }
}
