/*
 * Exposes the building palette's current color as an observable value.
 */
using Studio.Common.Observables;
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    public interface IBuildingPaletteService
    {
        IObservableValue<StudioColor> BuildingPaletteColor { get; }
    }
}
