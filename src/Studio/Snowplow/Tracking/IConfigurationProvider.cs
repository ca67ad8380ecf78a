/*
 * Supplies the tracking configuration asynchronously through a UniTask.
 */
using Cysharp.Threading.Tasks;

namespace Studio.Snowplow.Tracking
{
    public interface IConfigurationProvider
    {
        UniTask<IConfiguration> GetConfigurationAsync();
    }
}
