/*
 * Sets up the scene container for instruction mode: the shared instruction-maker bindings, the
 * mode marker and context, FPS reporting, a per-platform shortcut map and the scene's mouse cursor
 * manager.
 */
using Script.Services;
using Script.Services.ApplicationContextService;
using Script.Services.FPSReportingService;
using Script.StudioZenject;
using UnityEngine;
using Zenject;

public class InstructionMakerMonoInstaller : MonoInstaller
{
    [Tooltip("Mouse Cursor Manager instance")]
    [SerializeField]
    private MouseCursorManager _mouseCursorManager = null;
    [Tooltip("Static Keyboard Shortcuts for Mac")]
    public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForMac = null;
    [Tooltip("Static Keyboard Shortcuts for Windows")]
    public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForWindows = null;

    public override void InstallBindings()
    {
        InstructionMakerInstaller.Install(Container);
        Container.BindInterfacesTo<InstructionModeContextService>().AsSingle();
        Container.Bind<StudioMode>().FromInstance(StudioMode.Instruction);
        // NonLazy creates the reporting service when the container is built rather than on first
        // request; its config goes in through WithArguments.
        Container.BindInterfacesTo<InstructionModeFPSReportingService>().AsSingle()
            .WithArguments(new FPSReportingServiceConfig(fpsThresholdTimeSec: 6000, minimalFpsThreshold: 1000)).NonLazy();

        // Only the macOS editor and player get the Mac shortcuts; every other platform gets the
        // Windows set.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().
                WithArguments(staticKeyboardShortcutsForMac);
        }
        else
        {
            Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().
                WithArguments(staticKeyboardShortcutsForWindows);
        }

        // Binds the object assigned in the Inspector rather than creating a new one.
        Container.BindInterfacesTo<MouseCursorManager>().FromInstance(_mouseCursorManager).AsSingle();
    }
}
