/*
 * Declares one query that returns the ApplicationContext, for analytics use.
 */
using Studio.DataModel.Contexts;

namespace Studio.Application.Analytics.Context
{
    public interface IApplicationContextService
    {
        ApplicationContext GetApplicationContext();
    }
}
