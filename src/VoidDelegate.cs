/// <summary>
/// A notification with no arguments, used for the change events of palettes, panels and
/// instruction data.
/// </summary>
public delegate void VoidDelegate();
