/// <summary>
/// How a click selects. The first five (values 0 to 4) are the modes the selection-tool shortcut cycles through.
/// </summary>
public enum SelectionModeType
{
    Default,
    Color,
    Type,
    ColorNType,
    Connected,
    Rotate,
    Translate,
    Single,
}
