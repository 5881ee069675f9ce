using Xunit;

namespace MedievalExpansion.Tests
{
    public class StreetlightTest
    {
        [Fact]
        public void HangsTheHeldLanternAndGivesItBackWhenBroken()
        {
            using var play = new Play();
            play.Run("player 0 1 4", "give medievalexpansion:streetlight-north 2", "place 0 1 0", "give game:lantern-up 1 material=brass", "use 0 1 0");
            Assert.Equal("hand: empty", play.Run("hand"));
            Assert.Equal("medievalexpansion:streetlightlantern", play.Code(1, 3, 0));
            Assert.Contains("lanternAttributes: {material: brass}", play.Run("show 1 3 0"));
            play.Run("break 0 1 0");
            Assert.Equal("game:air", play.Code(1, 3, 0));
            Assert.Equal("drops: 1x game:lantern-up {material: brass}; 1x medievalexpansion:streetlight-north {}", play.Run("drops"));
        }

        [Fact]
        public void IsRefusedWhereTheLanternsPlaceIsTaken()
        {
            using var play = new Play();
            play.Run("player 0 1 4", "set game:soil 1 3 0", "give medievalexpansion:streetlight-north");
            Assert.Equal("refused", play.Run("place 0 1 0"));
        }
    }
}
