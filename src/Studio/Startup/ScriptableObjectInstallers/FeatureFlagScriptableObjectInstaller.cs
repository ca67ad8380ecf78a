/*
 * Binds IFeatureFlags to the FeatureFlagsDefault asset as a single instance.
 */
using Studio.Application.Configuration;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "FeatureFlagsScriptableObjectInstaller", menuName = "Installers/FeatureFlagsScriptableObjectInstaller")]
    public class FeatureFlagScriptableObjectInstaller : ScriptableObjectInstaller
    {
        public FeatureFlags FeatureFlagsDefault;
        public FeatureFlags FeatureFlagsPartner;

        public override void InstallBindings()
        {
            // FromInstance means every resolve returns this one serialized asset.
            Container.Bind<IFeatureFlags>().FromInstance(FeatureFlagsDefault).AsSingle();
        }
    }
}
