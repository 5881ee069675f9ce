/*
 * Checks an ice mix pile: it halves the perish rate of a chest in the same closed room but not of
 * one outside. It melts one item at a time and disappears once empty, and a plain use takes an
 * item back.
 */
using Xunit;

namespace MedievalExpansion.Tests
{
    public class IceMixTest
    {
        [Fact]
        public void APileCoolsItsClosedRoomUntilItHasMelted()
        {
            using var play = new Play();
            // The room spans -5 to 5. The chest at 2 1 2 is inside it, the chest at 9 1 9 is
            // outside, and the soil at 0 0 0 gives the pile a floor.
            play.Run("room -5 0 -5 5 4 5", "set game:soil 0 0 0", "set game:chest 2 1 2", "set game:chest 9 1 9");
            Assert.Equal("perish rate 1", play.Run("perish 2 1 2"));
            // The first use places a pile at 0 1 0, and each sneak use adds one more, for 4 in
            // all.
            play.Run("give medievalexpansion:grasicemix 4", "use 0 0 0", "use 0 1 0 sneak", "use 0 1 0 sneak", "use 0 1 0 sneak");
            Assert.Equal("hand: empty", play.Run("hand"));
            Assert.Contains("inventory: 4x medievalexpansion:grasicemix", play.Run("show 0 1 0"));
            Assert.Equal("perish rate 0.5", play.Run("perish 2 1 2"));
            Assert.Equal("perish rate 1", play.Run("perish 9 1 9"));

            play.Run("hours 8");
            // After 8 game hours one of the four has melted. The next 24 hours melt the rest, the
            // pile goes, and the chest's rate is back to 1.
            Assert.Contains("inventory: 3x medievalexpansion:grasicemix", play.Run("show 0 1 0"));
            play.Run("hours 24");
            Assert.Equal("game:air", play.Code(0, 1, 0));
            Assert.Equal("perish rate 1", play.Run("perish 2 1 2"));
        }

        [Fact]
        public void UseTakesIceMixBackAndTheEmptiedPileGoes()
        {
            using var play = new Play();
            // A plain use without sneak takes the single item back, and the emptied pile is
            // removed.
            play.Run("room -5 0 -5 5 4 5", "set game:chest 2 1 2", "give medievalexpansion:grasicemix", "use 0 0 0", "use 0 1 0");
            Assert.Equal("hand: 1x medievalexpansion:grasicemix {}", play.Run("hand"));
            Assert.Equal("game:air", play.Code(0, 1, 0));
            Assert.Equal("perish rate 1", play.Run("perish 2 1 2"));
        }
    }
}
