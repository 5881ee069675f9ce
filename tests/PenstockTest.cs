/*
 * Checks the waterwheel penstock. The door turns to face the player and needs a hatch. Once open,
 * it waters the chain of segments behind it, and the output pours a waterfall below itself while
 * the source water stays high enough. Breaking the door drops it together with its hatch.
 */
using medievalexpansion.src.blockentity.mechanical;
using Vintagestory.API.MathTools;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class PenstockTest
    {
        [Fact]
        public void TheDoorFacesThePlayerAndWhenOpenWatersTheChainAndItsOutputPoursAWaterfallWhileWatered()
        {
            using var play = new Play();
            play.Run("set game:water-still-7 1 5 1", "player 9 5 1", "give medievalexpansion:waterwheelpenstock-door-north");
            // The player is to the east at 9 5 1, so the door placed as north turns to face west.
            Assert.Equal("placed medievalexpansion:waterwheelpenstock-door-west", play.Run("place 2 5 1"));
            Assert.Contains("info: Requires a hatch", play.Run("show 2 5 1"));
            // The first use fits the hatch, and the second opens it.
            play.Run("give medievalexpansion:penstockhatch-oak", "use 2 5 1", "use 2 5 1");
            Assert.Contains("isopen: True", play.Run("show 2 5 1"));
            play.Run("give medievalexpansion:waterwheelpenstock-normal-north 2", "place 3 5 1", "place 4 5 1");
            play.Run("give medievalexpansion:waterwheelpenstock-output-north", "place 5 5 1");
            play.Run("wait 1000");
            Assert.Contains("watered: True", play.Run("show 5 5 1"));
            // The output at 5 5 1 pours flowing water into the block below it.
            Assert.Equal("game:water-d-7", play.Code(5, 4, 1));
            // With the source at level 1 the door is no longer watered, and the client's copy
            // shows this too.
            play.Run("set game:water-still-1 1 5 1", "wait 1000");
            Assert.False(((BEWaterWheelPenstock)play.Server.ClientWorld.GetBlockEntity(new BlockPos(2, 5, 1))).Watered);
            play.Run("set game:water-still-7 1 5 1", "wait 1000");

            play.Run("use 2 5 1", "wait 1000");
            Assert.Contains("watered: False", play.Run("show 5 5 1"));
            Assert.Equal("game:air", play.Code(5, 4, 1));
            // With the output removed, opening the hatch again makes no waterfall.
            play.Run("set game:air 5 5 1", "use 2 5 1", "wait 1000");
            Assert.Equal("game:air", play.Code(5, 4, 1));
            play.Run("break 2 5 1");
            Assert.Equal("drops: 1x medievalexpansion:waterwheelpenstock-door-north {}; 1x medievalexpansion:penstockhatch-oak {}", play.Run("drops"));
            // A segment placed away from any penstock chain is refused.
            Assert.Equal("refused", play.Run("give medievalexpansion:waterwheelpenstock-normal-north", "place 3 5 5"));
        }
    }
}
