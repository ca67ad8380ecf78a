/*
 * Adds a binding condition that applies a binding only while a feature flag is in the wanted
 * state.
 */
using Studio.Application.Configuration;
using Zenject;

namespace Studio.Startup.Utility
{
	public static class FeatureFlagBindingExtensions
	{
		public static CopyNonLazyBinder WhenFeatureFlag(this ConditionCopyNonLazyBinder binder, OptionalFeature feature, bool shouldBeOn = true)
		{
			// IFeatureFlags is resolved and the flag read each time the condition is checked
			// during resolution, not at install time. With shouldBeOn false, the binding applies
			// only while the flag is off.
			return binder.When(c => c.Container.Resolve<IFeatureFlags>().GetFlag(feature) == shouldBeOn);
		}
	}
}
