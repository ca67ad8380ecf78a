/*
 * Contract for setting a cursor of a chosen type, or restoring the default.
 */
namespace Studio.UI.Handler
{
    using UnityEngine;

    public interface ICursorHandler<TCursor>
    {
        void SetCursor(TCursor cursor);
        void SetDefaultCursor();
    }
}
