/*
 * Lists the cursor states the view can show: plain pointing, link, selection modes, brick dragging
 * and rotating, editing tools, camera moves, resize edges and hand cursors.
 */
namespace Studio.View.Data
{
  public enum CursorState
  {
    /// <summary>
    /// None is value zero, so an unset CursorState field holds it.
    /// </summary>
    None,
    Normal,
    Link,
    SelectByColor,
    SelectByType,
    SelectByTypeColor,
    SelectByConnected,
    SelectAndRotate,
    DraggingBrick,
    RotatingBrick,
    PaintBucket,
    EyeDropper,
    MoveTool,
    HingeTool,
    CloneTool,
    HideTool,
    RulerTool,
    ConnectTool,
    FlexibleElementTool,
    CameraPan,
    CameraRotate,
    ResizeHorizontal,
    ResizeVertical,
    ResizeDiagonalLeftTop,
    ResizeDiagonalRightTop,
    TutorialNotAllowed,
    DraggingComponent,
    TextEdit,
    HandDefault,
    HandGrab
  }
}
