using Studio.Connectivity;

namespace UTJData
{
    /// <summary>
    /// Fixed settings the tutorials compare the user's configuration with.
    /// </summary>
    public static class Define
    {
        public static class KeySetting
        {
            /// <summary>
            /// The key set that rotates the selection: the tutorial step "rotate a brick" is done
            /// with whichever keys (arrows or AWSD) are set to it.
            /// </summary>
            public const KeySetT Normal = KeySetT.Rotate;
        }
    }
}
