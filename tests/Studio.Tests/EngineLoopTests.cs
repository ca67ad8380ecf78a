using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>The engine stand-in's state is static: these tests run alone, not beside other tests.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// A test's engine stand-in: a fresh player loop with scene 0 started, holding what the test's
    /// build makes; with prefabs, the start's prefabs are the resources and the first frame has run;
    /// with preferences, the engine keeps them in a file of the test's own folder, where OpenModel
    /// writes a model and opens it in build mode's services (Container). Dispose clears it.
    /// </summary>
    internal sealed class EngineScene : IDisposable
    {
        private const string PlayerPrefsPath = "UNITYENGINE_PLAYERPREFS_PATH";

        private readonly ModelFileLoadingTests _files;
        public DiContainer Container { get; } = new DiContainer();

        /// <summary>The test's files, written in its folder.</summary>
        public ModelFileLoadingTests Files => _files;

        /// <summary>The test's folder, where its preferences file is.</summary>
        public string Folder { get; }

        public EngineScene(string name = "Test", Action build = null, bool prefabs = false, bool preferences = false)
        {
            if (preferences)
            {
                _files = new ModelFileLoadingTests();
                var path = _files.Write("PlayerPrefs.json", "{}");
                Folder = Path.GetDirectoryName(path);
                Environment.SetEnvironmentVariable(PlayerPrefsPath, path);
            }
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, name, build ?? (() => { }));
            EngineLoop.Start();
            if (prefabs)
            {
                Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
                EngineLoop.RunFrame(0.02f);
            }
        }

        /// <summary>Opens the model of these lines through the loader chain, with build mode's services around it (MenuHandlerTests.InstallBuildMode).</summary>
        public LDrawFile OpenModel(string name, params string[] lines)
        {
            var file = ModelFileLoadingTests.Load(_files.Write(name, lines));
            MenuHandlerTests.InstallBuildMode(Container, Folder, file);
            return file;
        }

        /// <summary>The scene's NGUI root with its panel and the overlay panels the dialogs open on, as the start makes it.</summary>
        public static void BuildUIRoot()
        {
            var root = new GameObject("UI Root");
            root.AddComponent<UIRoot>();
            root.AddComponent<UIPanel>();
            DialogPrefabs.OverlayPanels(root);
        }

        /// <summary>Runs the player loop, frame by frame, until the condition holds (at most the given seconds).</summary>
        public static void RunFramesUntil(Func<bool> condition, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "The player loop did not get there.");
                EngineLoop.RunFrame(0.016f);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Waits for the call; the request client comes back to the main thread after sending, which
        /// the UniTask stand-in runs frames for while no player loop runs.
        /// </summary>
        public static T WaitFor<T>(Func<UniTask<T>> call, int seconds = 30)
        {
            var task = call().AsTask();
            Assert.True(task.Wait(TimeSpan.FromSeconds(seconds)), "The call did not finish.");
            return task.Result;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            if (_files != null)
            {
                Environment.SetEnvironmentVariable(PlayerPrefsPath, null);
                _files.Dispose();
            }
        }
    }

    /// <summary>First-commit scripts driven through the engine stand-in's player loop.</summary>
    [Collection("Engine")]
    public class EngineLoopTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene();

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void ActiveTween_HidesItsObjectAndFiresOnce_AfterTheTimeOut()
        {
            var popup = new GameObject("Popup");
            var tween = popup.AddComponent<SBActiveTween>();
            var fired = 0;
            tween.onFire = () => fired++;
            tween.TimeOutValue = 100;
            tween.IsSetToTween = true;

            for (var i = 0; i < 3; i++)
            {
                EngineLoop.RunFrame(0.03125f); // 31 ms a frame: 93 ms after three frames
            }
            Assert.True(popup.activeSelf);

            EngineLoop.RunFrame(0.03125f); // 124 ms > 100 ms
            EngineLoop.RunFrame(0.03125f);

            Assert.False(popup.activeSelf);
            Assert.False(tween.IsSetToTween);
            Assert.Equal(1, fired);
        }
    }
}
