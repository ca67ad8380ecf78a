/*
 * Runs the patcher launch and the sharing-site upload through the application's own classes,
 * against a real process and a local back-end server. Both tests change process-wide state: the
 * platform variable, the current directory and the API URL variable. The constructor and Dispose
 * save and restore that state, and the Engine collection keeps these tests from running in
 * parallel with the others in that collection.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The jobs that start an outside program or talk to an outside site, through the program's own code.</summary>
    [Collection("Engine")]
    public class OutsideProgramJobTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "OutsideProgramJobTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This may be null, and setting it back to null in Dispose removes the variable again.
        /// </summary>
        private readonly string _platform = Environment.GetEnvironmentVariable("UNITYENGINE_PLATFORM");
        private readonly string _directory = Environment.CurrentDirectory;

        public OutsideProgramJobTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", "WindowsPlayer");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", _platform);
            Environment.CurrentDirectory = _directory;
            // The patcher's start quits the player.
            EngineLoop.Reset();
            Directory.Delete(_folder, true);
        }

        /// <summary>"Update now": the Windows player starts the patcher with the runas verb, which the start's desktop shell lets run here.</summary>
        [Fact]
        public void UpdateNowStartsThePatcherInItsFolderWithForceUpdate()
        {
            var patcher = Path.Combine(_folder, "Patcher.exe");
            // A shell script under the Windows file name, which writes its working directory and
            // its arguments into started.txt in that directory.
            File.WriteAllText(patcher, "#!/bin/sh\necho \"$PWD $@\" > started.txt\n");
            File.SetUnixFileMode(patcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            using var path = new StudioPath.PatcherDirectory(_folder + "/");
            DesktopShell.Install();

            StudioLauncherUtility.LaunchPatcher();

            var started = Path.Combine(_folder, "started.txt");
            // Polls every 50 ms for up to 5 s, and also waits for content, since the file can
            // exist before echo has written to it.
            for (var waited = 0; waited < 5000 && (!File.Exists(started) || new FileInfo(started).Length == 0); waited += 50)
            {
                Thread.Sleep(50);
            }
            // The line starts with $PWD, so this checks both that the patcher ran in its own
            // folder and that -forceUpdate came first.
            Assert.StartsWith(_folder + " -forceUpdate", File.ReadAllText(started));
        }

        /// <summary>The sign-in and upload against the site's stand-in in the back end keep the exported file there.</summary>
        [Fact]
        public void ASignedInUploadIsKeptByTheSharingSite()
        {
            // Port 0 lets the system choose a free port, and server.Urls gives the address
            // actually bound.
            var server = Backend.BackendServer.StartAsync("http://127.0.0.1:0", Path.Combine(_folder, "backend")).Result;
            try
            {
                Environment.SetEnvironmentVariable(SketchfabManager.ApiUrlEnvironmentVariable, System.Linq.Enumerable.First(server.Urls) + "/sketchfab");
                var cache = ScriptableObject.CreateInstance<Studio.Common.Path.AbsolutePath>();
                cache.FullPath = Path.Combine(_folder, "cache");
                using var manager = new SketchfabManager(cache);
                File.WriteAllText(manager.ExportFilePath, "<COLLADA/>");

                // The sign-in result is the assertion's message, so a failure shows why the
                // sign-in was refused.
                Assert.True(manager.Login("builder", "secret", false, out var signIn), signIn.ToString());
                var upload = manager.UploadModelAsync(manager.ExportFilePath, "House", "", "house red", true).AsTask();
                Assert.True(upload.Wait(TimeSpan.FromSeconds(10)), "The upload did not finish.");

                Assert.Equal(HttpStatusCode.Created, upload.Result);
                // The back end keeps shared models in sharing.json under its data folder, and the
                // title must appear there.
                Assert.Contains("\"House\"", File.ReadAllText(Path.Combine(_folder, "backend", "sharing.json")));
            }
            finally
            {
                Environment.SetEnvironmentVariable(SketchfabManager.ApiUrlEnvironmentVariable, null);
                server.StopAsync().Wait();
            }
        }
    }
}
