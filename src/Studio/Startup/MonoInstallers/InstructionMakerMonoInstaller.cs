/*
 * Sets up the dependency-injection bindings for the instruction-making mode. It first runs
 * InstructionMakerInstaller and then binds the mode context, the StudioMode value, FPS reporting,
 * keyboard shortcut preferences and the shortcut map, which is chosen by the runtime platform. The
 * mouse cursor manager and the brick material configuration come from serialized scene references.
 * The last four bindings go through IfNotBound helpers, so any binding of those interfaces that
 * already exists when this installer runs is kept instead.
 */
using Beltarel.Core;
using Serilog;
using Studio.Application.Analytics.FPSReporting;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Services;
using Studio.Application.Services.InstructionMaker;
using Studio.Application.Utility;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using Studio.Presentation.Configuration;
using Studio.Presentation.Services;
using Studio.Startup.PreferenceInstallers;
using Studio.Startup.StaticInstallers;
using Studio.Startup.Utility;
using Studio.UI.Handler;
using Studio.View.Data;
using UI_Script.Toolkit;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
     public class InstructionMakerMonoInstaller : MonoInstaller
     {
          [SerializeField]
          private MouseCursorManager _mouseCursorManager;

          [FormerlySerializedAs( "staticKeyboardShortcutsForMac" )]
          [SerializeField]
          private StaticKeyboardShortcutsScriptableObject _staticKeyboardShortcutsForMac;
          [FormerlySerializedAs( "staticKeyboardShortcutsForWindows" )]
          [SerializeField]
          private StaticKeyboardShortcutsScriptableObject _staticKeyboardShortcutsForWindows;

          [Expandable]
          [SerializeField]
          private Presentation.Configuration.BrickMaterialConfiguration _brickMaterialConfiguration;

          public override void InstallBindings()
          {
               // Runs first, so the IfNotBound calls further down see whatever this installer has
               // already bound.
               Installer<InstructionMakerInstaller>.Install(Container);

               Container
                    .BindInterfacesTo<Script.Services.ApplicationContextService.InstructionModeContextService>()
                    .AsSingle();

               Container
                    .Bind<StudioMode>()
                    .FromInstance( StudioMode.InstructionMode );

               // NonLazy makes the container create the service when it starts instead of on first
               // resolve; the two numbers are handed to the service unchanged through its config.
               Container
                    .BindInterfacesTo<Script.Services.FPSReportingService.InstructionModeFPSReportingService>()
                    .AsSingle()
                    .WithArguments( new FPSReportingServiceConfig( 6000, 1000 ) )
                    .NonLazy();
               
               // The instance is read from Ins_KeyboardShortcutPref of the resolved Preferences,
               // so Preferences must be bound in this container or a parent when
               // KeyboardShortcutPreferences is resolved.
               Container.Bind<KeyboardShortcutPreferences>()
                    .FromMethod( c => c.Container.Resolve<Preferences>().Ins_KeyboardShortcutPref );

               // Only the macOS editor and player get the Mac shortcut table; every other platform
               // falls to the default branch and gets the Windows table.
               switch ( UnityEngine.Application.platform )
               {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                         Container
                              .BindInterfacesTo<KeyboardShortcutsMapService>()
                              .AsSingle()
                              .WithArguments( _staticKeyboardShortcutsForMac );

                         break;
                    default:
                         Container
                              .BindInterfacesTo<KeyboardShortcutsMapService>()
                              .AsSingle()
                              .WithArguments( _staticKeyboardShortcutsForWindows );

                         break;
               }

               Container.BindInterfacesTo<MouseCursorManager>()
                    .FromInstance( _mouseCursorManager )
                    .AsSingle();

               // The ?. applies AsSingle only when the helper returns a binder, so an existing
               // binding is left as it is.
               Container
                    .BindInterfacesToIfNotBound<IInstructionModeStateService, InstructionModeStateService>()
                    ?.AsSingle();
               
               // Because ?. short-circuits the whole chain, FromInstance and AsSingle are both
               // skipped when IBrickMaterialConfiguration is already bound, and the serialized
               // asset is then not used.
               Container.BindInterfacesToIfNotBound<IBrickMaterialConfiguration, Presentation.Configuration.BrickMaterialConfiguration>()
                    ?.FromInstance(_brickMaterialConfiguration)
                    .AsSingle();
               
               Container
                    .BindInterfacesToIfNotBound<IBrickMaterialService, BrickMaterialServiceInstructionMode>()
                    ?.AsSingle();

               Container
                    .BindInterfacesToIfNotBound<ICursorHandler<CursorState>, StudioCursorHandler>()
                    ?.AsSingle();
          }
     }
}
