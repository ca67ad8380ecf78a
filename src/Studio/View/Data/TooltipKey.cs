/*
 * Keys that identify tooltips, with None as the zero default.
 */
namespace Studio.View.Data
{
  public enum TooltipKey
  {
    None,
    NewFile,
    OpenFile,
    CloseTab,
    Duplicate,
    Delete,
    PositionSnaps
  }
}
