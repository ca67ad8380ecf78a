/*
 * Registers settings assets and application services in the Zenject container for the studio
 * context. InstallBindings first checks that the required inspector references are set, then binds
 * each setting or service. Many bindings use IfNotBound variants, so a binding made earlier by
 * another installer is kept. Most services are singletons, and those marked NonLazy are created
 * when the container starts rather than on first request. Last, the container is handed to
 * StudioInstaller.Install.
 */
using System;
using System.Text;

using Beltarel.Core;

using SolsaRio;

using PartnerTool.LxfmlSupport;
// LDrawConverter is the older name of the LXFML 9.0 converter, LDrawConverter_V90.
using LDrawConverter = PartnerTool.LxfmlSupport.LDrawConverter_V90;
using Script.PriviNex.Analytics;
using Script.PartnerTool.DebugInfo;

using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Utility;
using Studio.BFF.API;
using Studio.NorveVik;
using Studio.NorveVik.API;
using Studio.NorveVik.Settings.Interfaces;
using Studio.Common.Path;
using Studio.Startup.StaticInstallers;
using Studio.Startup.Utility;

using UnityEngine;

using Zenject;

namespace Studio.Startup.MonoInstallers
{
    public class StudioMonoInstaller : MonoInstaller
    {
        [SerializeField]
        [Expandable(type1: typeof(INorveVikSharedSettings))]
        private ScriptableObject _sharedSettings;

        [SerializeField]
        [Expandable(type1: typeof(IStudioBFFAPIConfiguration))]
        private ScriptableObject _studioBFFAPIConfiguration;

        [SerializeField]
        private DynamicPathBase _defaultAdditionalPartsGroupPath;
        [SerializeField]
        private AnalyticsAPISettings analyticsAPISettings;

        [Tooltip("Path to locally cached Banner Info Data")]
        public DynamicPathBase cachedBannerInfoPath;

        [SerializeField]
        private DynamicPathBase localVersionInfoPath;

        [SerializeField]
        public DynamicPathBase externalEndpointsMapFilePath;

