/*
 * Drives water wheels on a test server. A frame is placed, a wheel is fitted, and the water laid
 * out beside it decides whether it runs undershot, breastshot or overshot, with efficiency shown
 * as that type's configured cap. Further tests cover wear over time, repair by a kit, drops,
 * placement next to gears and other wheels, and the kit's item text.
 */
using System;
using gates.src;
using medievalexpansion.src.blockentity.mechanical;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class WaterWheelTest
    {
        /// <summary>
        /// Lays the given water first, then places the frame at the origin with the player to the
        /// south and fits an oak wheel. The caller owns the returned Play and must dispose it.
        /// </summary>
        private static Play Wheel(string config = null, params string[] water)
        {
            var play = new Play(config);
            play.Run(water);
            play.Run("player 0 1 4", "give medievalexpansion:waterwheel-north", "place 0 1 0");
            Assert.Contains("Requires a wheel to turn", play.Run("show 0 1 0"));
            play.Run("give medievalexpansion:waterwheelspin-oak", "use 0 1 0", "wait 2000");
            return play;
        }


        [Fact]
        public void UndershotWheelGivesPowerWearsIsRepairedAndDropsItsWornWheel()
        {
            using Play play = Wheel("{ \"WaterWheelDamageMultiplier\": 6 }", "set game:water-e-6 -1 0 -1", "set game:water-e-6 0 0 -1", "set game:water-e-6 1 0 -1");
            string info = play.Run("show 0 1 0");
            Assert.Contains("\"Water wheel\"", info);
            Assert.Contains("Efficiency: 30", info);
            Assert.Contains("Type: undershot", info);
            Assert.True(play.Server.ClientWorld.Particles.Count > 0);

            play.Run("hours 2");
            var server = play.Server.World.GetBlockEntity(new BlockPos(0, 1, 0)).GetBehavior<BEBehaviorWaterWheel>();
            var client = play.Server.ClientWorld.GetBlockEntity(new BlockPos(0, 1, 0)).GetBehavior<BEBehaviorWaterWheel>();
            float worn = (float)server.GetFieldValue("durability");
            // Two hours at a damage multiplier of 6 must leave the wheel partly worn, between 100
            // and 500.
            Assert.InRange(worn, 100, 500);
            Assert.Equal(6f, client.GetFieldValue("configuredDamageModifier"));
            Assert.EndsWith("waterwheel-spin-ldmg.json", ((CompositeShape)client.GetFieldValue("Shape")).Base.Path);

            play.Run("give medievalexpansion:repairkit", "use 0 1 0 sneak");
            // Using the kit while sneaking adds exactly 500, as its item text states.
            Assert.Equal(worn + 500, (float)server.GetFieldValue("durability"));
            play.Run("break 0 1 0");
            // The dropped wheel keeps its durability, rounded to an integer.
            Assert.Contains($"1x medievalexpansion:waterwheelspin-oak {{durability: {Convert.ToInt32(worn + 500)}}}", play.Run("drops"));
        }

        [Fact]
        public void BreastshotAndOvershotWaterGiveTheirKindCappedByItsConfig()
        {
            // Still water above with flowing water beside and below reads as breastshot.
            using (Play play = Wheel(null, "set game:water-still-7 -2 1 -1", "set game:water-e-6 -1 1 -1", "set game:water-e-6 -1 0 -1", "set game:water-e-6 0 0 -1"))
            {
                Assert.Contains("Efficiency: 45", play.Run("show 0 1 0"));
                Assert.Contains("Type: breastshot", play.Run("show 0 1 0"));
            }
            // Falling water alone gives undershot until a penstock output is set two blocks up,
            // which makes it overshot.
            using (Play play = Wheel(null, "set game:water-d-7 -1 2 -1", "set game:water-d-7 -1 1 -1", "set game:water-d-7 -1 0 -1"))
            {
                Assert.Contains("Type: undershot", play.Run("show 0 1 0"));
                play.Run("set medievalexpansion:waterwheelpenstock-output-east 0 3 -1", "wait 2000");
                Assert.Contains("Efficiency: 85", play.Run("show 0 1 0"));
                Assert.Contains("Type: overshot", play.Run("show 0 1 0"));
            }
        }

        [Fact]
        public void PlacementJoinsAGearOrFacesThePlayerIsRefusedNearAnotherWheelAndALoneGearByTheAxleBreaks()
        {
            using var play = new Play();
            play.Run("player 0 1 4", "set game:angledgears-ew 1 1 0", "give medievalexpansion:waterwheel-north 3");
            Assert.Equal("placed medievalexpansion:waterwheel-west", play.Run("place 0 1 0"));
            // This wheel would be too close to the first one, so placing is refused.
            Assert.Equal("refused", play.Run("place 0 1 5"));
            // Far from any gear, with the player at x 30 and the wheel at x 20, the placed variant
            // is west.
            Assert.Equal("placed medievalexpansion:waterwheel-west", play.Run("player 30 1 20", "place 20 1 20"));
            // A one-sided gear beside the axle breaks to air, while the two-sided gear on the
            // other side stays.
            play.Run("set game:angledgears-e -1 1 0");
            Assert.Equal("game:air", play.Code(-1, 1, 0));
            Assert.Equal("game:angledgears-ew", play.Code(1, 1, 0));
        }

        [Fact]
        public void RepairKitTellsWhatItRestores()
        {
            using var play = new Play();
            play.Run("give medievalexpansion:repairkit");
            Assert.Equal("hand: 1x medievalexpansion:repairkit {}\nRestores 500 durability\nRepairs constructions", play.Run("hand").Replace("\r", ""));
        }
    }
}
