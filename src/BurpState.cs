/// <summary>
/// The phase of a burp (short pop-up) animation.
/// </summary>
public enum BurpState
{
    Hide,
    Show,
    Done,
}
