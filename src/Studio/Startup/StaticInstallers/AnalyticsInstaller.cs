/*
 * Registers analytics and tracking services in the Zenject container. The configuration provider
 * and analytics API go through the if-not-bound extension. The signal mapper, context enricher,
 * tracker decorator and tracking service are bound directly, all as singletons.
 */
namespace Studio.Startup.StaticInstallers
{
    using Studio.BFF.API;
    using Studio.Application.Mapping.StudioSnowplowTracking;
    using Studio.Application.Services.StudioSnowplowTracking;    
    using Studio.Application.Services.StudioSnowplowTracking.Enricher;
    using Studio.Application.Utility;
    using Studio.Startup.Utility;
    using Studio.Snowplow.Tracking;
    using Script.Services.Analytics;
    using Script.Services.Tracking;
    using Script.Services.Tracking.SignalMapper;
    using Services;
    using Zenject;
    using Script.Services.Tracking.Enricher;

    public class AnalyticsInstaller : Installer<AnalyticsInstaller>
    {      
        public override void InstallBindings()
        {
            // The null-conditional call applies singleton scope only when the extension returns a
            // binding; a null result skips scoping without throwing.
            Container.BindInterfacesToIfNotBound<IConfigurationProvider, TrackingConfigurationProvider>()?.AsSingle();
            Container.BindInterfacesToIfNotBound<IAnalyticsAPI, AnalyticsAPI>()?.AsSingle();
            Container.Bind<ISignalToTrackingContextMapper>().To<ApplicationStartMapper>().AsSingle();
            Container.Bind<ITrackingContextEnricher>().To<ExperienceContextEnricher>().AsSingle();

            Container.BindInterfacesTo<LEGOSnowplowTrackerDecorator>().AsSingle();
            Container.BindInterfacesAndSelfTo<LEGOSnowplowTrackingService>()?.AsSingle();
        }
    }
}
