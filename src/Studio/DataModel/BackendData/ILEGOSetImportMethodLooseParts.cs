using Studio.Presentation.Services;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Imports a set as loose parts into the model.
    /// </summary>
    public interface ILEGOSetImportMethodLooseParts : ILEGOSetImportMethod
    {
    }
}
