/*
 * Immutable wrapper around one StudioColor, fixed at construction and exposed read-only.
 */
using Studio.DataModel.Info;

namespace Studio.Application.Signals
{
    public class BuildingPaletteColorChangedSignal
    {
        public BuildingPaletteColorChangedSignal(StudioColor color)
        {
            Color = color;
        }

        public StudioColor Color { get; }
    }
}
