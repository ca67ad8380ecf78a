/*
 * Translates the studio's CursorState values into MouseCursorManager.MouseState values and
 * forwards cursor requests to a wrapped handler that works with the other state type. SetCursor
 * maps the value through the private switch before forwarding it, while SetDefaultCursor passes
 * straight through because it carries no state. The wrapped handler is the only state, so the
 * calls need no particular order. Most names map one to one, but a few differ only in spelling,
 * for example CameraPan becomes Camera_Pan and HandGrab becomes Hand_Grab.
 */
using System;
using Studio.UI.Handler;
using Studio.View.Data;

namespace UI_Script.Toolkit
{
    /// <summary>
    /// Works as an adapter, so callers depend on ICursorHandler&lt;CursorState&gt; and never handle
    /// MouseState values themselves.
    /// </summary>
    public class StudioCursorHandler : ICursorHandler<CursorState>
    {
        /// <summary>
        /// The handler that actually shows the cursor. Each call on this class ends in exactly one
        /// call on it, and it is set once in the constructor.
        /// </summary>
        private readonly ICursorHandler<MouseCursorManager.MouseState> _baseCursorHandler;

        /// <summary>
        /// Stores the handler as given, with no null check. A null argument is only noticed on the
        /// first SetCursor or SetDefaultCursor call, which would then throw.
        /// </summary>
        public StudioCursorHandler(ICursorHandler<MouseCursorManager.MouseState> baseCursorHandler) =>
            _baseCursorHandler = baseCursorHandler;

        /// <summary>
        /// Translates the state and forwards it, so the base handler decides how the cursor is
        /// actually shown.
        /// </summary>
        public void SetCursor(CursorState cursor) => _baseCursorHandler.SetCursor(Map(cursor));
        /// <summary>
        /// No mapping is needed here, so this call never throws ArgumentOutOfRangeException, and
        /// the base handler chooses its own default cursor.
        /// </summary>
        public void SetDefaultCursor() => _baseCursorHandler.SetDefaultCursor();

        /// <summary>
        /// Every CursorState must have an entry here; a value added to the enum without one throws
        /// ArgumentOutOfRangeException when set.
        /// </summary>
        private static MouseCursorManager.MouseState Map(CursorState state) =>
            state switch
            {
                CursorState.None => MouseCursorManager.MouseState.None,
                CursorState.Normal => MouseCursorManager.MouseState.Normal,
                CursorState.Link => MouseCursorManager.MouseState.Link,
                CursorState.SelectByColor => MouseCursorManager.MouseState.SelectByColor,
                CursorState.SelectByType => MouseCursorManager.MouseState.SelectByType,
                CursorState.SelectByTypeColor => MouseCursorManager.MouseState.SelectByTypeColor,
                CursorState.SelectByConnected => MouseCursorManager.MouseState.SelectByConnected,
                CursorState.SelectAndRotate => MouseCursorManager.MouseState.SelectAndRotate,
                CursorState.DraggingBrick => MouseCursorManager.MouseState.DraggingBrick,
                CursorState.RotatingBrick => MouseCursorManager.MouseState.RotatingBrick,
                CursorState.PaintBucket => MouseCursorManager.MouseState.PaintBucket,
                CursorState.EyeDropper => MouseCursorManager.MouseState.EyeDropper,
                CursorState.MoveTool => MouseCursorManager.MouseState.MoveTool,
                CursorState.HingeTool => MouseCursorManager.MouseState.HingeTool,
                CursorState.CloneTool => MouseCursorManager.MouseState.CloneTool,
                CursorState.HideTool => MouseCursorManager.MouseState.HideTool,
                CursorState.RulerTool => MouseCursorManager.MouseState.RulerTool,
                CursorState.ConnectTool => MouseCursorManager.MouseState.ConnectTool,
                CursorState.FlexibleElementTool => MouseCursorManager.MouseState.FlexibleElementTool,
                CursorState.CameraPan => MouseCursorManager.MouseState.Camera_Pan,
                CursorState.CameraRotate => MouseCursorManager.MouseState.Camera_Rotate,
                CursorState.ResizeHorizontal => MouseCursorManager.MouseState.Resize_Horizontal,
                CursorState.ResizeVertical => MouseCursorManager.MouseState.Resize_Vertical,
                CursorState.ResizeDiagonalLeftTop => MouseCursorManager.MouseState.Resize_DiagonalLeftTop,
                CursorState.ResizeDiagonalRightTop => MouseCursorManager.MouseState.Resize_DiagonalRightTop,
                CursorState.TutorialNotAllowed => MouseCursorManager.MouseState.Tutorial_NotAllowed,
                CursorState.DraggingComponent => MouseCursorManager.MouseState.DraggingComponent,
                CursorState.TextEdit => MouseCursorManager.MouseState.TextEdit,
                CursorState.HandDefault => MouseCursorManager.MouseState.Hand_Default,
                CursorState.HandGrab => MouseCursorManager.MouseState.Hand_Grab,
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null),
            };
    }
}
