using System;
using System.Linq;
using Script.Services;
using Studio.Application.Services;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// Turning the selection by a rotate key's step, through BelleMexWrapper as the keyboard
    /// shortcut manager calls it, on a model opened through the loader chain.
    /// </summary>
    [Collection("Engine")]
    public class BuildModeRotationTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(preferences: true);
        private readonly DiContainer _container;
        private readonly LDrawFile _file;

        public BuildModeRotationTests()
        {
            _container = _scene.Container;
            _file = _scene.OpenModel("house.mpd",
                "0 FILE house.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr",
                "1 15 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr",
                "0 NOFILE",
                "0 FILE block.ldr",
                "0 NOFILE");
        }

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void OneQuarterTurnAboutX_TurnsTheSelectionNinetyDegreesAboutThePivotAndUndoTurnsItBack()
        {
            var selection = _container.Resolve<SelectionManager>();
            var parts = _file.ActiveModel.SubLDrawPartsList.ToList();
            selection.addToSelection(parts);

            // The Forward90 key's step: 90 degrees about the camera-relative axis, here world X.
            BelleMexWrapper.Instance.rotateBricks(selection.SelectingList, Vector3.right, 90, Vector3.zero, true);

            // Y turns into Z: a quarter turn, not a half turn (which would leave Y as -Y).
            var turned = parts[1].TransformMatrix;
            Assert.Equal(1f, turned.m00, 3);
            Assert.Equal(-1f, turned.m12, 3);
            Assert.Equal(1f, turned.m21, 3);
            Assert.Equal(0f, turned.m11, 3);
            Assert.True((parts[1].Position - new Vector3(0, 0, -24)).magnitude < 1e-3f);

            _container.Resolve<IUndoRedoService>().Undo();

            Assert.Equal(1f, parts[1].TransformMatrix.m11, 3);
            Assert.True((parts[1].Position - new Vector3(0, -24, 0)).magnitude < 1e-3f);
        }
    }
}
