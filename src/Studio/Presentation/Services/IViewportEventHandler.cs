using UnityEngine;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// A tool that takes pointer input in the viewport before the viewport's own brick control.
    /// Each method returns true when the tool consumed the event, which stops the viewport from
    /// handling it.
    /// </summary>
    public interface IViewportEventHandler
    {
        bool OnPress(bool isDown);

        bool OnClick();

        bool OnDoubleClick();

        bool OnDragStart();

        bool OnDrag(Vector2 delta);

        bool OnDragEnd();

        bool OnMouseMove(Vector2 delta);
    }
}
