namespace Studio.DataModel
{
    /// <summary>
    /// Fixed values of the LDraw file format.
    /// </summary>
    public static class LDrawConsts
    {
        /// <summary>
        /// Color code 16: a sub-file line drawn in the color of the line that includes it.
        /// </summary>
        public const int CURRENT_COLOUR = 16;
    }
}
