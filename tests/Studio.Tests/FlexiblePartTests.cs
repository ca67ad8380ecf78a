using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.FlexiblePartManipulator;
using UI_Script.World;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// A hose being edited, its manipulator on the hose part's object as FlexibleBrickManager
    /// adds it, over the tips and segments the game world draws for the part (as hose.dat holds them).
    /// </summary>
    [Collection("Engine")]
    public class FlexiblePartTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene();

        public void Dispose() => _scene.Dispose();

        private static HoseManipulator Hose(int segments)
        {
            var hose = new GameObject("hose.dat");
            Element(hose, "79.dat", 0);
            for (var i = 1; i <= segments; i++)
            {
                Element(hose, "hoseseg.dat", -6.25f * i);
            }
            Element(hose, "79.dat", -6.25f * (segments + 1));
            var manipulator = hose.AddComponent<HoseManipulator>();
            manipulator.Init(null, new Preferences(null, null, null, null, null));
            manipulator.InitializeAsync(new LDrawPart("hose.dat") { Model = new LDrawModel() }, hose.transform).Forget();
            return manipulator;
        }

        private static void Element(GameObject hose, string name, float y)
        {
            var child = new GameObject(name);
            child.transform.SetParent(hose.transform, false);
            child.transform.localPosition = new Vector3(0, y, 0);
            var part = new LDrawPart(name) { TransformMatrix = Matrix4x4.Translate(child.transform.localPosition) };
            typeof(DrawableElementBase).GetProperty("LDrawPart").SetValue(child.AddComponent<DrawableElement>(), part);
        }

        /// <summary>
        /// A hose with tabs, its 51 tubes laid as the rebuilt interior lays them (the centre tube at 24, the tubes
        /// from 25 on flipped): a frame turns tube 25 as the flipped half, like tube 26.
        /// </summary>
        [Fact]
        public void HoseWithTab_AFrameTurnsTube25AsTheFlippedHalf()
        {
            var hose = new GameObject("hose.dat");
            Element(hose, "750.dat", 0);
            Element(hose, "755.dat", 0);
            for (var i = 0; i < 51; i++)
            {
                Element(hose, i == 24 ? "756.dat" : "754.dat", -2.56f * (i + 1));
            }
            Element(hose, "755.dat", -2.56f * 52);
            Element(hose, "750.dat", -2.56f * 52);
            var manipulator = hose.AddComponent<HoseWithTabManipulator>();
            manipulator.Init(null, new Preferences(null, null, null, null, null));
            manipulator.InitializeAsync(new LDrawPart("hose.dat") { Model = new LDrawModel() }, hose.transform).Forget();

            EngineLoop.RunFrame(0.02f);

            var tubes = manipulator.LinkTransformList.Select(tube => tube.GetComponent<DrawableElement>().LDrawPart.Rotation).ToList();
            Assert.True(Quaternion.Angle(tubes[25], tubes[26]) < 90);
        }

        /// <summary>A 57539 hose, its end sub-parts among its links: its total length is what its springs rest at, 13.4 at each end.</summary>
        [Fact]
        public void Hose57539_TotalLengthIsTheSpringsRestLengths()
        {
            var hose = new GameObject("57539.dat");
            Element(hose, "57539k01.dat", 0);
            Element(hose, "57539k02.dat", -13.4f);
            for (var i = 1; i <= 3; i++)
            {
                Element(hose, "57539a.dat", -13.4f - 5.2444f * i);
            }
            Element(hose, "57539k02.dat", -13.4f - 5.2444f * 4);
            Element(hose, "57539k01.dat", -26.8f - 5.2444f * 4);
            var manipulator = hose.AddComponent<Hose8mmRibbed57539Manipulator>();
            manipulator.Init(null, new Preferences(null, null, null, null, null));

            manipulator.InitializeAsync(new LDrawPart("57539.dat") { Model = new LDrawModel() }, hose.transform).Forget();

            Assert.Equal(manipulator.Springs.Sum(spring => spring.MapToNative().RestLen), manipulator.TotalLength, 3);
        }

        /// <summary>Editing the hose again configures the same manipulator again: still one torque spring at each end.</summary>
        [Fact]
        public void EditedAgain_TheHoseKeepsOneEndTorqueSpringAtEachEnd()
        {
            var hose = Hose(4);

            hose.InitializeAsync(hose.FlexiblePart, hose.FlexiblePartTransform).Forget();

            Assert.Equal(2, hose.TorqueSpringsForEndMasses.Count);
        }

        /// <summary>A hose of one segment is simulated and laid between its tips each frame, with no error.</summary>
        [Fact]
        public void OneSegment_AFrameLaysItBetweenItsTipsWithoutError()
        {
            Hose(1);
            var errors = new List<string>();
            UnityEngine.Application.LogCallback onLog = (message, trace, type) => { if (type == LogType.Exception) errors.Add(message); };
            UnityEngine.Application.logMessageReceived += onLog;

            EngineLoop.RunFrame(0.02f);

            UnityEngine.Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
        }
    }
}
