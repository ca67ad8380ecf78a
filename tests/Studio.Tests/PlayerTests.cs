/*
 * Wires the start's real classes together by hand, as the program's installers do, and checks what
 * reaches their outer edges. DispatchProxy classes implement the content API and the file-open
 * queue and only record what they are handed, while loopback TCP listeners act as the launcher's
 * peer and as an HTTP proxy. Environment variables set for one test are restored in finally, and
 * the shared "Engine" collection runs these tests one at a time with the other engine tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.Common.Client.Default;
using Studio.Common.Path;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Start;
using Studio.Startup.MonoInstallers;
using Studio.Startup.StaticInstallers;
using Studio.Startup.Utility;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The start's player and settings as the program joins them: the fixed shortcuts, the OS type of
    /// the Windows player, launcher messages, the proxy file and shared reads of data files.
    /// </summary>
    [Collection("Engine")]
    public class PlayerTests
    {
        [Fact]
        public void TheStartsFixedShortcutsMapCtrlZToUndoOnceZenjectInitializesTheMapService()
        {
            // The holder is made inactive before the installer is added, so Unity runs none of the
            // component's start-up messages while its fields are unset.
            var holder = new GameObject("SceneContext");
            holder.SetActive(false);
            var installer = holder.AddComponent<StudioForAllMonoInstaller>();
            var windows = ScriptableObject.CreateInstance<StaticKeyboardShortcutsScriptableObject>();
            // Both shortcut assets go into private fields by reflection; only the Windows one
            // reaches the map service.
            SetField(installer, "_staticKeyboardShortcutsForWindows", windows);
            SetField(installer, "_staticKeyboardShortcutsForMac", ScriptableObject.CreateInstance<StaticKeyboardShortcutsScriptableObject>());
            PlayerSettings.Apply(installer);

            // As StudioForAllMonoInstaller binds it for the Windows player.
            var container = new DiContainer();
            StudioSignalBusInstaller.Install(container);
            container.Bind<KeyboardShortcutPreferences>().FromInstance(new KeyboardShortcutPreferences());
            container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(windows);
            // ResolveRoots builds the bindings, then InitializableManager calls Initialize on
            // every IInitializable, the step the test's name ties to the filled map.
            container.ResolveRoots();
            new InitializableManager(container).Initialize();

            var map = container.Resolve<IKeyboardShortcutsMapService>();
            // Z with only the last flag set is the Ctrl+Z of the test's name; S with the second
            // flag set as well maps to SaveAsModel.
            Assert.True(map.TryGetKeyboardShortcutItem(out var undo, KeyCode.Z, false, false, false, true));
            Assert.Equal(KeyboardShortcut.Undo, undo);
            Assert.True(map.TryGetKeyboardShortcutItem(out var saveAs, KeyCode.S, false, true, false, true));
            Assert.Equal(KeyboardShortcut.SaveAsModel, saveAs);
        }

        [Fact]
        public void TheWindowsPlayersOSTypeReachesTheCriticalNoticeRequest()
        {
            var previous = Environment.GetEnvironmentVariable("UNITYENGINE_PLATFORM");
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", "WindowsPlayer");
            try
            {
                // Invoke throws Sent on every call, so nothing is sent; catching Sent proves that
                // the service reached the content API.
                var contentAPI = DispatchProxy.Create<IContentAPI, RecordingContentAPI>();
                var service = new CriticalNotificationService(null, contentAPI, new Release(), new SystemInfoService());

                // GetResult blocks and rethrows Sent itself, not wrapped in an AggregateException.
                Assert.Throws<RecordingContentAPI.Sent>(() => service.LoadCriticalNotificationsAsync().AsTask().GetAwaiter().GetResult());
                // The cast goes through object because the static type is IContentAPI while the
                // instance is a generated subclass of RecordingContentAPI.
                Assert.Equal(OSTypeDTO.Windows, ((RecordingContentAPI)(object)contentAPI).OSType);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", previous);
            }
        }

        [Fact]
        public void ALauncherMessageOpensEveryPathItNames()
        {
            // RecordingQueue adds to this list from the listener's thread, so every read of the
            // list locks it.
            var opened = new List<string>();
            var queue = DispatchProxy.Create<IQueuedFileOpenService, RecordingQueue>();
            ((RecordingQueue)(object)queue).Opened = opened;
            var listener = new FileOpenMessageListener(new FileSystemService(), queue);
            listener.StartListening();
            try
            {
                // The listener publishes its port in a file; WaitForPort also waits until that
                // port accepts connections.
                var port = WaitForPort();
                // Each message is a line of quoted paths separated by commas, sent over its own
                // connection.
                Send(port, "\"gamma\"\n");
                Send(port, "\"delta\",\"epsilon\"\n");
                var deadline = DateTime.UtcNow.AddSeconds(10);
                // Polls for up to 10 seconds for all three paths rather than sleeping a fixed
                // time.
                while (DateTime.UtcNow < deadline && Count(opened) < 3)
                {
                    Thread.Sleep(20);
                }
                lock (opened)
                {
                    // Sorted first, since the two connections may be handled in either order.
                    Assert.Equal(new[] { "delta", "epsilon", "gamma" }, opened.OrderBy(path => path).ToArray());
                }
            }
            finally
            {
                listener.Dispose();
            }
        }

        [Fact]
        public void BackEndRequestsGoThroughTheProxyOfTheProxyFile()
        {
            // Port 0 lets the OS pick a free port, which the proxy file then names.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var proxyFile = Path.Combine(Path.GetTempPath(), $"proxy-{Guid.NewGuid():N}.txt");
            File.WriteAllText(proxyFile, $"127.0.0.1:{((IPEndPoint)proxy.LocalEndpoint).Port}");
            try
            {
                var holder = new GameObject("ProjectContext");
                holder.SetActive(false);
                var networking = holder.AddComponent<NetworkingMonoInstaller>();
                var path = ScriptableObject.CreateInstance<AbsolutePath>();
                path.FullPath = proxyFile;
                networking.proxyConfigPath = path;
                var container = new DiContainer();
                // Inject hands the installer its Container, and InstallBindings then registers the
                // networking bindings in it.
                container.Inject(networking);
                networking.InstallBindings();
                // As StudioInstaller binds the back ends' request client.
                container.BindInterfacesToIfNotBound<IRequestClient, DefaultRequestClient>()?.AsSingle();

                // Started before the request is made; it answers one request and returns the
                // request line it read.
                var requestLine = Task.Run(() => AnswerOneRequest(proxy));
                // A host in the reserved .invalid domain never resolves, so the request can reach
                // the listener only through the proxy.
                var api = new StatusAPI(new APIClient(container.Resolve<IRequestClient>()), BackendClientTests.BffConfiguration.Create("http://backend.invalid", null));
                var response = api.GetAPIStatusAsync().AsTask();

                Assert.True(requestLine.Wait(TimeSpan.FromSeconds(10)), "No request reached the proxy.");
                // A request sent through an HTTP proxy carries the absolute URL in its request
                // line.
                Assert.Equal("GET http://backend.invalid/api/v1/status HTTP/1.1", requestLine.Result);
                response.Wait(TimeSpan.FromSeconds(10));
            }
            finally
            {
                proxy.Stop();
                File.Delete(proxyFile);
            }
        }

        [Fact]
        public void TwoReadersCanReadADataFileAtOnce()
        {
            var file = Path.Combine(Path.GetTempPath(), $"mapping-{Guid.NewGuid():N}.json");
            File.WriteAllText(file, "[]");
            try
            {
                var fileSystem = new FileSystemService();
                // The first stream is still open, so this second open succeeds only if
                // GetFileStream allows shared reading.
                using var first = fileSystem.GetFileStream(file);
                using var second = fileSystem.GetFileStream(file);
                Assert.Equal('[', (char)second.ReadByte());
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// If no such field exists, GetField returns null and SetValue throws
        /// NullReferenceException.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Returns the port once the port file parses as a number and a probe connection to it
        /// succeeds. A missing or half-written file or a refused probe is retried every 20 ms. The
        /// filter lets a SocketException escape only after the 10 second deadline, and the assert
        /// fails the test once that deadline passes.
        /// </summary>
        private static int WaitForPort()
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                try
                {
                    if (File.Exists(FileOpenMessageListener.PortFilePath) && int.TryParse(File.ReadAllText(FileOpenMessageListener.PortFilePath).Trim(), out var port))
                    {
                        using var probe = new TcpClient();
                        probe.Connect(IPAddress.Loopback, port);
                        return port;
                    }
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                }
                Assert.True(DateTime.UtcNow < deadline, "The listener wrote no port.");
                Thread.Sleep(20);
            }
        }

        private static void Send(int port, string message)
        {
            // Each message gets its own connection, and disposing the client closes it after the
            // write.
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            var bytes = Encoding.UTF8.GetBytes(message);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static int Count(List<string> opened)
        {
            // Takes the same lock as RecordingQueue, so the count is never read during an Add.
            lock (opened)
            {
                return opened.Count;
            }
        }

        /// <summary>Reads one request's line and headers, answers 200 with an empty object.</summary>
        private static string AnswerOneRequest(TcpListener proxy)
        {
            using var client = proxy.AcceptTcpClient();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var requestLine = reader.ReadLine();
            // Skips the header lines up to the blank line that ends them; the Content-Length of 2
            // matches the "{}" body.
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}");
            stream.Write(answer, 0, answer.Length);
            return requestLine;
        }

        /// <summary>The back end's content API: records the OS type of a critical-notice request instead of sending it.</summary>
        public class RecordingContentAPI : DispatchProxy
        {
            public sealed class Sent : Exception
            {
            }

            public OSTypeDTO? OSType { get; private set; }

            /// <summary>
            /// Only GetCriticalNotificationsAsync has its third argument recorded as the OS type;
            /// Sent is thrown either way.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(IContentAPI.GetCriticalNotificationsAsync))
                {
                    OSType = (OSTypeDTO)args[2];
                }
                throw new Sent();
            }
        }

        private sealed class Release : IAppVersionService
        {
            public bool IsEarlyAccess => false;

            public Studio.DataModel.Version.Version_Date AppVersion { get; } = new Studio.DataModel.Version.Version_Date("2.2.0");
        }

        /// <summary>The queue of files to open: records each path.</summary>
        public class RecordingQueue : DispatchProxy
        {
            /// <summary>
            /// Must be set before the first call, since Invoke locks on it.
            /// </summary>
            public List<string> Opened;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Only Enqueue is recorded, with its first argument taken as the path.
                if (targetMethod.Name == nameof(IQueuedFileOpenService.Enqueue))
                {
                    lock (Opened)
                    {
                        Opened.Add((string)args[0]);
                    }
                }
                return null;
            }
        }
    }
}
