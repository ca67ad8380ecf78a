/*
 * Contract that returns a bool together with a panel scale factor and mode.
 */
namespace Studio.UI
{
    using UnityEngine.UIElements;

    public interface IViewScaler
    {
        bool CalculateCustomScaleFactor(out float scaleFactor, out PanelScaleMode scaleMode);
    }
}
