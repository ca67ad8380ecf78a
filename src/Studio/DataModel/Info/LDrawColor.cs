namespace Studio.DataModel.Info
{
    /// <summary>
    /// Color codes with a fixed meaning in LDraw files.
    /// </summary>
    public static class LDrawColor
    {
        /// <summary>
        /// Code 16: the part takes the color of the part that references it.
        /// </summary>
        public const int MainColorCode = 16;
    }
}
