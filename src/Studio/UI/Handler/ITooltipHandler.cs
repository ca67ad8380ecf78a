/*
 * Contract for showing and hiding tooltips from data, and for deciding whether a click should stop
 * propagating.
 */
namespace Studio.UI.Handler
{
    using UnityEngine;

    public interface ITooltipHandler<in TData>
    {
        bool ShouldStopClickPropagation(TData data);

        void ShowTooltip(TData data, string defaultText = null);

        void HideTooltip();
    }
}
