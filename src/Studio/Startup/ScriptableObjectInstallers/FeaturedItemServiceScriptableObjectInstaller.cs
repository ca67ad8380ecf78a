/*
 * Binds featured-item service settings and the service itself, keeping any binding the container
 * already has for either.
 */
using Studio.Application.Services.Backend;
using Studio.Startup.Utility;
using UnityEngine;
using Zenject;

namespace Studio.Startup.ScriptableObjectInstallers
{
    [CreateAssetMenu(fileName = "FeaturedItemServiceScriptableObjectInstaller", menuName = "Installers/FeaturedItemServiceScriptableObjectInstaller")]
    public class FeaturedItemServiceScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// The initializer ensures a new installer carries a settings object before any values are
        /// assigned in the Inspector.
        /// </summary>
        [SerializeField]
        private FeaturedItemServiceSettings _settings = new FeaturedItemServiceSettings();

        public override void InstallBindings()
        {
            // An existing settings binding takes precedence, and this asset's settings are then
            // ignored.
            if (!Container.HasBinding<FeaturedItemServiceSettings>())
            {
                Container.BindInstance(_settings);
            }

            ZenjectUtility.BindInterfacesToIfNotBound<IFeaturedItemService, FeaturedItemService>(Container)?.AsSingle();
        }
    }
}
