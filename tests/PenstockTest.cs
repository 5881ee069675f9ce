using Xunit;

namespace MedievalExpansion.Tests
{
    public class PenstockTest
    {
        [Fact]
        public void AnOpenDoorWatersTheChainAndItsOutputPoursAWaterfallWhileWatered()
        {
            using var play = new Play();
            play.Run("set game:water-still-7 0 5 0", "player 0 5 8", "give medievalexpansion:waterwheelpenstock-door-north", "place 0 5 1");
            Assert.Contains("info: Requires a hatch", play.Run("show 0 5 1"));
            play.Run("give medievalexpansion:penstockhatch-oak", "use 0 5 1", "use 0 5 1");
            Assert.Contains("isopen: True", play.Run("show 0 5 1"));
            play.Run("give medievalexpansion:waterwheelpenstock-normal-north 2", "place 0 5 2", "place 0 5 3");
            play.Run("give medievalexpansion:waterwheelpenstock-output-north", "place 0 5 4");
            play.Run("wait 1000");
            Assert.Contains("watered: True", play.Run("show 0 5 4"));
            Assert.Equal("game:water-d-7", play.Code(0, 4, 4));

            play.Run("use 0 5 1", "wait 1000");
            Assert.Contains("watered: False", play.Run("show 0 5 4"));
            Assert.Equal("game:air", play.Code(0, 4, 4));
            play.Run("break 0 5 1");
            Assert.Equal("drops: 1x medievalexpansion:waterwheelpenstock-door-north {}; 1x medievalexpansion:penstockhatch-oak {}", play.Run("drops"));
            Assert.Equal("refused", play.Run("give medievalexpansion:waterwheelpenstock-normal-north", "place 3 5 5"));
        }
    }
}
