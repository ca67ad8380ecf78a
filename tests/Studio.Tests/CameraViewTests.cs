using System;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Build mode's camera (VW1), on the program's orbit control as a viewport's rig holds it.</summary>
    [Collection("Engine")]
    public class CameraViewTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene();

        public void Dispose() => _scene.Dispose();

        /// <summary>
        /// VW1: a pan of 30 (the arrow keys' and the hand tool's step) at the default distance moves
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
    }
}
