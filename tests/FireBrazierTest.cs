/*
 * Takes a fire brazier from cold, to lit by an igniter held long enough, to extinct when its fuel
 * runs out, and back to cold. Also checks that an empty hand puts it out and that the creative
 * variant lights itself.
 */
using Xunit;

namespace MedievalExpansion.Tests
{
    public class FireBrazierTest
    {
        [Fact]
        public void BurnsItsFuelDownGoesOutAndTurnsCold()
        {
            using var play = new Play();
            play.Run("player 0 1 4", "give medievalexpansion:firebrazier-normal-cold", "place 0 1 0");
            // With no fuel in it, the brazier refuses to be lit.
            Assert.Equal("refused", play.Run("ignite 0 1 0 2"));
            play.Run("give game:charcoal 2", "use 0 1 0", "use 0 1 0");
            // Two charcoal give 800 s of burning time, 400 s each.
            Assert.Contains("Burning time: 800 s", play.Run("show 0 1 0"));
            Assert.EndsWith("medievalexpansion:firebrazier-normal-lit", play.Run("ignite 0 1 0 2"));
            Assert.Contains("heat: 20", play.Run("show 0 1 0"));
            Assert.Contains(play.Server.ClientWorld.Log.Lines, line => line.Contains("fireplace.ogg started"));
            Assert.True(play.Server.ClientApi.TesselatorRecord.Count > 0);
            // An extinct torch held to the lit brazier comes back lit.
            Assert.Equal("hand: 1x game:torch-lit {}", play.Run("give game:torch-extinct", "ignite 0 1 0 2"));

            // After 7 game hours the fuel is spent and the brazier is extinct; after 3 more it has
            // cooled.
            play.Run("hours 7");
            Assert.Equal("medievalexpansion:firebrazier-normal-extinct", play.Code(0, 1, 0));
            play.Run("hours 3");
            Assert.Equal("medievalexpansion:firebrazier-normal-cold", play.Code(0, 1, 0));
        }

        [Fact]
        public void AnEmptyHandPutsItOutAndTheCreativeOneBurnsWithoutFuel()
        {
            using var play = new Play();
            // Holding the igniter for 1.4 s is not enough, while 2 s lights it.
            play.Run("player 0 1 4", "give medievalexpansion:firebrazier-normal-cold", "place 0 1 0", "give game:charcoal", "use 0 1 0", "ignite 0 1 0 1.4");
            Assert.Equal("medievalexpansion:firebrazier-normal-cold", play.Code(0, 1, 0));
            play.Run("ignite 0 1 0 2", "use 0 1 0");
            Assert.Equal("medievalexpansion:firebrazier-normal-extinct", play.Code(0, 1, 0));
            // The creative brazier lights itself within one second, with no fuel.
            play.Run("give medievalexpansion:firebrazier-creative-cold", "place 2 1 0", "wait 1000");
            Assert.Equal("medievalexpansion:firebrazier-creative-lit", play.Code(2, 1, 0));
            Assert.EndsWith("client: medievalexpansion:firebrazier-creative-lit, help []", play.Run("show 2 1 0"));
        }
    }
}
