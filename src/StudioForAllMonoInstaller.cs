/*
 * Builds the build-mode dependency graph in three steps: it installs StudioForAllInstaller, checks
 * that the inspector-assigned assets are present, and then binds the services that use them.
 * Serialized paths and scriptable objects are passed to services as constructor arguments or bound
 * as instances. Without the check, an empty inspector slot would appear later as a failed resolve
 * or a null dereference. Validate turns that into one ZenjectException naming every missing type.
 * The keyboard shortcut map is chosen by the running platform.
 */
using System;
using System.Reflection;
using System.Text;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.Services.ApplicationContextService;
using Script.Services.GalleryCategoryService;
using Script.Services.VideoPlayback;
using Script.Services.WantedLists;
using Script.StudioZenject;
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.RightPanel.ColorPalette;
using Script.UI_Script.RightPanel.StepList;
using Studio.NorveVik;
using Studio.NorveVik.API;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

public class StudioForAllMonoInstaller : MonoInstaller
{
  [Tooltip("Mouse Cursor Manager instance")]
  [SerializeField]
  private MouseCursorManager _mouseCursorManager;
  [Tooltip("Path to locally cached Sketchfab Data Path")]
  public DynamicPathBase cachedSketchfabDataPath;
  [Tooltip("ColorPalette Filter Config scriptable object")]
  public ColorPaletteFilterConfig colorPaletteFilterConfigScriptableObject;
  [Tooltip("Path where contest building palettes are downloaded.")]
  [SerializeField]
  private DynamicPathBase contestBuildingPaletteDirectory;
  [Tooltip("Settings object for MyCollection API")]
  public MyCollectionAPISettings myCollectionAPISettings;
  [Tooltip("Path to My Collection Palette File")]
  [SerializeField]
  private DynamicPathBase myCollectionPaletteFile;
  [Tooltip("My collection palette LearnMore URL scriptable object")]
  public DynamicPathBase myCollectionPaletteLearnMoreURL;
  [Tooltip("Static Keyboard Shortcuts for Mac")]
  public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForMac;
  [Tooltip("Static Keyboard Shortcuts for Windows")]
  public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForWindows;
  [Tooltip("StepList Filter Config scriptable object")]
  public StepListFilterConfig stepListFilterConfigScriptableObject;

  public override void InstallBindings()
  {
    Container.Install<StudioForAllInstaller>();
    // Validate runs before the Path reads below, so an unassigned palette path asset stops
    // installation with a readable message instead of a NullReferenceException.
    Validate();
    Container.BindInterfacesTo<BuildModeContextService>().AsSingle();
    // Marks this container as build mode for anything that injects StudioMode.
    Container.Bind<StudioMode>().FromInstance(StudioMode.Build);
    Container.BindInterfacesTo<GalleryCategoryService>().AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IWantedListUploadService, WantedListUploadService>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IWantedListConverter, WantedListConverter>(Container)?.AsSingle();
    // The container argument is ignored, and each Create call builds a new TryAgainWindow from the
    // data's content and title.
    Container.BindFactory<ITryAgainDialog.InitializationData, ITryAgainDialog, ITryAgainDialog.Factory>().FromMethod((Func<DiContainer, ITryAgainDialog.InitializationData, ITryAgainDialog>) ((_, data) => TryAgainWindow.Instantiate(data.Content, data.Title)));
    Container.BindInterfacesAndSelfTo<MyCollectionAPI>().AsSingle().WithArguments(myCollectionAPISettings).IfNotBound();
    ZenjectUtility.BindInterfacesToIfNotBound<IRecommendationAPI, RecommendationAPI>(Container)?.AsSingle();
    ZenjectUtility.BindInterfacesToIfNotBound<IWantedListAPI, WantedListAPI>(Container)?.AsSingle();
    Container.BindInterfacesAndSelfTo<SketchfabManager>().AsSingle().WithArguments(cachedSketchfabDataPath).NonLazy();
    // The resolved path strings are passed rather than the path assets, so the database receives
    // the values read at install time.
    Container.BindInterfacesAndSelfTo<PaletteDataBase>().AsSingle().WithArguments(contestBuildingPaletteDirectory.Path, myCollectionPaletteFile.Path);
    Container.BindInterfacesAndSelfTo<Script.Services.PriviNexLoginDialogService>().AsSingle();
    Container.BindInterfacesAndSelfTo<ColorPaletteFilterConfig>().FromInstance(colorPaletteFilterConfigScriptableObject).AsSingle();
    // Queues the scriptable-object instance so the container fills its injected members during
    // initialization.
    Container.QueueForInject(colorPaletteFilterConfigScriptableObject);
    Container.BindInterfacesAndSelfTo<StepListFilterConfig>().FromInstance(stepListFilterConfigScriptableObject).AsSingle();
    Container.BindInterfacesTo<MyCollectionPaletteService>().AsSingle().WithArguments(myCollectionPaletteLearnMoreURL.Path).NonLazy();
    Container.BindInterfacesAndSelfTo<FlexibleBrickManager>().AsSingle().NonLazy();
    // Binds the existing static instance, and IfNotBound leaves any binding already present in
    // place.
    Container.BindInterfacesTo<CustomPartsManager>().FromInstance(CustomPartsManager.Instance).AsSingle().IfNotBound();
    ZenjectUtility.BindInterfacesToIfNotBound<IPlayingVideoFactory<RenderTexture>, VideoOnRenderTextureFactory>(Container)?.AsSingle();
    // Only the two OSX platforms get the Mac map, and every other platform falls through to the
    // Windows map.
    switch (Application.platform)
    {
      case RuntimePlatform.OSXEditor:
      case RuntimePlatform.OSXPlayer:
        Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(staticKeyboardShortcutsForMac);
        break;
      default:
        Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(staticKeyboardShortcutsForWindows);
        break;
    }
    Container.BindInterfacesTo<MouseCursorManager>().FromInstance(_mouseCursorManager).AsSingle();
  }

  private void Validate()
  {
    var isAnyValueMissing = false;
    var sb = new StringBuilder();

     // The non-short-circuit | makes every check run, so each missing field is appended. For
     // example, a missing Sketchfab path and palette file produce "DynamicPathBase,
     // DynamicPathBase, ", trailing separator included.
     isAnyValueMissing = isAnyValueMissing
                         | IsMissingReference(cachedSketchfabDataPath, typeof(DynamicPathBase), sb)
                         | IsMissingReference(colorPaletteFilterConfigScriptableObject, typeof(ColorPaletteFilterConfig), sb)
                         | IsMissingReference(stepListFilterConfigScriptableObject, typeof(StepListFilterConfig), sb)
                         | IsMissingReference(myCollectionAPISettings, typeof(MyCollectionAPISettings), sb)
                         | IsMissingReference(myCollectionPaletteFile, typeof(DynamicPathBase), sb)
                         | IsMissingReference(contestBuildingPaletteDirectory, typeof(DynamicPathBase), sb);

    if (isAnyValueMissing)
    {
      throw new ZenjectException(string.Format("The following settings have not been configured in the MonoInstaller. \n Missing Settings: {0}", (object) sb));
    }
  }
  private bool IsMissingReference(object fieldReference, Type type, StringBuilder sb)
  {
    // Unity objects are compared with Unity's overloaded equality, so an unassigned or destroyed
    // asset counts as missing, while other values are checked for plain null.
    if (fieldReference is UnityEngine.Object unityObject ? unityObject != null : fieldReference != null) return false;

    sb.Append(type.Name + ", ");
    return true;
  }
}
