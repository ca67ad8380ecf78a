using System;

namespace Studio.View.Utility
{
    /// <summary>
    /// The screen rect of the 3D viewport area, i.e. the screen without the panels around it.
    /// Dispose detaches the provider from the layout it watches.
    /// </summary>
    public interface IScreenRectProviderForViewportArea : IScreenRectProvider, IDisposable
    {
    }
}
