// The program's start: the engine player's part that loads the scenes and runs the player loop.
// Scene files are engine assets that are not shipped, so each scene's context and installers are
// made here (SceneBuilder), as the scene would hold them; standard input stands in for the
// keyboard and mouse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Zenject;

namespace Studio.Start
{
    public static class Program
    {
        private const string MonoInstallers = "Studio.Startup.MonoInstallers.";
        private const string ObjectInstallers = "Studio.Startup.ScriptableObjectInstallers.";
        private const string UIInstallers = "Studio.Startup.UIInstallers.";

        private static DataFolders s_Folders;

        public static int Main(string[] args)
        {
            // The program is built for the Windows and Mac players; here it runs as the Windows player,
            // whose menu bar is an NGUI object and whose native window functions have stand-ins.
            if (Environment.GetEnvironmentVariable("UNITYENGINE_PLATFORM") == null)
            {
                Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", "WindowsPlayer");
            }
            var dataRoot = Environment.GetEnvironmentVariable("STUDIO_DATA") ?? Path.Combine(UnityEngine.Application.persistentDataPath, "Data");
            // Every back end the settings name is looked for on this machine.
            var backendUrl = (Environment.GetEnvironmentVariable("STUDIO_BACKEND_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');
            s_Folders = new DataFolders(dataRoot, backendUrl);
            // The Windows machine's shared program-data folder, where the program keeps the photorealistic renderer's files.
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Environment.GetEnvironmentVariable("ALLUSERSPROFILE") ?? Path.Combine(s_Folders.Root, "ProgramData"));
            // The Windows user's Documents folder (.NET here reads it from XDG_DOCUMENTS_DIR and gives "" while it is missing).
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR") ?? Path.Combine(s_Folders.Root, "Documents")).FullName);
            // The Windows user's local application data (.NET here reads it from XDG_DATA_HOME and gives "" while it is missing).
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Environment.GetEnvironmentVariable("XDG_DATA_HOME") ?? Path.Combine(s_Folders.Root, "LocalApplicationData")).FullName);
            // The model-sharing site's address (the site's stand-in is part of the back end's).
            Environment.SetEnvironmentVariable(SketchfabManager.ApiUrlEnvironmentVariable, Environment.GetEnvironmentVariable(SketchfabManager.ApiUrlEnvironmentVariable) ?? backendUrl + "/sketchfab");
            // The program's test-server setting, a file in its own folder, points its download and
            // parts-update servers at this machine too.
            File.WriteAllText(Path.Combine(DataFolders.AppFolder, "TestServer2.txt"), $"{backendUrl}/Studio2.0");
            Debug.Log($"[start] data folder {s_Folders.Root}, back end {backendUrl}, arguments: {string.Join(" ", args)}");

            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, s_Folders);
            EngineLoop.RegisterScene(0, "Initialization", BuildInitializationScene);
            EngineLoop.RegisterScene(1, "BuildMode", BuildBuildModeScene);
            EngineLoop.RegisterScene(2, "InstructionMode", BuildInstructionModeScene);

            PlayerThreads.Install();
            var input = new Thread(ReadInput) { IsBackground = true, Name = "input" };
            input.Start();

