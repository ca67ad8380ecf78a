/*
 * Shows the orientation cube image and reports clicks and pointer moves as positions, pointer
 * exit, and resizes with the new pixel size.
 */
using System;

using UnityEngine;

namespace Studio.View.SubComponents
{
  public interface ICameraOrientationCubeViewComponent
  {
    Texture Image { set; get; }
    Vector2Int PixelSize { get; }
    event Action<Vector2> Clicked;
    event Action<Vector2> PointerMoved;
    event Action PointerExited;
    event Action<Vector2Int> Resized;
  }
}
