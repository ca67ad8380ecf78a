using Studio.Connectivity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>The rotate keys are reachable from a first start's configuration.</summary>
    public class RotateKeysTests
    {
        /// <summary>
        /// A configuration that leaves the key sets unset (the first start's, or one saved before
        /// they existed) gives the arrow keys the rotate set and A/W/S/D the move set, so the
        /// shortcut manager binds the 90/45 degree rotate keys to the arrows.
        /// </summary>
        [Fact]
        public void AConfigurationWithoutKeySetsRotatesByTheArrowsAndMovesByAWSD()
        {
            var config = new BelleMexConfig("{\"UseSnapIn\":true}");

            Assert.Equal(KeySetT.Rotate, config.KeysetForArrow);
            Assert.Equal(KeySetT.Move, config.KeysetForAWSD);
        }
    }
}
