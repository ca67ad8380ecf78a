namespace LXFml
{
    /// <summary>
    /// LDraw colour codes with a special meaning.
    /// </summary>
    public enum LDrawColorCode
    {
        /// <summary>
        /// Code 16: the part takes the colour of whatever holds it.
        /// </summary>
        MainColor = 16
    }
}