        public override void InstallBindings()
        {
            // Runs first so that a missing reference stops installation before any binding uses
            // it.
            Validate();

            Container.Bind<IAnalyticsAPISettings>().FromInstance(analyticsAPISettings).AsSingle().IfNotBound();

            //We are making bff available for other MonoInstallers project but can't not force other mono installer with a bff property and rather expose it as a parameter.
            //Hence, if no bff config is queued in other mono installers, just add default config into the container.
            if (!Container.HasBinding<IStudioBFFAPIConfiguration>())
            {
                // An asset bound by instance is not built by the container. Queuing it makes
                // Zenject still inject the asset's own members.
                Container.QueueForInject(_studioBFFAPIConfiguration);
                // Binds every interface of the asset's runtime type, not only
                // IStudioBFFAPIConfiguration.
                Container.BindInterfacesTo(_studioBFFAPIConfiguration.GetType())
                    .FromInstance(_studioBFFAPIConfiguration)
                    .AsSingle();
            }

            // The cast throws if the assigned asset does not implement INorveVikSharedSettings.
            // Validate only checks that the reference is set.
            Container.Bind<INorveVikSharedSettings>().FromInstance((INorveVikSharedSettings) _sharedSettings).AsSingle().IfNotBound();
            // The ?. lets each chain stop when the helper returns null, so every IfNotBound helper
            // call here keeps it.
            Container.BindInterfacesToIfNotBound<IGalleryModelService, GalleryModelService>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IBffAccessTokenService, BffAccessTokenService>()?.AsSingle().NonLazy();
            Container.BindInterfacesToIfNotBound<Studio.NorveVik.API.IAnalyticsAPI, Studio.NorveVik.AnalyticsAPI>()?.AsSingle();

            Container.BindInterfacesAndSelfTo<StudioPathInfoManager>().AsSingle().NonLazy().IfNotBound();

            Container.BindInterfacesToIfNotBound<ICurrencyInfoService, CurrencyInfoService>()?.AsSingle().NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<IBrickMetaInfoService, BrickMetaInfoService>()?.AsSingle().NonLazy();

            // Unlike the neighbouring bindings, this one has no IfNotBound guard, so it is
            // registered on every run.
            Container.BindInterfacesAndSelfTo<PartInfoService>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<IPartsGroupInfoService, PartsGroupInfoService>()
                ?.AsSingle()
                .WithArguments(_defaultAdditionalPartsGroupPath)
                .NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<ICoupledBrickService, CoupledBrickService>()
                ?.AsSingle()
                .NonLazy();

            Container.BindInterfacesToIfNotBound<IStudioAnalyticsService, EventTrackingHelper>()
                ?.AsSingle()
                .NonLazy();

            Container.BindInterfacesAndSelfTo<LocalRepository>()
                .AsSingle()
                .WithArguments(localVersionInfoPath)
                .NonLazy();

            Container.BindInterfacesAndSelfTo<SubModelViewManager>().AsSingle().NonLazy();

            Container.BindInterfacesTo<LDrawConverter_V90>().AsSingle();
            Container.BindInterfacesTo<LDrawConverter_V70>().AsSingle();
            // Through the alias at the top of the file, this names LDrawConverter_V90, the same
            // type bound two lines above.
            Container.BindInterfacesTo<LDrawConverter>().AsSingle();

            // Each Create call on the factory gives a new StudioStopwatch as the IStopwatch.
            Container.BindFactory<IStopwatch, IStopwatch.Factory>().To<StudioStopwatch>();

            Container.BindInterfacesAndSelfTo<ExternalEndPointsMapService>()
                .AsSingle()
                .WithArguments(externalEndpointsMapFilePath)
                .NonLazy();

            Container.BindInterfacesToIfNotBound<IExternalLinksService, ExternalLinksService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IThirdPartyServicesStatusService, ThirdPartyServicesStatusService>()
                ?.AsSingle();
            
            Container.Bind<CloudBuildManifest>().AsSingle();

            
            // Called last, so every binding above is already in the container when
            // StudioInstaller.Install runs.
            StudioInstaller.Install(Container);
        }

        /// <summary>
        /// Collects the type names of all unset references into one message and throws once,
        /// instead of failing on the first one.
        /// </summary>
        private void Validate()
        {
            var hasAny = false;

            var stringBuilder = new StringBuilder();

            // Uses the non-short-circuit | so all four checks run and each missing name is
            // appended. For example, with _sharedSettings and localVersionInfoPath unset, the list
            // reads "INorveVikSharedSettings, DynamicPathBase, ".
            if (hasAny =
                IsMissingReference(analyticsAPISettings, typeof(AnalyticsAPISettings), stringBuilder) |
                IsMissingReference(_sharedSettings, typeof(INorveVikSharedSettings), stringBuilder) |
                IsMissingReference(cachedBannerInfoPath, typeof(DynamicPathBase), stringBuilder) |
                IsMissingReference(localVersionInfoPath, typeof(DynamicPathBase), stringBuilder))
            {
                throw new ZenjectException(
                    $"The following settings have not been configured in the MonoInstaller. \n Missing Settings: {stringBuilder}");
            }
        }

        private bool IsMissingReference(object fieldReference, Type type, StringBuilder sb)
        {
            // Unity objects override == so an unassigned or destroyed serialized reference
            // compares equal to null. Other objects get a plain null check.
            if (fieldReference is UnityEngine.Object unityObject ? unityObject != null : fieldReference != null)
            {
                return false;
            }

            // cachedBannerInfoPath and localVersionInfoPath both report as DynamicPathBase, and
            // the last name keeps its trailing separator.
            sb.Append(type.Name + ", ");
            return true;
        }
    }
}
