/*
 * Disposable overlay shadow that passes itself to handlers when clicked or closed.
 */
using System;

namespace Studio.View.Overlay
{
  public interface IOverlayShadow : IDisposable
  {
    event Action<IOverlayShadow> Clicked;
    event Action<IOverlayShadow> Closed;
  }
}
