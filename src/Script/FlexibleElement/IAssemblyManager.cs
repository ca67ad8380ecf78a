namespace Script.FlexibleElement
{
    /// <summary>
    /// Keeps the assembly part being edited.
    /// </summary>
    public interface IAssemblyManager
    {
        /// <summary>
        /// The assembly part open for editing; null when none is.
        /// </summary>
        LDrawPart EditingPart { get; set; }
    }
}
