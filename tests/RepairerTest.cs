/*
 * Checks that a block placed under the older gates code, along with the spacer block it spawns, is
 * swapped for this mod's versions after a delay.
 */
using Xunit;

namespace MedievalExpansion.Tests
{
    public class RepairerTest
    {
        [Fact]
        public void AnOldGatesModelIsReplacedByThisModsBlockAboutFiveSecondsLater()
        {
            using var play = new Play();
            play.Run("set gates:gate-model-closed-north 0 1 0");
            Assert.Equal("gates:gate-gatespacer-closed-north", play.Code(2, 3, 0));
            // 6500 ms leaves margin past the roughly five second delay.
            play.Run("wait 6500");
            Assert.Equal("medievalexpansion:gate-model-closed-north", play.Code(0, 1, 0));
            Assert.Equal("medievalexpansion:gate-gatespacer-closed-north", play.Code(2, 3, 0));
            Assert.Contains(play.Server.World.Log.Lines, line => line.EndsWith("## Determined new block: medievalexpansion:gate-model-closed-north"));
        }
    }
}
