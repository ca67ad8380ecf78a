using UnityEngine;

namespace InstructionMaker.PageDesign
{
    /// <summary>
    /// Stock page images by name, as textures and as PNG bytes.
    /// </summary>
    public interface IIns_PageDesign_ImageLibrary
    {
        bool IsLibraryImageBytes(byte[] imageBytes);

        Texture2D LoadTexture(string imageName);

        byte[] GetLibraryImageBytes(string imageName);

        void ClearCache();
    }
}
