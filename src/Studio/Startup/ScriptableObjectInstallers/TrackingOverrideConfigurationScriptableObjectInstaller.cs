/*
 * In the editor only, binds a fixed copy of the tracking overrides from this asset as
 * ITrackingOverrideConfiguration. In a player build this installer binds nothing.
 */
using Studio.Application.Services.StudioSnowplowTracking;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(menuName = "Studio/Tracking/Tracking Override Configuration")]
    public class TrackingOverrideConfigurationScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Tooltip("Enable to use the following configured overrides.")]
        [SerializeField]
        private bool _enable;

        /// <summary>
        /// The header text only describes the setting; the endpoint actually used is the string in
        /// _snowplowCollectorEndpoint.
        /// </summary>
        [Header("Enabling this will override and set the default Snowplow Collector Endpoint to localhost:9090.\n" +
            "If disabled then the Snowplow Collector Endpoint will be set to the one configured in the TrackingConfigurationProvider.")]

        [SerializeField]
        private bool _enableLocalSnowplowMicroTesting = true;

        [SerializeField]
        private string _snowplowCollectorEndpoint = "localhost:9090";

        /// <summary>
        /// These getters expose the serialized values straight from the asset, unlike the copy that
        /// gets bound.
        /// </summary>
        public bool Enable => _enable;

        public string SnowplowCollectorEndpoint => _snowplowCollectorEndpoint;

        public bool EnableLocalSnowplowMicroTesting => _enableLocalSnowplowMicroTesting;

        public override void InstallBindings()
        {
            // Outside the editor, nothing is bound here, so consumers must get
            // ITrackingOverrideConfiguration from elsewhere or do without it.
            if (UnityEngine.Application.isEditor)
            {
                // The values are copied when the bindings are installed, so later inspector edits
                // do not reach the bound instance.
                TrackingOverrideConfiguration trackingOverrideConfiguration = new TrackingOverrideConfiguration()
                {
                    Enable = _enable,
                    EnableLocalSnowplowMicroTesting = _enableLocalSnowplowMicroTesting,
                    SnowplowCollectorEndpoint = _snowplowCollectorEndpoint,
                };
                Container
                    .Bind<ITrackingOverrideConfiguration>()
                    .FromInstance(trackingOverrideConfiguration)
                    .AsSingle();
            }
        }

        /// <summary>
        /// Because this class is private and nested, only this installer can create it.
        /// </summary>
        private class TrackingOverrideConfiguration : ITrackingOverrideConfiguration
        {
            public bool Enable { get; set; }
            public bool EnableLocalSnowplowMicroTesting { get; set; }
            public string SnowplowCollectorEndpoint { get; set; }

            public TrackingOverrideConfiguration()
            {

            }
        }
    }
}
