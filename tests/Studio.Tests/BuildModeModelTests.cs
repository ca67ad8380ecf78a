using System;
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
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        protected readonly DiContainer _container;
        protected readonly LDrawFile _file;

        protected ModelFileLoadingTests _files => _scene.Files;

        protected BuildModeModelTests(string fileName, params string[] lines)
        {
            _container = _scene.Container;
            _container.BindInterfacesAndSelfTo<SubModelViewManager>().AsSingle().NonLazy();
            _file = _scene.OpenModel(fileName, lines);
        }

        public void Dispose() => _scene.Dispose();
    }
}
