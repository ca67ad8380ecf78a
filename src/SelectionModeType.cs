/// <summary>
/// How a click selects. The first five (values 0 to 4) are the modes the selection-tool shortcut cycles through.
/// Single is the default mode as the step editor's viewport names it: a click selects the one part hit.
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
    Single = Default,
}
