using System.Collections.Generic;

namespace Services.LDraw
{
    /// <summary>
    /// GetEmbeddingFileName gives the name one model would receive, so it can be known without
    /// building the whole embedded file with CreateLDrawFileWithEmbeddedParts.
    /// </summary>
    public interface ILDrawEmbeddingService
    {
        /// <summary>
        /// Get the name under which the supplied model would be embedded in the model register.
        /// </summary>
        /// <param name="model">The model for which to get the embedding name.</param>
        string GetEmbeddingFileName(LDrawModel model);

        /// <summary>
        /// Create an LDraw file copy with all non-primitive parts embedded.
        /// </summary>
        /// <param name="original">The original file to embed parts for.</param>
        /// <param name="nameMapping">
        /// Name mapping created while building the new file.
        /// Each non-primitive part in the new file references a model either in the
        /// register or "embedded". This maps the original name to the new one.
        /// </param>
        LDrawFile CreateLDrawFileWithEmbeddedParts(LDrawFile original, out Dictionary<string, string> nameMapping);
    }
}
