/*
 * Binds settings and services for the account, gallery, analytics, recommendation and related
 * APIs, and installs StudioInstaller last. Validate runs first and throws one ZenjectException
 * listing every unassigned settings field checked, so a misconfigured scene fails before this
 * installer adds any binding. Many bindings use IfNotBound or the ZenjectUtility helpers, so
 * bindings already in the container win and these act as defaults. The StudioBFF configuration is
 * guarded explicitly. Interface-typed settings are stored as ScriptableObject fields and cast to
 * their interface when bound.
 */
using System;
using System.Reflection;
using System.Text;
using Beltarel.Core;
using SolsaRio;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.StudioZenject;
using Script.Supports;
using Studio.BFF.API;
using Studio.NorveVik;
using Studio.NorveVik.API;
using Studio.NorveVik.Interfaces;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using Studio.Common.Path;
using Studio.DRAVILIX;
using UnityEngine;
using Zenject;
using AnalyticsAPI = Studio.NorveVik.AnalyticsAPI;

public class StudioMonoInstaller : MonoInstaller
{
  [SerializeField]
  private AccountAPISettings accountAPISettings;
  [SerializeField]
  private AnalyticsAPISettings analyticsAPISettings;
  [Tooltip("Path to locally cached Banner Info Data")]
  public DynamicPathBase cachedBannerInfoPath;
  [SerializeField]
  private GalleryAPISettings galleryAPISettings;
  [SerializeField]
  private DynamicPathBase localVersionInfoPath;
  [SerializeField]
  private SessionSettings sessionSettings;
  [SerializeField]
  private WantedListAPISettings wantedListAPISettings;
  [SerializeField]
  [Expandable(false, null, true, false, new[] { typeof(IRecommendationAPISettings) })]
  // ReSharper disable once InconsistentNaming
  private ScriptableObject _recommendationAPISettings;
  [SerializeField]
  [Expandable(false, null, true, false, new[] { typeof(IItemRelationshipAPISettings) })]
  // ReSharper disable once InconsistentNaming
  private ScriptableObject _relationshipAPISettings;
  [SerializeField]
  [Expandable(false, null, true, false, new[] { typeof(INorveVikSharedSettings) })]
  // ReSharper disable once InconsistentNaming
  private ScriptableObject _sharedSettings;
  /// <summary>
  /// Unlike the other interface settings, this one is bound under all interfaces of its runtime
  /// type rather than cast to a single interface.
  /// </summary>
  [SerializeField]
  [Expandable(false, null, true, false, new[] { typeof(IStudioBFFAPIConfiguration) })]
  // ReSharper disable once InconsistentNaming
  private ScriptableObject _studioBFFAPIConfiguration;
  [SerializeField]
  public DynamicPathBase externalEndpointsMapFilePath;
  public override void InstallBindings()
  {
    // Called before any binding, so a missing setting stops installation before this installer has
    // bound anything.
    Validate();
    // SessionSettings has no guard, so it is always bound under all its interfaces.
    Container.BindInterfacesTo<SessionSettings>().FromInstance(sessionSettings).AsSingle();
    // IfNotBound keeps any binding for the same contract that already exists, so these inspector
    // assets serve only as defaults.
    Container.Bind<IGalleryAPISettings>().FromInstance(galleryAPISettings).AsSingle().IfNotBound();
    Container.Bind<IAccountAPISettings>().FromInstance(accountAPISettings).AsSingle().IfNotBound();
    Container.Bind<IAnalyticsAPISettings>().FromInstance(analyticsAPISettings).AsSingle().IfNotBound();
    Container.Bind<IWantedListAPISettings>().FromInstance(wantedListAPISettings).AsSingle().IfNotBound();

    if (!Container.HasBinding<IStudioBFFAPIConfiguration>())
    {
      // The instance is queued for injection and then bound under every interface of its concrete
      // type, which GetType supplies at runtime.
      Container.QueueForInject(this._studioBFFAPIConfiguration);
      Container.BindInterfacesTo(this._studioBFFAPIConfiguration.GetType()).FromInstance(this._studioBFFAPIConfiguration).AsSingle();
    }

    // These are direct casts: a null field passes through as null, and an asset that lacks the
    // interface throws InvalidCastException during installation.
    Container.Bind<INorveVikSharedSettings>().FromInstance((INorveVikSharedSettings)_sharedSettings).AsSingle().IfNotBound();
    Container.Bind<IRecommendationAPISettings>().FromInstance((IRecommendationAPISettings)_recommendationAPISettings).AsSingle().IfNotBound();
    Container.Bind<IItemRelationshipAPISettings>().FromInstance((IItemRelationshipAPISettings)_relationshipAPISettings).AsSingle().IfNotBound();
    // NonLazy creates these at container start, and IfNotBound skips the binding entirely when the
    // type is already bound.
    Container.BindInterfacesAndSelfTo<GalleryModelAPI>().AsSingle().NonLazy().IfNotBound();
    Container.BindInterfacesAndSelfTo<GalleryAPI>().AsSingle().NonLazy().IfNotBound();
    ZenjectUtility.BindInterfacesToIfNotBound<IGalleryModelService, GalleryModelService>(Container)?.AsSingle();
    Container.BindInterfacesAndSelfTo<AccountAPI>().AsSingle().NonLazy();
    ZenjectUtility.BindInterfacesToIfNotBound<IPriviNexLoginService, PriviNexLoginService>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IAnalyticsAPI, AnalyticsAPI>(Container)?.AsSingle();
    Container.BindInterfacesAndSelfTo<StudioPathInfoManager>().AsSingle().NonLazy().IfNotBound();
    ZenjectUtility.BindInterfacesAndSelfToIfNotBound<IBrickMetaInfoManager, BLBrickMetaInfoManager>(Container)?.AsSingle().NonLazy();
    Container.BindInterfacesAndSelfTo<PartIdInfoManager>().AsSingle().NonLazy();
    ZenjectUtility.BindInterfacesToIfNotBound<IStudioAnalyticsService, EventTrackingHelper>(Container)?.AsSingle().NonLazy();
    Container.BindInterfacesAndSelfTo<PriviNexManager>().AsSingle().NonLazy();
    // LocalRepository receives the path asset itself, not its Path string.
    Container.BindInterfacesAndSelfTo<LocalRepository>().AsSingle().WithArguments(this.localVersionInfoPath).NonLazy();
    Container.BindInterfacesAndSelfTo<SubModelViewManager>().AsSingle().NonLazy();
    Container.BindInterfacesTo<LDrawConverter_V70>().AsSingle();
    Container.BindInterfacesTo<LDrawConverter>().AsSingle();
    // No scope is given, so each Create call on the stopwatch factory builds a new
    // StudioStopwatch.
    Container.BindFactory<IStopwatch, IStopwatch.Factory>().To<StudioStopwatch>();
    Container.BindInterfacesAndSelfTo<ExternalEndPointsMapService>().AsSingle().WithArguments(externalEndpointsMapFilePath).NonLazy();
    ZenjectUtility.BindInterfacesToIfNotBound<IExternalLinksService, ExternalLinksService>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IThirdPartyServicesStatusService, ThirdPartyServicesStatusService>(Container)?.AsSingle();

    // Installed last, after every binding above has been added, so any IfNotBound or HasBinding
    // checks it makes see those bindings.
    Container.Install<StudioInstaller>();
  }
  private void Validate()
  {
    var isAnyValueMissing = false;
    var sb = new StringBuilder();

     // The non-short-circuit | runs every check, so the exception lists all missing fields at
     // once. For example, two missing paths add "DynamicPathBase, " twice.
     isAnyValueMissing = isAnyValueMissing
                            | IsMissingReference(sessionSettings, typeof(SessionSettings), sb)
                            | IsMissingReference(galleryAPISettings, typeof(GalleryAPISettings), sb)
                            | IsMissingReference(accountAPISettings, typeof(AccountAPISettings), sb)
                            | IsMissingReference(analyticsAPISettings, typeof(AnalyticsAPISettings), sb)
                            | IsMissingReference(wantedListAPISettings, typeof(WantedListAPISettings), sb)
                            | IsMissingReference(_sharedSettings, typeof(INorveVikSharedSettings), sb)
                            | IsMissingReference(_recommendationAPISettings, typeof(IRecommendationAPISettings), sb)
                            | IsMissingReference(_relationshipAPISettings, typeof(IItemRelationshipAPISettings), sb)
                            | IsMissingReference(cachedBannerInfoPath, typeof(DynamicPathBase), sb)
                            | IsMissingReference(localVersionInfoPath, typeof(DynamicPathBase), sb);

    // Interface-typed fields are reported by interface name, e.g. "INorveVikSharedSettings, ".
    if (isAnyValueMissing)
    {
      throw new ZenjectException(string.Format("The following settings have not been configured in the MonoInstaller. \n Missing Settings: {0}", (object) sb));
    }
  }
  private bool IsMissingReference(object fieldReference, Type type, StringBuilder sb)
  {
    // The field is compared as a plain object, so only a true null reference is reported and
    // Unity's overloaded null check is not used here.
    if (fieldReference != null) return false;

    sb.Append(type.Name + ", ");
    return true;
  }
}
