/*
 * Immutable signal carrying one StudioFeatureTag, set once through its constructor.
 */
using Script.Supports;

namespace Script.StudioZenject.Signals
{
    public class FeatureTagActivatedSignal
    {
        public StudioFeatureTag FeatureTag { get; }

        public FeatureTagActivatedSignal(StudioFeatureTag featureTag) => FeatureTag = featureTag;
    }
}
