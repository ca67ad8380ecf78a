/*
 * Declares one query that returns the ModelContext of the loaded model.
 */
using Studio.DataModel.Contexts;

namespace Studio.Application.Analytics.Context
{
    public interface IModelContextService
    {
        ModelContext GetLoadedModelContext();
    }
}
