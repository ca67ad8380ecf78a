/*
 * Immutable holder of one StudioFeatureTag, which the using alias here binds to the
 * Script.Supports type.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using Studio.DataModel.BackendData;

namespace Studio.Application.Signals
{
    public class FeatureTagActivatedSignal
    {
        public FeatureTagActivatedSignal(StudioFeatureTag featureTag)
        {
            FeatureTag = featureTag;
        }

        public StudioFeatureTag FeatureTag { get; }
    }
}
