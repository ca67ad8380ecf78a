/*
 * Runs the initialization-mode sequence service over real start steps inside a Zenject container
 * that Install builds the way the startup installers do. A local HTTP listener answers the
 * back-end calls, and one recording progress box stands in for every progress box the sequence
 * asks for. Each test installs a step order and starts the container through InitializableManager.
 * It then runs engine frames until a dialog appears and clicks it. Finally it checks the logged
 * step lines, the paths the server was asked for, the progress reports and the files written under
 * the temp folder. The constructor changes process-wide state (the platform variable, reachability
 * and the log hook) and Dispose puts it back, which is why the class belongs to the shared
 * "Engine" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.DataManagement;
using Studio.Application.Services.Info;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Studio.Common.Path;
using Studio.DataModel.Info;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Presenters;
using Studio.Startup.Initialization;
using Studio.Startup.Initialization.Steps;
using Studio.Startup.ScriptableObjectInstallers;
using Studio.Startup.Services;
using Studio.Startup.StaticInstallers;
using Studio.Startup.Utility;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The initialization-mode sequence service over real steps of the start order, bound as the
    /// startup installers bind them; the back ends are a local HTTP listener, the user clicks the
    /// dialog that opens.
    /// </summary>
    [Collection("Engine")]
    public partial class InitializationSequenceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, and Dispose
        /// deletes it with everything written inside.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "seqtest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds every engine log message, in the order it arrived. It is locked on each write and
        /// read, so StepLines and the links wait read a consistent list.
        /// </summary>
        private readonly List<string> _log = new List<string>();
        /// <summary>
        /// The value before the test, which Dispose writes back; it is null when the variable was
        /// unset, and writing null removes the variable again.
        /// </summary>
        private readonly string _platform = Environment.GetEnvironmentVariable("UNITYENGINE_PLATFORM");
        /// <summary>
        /// The only progress box the container hands out, so one list records the whole sequence's
        /// updates.
        /// </summary>
        private readonly RecordingProgressBox _progressBox = new RecordingProgressBox();
        /// <summary>
        /// One entry per view root the IViewRoot factory made, so the count tells how many dialogs
        /// were opened.
        /// </summary>
        private readonly List<TreeViewRoot> _viewRoots = new List<TreeViewRoot>();
        /// <summary>
        /// Not created here; the replace-info step writes into it, and the first test reads the
        /// unpacked archive back from it.
        /// </summary>
        private readonly string _replaceInfoDirectory;
        private readonly EngineScene _scene;

        public InitializationSequenceTests()
        {
            Directory.CreateDirectory(_folder);
            _replaceInfoDirectory = Path.Combine(_folder, "ReplaceInfo");
            // The Unix build the program ships for, as the start runs it.
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", "OSXPlayer");
            // Reports the network as reachable, since the online steps in these tests go to the
            // local server.
            UnityEngine.Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            // Hooked before the scene exists, so log lines from the whole start are captured.
            UnityEngine.Application.logMessageReceived += OnLog;
            _scene = new EngineScene("Initialization");
        }

        public void Dispose()
        {
            // Undoes the constructor in reverse order; the folder goes last because the scene may
            // still use files in it.
            _scene.Dispose();
            UnityEngine.Application.logMessageReceived -= OnLog;
            // Clears the reachability set in the constructor, so it does not carry into later
            // tests.
            UnityEngine.Application.SetInternetReachability(null);
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", _platform);
            Directory.Delete(_folder, true);
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (_log)
            {
                _log.Add(condition);
            }
        }

        [Fact]
        public void FailedOnlineStepShowsOneBackendErrorAndTheSequenceGoesOnToTheNextStep()
        {
            // Builds an update archive in memory. leaveOpen is true so the stream can still be
            // read with ToArray after the archive is disposed. The writer is disposed at the end
            // of the block, before the archive, so the entry is complete when the archive is
            // finalized.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using var writer = new StreamWriter(archive.CreateEntry("replace/3001.txt").Open());
                writer.Write("3001 -> 3001b");
            }
            // The critical-notifications call gets a 500, which makes the first online step fail.
            // The two replace-info files are answered with 200, and any other path gets a 404.
            using var server = new LocalServer(new Dictionary<string, (int, byte[])>
            {
                ["/api/v1/content/notifications/critical"] = (500, Encoding.UTF8.GetBytes("{\"message\":\"down\"}")),
                ["/ReplaceInfo/version.txt"] = (200, Encoding.UTF8.GetBytes("// replace info\n7\n")),
                ["/ReplaceInfo/data.zip"] = (200, zip.ToArray()),
            });
            // Three steps: a failing online load, the step that shows notifications, and the
            // replace-info update that must still run after the failure.
            var container = Install(server, typeof(LoadCriticalNotificationsStep), typeof(ShowCriticalNotificationsStep), typeof(CheckAndUpdateReplaceInfoStep));

            // Calls Initialize on the container's IInitializable bindings, which starts the
            // sequence service.
            new InitializableManager(container).Initialize();

            var viewStack = container.Resolve<IViewStack>();
            IOkayDialog dialog = null;
            // The dialog opens on a later frame, so frames run until the view stack holds one.
            EngineScene.RunFramesUntil(() => viewStack.GetView(out dialog));
            var okayDialog = Assert.IsType<OkayDialog>(dialog);
            Assert.Equal("Backend Error", okayDialog.TitleLabel.text);
            // The third step waits behind the open dialog.
            Assert.Equal(new[] { "/api/v1/content/notifications/critical" }, server.Paths);
            ViewInput.Click(okayDialog.OkayButton);

            // The sequence disposes the progress box when it ends, so this waits out the rest of
            // the run.
            EngineScene.RunFramesUntil(() => _progressBox.Disposed);

            Assert.Equal(new[]
            {
                "Initialization step 1/3: LoadCriticalNotificationsStep",
                "Initialization step 2/3: ShowCriticalNotificationsStep",
                "Initialization step 3/3: CheckAndUpdateReplaceInfoStep",
            }, StepLines());
            // The version file is asked for both before and after the archive download; an extra
            // or missing request would fail this.
            Assert.Equal(new[]
            {
                "/api/v1/content/notifications/critical",
                "/ReplaceInfo/version.txt",
                "/ReplaceInfo/data.zip",
                "/ReplaceInfo/version.txt",
            }, server.Paths);
            // Each entry reads "Total/Value Text". The sequence reports 3/0, 3/1 and 3/2 before
            // each of the three steps, the update step adds its own 100/5 with text, and 3/3
            // closes the run.
            Assert.Equal(new[] { "3/0 ", "3/1 ", "3/2 ", "100/5 Updating replace info...", "3/3 " }, _progressBox.Reports);
            Assert.True(_progressBox.Completed);
            // One dialog for the failed online step, and the flag that keeps any later one away.
            Assert.Single(_viewRoots);
            Assert.True(container.Resolve<IStartupCriticalNotificationUIService>().HasShownConnectionErrorPopup);
            // The archive entry lands under the replace-info directory with its relative path
            // kept, and the version file is saved as served, comment line included.
            Assert.Equal("3001 -> 3001b", File.ReadAllText(Path.Combine(_replaceInfoDirectory, "replace", "3001.txt")));
            Assert.Equal("// replace info\n7\n", File.ReadAllText(Path.Combine(_replaceInfoDirectory, "version.txt")));
        }

        [Fact]
        public void FailedCriticalStepShowsTheTroubleshootingDialogAndQuitsWithoutRunningTheRest()
        {
            // An empty answer table, so every request gets a 404.
            using var server = new LocalServer(new Dictionary<string, (int, byte[])>());
            var container = Install(server, typeof(FireSignalStep<ApplicationStartSignal>), typeof(CheckAndUpdateReplaceInfoStep));
            // A listener of the start signal that fails.
            container.Resolve<SignalBus>().Subscribe<ApplicationStartSignal>(() => throw new IOException("The disk is full."));

            // Starts the two-step sequence; the first step fires the signal, and the listener
            // above throws.
            new InitializableManager(container).Initialize();

            var viewStack = container.Resolve<IViewStack>();
            IYesNoDialog dialog = null;
            EngineScene.RunFramesUntil(() => viewStack.GetView(out dialog));
            var yesNoDialog = Assert.IsType<Studio.View.Dialogs.YesNoDialog>(dialog);
            Assert.Equal("Critical Startup Error", yesNoDialog.TitleLabel.text);
            Assert.Contains("The disk is full.", yesNoDialog.ContentLabel.text);
            // The progress box is gone while the dialog is open.
            Assert.True(_progressBox.Disposed);
            // This must come before the No click; see the helper for the reason.
            RunFramesUntilTheLinksAreAnswered();
            ViewInput.Click(yesNoDialog.NoButton);

            // Answering No quits the program, so the test waits for the engine loop to stop.
            EngineScene.RunFramesUntil(() => EngineLoop.HasQuit);

            // Only the first step is logged, only the 2/0 report is made, the box is never
            // completed, and the second step never asks for replace info.
            Assert.Equal(new[] { "Initialization step 1/2: FireSignalStep`1" }, StepLines());
            Assert.Equal(new[] { "2/0 " }, _progressBox.Reports);
            Assert.False(_progressBox.Completed);
            Assert.DoesNotContain(server.Paths, path => path.StartsWith("/ReplaceInfo/"));
        }

        /// <summary>
        /// The bindings the start steps and the sequence use, as the installers bind them
        /// (StudioInstaller, StudioMonoInstaller, StudioPathMonoInstaller, NetworkingMonoInstaller,
        /// the signal bus, feature flag, preference and popup installers, then
        /// StudioForAllInitializationMonoInstaller), with the given step order.
        /// </summary>
        private DiContainer Install(LocalServer server, params Type[] stepOrder)
        {
            // The app folder holds the test-server file and serves as both the app and the current
            // directory below.
            var appDirectory = Path.Combine(_folder, "app");
            Directory.CreateDirectory(appDirectory);
            // The test-server file the update services read from the app folder.
            File.WriteAllText(Path.Combine(appDirectory, "TestServer2.txt"), server.BaseUrl + "/PartsUpdate");
            var versionFile = Path.Combine(_folder, "version.txt");
            // The version text LocalRepository is given through the path setting bound below.
            File.WriteAllText(versionFile, "2.3.4_1");

            // Bindings follow the installers' order. The IfNotBound forms return null when they
            // bind nothing, hence the ?. after them.
            var container = new DiContainer();
            StudioSignalBusInstaller.Install(container);
            // The feature flag installer is a ScriptableObject. It gets the container injected
            // before InstallBindings runs, because its bindings go into that container.
            var featureFlags = ScriptableObject.CreateInstance<FeatureFlagScriptableObjectInstaller>();
            featureFlags.FeatureFlagsDefault = new FeatureFlags();
            container.Inject(featureFlags);
            featureFlags.InstallBindings();
            LoadedFileServiceInstaller.Install(container);
            container.BindInterfacesTo<FileSystemService>().AsSingle().NonLazy();
            container.BindInterfacesToIfNotBound<IInternetReachabilityService, InternetReachabilityService>()?.AsSingle();
            container.BindInterfacesToIfNotBound<IAppVersionService, AppVersionService>()?.AsSingle();
            container.BindInterfacesToIfNotBound<ISystemInfoService, SystemInfoService>()?.AsSingle();
            container.BindInterfacesToIfNotBound<IRequestClient, DefaultRequestClient>()?.AsSingle();
            container.BindInterfacesToIfNotBound<IAPIClient, APIClient>()?.AsSingle();
            container.BindInterfacesToIfNotBound<IContentAPI, ContentAPI>()?.AsSingle();
            var bffConfiguration = ScriptableObject.CreateInstance<StudioBFFAPIConfiguration>();
            // Points the back-end API at the local server, so the content calls reach it.
            bffConfiguration.SetBasePath(server.BaseUrl);
            container.BindInterfacesTo(bffConfiguration.GetType()).FromInstance(bffConfiguration).AsSingle();
            // NonLazy makes ResolveRoots create the repository together with the other roots.
            container.BindInterfacesAndSelfTo<LocalRepository>().AsSingle().WithArguments(PathSetting(versionFile)).NonLazy();
            container.BindInterfacesAndSelfTo<ExternalEndPointsMapService>().AsSingle().WithArguments(PathSetting(Path.Combine(_folder, "endpoints.json"))).NonLazy();
            container.BindInterfacesToIfNotBound<IExternalLinksService, ExternalLinksService>()?.AsSingle();
            container.BindInterfacesToIfNotBound<ILinkHandler, StudioLinkHandler>()?.AsSingle();
            // Path settings for the render folders, both pointing into the test folder. The temp
            // render path is a private field, so it is set by reflection.
            var povRayPaths = new PovRayApplicationPaths { RootDirectoryPathBase = PathSetting(Path.Combine(_folder, "povray")) };
            typeof(PovRayApplicationPaths).GetField("_povRayTempRenderDataPath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(povRayPaths, PathSetting(Path.Combine(_folder, "povray-temp")));
            container.Bind<IPovRayApplicationPaths>().FromInstance(povRayPaths).AsSingle();
            container.BindInterfacesAndSelfTo<StudioPathInfoManager>().AsSingle().NonLazy().IfNotBound();
            // Every application directory is placed under the test folder, so nothing outside it
            // is read or written.
            container.Bind<StudioPath.AppDirectory>().FromInstance(new StudioPath.AppDirectory(appDirectory));
            container.Bind<StudioPath.CurrentDirectory>().FromInstance(new StudioPath.CurrentDirectory(appDirectory));
            container.Bind<StudioPath.CachedApplicationDataDirectory>().FromInstance(new StudioPath.CachedApplicationDataDirectory(Path.Combine(_folder, "cache")));
            container.Bind<StudioPath.CustomPartsDirectory>().FromInstance(new StudioPath.CustomPartsDirectory(Path.Combine(_folder, "custom")));
            container.Bind<StudioPath.ReplaceInfoDirectory>().FromInstance(new StudioPath.ReplaceInfoDirectory(_replaceInfoDirectory));
            container.Bind<StudioPath.LDrawHomeDirectory>().FromInstance(new StudioPath.LDrawHomeDirectory(Path.Combine(_folder, "ldraw")));
            container.Bind<StudioPath.NewPartsDirectory>().FromInstance(new StudioPath.NewPartsDirectory(Path.Combine(_folder, "newparts")));
            container.BindInterfacesAndSelfTo<NetworkFileService>().AsSingle().NonLazy();
            var notificationPreferences = ScriptableObject.CreateInstance<CriticalNotificationPreferences>();
            container.BindInterfacesTo(notificationPreferences.GetType()).FromInstance(notificationPreferences).AsSingle();
            container.BindInterfacesToIfNotBound<IViewStack, ViewStack>()?.AsSingle();
            container.Bind<IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
            // Each request for a view root makes a fresh root and records it in _viewRoots.
            container.BindFactory<IViewRoot, IViewRoot.Factory>().FromMethod(_ =>
            {
                var root = new TreeViewRoot(new VisualElement());
                _viewRoots.Add(root);
                return root;
            });
            // Dialogs are built from their UXML files, located by ViewInput.
            container.BindViewFactoryIfNotBound<IOkayDialog.InitializationData, IOkayDialog, OkayDialog, IOkayDialog.Factory>(
                VisualTreeAsset.LoadFromFile(ViewInput.FindDialogUxml("OkayDialog.uxml")));
            container.BindViewFactoryIfNotBound<IYesNoDialog.InitializationData, IYesNoDialog, Studio.View.Dialogs.YesNoDialog, IYesNoDialog.Factory>(
                VisualTreeAsset.LoadFromFile(ViewInput.FindDialogUxml("YesNoDialog.uxml")));
            // Ignores the initialization data and always returns the same recorder.
            container.BindFactory<IProgressBox.InitializationData, IProgressBox, IProgressBox.Factory>().FromMethod((_, _) => _progressBox);
            // Each troubleshooting view comes from
            // FailedToInitializeTroubleShootWindow.Instantiate.
            container.BindFactory<IErrorTroubleshootingView, IErrorTroubleshootingView.Factory>()
                .FromMethod(_ => FailedToInitializeTroubleShootWindow.Instantiate());
            container.BindFactory<IErrorTroubleshootingPresenter.InitializationData, IErrorTroubleshootingPresenter, IErrorTroubleshootingPresenter.Factory>()
                .To<ErrorTroubleshootingPresenter>()
                .AsSingle();
            container.BindPresenterFactoryIfNotBound<ICriticalNotificationPresenter.InitializationData, ICriticalNotificationPopupView, ICriticalNotificationPresenter,
                CriticalNotificationPresenter, ICriticalNotificationPopupView.Factory, ICriticalNotificationPresenter.Factory>();

            container.BindInterfacesAndSelfTo<ReplaceInfoUpdateService>().AsSingle().IfNotBound();
            container.BindInterfacesToIfNotBound<ICriticalNotificationService, CriticalNotificationService>()?.AsSingle();
            // NoPatcher throws if launched, so a run that reaches the patcher fails instead of
            // exiting.
            container.BindInterfacesToIfNotBound<IPatcherService, NoPatcher>()?.AsSingle();
            container.BindInterfacesToIfNotBound<IStartupCriticalNotificationUIService, StartupCriticalNotificationUIService>()?.AsSingle();
            // The given step types become the sequence's order, passed as its constructor
            // arguments.
            container.BindInterfacesToIfNotBound<IInitializationSequence, InjectingInitializationSequence>()
                ?.AsSingle()
                .WithArguments(stepOrder);
            // NonLazy, so ResolveRoots creates the service; its work starts only when a test calls
            // InitializableManager.Initialize.
            container.BindInterfacesTo<InitializationSequenceServiceForInitializationMode>().AsSingle().NonLazy();

            // Creates every NonLazy binding now, so a missing binding fails here, before the test
            // starts the sequence.
            container.ResolveRoots();
            return container;
        }

        /// <summary>
        /// Wraps an absolute path in the path-setting ScriptableObject that the services take.
        /// </summary>
        private static DynamicPathBase PathSetting(string path)
        {
            var setting = ScriptableObject.CreateInstance<AbsolutePath>();
            setting.FullPath = path;
            return setting;
        }

        /// <summary>
        /// Runs frames until the dialog's links download (ExternalLinksService, which the local server
        /// answers with nothing) has logged its end: no frame runs once the program quits, and an
        /// answer that comes after that stays queued for the loop, where the test runner waits for
        /// it without end.
        /// </summary>
        private void RunFramesUntilTheLinksAreAnswered()
        {
            EngineScene.RunFramesUntil(() =>
            {
                lock (_log)
                {
                    // Any log line that mentions external links, in any letter case, counts as the
                    // end of the download.
                    return _log.Exists(line => line.Contains("external links", StringComparison.OrdinalIgnoreCase));
                }
            });
        }

        private string[] StepLines()
        {
            lock (_log)
            {
                // Keeps only the sequence's per-step lines, in logged order.
                return _log.FindAll(line => line.StartsWith("Initialization step ")).ToArray();
            }
        }

        /// <summary>The patcher is an outside program: nothing to launch here.</summary>
        private sealed class NoPatcher : IPatcherService
        {
            /// <summary>
            /// Throws rather than exiting, so an unexpected launch shows up as a failure.
            /// </summary>
            public void LaunchPatcherAndExit() => throw new InvalidOperationException("No patcher on this machine.");
        }

        /// <summary>The progress box as the user sees it: every update, in order.</summary>
        private sealed class RecordingProgressBox : IProgressBox
        {
            /// <summary>
            /// One "Total/Value Text" entry per SetProgressInfo call; the text part is empty when
            /// the update has none.
            /// </summary>
            public List<string> Reports { get; } = new List<string>();
            public bool Completed { get; private set; }
            public bool Disposed { get; private set; }

            /// <summary>
            /// The state is always the default value and never changes.
            /// </summary>
            public ProgressBoxState State => default;
            public long TotalCount { get; private set; }
            public long CurrentCount { get; private set; }
            public string Text { get; private set; }

            /// <summary>
            /// Aborted is never raised by this recorder.
            /// </summary>
            public event Action Aborted;

            public void SetProgressInfo(BasicProgressData progressData)
            {
                Reports.Add($"{progressData.Total}/{progressData.ProgressValue} {progressData.Text}");
            }

            public void SetInitiatorKey(string initiatorKey)
            {
            }

            /// <summary>
            /// Records completion and always returns true.
            /// </summary>
            public bool Complete(string initiatorKey = null) => Completed = true;

            /// <summary>
            /// Dispose marks the end of the sequence for the tests' frame waits.
            /// </summary>
            public void Dispose() => Disposed = true;
        }

        /// <summary>HTTP server on 127.0.0.1 answering fixed paths; records the paths asked for.</summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener _listener;
            /// <summary>
            /// Requested paths in arrival order; locked because the serving task writes to the list
            /// while tests read it.
            /// </summary>
            private readonly List<string> _paths = new List<string>();

            public string BaseUrl { get; }

            public string[] Paths
            {
                get
                {
                    lock (_paths)
                    {
                        // Returns a copy, so a caller's array does not change as more requests
                        // arrive.
                        return _paths.ToArray();
                    }
                }
            }

            public LocalServer(Dictionary<string, (int Status, byte[] Body)> answers)
            {
                // Loopback.Listen returns the listener and the base URL the container's settings
                // point at.
                _listener = Loopback.Listen(out var baseUrl);
                BaseUrl = baseUrl;
                // Serves one request at a time on a pool thread until the listener stops.
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = await _listener.GetContextAsync();
                        }
                        catch (Exception)
                        {
                            // Stop and Close make the pending GetContextAsync throw, which ends
                            // the loop.
                            return;
                        }
                        // AbsolutePath leaves out the query string, so requests are matched and
                        // recorded by path alone.
                        var path = context.Request.Url.AbsolutePath;
                        lock (_paths)
                        {
                            _paths.Add(path);
                        }
                        // Paths not in the table get a 404 with an empty body.
                        var (status, body) = answers.TryGetValue(path, out var answer) ? answer : (404, Array.Empty<byte>());
                        context.Response.StatusCode = status;
                        await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                        // Close sends the response and frees the connection before the next
                        // request is taken.
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                // Stopping ends the serving loop through the exception caught above.
                _listener.Stop();
                _listener.Close();
            }
        }
    }
}
