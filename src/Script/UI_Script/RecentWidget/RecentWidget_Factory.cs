using Zenject;

namespace Script.UI_Script.RecentWidget
{
    /// <summary>
    /// Zenject factory that creates the recent-parts window.
    /// </summary>
    public class RecentWidget_Factory : PlaceholderFactory<RecentWidget>
    {
    }
}
