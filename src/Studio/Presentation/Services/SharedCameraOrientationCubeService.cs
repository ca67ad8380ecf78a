/*
 * Lends one lazily created orientation cube to any caller that needs it rendered or hit-tested.
 * Each call first sets the cube's State from its argument, so callers with different camera states
 * can share one cube. After Dispose, the cube is released and both methods return early without
 * recreating it.
 */
using System;
using Studio.Presentation.Camera;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.Services
{
    public class SharedCameraOrientationCubeService : ISharedCameraOrientationCubeService, IDisposable
    {
        private readonly IOrientationCube.Factory _orientationCubeFactory;

        private IOrientationCube _orientationCube;
        /// <summary>
        /// Set by Dispose so that later calls don't create a new cube.
        /// </summary>
        private bool _isDisposed;

        public SharedCameraOrientationCubeService(IOrientationCube.Factory orientationCubeFactory)
        {
            _orientationCubeFactory = orientationCubeFactory;
        }

        public void Dispose()
        {
            _orientationCube?.Dispose();
            _orientationCube = null;
            _isDisposed = true;
        }

        private void EnsureCubeIsCreated()
        {
            if (_orientationCube is null)
            {
                _orientationCube = _orientationCubeFactory.Create();
            }
        }

        public void RenderCubeToTexture(IOrientationCube.CubeState state, RenderTexture target)
        {
            if (_isDisposed)
            {
                return;
            }

            EnsureCubeIsCreated();
            _orientationCube.State = state;
            _orientationCube.RenderToTexture(target);
        }

        public bool TryGetHitCubeFaceForClickPoint(IOrientationCube.CubeState state, Vector2 viewportPosition, out CubeFace face)
        {
            if (_isDisposed)
            {
                // Front only fills the out parameter; the false result tells callers to ignore it.
                face = CubeFace.Front;
                return false;
            }
            
            EnsureCubeIsCreated();
            _orientationCube.State = state;
            return _orientationCube.RaycastAtViewportPoint(viewportPosition, out face);
        }
    }
}
