using System;
using System.IO;
using UnityEngine;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// What the step list's and the building palette's tests share: the engine's loop, a model opened
    /// through the loader chain, and the build-mode services bound around it as the installers bind
    /// them, with the submodel view that stepping into a submodel goes through.
    /// </summary>
    public abstract class BuildModeModelTests : IDisposable
    {
        protected readonly ModelFileLoadingTests _files = new ModelFileLoadingTests();
        protected readonly DiContainer _container = new DiContainer();
        protected readonly LDrawFile _file;

        protected BuildModeModelTests(string fileName, params string[] lines)
        {
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", _files.Write("PlayerPrefs.json", "{}"));
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "Test", () => { });
            EngineLoop.Start();
            _file = ModelFileLoadingTests.Load(_files.Write(fileName, lines));
            _container.BindInterfacesAndSelfTo<SubModelViewManager>().AsSingle().NonLazy();
            MenuHandlerTests.InstallBuildMode(_container, Path.GetDirectoryName(_files.Write("unused", "")), _file);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", null);
            _files.Dispose();
        }
    }
}
