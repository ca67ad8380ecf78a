/// <summary>
/// The build-mode tool in use (BelleMexConfig.ToolMode); Select is the default.
/// </summary>
public enum ToolModeT
{
    Select,
    Move,
    Hinge,
    Clone,
    Hide,
    PaintBucket,
    EyeDropper,
    Hand,
    Ruler,
    ConnectTool,
    FlexibleElementTool,
    Brush,
    Normal,
}
