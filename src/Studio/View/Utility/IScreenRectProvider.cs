/*
 * Supplies a screen rectangle and raises an event carrying the new rectangle when it changes.
 */
using System;

using UnityEngine;

namespace Studio.View.Utility
{
  public interface IScreenRectProvider
  {
    Rect ScreenRect { get; }
    
    event Action<Rect> ScreenRectChanged;
  }
}
