/*
 * Holds shared constants for text formatting, connectivity angle and epsilon thresholds, and the
 * physics file layout, grouped into nested static classes. Every member is const or static
 * readonly, so none of them changes at run time.
 */
using System.Text;

namespace Studio.Connectivity
{
    /// <summary>
    /// Constant numbers. Please don't change without prudence.
    /// </summary>
    public static class Constants
    {
        public const string k_NewLine = "\r\n";
        /// <summary>
        /// Keeps at most four decimals and drops trailing zeros, so 1.50000 prints as 1.5.
        /// </summary>
        public const string k_FloatFormat = "0.####";
        public const string k_PreciseFloatFormat = "0.#######";

        public static class Connectivity
        {
            public const float k_RotationEpsilonAgainstPart = 1e-6f;
            /// <summary>
            /// Evaluates to 0.9999, a value just under one rather than a small epsilon like its
            /// neighbours.
            /// </summary>
            public const float k_TransformEpsilon = 1f - 1e-4f;
            public const float k_RotationEpsilon = 1e-6f;
            public const float k_AngleThresholdInDegreeForSnapIn = 45.57f;
            public const float k_AngleThresholdInDegreeForSnapInFixedType = 89.99994f;
            public const float k_AngleThresholdInDegreeForSnapInRailType = 89.99994f;
        }

        public static class PhysicsFile
        {
            public const int k_HeaderByteSequenceSize = 4;

            public const string k_ColliderFileExtension = ".col";
            public const string k_ConnectivityFileExtension = ".conn";

            /// <summary>
            /// Each of these markers is four ASCII bytes, which matches k_HeaderByteSequenceSize.
            /// </summary>
            public static readonly byte[] s_HeaderStartCommand = Encoding.ASCII.GetBytes("!!HS");
            public static readonly byte[] s_ExtensionHeadersStartCommand = Encoding.ASCII.GetBytes("!!ES");
            public static readonly byte[] s_HeaderEndCommand = Encoding.ASCII.GetBytes("!!DS");

            public static class SerializationVersion
            {
                public const int k_Original = 0;
                public const int k_V1 = 1;
                /// <summary>
                /// k_Latest aliases k_V1, so raising the latest version means pointing this at a
                /// new constant.
                /// </summary>
                public const int k_Latest = k_V1;
            }
        }
    }
}
