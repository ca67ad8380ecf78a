using System;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Build mode's camera, on the program's orbit control as a viewport's rig holds it.</summary>
    [Collection("Engine")]
    public class CameraViewTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene();

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// A pan of 30 (the arrow keys' and the hand tool's step) at the default distance moves
        /// the point the camera orbits 7.5 across the view, and the camera keeps its distance to it.
        /// </summary>
        [Fact]
        public void Pan_MovesTheOrbitTargetAcrossTheViewAndKeepsTheDistance()
        {
            var orbit = new GameObject("ViewportCamera").AddComponent<OrbitControl>();
            EngineLoop.RunFrame(0.02f);
            var right = orbit.transform.right;
            var before = orbit.TargetPos;

            orbit.pan(Vector2.left * 30);

            Assert.Equal(-7.5f, Vector3.Dot(orbit.TargetPos - before, right), 3);
            Assert.Equal(400f, (orbit.transform.position - orbit.TargetPos).magnitude, 2);
        }

        /// <summary>
        /// A right-drag of 30 pixels across a palette thumbnail turns its preview camera by 30 degrees,
        /// one a pixel, the other way round when the camera is upside down, once the thumbnail is drawn.
        /// </summary>
        [Fact]
        public void ThumbnailDrag_TurnsThePreviewCameraOneDegreeAPixel()
        {
            var camera = new GameObject("ThumbnailCamera").transform;
            var upright = new Studio.DataModel.Camera.CameraControlInfo();
            var upsideDown = new Studio.DataModel.Camera.CameraControlInfo { Fai = 120f * Mathf.Deg2Rad };

            Studio.Presentation.Utility.CameraInfoUtility.UpdateFromMouseDrag(upright, new Vector2(30, 0));
            Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(upright, camera);
            Studio.Presentation.Utility.CameraInfoUtility.UpdateFromMouseDrag(upsideDown, new Vector2(30, 0));
            Studio.Presentation.Utility.CameraInfoUtility.UpdateCameraTransform(upsideDown, camera);

            Assert.Equal(-30f, upright.Theta * Mathf.Rad2Deg, 3);
            Assert.Equal(30f, upsideDown.Theta * Mathf.Rad2Deg, 3);
        }
    }
}
