using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services.Info;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Renders through the program's render manager, with the renderer stand-in from stubs/ as the outside program.</summary>
    [Collection("Engine")]
    public class RenderJobTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "RenderJobTests_" + Guid.NewGuid().ToString("N"));
        private readonly string _platform = Environment.GetEnvironmentVariable("UNITYENGINE_PLATFORM");
        private readonly string _programData = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");

        /// <summary>The Windows player, on a machine whose shared program-data folder is the test's folder.</summary>
        public RenderJobTests()
        {
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", "WindowsPlayer");
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", _folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITYENGINE_PLATFORM", _platform);
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", _programData);
            Directory.Delete(_folder, true);
        }

        /// <summary>The stand-in's program, built into its own folder in stubs/ (this build's configuration).</summary>
        private static string StandIn(string name)
        {
            var testFolder = new DirectoryInfo(AppContext.BaseDirectory);
            return Path.Combine(testFolder.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", name, "bin", testFolder.Parent.Name, testFolder.Name, name);
        }

        /// <summary>A render manager on the renderer stand-in, and a scene file for it to render.</summary>
        private RenderManager NewRenderManagerWithAScene(out string scene, string renderer = null)
        {
            // The program's preferences, for the render settings alone (the screen part needs the native window).
            typeof(Preferences).GetProperty(nameof(Preferences.Instance)).SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(Preferences)));
            // The renderers' path settings as the start fills them.
            var pov = new PovRayApplicationPaths();
            SceneBuilder.FillSerializedFields(pov, new DataFolders(_folder, "http://127.0.0.1:9"));
            var systemInfo = new SystemInfoService();
            var paths = new StudioPathInfoManager(new StudioPath.AppDirectory(_folder), new StudioPath.CurrentDirectory(_folder),
                new StudioPath.CachedApplicationDataDirectory(_folder), new StudioPath.CustomPartsDirectory(_folder), pov, systemInfo);
            scene = Path.Combine(_folder, "model.dae");
            File.WriteAllText(scene, "<COLLADA/>");
            return new RenderManager(_folder, _folder, paths, null, new StudioPath.PhotorealisticRendererDirectory(_folder + "/"),
                new StudioPath.PhotorealisticRendererBinary(renderer ?? StandIn("PhotorealisticRenderer")), new StudioPath.CustomColorSettings(Path.Combine(_folder, "colors")),
                pov, null, new FeatureFlags(), systemInfo, null, null);
        }

        [Fact]
        public void APhotorealisticRenderLeavesATransparentImageOfTheAskedSizeAtItsTarget()
        {
            Directory.CreateDirectory(_folder);
            var manager = NewRenderManagerWithAScene(out var scene);
            var render = new RenderInfo
            {
                config = new TELBEVEXRendererConfig { ImageWidth = 64, ImageHeight = 48, IsTransBg = true, IsQueueItem = true },
                CameraInformation = new CameraInformation(),
                daeFile = scene,
                targetFile = Path.Combine(_folder, "out", "model.png"),
            };

            manager.RunThread(render, false);

            Assert.Equal((RenderStatus.Finished, RenderErrorCode.None), (render.status, render.errorCode));
            var image = new Texture2D(1, 1);
            Assert.True(image.LoadImage(File.ReadAllBytes(render.targetFile)));
            Assert.Equal((64, 48), (image.width, image.height));
            Assert.Equal(0f, image.GetPixel(0, 0).a);
        }

        /// <summary>A render cancelled while the renderer still works stops the renderer: it writes no image after the cancel.</summary>
        [Fact]
        public void ARenderCancelledWhileTheRendererWorksWritesNoImageAfterTheCancel()
        {
            Directory.CreateDirectory(_folder);
            // A renderer that works two seconds before it writes its image.
            var renderer = Path.Combine(_folder, "eyesight");
            var image = Path.Combine(_folder, "rendered.png");
            File.WriteAllText(renderer, $"#!/bin/sh\nsleep 2\necho image > \"{image}\"\n");
            File.SetUnixFileMode(renderer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var manager = NewRenderManagerWithAScene(out var scene, renderer);
            var render = new RenderInfo
            {
                config = new TELBEVEXRendererConfig { ImageWidth = 64, ImageHeight = 48, IsQueueItem = true },
                CameraInformation = new CameraInformation(),
                daeFile = scene,
                targetFile = Path.Combine(_folder, "out", "model.png"),
            };
            manager.DoRender(render, false);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { try { return render.rendererProcess.Id > 0; } catch (Exception) { return false; } }, 10000));

            // What the queue's cancel does.
            manager.FinalizeRender(render, false);

            System.Threading.Thread.Sleep(3000);
            Assert.False(File.Exists(image));
        }

        /// <summary>A job rendered again with a default light that follows a turned camera passes the same light rotation both times.</summary>
        [Fact]
        public void AJobRenderedAgainWithTheLightFollowingATurnedCameraPassesTheSameLightRotation()
        {
            Directory.CreateDirectory(_folder);
            var manager = NewRenderManagerWithAScene(out var scene);
            var render = new RenderInfo
            {
                config = new TELBEVEXRendererConfig { ImageWidth = 64, ImageHeight = 48, IsUsingDefaultLight = true, LightRotY = 10, LightFollowsCamera = true, IsQueueItem = true },
                CameraInformation = new CameraInformation { rotation = Quaternion.Euler(0, 30, 0) },
                daeFile = scene,
                targetFile = Path.Combine(_folder, "out", "model.png"),
            };
            var image = Path.Combine(_folder, "rendered.png");

            var first = manager.CreateArgumentsString(render, scene, image);

            Assert.Equal(first, manager.CreateArgumentsString(render, scene, image));
        }

        /// <summary>A render whose target name a folder already holds ends as a failed render, not as one still running; rendered again once the target is free, it ends finished.</summary>
        [Fact]
        public void ARenderWhoseTargetNameAFolderHoldsEndsAsAFailedRender()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "out", "model.png"));
            var manager = NewRenderManagerWithAScene(out var scene);
            var render = new RenderInfo
            {
                config = new TELBEVEXRendererConfig { ImageWidth = 64, ImageHeight = 48, IsQueueItem = true },
                CameraInformation = new CameraInformation(),
                daeFile = scene,
                targetFile = Path.Combine(_folder, "out", "model.png"),
            };

            manager.RunThread(render, false);

            Assert.Equal((RenderStatus.Canceled, RenderErrorCode.RendererError), (render.status, render.errorCode));

            // Rendered again once the target is free, it ends finished, without the old error.
            Directory.Delete(render.targetFile);
            manager.DoRender(render, false);
            render.thread.Join();
            Assert.Equal((RenderStatus.Finished, RenderErrorCode.None), (render.status, render.errorCode));
        }

        /// <summary>The ray-trace settings' Custom details outlast a preset chosen after them and the save at exit.</summary>
        [Fact]
        public void RayTraceCustomDetailsOutlastAPresetAndTheSaveAtExit()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", Path.Combine(_folder, "PlayerPrefs.json"));
            try
            {
                var preferences = (Preferences)RuntimeHelpers.GetUninitializedObject(typeof(Preferences));
                var pov = preferences.PovrayPref;
                pov.RenderQuality = PovrayPref.RenderQualityT.Custom;
                pov.IsUseLgeo = true;
                pov.MaxTraceLevel = 8;
                pov.RenderQuality = PovrayPref.RenderQualityT.Low;
                // What SaveAll does at exit.
                preferences.PovrayPref = pov;

                var again = ((Preferences)RuntimeHelpers.GetUninitializedObject(typeof(Preferences))).PovrayPref;
                again.RenderQuality = PovrayPref.RenderQualityT.Custom;
                Assert.Equal((true, 8), (again.IsUseLgeo, again.MaxTraceLevel));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", null);
            }
        }

        /// <summary>The photorealistic render settings saved at exit on a machine whose culture writes decimal commas load back as saved.</summary>
        [Fact]
        public void RenderSettingsSavedWithDecimalCommasLoadBackAsSaved()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", Path.Combine(_folder, "PlayerPrefs.json"));
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // What SaveAll does at exit.
                ((Preferences)RuntimeHelpers.GetUninitializedObject(typeof(Preferences))).TELBEVEXRendererConfig =
                    new TELBEVEXRendererConfig { LensLength = 12.5f, Samples = 20, IsQueueItem = true };

                var again = ((Preferences)RuntimeHelpers.GetUninitializedObject(typeof(Preferences))).TELBEVEXRendererConfig;
                Assert.Equal((12.5f, Color.gray, 20, true), (again.LensLength, again.GroundColor, again.Samples, again.IsQueueItem));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", null);
            }
        }

        /// <summary>A light and a camera preset saved on a machine whose culture writes decimal commas load back as saved.</summary>
        [Fact]
        public void RenderPresetsSavedWithDecimalCommasLoadBackAsSaved()
        {
            Directory.CreateDirectory(_folder);
            var pov = new PovRayApplicationPaths();
            SceneBuilder.FillSerializedFields(pov, new DataFolders(_folder, "http://127.0.0.1:9"));
            Func<RenderManager> manager = () => new RenderManager(_folder, _folder, null, null, new StudioPath.PhotorealisticRendererDirectory(_folder + "/"),
                new StudioPath.PhotorealisticRendererBinary(""), new StudioPath.CustomColorSettings(""), pov, null, new FeatureFlags(), new SystemInfoService(), null, null);
            var light = new RenderBackgroundAndLightConfig("FloorOnly,0.5:0.25:1:1,Building,FL,12.5,30.25,1.5,False,True");
            var camera = new RenderCameraConfig("Rot30,10.5,20.5,1.25,2.5,0.75,15.5,1");
            var culture = CultureInfo.CurrentCulture;
            var commas = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            commas.NumberFormat.NumberDecimalSeparator = ",";
            commas.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = commas;
            try
            {
                manager().UpdatePresets("Mine", light);
                RenderManager.Instance.UpdatePresets("Mine", camera);
                var loaded = manager();
                loaded.LoadPresets();

                Assert.True(light.IsSame(loaded.m_RendererConfigDic_Light["Mine"]));
                Assert.True(camera.IsSame(loaded.m_RendererConfigDic_Camera["Mine"]));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
