using System;
using System.IO;
using Studio.Start;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio.Tests
{
    /// <summary>The ruler, made from the prefabs the start builds for the paths it loads them by.</summary>
    [Collection("Engine")]
    public class RulerToolTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ruler-" + Guid.NewGuid().ToString("N"));

        public RulerToolTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", Path.Combine(_folder, "PlayerPrefs.json"));
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "BuildMode", () => { });
            EngineLoop.Start();
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            BuildModeRuler.Build();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH", null);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The second click fixes the far end: the ruler stands still and its label shows the
        /// distance in studs (20 units a stud), here 50 units between the two points.
        /// </summary>
        [Fact]
        public void TwoPointsFiftyUnitsApart_AreTwoAndAHalfStuds()
        {
            var uiCamera = new GameObject("UI Camera");
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<UICamera>();
            // The viewport the ruler's panel sits in, with the camera it projects the points by.
            var viewportObject = new GameObject("Viewport");
            viewportObject.SetActive(false);
            new GameObject("ViewportCamera").AddComponent<Camera>().transform.SetParent(viewportObject.transform);
            var viewport = viewportObject.AddComponent<Script.UI_Script.Viewport.Viewport>();

            // What RulerTool.Instace makes for the current viewport.
            var panel = (GameObject)Object.Instantiate(Resources.Load("RulerTool/Ruler Tool Panel"));
            var ruler = panel.transform.GetChild(0).GetComponent<RulerTool>();
            ruler.parentViewport = viewport;
            SceneBuilder.Set(ruler, "mControlTr", ((GameObject)Object.Instantiate(Resources.Load("RulerTool/RulerToolControl"))).transform);
            ruler.FromPosInWorld = Vector3.zero;
            ruler.ToPosInWorld = new Vector3(30f, -40f, 0f);
            ruler.State = RulerTool.RulerStateT.KnowToPos;
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(RulerTool.RulerStateT.StandBy, ruler.State);
            Assert.Equal("2.5 in Stud", ruler.transform.Find("Label").GetComponent<UILabel>().text);
        }
    }
}
