using UnityEngine;

namespace InstructionMaker.PageDesign
{
    /// <summary>
    /// Loads a texture by its resource path; null when there is none.
    /// </summary>
    public interface ITextureLoader
    {
        Texture2D Load(string resourcePath);
    }
}
