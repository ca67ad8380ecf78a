using Studio.Presentation.Services;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Imports a set as a building palette.
    /// </summary>
    public interface ILEGOSetImportMethodPalette : ILEGOSetImportMethod
    {
    }
}