            EngineLoop.Start(0);
            EngineLoop.Run();
            Debug.Log("[start] quit");
            // The player's quit ends the process, whatever threads the program still runs.
            Environment.Exit(EngineLoop.ExitCode);
            return EngineLoop.ExitCode;
        }

        private static void BuildProjectContext()
        {
            if (ProjectContext.HasInstance)
            {
                return;
            }
            var gameObject = new GameObject("ProjectContext");
            gameObject.SetActive(false);
            var context = gameObject.AddComponent<ProjectContext>();
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            context.ScriptableObjectInstallers = ObjectInstallersOf(
                ObjectInstallers + "PreferencesScriptableObjectInstaller",
                ObjectInstallers + "FeatureFlagScriptableObjectInstaller",
                ObjectInstallers + "LoggerInstaller",
                ObjectInstallers + "PovRayRendererScriptableObjectInstaller",
                ObjectInstallers + "PhotorealisticRendererPathScriptableObjectInstaller",
                ObjectInstallers + "ColladaExporterPathsScriptableObjectInstaller",
                ObjectInstallers + "CustomColorPathScriptableObjectInstaller",
                ObjectInstallers + "FPSMonitoringServiceScriptableObjectInstaller",
                ObjectInstallers + "TrackingOverrideConfigurationScriptableObjectInstaller");
            context.Installers = MonoInstallersOn(gameObject,
                MonoInstallers + "StudioPathMonoInstaller",
                MonoInstallers + "NetworkingMonoInstaller",
                MonoInstallers + "RenderManagerMonoInstaller",
                MonoInstallers + "StudioMonoInstaller");
            gameObject.SetActive(true);
        }

        /// <summary>The scene's NGUI root, under which the overlay installer puts the dialogs' shadow panel.</summary>
        private static GameObject BuildUIRoot()
        {
            var root = new GameObject("UI Root");
            root.AddComponent<UIRoot>();
            // Its panel spans the screen, so what is anchored to the root takes the screen's size.
            root.AddComponent<UIPanel>();
            DialogPrefabs.OverlayPanels(root);
            return root;
        }

        /// <summary>
        /// Build mode's part of the UI root: the camera that sees the NGUI widgets, and beside it the
        /// panel that makes the 3D viewports from its prefab (stretched over the root; the layout
        /// moves its sides clear of the side and bottom panels).
        /// </summary>
        private static void BuildViewports(GameObject uiRoot)
        {
            var uiCamera = new GameObject("Camera_UI");
            uiCamera.transform.SetParent(uiRoot.transform, false);
            // NGUI's camera: orthographic over the screen's pixels around the root, sending events to the UI layer.
            var camera = uiCamera.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = Screen.height / 2f;
            camera.nearClipPlane = -10f;
            camera.farClipPlane = 10f;
            uiCamera.AddComponent<UICamera>().eventReceiverMask = 1 << LayerMask.NameToLayer("UI");
            var panel = new GameObject("Viewports");
            panel.transform.SetParent(uiRoot.transform, false);
            panel.AddComponent<UIWidget>().SetAnchor(uiRoot);
            SceneBuilder.FillSerializedFields(SceneBuilder.AddComponent(panel, "ViewportsPanel"), s_Folders);
            BuildModeToolbars.Build(uiRoot);
            BuildModeMenubar.Build(uiRoot);
            HomeScreenLog.Build();
        }

        private static void BuildInitializationScene()
        {
            // The scene's object that sets the invariant culture, so files read and write numbers alike on every machine.
            new GameObject("ConfigureGlobalizationCultureInfo").AddComponent<ConfigureGlobalizationCultureInfo>();
            BuildProjectContext();
            BuildSceneContext(
                new[] { MonoInstallers + "StudioForAllInitializationMonoInstaller" },
                new[] { "OverlayShadowPanelRoot_ScriptableObjectInstaller", UIInstallers + "ToolkitPopupScriptableObjectInstaller", UIInstallers + "InitializationModeToolkitPopupInstaller" },
                null).PostResolve += () => OutsidePrograms.Place(ProjectContext.Instance.Container);
        }

        private static void BuildBuildModeScene()
        {
            BuildProjectContext();
            var context = BuildSceneContext(
                new[]
                {
                    MonoInstallers + "StudioForAllMonoInstaller",
                    MonoInstallers + "ReferenceImageMonoInstaller",
                    UIInstallers + "UIToolkitToNGuiElementInstaller",
                },
                new[]
                {
                    "OverlayShadowPanelRoot_ScriptableObjectInstaller",
                    UIInstallers + "ToolkitPopupScriptableObjectInstaller",
                    ObjectInstallers + "BuildModePreferencesScriptableObjectInstaller",
                    "StudioBuildMode_PopUpDialog_ScriptableObjectInstaller",
                    UIInstallers + "BuildModeToolkitPopupScriptableObjectInstaller",
                    UIInstallers + "StepListUIScriptableObjectInstaller",
                    ObjectInstallers + "LEGOSetImportInstaller",
                    ObjectInstallers + "ActionPaletteToolsScriptableObjectInstaller",
                    ObjectInstallers + "OrientationCubeInstaller",
                    ObjectInstallers + "OriginIndicatorScriptableObjectInstaller",
                    ObjectInstallers + "PartDesignerScriptableObjectInstaller",
                    ObjectInstallers + "FeaturedItemServiceScriptableObjectInstaller",
                },
                uiRoot => { BuildViewports(uiRoot); BuildModePalette.Build(uiRoot); BuildModeViewMenu.Build(uiRoot); BuildModePanels.SidePanels(uiRoot); },
                "GameWorld", "Ground", "CollaborationManager", "MenuHandler", "KeyboardShortCutManager", "FileBrowserHelper");
            context.PostResolve += () => LogLoadedModel(context);
        }

        /// <summary>
        /// The player's log of what the program opened: once build mode is fully loaded, the file and
        /// the parts of its active model.
        /// </summary>
        private static void LogLoadedModel(SceneContext context)
        {
            var signalBus = context.Container.Resolve<SignalBus>();
            Action log = null;
            // The signal bus outlives the scene: each load logs once, when its scripts have started.
            log = () => EngineLoop.Post(() =>
            {
                signalBus.TryUnsubscribe<Studio.Application.Signals.BuildModeFullyLoadedSignal>(log);
                signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(log);
                // Back from instruction mode the world rebuilds the open model after the signal: log once it is built.
                if (GameWorld.Current.IsOnOpenOrLoadingModel)
                {
                    signalBus.Subscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(log);
                    return;
                }
                var file = context.Container.Resolve<Script.Services.ILoadedFileService>().LoadedFile;
                var model = file?.ActiveModel;
                Debug.Log(model == null
                    ? "[start] build mode loaded, no model open"
                    : $"[start] build mode loaded, model open: {file.FilePath} ({model.ModelName}, {model.SubLDrawPartsList.Count} parts in {model.Steps.Count} steps: " +
                      string.Join(", ", model.SubLDrawPartsList.Select(part => $"{part.PartName} colour {part.ColorCode}, {part.Model?.FaceVertices?.Length ?? 0} face vertices")) + ")");
                // What the user's clicks and keys select, as the player shows it.
                var selection = context.Container.Resolve<SelectionManager>();
                EventDelegate.Add(selection.onChanged, () => Debug.Log($"[start] selected {selection.SelectingCount} part(s): " +
                    string.Join(", ", selection.SelectingList.Select(part => $"{part.PartName} colour {part.ColorCode} at {part.Position}"))));
                var viewports = context.Container.Resolve<ViewportsManager>();
                var current = viewports.CurrentViewport;
                Debug.Log(current == null
                    ? "[start] no viewport"
                    : $"[start] {viewports.ViewportList.Count} viewport(s), current: {current.name} {current.LocalIndex} ({current.Position}), camera orientation {viewports.CurrentViewportCameraOrientation}");
            });
            signalBus.Subscribe<Studio.Application.Signals.BuildModeFullyLoadedSignal>(log);
        }

        private static void BuildInstructionModeScene()
        {
            BuildProjectContext();
            var context = BuildSceneContext(
                new[] { MonoInstallers + "InstructionMakerMonoInstaller" },
                new[] { "OverlayShadowPanelRoot_ScriptableObjectInstaller", UIInstallers + "ToolkitPopupScriptableObjectInstaller", ObjectInstallers + "StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller", "PageDesign_Dialog_ScriptableObjectInstaller" },
                uiRoot => InstructionModeScene.BuildUI(uiRoot, s_Folders),
                InstructionModeScene.Scripts);
            // The player's log of what instruction mode opened, once its scripts have started.
            context.PostResolve += () => EngineLoop.Post(() =>
            {
                var model = context.Container.Resolve<Script.Services.ILoadedFileService>().LoadedFile?.ActiveModel;
                Debug.Log(model == null
                    ? "[start] instruction mode loaded, no model open"
                    : $"[start] instruction mode loaded, model open: {model.ModelName} ({model.Steps.Count} steps, {model.SubLDrawPartsList.Count} parts)");
            });
        }

        /// <summary>What a scene script's object holds beside it (made first, as its Awake looks it up).</summary>
        private static readonly Dictionary<string, Action<GameObject>> SceneObjectParts = new Dictionary<string, Action<GameObject>>
        {
            { "Ground", GroundPlate },
        };

        /// <summary>The ground plate: a mesh the script sizes to the model, and its renderer with the plate's material.</summary>
        private static void GroundPlate(GameObject ground)
        {
            ground.AddComponent<MeshFilter>();
            ground.AddComponent<MeshRenderer>().sharedMaterial = SceneBuilder.PlaceholderMaterial("Ground");
        }

        /// <summary>
        /// The scene's context comes first, as its execution order puts it first: when it wakes it
        /// runs the installers and injects the scene's own scripts before they wake.
        /// </summary>
        private static SceneContext BuildSceneContext(string[] monoInstallers, string[] objectInstallers, Action<GameObject> buildUI, params string[] sceneScripts)
        {
            var contextObject = new GameObject("SceneContext");
            contextObject.SetActive(false);
            var uiRoot = BuildUIRoot();
            buildUI?.Invoke(uiRoot);
            foreach (var script in sceneScripts)
            {
                var gameObject = new GameObject(script);
                if (SceneObjectParts.TryGetValue(script, out var buildParts))
                {
                    buildParts(gameObject);
                }
                SceneBuilder.FillSerializedFields(SceneBuilder.AddComponent(gameObject, script), s_Folders);
            }
            var context = contextObject.AddComponent<SceneContext>();
            context.ScriptableObjectInstallers = ObjectInstallersOf(objectInstallers);
            context.Installers = MonoInstallersOn(contextObject, monoInstallers);
            contextObject.SetActive(true);
            return context;
        }

        private static List<ScriptableObjectInstaller> ObjectInstallersOf(params string[] typeNames)
        {
            var installers = new List<ScriptableObjectInstaller>();
            foreach (var typeName in typeNames)
            {
                if (SceneBuilder.CreateAsset(typeName) is ScriptableObjectInstaller installer)
                {
                    Configure(installer);
                    installers.Add(installer);
                }
            }
            return installers;
        }

        private static List<MonoInstaller> MonoInstallersOn(GameObject gameObject, params string[] typeNames)
        {
            var installers = new List<MonoInstaller>();
            foreach (var typeName in typeNames)
            {
                if (SceneBuilder.AddComponent(gameObject, typeName) is MonoInstaller installer)
                {
                    Configure(installer);
                    installers.Add(installer);
                }
            }
            return installers;
        }

        /// <summary>The settings a scene file would give an installer.</summary>
        private static void Configure(object installer)
        {
            SceneBuilder.FillSerializedFields(installer, s_Folders);
            PlayerSettings.Apply(installer);
        }

        /// <summary>
        /// One event a line: "key ctrl+s" presses and releases a key with its modifiers,
        /// "click UI Root/Menubar/File" clicks the object at that path, "click 640 360" and
        /// "drag 100 200 640 360" press the left mouse button at screen points, "type Wall" types
        /// text, "hover PATH" moves the mouse over an object without pressing, "quit" quits. The end of the input quits too.
        /// </summary>
        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                var space = line.IndexOf(' ');
                var verb = space < 0 ? line : line.Substring(0, space);
                var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                switch (verb)
                {
                    case "key":
                        Devices.PressKeys(argument);
                        break;
                    case "click":
                        if (!Devices.TryClickAt(argument))
                        {
                            ClickWhenShown(argument);
                        }
                        break;
                    case "drag":
                        Devices.Drag(argument);
                        break;
                    case "type":
                        Devices.Type(argument);
                        break;
                    case "hover":
                        ClickWhenShown(argument, true);
                        break;
                    case "quit":
                        EngineLoop.Post(UnityEngine.Application.Quit);
                        return;
                    case "rightclick":
                        EngineLoop.Post(() => BuildModeToolbars.RightClick(argument));
                        break;
                    default:
                        Debug.LogWarning($"[start] unknown input: {line}");
                        break;
                }
                Thread.Sleep(50);
            }
            EngineLoop.Post(UnityEngine.Application.Quit);
        }

        /// <summary>Waits (up to two minutes) until the object to click is shown, as a user does, then clicks it.</summary>
        private static void ClickWhenShown(string path, bool hoverOnly = false)
        {
            for (var waited = 0; waited < 120000; waited += 100)
            {
                var clicked = false;
                using (var done = new ManualResetEventSlim())
                {
                    EngineLoop.Post(() =>
                    {
                        clicked = Click(path, hoverOnly);
                        done.Set();
                    });
                    done.Wait();
                }
                if (clicked)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            Debug.LogWarning($"[start] nothing to click at {path}");
        }

        /// <summary>A click on the scene object at that path, else on the element of that name path (or the radio button of that text) in an open UI Toolkit view.</summary>
        private static bool Click(string path, bool hoverOnly)
        {
            // "NAME#2" is the second element of that name: the items of a list share their names.
            var hash = path.LastIndexOf('#');
            var number = 1;
            var numbered = hash > 0 && int.TryParse(path.Substring(hash + 1), out number);
            var target = numbered ? SceneBuilder.FindAllByPath(path.Substring(0, hash)).ElementAtOrDefault(number - 1) : SceneBuilder.FindByPath(path);
            if (target && hoverOnly)
            {
                // The mouse moves over the object without pressing (a menu item opens its submenu).
                UICamera.hoveredObject = target;
                return true;
            }
            if (target)
            {
                // A button its row shows only under the pointer (a custom palette's Delete) is reached across its row, as a person's pointer is.
                if (!target.activeSelf && target.transform.parent)
                {
                    UICamera.hoveredObject = target.transform.parent.gameObject;
                }
                UICamera.Click(target);
                return true;
            }
            var names = (numbered ? path.Substring(0, hash) : path).Split('/');
            var element = UnityEngine.Object.FindObjectsOfType<UnityEngine.UIElements.UIDocument>()
                .Select(document => names.SkipLast(1).Aggregate(document.rootVisualElement, (parent, name) => parent == null ? null : UnityEngine.UIElements.UQueryExtensions.Q(parent, name)))
                .Where(parent => parent != null)
                .SelectMany(parent => UnityEngine.UIElements.UQueryExtensions.Query(parent, names[^1]).ToList()
                    .Concat(UnityEngine.UIElements.UQueryExtensions.Query<UnityEngine.UIElements.RadioButton>(parent).ToList().Where(radio => radio.text == names[^1])))
                .ElementAtOrDefault(numbered ? number - 1 : 0);
            if (element == null)
            {
                return false;
            }
            Debug.Log($"[start] click {path}");
            // The pointer arrives at the element's centre, as a person's does.
            var point = (Vector3)element.worldBound.center;
            using (var down = UnityEngine.UIElements.PointerDownEvent.GetPooled(point))
            {
                down.target = element;
                element.SendEvent(down);
            }
            using (var up = UnityEngine.UIElements.PointerUpEvent.GetPooled(point))
            {
                up.target = element;
                element.SendEvent(up);
            }
            return true;
        }
    }
}
