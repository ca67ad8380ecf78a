/// <summary>
/// How an instruction page image fills its box (stored by name).
/// </summary>
public enum Ins_ImageDisplayT
{
    Center,
    Tile,
    Stretch,
    Fit,
    Fill,
}
