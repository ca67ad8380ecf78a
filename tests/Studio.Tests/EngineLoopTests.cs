using System;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The engine stand-in's state is static: these tests run alone, not beside other tests.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>First-commit scripts driven through the engine stand-in's player loop.</summary>
    [Collection("Engine")]
    public class EngineLoopTests : IDisposable
    {
        public EngineLoopTests()
        {
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "Test", () => { });
            EngineLoop.Start();
        }

        public void Dispose() => EngineLoop.Reset();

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
