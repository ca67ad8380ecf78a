using System;
using Zenject;

namespace Script.UI_Script.ActionPalette
{
    /// <summary>
    /// Action palette shown for one selected assembly or flexible element.
    /// </summary>
    public interface IActionPaletteForAssemblyAndFlexibleElement
    {
        event Action OnDestroyed;

        void Destroy();

        public class Factory : PlaceholderFactory<IActionPaletteForAssemblyAndFlexibleElement>
        {
        }
    }
}
