/*
 * Answers whether a given optional feature is turned on.
 */
namespace Studio.Application.Configuration
{
    public interface IFeatureFlags
    {
        bool GetFlag(OptionalFeature feature);
    }
}
