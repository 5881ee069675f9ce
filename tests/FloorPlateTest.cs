/*
 * Checks the floor plate: stepping on it presses it down and opens a door, gate or fence gate
 * beside it. Each one closes again once its configured open time has passed. With floor plates
 * disabled, a plate already placed is removed and dropped as an item.
 */
using gates.src.blockentity;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class FloorPlateTest
    {
        /// <summary>
        /// Player at 0 1 5; the plate is placed at 1 1 1 before each test adds its neighbour. With
        /// the feature disabled, this placement is the plate that then gets removed.
        /// </summary>
        private static Play Plate(string config = null)
        {
            var play = new Play(config);
            play.Run("player 0 1 5", "give medievalexpansion:floorplate-up-north 2", "place 1 1 1");
            return play;
        }

        [Fact]
        public void SteppingOnItOpensTheDoorBesideItUntilNobodyWasOnItForTheConfiguredTime()
        {
            using Play play = Plate();
            play.Run("set game:door-north 2 1 1", "step 1 1 1");
            BEBehaviorDoor door = BlockBehaviorDoor.getDoorAt(play.Server.World, new BlockPos(2, 1, 1));
            Assert.Equal("medievalexpansion:floorplate-down-north", play.Code(1, 1, 1));
            Assert.True(door.Opened);
            // The door is still open 3 s after the step and closed by 8 s, and by then the plate
            // is back up.
            play.Run("wait 3000");
            Assert.True(door.Opened);
            play.Run("wait 5000");
            Assert.False(door.Opened);
            Assert.Equal("medievalexpansion:floorplate-up-north", play.Code(1, 1, 1));
        }

        [Fact]
        public void AGateBesideItOpensAndClosesAboutSevenSecondsAfterTheStep()
        {
            using Play play = Plate();
            // The gate is open by 1.2 s and still open at 6.8 s. It is closed by 8.8 s, which fits
            // about seven seconds open plus its closing animation.
            play.Run("give medievalexpansion:gate-model-closed-north", "place 0 1 0", "step 1 1 1", "wait 1200");
            Assert.Equal("medievalexpansion:gate-model-opened-north", play.Code(0, 1, 0));
            play.Run("wait 5600");
            Assert.Equal("medievalexpansion:gate-model-opened-north", play.Code(0, 1, 0));
            play.Run("wait 2000");
            Assert.Equal("medievalexpansion:gate-model-closed-north", play.Code(0, 1, 0));
        }

        [Fact]
        public void AFenceGateClosesAfterTheConfiguredFenceGateTime()
        {
            using Play play = Plate("{ \"VanillaFenceGateOpenedTimeMillis\": 1000 }");
            play.Run("set game:roughhewnfencegate-closed-north 1 1 0", "step 1 1 1");
            Assert.Equal("game:roughhewnfencegate-opened-north", play.Code(1, 1, 0));
            // With the fence gate time set to 1000 ms, the gate is shut again by 1.4 s.
            play.Run("wait 1400");
            Assert.Equal("game:roughhewnfencegate-closed-north", play.Code(1, 1, 0));
        }

        [Fact]
        public void WhenDisabledAPlacedPlateIsRemovedAndDropped()
        {
            using Play play = Plate("{ \"EnableFloorPlates\": false }");
            Assert.Equal("game:air", play.Code(1, 1, 1));
            Assert.Equal("drops: 1x medievalexpansion:floorplate-up-north {}", play.Run("drops"));
        }
    }
}
