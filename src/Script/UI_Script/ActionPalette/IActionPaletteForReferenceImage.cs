using System;
using Zenject;

namespace Script.UI_Script.ActionPalette
{
    /// <summary>
    /// Action palette shown for a selected reference image.
    /// </summary>
    public interface IActionPaletteForReferenceImage
    {
        event Action OnDestroyed;

        void Destroy();

        public class Factory : PlaceholderFactory<IActionPaletteForReferenceImage>
        {
        }
    }
}
