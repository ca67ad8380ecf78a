/*
 * Names the open, closed, extended and collapsed states of an interface element.
 */
namespace Studio.DataModel.Info
{
    public enum UIState
    {
        Open,
        Closed,
        Extended,
        Collapsed,
    }
}
