/*
 * Places two instances of the start's Part prefab that share a one-triangle mesh, and gives one of
 * them a 2×2×2 trigger box through the Part_BoxCollider relay. The test then moves the other
 * instance in and out while running player-loop frames, and records each relayed enter and exit as
 * text. The engine scene loads prefabs and is disposed after every test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// The collision check's contacts. A part's box triggers (the program's Part_BoxCollider relay
    /// under the start's Part prefab) hear the other part's mesh collider when the player loop's fixed
    /// step finds them overlapping, and hear it leave.
    /// </summary>
    [Collection("Engine")]
    public class CollisionCheckTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own scene, and
        /// Dispose tears it down.
        /// </summary>
        private readonly EngineScene _scene = new EngineScene(prefabs: true);

        public void Dispose() => _scene.Dispose();

        [Fact]
        public void MovingAPartIntoAnother_RelaysTheEnterOfItsMesh_AndMovingItOutTheExit()
        {
            // One triangle whose corners give bounds from -1 to 1 on every axis, the same extent
            // as the trigger box.
            var cube = new Mesh { vertices = new[] { new Vector3(-1, -1, -1), new Vector3(1, 1, 1), new Vector3(1, -1, 1) }, triangles = new[] { 0, 1, 2 } };
            cube.RecalculateBounds();
            var prefab = (GameObject)Resources.Load("Part");
            var still = UnityEngine.Object.Instantiate(prefab);
            var moved = UnityEngine.Object.Instantiate(prefab);
            still.GetComponent<MeshCollider>().sharedMesh = cube;
            moved.GetComponent<MeshCollider>().sharedMesh = cube;
            // At x 3 the moved mesh spans 2..4 and the box around the origin spans -1..1, so the
            // first frame finds no overlap.
            moved.transform.position = new Vector3(3, 0, 0);
            var relay = Part_BoxCollider.Instantiate(still.transform);
            var box = relay.gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(2, 2, 2);
            box.isTrigger = true;
            var heard = new List<string>();
            relay.onTriggerEnter = other => heard.Add("enter " + (other.gameObject == moved));
            relay.onTriggerExit = other => heard.Add("exit " + (other.gameObject == moved));

            EngineLoop.RunFrame(0.02f);
            moved.transform.position = new Vector3(1, 0, 0);
            EngineLoop.RunFrame(0.02f);
            // At x 1 the mesh spans 0..2 and overlaps the box. The second frame in the same
            // position must not report the enter again.
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "enter True" }, heard);

            // At x 2 the mesh spans 1..3 and only touches the box edge at 1, which this test
            // expects to be reported as the exit.
            moved.transform.position = new Vector3(2, 0, 0);
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "enter True", "exit True" }, heard);
        }
    }
}
