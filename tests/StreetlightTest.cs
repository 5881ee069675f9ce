/*
 * Plays through placing a streetlight, hanging a held lantern from it and breaking it, and checks
 * that placing is refused when the lantern's spot is taken.
 */
using Xunit;

namespace MedievalExpansion.Tests
{
    public class StreetlightTest
    {
        [Fact]
        public void FacesThePlayerHangsTheHeldLanternAtItsArmAndGivesItBackWhenBroken()
        {
            using var play = new Play();
            // With the player at x 0 and the post at x 5, the placed variant is east even though
            // the north variant was given.
            Assert.Equal("placed medievalexpansion:streetlight-east", play.Run("player 0 1 5", "give medievalexpansion:streetlight-north 2", "place 5 1 5"));
            play.Run("give game:lantern-up 1 material=brass", "use 5 1 5");
            Assert.Equal("hand: empty", play.Run("hand"));
            // The lantern sits two blocks up and one block toward +z from the post.
            Assert.Equal("medievalexpansion:streetlightlantern", play.Code(5, 3, 6));
            Assert.Contains("lanternAttributes: {material: brass}", play.Run("show 5 3 6"));
            play.Run("break 5 1 5");
            Assert.Equal("game:air", play.Code(5, 3, 6));
            // The lantern drops with its brass material kept.
            Assert.Equal("drops: 1x game:lantern-up {material: brass}; 1x medievalexpansion:streetlight-north {}", play.Run("drops"));
        }

        [Fact]
        public void IsRefusedWhereTheLanternsPlaceIsTaken()
        {
            using var play = new Play();
            // Soil fills the spot where the lantern would hang.
            play.Run("player 0 1 5", "set game:soil 5 3 6", "give medievalexpansion:streetlight-north");
            Assert.Equal("refused", play.Run("place 5 1 5"));
        }
    }
}
