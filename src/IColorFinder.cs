using System;

/// <summary>
/// The color finder panel: shown or hidden, and raising the color the user picked.
/// </summary>
public interface IColorFinder
{
    bool IsHide { get; set; }

    event ColorFinder.ColorTileDelegate onColorSelected;

    event Action onCheapestColorSelected;
}
