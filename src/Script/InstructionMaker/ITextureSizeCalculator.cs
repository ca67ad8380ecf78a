using UnityEngine;

namespace Script.InstructionMaker
{
    /// <summary>
    /// Size in page pixels of the picture of a part drawn at the given scale.
    /// </summary>
    public interface ITextureSizeCalculator
    {
        Vector2 GetSize(LDrawPart part, float scale);
    }
}
